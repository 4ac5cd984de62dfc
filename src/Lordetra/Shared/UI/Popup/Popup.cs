using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class Popup : Singleton<Popup>, IPointerClickHandler
{
    public bool IsShowing { get; private set; }

    [SerializeField] private TMP_Text messageText;
    [SerializeField] private TMP_Text[] buttonTexts;

    private readonly Color selectColor = new Color(1f, 1f, 1f, 1f);
    private readonly Color deselectColor = new Color(1f, 1f, 1f, 0.4f);

    private Action<int> onSelect;
    private int buttonCount;
    private int index;
    private Coroutine coPopup;
    private bool isClicked;

    protected void Start()
    {
        // Hides only if Show has not already run before Start.
        if (!IsShowing)
            SwitchPopup(false);
    }

    public void Show(string message)
    {
        ShowPopup(message, new string[] { "확인" }, null);
    }

    public void Show(string message, Action onConfirm)
    {
        ShowPopup(message, new string[] { "확인" }, (i) => onConfirm?.Invoke());
    }

    public void Show(string message, string button1, string button2, Action<int> onSelect)
    {
        ShowPopup(message, new string[] { button1, button2 }, onSelect);
    }

    public void Show(string message, string button1, string button2, string button3, Action<int> onSelect)
    {
        ShowPopup(message, new string[] { button1, button2, button3 }, onSelect);
    }

    private void ShowPopup(string message, string[] buttons, Action<int> onSelect)
    {
        // Showing again while open keeps the window. It replaces the text and callback and
        // restarts the wait, so the earlier callback is never invoked.
        if (!IsShowing)
        {
            IsShowing = true;
            Windows.OpenWindow(gameObject);
        }

        this.onSelect = onSelect;
        buttonCount = buttons.Length;

        messageText.text = message;
        for (int i = 0; i < buttonTexts.Length; i++)
        {
            // Texts past buttonCount keep their old value but SwitchPopup hides them.
            if (i < buttonCount)
                buttonTexts[i].text = buttons[i];
        }

        // Runs after buttonCount is set so only the used buttons appear.
        SwitchPopup(true);
        SelectButton(0);
        isClicked = false;

        if (coPopup != null)
            StopCoroutine(coPopup);
        coPopup = StartCoroutine(IEPopup());
    }

    private IEnumerator IEPopup()
    {
        // 팝업을 연 키 입력은 무시
        yield return null;

        while (!Input.GetKeyDown(KeyCode.Return) && !isClicked)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
                SelectButton(index - 1);
            else if (Input.GetKeyDown(KeyCode.RightArrow))
                SelectButton(index + 1);

            yield return null;
        }

        // Captured before closing. The callback runs after IsShowing and coPopup are cleared, so
        // it can open a new popup as a fresh window.
        var callback = onSelect;
        var selected = index;
        SwitchPopup(false);

        // 닫은 키 입력이 다른 창으로 넘어가지 않도록 한 프레임 뒤에 창을 닫음
        yield return null;

        IsShowing = false;
        Windows.CloseWindow(gameObject);
        coPopup = null;

        callback?.Invoke(selected);
    }

    /// <summary>버튼을 누르면 그 버튼을 고르고 Return 처럼 닫는다.</summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        int clicked = Array.FindIndex(buttonTexts, text => text.gameObject == eventData.pointerCurrentRaycast.gameObject);
        // Clicks on hidden buttons or outside the texts are ignored.
        if (clicked < 0 || clicked >= buttonCount) return;
        SelectButton(clicked);
        isClicked = true;
    }

    private void SelectButton(int index)
    {
        // Clamped, not wrapped. Every public Show passes at least one button, so the range is
        // never empty.
        this.index = Mathf.Clamp(index, 0, buttonCount - 1);

        for (int i = 0; i < buttonTexts.Length; i++)
            buttonTexts[i].color = i == this.index ? selectColor : deselectColor;
    }

    private void SwitchPopup(bool isOn)
    {
        messageText.gameObject.SetActive(isOn);
        for (int i = 0; i < buttonTexts.Length; i++)
            buttonTexts[i].gameObject.SetActive(isOn && i < buttonCount);
    }
}
