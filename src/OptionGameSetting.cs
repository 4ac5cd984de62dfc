/*
 * Option row for video showing, gear position or fast ending, chosen by the serialized type.
 * Arrows ask Setting to change the value, and only an accepted change plays the slide sound and
 * refreshes every label. Each arrow handler returns this button, keeping focus on it.
 */
using TMPro;
using UnityEngine;

public class OptionGameSetting : UIButton
{
    public enum GAME_SETTING
    {
        Video,
        GearPosition,
        EndFast
    }

    [Header("GameSetting")]
    [SerializeField] private GAME_SETTING type;
    [SerializeField] private TMP_Text[] settingTexts;

    public override void Init()
    {
        UpdateSetting();
    }

    private void UpdateSetting()
    {
        // Stays empty for a type not listed below.
        string setting = string.Empty;

        switch (type)
        {
            case GAME_SETTING.Video: setting = Setting.Instance.IsVideoShowing ? "켜기" : "끄기"; break;
            // Gear position 0 shows the left label and any other value shows center.
            case GAME_SETTING.GearPosition: setting = Setting.Instance.GearPosition == 0 ? "좌측" : "중앙"; break;
            case GAME_SETTING.EndFast: setting = Setting.Instance.IsEndFast ? "빠르게" : "보통"; break;
        }

        foreach (var text in settingTexts)
            text.text = setting;
    }

    protected override UIButton OnArrowLeft()
    {
        bool valid = false;

        switch (type)
        {
            // The left arrow passes true to Setting's change methods; the right arrow passes
            // false.
            case GAME_SETTING.Video: valid = Setting.Instance.ChangeVideoShowing(true); break;
            case GAME_SETTING.GearPosition: valid = Setting.Instance.ChangeGearPosition(true); break;
            case GAME_SETTING.EndFast: valid = Setting.Instance.ChangeEndFast(true); break;
        }

        // A rejected change gives no sound and no text update.
        if (valid)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateSetting();
        }

        return this;
    }

    protected override UIButton OnArrowRight()
    {
        bool valid = false;

        switch (type)
        {
            case GAME_SETTING.Video: valid = Setting.Instance.ChangeVideoShowing(false); break;
            case GAME_SETTING.GearPosition: valid = Setting.Instance.ChangeGearPosition(false); break;
            case GAME_SETTING.EndFast: valid = Setting.Instance.ChangeEndFast(false); break;
        }

        if (valid)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateSetting();
        }

        return this;
    }
}
