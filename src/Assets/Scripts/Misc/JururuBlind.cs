/*
 * Fades a blind panel in and out over one second while looping the "JururuBlind" animation. The
 * fade timer and the animation both hold still while the game is paused, through
 * Generator.isPauseGame and NoteGenerator's pause events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JururuBlind : MonoBehaviour
{
    [SerializeField] private Animation anim = default;
    [SerializeField] private CanvasGroup group = default;
    [SerializeField] private GameObject panel = default;

    private void Start()
    {
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    private void OnPuaseGame()
    {
        anim["JururuBlind"].speed = 0;
    }

    private void OnUnpauseGame()
    {
        anim["JururuBlind"].speed = 1;
    }

    public void StartBlind()
    {
        StartCoroutine(FadeIn());
    }

    public void EndBlind()
    {
        StartCoroutine(FadeOut());
    }

    /// <summary>
    /// Alpha follows a timer clamped to 0..1 that only advances while the game is unpaused. For
    /// example, after 0.4 s of unpaused time the alpha is 0.4.
    /// </summary>
    private IEnumerator FadeIn()
    {
        group.alpha = 0;

        anim.Play();
        panel.SetActive(true);

        float timer = 0;

        while (true)
        {
            if (!Generator.isPauseGame)
            {
                timer = Mathf.Clamp(timer + Time.deltaTime, 0, 1);
                group.alpha = timer / 1;
            }

            if (timer >= 1)
                break;

            yield return null;
        }
    }

    /// <summary>
    /// This counts down from 1 regardless of the current alpha, so alpha jumps to full if the
    /// fade-in had not finished. The panel is disabled and the animation stopped only after the
    /// timer reaches 0.
    /// </summary>
    private IEnumerator FadeOut()
    {
        float timer = 1;

        while (true)
        {
            if (!Generator.isPauseGame)
            {
                timer = Mathf.Clamp(timer - Time.deltaTime, 0, 1);
                group.alpha = timer / 1;
            }

            if (timer <= 0)
                break;

            yield return null;
        }

        panel.SetActive(false);
        anim.Stop();
    }
}
