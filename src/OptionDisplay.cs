/*
 * Option row for display mode or resolution, chosen by the serialized type. Left and right arrows
 * ask Setting to step the value. Only when Setting reports a change is the slide sound played and
 * the text refreshed. Each arrow handler returns this button, keeping focus on it.
 */
using TMPro;
using UnityEngine;

public class OptionDisplay : UIButton
{
    public enum DISPLAY_SETTING
    {
        Display,
        Resolution
    }

    [Header("DisplaySetting")]
    [SerializeField] private DISPLAY_SETTING type;
    [SerializeField] private TMP_Text[] displayTexts;

    public override void Init()
    {
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // Stays empty for a display mode not listed below.
        string display = string.Empty;

        switch (type)
        {
            case DISPLAY_SETTING.Display:
                switch (Setting.Instance.DisplayMode)
                {
                    case DISPLAY_MODE.FullScreen: display = "전체 화면"; break;
                    case DISPLAY_MODE.Window: display = "윈도우"; break;
                }

                break;

            case DISPLAY_SETTING.Resolution:
                var resolution = Setting.Instance.GetResolution();
                // Shown as width x height, e.g. "1920x1080".
                display = $"{resolution.width}x{resolution.height}";
                break;
        }

        foreach (var text in displayTexts)
            text.text = display;
    }

    protected override UIButton OnArrowLeft()
    {
        bool valid = false;

        switch (type)
        {
            // The left arrow passes true to Setting's change methods; the right arrow passes
            // false.
            case DISPLAY_SETTING.Display: valid = Setting.Instance.ChangeDisplayMode(true); break;
            case DISPLAY_SETTING.Resolution: valid = Setting.Instance.ChangeResolution(true); break;
        }

        // A step Setting rejects gives no sound and no text update.
        if (valid)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateDisplay();
        }

        return this;
    }

    protected override UIButton OnArrowRight()
    {
        bool valid = false;

        switch (type)
        {
            case DISPLAY_SETTING.Display: valid = Setting.Instance.ChangeDisplayMode(false); break;
            case DISPLAY_SETTING.Resolution: valid = Setting.Instance.ChangeResolution(false); break;
        }

        if (valid)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateDisplay();
        }

        return this;
    }
}
