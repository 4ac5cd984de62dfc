/*
 * Option menu loaded as an additive scene through the static Show. Show stores the calling scene
 * type and close callback in static fields and refuses to open while a menu is open. Awake hides
 * every window and button, then shows only the buttons listed for that scene type and chains
 * up/down navigation between them. OnCloseOption stores the command and plays the close animation.
 * When the scene unloads, OnDestroy passes the command to the callback and clears the open flag.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Option : Singleton<Option>
{
    [Serializable]
    public class TypeButton
    {
        public SCENE type;

        public UIButton[] buttons;
    }

    public enum SCENE
    {
        Title,
        Main,
        Game,
        Story,
        Editor,
        Timming
    }

    [SerializeField] private MenuWindow[] windows;
    [SerializeField] private UIButton[] buttons;
    [SerializeField] private TypeButton[] typeButtons;

    private Animation anim;

    private string command;
    private bool isClosing;

    private static SCENE scene;
    private static Action<string> onCloseOption;
    private static bool isOpenOption;

    protected void Awake()
    {
        base.Awake();
        Windows.OpenWindow(gameObject);

        // 초기화
        anim = GetComponent<Animation>();
        anim.Play("Option_Show");
        AudioManager.Instance.PlaySe(AudioManager.SE.OpenOption, true);

        foreach (var bg in windows) bg.gameObject.SetActive(false);
        foreach (var button in buttons) button.gameObject.SetActive(false);

        // First throws if no TypeButton entry matches the scene type.
        var shownButtons = typeButtons.First(t => t.type == scene).buttons;
        for (int i = 0; i < shownButtons.Length; i++)
        {
            shownButtons[i].gameObject.SetActive(true);
            // Moves each shown button to the end of its parent in list order.
            shownButtons[i].transform.SetAsLastSibling();

            // Navigation does not wrap: the first button has no up target and the last has no down
            // target.
            shownButtons[i].SetNavigation(i > 0 ? shownButtons[i - 1] : null, KeyCode.UpArrow);
            shownButtons[i].SetNavigation(i < shownButtons.Length - 1 ? shownButtons[i + 1] : null, KeyCode.DownArrow);
        }

        // The first window is always the one shown on opening.
        windows[0].gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        // The command is null if the object is destroyed without OnCloseOption having run.
        onCloseOption?.Invoke(command);

        Windows.CloseWindow(gameObject);
        isOpenOption = false;
    }

    public void OnCloseOption(string command)
    {
        // Repeated close requests are ignored, so the first command is the one passed on.
        if (isClosing)
            return;

        this.command = command;
        isClosing = true;

        foreach (var bg in windows)
            bg.OnClosingAllPanel();

        anim.Play("Option_Close");
    }

    public void OnClose() => SceneManager.UnloadSceneAsync("Option");

    public static bool Show(SCENE scene, Action<string> onCloseOption)
    {
        if (isOpenOption)
            return false;

        Option.scene = scene;
        Option.onCloseOption = onCloseOption;

        isOpenOption = true;
        SceneManager.LoadSceneAsync("Option", LoadSceneMode.Additive);
        return true;
    }
}
