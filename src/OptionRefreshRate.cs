/*
 * Option row that shows Setting's refresh rate in hertz. Arrows step it, and only a change Setting
 * accepts plays the slide sound and refreshes the text.
 */
using TMPro;
using UnityEngine;

public class OptionRefreshRate : UIButton
{
    [Header("Refresh Rate")]
    [SerializeField] private TMP_Text[] rateTexts;

    public override void Init()
    {
        UpdateRate();
    }

    private void UpdateRate()
    {
        foreach (var text in rateTexts)
            text.text = $"{Setting.Instance.GetRefreshRate()} hz";
    }

    protected override UIButton OnArrowLeft()
    {
        if (Setting.Instance.ChangeRefreshRate(true))
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateRate();
        }

        return this;
    }

    protected override UIButton OnArrowRight()
    {
        if (Setting.Instance.ChangeRefreshRate(false))
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateRate();
        }

        return this;
    }
}
