/*
 * Builds the shop catalogue and two menu prefabs. Shop entries are made per enum value and take
 * their names from skinNames and hitNames by index. Each of those arrays must therefore hold at
 * least as many names as the matching COUNT. The icon name is shop_ plus the lower-cased enum
 * name, for example WAKGOOD becomes shop_wakgood.
 */
using System.Linq;
using Lordetra.Shop;
using UnityEngine;
using UnityEngine.UI;

public static partial class SharedAssets
{
    /// <summary>스킨(SKIN_MEMBER 순서)과 타격음(SE_HIT 순서)의 이름.</summary>
    public static readonly string[] skinNames = { "기본 스킨", "아이네 스킨", "징버거 스킨", "릴파 스킨", "주르르 스킨", "고세구 스킨", "비챤 스킨", "우왁굳 스킨" };
    public static readonly string[] hitNames = { "스네어", "챱", "박수", "탬버린", "물방울", "키보드" };

    /// <summary>상점의 목록: 스킨과 타격음마다 이름, 자리표시 아이콘, 값(기본은 처음부터 가진 것).</summary>
    public static ShopDataGear[] shopGears;
    public static ShopDataHit[] shopHits;

    public static ArchivementPanel archivePanel;
    public static ShopPanel shopPanel;

    static partial void CreateMenus(ResourceBundle resource)
    {
        // Pricing: index 0 is free, WAKGOOD costs 1000 and every other skin costs 500.
        shopGears = Enumerable.Range(0, (int)SKIN_MEMBER.COUNT).Select(i => new ShopDataGear
        {
            id = (SKIN_MEMBER)i,
            name = skinNames[i],
            icon = Sprite("shop_" + ((SKIN_MEMBER)i).ToString().ToLower()),
            price = i == 0 ? 0 : i == (int)SKIN_MEMBER.WAKGOOD ? 1000 : 500,
        }).ToArray();
        // Hit sounds cost 0 at index 0 and 200 otherwise.
        shopHits = Enumerable.Range(0, (int)SE_HIT.COUNT).Select(i => new ShopDataHit
        {
            id = (SE_HIT)i,
            name = hitNames[i],
            icon = Sprite("shop_" + ((SE_HIT)i).ToString().ToLower()),
            price = i == 0 ? 0 : 200,
        }).ToArray();

        // 업적 한 줄: 완료 표시, 고른 줄의 테두리, 진행 막대
        archivePanel = Prefab<ArchivementPanel>("ArchivementPanel");
        Scenes.Label(Scenes.Get<GameObject>(archivePanel, "completeImage").transform, "완료");
        Scenes.Label(Scenes.Get<GameObject>(archivePanel, "outline").transform, "▶");
        Gauge(Scenes.Get<Image>(archivePanel, "progressFill"), "progress");

        // 상점 한 칸: 가진 것의 표시, 고른 칸의 테두리
        shopPanel = Prefab<ShopPanel>("ShopPanel");
        Scenes.Label(Scenes.Get<GameObject>(shopPanel, "sellImage").transform, "보유");
        Scenes.Label(Scenes.Get<GameObject>(shopPanel, "outline").transform, "▶");
    }

    /// <summary>채운 만큼 보이는 그림.</summary>
    public static void Gauge(Image image, string sprite)
    {
        // Filled type lets the image's fill amount show how much of the bar is done.
        image.type = Image.Type.Filled;
        image.sprite = Sprite(sprite);
    }
}
