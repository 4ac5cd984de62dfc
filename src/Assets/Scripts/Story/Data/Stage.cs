using System;

/// <summary>
/// 스토리가 진행된 스테이지들
/// </summary>
[Serializable]
public class Stage
{
    /// <summary>
    /// 스테이지의 종류
    /// </summary>
    public STORY_CATEGORY category;
    /// <summary>
    /// 연출 시작까지의 스크립트들
    /// </summary>
    public string[] readyList;

    /// <summary>
    /// With no extra arguments, readyList is an empty array, not null.
    /// </summary>
    public Stage(STORY_CATEGORY category, params string[] readyList)
    {
        this.category = category;
        this.readyList = readyList;
    }
}
