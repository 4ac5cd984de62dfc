/*
 * Runs a 3-second countdown while registered as an open window, then closes the window and invokes
 * the given callback.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System;

public class GameTimer : Singleton<GameTimer>
{
    [SerializeField] private GameObject timerPanel;
    [SerializeField] private TMP_Text timerText;

    private void Start()
    {
        timerPanel.gameObject.SetActive(false);
    }

    public void StartTimer(Action onEndTimer)
    {
        Windows.OpenWindow(gameObject);
        StartCoroutine(IEStartTimer(onEndTimer));
    }

    private IEnumerator IEStartTimer(Action onEndTimer)
    {
        float maxTime = 3f;
        float time = maxTime;

        timerPanel.gameObject.SetActive(true);

        while ((time = Mathf.Clamp(time - Time.deltaTime, 0f, maxTime)) > 0f)
        {
            // Rounds up, so 2.3 seconds left shows "3".
            timerText.text = Mathf.CeilToInt(time).ToString();
            // Scale is the fraction of the current second left, so 2.3 gives 0.3 and each number
            // shrinks toward zero before the next appears.
            float scale = (time % 1f) / 1f;
            timerText.transform.localScale = new Vector3(scale, scale, scale);

            yield return null;
        }

        // Closing the window before the callback lets the callback run with no window open.
        timerPanel.gameObject.SetActive(false);
        Windows.CloseWindow(gameObject);
        onEndTimer?.Invoke();
    }
}
