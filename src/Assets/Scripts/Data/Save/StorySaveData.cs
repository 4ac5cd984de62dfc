using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HaveCard
{
    public string name;
    public CARD id;
    public int level;
    public int maxLevel;

    /// <summary>
    /// Parameterless constructor for serialization; leaves the card empty with id None.
    /// </summary>
    public HaveCard()
    {
        name = string.Empty;
        id = CARD.None;
        level = 0;
        maxLevel = 0;
    }
    /// <summary>
    /// Copies the card's name, id and levels at this moment; later changes to the card are not
    /// reflected here.
    /// </summary>
    public HaveCard(Card card)
    {
        name = card.name;
        id = card.id;
        level = card.level;
        maxLevel = card.maxLevel;
    }
    /// <summary>
    /// True once level reaches or passes maxLevel, so a default HaveCard (0 and 0) already counts
    /// as max level.
    /// </summary>
    public bool isMaxLevel => maxLevel <= level;
}

/// <summary>
/// 스토리 세이브를 저장하는 클래스
/// </summary>
[Serializable]
public class StorySaveData : IBundle
{
    public void RegestedEvent(Action save, Action load) { }
    /// <summary>
    /// 가지고 있는 카드
    /// </summary>
    public List<HaveCard> haveCards; //가지고 있는 카드 모음
    public Stage[] stages;           //스테이지들

    #region Stage
    [Header("Stage")]
    /// <summary>
    /// 스토리 상황
    /// </summary>
    public STORY_STATE storyState;
    /// <summary>
    /// 음악 상황
    /// </summary>
    public MUSIC_STATE musicState;
    /// <summary>
    /// 스테이지를 플레이할 난이도
    /// </summary>
    public STORY_DIFFICULT difficult;
    /// <summary>
    /// 스테이지를 실패한 경험이 있나요?
    /// 카드 보드에 영향을 줍니다.
    /// </summary>
    public bool isBeforeFail;
    /// <summary>
    /// 현재 스토리 레벨
    /// </summary>
    public int storyLevel;
    /// <summary>
    /// 스토리를 읽은 상태입니다.
    /// </summary>
    public bool isReadStory;
    #endregion
    #region Status
    [Header("Status")]
    /// <summary>
    /// 플레이어의 최대 HP
    /// </summary>
    public int maxHp;
    /// <summary>
    /// 플레이어의 현재 HP
    /// </summary>
    public int hp;
    /// <summary>
    /// 목숨
    /// </summary>
    public int life;
    #endregion

    [Header("Exist")]
    /// <summary>
    /// 스토리가 있는 상태인가요?
    /// </summary>
    public bool isHaveStory;
}
