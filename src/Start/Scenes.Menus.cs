/*
 * Adds the closet and equip windows to music select and registers builders for the overlaid
 * achievement and shop scenes. Both windows start inactive and open and close through Animation
 * clips. Both report closing to the lister's OnUpdateModeSetting, so the lister rereads settings
 * after either one. Five extra pages are appended to the main tutorial. The achievement window and
 * the shop are both built on an ArchiveBase window with show and close clips, and the shop's two
 * shelves share one stone label and link to each other left and right.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>곡 선택의 창들(옷장, 장비 카드)과 덧씌우는 업적, 상점 씬.</summary>
public static partial class Scenes
{
    static partial void RegisterMenus()
    {
        // Each key is a scene name, and the assigned method builds that scene when it is
        // requested.
        SceneManager.builders["Archivement"] = ArchivementScene;
        SceneManager.builders["Shop"] = ShopScene;
    }

    static partial void MainMenus(MainMusicLister lister, Transform root)
    {
        var closet = Closet(root);
        var equip = Equip(root);
        Set(lister, "closetManager", closet);
        Set(lister, "equipManager", equip);
        // Both windows notify the lister on close, so mode settings changed in either one are
        // picked up.
        closet.onClose.AddListener(lister.OnUpdateModeSetting);
        equip.onClose.AddListener(lister.OnUpdateModeSetting);

        // 튜토리얼의 뒷장: 3장에서 옷장이 열리고 5장에서 닫히며, 6장에서 장비 창이 열리고 7장에서 닫힌다.
        var tutorial = Get<StoryTutorial>(lister, "normalTutorial");
        var pages = new[]
        {
            "Ctrl 키로 옷장을 엽니다.\\n게임 모드, 패턴, 판정 표시, 원형 노트, 타격음, 스킨을 고릅니다.",
            "↑ ↓ 키로 줄을, ← → 키로 값을 고르고\\n타격음과 스킨은 Enter 키로 장착합니다. 잠긴 것은 상점에서 삽니다.",
            "옷장은 Ctrl 또는 ESC 키로 닫고, 닫을 때 저장됩니다.",
            "Space 키로 장비 카드 창을 엽니다.\\n카드는 3장까지 장착하고, 카드를 적용할 모드를 고릅니다.",
            "랜덤 곡에서 Shift 키로 레벨 범위를 고릅니다.\\nF9 키로 업적을, F10 키로 상점을 엽니다.",
        };
        var panels = Get<GameObject[]>(tutorial, "panels");
        // Concat keeps the existing pages first, and the new names continue from panels.Length.
        // With 3 existing pages, the five new ones are named Page3 to Page7.
        Set(tutorial, "panels", panels.Concat(pages.Select((text, i) => Label(tutorial.transform, text, "Page" + (panels.Length + i)).gameObject)).ToArray());
    }

    /// <summary>옷장: 옵션 네 줄, 타격음과 스킨의 줄, 고른 스킨의 기어 미리보기.</summary>
    private static ClosetManager Closet(Transform root)
    {
        // The closet is created inactive, and Window expects an Animation already on its object.
        var closet = Add<ClosetManager>("Closet", root, false);
        Window(closet, "OpenCloset", "CloseCloset");
        // This listener runs before the lister's, which MainMenus adds after Closet returns.
        closet.onClose.AddListener(closet.OnCloseCloset);
        Label(closet.transform, "옷장: ↑ ↓ 로 줄, ← → 로 값, 타격음과 스킨은 Enter 로 장착, Ctrl 또는 ESC 로 닫기");

        // 미리보기: 스킨마다의 기어로 바뀔 자리, 판정선, 노트
        Obj("Gear", Get<RectTransform>(closet, "pivotBasement"));
        Obj("Gear", Get<RectTransform>(closet, "pivotBase"));
        // Four preview lines are created as plain Images directly under the closet.
        Set(closet, "preivewLines", Enumerable.Range(0, 4).Select(i => Add<Image>("PreviewLine" + i, closet.transform)).ToArray());
        Set(closet, "previewNotes", Enumerable.Range(0, 4).Select(i =>
        {
            // Each of the four preview notes is a copy of the long note prefab, renamed by its
            // index.
            var note = Object.Instantiate(SharedAssets.longNotePrefab, closet.transform);
            note.name = "PreviewNote" + i;
            return note;
        }).ToArray());

        // Only the CIRCLE_NOTE row refreshes the preview when its arrows move. The other three
        // option rows only change their value.
        foreach (var (type, name, label) in new[] { (CLOSET_OPTION.MODE, "Mode", "게임 모드"), (CLOSET_OPTION.PATTERN, "Pattern", "패턴"), (CLOSET_OPTION.RATE, "Rate", "판정 표시"), (CLOSET_OPTION.CIRCLE_NOTE, "Circle", "원형 노트") })
        {
            var row = Add<ClosetButton>(name, closet.transform);
            Set(row, "type", type);
            Label(row.transform, label);
            Arrows(row);
            // onMoveArow is looked up by exactly this spelling, because Get finds the field by
            // name.
            if (type == CLOSET_OPTION.CIRCLE_NOTE) Get<UnityEvent>(row, "onMoveArow").AddListener(closet.OnUpdatePreview);
        }
        // Enum names below COUNT become the button object names, and names[i] supplies the visible
        // text at the same index. The names array must therefore be at least as long as the id
        // list.
        GearRow(closet, CLOSET_OPTION.HIT, "Hit", "타격음", System.Enum.GetNames(typeof(SE_HIT)).Take((int)SE_HIT.COUNT).ToArray(), SharedAssets.hitNames);
        var skin = GearRow(closet, CLOSET_OPTION.SKIN, "Skin", "스킨", System.Enum.GetNames(typeof(SKIN_MEMBER)).Take((int)SKIN_MEMBER.COUNT).ToArray(), SharedAssets.skinNames);
        // Choosing a skin also refreshes the gear preview.
        Get<UnityEvent>(skin, "onSelected").AddListener(closet.OnUpdatePreview);
        Chain(closet);
        return closet;
    }

    /// <summary>타격음이나 스킨을 가로로 늘어놓은 줄: 칸마다 이름, 고름(▶), 잠김, 장착 표시.</summary>
    private static ClosetGearManager GearRow(ClosetManager closet, CLOSET_OPTION type, string name, string label, string[] ids, string[] names)
    {
        var row = Add<ClosetGearManager>(name, closet.transform);
        Set(row, "type", type);
        Label(row.transform, label);
        Arrows(row);
        var icons = Get<RectTransform>(row, "iconRect");
        // The buttons are parented under iconRect in id order, and each one carries its own name,
        // "▶" marker, lock image and equip label.
        Set(row, "buttons", ids.Select((id, i) =>
        {
            var button = Add<ClosetGearButton>(id, icons);
            Label(button.transform, names[i]);
            Label(Get<GameObject>(button, "selectedPanel").transform, "▶");
            Get<GameObject>(button, "lockedPanel").AddComponent<Image>().sprite = SharedAssets.locked;
            Label(Get<GameObject>(button, "equipPanel").transform, "장착");
            return button;
        }).ToArray());
        return row;
    }

    /// <summary>
    /// Fills both arrow images with sprites looked up by their symbol name.
    /// </summary>
    private static void Arrows(UIButton row)
    {
        Get<Image>(row, "leftArrow").sprite = SharedAssets.Sprite("◀");
        Get<Image>(row, "rightArrow").sprite = SharedAssets.Sprite("▶");
    }

    /// <summary>여닫는 애니메이션(닫는 것이 끝나면 OnEndClose)을 가진 창.</summary>
    private static void Window(MenuWindow window, string open, string close)
    {
        // Uses the Animation already on the window; if there is none, GetComponent returns null
        // and the next line fails. Auto play is off so the window stays still until it is opened.
        var anim = window.GetComponent<Animation>();
        anim.playAutomatically = false;
        Clip(anim, open, 0.3f);
        // Only the close clip fires an event, OnEndClose, when it finishes.
        Clip(anim, close, 0.3f, "OnEndClose");
    }

    /// <summary>장비 카드: 장착한 세 칸, 고른 카드, 카드 목록(Enter 로 장착과 해제), 카드를 적용할 모드.</summary>
    private static EquipManager Equip(Transform root)
    {
        var equip = Add<EquipManager>("Equip", root, false);
        Window(equip, "OpenEquip", "CloseEquip");
        equip.onClose.AddListener(equip.OnCloseEquip);
        Label(equip.transform, "장비 카드: ← → 로 카드, Enter 로 장착과 해제(3장까지), ↓ 로 적용할 모드, Space 또는 ESC 로 닫기");
        Set(equip, "showCard", Add<EquipCardObject>("ShowCard", equip.transform));
        Set(equip, "equipCards", Enumerable.Range(0, 3).Select(i => Add<EquipCardObject>("Slot" + i, equip.transform)).ToArray());

        // There is one list button per normal card in the resource bundle. Each lambda gets its
        // own i, so each button reports its own card index.
        var cards = Enumerable.Range(0, BundlePackage.resourceBundle.GetNormalCard().Length).Select(i =>
        {
            var button = Add<TitleButtonUI>("Card" + i, equip.transform);
            button.onSubmit.AddListener(() => equip.OnEquipCard(i));
            Mark(button);
            Get<UnityEvent>(button, "onSelected").AddListener(() => equip.OnSelectedCard(i));
            Label(Get<GameObject>(button.gameObject.AddComponent<EquipCardObject>(), "selectedObject").transform, "장착");
            return button;
        }).ToArray();
        Set(equip, "listCards", cards.Select(c => c.GetComponent<EquipCardObject>()).ToArray());

        var modes = Enumerable.Range(0, (int)MODE.Count).Select(i =>
        {
            var button = Add<EquipModeButton>(((MODE)i).ToString(), equip.transform);
            Label(button.transform, ((MODE)i).ToString());
            Check(Get<Toggle>(button, "modeToggle"));
            button.onSubmit.AddListener(() => equip.OnSubmitMode(i));
            return button;
        }).ToArray();
        Set(equip, "modeButtons", modes);

        Row(cards);
        Row(modes);
        // Down from card i goes to mode i * modes / cards with integer division, which spreads
        // cards evenly. With 12 cards and 4 modes, card 7 maps to 7 * 4 / 12 = 2.
        for (int i = 0; i < cards.Length; i++) cards[i].SetNavigation(modes[i * modes.Length / cards.Length], KeyCode.DownArrow);
        // Up from a mode uses the reverse mapping. With the same counts, mode 2 maps to card 2 *
        // 12 / 4 = 6.
        for (int i = 0; i < modes.Length; i++) modes[i].SetNavigation(cards[i * cards.Length / modes.Length], KeyCode.UpArrow);
        return equip;
    }

    /// <summary>버튼을 좌우로 잇는다.</summary>
    private static void Row(UIButton[] buttons)
    {
        // The ends get null neighbours, so the first button has no left link and the last has no
        // right link.
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].SetNavigation(i > 0 ? buttons[i - 1] : null, KeyCode.LeftArrow);
            buttons[i].SetNavigation(i < buttons.Length - 1 ? buttons[i + 1] : null, KeyCode.RightArrow);
        }
    }

    /// <summary>업적(덧씌우는 씬): 업적마다 레벨, 설명, 진행, 보상, 그리고 가진 스톤.</summary>
    private static void ArchivementScene()
    {
        // The close clip's end event is OnEndClose here, while the shop passes OnEndCloseShop.
        var window = Archive("Archivement", "ShowArchive", "CloseArchive", "OnEndClose");
        window.onClose.AddListener(window.OnCloseArchivement);
        Label(window.transform, "업적: ↑ ↓ 로 고르기, ESC 로 닫기");
        var manager = Add<ArchiveManager>("ArchiveManager", window.transform);
        Set(manager, "prefab", SharedAssets.archivePanel);
        // The caption is placed under the reward text object rather than replacing its text.
        Label(Get<TMP_Text>(manager, "rewardText").transform, "보유 스톤");
        Get<Image>(manager, "arrowUp").sprite = SharedAssets.Sprite("▲");
        Get<Image>(manager, "arrowDown").sprite = SharedAssets.Sprite("▼");
    }

    /// <summary>상점(덧씌우는 씬): 스킨과 타격음 목록, 첫 방문의 튜토리얼, 사기 전에 묻는 팝업.</summary>
    private static void ShopScene()
    {
        var window = Archive("Shop", "ShowShop", "CloseShop", "OnEndCloseShop");
        window.onClose.AddListener(window.OnCloseShop);
        Label(window.transform, "상점: ← → 로 스킨과 타격음, ↑ ↓ 로 물건, Enter 로 구매, ESC 로 닫기");
        // 두 목록이 함께 쓰는 가진 스톤
        var stone = Label(window.transform, string.Empty, "stoneText");
        Label(stone.transform, "보유 스톤");
        // Both shelves receive the same stone label, so either one updates the single count shown.
        var gear = Shelf<ShopManagerGear>(window, "Skin", "스킨", SharedAssets.shopGears, stone);
        var hit = Shelf<ShopManagerHit>(window, "Hit", "타격음", SharedAssets.shopHits, stone);
        // The shelves link sideways in both directions, which matches the ← → switch described in
        // the label.
        gear.SetNavigation(hit, KeyCode.RightArrow);
        hit.SetNavigation(gear, KeyCode.LeftArrow);

        var tutorial = Tutorial(window.transform, "ShopTutorial",
            "상점입니다.\\n업적을 달성해 모은 스톤으로 스킨과 타격음을 살 수 있습니다.",
            "← → 키로 스킨과 타격음을, ↑ ↓ 키로 물건을 고르고 Enter 키로 삽니다.\\n산 것은 곡 선택의 옷장(Ctrl)에서 장착합니다.");
        // The tutorial is switched on at build time, so it appears as soon as the shop opens.
        tutorial.gameObject.SetActive(true);
        Set(window, "tutorial", tutorial);

        var popup = Add<ShopPopup>("ShopPopup", window.transform);
        // The popup gets two button texts, button0 and button1. ToArray<TMP_Text> types the array
        // as the field expects.
        Set(popup, "buttonTexts", Enumerable.Range(0, 2).Select(i => Add<TextMeshProUGUI>("button" + i, popup.transform)).ToArray<TMP_Text>());
    }

    /// <summary>업적과 상점의 창: 나타나는 연출이 끝나면 입력을 받고, 닫는 연출이 끝나면 씬을 내린다.</summary>
    private static ArchiveBase Archive(string name, string show, string close, string onEndClose)
    {
        // The window is added with no parent, making it its own root in the overlaid scene.
        var window = Add<ArchiveBase>(name);
        var anim = Own<Animation>(window, "anim");
        // The show clip carries two events, OnImpact and OnEndShow. The close clip carries the end
        // event passed in by the caller.
        Clip(anim, show, 0.5f, "OnImpact", "OnEndShow");
        Clip(anim, close, 0.5f, onEndClose);
        return window;
    }

    /// <summary>상점의 한 목록(datas 는 그 목록의 형의 배열).</summary>
    private static T Shelf<T>(ArchiveBase window, string name, string label, object datas, TMP_Text stone) where T : ShopManager
    {
        var shelf = Add<T>(name, window.transform);
        Label(shelf.transform, label);
        // datas is passed through unchanged, so the caller must supply the array type the shelf's
        // field declares.
        Set(shelf, "datas", datas);
        Set(shelf, "prefab", SharedAssets.shopPanel);
        Get<Image>(shelf, "panelImage").sprite = SharedAssets.Sprite("select");
        Set(shelf, "slider", Add<CustomSlider>("Slider", shelf.transform));
        Set(shelf, "rewardText", stone);
        // The purchase handler is added before the window's OnSubmit, so on submit the shelf acts
        // first and the window second.
        shelf.onSubmit.AddListener(shelf.OnBuyItem);
        shelf.onSubmit.AddListener(window.OnSubmit);
        return shelf;
    }
}
