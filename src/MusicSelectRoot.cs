/*
 * Base for music select screens whose subclasses use protected helpers to show music info, preview
 * video, change speed and start a song. Input is locked from Awake until OnEndFadeIn and locked
 * again before leaving the scene. OnCloseOption acts on the command the option menu returns when
 * it closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class MusicSelectRoot : MonoBehaviour
{
    [Header("Select")]
    [SerializeField] protected MainMusicInfo musicInfo;
    [SerializeField] protected VideoPlayer previewVideo;
    [SerializeField] protected OptionHandler optionHandler;
    [SerializeField] private Animation screenMaskAnim;

    [Header("Content")]
    [SerializeField] private TMP_Text speedText;

    protected string sceneName;
    protected bool isLockInput;

    private void Awake()
    {
        isLockInput = true;
    }

    protected void SetupMusicInfo(PlayMusicBundle bundle)
    {
        musicInfo.SetupMusicInfo(bundle);
    }

    protected void PlayVideo(PlayMusicBundle bundle)
    {
        previewVideo.url = bundle.previewUrl;
        previewVideo.time = 0f;
        previewVideo.Play();
    }

    protected void OnChangeSpeed(float rate)
    {
        // Each step changes speed by 0.1 times rate, so rate -1 lowers it by 0.1.
        User.Instance.UserSpeed += 0.1f * rate;
        // "#.0" drops a zero integer part, so 1.5 shows "1.5" and 0.5 shows ".5".
        speedText.text = "현재 배속 : X" + User.Instance.UserSpeed.ToString("#.0");
        AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
    }

    protected void PlayMusic(PlayMusicBundle bundle)
    {
        // The chosen bundle is stored on User before the loaders are set up.
        User.Instance.selectedBundle = bundle;

        optionHandler.gameObject.SetActive(false);

        Singleton<MainLoading>.Instance.Setup();
        Singleton<LoadingFader>.Instance.Setup();

        AudioManager.Instance.PlaySe(AudioManager.SE.PlayMusic, false);
        previewVideo.Pause();

        screenMaskAnim.Play();
    }

    public void OnEndFadeIn()
    {
        isLockInput = false;
        AudioManager.Instance.SwitchMute(false);
    }

    public void OnCloseOption(string command)
    {
        switch (command)
        {
            case "goTitle":

                isLockInput = true;

                Singleton<Fader>.Instance.FadeOut(() =>
                {
                    SceneManager.LoadScene("Title");
                });

                // Resets the category filter to All when returning to the title.
                MainMusicLister.currentCategory = NORMAL_CATEGORY.All;

                break;

            case "timming":

                // Only the first popup button (index 0) enters the timing room; any other answer
                // leaves the screen as it is.
                Singleton<Popup>.Instance.Show("싱크 조절 룸으로 입장할까요?", "예", "아니오", (index) =>
                {
                    if (index == 0)
                    {
                        isLockInput = true;

                        Singleton<Fader>.Instance.FadeOut(() =>
                        {
                            // Stores the current scene name so the timing scene knows where it
                            // came from; subclasses set sceneName.
                            TimmingGuide.beforeScene = sceneName;
                            SceneManager.LoadScene("Timming");
                        });
                    }
                });

                break;

            case "exitGame":

                isLockInput = true;
                // Application.Quit has no effect inside the Unity editor.
                Application.Quit();
                break;
        }
    }

    private void OnLoading()
    {
        Singleton<MainLoading>.Instance.StartLoading();
    }
}
