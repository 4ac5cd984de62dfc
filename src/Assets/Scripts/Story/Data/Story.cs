using System;
using System.Collections.Generic;

#region 엑셀 Row
/// <summary>
/// 스토리 계산이 쉽게 만든 Row
/// </summary>
[Serializable]
public class StoryRow
{
    /// <summary>
    /// 플레이어 이름
    /// </summary>
    public string name;
    /// <summary>
    /// 나오는 대사
    /// </summary>
    public string talk;
    /// <summary>
    /// 왼쪽? 오른쪽?
    /// </summary>
    public bool isLeft;
    /// <summary>
    /// 왼쪽 렌더
    /// </summary>
    public string sprite1;
    /// <summary>
    /// 오른쪽 렌더
    /// </summary>
    public string sprite2;
    /// <summary>
    /// 배경
    /// </summary>
    public string bg;
    /// <summary>
    /// 보이스 파일명
    /// </summary>
    public string voice;

    public StoryRow(string row)
    {
        // Requires at least eight comma-separated fields. A comma inside the dialogue would shift
        // every later field, so line breaks in the dialogue are written as '@'.
        string[] element = row.Trim().Split(','); //ID,NAME,TALK,SIDE,SPRITE1,SPRITE2,BG,VOICE

        name = element[1];
        talk = element[2].Replace("@", "\n");
        // An empty SIDE column defaults to the left side.
        if (string.IsNullOrEmpty(element[3]))
            isLeft = true;
        else
            isLeft = element[3] == "L";
        sprite1 = element[4];
        sprite2 = element[5];
        bg = element[6];
        voice = element[7];
    }
}
#endregion

/// <summary>
/// 엑셀 스토리 데이터를 업게 만든 데이터에요
/// </summary>
[Serializable]
public class Story
{
    /// <summary>
    /// 아이디별로 표시됨
    /// </summary>
    public Dictionary<STORY_STATE, StoryRow[]> storyRows;

    public Story(string text)
    {
        // Row 0 is the header and is skipped by starting the loop at 1.
        string[] rows = text.Split('\n'); // row는 한줄

        storyRows = new Dictionary<STORY_STATE, StoryRow[]>();
        List<StoryRow> storyRowTemp = new List<StoryRow>();

        STORY_STATE storyState = STORY_STATE.None;

        for (int i = 1; i < rows.Length; i++)
        {
            var element = rows[i].Split(',');

            // A non-empty ID column starts a new state. The rows gathered so far are stored under
            // the previous state, so when the first data row has an ID, None gets an empty array.
            // A repeated ID throws in Dictionary.Add.
            if (!string.IsNullOrEmpty(element[0]))
            {
                storyRows.Add(storyState, storyRowTemp.ToArray());
                storyState = (STORY_STATE)Enum.Parse(typeof(STORY_STATE), element[0]);
                storyRowTemp.Clear();
            }
            // The row that carries the ID is the first row of its own group.
            storyRowTemp.Add(new StoryRow(rows[i]));
        }
        // Stores the last group, which no later ID row flushes.
        storyRows.Add(storyState, storyRowTemp.ToArray());
    }
}
