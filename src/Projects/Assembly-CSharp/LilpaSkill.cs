/*
 * Runs a boss effect: StartLilpa starts the electric and blood particles plus a white-noise sound,
 * sets DirectWav.isMute and crossfades from the song to the noise. EndLilpa clears the flag and
 * crossfades back. The particles and noise pause and resume with the game, and the crossfade
 * timers hold still during a pause.
 */
using System.Collections;
using UnityEngine;

public class LilpaSkill : MonoBehaviour
{
    // 화이트 노이즈 만들어질때 틱틱 거리는 소리
    [SerializeField] private AudioSource whiteNoice = null;

    // 릴파 등장할때 전기 효과
    [SerializeField] private ParticleSystem lilpaFx = null;

    // 릴파 몸에서 피가 튀는 효과
    [SerializeField] private ParticleSystem bloodLeftFx = null;
    [SerializeField] private ParticleSystem bloodRightFx = null;

    /// <summary>
    /// The music instance is taken fresh in StartLilpa and EndLilpa, so either one must run before
    /// its fade coroutine reads music.audio.
    /// </summary>
    private Music music;
    private bool isPlayingLilpaFx;
    private bool isPlayingBloodLeft;
    private bool isplayingBloodRight;
    private bool isPlayingAudio;

    private void Start()
    {
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    private void OnPuaseGame()
    {
        // Each effect's playing state is recorded separately, so unpausing resumes only the ones
        // that were running.
        isPlayingLilpaFx = lilpaFx.isPlaying;
        if (isPlayingLilpaFx)
            lilpaFx.Pause();


        isPlayingBloodLeft = bloodLeftFx.isPlaying;
        if (isPlayingBloodLeft)
            bloodLeftFx.Pause();


        isplayingBloodRight = bloodRightFx.isPlaying;
        if (isplayingBloodRight)
            bloodRightFx.Pause();


        isPlayingAudio = whiteNoice.isPlaying;
        if (isPlayingAudio)
            whiteNoice.Pause();
    }

    private void OnUnpauseGame()
    {
        if (isPlayingLilpaFx)
            lilpaFx.Play();


        if (isPlayingBloodLeft)
            bloodLeftFx.Play();


        if (isplayingBloodRight)
            bloodRightFx.Play();


        if (isPlayingAudio)
            whiteNoice.Play();
    }

    public void StartLilpa()
    {
        music = Music.Instance;

        lilpaFx.gameObject.SetActive(true);
        lilpaFx.Play();

        bloodLeftFx.gameObject.SetActive(true);
        bloodLeftFx.Play();

        bloodRightFx.gameObject.SetActive(true);
        bloodRightFx.Play();

        whiteNoice.Play();

        StartCoroutine(FadeOut());
    }

    public void EndLilpa()
    {
        music = Music.Instance;
        StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Over 0.5 s of unpaused time the noise volume falls from 0.5 to 0 and the song volume rises
    /// from 0 to 1. For example, at 0.25 s the noise is 0.25 and the song 0.5.
    /// </summary>
    private IEnumerator FadeIn()
    {
        DirectWav.isMute = false;
        float fadeTime = 0;

        while (fadeTime < 0.5f)
        {
            if (!Generator.isPauseGame)
            {
                fadeTime = Mathf.Clamp(fadeTime + Time.deltaTime, 0, 0.5f);
                whiteNoice.volume =((0.5f - fadeTime) / 0.5f) * 0.5f;
                music.audio.volume = (fadeTime / 0.5f);
            }

            yield return null;
        }
    }

    /// <summary>
    /// This mirrors FadeIn: the noise rises from 0 to 0.5 while the song falls from 1 to 0 over 0.5
    /// s. For example, with 0.1 s left the noise is 0.4 and the song 0.2.
    /// </summary>
    private IEnumerator FadeOut()
    {
        DirectWav.isMute = true;
        float fadeTime = 0.5f;

        while (fadeTime > 0)
        {
            if (!Generator.isPauseGame)
            {
                fadeTime = Mathf.Clamp(fadeTime - Time.deltaTime, 0, 2);
                whiteNoice.volume = ((0.5f - fadeTime) / 0.5f) * 0.5f;
                music.audio.volume = (fadeTime / 0.5f);
            }

            yield return null;
        }
    }
}
