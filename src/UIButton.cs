/*
 * A menu button that is moved between with the keyboard. Each button holds links to its up, down,
 * left and right neighbours, and OnArrow returns the neighbour for the pressed arrow key. OnSubmit
 * plays the locked sound and stops while isLocked is set; otherwise it plays the confirm sound and
 * raises onSubmit. The neighbour lookups and the Init, OnSelect and OnDeselect hooks are virtual,
 * so subclasses can override them. The static selectedButton is shared by all buttons and is
 * written only in OnSelect.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// MenuWindow 안에서 키보드로 움직이는 버튼
/// </summary>
public class UIButton : MonoBehaviour
{
    [Header("Button")]
    [SerializeField] protected bool isLocked;
    [SerializeField] protected bool isSlideAudio;

    [Header("Navigation")]
    [SerializeField] private UIButton upButton;
    [SerializeField] private UIButton downButton;
    [SerializeField] private UIButton leftButton;
    [SerializeField] private UIButton rightButton;

    [Header("Event")]
    public UnityEvent onSubmit = new UnityEvent();

    protected static UIButton selectedButton;

    public virtual void Init()
    {

    }

    public virtual void OnSelect()
    {
        selectedButton = this;
    }

    public virtual void OnDeselect()
    {

    }

    public virtual void OnSubmit()
    {
        if (isLocked)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.Locked, false);
            return;
        }

        AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton, false);
        onSubmit?.Invoke();
    }

    public void SwitchLock(bool isLocked)
    {
        this.isLocked = isLocked;
    }

    /// <summary>
    /// Keys other than the four arrows are ignored, so every link stays unchanged.
    /// </summary>
    public void SetNavigation(UIButton button, KeyCode key)
    {
        switch (key)
        {
            case KeyCode.UpArrow: upButton = button; break;
            case KeyCode.DownArrow: downButton = button; break;
            case KeyCode.LeftArrow: leftButton = button; break;
            case KeyCode.RightArrow: rightButton = button; break;
        }
    }

    /// <summary> 방향키를 눌렀을 때 MenuWindow 로부터 호출됨, 선택을 받을 버튼을 반환 </summary>
    public UIButton OnArrow(KeyCode key)
    {
        UIButton next = null;

        switch (key)
        {
            case KeyCode.UpArrow: next = OnArrowUp(); break;
            case KeyCode.DownArrow: next = OnArrowDown(); break;
            case KeyCode.LeftArrow: next = OnArrowLeft(); break;
            case KeyCode.RightArrow: next = OnArrowRight(); break;
        }

        // A null neighbour, or a link that points back to this button, plays no sound. The caller
        // still gets the value, which may be null.
        if (next != null && next != this)
        {
            AudioManager.Instance.PlaySe(isSlideAudio ? AudioManager.SE.SlideMove : AudioManager.SE.Focus, false);
        }

        return next;
    }

    protected virtual UIButton OnArrowUp() => upButton;
    protected virtual UIButton OnArrowDown() => downButton;
    protected virtual UIButton OnArrowLeft() => leftButton;
    protected virtual UIButton OnArrowRight() => rightButton;
}
