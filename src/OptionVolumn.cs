/*
 * Option row for one of five volume channels on a 0 to 10 scale, mirrored by turning on the first
 * value toggles. Init reapplies the stored value to refresh the toggles. Arrows step the value by
 * one within range and play a preview: the DirectWav hit sound for HIT, otherwise the assigned
 * audio source if any, else the slide sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionVolumn : UIButton
{
    public enum VOLUMN
    {
        Master,
        BGM,
        HIT,
        SE,
        Voice
    }

    [Header("Volumn")]
    [SerializeField] private VOLUMN type;
    [SerializeField] private Toggle[] volumnToggles;

    [Header("Audio")]
    [SerializeField] private MenuWindow menuWindow;
    [SerializeField] private AudioSource audioSource;

    public override void Init()
    {
        Singleton<DirectWav>.Instance.ChangeCurrent();
        SetVolumn(GetVolumn());
    }

    private void SetVolumn(int value)
    {
        switch (type)
        {
            case VOLUMN.Master: Setting.Instance.VolumnMaster = value; break;
            case VOLUMN.BGM: Setting.Instance.VolumnBGM = value; break;
            case VOLUMN.HIT: Setting.Instance.VolumnHit = value; break;
            case VOLUMN.SE: Setting.Instance.VolumnSE = value; break;
            case VOLUMN.Voice: Setting.Instance.VolumnVoice = value; break;
        }

        // The first value toggles are on, so 3 lights toggles 0, 1 and 2.
        for (int i = 0; i < volumnToggles.Length; i++)
            volumnToggles[i].isOn = i < value;
    }

    private int GetVolumn()
    {
        switch (type)
        {
            case VOLUMN.Master: return Setting.Instance.VolumnMaster;
            case VOLUMN.BGM: return Setting.Instance.VolumnBGM;
            case VOLUMN.HIT: return Setting.Instance.VolumnHit;
            case VOLUMN.SE: return Setting.Instance.VolumnSE;
            case VOLUMN.Voice: return Setting.Instance.VolumnVoice;
            // Only a type outside the enum reaches this.
            default: return 10;
        }
    }

    protected override UIButton OnArrowLeft()
    {
        int originVolumn = GetVolumn();

        // At 0 the left arrow changes nothing and plays no sound.
        if (0 < originVolumn)
        {
            originVolumn = Mathf.Clamp(originVolumn - 1, 0, 10);
            SetVolumn(originVolumn);

            // The preview sound plays only when the volume actually changed.
            if (type == VOLUMN.HIT)
                Singleton<DirectWav>.Instance.Play();
            else if (audioSource != null)
                audioSource.Play();
            else
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
        }

        return this;
    }

    protected override UIButton OnArrowRight()
    {
        int originVolumn = GetVolumn();

        // At 10 the right arrow changes nothing and plays no sound.
        if (originVolumn < 10)
        {
            originVolumn = Mathf.Clamp(originVolumn + 1, 0, 10);
            SetVolumn(originVolumn);

            if (type == VOLUMN.HIT)
                Singleton<DirectWav>.Instance.Play();
            else if (audioSource != null)
                audioSource.Play();
            else
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
        }

        return this;
    }
}
