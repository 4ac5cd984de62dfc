/*
 * Shows the combo count for 1.5 seconds after each OnCombo and a rate percentage. A coroutine
 * started in Start counts the display time down each frame while the game is unpaused and hides
 * the combo texts when it reaches zero.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class ComboUI : Singleton<ComboUI>
{
    [SerializeField] private Animation anim;

    [SerializeField] private TMP_Text comboTitle;
    [SerializeField] private TMP_Text comboText;

    [SerializeField] private TMP_Text rateTitle;
    [SerializeField] private TMP_Text rateText;

    private const string RATE_FORMAT = "F2";
    private float showTime;

    private void Start()
    {
        // Rate texts appear only when a closet exists and its isShowRate is set.
        rateTitle.enabled = BundlePackage.closet != null && BundlePackage.closet.isShowRate;
        rateText.enabled = BundlePackage.closet != null && BundlePackage.closet.isShowRate;
        OnRate(0f);

        StartCoroutine(IEUpdate());
    }

    private IEnumerator IEUpdate()
    {
        while (true)
        {
            if (!Generator.isPauseGame)
            {
                // Clamped so the countdown stops at zero instead of going negative.
                showTime = Mathf.Clamp(showTime - Time.deltaTime, 0f, 10f);
                comboTitle.enabled = showTime > 0f;
                comboText.enabled = showTime > 0f;
            }

            yield return null;
        }
    }

    public void OnCombo(int combo)
    {
        comboTitle.enabled = combo > 0;
        comboText.enabled = combo > 0;

        comboText.text = combo.ToString();
        // Stopping first restarts the animation from the start on every hit.
        anim.Stop();
        anim.Play();

        showTime = 1.5f;
    }

    public void OnRate(float rate)
    {
        // Two decimals, so 97.5 shows as "97.50%".
        rateText.text = rate.ToString(RATE_FORMAT) + "%";
    }
}
