using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Play options plus owned items. hitType and skinType are what is being previewed in the closet;
/// equipHitType and equipSkinType hold what is actually equipped.
/// </summary>
[System.Serializable]
public class Closet : IBundle
{
    #region 셋팅 옵션

    //플레이 모드
    public GAMEMODE gameMode;
    //패턴
    public PATTERN pattern;
    //판정수기 출력 여부
    public bool isShowRate;
    //원형 노트 여부
    public bool isCircleNote;
    //타격음 타입
    public SE_HIT hitType;
    //스킨 타입
    public SKIN_MEMBER skinType;

    /// <summary>
    /// Changed only by Reset, Copy, EquipSkin and ChangeSkinForce.
    /// </summary>
    [SerializeField] private SE_HIT equipHitType;
    [SerializeField] private SKIN_MEMBER equipSkinType;

    //랜덤 난이도 수동의 경우 최소 난이도 설정
    public int randomLevelMin;
    //랜덤 난이도 수동 경우 허용 난이도 설정
    public int randomLevelMax;
    //장착한 카드 리스트
    public List<HaveCard> equipCard;
    //카드 모드 설정된 리스트
    public bool[] isApplyCardModes;
    //구매한 모든 무늬 리스트
    public List<string> lordetraItemList;

    #endregion

    #region Handling

    //db에 저장하기 위한 이벤트
    private System.Action onSave;
    //db에 로드 이벤트
    private System.Action onLoad;

    #endregion

    #region Const
    /// <summary>
    /// An item id is the prefix plus the enum member name, for example "hit_SNARE". Renaming an
    /// enum member stops saved ids from matching.
    /// </summary>
    private const string ID_HIT     = "hit_";
    private const string ID_SKIN    = "skin_";
    #endregion

    #region Optimization
    public bool isPlusMode { get { return gameMode == GAMEMODE.PLUS; } }
    #endregion
    #region Init

    public Closet()
    {
        Reset();
    }

    /// <summary> 특정 모드의 카드가 적용이 되어 있는지 알아보는 메서드 </summary>
    public bool IsEquipMode(MODE mode)
    {
        // True only when the mode flag is set and at least one card is equipped. The mode value
        // must be below MODE.Count.
        return isApplyCardModes[(int)mode] && equipCard.Count > 0;
    }

    #endregion

    #region In Close Box

    public void RegestedEvent(System.Action onSave, System.Action onLoad)
    {
        this.onSave     = onSave;
        this.onLoad     = onLoad;
    }

    /// <summary> 옷장에 존재하고 있는 모든 옵션을 복사 합니다. </summary>
    public void Copy(Closet copy)
    {
        gameMode    = copy.gameMode;
        pattern     = copy.pattern;
        isShowRate  = copy.isShowRate;
        isCircleNote=copy.isCircleNote;
        hitType     = copy.hitType;
        skinType    = copy.skinType;
        equipHitType= copy.equipHitType;
        equipSkinType=copy.equipSkinType;
        randomLevelMin = copy.randomLevelMin;
        randomLevelMax = copy.randomLevelMax;
        // A new list, so later edits don't touch the source. HaveCard elements stay shared with
        // it.
        equipCard = new List<HaveCard>(copy.equipCard);
        // Rebuilt at MODE.Count; a source array shorter than that throws.
        isApplyCardModes = new bool[(int)MODE.Count];
        for (MODE i = MODE.Messi; i < MODE.Count; i++)
            isApplyCardModes[(int)i] = copy.isApplyCardModes[(int)i];

        lordetraItemList     = new List<string>();
        for (int i = 0; i < copy.lordetraItemList.Count; i++)
            lordetraItemList.Add(copy.lordetraItemList[i]);
    }

    /// <summary> 옵션들을 초기화 하는 메서드 </summary>
    public void Reset()
    {
        gameMode            = GAMEMODE.OFF;
        pattern             = PATTERN.OFF;
        isShowRate          = true;
        isCircleNote        = false;
        hitType             = SE_HIT.SNARE;
        skinType            = SKIN_MEMBER.DEFAULT;
        equipHitType        = hitType;
        equipSkinType       = skinType;
        randomLevelMin      = 1;
        randomLevelMax      = 15;
        equipCard           = new List<HaveCard>();
        isApplyCardModes    = new bool[(int)MODE.Count];

        for (MODE i = MODE.Messi; i < MODE.Count; i++)
            isApplyCardModes[(int)i] = false;

        // Must come before the BuyItem calls, which add to this list.
        lordetraItemList         = new List<string>();
        //무늬 초기 값
        BuyItem(SE_HIT.SNARE, false);
        BuyItem(SKIN_MEMBER.DEFAULT, false);
    }

    /// <summary> 옷장 문을 열었을때 실행 할 메서드 </summary>
    public void OnOpen()
    {
        // Drops any unequipped preview and shows the equipped items again.
        hitType     = equipHitType;
        skinType    = equipSkinType;
    }

    /// <summary> 옷장 문을 닫았을때 실행 할 메서드 </summary>
    public void OnClose()
    {
        hitType     = equipHitType;
        skinType    = equipSkinType;
    }

    /// <summary> 타격음 또는 스킨을 변경하기 위한 메서드 </summary>
    public bool ChangeSkin(CLOSET_OPTION type, bool isLeft)
    {
        switch (type)
        {
            case CLOSET_OPTION.HIT:
                // Bounds are hard-coded as 0..5 for hits and 0..7 for skins, and must match the
                // SE_HIT and SKIN_MEMBER ranges.
                if((int)hitType > 0 && isLeft)
                {
                    hitType -= 1;
                    return true;
                }
                else if((int)hitType < 5 && isLeft == false)
                {
                    hitType++;
                    return true;
                }
                break;
            case CLOSET_OPTION.SKIN:
                if((int)skinType > 0 && isLeft)
                {
                    skinType--;
                    return true;
                }
                else if((int)skinType < 7 && isLeft == false)
                {
                    skinType++;
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary> 강제로 스 킨을 바꾸기 위한 메서드 </summary>
    public void ChangeSkinForce(SE_HIT id)
    {
        if (!IsHaveItem(id)) return;
        // Items that aren't owned are ignored. An owned item is equipped and saved at once.
        hitType = equipHitType = id;
        Save();
    }

    /// <summary> 강제로 스 킨을 바꾸기 위한 메서드 </summary>
    public void ChangeSkinForce(SKIN_MEMBER id)
    {
        if (!IsHaveItem(id)) return;
        skinType = equipSkinType = id;
        Save();
    }

    /// <summary> 스킨 옵션을 현재 설정한 옵션으로 바꾸는 메서드 </summary>
    /// <remark> 적용 할 수 있다면 true 입니다. </remark>
    public bool EquipSkin(CLOSET_OPTION type)
    {
        // Does not check ownership or save. Returns true only when the equipped value actually
        // changed.
        switch (type)
        {
            case CLOSET_OPTION.HIT:
                if(equipHitType != hitType)
                {
                    equipHitType = hitType;
                    return true;
                }
                break;
            case CLOSET_OPTION.SKIN:
                if(equipSkinType != skinType)
                {
                    equipSkinType = skinType;
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary> 현재 설정된 타격음을 보유하고 있는지 알아보는 메서드 </summary>
    public bool IsHaveCurrentHit()
    {
        return IsHaveItem(hitType);
    }

    /// <summary> 현재 설정된 스킨을 보유하고 있는지 알아보는 메서드 </summary>
    public bool IsHaveCurrentSkin()
    {
        return IsHaveItem(skinType);
    }

    /// <summary> 해당 타격음을 보유하고 있는지 알아 보는 메서드 </summary>
    public bool IsHaveItem(SE_HIT type)
    {
        string id = $"{ID_HIT}{type}";
        return lordetraItemList.Contains(id);
    }

    /// <summary> 해당 스킨을 보유하고 있는지 알아보는 메서드 </summary>
    public bool IsHaveItem(SKIN_MEMBER type)
    {
        string id = $"{ID_SKIN}{type}";
        return lordetraItemList.Contains(id);
    }

    /// <summary> 해당 타격음을 구매 하는 메서드 </summary>
    public void BuyItem(SE_HIT type, bool isSave = true)
    {
        string id = $"{ID_HIT}{type}";
        // No duplicate check; buying the same item twice adds its id twice.
        lordetraItemList.Add(id);
        if (isSave) Save();
    }

    /// <summary> 해당 스킨을 구매 하는 메서드 </summary>
    public void BuyItem(SKIN_MEMBER type, bool isSave = true)
    {
        string id = $"{ID_SKIN}{type}";
        lordetraItemList.Add(id);
        if (isSave) Save();
    }

    /// <summary> 해당 옵션을 좌우로 이동하기 위한 메서드 </summary>
    public bool ChangeOption(CLOSET_OPTION type, bool isLeft)
    {
        switch (type)
        {
            case CLOSET_OPTION.MODE:
                // Steps between OFF and AUTO and stops at both ends.
                if(gameMode > GAMEMODE.OFF && isLeft)
                {
                    gameMode = (GAMEMODE)((int)gameMode - 1);
                    return true;
                }
                else if(gameMode < GAMEMODE.AUTO && isLeft == false)
                {
                    gameMode += 1;
                    return true;
                }
                break;
            case CLOSET_OPTION.PATTERN:
                if(pattern > PATTERN.OFF && isLeft)
                {
                    pattern = (PATTERN)((int)pattern - 1);
                    return true;
                }
                else if(pattern < PATTERN.RANDOM && isLeft == false)
                {
                    pattern += 1;
                    return true;
                }
                break;
            case CLOSET_OPTION.RATE:
                if(isShowRate && isLeft)
                {
                    isShowRate = false;
                    return true;
                }
                else if(isShowRate == false && isLeft == false)
                {
                    isShowRate = true;
                    return true;
                }
                break;
            case CLOSET_OPTION.CIRCLE_NOTE:
                if(isCircleNote && isLeft)
                {
                    isCircleNote = false;
                    return true;
                }
                else if(isCircleNote == false && isLeft == false)
                {
                    isCircleNote = true;
                    return true;
                }
                break;
            case CLOSET_OPTION.HIT:
                if((int)hitType > 0 && isLeft)
                {
                    hitType -= 1;
                    return true;
                }
                else if((int)hitType < 5 && isLeft == false)
                {
                    hitType += 1;
                    return true;
                }
                break;
            case CLOSET_OPTION.SKIN:
                if((int)skinType > 0 && isLeft)
                {
                    skinType--;
                    return true;
                }
                else if((int)skinType < 7 && isLeft == false)
                {
                    skinType++;
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary> 옷장 옵션에 대입되는 값을 출력 하기 위한 메서드 </summary>
    public string GetClosetContent(CLOSET_OPTION type, out bool isLeft, out bool isRight)
    {
        string content = string.Empty;
        switch (type)
        {
            case CLOSET_OPTION.MODE:
                // Label arrays are indexed by enum value, which assumes the values run 0..2.
                content = new string[]{"일반", "플러스", "오토" }[(int)gameMode];
                isLeft = (int)gameMode > 0;
                isRight = (int)gameMode < 2;
                break;
            case CLOSET_OPTION.PATTERN:
                content = new string[] { "OFF", "미러", "랜덤" }[(int)pattern];
                isLeft = (int)pattern > 0;
                isRight = (int)pattern < 2;
                break;
            case CLOSET_OPTION.RATE:
                content = isShowRate ? "출력" : "미출력";
                isLeft = isShowRate;
                isRight = !isShowRate;
                break;
            case CLOSET_OPTION.CIRCLE_NOTE:
                content = isCircleNote ? "ON" : "OFF";
                isLeft = isCircleNote;
                isRight = !isCircleNote;
                break;
            // HIT and SKIN fall here and return empty text with both arrows off.
            default:
                isLeft = false;
                isRight = false;
                break;
        }
        return content;
    }

    /// <summary> 카드를 장착시키기 위한 메서드 </summary>
    public void EquipCard(Card card)
    {
        // No duplicate check; the same card can be added more than once.
        HaveCard h = new HaveCard(card);
        equipCard.Add(h);
    }

    /// <summary> 카드 장착을 해제하는 메서드 </summary>
    public void UnEquipCard(Card card)
    {
        // Removes only the first entry with a matching id.
        for(int i = 0; i < equipCard.Count; i++)
            if(equipCard[i].id == card.id)
            {
                equipCard.RemoveAt(i);
                break;
            }
    }

    /// <summary> 해당 카드가 장착되어 있는지 알아보는 메서드 </summary>
    public bool IsEquipCard(Card card)
    {
        for(int i = 0; i < equipCard.Count; i++)
            if(equipCard[i].id == card.id) return true;
        return false;
    }

    /// <summary> 해당 타입의 카드가 설정 되어 있느지 알아보는 메서드 </summary>
    public HaveCard GetHaveCard(CARD id)
    {
        for(int i = 0; i < equipCard.Count; i++)
            if(equipCard[i].id == id) return equipCard[i];
        return null;
    }

    /// <summary> 해당 카드 모드 인덱스를 활성화 / 비활성화 하기 위한 메서드 </summary>
    public void SwitchApplyMode(int index)
    {
        // Index is not range-checked against MODE.Count.
        isApplyCardModes[index] = !isApplyCardModes[index];
    }

    /// <summary> 해당 카드 모드가 되어 있는지 알아보는 메서드 </summary>
    public bool IsApplyMode(MODE mode)
    {
        return isApplyCardModes[(int)mode];
    }

    #endregion

    #region IBundle

    /// <summary> 데이터 셋을 db에 저장하는 메서드 </summary>
    public void Save()
    {
        onSave?.Invoke();
    }

    /// <summary> db에 저장된 데이터 셋을 클래스로 불러오는 메서드 </summary>
    public void Load()
    {
        onLoad?.Invoke();
    }

    #endregion
}

/// <summary> 옷장을 로컬 DB에 저장하고 불러오기 위함 </summary>
public class ClosetBundle : SaveBundle<Closet>
{
    protected override void Load()
    {
        // Creates the value only on first load. Later loads copy into the same instance so
        // existing references such as BundlePackage.closet stay current. Copy leaves the events
        // alone, so they are registered again here.
        if (value == null) base.Load();
        value.Copy(LoadFromJson());
        value.RegestedEvent(Save, Load);
    }
}
