/*
 * Opens the option menu on Escape, and in Game and Timming scenes also when the application loses
 * focus, unless a window is showing or input is locked. A half-second delay after Start and after
 * most closes blocks reopening. The close callback forwards the command to onClosePause.
 */
using UnityEngine;
using UnityEngine.Events;

public class OptionHandler : MonoBehaviour
{
    [SerializeField] private Option.SCENE optionType;

    [SerializeField] private UnityEvent onOpenPause;
    [SerializeField] private UnityEvent<string> onClosePause;

    private const float INPUT_DELAY = 0.5f;
    private float inputDelay;
    private bool isPauseScene;

    /// <summary>
    /// Static, so SwitchLock affects every handler; Awake resets it so a new handler starts
    /// unlocked.
    /// </summary>
    private static bool isLock;

    private void Awake()
    {
        isLock = false;
    }

    private void Start()
    {
        isPauseScene = optionType == Option.SCENE.Game || optionType == Option.SCENE.Timming;
        inputDelay = INPUT_DELAY;
    }

    private void Update()
    {
        if (Windows.isShowing || isLock)
            return;

        if ((inputDelay = Mathf.Clamp(inputDelay - Time.deltaTime, 0f, INPUT_DELAY)) > 0f)
            return;

        // && binds tighter than ||, so this means (unfocused in a pause scene) or Escape pressed.
        if (!Application.isFocused && isPauseScene || Input.GetKeyDown(KeyCode.Escape))
            OpenOption();
    }

    private void OpenOption()
    {
        if (Option.Show(optionType, CloseOption))
            onOpenPause?.Invoke();
    }

    private void CloseOption(string command)
    {
        try
        {
            // Unity's == reports a destroyed object as null, so a callback arriving after this
            // handler is gone does nothing.
            if (gameObject == null)
                return;
        }
        catch { return; }

        // Only "continue" skips the delay, letting the menu reopen at once.
        if (command != "continue")
            inputDelay = INPUT_DELAY;

        onClosePause?.Invoke(command);
    }

    public static void SwitchLock(bool isLock) => OptionHandler.isLock = isLock;
}
