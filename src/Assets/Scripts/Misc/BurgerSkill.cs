/*
 * Drives a boss skill's effect, animation and sound, and freezes them while the game is paused.
 * PlayFx and PlayAudio start the pieces separately. The pause handlers store what was playing and
 * resume only that.
 */
using UnityEngine;

// 보스 2 지링버거 스킬 
public class BurgerSkill : MonoBehaviour
{
    // 콘솔 팅 하는 이펙트
    [SerializeField] private ParticleSystem fx;
    [SerializeField] private Animation anim = default;

    // 소리가 나는 시점이 엇갈림
    [SerializeField] private AudioSource audioSource = default;

    private bool isPlayingFx;
    private bool isPlayingAudio;

    private void Start()
    {
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    private void OnPuaseGame()
    {
        // Speed 0 holds the "JingburgerSkill" clip at its current frame rather than stopping it,
        // and speed 1 continues from that frame.
        anim["JingburgerSkill"].speed = 0;

        // These flags are captured at pause time, so unpausing restarts only what was playing
        // then.
        isPlayingFx = fx.isPlaying;
        isPlayingAudio = audioSource.isPlaying;

        if (isPlayingFx)
            fx.Pause();

        if (isPlayingAudio)
            audioSource.Pause();
    }

    private void OnUnpauseGame()
    {
        anim["JingburgerSkill"].speed = 1;

        if (isPlayingFx)
            fx.Play();

        if (isPlayingAudio)
            audioSource.Play();
    }

    public void PlayFx()
    {
        fx.gameObject.SetActive(true);
        fx.Play();
    }

    public void PlayAudio()
    {
        audioSource.Play();
        isPlayingAudio = true;
    }
}
