/*
 * A Judgement used in the calibration scene. It blocks key input for one second after Start, while
 * still running miss and end checks every frame once music is set. Every TryJudge result is
 * forwarded through onHitOffset together with the perfect window in milliseconds and the note
 * time. The hotKeys labels show the current four-key bindings, and OnCloseOption refreshes them
 * after the options close.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class TimmingJudgement : Judgement
{
    [Header("Timming")]
    [SerializeField] private TMP_Text[] hotKeys;
    /// <summary>
    /// Arguments are the judgement result, the perfect window in milliseconds and the note time, in
    /// that order.
    /// </summary>
    [SerializeField] private UnityEvent<JUDGE, double, double> onHitOffset;

    /// <summary>
    /// Starts true so presses made right after the scene opens are ignored.
    /// </summary>
    private bool isDelay = true;

    new protected void Start()
    {
        base.Start();
        UpdateHotKeyText();

        isDelay = true;
        // Clears isDelay after one second.
        StartCoroutine(Delay());
    }

    private System.Collections.IEnumerator Delay()
    {
        yield return new WaitForSeconds(1f);
        isDelay = false;
    }

    new protected void Update()
    {
        if (!music.isSetMusic) return;

        // Misses and the end check keep running during the delay or while a window is open; only
        // key input is blocked.
        MissCheck();
        EndJudgeCheck();

        if (Windows.isShowing || isDelay) return;

        // 키 입력
        UserInput();
    }

    override protected JUDGE TryJudge(double noteTime, double ratio = 1d)
    {
        JUDGE result = base.TryJudge(noteTime, ratio);
        // Fires for every judgement attempt, whatever its result; listeners have to filter out
        // results they don't want.
        onHitOffset?.Invoke(result, GetPerfectJudgeMilliSec(), noteTime);

        return result;
    }

    public void OnCloseOption()
    {
        // 키 업데이트
        UpdateHotKeyText();
    }

    private void UpdateHotKeyText()
    {
        // Label i shows the binding of lane i in the four-key layout, so hotKeys must not have
        // more entries than that layout has lanes.
        for (int i = 0; i < hotKeys.Length; i++)
        {
            KeyCode key = Setting.Instance.GetKey(KEY.Key4, i, true);
            // The enum name is the default, so KeyCode.A shows as "A"; the cases below shorten or
            // symbolise names that would be long or unclear.
            string keyCode = key.ToString();

            switch (key)
            {
                case KeyCode.BackQuote:
                    keyCode = "`"; break;
                case KeyCode.Alpha1:
                    keyCode = "1"; break;
                case KeyCode.Alpha2:
                    keyCode = "2"; break;
                case KeyCode.Alpha3:
                    keyCode = "3"; break;
                case KeyCode.Alpha4:
                    keyCode = "4"; break;
                case KeyCode.Alpha5:
                    keyCode = "5"; break;
                case KeyCode.Alpha6:
                    keyCode = "6"; break;
                case KeyCode.Alpha7:
                    keyCode = "7"; break;
                case KeyCode.Alpha8:
                    keyCode = "8"; break;
                case KeyCode.Alpha9:
                    keyCode = "9"; break;
                case KeyCode.Alpha0:
                    keyCode = "0"; break;
                case KeyCode.Keypad1:
                    keyCode = "Pad1"; break;
                case KeyCode.Keypad2:
                    keyCode = "Pad2"; break;
                case KeyCode.Keypad3:
                    keyCode = "Pad3"; break;
                case KeyCode.Keypad4:
                    keyCode = "Pad4"; break;
                case KeyCode.Keypad5:
                    keyCode = "Pad5"; break;
                case KeyCode.Keypad6:
                    keyCode = "Pad6"; break;
                case KeyCode.Keypad7:
                    keyCode = "Pad7"; break;
                case KeyCode.Keypad8:
                    keyCode = "Pad8"; break;
                case KeyCode.Keypad9:
                    keyCode = "Pad9"; break;
                case KeyCode.Keypad0:
                    keyCode = "Pad0"; break;
                case KeyCode.KeypadPlus:
                // Keypad and main-keyboard versions share one label, so both show "+".
                case KeyCode.Plus:
                    keyCode = "+"; break;
                case KeyCode.KeypadMinus:
                case KeyCode.Minus:
                    keyCode = "-"; break;
                case KeyCode.Equals:
                    keyCode = "="; break;
                case KeyCode.Backspace:
                    keyCode = "Back"; break;
                case KeyCode.KeypadMultiply:
                    keyCode = "*"; break;
                case KeyCode.LeftArrow:
                    keyCode = "←"; break;
                case KeyCode.UpArrow:
                    keyCode = "↑"; break;
                case KeyCode.DownArrow:
                    keyCode = "↓"; break;
                case KeyCode.RightArrow:
                    keyCode = "→"; break;
                case KeyCode.LeftControl:
                case KeyCode.RightControl:
                    keyCode = "Ctrl"; break;
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt:
                    keyCode = "Alt"; break;
                case KeyCode.KeypadEnter:
                case KeyCode.Return:
                    keyCode = "Enter"; break;
                case KeyCode.Comma:
                    keyCode = ","; break;
                case KeyCode.Period:
                    keyCode = "."; break;
                case KeyCode.Slash:
                    keyCode = "/"; break;
                case KeyCode.LeftBracket:
                    keyCode = "["; break;
                case KeyCode.RightBracket:
                    keyCode = "]"; break;
                case KeyCode.Quote:
                    keyCode = "'"; break;
                case KeyCode.Semicolon:
                    keyCode = ";"; break;
                case KeyCode.Tab:
                    keyCode = "Tab"; break;
                case KeyCode.LeftShift:
                    keyCode = "LShift"; break;
                case KeyCode.RightShift:
                    keyCode = "RShift"; break;
                case KeyCode.KeypadDivide:
                    keyCode = "Pad/"; break;
                case KeyCode.Numlock:
                    keyCode = "Num"; break;
            }

            // Unmatched keys keep their enum name.
            hotKeys[i].text = keyCode;
        }
    }
}
