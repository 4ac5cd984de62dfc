using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>옵션 버튼마다의 명령(닫을 때 씬의 처리기가 받는다).</summary>
    private static readonly (string label, string command)[] optionCommands =
    {
        ("Continue", "continue"), ("Retry", "retry"), ("Select", "goSelect"), ("Timming", "timming"), ("Title", "goTitle"), ("Exit", "exitGame"),
    };

    /// <summary>씬마다 보이는 첫 창의 버튼.</summary>
    private static readonly Dictionary<Option.SCENE, string[]> optionMenus = new Dictionary<Option.SCENE, string[]>
    {
        [Option.SCENE.Title] = new[] { "continue", "timming" },
        [Option.SCENE.Main] = new[] { "continue", "timming", "goTitle", "exitGame" },
        [Option.SCENE.Game] = new[] { "continue", "retry", "goSelect" },
        [Option.SCENE.Story] = new[] { "continue" },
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
        Clip(anim, "Option_Close", 0.3f, "OnClose");
        var option = root.AddComponent<Option>();

        var menu = Add<MenuWindow>("Menu", root.transform, false);
        menu.onClose.AddListener(() => option.OnCloseOption("continue"));
        var buttons = optionCommands.ToDictionary(c => c.command, c => (UIButton)MenuButton<TitleButtonUI>(menu, c.label, () => option.OnCloseOption(c.command)));
        Set(option, "windows", new[] { menu });
        Set(option, "buttons", buttons.Values.ToArray());
        Set(option, "typeButtons", optionMenus.Select(m => new Option.TypeButton { type = m.Key, buttons = m.Value.Select(c => buttons[c]).ToArray() }).ToArray());
    }
}
