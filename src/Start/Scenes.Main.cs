/*
 * Builds the music select scene in code, with a lister component at the centre whose private
 * fields are filled with the info panel, option handler, slider, category toggles, nine bars,
 * tutorial, random level window and loading panel. The lister is created first because every later
 * part is either stored on it or wired to one of its callbacks. The loading screen is built twice:
 * once under MainLoading and once under a separate root-level fader. MainMenus runs last because
 * it appends pages to the normalTutorial that is stored just before it.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>곡 선택: 카테고리, 곡 목록(막대 9개가 돌며 채워짐), 곡 정보, 로딩, 튜토리얼, 랜덤 레벨 창.</summary>
    private static void MusicSelect()
    {
        HitSound();
        var root = Obj("Main").transform;
        var lister = Add<MainMusicLister>("MainMusicLister", root);
        // 화면이 밝아진 뒤 입력을 받고, 곡을 고르면 화면을 가린 뒤 로딩을 시작한다.
        Clip(lister.gameObject.AddComponent<Animation>(), "Main_Start", 1f, "OnEndFadeIn");
        // Own discards whatever screenMaskAnim held and puts an Animation on the lister's own
        // object, so the ScreenMask clip's OnLoading event reaches the lister. Auto play is turned
        // off so the mask plays only when it is started.
        var mask = Own<Animation>(lister, "screenMaskAnim");
        mask.playAutomatically = false;
        Clip(mask, "ScreenMask", 0.5f, "OnLoading");

        var info = Add<MainMusicInfo>("MusicInfo", root);
        InfoPanel(info);
        Set(lister, "musicInfo", info);
        Set(lister, "optionHandler", Handler(root, Option.SCENE.Main, null, lister.OnCloseOption));
        Set(lister, "slider", Add<CustomSlider>("Slider", root));

        var group = Add<ToggleGroup>("Categorys", root);
        // There is one category per NORMAL_CATEGORY value below Count. All of them share one
        // ToggleGroup, so at most one is on at a time, and Check gives each toggle a visible
        // checkmark.
        Set(lister, "categorys", Enumerable.Range(0, (int)NORMAL_CATEGORY.Count).Select(i =>
        {
            var category = Add<MainCategory>(((NORMAL_CATEGORY)i).ToString(), group.transform);
            Check(Get<Toggle>(category, "toggle")).group = group;
            Get<GameObject>(category, "lockImage").AddComponent<Image>().sprite = SharedAssets.locked;
            return category;
        }).ToArray());

        var view = Get<RectTransform>(lister, "viewRect");
        // The height fits nine bars at 85 units each, minus 10: 85 * 9 - 10 = 755, so the view is
        // 800 by 755.
        view.sizeDelta = new Vector2(800, 85 * 9 - 10);
        // barRect is reparented under viewRect, so the bars created below sit inside the view.
        Move(lister, "barRect", view);
        Set(lister, "bars", Enumerable.Range(0, 9).Select(i =>
        {
            var bar = Add<MainMusicBar>("Bar" + i, Get<RectTransform>(lister, "barRect"));
            var select = Get<Image>(bar, "selectImage");
            select.type = Image.Type.Filled;
            select.sprite = SharedAssets.Sprite("select");
            // Each bar gets four record ranks, one per MODE index 0 to 3, and each rank object is
            // named after its mode.
            Set(bar, "recordRanks", Enumerable.Range(0, 4).Select(m => RecordRank(bar.transform, ((MODE)m).ToString())).ToArray());
            return bar;
        }).ToArray());

        var tutorial = Tutorial(root, "NormalTutorial",
            "곡 선택 화면입니다.\\n↑ ↓ 키로 곡을, ← → 키로 난이도를 고릅니다.",
            "[ ] 키로 카테고리를, 1 2 키로 노트 속도를 바꿉니다.",
            "Enter 키로 게임을 시작하고, Tab 키로 원본 영상을 봅니다.\\nESC 키로 옵션을, F1 키로 이 안내를 다시 엽니다.");
        Get<UnityEvent<int>>(tutorial, "tutorialEvent").AddListener(lister.TutorialEvent);
        Set(lister, "normalTutorial", tutorial);

        var random = Add<MainRandomLevel>("RandomLevel", root, false);
        Label(random.transform, "랜덤 레벨: ← → 로 범위, Enter 로 닫기");
        Set(random, "levelToggles", Toggles(random.transform, "Level", 20));
        MenuButton<MainRandomButton>(random, "Min", null);
        // Min keeps the button's default type. Max gets its type set by parsing "Max" into the
        // non-public nested TYPE enum through reflection.
        Set(MenuButton<MainRandomButton>(random, "Max", null), "type", Enum.Parse(typeof(MainRandomButton).GetNestedType("TYPE", BindingFlags.NonPublic), "Max"));
        Chain(random);
        random.onClose.AddListener(random.ClosePanel);
        Set(lister, "randomLevel", random);

        var loading = Add<MainLoading>("MainLoading", root);
        Set(loading, "panel", Loading(loading.transform));
        // 게임 씬까지 남아 가려 주는 로딩 화면(루트여야 남는다)
        var fader = Add<LoadingFader>("LoadingFader");
        // The fader gets its own loading panel, separate from the one built for MainLoading.
        Set(fader, "panel", Loading(fader.transform));

        // This must come after normalTutorial is set, because MainMenus reads that tutorial and
        // extends its pages.
        MainMenus(lister, root);
    }

    /// <summary>옷장과 장비 창(closetManager, equipManager)과 그 튜토리얼 장은 메뉴 쪽 파일이 더한다.</summary>
    static partial void MainMenus(MainMusicLister lister, Transform root);

    /// <summary>곡 정보 패널: 모드 토글, 레벨 칸, 랭크 그림, 모드 표시.</summary>
    public static void InfoPanel(MainMusicInfo info)
    {
        Set(info, "rankSprites", SharedAssets.ranks);
        Get<Image>(info, "fullComboImage").sprite = SharedAssets.Sprite("fullcombo");
        // Each mode flag frame gets a text label naming the flag.
        foreach (var (field, text) in new[] { ("plusFrame", "PLUS"), ("equipFrame", "EQUIP"), ("autoModeFrame", "AUTO"), ("mirrorFrame", "MIRROR"), ("lineRandomFrame", "RANDOM") })
            Label(Get<GameObject>(info, field).transform, text);
        Set(info, "modeToggles", Enumerable.Range(0, (int)MODE.Count).Select(i =>
        {
            var mode = Add<ModeToggle>(((MODE)i).ToString(), info.transform);
            Get<Toggle>(mode, "toggle").graphic = Get<Image>(mode, "onSpriteRenderer");
            return mode;
        }).ToArray());
        // The normal level row has 15 cells and the minsu row has 5. Toggles names them Level1
        // upward.
        Set(info, "levelToggles", Toggles(Get<GameObject>(info, "normalLevel").transform, "Level", 15));
        Set(info, "minsuLevelToggles", Toggles(Get<GameObject>(info, "minsuLevel").transform, "Level", 5));
        Label(Get<GameObject>(info, "randomLevel").transform, "???");
    }

    /// <summary>
    /// Builds a rank display for one mode, using the shared rank sprites and the full combo sprite.
    /// </summary>
    private static MainRecordRank RecordRank(Transform parent, string name)
    {
        var rank = Add<MainRecordRank>(name, parent);
        Set(rank, "rankSprites", SharedAssets.ranks);
        Get<Image>(rank, "fullComboImage").sprite = SharedAssets.Sprite("fullcombo");
        return rank;
    }

    /// <summary>로딩 화면: 곡 이름, 가수, 진행률, 레벨 칸, 모드(+ 는 플러스).</summary>
    public static LoadingPanel Loading(Transform parent)
    {
        // This is called once for MainLoading and once for the fader, so each owner gets its own
        // panel and level cells.
        var panel = Add<LoadingPanel>("LoadingPanel", parent);
        var level = Add<LevelPanel>("LevelPanel", panel.transform);
        Set(level, "levelToggles", Toggles(level.transform, "Level", 15));
        Set(level, "minsuLevelToggles", Toggles(level.transform, "Minsu", 5));
        Set(panel, "levelPanel", level);
        Set(panel, "modePanels", ModePanels(panel.transform));
        return panel;
    }

    /// <summary>모드마다의 표시(일반 넷, 플러스 넷).</summary>
    private static GameObject[] ModePanels(Transform parent)
    {
        // Builds eight labels. Index i shows mode i % 4, with "+" appended from index 4 onward, so
        // Mode5 shows mode 1 followed by "+".
        return Enumerable.Range(0, 8).Select(i => Label(parent, (MODE)(i % 4) + (i < 4 ? string.Empty : "+"), "Mode" + i).gameObject).ToArray();
    }
}
