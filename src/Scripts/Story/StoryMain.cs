/*
 * Runs the story-mode stage screen. Start walks the saved progress in a loop: it plays the intro
 * and invite conversations when they are due, handles a cleared song (including boss clear talks,
 * the jump past level 13 with the ending credits, and the hand-off to the final scene at level
 * 16), and advances storyLevel until a stage is left to play. StartMain then builds the stage
 * text, music, member talk and preview, runs any tutorial or boss popup, and offers to lower the
 * difficulty after a failure. IEUpdate then waits for input and passes playBundle to PlayMusic.
 * IEStory is the shared helper every conversation goes through.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class StoryMain : MusicSelectRoot
{
    // 현재 진행도를 확인해 대화가 필요하면 하고 플레이 창으로 넘어감
    [Header("Data")]
    [SerializeField] private StoryTalker talkerPrefab;
    [SerializeField] private StageFlower flowerPrefab;
    [SerializeField] private EndingCredit creditPrefab;
    [Header("Member")]
    [SerializeField] private Sprite[] talkSprites;
    [SerializeField] private CanvasGroup memberGroup;
    [SerializeField] private Image talkPanelImage;
    [SerializeField] private Image charactorImage;
    [SerializeField] private TextAnimation talkAnim;
    [Header("Content")]
    [SerializeField] private StoryLifePanel storyLife;
    [SerializeField] private TMP_Text stageText;
    [SerializeField] private CardPanel cardPanel;
    [Header("Tutorial")]
    [SerializeField] private StoryTutorial mainTutorial;
    [SerializeField] private StoryTutorial bossTutorial;
    [Header("Toggles")]
    [SerializeField] private GameObject[] waveImages;

    /// <summary>
    /// Read from BundlePackage.storyBundle.value at the top of Start, so every check coroutine
    /// below depends on Start running first.
    /// </summary>
    private StorySaveData save;

    /// <summary>
    /// Chosen by OnSetupMusic. OnSetupPreview, the difficulty popup in StartMain and IEUpdate all
    /// read it, so OnSetupMusic must run before them.
    /// </summary>
    private PlayMusicBundle playBundle;
    /// <summary>
    /// Talk of the first story row, set in OnSetupMember and shown once by StartMain.
    /// </summary>
    private string mainTalk;

    /// <summary>
    /// A negative storyLevel means the intro has not been seen. It plays, and the level moves up by
    /// one (for example -1 to 0). isReadStory is cleared so CheckInvite plays the invite right
    /// after it.
    /// </summary>
    private IEnumerator CheckIntro()
    {
        if (save.storyLevel < 0)
        {
            BundlePackage.storyBundle.StoryInvite();
            yield return StartCoroutine(IEStory());
            save.isReadStory = false;
            save.storyLevel++;
            BundlePackage.storyBundle.SaveStory();
        }
    }

    /// <summary>
    /// Only the first wave of a stage gets the flower animation and invite talk. Setting
    /// isReadStory and saving keeps it from repeating when the scene is entered again.
    /// </summary>
    private IEnumerator CheckInvite()
    {
        if (BundlePackage.storyBundle.waveIndex == 0 && !save.isReadStory)
        {
            var flower = Instantiate(flowerPrefab);
            yield return flower.StartFlow();
            Destroy(flower.gameObject);
            yield return new WaitForSeconds(1f);

            BundlePackage.storyBundle.StoryInvite();
            yield return StartCoroutine(IEStory());
            save.isReadStory = true;
            BundlePackage.storyBundle.SaveStory();

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// The caller must load the rows first (StoryInvite, StoryClear), because SetupStory reads
    /// GetStory. The end is detected by polling a flag set from the talker's callback, then the
    /// fade-out callback is awaited the same way before the talker is destroyed.
    /// </summary>
    private IEnumerator IEStory()
    {
        var talker = Instantiate(talkerPrefab);

        var isEndStory = false;

        talker.SetupStory(true, true, () => 
        {
            isEndStory = true;
        });

        Fader.Instance.FadeIn();
        yield return new WaitForSeconds(1f);
        talker.StartStory();
        while (!isEndStory)
            yield return null;

        var isEndFadeOut = false;
        Fader.Instance.FadeOut(() =>
        {
            isEndFadeOut = true;
        });

        while (!isEndFadeOut)
            yield return null;

        Destroy(talker.gameObject);
    }

    /// <summary>
    /// Runs as a coroutine so the conversations can finish before the stage UI is built.
    /// </summary>
    private IEnumerator Start()
    {
        // Sound stays muted through all the setup and conversations; StartMain unmutes it at its
        // end.
        AudioManager.Instance.SwitchMute(true);
        optionHandler.gameObject.SetActive(false);

        sceneName = "StoryMain";
        save = BundlePackage.storyBundle.value;

        OnChangeSpeed(0f);

        // Each pass handles one progress state. The loop only repeats after a boss clear, so the
        // level-16 check and the intro and invite checks see the new level.
        while (true)
        {
            // 최종 보스전
            if (save.storyLevel == 16)
            {
                BundlePackage.storyBundle.value.musicState = MUSIC_STATE.Challenge;
                BundlePackage.storyBundle.value.isHaveStory = false;
                BundlePackage.storyBundle.SaveStory();
                SceneManager.LoadScene("FinalEnd");
                yield break;
            }

            yield return StartCoroutine(CheckIntro());
            yield return StartCoroutine(CheckInvite());

            // 이번 곡 성공했니?
            if (BundlePackage.storyBundle.value.musicState == MUSIC_STATE.Clear)
            {
                var isClearMember = false;
                // This boss condition (third wave, or level 12 or 15) matches the one
                // StoryMusicInfo uses to show the boss skill.
                if (BundlePackage.storyBundle.waveIndex == 2 || BundlePackage.storyBundle.value.storyLevel == 12 || BundlePackage.storyBundle.value.storyLevel == 15)
                {
                    yield return new WaitForSeconds(1f);
                    BundlePackage.storyBundle.StoryClear();
                    yield return StartCoroutine(IEStory());
                    yield return new WaitForSeconds(1f);

                    isClearMember = true;
                }

                save.isReadStory = false;
                save.storyLevel++;

                // Clearing level 12 gives 13, which is moved to 15. HP is refilled, life is
                // zeroed, one clear is counted for the current difficulty, and the credits play
                // before the loop goes on.
                if (save.storyLevel == 13)
                {
                    save.storyLevel = 15;
                    save.hp = save.maxHp;
                    save.life = 0;
                    save.musicState = MUSIC_STATE.Challenge;
                    BundlePackage.storyBundle.SaveStory();

                    BundlePackage.userRecord.storyClearCount[(int)BundlePackage.storyBundle.value.difficult]++;
                    BundlePackage.userRecord.Save();

                    Fader.Instance.FadeIn();

                    var credit = Instantiate(creditPrefab);
                    yield return StartCoroutine(credit.StartCredit());
                    yield return new WaitForSeconds(1.2f);
                        
                    Destroy(credit.gameObject);
                }
                
                // A normal clear leaves the loop at once and shows the next stage. A boss clear
                // resets musicState so the next pass does not treat the same result as a new
                // clear.
                if (!isClearMember)
                    break;

                save.musicState = MUSIC_STATE.Challenge;
                BundlePackage.storyBundle.SaveStory();
            }
            else
            {
                break;
            }
        }

        StartCoroutine(StartMain());
    }

    /// <summary>
    /// The setup order matters: OnSetupMusic fills playBundle, which OnSetupPreview and the
    /// difficulty popup read.
    /// </summary>
    private IEnumerator StartMain()
    {
        OnSetupContent();
        OnSetupMusic();
        OnSetupMember();
        OnSetupPreview();

        // Resetting to Challenge means a later return to Start will not count this stage as
        // cleared a second time.
        BundlePackage.storyBundle.value.musicState = MUSIC_STATE.Challenge;
        BundlePackage.storyBundle.SaveStory();

        // 대화창 표시
        yield return new WaitForSeconds(0.25f);
        talkAnim.PlayText(mainTalk, null);

        // 조작판 표시
        yield return new WaitForSeconds(0.25f);
        optionHandler.gameObject.SetActive(true);

        // 페이드 인 끝
        Fader.Instance.FadeIn();
        yield return new WaitForSeconds(0.5f);

        yield return StartCoroutine(IETutorialAndPopup());
        yield return new WaitForSeconds(0.2f);

        // 노말 스토리 보스전에서 알잘딱로 실패했을 경우 이지로 내림
        if (save.difficult < STORY_DIFFICULT.Hard && save.isBeforeFail)
        {
            bool isShowPoup = false;
            if (save.difficult == STORY_DIFFICULT.Normal && playBundle.sheet.mode == MODE.Wakgood)
                isShowPoup = true;
            else if (save.difficult <= STORY_DIFFICULT.Easy && playBundle.sheet.mode > MODE.Messi)
                isShowPoup = true;

            if (isShowPoup)
            {
                bool isSelect = false;
                Popup.Instance.Show("<size=120%>알잘딱</size>\n난이도를 한 단계 내릴까요?", "킹아", "싫어", (int index) =>
                {
                    if (index == 0)
                    {
                        playBundle.ChangeMode(true);
                        SetupMusicInfo(playBundle);
                        SystemPopup.Instance.Show("난이도가 한 단계 내려갔습니다.");
                    }
                    isSelect = true;
                });
                while (!isSelect)
                    yield return null;
            }
        }

        AudioManager.Instance.SwitchMute(false);
        StartCoroutine(IEUpdate());
    }

    /// <summary>
    /// The mode comes from the difficulty's mode table indexed by storyLevel. The song is the
    /// bundle whose rootFileName matches the stage's readyList entry for the current wave. First
    /// throws if no bundle matches.
    /// </summary>
    public void OnSetupMusic()
    {
        var curMode = BundlePackage.storyBundle.GetModes(BundlePackage.storyBundle.value.difficult)[BundlePackage.storyBundle.value.storyLevel];
        var curStage = BundlePackage.storyBundle.GetCurrentStage();
        playBundle = BundlePackage.allBundles.Where(b => b.rootFileName == curStage.readyList[BundlePackage.storyBundle.waveIndex]).First();
        playBundle.ChangeMode(curMode);
        SetupMusicInfo(playBundle);
    }

    /// <summary>
    /// StoryMain loads the rows this screen shows. The code needs at least one row because it reads
    /// storys[0]. With one row the image is set once; with more, MemberLoop cycles through them.
    /// </summary>
    private void OnSetupMember()
    {
        BundlePackage.storyBundle.StoryMain();
        var storys = BundlePackage.storyBundle.GetStory();
        var firstTalk = storys[0];
        mainTalk = firstTalk.talk;

        // 멤버가 한명이면 바로 적용함
        if (storys.Length <= 1)
        {
            charactorImage.sprite = BundlePackage.resourceBundle.GetMemberSprite(firstTalk.sprite1);
            talkPanelImage.sprite = talkSprites[(int)BundlePackage.storyBundle.GetCurrentStage().category];
        }
        // 멤버가 2명 이상이면 페이드 효과를 주며 움직임
        else
            StartCoroutine(MemberLoop(storys));
    }

    /// <summary>
    /// Runs without end. Every 3 seconds it fades the member group out over 0.5 seconds, switches
    /// to the next row (wrapping to 0 after the last), and fades back in. The panel sprite is
    /// picked by row index, so talkSprites needs at least as many entries as there are rows.
    /// </summary>
    private IEnumerator MemberLoop(StoryRow[] storyRows)
    {
        var fadeTime = 0.5f;
        var time = fadeTime;
        var index = 0;
        charactorImage.sprite = BundlePackage.resourceBundle.GetMemberSprite(storyRows[index].sprite1);
        talkPanelImage.sprite = talkSprites[index];
        while (true)
        {
            index++;
            if (index >= storyRows.Length)
                index = 0;

            yield return new WaitForSeconds(3f);

            // time starts at fadeTime, so the first fade-out starts from full alpha. Clamping
            // keeps the last frame from going below 0.
            while ((time = Mathf.Clamp(time - Time.deltaTime, 0f, fadeTime)) > 0f)
            {
                memberGroup.alpha = time / fadeTime;
                yield return null;
            }

            // Set to exact values before the swap so the fade-in starts from fully hidden.
            time = 0f;
            memberGroup.alpha = 0f;
            charactorImage.sprite = BundlePackage.resourceBundle.GetMemberSprite(storyRows[index].sprite1);
            talkPanelImage.sprite = talkSprites[index];
            talkAnim.PlayText(storyRows[index].talk, null);

            while ((time = Mathf.Clamp(time + Time.deltaTime, 0f, fadeTime)) < fadeTime)
            {
                memberGroup.alpha = time / fadeTime;
                yield return null;
            }

            memberGroup.alpha = 1f;
        }
    }

    /// <summary>
    /// Resets the closet and sets the PLUS game mode only on Hell. Levels 0 to 11 are shown
    /// one-based (level 4 reads "Level 5") and light the wave image for waveIndex. Level 12 lights
    /// image 3, and any higher level lights image 4 with a hidden title.
    /// </summary>
    private void OnSetupContent()
    {
        BundlePackage.closet.Reset();

        string difficultString = string.Empty;
        switch (BundlePackage.storyBundle.value.difficult)
        {
            case STORY_DIFFICULT.Easy:
                difficultString = " (쉬움)";
                break;
            case STORY_DIFFICULT.Normal:
                difficultString = " (보통)";
                break;
            case STORY_DIFFICULT.Hard:
                difficultString = " (어려움)";
                break;
            case STORY_DIFFICULT.Hell:
                difficultString = " (악몽)";
                BundlePackage.closet.gameMode = GAMEMODE.PLUS;
                break;
        }

        var storyLevel = BundlePackage.storyBundle.value.storyLevel;
        var index = 0;
        if (storyLevel < 12)
        {
            var korea = MemberConvert.ToKorea(BundlePackage.storyBundle.GetCurrentStage().category);
            stageText.text = "Level " + (storyLevel + 1) + " - " + korea + difficultString;
            index = BundlePackage.storyBundle.waveIndex;
        }
        // 중간 보스
        else if(storyLevel == 12)
        {
            var korea = MemberConvert.ToKorea(BundlePackage.storyBundle.GetCurrentStage().category);
            stageText.text = "Final - " + korea + difficultString;
            index = 3;
        }
        else
        {
            stageText.text = "Level ???" + difficultString;
            index = 4;
        }


        // Only the wave image at the chosen index stays active.
        for (int c = 0; c < waveImages.Length; c++)
            waveImages[c].SetActive(c == index);

        storyLife.UpdateLifeState();
    }

    /// <summary>
    /// Once the preview clip is prepared, the screen fades in and the preview starts playing.
    /// </summary>
    private void OnSetupPreview()
    {
        previewVideo.url = playBundle.previewUrl;
        previewVideo.Prepare();
        previewVideo.prepareCompleted += (VideoPlayer video) =>
        {
            Fader.Instance.FadeIn();
            previewVideo.Play();
        };
    }

    /// <summary>
    /// The first wave shows the main tutorial and the third wave shows the boss tutorial, each only
    /// while that tutorial is not yet marked as seen. The boss banners are shown only when no
    /// tutorial plays.
    /// </summary>
    private IEnumerator IETutorialAndPopup()
    {
        StoryTutorial tutorial = null;

        if (BundlePackage.storyBundle.waveIndex == 0 && !TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.Story))
        {
            tutorial = mainTutorial;
        }
        else if (BundlePackage.storyBundle.waveIndex == 2 && !TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.Boss))
        {
            tutorial = bossTutorial;
        }

        if (tutorial != null)
        {
            var isEndTutorial = false;
            tutorial.gameObject.SetActive(true);
            tutorial.OnStartTutorial(() => { isEndTutorial = true; });
            while (!isEndTutorial)
                yield return null;

            yield return new WaitForSeconds(0.4f);
        }
        else
        {
            // 보스전 시스템 팝업
            if (BundlePackage.storyBundle.waveIndex == 2 || save.storyLevel == 12)
                SystemPopup.Instance.Show("<size=150%>BOSS STAGE</size>");
            else if(save.storyLevel == 15)
                SystemPopup.Instance.Show("<size=150%>HIDDEN BOSS STAGE</size>");
        }
    }

    /// <summary>
    /// Input is read only while no window is open and input is not locked. Holding Tab shows the
    /// card panel, 1 and 2 change speed, and Enter starts the song and ends the loop. The card
    /// panel is then hidden so it does not stay open after leaving.
    /// </summary>
    private IEnumerator IEUpdate()
    {
        while (true)
        {
            if(!Windows.isShowing && !isLockInput)
            {
                // 카드 보여주기
                cardPanel.SwitchPanel(Input.GetKey(KeyCode.Tab));

                if (Input.GetKeyDown(KeyCode.Alpha1))
                    OnChangeSpeed(-1f);
                else if (Input.GetKeyDown(KeyCode.Alpha2))
                    OnChangeSpeed(1f);
                else if (Input.GetKeyDown(KeyCode.Return))
                {
                    PlayMusic(playBundle);
                    break;
                }
            }

            yield return null;
        }

        cardPanel.SwitchPanel(false);
    }
}
