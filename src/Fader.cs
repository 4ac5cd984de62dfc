using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 화면 전환 시 검은 화면으로 가리고 걷어내는 클래스
/// </summary>
public class Fader : Singleton<Fader>
{
    [SerializeField]
    private CanvasGroup group;

    private float fadeTime = 0.5f;
    private Coroutine coFade;

    public void FadeIn()
    {
        StartFade(0f, null);
    }

    public void FadeOut(Action onEnd)
    {
        StartFade(1f, onEnd);
    }

    public void ChangeFadeTime(float fadeTime)
    {
        this.fadeTime = fadeTime;
    }

    private void StartFade(float target, Action onEnd)
    {
        // Stops a running fade so two fades don't fight over alpha; the stopped fade's onEnd never
        // fires.
        if (coFade != null)
        {
            StopCoroutine(coFade);
        }

        coFade = StartCoroutine(IEFade(target, onEnd));
    }

    private IEnumerator IEFade(float target, Action onEnd)
    {
        // If alpha already equals target, the loop is skipped and onEnd fires straight away.
        float direction = target > group.alpha ? 1f : -1f;

        while (group.alpha != target)
        {
            // Clamping lets alpha land exactly on 0 or 1 so the loop ends. A full fade takes
            // fadeTime; at 0.5 s and 60 fps each frame moves about 0.033.
            group.alpha = Mathf.Clamp(group.alpha + direction * Time.deltaTime / fadeTime, 0f, 1f);
            yield return null;
        }

        coFade = null;
        onEnd?.Invoke();
    }
}
