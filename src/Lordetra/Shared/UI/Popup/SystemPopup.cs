/*
 * Shows a message while the SystemPopup animation plays and hides the text when it ends. A Show
 * during playback stops the running coroutine and starts again with the new message.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// 잠깐 떴다가 사라지는 알림
/// </summary>
public class SystemPopup : Singleton<SystemPopup>
{
    [SerializeField] protected Animation anim;
    [SerializeField] private TMP_Text messageText;

    private Coroutine coShow;

    protected void Start()
    {
        // If Show already ran before Start, the text is left visible.
        if (coShow == null)
            messageText.gameObject.SetActive(false);
    }

    public void Show(string message)
    {
        messageText.text = message;

        if (coShow != null)
            StopCoroutine(coShow);
        coShow = StartCoroutine(IEShow());
    }

    private IEnumerator IEShow()
    {
        messageText.gameObject.SetActive(true);
        anim.Play("SystemPopup");

        while (anim.isPlaying)
            yield return null;

        messageText.gameObject.SetActive(false);
        coShow = null;
    }
}
