/*
 * Shows a judgement word with an animation and a per-judgement color gradient. A coroutine counts
 * the display time down and hides the text at zero. The countdown stops while the game is paused.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class JudgeUI : Singleton<JudgeUI>
{
    [SerializeField]
    private TMP_Text judgeText;
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private JudgeColor[] judgeColors;

    /// <summary>
    /// Display words indexed by the JUDGE value. judgeColors is indexed the same way, so both need
    /// an entry for every judgement shown.
    /// </summary>
    private string[] judgeKorea = new string[]
    {
        "레게노", "킹아", "굳", "수듄", "응 아니야"
    };

    [System.Serializable]
    public struct JudgeColor
    {
        public Color upColor;
        public Color downColor;
    }

    private float showTime = 0;

    private void Start()
    {
        StartCoroutine(ShowTime());
    }

    private IEnumerator ShowTime()
    {
        while (true)
        {
            if (!Generator.isPauseGame)
            {
                // Clamped to 0..10, so a showTime of 1.5 keeps the text up for 1.5 s of unpaused
                // time.
                showTime = Mathf.Clamp(showTime - Time.deltaTime, 0, 10);
                judgeText.enabled = showTime > 0;
            }
            yield return null;
        }
    }

    public void OnJudge(JUDGE judge)
    {
        int index = (int)judge;
        judgeText.text = judgeKorea[index];
        judgeText.enabled = true;
        anim.Play();

        JudgeColor color = judgeColors[index];
        // Top-left takes upColor, top-right takes downColor, and both bottom corners are white.
        judgeText.colorGradient = new VertexGradient(color.upColor, color.downColor, Color.white, Color.white);

        showTime = 1.5f;
    }
}
