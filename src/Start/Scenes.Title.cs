/*
 * Builds the title scene. A TitleManager sits on the root, three menu windows are stacked under
 * its menu object, and a credits window and a failure tutorial follow; all of them are handed to
 * the manager with Set. Swap changes windows by hiding one and showing another. Each window's
 * onClose steps back one level, except the first window, whose onClose opens options. MenuButton
 * adds a labelled button with its submit listener, and Mark gives title buttons a ▶ that follows
 * selection. Chain links a window's buttons for the arrow keys, so it runs after all of that
 * window's buttons exist.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public static partial class Scenes
{
    /// <summary>타이틀: 아무 키나 누르면 메뉴, 메뉴는 방향키와 Return.</summary>
    private static void Title()
    {
        var root = Obj("Title");
        var title = root.AddComponent<TitleManager>();
        Clip(root.AddComponent<Animation>(), "Title", 1f, "OnStartTitle");

        var menu = Get<GameObject>(title, "menuObject").transform;

        // 1: 스토리, 일반, 옵션, 크레딧, 종료
        var panel1 = Add<MenuWindow>("MenuPanel1", menu);
        var panel2 = Add<MenuWindow>("MenuPanel2", menu, false);
        var panel3 = Add<MenuWindow>("MenuPanel3", menu, false);
        // Story only moves on to the second window. Games are started from windows two and three.
        var story = MenuButton<TitleButtonUI>(panel1, "Story", () => Swap(panel1, panel2));
        var normal = MenuButton<TitleButtonUI>(panel1, "Normal", title.PlayNormalMode);
        MenuButton<TitleButtonUI>(panel1, "Option", title.OpenOption);
        MenuButton<TitleButtonUI>(panel1, "Credit", title.OpenCredit);
        MenuButton<TitleButtonUI>(panel1, "Exit", title.ExitGame);
        Chain(panel1);
        // 첫 메뉴에서 ESC 는 옵션(다른 메뉴에서는 앞 메뉴로)
        panel1.onClose.AddListener(title.OpenOption);
        HitSound();

        // 2: 새 스토리, 이어하기
        MenuButton<TitleButtonUI>(panel2, "StoryNew", () => Swap(panel2, panel3));
        var proceed = MenuButton<TitleButtonUI>(panel2, "Continue", title.PlayStoryContinue);
        Chain(panel2);
        panel2.onClose.AddListener(() => Swap(panel2, panel1));

        // 3: 난이도
        UIButton hard = null;
        // GetValues returns values sorted by their underlying number, so the buttons appear in
        // that order and Count is skipped. Copying into index gives each lambda its own difficulty
        // number.
        foreach (STORY_DIFFICULT d in Enum.GetValues(typeof(STORY_DIFFICULT)))
        {
            if (d == STORY_DIFFICULT.Count) continue;
            int index = (int)d;
            var button = MenuButton<TitleButtonDifficult>(panel3, d.ToString(), () => title.PlayStoryNew(index));
            if (d == STORY_DIFFICULT.Hard) hard = button;
        }
        Chain(panel3);
        panel3.onClose.AddListener(() => Swap(panel3, panel2));

        Set(title, "menuPanel1", panel1);
        Set(title, "menuPanel2", panel2);
        Set(title, "menuPanel3", panel3);
        Set(title, "normalButton", normal);
        Set(title, "continueButton", proceed);
        Set(title, "hardModeButon", hard);
        Set(title, "developWindow", Credits(root.transform, title));
        Set(title, "failTutorial", Tutorial(root.transform, "FailTutorial", "스토리에 실패했습니다.\\n목숨이 남아 있다면 다시 도전할 수 있습니다."));
    }

    /// <summary>메뉴 창에 글이 달린 버튼을 더하고, Return 을 그 처리기에 잇는다.</summary>
    public static T MenuButton<T>(MenuWindow window, string label, UnityAction onSubmit) where T : UIButton
    {
        var button = Add<T>(label, window.transform);
        Label(button.transform, label);
        // A null handler adds no listener. Credits passes null and attaches OnSelectDeveloper
        // itself.
        if (onSubmit != null) button.onSubmit.AddListener(onSubmit);
        // The type test checks the runtime object, so a button of any type derived from
        // TitleButtonUI also gets the marker.
        if (button is TitleButtonUI title) Mark(title);
        return button;
    }

    /// <summary>고른 버튼의 표시(▶).</summary>
    public static void Mark(TitleButtonUI button)
    {
        var mark = Label(button.transform, "▶", "Selected");
        mark.gameObject.SetActive(false);
        Get<UnityEvent>(button, "onSelected").AddListener(() => mark.gameObject.SetActive(true));
        Get<UnityEvent>(button, "onDeselected").AddListener(() => mark.gameObject.SetActive(false));
    }

    /// <summary>창의 버튼을 위아래로 잇는다.</summary>
    public static void Chain(MenuWindow window)
    {
        // Passing true includes inactive children, so windows built hidden still get linked. The
        // order follows the hierarchy, which is the order in which MenuButton added the buttons.
        var buttons = window.GetComponentsInChildren<UIButton>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            // Navigation doesn't wrap. With five buttons, the first has no Up target and the fifth
            // has no Down target.
            buttons[i].SetNavigation(i > 0 ? buttons[i - 1] : null, KeyCode.UpArrow);
            buttons[i].SetNavigation(i < buttons.Length - 1 ? buttons[i + 1] : null, KeyCode.DownArrow);
        }
    }

    private static void Swap(MenuWindow from, MenuWindow to)
    {
        from.gameObject.SetActive(false);
        to.gameObject.SetActive(true);
    }

    /// <summary>크레딧: 팀원마다 한 버튼, 고르면 그 사람의 말.</summary>
    private static DevelopWindow Credits(Transform parent, TitleManager title)
    {
        var window = Add<DevelopWindow>("DevelopWindow", parent, false);
        // Numbers are padded to two digits. For example, i = 7 gives Developer07, the name 팀원07
        // and the sprite developer07.
        var developers = Enumerable.Range(1, 22).Select(i =>
        {
            var developer = MenuButton<Developer>(window, "Developer" + i.ToString("00"), null);
            Get<TMPro.TMP_Text>(developer, "nameText").text = "팀원" + i.ToString("00");
            Get<UnityEngine.UI.Image>(developer, "oneImage").sprite = SharedAssets.Sprite("developer" + i.ToString("00"));
            developer.onSubmit.AddListener(developer.OnSelectDeveloper);
            return developer;
        }).ToArray();
        // Only the first two buttons, Developer01 and Developer02, get the alternate sprite.
        foreach (var developer in developers.Take(2)) Set(developer, "changeSprite", SharedAssets.Sprite("developer_egg"));
        Set(window, "developers", developers);
        Set(window, "textAnim", Add<TextAnimation>("textAnim", window.transform));
        Label(Get<GameObject>(window, "nextIcon").transform, "▼");
        Chain(window);
        // Closing hides the window first and then notifies the TitleManager.
        window.onClose.AddListener(() =>
        {
            window.gameObject.SetActive(false);
            title.OnCloseCredit();
        });
        return window;
    }

    /// <summary>한 장씩 Return 으로 넘기는 튜토리얼.</summary>
    public static StoryTutorial Tutorial(Transform parent, string name, params string[] pages)
    {
        var tutorial = Add<StoryTutorial>(name, parent, false);
        // Each page becomes a hidden label child named Page0, Page1 and so on. With no pages, the
        // panels array is empty.
        Set(tutorial, "panels", pages.Select((text, i) =>
        {
            var page = Label(tutorial.transform, text, "Page" + i).gameObject;
            page.SetActive(false);
            return page;
        }).ToArray());
        Set(tutorial, "seEffectPrefab", SharedAssets.seEffect);
        return tutorial;
    }
}
