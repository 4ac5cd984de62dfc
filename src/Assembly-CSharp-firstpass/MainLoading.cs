/*
 * Shows the loading panel for the selected bundle and moves its progress bar in two stages around
 * the audio load. It then loads the story or normal game scene. The panel is hidden in Start and
 * shown again only by Setup, which also resets the slider before StartLoading runs the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainLoading : Singleton<MainLoading>
{
    [SerializeField]
    private LoadingPanel panel;

    private void Start()
    {
        panel.gameObject.SetActive(false);
    }

    /// <summary>
    /// 로딩창 보이면서 로딩 시작
    /// </summary>
    public void Setup()
    {
        // 로딩창의 이미지 셋팅
        panel.Setup();

        // 슬라이더 0으로 초기화
        panel.UpdateSlider(0.0f);

        // 로딩창을 띄움
        panel.gameObject.SetActive(true);
    }

    public void StartLoading()
    {
        StartCoroutine(IELoadingBar());
    }

    private IEnumerator IELoadingBar()
    {
        // first delay
        float firstDelayRatio = Random.Range(0.3f, 0.45f);
        yield return new WaitForSeconds(firstDelayRatio);
        float timer = 0.0f;
        // The first stage fills to the random ratio as a percentage at 400 points per second; for
        // example, a ratio of 0.35 stops at 35 (35%) before the audio is requested.
        float maxTimer = 100.0f * firstDelayRatio;
        for(; ; )
        {
            timer = Mathf.Clamp(timer + 400.0f * Time.deltaTime, 0.0f, maxTimer);
            panel.UpdateSlider(timer / 100.0f);
            if(timer >= maxTimer)
            {
                break;
            }
            yield return null;
        }
        
        // 음원 로딩
        bool isLoadAudio = false;
        User.Instance.selectedBundle.LoadAudioClip(() =>
        {
            isLoadAudio = true;
        });
        // Waits one frame at a time until the LoadAudioClip callback sets the flag; if the
        // callback never runs, the loader stays here.
        for (; !isLoadAudio;)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.2f);

        for (; ; )
        {
            // The second stage continues from the first stage's value up to 100 at 350 per second,
            // and the clamp keeps the bar from going past full.
            timer = Mathf.Clamp(timer + 350.0f * Time.deltaTime, 0.0f, 100.0f);
            panel.UpdateSlider(timer / 100.0f);
            if (timer >= 100.0f)
            {
                break;
            }
            yield return null;
        }

        // 게임 화면으로 이동
        LoadingFader.Instance.Active();
        if(User.Instance.isStoryMode)
        {
            SceneManager.LoadScene("StoryGame");
        }
        else
        {
            SceneManager.LoadScene("Game");
        }

        // The loader object is deactivated right after the scene load is requested.
        gameObject.SetActive(false);
    }
}
