/*
 * Runs the result screen: it plays the song preview, reveals the play's statistics row by row,
 * compares them with the stored high score, then shows the rank, achievements and exit options.
 * Start looks up a VideoPlayer and an AudioSource on the same GameObject, hides the two bottom
 * panels and starts IEResultProcess, which paces every reveal with short waits. When the reveal
 * ends, story mode goes through IEStoryClear (win dialogue, an optional card pick, saving the
 * stage as cleared) before IESubmit. Normal mode goes straight to IESubmit, which waits for Enter
 * to leave the scene or Tab to offer the song's video link.
 */
using System.Collections;
using Lordetra.UserRecord;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary> 결과창 매니저 </summary>
public class ResultManager : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private StoryTalker talkerPrefab = null;

    [Header("Result")]
    [SerializeField] private ResultMusicInfo resultMusicInfo = null;
    [SerializeField] private ResultRank rank = null;
    [SerializeField] private ResultCommant commant = null;

    [Header("Audio")]
    [SerializeField] private AudioSource submitAudio = null;

    [Header("Content")]
    [SerializeField] private GameObject urlPanel = null;
    [SerializeField] private GameObject submitPanel = null;

    /// <summary>
    /// Rows are addressed by fixed index in IEResultProcess: 0 high combo, 1 hit count, 2 perfect,
    /// 3 great, 4 good, 5 bad, 6 miss, 7 rate, 8 score, so the array needs at least nine entries in
    /// that order.
    /// </summary>
    [SerializeField] private ResultScore[] scores;

    // 넘어갈때 플레이됨
    private UnityEngine.Video.VideoPlayer video;
    private AudioSource audio;

    private void Start()
    {   
        // Both components must sit on this same GameObject, because GetComponent only searches
        // here.
        video = GetComponent<UnityEngine.Video.VideoPlayer>();
        audio = GetComponent<AudioSource>();

        urlPanel.SetActive(false);
        submitPanel.SetActive(false);


        // The preview is streamed by URL from the selected bundle, and the object's own
        // AudioSource starts at the same moment.
        video.url = User.Instance.selectedBundle.previewUrl;
        video.Play();
        audio.Play();

        StartCoroutine(IEResultProcess());
    }

    private IEnumerator IEResultProcess()
    {
        // Each wait object is built once and reused for every yield below, instead of allocating
        // one per pause.
        WaitForSeconds flipSecond = new WaitForSeconds(0.1f);
        WaitForSeconds shortWait = new WaitForSeconds(0.35f);
        WaitForSeconds longWait = new WaitForSeconds(0.75f);

        yield return longWait;

        Singleton<Fader>.Instance.FadeIn();

        yield return shortWait;

        resultMusicInfo.Setup(User.Instance.selectedBundle);

        yield return shortWait;

        // The comparison baseline is the stored record for the current bundle in the current plus
        // or normal mode. With no record, a fresh ScoreBase is used so the subtraction below still
        // has an operand.
        ScoreBase beforeScore = BundlePackage.userRecord.GetHighScore(User.Instance.selectedBundle, BundlePackage.closet.isPlusMode).oldScore;
        if (beforeScore == null)
            beforeScore = new ScoreBase();

        ScoreBase currentScore = Judgement.result;

        scores[0].Setup(currentScore.noteScore.highCombo.ToString("#,##0"));
        yield return flipSecond;

        scores[1].Setup(currentScore.noteScore.hitCount.ToString("#,##0"));
        yield return flipSecond;

        scores[2].Setup(currentScore.noteScore.perfect.ToString("#,##0"));
        yield return flipSecond;

        scores[3].Setup(currentScore.noteScore.great.ToString("#,##0"));
        yield return flipSecond;

        scores[4].Setup(currentScore.noteScore.good.ToString("#,##0"));
        yield return flipSecond;

        scores[5].Setup(currentScore.noteScore.bad.ToString("#,##0"));
        yield return flipSecond;

        scores[6].Setup(currentScore.noteScore.miss.ToString("#,##0"));
        yield return flipSecond;

        scores[7].Setup(currentScore.noteScore.rate.ToString("F2") + "%");
        yield return flipSecond;

        scores[8].Setup(currentScore.noteScore.score.ToString("#,##0"));
        yield return flipSecond;

        // Each difference is split into a sign from Compare and an absolute magnitude. For
        // example, a miss difference of -3 gives NUMSIGN.Minus and the text "3".
        ScoreBase sub = currentScore - beforeScore;

        scores[0].ShowIncrese(Compare(sub.noteScore.highCombo), Mathf.Abs(sub.noteScore.highCombo).ToString("#,##0"));
        scores[1].ShowIncrese(Compare(sub.noteScore.hitCount), Mathf.Abs(sub.noteScore.hitCount).ToString("#,##0"));
        scores[2].ShowIncrese(Compare(sub.noteScore.perfect), Mathf.Abs(sub.noteScore.perfect).ToString("#,##0"));
        scores[3].ShowIncrese(Compare(sub.noteScore.great), Mathf.Abs(sub.noteScore.great).ToString("#,##0"));
        scores[4].ShowIncrese(Compare(sub.noteScore.good), Mathf.Abs(sub.noteScore.good).ToString("#,##0"));
        // The last argument reverses the colours, so a rise shows red and a fall shows green.
        // Misses are always reversed, bad counts only in plus mode, and the score row (index 8)
        // gets no difference at all.
        scores[5].ShowIncrese(Compare(sub.noteScore.bad), Mathf.Abs(sub.noteScore.bad).ToString("#,##0"), BundlePackage.closet.isPlusMode);
        scores[6].ShowIncrese(Compare(sub.noteScore.miss), Mathf.Abs(sub.noteScore.miss).ToString("#,##0"), true);
        scores[7].ShowIncrese(Compare(sub.noteScore.rate), Mathf.Abs(sub.noteScore.rate).ToString("F2") + "%");

        yield return shortWait;

        // Only the rate and score rows receive the new-record mark, and only when
        // HighScoreData.isNewScore is set.
        if (HighScoreData.isNewScore)
        {
            scores[7].ShowNew();
            scores[8].ShowNew();
        }

        yield return shortWait;

        rank.Show(currentScore.rank);

        yield return shortWait;

        BundlePackage.archivement.OnCheck(ARCHIVEMENT.RankCollector, true);
        BundlePackage.archivement.OnCheck(ARCHIVEMENT.PerfectPlay, true);

        yield return flipSecond;

        commant.Show(currentScore.rank);

        yield return shortWait;

        BundlePackage.archivement.OnCheck(ARCHIVEMENT.PointRich, true);

        // 스토리모드 처리
        if (User.Instance.isStoryMode)
        {
            StartCoroutine(IEStoryClear());
        }

        // 일반모드의 경우
        else
        {
            StartCoroutine(IESubmit());
        }
    }

    /// <summary>
    /// The value is compared exactly with zero, so any nonzero difference, however small, counts as
    /// a change. For example, a rate difference of 0.001 returns Plus.
    /// </summary>
    private NUMSIGN Compare(float value)
    {
        if (value == 0)
            return NUMSIGN.Equal;

        if (value < 0)
            return NUMSIGN.Minus;

        return NUMSIGN.Plus;
    }

    private IEnumerator IEStoryClear()
    {
        yield return new WaitForSeconds(1);

        // The talker object is created here and destroyed once its dialogue has ended. The
        // callback passed to SetupStory sets isEndStory, and the loop below waits on that flag.
        StoryTalker talker = Instantiate(talkerPrefab);


        // 대화 다 할때까지 대기
        bool isEndStory = false;
        // StoryWin is called before the dialogue is set up, and one end of frame passes between
        // SetupStory and StartStory.
        BundlePackage.storyBundle.StoryWin();
        talker.SetupStory(false, false, () => { isEndStory = true; });
        yield return new WaitForEndOfFrame();

        talker.StartStory();

        while (!isEndStory)
            yield return null;

        yield return new WaitForSeconds(0.2f);

        bool isSelectCard = false;
        // The handler is subscribed before the SelectCard scene loads, so the end of the selection
        // cannot be missed. The flag is only awaited when that scene is actually loaded.
        CardSelector.onEndSelect += () => { isSelectCard = true; };
        Destroy(talker.gameObject);

        // A single card pick is offered only while storyLevel is below 12 and the difficulty is
        // below STORY_DIFFICULT.Count. The scene loads additively, so this scene and this
        // coroutine keep running while the player picks.
        if (BundlePackage.storyBundle.value.storyLevel < 12 && BundlePackage.storyBundle.value.difficult < STORY_DIFFICULT.Count)
        {
            CardSelector.pickCount = 1;
            SceneManager.LoadSceneAsync("SelectCard", LoadSceneMode.Additive);

            while (!isSelectCard)
                yield return null;
        }

        if (User.Instance.isStoryMode)
        {
            BundlePackage.storyBundle.GetCurrentStage();

            // The stage is marked cleared and not failed before SaveStory writes it out.
            BundlePackage.storyBundle.value.isBeforeFail = false;
            BundlePackage.storyBundle.value.musicState = MUSIC_STATE.Clear;
            BundlePackage.storyBundle.SaveStory();
        }

        // 이후는 일반모드 처리 진행
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(IESubmit());
    }

    private IEnumerator IESubmit()
    {
        urlPanel.SetActive(true);
        submitPanel.SetActive(true);

        // Input is polled once per frame and ignored while Windows.isShowing is set. Enter plays
        // the submit sound and starts a fade that loads StoryMain or Main, and the break ends
        // polling so Enter acts only once. Tab repeats as often as pressed.
        while (true)
        {
            if (!Windows.isShowing)
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    submitAudio.Play();
                    Singleton<Fader>.Instance.FadeOut(() =>
                    {
                        if (User.Instance.isStoryMode)
                            SceneManager.LoadScene("StoryMain");
                        else
                            SceneManager.LoadScene("Main");

                    });

                    break;
                }

                else if (Input.GetKeyDown(KeyCode.Tab))
                {
                    AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton, false);
                    string url = User.Instance.selectedBundle.info.url;

                    // With no URL only a notice is shown. Otherwise the link achievement is
                    // checked and a yes/no popup opens the URL only when button index 0 is chosen.
                    if (string.IsNullOrEmpty(url))
                    {
                        Singleton<Popup>.Instance.Show("동영상이 존재하지 않습니다.");
                    }

                    else
                    {
                        BundlePackage.archivement.OnCheck(ARCHIVEMENT.HereIsItLink, true);
                        Singleton<Popup>.Instance.Show("원본 영상을 볼까요?", "예", "아니오", (index) =>
                        {
                            if (index == 0)
                                Application.OpenURL(url);
                        });
                    }
                }
            }

            yield return null;
        }
    }
}
