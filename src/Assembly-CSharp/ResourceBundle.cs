/*
 * Holds the game's sprites, gear bundles, voices and card colors set in the inspector, plus two
 * card catalogs built in code. Name-based getters scan their array and return the first asset
 * whose name matches exactly, or null. Enum-based getters index arrays directly by the enum's
 * numeric value, so those arrays must follow the enum's order. Init must run before any card
 * method, since it fills storyCardList and equipCardList. Story cards are handed out as copies
 * leveled from the player's save, while equip cards are returned as shared instances.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ResourceBundle : ScriptableObject
{
    [System.Serializable]
    public class ModeSprite
    {
        public Sprite normalOff;
        public Sprite normalOn;
        public Sprite plusOff;
        public Sprite plusOn;
    }

    [Header("Sprite")]
    [SerializeField] private Sprite[] backgrounds;
    [SerializeField] private Sprite[] characters;
    [SerializeField] private Sprite[] cardSprites;
    [SerializeField] private Sprite[] cardFrames;
    [SerializeField] private ModeSprite[] modeSprites;

    [Header("Archivement")]
    [SerializeField] private Sprite[] archiveFrames;
    [SerializeField] private Sprite[] archiveSprites;

    [Header("Gear")]
    [SerializeField] private GearBundle[] gearBundles;

    [Header("Audio")]
    [SerializeField] private AudioClip[] voices;

    [Header("Card")]
    [SerializeField] private Color[] cardTypeColors;

    [SerializeField] private List<Card> storyCardList;
    [SerializeField] private List<Card> equipCardList;

    /// <summary>
    /// A null or empty name falls back to the sprite named b00; an unknown name returns null.
    /// </summary>
    public Sprite GetBackground(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            name = "b00";
        }

        foreach (var background in backgrounds)
        {
            if (background.name == name)
            {
                return background;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same exact, case-sensitive name scan as GetBackground, but an empty name returns
    /// null instead of a default.
    /// </summary>
    public Sprite GetMemberSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (var character in characters)
        {
            if (character.name == name)
            {
                return character;
            }
        }

        return null;
    }

    public Sprite GetCardSprite(CARD id)
    {
        // The enum name is lowercased, and every 2 is stripped before matching, so CARD.Noobpro2
        // looks up the same sprite as CARD.Noobpro.
        var name = id.ToString().ToLower();

        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (var cardSprite in cardSprites)
        {
            if (cardSprite.name == name.Replace("2", string.Empty))
            {
                return cardSprite;
            }
        }

        return null;
    }

    /// <summary>
    /// The index must lie within archiveFrames, or the access throws.
    /// </summary>
    public Sprite GetArchiveFrame(int index)
    {
        return archiveFrames[index];
    }

    public Sprite GetArchiveSprite(ARCHIVEMENT id)
    {
        // Matches the lowercased ARCHIVEMENT name against sprite names, without stripping any 2.
        var name = id.ToString().ToLower();

        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (var archiveSprite in archiveSprites)
        {
            if (archiveSprite.name == name)
            {
                return archiveSprite;
            }
        }

        return null;
    }

    public AudioClip GetVoice(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (var voice in voices)
        {
            if (voice.name == name)
            {
                return voice;
            }
        }

        return null;
    }
    
    /// <summary>
    /// cardFrames and cardTypeColors must be ordered like CARD_TYPE; a value past the end of either
    /// array throws.
    /// </summary>
    public Sprite GetCardFrame(CARD_TYPE cardType)
    {
        return cardFrames[(int)cardType];
    }

    public Color GetCardTypeColor(CARD_TYPE cardType)
    {
        return cardTypeColors[(int)cardType];
    }

    /// <summary>
    /// Returns the first bundle whose gearID matches, or else the first bundle as a default, so at
    /// least one entry is required or indexing [0] throws.
    /// </summary>
    public GearBundle GetGearBundle(SKIN_MEMBER gearID)
    {
        var result = gearBundles[0];

        for (int i = 0; i < gearBundles.Length; i++)
        {
            if (gearBundles[i].gearID == gearID)
            {
                result = gearBundles[i];
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the card catalogs; call this before any card getter.
    /// </summary>
    public void Init()
    {
        InitCard();
    }

    /// <summary>
    /// Each call replaces both lists. Equip variants use the 2-suffixed CARD ids but pass the base
    /// card's sprite.
    /// </summary>
    private void InitCard()
    {
        storyCardList = new List<Card>();
        storyCardList.Add(new Card(CARD.Break, CARD_TYPE.Passive1, GetCardSprite(CARD.Break), true, 0.7f, "깨부", "게임 오버 시\n<color=#39F1F0>{0}%</color>의 확률로\n개같이 부활\n<size=90%>(체력 100% 회복)</size>", new int[] { 15, 20, 30 }));
        storyCardList.Add(new Card(CARD.Tree, CARD_TYPE.Passive1, GetCardSprite(CARD.Tree), true, 0.9f, "참나무", "매 게임마다\n피격 시 데미지를\n5초간 막아주는 나무를\n<color=#39F1F0>{0}</color>개 소지 한다", new int[] { 1, 2, 3 }));
        storyCardList.Add(new Card(CARD.Noobpro, CARD_TYPE.Passive1, GetCardSprite(CARD.Noobpro), true, 0.8f, "눕프로해커", "MISS 판정 시\n<color=#39F1F0>{0}%</color> 확률로\n레게노가 된다.", new int[] { 10, 20, 30 }));
        storyCardList.Add(new Card(CARD.TrueEye, CARD_TYPE.Passive1, GetCardSprite(CARD.TrueEye), true, 0.7f, "객관안", "모든 노트의 판정 범위가\n<color=#39F1F0>{0}%</color> 증가한다.", new int[] { 10, 20, 30 }));
        storyCardList.Add(new Card(CARD.FalseEye, CARD_TYPE.Debuff, GetCardSprite(CARD.FalseEye), true, 0.2f, "서른안", "모든 노트의 판정 범위가\n<color=#F93763>{0}%</color> 감소한다.", new int[] { 10, 20, 30 }));
        storyCardList.Add(new Card(CARD.Penchi, CARD_TYPE.Passive1, GetCardSprite(CARD.Penchi), true, 0.5f, "팬치", "스테이지 클리어 시\n체력을 <color=#39F1F0>{0}%</color> 회복한다.", new int[] { 20, 30, 40 }));
        storyCardList.Add(new Card(CARD.Snail, CARD_TYPE.Passive1, GetCardSprite(CARD.Snail), true, 1.2f, "깜찍이", "100콤보당\n<color=#39F1F0>{0}%</color>의 체력을 회복한다.", new int[] { 3, 5, 10 }));
        storyCardList.Add(new Card(CARD.Tool, CARD_TYPE.Passive1, GetCardSprite(CARD.Tool), true, 0.9f, "치즐도구", "받는 데미지가\n영구적으로 <color=#39F1F0>{0}</color> 감소한다.", new int[] { 1, 2, 3 }));
        storyCardList.Add(new Card(CARD.Bmw, CARD_TYPE.Passive1, GetCardSprite(CARD.Bmw), true, 1, "페리도트그린", "최대 체력이\n추가로 <color=#39F1F0>{0}</color> 증가한다.", new int[] { 15, 20, 25 }));
        storyCardList.Add(new Card(CARD.Wakcho, CARD_TYPE.Item, GetCardSprite(CARD.Wakcho), true, 0.5f, "?쓰지마세요 그럼", "다음 이세돌이\n<color=#F93763>방해 효과</color>를\n사용하지 못하게 한다.\n<size=90%>(자동 사용)</size>"));
        storyCardList.Add(new Card(CARD.Water, CARD_TYPE.Item, GetCardSprite(CARD.Water), false, 1, "산펠레그리노", "최대 체력의\n<color=#39F1F0>50%</color>를 회복한다."));
        storyCardList.Add(new Card(CARD.Gomem, CARD_TYPE.Item, GetCardSprite(CARD.Gomem), false, 0.6f, "고멤무스메", "보상 카드 목록을\n다시 뽑는다."));
        storyCardList.Add(new Card(CARD.Subscribe, CARD_TYPE.Item, GetCardSprite(CARD.Subscribe), false, 0.5f, "구독", "목숨을 <color=#39F1F0>1</color>개\n추가로 획득 한다.", new int[] { 1 }));
        storyCardList.Add(new Card(CARD.Pop, CARD_TYPE.Nothing, GetCardSprite(CARD.Pop), false, 0.3f, "튀어오르기", "아무일도 일어나지 않는다."));
        storyCardList.Add(new Card(CARD.Thief, CARD_TYPE.Item, GetCardSprite(CARD.Thief), false, 0.6f, "돚거", "무작위 소지 카드의\n레벨을 <color=#39F1F0>1</color> 올린다."));
        storyCardList.Add(new Card(CARD.Drops, CARD_TYPE.Item, GetCardSprite(CARD.Drops), false, 0.4f, "!드롭스", "모든 소지 카드의\n레벨을 <color=#39F1F0>1</color> 올린다."));

        equipCardList = new List<Card>();
        equipCardList.Add(new Card(CARD.Noobpro2, CARD_TYPE.Equip, GetCardSprite(CARD.Noobpro), true, 0, "눕프로해커J", "MISS 판정 시\n<color=#39F1F0>{0}%</color> 확률로\n레게노가 된다.", new int[] { 10, 0 }));
        equipCardList.Add(new Card(CARD.Snail2, CARD_TYPE.Equip, GetCardSprite(CARD.Snail), true, 0, "깜찍이J", "노트를 150개 타격 시\n체력을 <color=#39F1F0>{0}%</color> 회복한다.", new int[] { 5, 0 }));
        equipCardList.Add(new Card(CARD.Tree2, CARD_TYPE.Equip, GetCardSprite(CARD.Tree), true, 0, "참나무J", "피격 시 데미지를\n5초간 막아주는 나무를\n<color=#39F1F0>{0}</color>개 소지 한다", new int[] { 1, 0 }));
        equipCardList.Add(new Card(CARD.TrueEye2, CARD_TYPE.Equip, GetCardSprite(CARD.TrueEye), true, 0, "객관안J", "모든 노트의 판정 범위가\n<color=#39F1F0>{0}%</color> 증가한다.", new int[] { 20, 0 }));
        equipCardList.Add(new Card(CARD.Bmw2, CARD_TYPE.Equip, GetCardSprite(CARD.Bmw), true, 0, "페리도트그린J", "최대 체력이\n추가로 <color=#39F1F0>{0}%</color> 증가한다.", new int[] { 20, 0 }));
        equipCardList.Add(new Card(CARD.Tool2, CARD_TYPE.Equip, GetCardSprite(CARD.Tool), true, 0, "치즐도구J", "받는 데미지가\n<color=#39F1F0>{0}%</color> 감소한다.", new int[] { 15, 0 }));
        equipCardList.Add(new Card(CARD.Break2, CARD_TYPE.Equip, GetCardSprite(CARD.Break), true, 0, "깨부J", "게임 오버 시\n<color=#39F1F0>{0}%</color>의 확률로\n개같이 부활\n<size=90%>(체력 100% 회복)</size>", new int[] { 20, 0 }));
        // new int[2] holds two zeros.
        equipCardList.Add(new Card(CARD.Wakcho2, CARD_TYPE.Equip, GetCardSprite(CARD.Wakcho), true, 0, "?죽지마세요 그럼", "체력이 {0}이하가 되어도\n<color=#F93763>게임오버</color> 되지 않는다.", new int[2]));
    }

    /// <summary>
    /// Returns a new array that holds the same Card objects, so changes to them reach the catalog.
    /// </summary>
    public Card[] GetNormalCard()
    {
        return equipCardList.ToArray();
    }

    /// <summary>
    /// Copies the first story card with this id, then levels it up level - 1 times, so level 1 is
    /// the base card and level 3 gets two LevelUp calls. An id missing from storyCardList makes
    /// First throw.
    /// </summary>
    public Card GetCard(CARD id, int level)
    {
        var card = storyCardList.Where(c => c.id == id).First().GetCopy();

        for (int i = 1; i < level; i++)
        {
            card.LevelUp();
        }

        return card;
    }

    /// <summary>
    /// Returns the shared catalog instance, not a copy, and an unknown id makes First throw;
    /// GeEquiptCard behaves the same.
    /// </summary>
    public Card GetCardEquip(CARD id)
    {
        return equipCardList.Where(c => c.id == id).First();
    }

    /// <summary>
    /// Offers up to three story cards, drawn by weight without repeats, from a pool built from the
    /// current story save.
    /// </summary>
    public Card[] GetCardGacha()
    {
        var save = BundlePackage.storyBundle.value;
        var maxLevelCardIds = save.haveCards.Where(c => c.isMaxLevel).Select(c => c.id);
        var list = new List<Card>();

        // The pool skips cards the save holds at max level, skips Wakcho while the story already
        // holds one, and skips Water while hp is full.
        foreach (var storyCard in storyCardList)
        {
            if (!maxLevelCardIds.Contains(storyCard.id))
            {
                var copyCard = storyCard.GetCopy();
                var haveCardSelect = save.haveCards.Where(c => c.id == copyCard.id);

                if (haveCardSelect.Count() > 0)
                {
                    var haveCard = haveCardSelect.First();
                    // An owned card is leveled haveCard.level times, one more than GetCard(id,
                    // haveCard.level) gives, so the offer shows the next level.
                    for (int i = 0; i < haveCard.level; i++)
                    {
                        copyCard.LevelUp();
                    }
                }

                if (!(copyCard.id == CARD.Wakcho && BundlePackage.storyBundle.IsExistCard(CARD.Wakcho)))
                {
                    if (!(copyCard.id == CARD.Water && save.hp >= save.maxHp))
                    {
                        list.Add(copyCard);
                    }
                }
            }
        }

        // A slot stays null when the pool runs out before three picks.
        var cards = new Card[3];
        for (int i = 0; i < cards.Length; i++)
        {
            // For each pick, a random point between zero and the total weight selects the first
            // card whose running sum reaches it. E.g. weights 0.7, 0.9 and 0.8 sum to 2.4; a point
            // of 1.0 passes 0.7 and stops at 1.6, picking the second card. The picked card is
            // removed so it can't repeat.
            float random = list.Select(c => c.weight).Sum() * UnityEngine.Random.value;
            float total = 0;

            for (int j = 0; j < list.Count; j++)
            {
                total += list[j].weight;

                if (random <= total)
                {
                    cards[i] = list[j];
                    list.RemoveAt(j);
                    break;
                }
            }
        }

        return cards;
    }

    /// <summary>
    /// modeSprites must follow MODE's order.
    /// </summary>
    public ModeSprite GetModeSprite(MODE mode)
    {
        return modeSprites[(int)mode];
    }

    /// <summary>
    /// The index follows the order Init adds the cards in, and the shared instance is returned.
    /// </summary>
    public Card GetEquipCard(int index)
    {
        return equipCardList[index];
    }

    public Card GeEquiptCard(CARD id)
    {
        return equipCardList.Where(c => c.id == id).First();
    }
}
