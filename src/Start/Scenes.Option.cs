/*
 * Builds the overlaid option scene: a menu of command buttons, settings windows for sound,
 * display, game, keys and system, and per-scene lists of which commands the first menu shows. Each
 * command button closes the option with its command string, which the calling scene's handler then
 * receives. Command buttons are created once and reused, since typeButtons refers back to them
 * through their command. Settings windows open from a column of category buttons to the right of
 * the commands, and each one closes by deactivating itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>옵션 버튼마다의 명령(닫을 때 씬의 처리기가 받는다).</summary>
    private static readonly (string label, string command)[] optionCommands =
    {
        ("Continue", "continue"), ("Retry", "retry"), ("Select", "goSelect"), ("Timming", "timming"), ("Title", "goTitle"), ("Exit", "exitGame"), ("Title", "goTitleStory"),
    };

    /// <summary>씬마다 보이는 첫 창의 버튼.</summary>
    private static readonly Dictionary<Option.SCENE, string[]> optionMenus = new Dictionary<Option.SCENE, string[]>
    {
        [Option.SCENE.Title] = new[] { "continue", "timming" },
        [Option.SCENE.Main] = new[] { "continue", "timming", "goTitle", "exitGame" },
        [Option.SCENE.Game] = new[] { "continue", "retry", "goSelect" },
        [Option.SCENE.Story] = new[] { "continue", "goTitleStory" },
        [Option.SCENE.Editor] = new[] { "continue" },
        [Option.SCENE.Timming] = new[] { "continue" },
    };

    /// <summary>옵션(덧씌우는 씬): 첫 창에서 씬마다 정해진 버튼만 보인다. 다른 창(음량, 화면, 키...)은 windows 뒤에 더한다.</summary>
    private static void OptionScene()
    {
        var root = Obj("Option");
        var anim = root.AddComponent<Animation>();
        anim.playAutomatically = false;
        Clip(anim, "Option_Show", 0.3f);
        // Only the close clip fires an event, OnClose, when it finishes.
        Clip(anim, "Option_Close", 0.3f, "OnClose");
        var option = root.AddComponent<Option>();

        var menu = Add<MenuWindow>("Menu", root.transform, false);
        // Closing the menu itself counts as choosing "continue".
        menu.onClose.AddListener(() => option.OnCloseOption("continue"));
        // Each lambda keeps its own entry, so every button sends its own command when pressed.
        var buttons = optionCommands.ToDictionary(c => c.command, c => (UIButton)MenuButton<TitleButtonUI>(menu, c.label, () => option.OnCloseOption(c.command)));
        Set(option, "windows", OptionWindows(root.transform, menu, buttons));
        Set(option, "buttons", buttons.Values.ToArray());
        // Each scene becomes a TypeButton holding the shared buttons for its commands. For
        // example, Game gets the continue, retry and goSelect buttons.
        Set(option, "typeButtons", optionMenus.Select(m => new Option.TypeButton { type = m.Key, buttons = m.Value.Select(c => buttons[c]).ToArray() }).ToArray());
    }

    /// <summary>설정 창들: 첫 창의 명령 오른쪽 줄(음량, 화면, 게임, 키, 시스템)에서 Enter 로 열고, ESC 로 닫는다.</summary>
    private static MenuWindow[] OptionWindows(Transform root, MenuWindow menu, Dictionary<string, UIButton> commands)
    {
        var sound = Add<MenuWindow>("Sound", root, false);
        Label(sound.transform, "음량: ↑ ↓ 로 고르고 ← → 로 0에서 10, ESC 로 닫기");
        var volumnNames = new[] { "마스터", "배경음", "타격음", "효과음", "음성" };
        // (int)v indexes the five Korean names, so the enum values must stay within 0 to 4.
        foreach (OptionVolumn.VOLUMN v in System.Enum.GetValues(typeof(OptionVolumn.VOLUMN)))
        {
            var volumn = Setting<OptionVolumn>(sound, v.ToString(), volumnNames[(int)v], null, v);
            // Ten toggles per volume row, named Volumn1 to Volumn10.
            Set(volumn, "volumnToggles", Toggles(volumn.transform, "Volumn", 10));
            Set(volumn, "menuWindow", sound);
        }

        var display = Add<MenuWindow>("Display", root, false);
        Label(display.transform, "화면: ↑ ↓ 로 고르고 ← → 로 바꾸기, ESC 로 닫기");
        Setting<OptionDisplay>(display, "Mode", "화면 모드", "displayTexts", OptionDisplay.DISPLAY_SETTING.Display);
        Setting<OptionDisplay>(display, "Resolution", "해상도", "displayTexts", OptionDisplay.DISPLAY_SETTING.Resolution);
        // The refresh rate row has no type and only a value text.
        Setting<OptionRefreshRate>(display, "RefreshRate", "주사율", "rateTexts");

        var game = Add<MenuWindow>("Game", root, false);
        Label(game.transform, "게임: ↑ ↓ 로 고르고 ← → 로 바꾸기, ESC 로 닫기");
        Setting<OptionGameSetting>(game, "Video", "영상 표시", "settingTexts", OptionGameSetting.GAME_SETTING.Video);
        Setting<OptionGameSetting>(game, "GearPosition", "기어 위치", "settingTexts", OptionGameSetting.GAME_SETTING.GearPosition);
        Setting<OptionGameSetting>(game, "EndFast", "곡 끝 속도", "settingTexts", OptionGameSetting.GAME_SETTING.EndFast);

        // 키: 줄을 고르고 Enter 를 누르면 다음에 누른 키가 그 줄의 키가 된다(ESC 는 취소).
        var key = Add<OptionKeyManager>("Key", root, false);
        Label(key.transform, "키 설정: ← → 로 줄, Enter 뒤에 바꿀 키를 누르기, ESC 로 닫기");
        var popup = Get<Animation>(key, "popupAnim");
        Clip(popup, "PopupSideOpen", 0.2f);
        ShownWhilePlaying(Clip(popup, "PopupSideClose", 0.2f), string.Empty);
        Label(popup.transform, "바꿀 키를 누르세요 (ESC: 취소)");
        var keys = Enumerable.Range(0, 4).Select(i =>
        {
            // The visible lane number is i + 1, so Key0 is shown as lane 1.
            var lane = Setting<OptionKey>(key, "Key" + i, (i + 1) + "번 줄", null);
            // Each lane's submit passes its own index to the key manager.
            lane.onSubmit.AddListener(() => key.OnChangeKey(i));
            return lane;
        }).ToArray();
        Set(key, "keys", keys);

        var system = Add<OptionSystemManager>("System", root, false);
        Label(system.transform, "시스템: Enter 로 데이터 삭제, ESC 로 닫기");
        Set(system, "popup", Singleton<Popup>.Instance);
        MenuButton<TitleButtonUI>(system, "DeleteData", system.OnSystemRemoved);

        var windows = new[] { sound, display, game, key, system };
        var categories = windows.Select(w =>
        {
            // The key window links its lanes sideways with Row, while the other windows use Chain.
            if (w == key) Row(keys);
            else Chain(w);
            w.onClose.AddListener(() => w.gameObject.SetActive(false));
            // Each window's open button is named after the window and is added to the menu after
            // the command buttons.
            var open = MenuButton<TitleButtonUI>(menu, w.name, () => w.gameObject.SetActive(true));
            // Left from any category button returns to the continue command.
            open.SetNavigation(commands["continue"], KeyCode.LeftArrow);
            return open;
        }).ToArray();
        for (int i = 0; i < categories.Length; i++)
        {
            // The category buttons form a vertical column with open ends at the top and bottom.
            categories[i].SetNavigation(i > 0 ? categories[i - 1] : null, KeyCode.UpArrow);
            categories[i].SetNavigation(i < categories.Length - 1 ? categories[i + 1] : null, KeyCode.DownArrow);
        }
        // Right from any command goes to the first category, which is the Sound button.
        foreach (var command in commands.Values) command.SetNavigation(categories[0], KeyCode.RightArrow);
        // Option 이 씬마다의 명령을 맨 뒤로 옮기므로, 처음 고른 것은 첫 명령(Continue)이다.
        menu.firstIndex = categories.Length;
        // The menu is placed first, followed by the five settings windows in build order.
        return windows.Prepend(menu).ToArray();
    }

    /// <summary>설정 한 줄: 이름과, 값을 보여 줄 글(textField 가 있으면).</summary>
    private static T Setting<T>(MenuWindow window, string name, string label, string textField, object type = null) where T : UIButton
    {
        // type and textField are optional, and only the parts that are given are set.
        var button = Add<T>(name, window.transform);
        Label(button.transform, label);
        if (type != null) Set(button, "type", type);
        // The value text is passed as a one-element array and is named "value".
        if (textField != null) Set(button, textField, new[] { Label(button.transform, string.Empty, "value") });
        return button;
    }
}
