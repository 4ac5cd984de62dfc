/*
 * Reveals a string one step every 0.03 seconds, treating a whole rich-text tag as one step, and
 * invokes onEnd when the full string is shown. A new PlayText stops the run in progress, and that
 * run's onEnd is never invoked.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// 대사를 한 글자씩 출력하는 클래스
/// </summary>
public class TextAnimation : MonoBehaviour
{
    private const float LETTER_TIME = 0.03f;

    [SerializeField] private TMP_Text text;

    private Coroutine coPlay;

    public void PlayText(string value, Action onEnd = null)
    {
        if (coPlay != null)
            StopCoroutine(coPlay);

        coPlay = StartCoroutine(IEPlayText(value, onEnd));
    }

    private IEnumerator IEPlayText(string value, Action onEnd)
    {
        var time = 0f;
        var length = 0;
        text.text = string.Empty;

        while (length < value.Length)
        {
            yield return null;

            time += Time.deltaTime;
            // Leftover time carries over to the next frame: a 0.07 s frame reveals two steps and
            // keeps 0.01 s.
            while (time >= LETTER_TIME && length < value.Length)
            {
                time -= LETTER_TIME;
                length = NextLength(value, length);
            }

            text.text = value.Substring(0, length);
        }

        coPlay = null;
        onEnd?.Invoke();
    }

    // 태그(<size=..> 등)는 한 번에 넘김
    private static int NextLength(string value, int length)
    {
        if (value[length] == '<')
        {
            // A '<' with no closing '>' after it is revealed as a single plain character.
            var end = value.IndexOf('>', length);
            if (end >= 0)
                return end + 1;
        }

        return length + 1;
    }
}
