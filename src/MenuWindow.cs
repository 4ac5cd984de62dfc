/*
 * Drives keyboard navigation among the UIButtons under a window. Enabling pushes the window onto a
 * shared stack, and each frame only the topmost window reads keys, and only while no Popup window
 * is open. Escape or an extra close key invokes onClose, Return submits the focused button, and an
 * arrow asks the focused button which button comes next. A shared time stamp lets only one window
 * act per frame, and keys are ignored for inputDelayTime seconds after enabling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 방향키로 UIButton 사이를 움직이고, Return 으로 누르고, 닫기 키로 닫는 창
/// </summary>
public class MenuWindow : MonoBehaviour
{
    [Header("Menu")]
    public int firstIndex;

    [Header("Event")]
    public UnityEvent onClose = new UnityEvent();

    protected bool isLockUpdate;
    /// <summary>
    /// Subclasses fill this with close keys that work in addition to Escape.
    /// </summary>
    protected KeyCode[] athorCloseKeys = new KeyCode[0];
    /// <summary>
    /// Seconds after OnEnable during which no key is read.
    /// </summary>
    protected float inputDelayTime = 0.1f;

    private UIButton[] buttons;
    private UIButton current;
    private float enableTime;

    // 열린 순서대로 쌓이며, 가장 위의 창만 입력을 받음
    private static List<MenuWindow> openMenus = new List<MenuWindow>();
    // 한 프레임에 한 창만 입력을 처리함
    private static float inputTime = -1f;

    private static readonly KeyCode[] arrowKeys = new KeyCode[]
    {
        KeyCode.UpArrow,
        KeyCode.DownArrow,
        KeyCode.LeftArrow,
        KeyCode.RightArrow
    };

    protected virtual void OnEnable()
    {
        // Removing before adding keeps a re-enabled window from being listed twice and moves it to
        // the top.
        openMenus.Remove(this);
        openMenus.Add(this);
        enableTime = Time.time;

        // Buttons are collected again on every enable, and each one is initialised and deselected
        // before the first one gets focus.
        buttons = GetComponentsInChildren<UIButton>();
        foreach (var button in buttons)
        {
            button.Init();
            button.OnDeselect();
        }

        current = null;
        if (buttons.Length > 0)
        {
            // firstIndex is clamped, so a firstIndex of 5 with three buttons focuses the third
            // button.
            current = buttons[Mathf.Clamp(firstIndex, 0, buttons.Length - 1)];
            current.OnSelect();
        }
    }

    protected void Update()
    {
        if (isLockUpdate || !IsTopMenu())
            return;

        // Time.time is the same for the whole frame, so an equal inputTime means another window
        // has already used input this frame.
        if (inputTime == Time.time || Time.time < enableTime + inputDelayTime)
            return;

        if (IsCloseKeyDown())
        {
            inputTime = Time.time;
            onClose?.Invoke();
            return;
        }

        if (current == null)
            return;

        if (Input.GetKeyDown(KeyCode.Return))
        {
            inputTime = Time.time;
            current.OnSubmit();
            return;
        }

        foreach (var key in arrowKeys)
        {
            if (Input.GetKeyDown(key))
            {
                inputTime = Time.time;

                // A null result or the same button leaves the focus where it is. Only the first
                // arrow found pressed is handled.
                var next = current.OnArrow(key);
                if (next != null && next != current)
                {
                    current.OnDeselect();
                    current = next;
                    current.OnSelect();
                }

                break;
            }
        }
    }

    private bool IsTopMenu()
    {
        // Destroyed, disabled or hidden windows are pruned before the top of the stack is checked.
        openMenus.RemoveAll(menu => menu == null || !menu.enabled || !menu.gameObject.activeInHierarchy);

        // 팝업이 떠 있는 동안은 팝업이 입력을 받음
        if (Windows.openWindows.Exists(window => window != null && window.GetComponent<Popup>() != null))
            return false;

        return openMenus.Count > 0 && openMenus[openMenus.Count - 1] == this;
    }

    private bool IsCloseKeyDown()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            return true;

        foreach (var key in athorCloseKeys)
        {
            if (Input.GetKeyDown(key))
                return true;
        }

        return false;
    }

    /// <summary> 닫기 연출 없이 바로 닫음 </summary>
    protected void OnCloseForce()
    {
        gameObject.SetActive(false);
    }

    /// <summary> 모든 창이 닫히는 중에는 입력을 받지 않음 </summary>
    public void OnClosingAllPanel()
    {
        isLockUpdate = true;
    }
}
