using UnityEngine;

/// <summary>
/// 효과음과 보이스를 재생하는 클래스
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    public enum SE
    {
        Block,
        CloseDoor,
        ConfirmButton,
        Focus,
        Locked,
        OpenDoor,
        OpenOption,
        PlayMusic,
        SlideMove,
        button_click_2,
        mouse_wheel_1
    }

    [SerializeField] private AudioSource seSource;
    [SerializeField] private AudioSource voiceSource;
    [SerializeField] private AudioClip[] seClips;

    private bool isMute;

    /// <param name="isForce"> 음소거 중에도 재생 </param>
    public void PlaySe(SE se, bool isForce = false)
    {
        if (isMute && !isForce)
            return;

        string seName = se.ToString();
        foreach (var clip in seClips)
        {
            if (clip.name == seName)
            {
                seSource.PlayOneShot(clip);
                return;
            }
        }
    }

    /// <summary>
    /// `volumn` is the PlayOneShot volume scale.
    /// </summary>
    public void PlaySe(AudioClip clip, float volumn, bool isForce)
    {
        if (isMute && !isForce)
            return;

        seSource.PlayOneShot(clip, volumn);
    }

    /// <summary>
    /// Replaces the voice clip, so a new voice cuts off the one playing. Ignores mute.
    /// </summary>
    public void PlayVoice(AudioClip clip)
    {
        voiceSource.clip = clip;
        voiceSource.Play();
    }

    public void SwitchMute(bool isMute)
    {
        this.isMute = isMute;
    }
}
