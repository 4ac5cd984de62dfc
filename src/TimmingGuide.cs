using System;
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Runs a timing-calibration scene. Awake builds a one-sheet bundle from encrypted text assets and
/// swaps in gear prefabs for the closet skin. Start picks the Enter prompt and action for the
/// tutorial type and shows the tutorial. StartGenerator plays the sheet once the guide ends, and
/// OnEndJudgement fades the music out and calls StartGenerator again, so the sheet loops while the
/// player changes offsets with hotkeys. Flags shared by these coroutines (isShowGuide,
/// isGenerating, isEndSheet, isHotkey) gate Update, and OnHitMilliText shows a running average of
/// hit offsets.
/// </summary>
public class TimmingGuide : Generator
{
    // 나중에 돌아올 씬
    public static string beforeScene;

    [Header("Gear")]
    [SerializeField] private Transform gearBackPivot;
    [SerializeField] private GearBack gearBack;
    [SerializeField] private Transform gearBasePivot;
    [SerializeField] private GearBase gearBase;
    [SerializeField] private Judgement judgement;

    [Header("Text")]
    [SerializeField] private TMP_Text speedText;
    [SerializeField] private TMP_Text noteSyncText;
    [SerializeField] private TMP_Text musicSyncText;

    [Header("Sheet")]
    [SerializeField] private TextAsset infoFile;
    [SerializeField] private TextAsset sheetFile;
    [SerializeField] private AudioClip audioClip;

    [Header("Timming")]
    [SerializeField] protected OptionHandler handler;
    [SerializeField] protected AudioSource hotKeySe;
    [SerializeField] protected GameObject offsetMilliPanel;
    [SerializeField] protected TMP_Text offsetMilliText;

    [Header("JudgeLine")]
    [SerializeField] private RectTransform realJudgeLine;

    [Header("Guide")]
    [SerializeField] private TUTORIAL tutorialType;
    [SerializeField] private StoryTutorial noteSyncTurorial;
    [SerializeField] private TimmingBGM bgm;
    [SerializeField] private Closet closet;
    [SerializeField] private GameObject tipPanel;
    [SerializeField] private GameObject nextGuide;

    /// <summary>
    /// MusicSync resets both offsets and allows the bracket keys; NoteSync allows minus, equals and
    /// plus; Demo allows all of those plus F1, and on confirm it returns to beforeScene.
    /// </summary>
    public enum TUTORIAL
    {
        MusicSync,
        NoteSync,
        Demo
    }

    protected MusicBundle bundle;

    /// <summary>
    /// True from Start until ShowTutorial ends; IEPlayMusic waits on it, and OnApplyChangeSync only
    /// shows the judge line once it is false.
    /// </summary>
    protected bool isShowGuide = false;
    /// <summary>
    /// Update moves notes only while this is true; otherwise it pins them with SetPositionForce.
    /// </summary>
    protected bool isGenerating = false;
    /// <summary>
    /// Set by the Demo confirm action so Update stops during the fade-out.
    /// </summary>
    protected bool isEndSheet = false;
    /// <summary>
    /// Turned on at the end of ShowTutorial and off when an F1 restart is confirmed.
    /// </summary>
    protected bool isHotkey = false;

    /// <summary>
    /// Prompt text and action are filled in by Start and used by HotkeyEnter.
    /// </summary>
    protected string enterMent;
    protected Action enterFunc;

    /// <summary>
    /// Running sum of signed hit offsets and count of hits, used to work out the average; both are
    /// reset on each replay.
    /// </summary>
    private double totalMilliSec;
    private int hitCount;

    new protected void Awake()
    {
        base.Awake();

        // 담을 곡 정보들
        MusicInfo info = JsonUtility.FromJson<MusicInfo>(CryptManager.Decrypt(infoFile.text));
        MusicSheet sheet = new MusicSheet(JsonUtility.FromJson<MusicSheet.SheetData>(CryptManager.Decrypt(sheetFile.text)));

        // 음악 정보
        bundle = new PlayMusicBundle("Timming", "Timming", new MusicBundle.MusicPack(string.Empty, string.Empty), info,
            null, string.Empty, null, new MusicSheet[1]{sheet});

        // 사진 부분 숨겨진 곳
        bundle.hiddenIndex = -1;

        // 오디오 클립 이동
        bundle.audioClip = audioClip;
        // 마지막 판단선 숨기기
        realJudgeLine.gameObject.SetActive(false);

        // 옵션 비활성화
        offsetMilliPanel.gameObject.SetActive(false);

        // 장비 생성
        Destroy(gearBack.gameObject);
        // Placeholder gear is replaced with the prefabs for the closet's skin; buttons and judge
        // lines are then wired from the new instances, so both Instantiate calls must come before
        // SetupButtons.
        Destroy(gearBase.gameObject);
        gearBack = Instantiate(BundlePackage.resourceBundle.GetGearBundle(closet.skinType).gearBasement, gearBackPivot);
        gearBase = Instantiate(BundlePackage.resourceBundle.GetGearBundle(closet.skinType).gearBase, gearBasePivot);
        gearBack.SetupButtons(gearBase.GetGearButtons());
        judgement.SetupJudgeLine(gearBack.GetJudgeLines());

        // MusicSync 관련 튜토리얼
        if (tutorialType == TUTORIAL.MusicSync)
        {
            // 싱크 초기화
            User.Instance.SyncOffset = 0;
            User.Instance.NoteOffset = 0;
        }

        base.Awake();
    }

    new protected void Start()
    {
        // Raised before base.Start so music playback waits until the guide finishes.
        isShowGuide = true;

        base.Start();

        switch (tutorialType)
        {
            case TUTORIAL.MusicSync:
                enterMent = "<size=105%><설정 완료></size>\n소리 싱크 조절이 잘 되었나요?";
                enterFunc = delegate
                {
                    // Hides the whole root hierarchy and shows the next guide object.
                    transform.root.gameObject.SetActive(false);
                    nextGuide.SetActive(true);
                };
                break;

            case TUTORIAL.NoteSync:
                enterMent = "<size=105%><설정 완료></size>\n노트 싱크 조절이 잘 되었나요?";
                enterFunc = delegate
                {
                    transform.root.gameObject.SetActive(false);
                    nextGuide.SetActive(true);
                };
                break;

            case TUTORIAL.Demo:
                enterMent = "<size=105%><설정 완료></size>\n싱크 조절을 종료할까요?";
                enterFunc = delegate
                {
                    handler.gameObject.SetActive(false);

                    // Stops Update from moving notes during the fade.
                    isEndSheet = true;
                    Singleton<Fader>.Instance.FadeOut(delegate
                    {
                        SceneManager.LoadScene(beforeScene);
                    });
                };
                break;
        }

        StartCoroutine(ShowTutorial());
    }

    IEnumerator ShowTutorial()
    {
        // 팁 상자 비우기
        tipPanel.SetActive(false);

        // 안내 메시지 시작
        bgm.OnFadeIn();
        bool isEnd = false;
        bool isShowTutorial = false;
        // Non-Demo types always show the tutorial; Demo shows it only when IsTutorial(TimmingEnd)
        // returns false.
        if (tutorialType != TUTORIAL.Demo || (tutorialType == TUTORIAL.Demo && !TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.TimmingEnd)))
        {
            isShowTutorial = true;
            noteSyncTurorial.OnStartTutorial(delegate
            {
                isEnd = true;
            });
            // Waits frame by frame until the tutorial's completion callback sets isEnd.
            while (!isEnd)
            {
                yield return null;
            }
        }

        // 튜토리얼 비활성화
        offsetMilliPanel.SetActive(true);
        tipPanel.SetActive(true);

        // BGM 조정
        bgm.OnFadeOut();

        // 가이드 종료
        isShowGuide = false;

        // 곡 연주
        if (!isShowTutorial) yield return new WaitForSeconds(1f);
        else yield return new WaitForSeconds(0.1f);

        // 핫키 허용
        isHotkey = true;
    }

    /// <summary>
    /// Set up the pool, apply speed and sync, position the notes, then start the playback
    /// coroutine; the sync step relies on the generator already being set up.
    /// </summary>
    protected override void StartGenerator()
    {
        // 풀 정보 생성
        SetupGenerator(bundle);

        // 싱크 맟출
        OnApplyChangeSpeed();
        OnApplyChangeSync();

        // 위치 지정
        SetPositionForce();

        // 음악 시작
        StartCoroutine(IEPlayMusic());
    }

    protected IEnumerator IEPlayMusic()
    {
        // 음악 정지
        music.OnStopMusic();

        while (isShowGuide == true)
        {
            yield return null;
        }

        // 딜레이
        yield return new WaitForSeconds(0.25f);

        // 생성 시작
        Singleton<Judgement>.Instance.SetupNote(noteList);
        isGenerating = true;

        // 위치 시키기
        SetPositionForce();

        // 음악 시작
        music.OnPlayMusic();

        // 터치 초기화
        OnClearHitMilliSec();
    }

    public void OnEndJudgement()
    {
        StartCoroutine(IEEndJudgement());
    }

    private IEnumerator IEEndJudgement()
    {
        // 멈추기
        isGenerating = false;

        // 음악 사운드 줄이기
        float time = 1f;
        // A linear one-second volume fade: at 60 fps it drops by about 1/60 each frame, is clamped
        // at 0, and exits once it reaches 0.
        while (true)
        {
            time = Mathf.Clamp(time - Time.deltaTime, 0f, 1f);
            music.audio.volume = time;

            if (time <= 0f) break;
            yield return null;
        }

        // 음악 정지
        music.OnStopMusic();

        // 볼륨 원상복귀
        music.audio.volume = 1f;

        yield return new WaitForSeconds(0.5f);

        // 생성 시작
        StartGenerator();
    }

    protected void Update()
    {
        // Notes still render and the speed can still change while windows are open; only the
        // hotkeys below need the stricter gate.
        if (!music.isSetMusic || isEndSheet) return;

        // 노트 움직이기
        if (isGenerating == true && !Windows.isShowing) UpdateMove();
        else SetPositionForce();

        // 그림 갱신
        ShowingNote();

        // 배속 조정
        ChangeSpeed();

        #region 핫키 (옵셋, 배속)
        if (!music.isSetMusic || Windows.isShowing || isEndSheet || !isHotkey) return;

        // 튜토리얼 관련 핫키
        OnTimmingHotkey();
        #endregion
    }

    private void OnClearHitMilliSec()
    {
        totalMilliSec = 0d;
        hitCount = 0;

        StringBuilder text = new StringBuilder();
        text.AppendLine("오차값을 측정해봅시다");
        text.AppendLine("평균 : 0밀리초");
        text.AppendLine("현재 : 0밀리초");

        // 텍스트 업데이트
        offsetMilliText.text = text.ToString();
    }

    public void OnHitMilliText(JUDGE judge, double perfectMilliSec, double noteTime)
    {
        // Only judgements strictly between None and Miss count; misses and empty results leave the
        // statistics unchanged.
        if (judge <= JUDGE.None || judge >= JUDGE.Miss) return;

        // A negative offset means the key was hit before the note time, which selects the early
        // label.
        int offsetMilliSec = Mathf.RoundToInt((float)(music.currentMilliSec - noteTime));
        int milliSec = Mathf.Abs(offsetMilliSec);
        bool isPlus = offsetMilliSec < 0;

        // 계산
        hitCount++;
        totalMilliSec += offsetMilliSec;
        // The average is the rounded mean of signed offsets: hits of -20 and +10 give -10 / 2 =
        // -5.
        int averageMilliSec = Mathf.RoundToInt((float)totalMilliSec / hitCount);

        StringBuilder text = new StringBuilder();
        // With a 40 ms perfect window, 20 ms falls in the top band (≤30), 50 ms in the middle band
        // (<60), and 70 ms in the outer band.
        if (milliSec <= perfectMilliSec * 0.75f)
        {
            text.AppendLine("<color=#FBC02D>아주 정확해요!</color>");
        }
        else if (milliSec < perfectMilliSec * 1.5f)
        {
            text.AppendLine((isPlus ? "<color=#E57373>약간 빨라요" : "<color=#81D4FA>조금 느려요") + "</color>");
        }
        else
        {
            text.AppendLine((isPlus ? "<color=#B71C1C>많이 빨라요" : "<color=#00BFA5>많이 느려요") + "</color>");
        }

        // Zero and positive values get a "+" sign, and negatives carry their own minus.
        text.AppendLine($"평균 : {(averageMilliSec >= 0 ? "+" : string.Empty)}{averageMilliSec}밀리초");
        text.AppendLine($"현재 : {(offsetMilliSec >= 0 ? "+" : string.Empty)}{offsetMilliSec}밀리초");

        // 텍스트 업데이트
        offsetMilliText.text = text.ToString();
    }

    protected override int InputChangeSpeed()
    {
        int add = base.InputChangeSpeed();
        // The hotkey sound plays only when the speed actually changed.
        if (add != 0) hotKeySe.Play();
        return add;
    }

    protected void OnTimmingHotkey()
    {
        switch (tutorialType)
        {
            case TUTORIAL.NoteSync:
                HotkeyNoteSync();
                break;

            case TUTORIAL.MusicSync:
                HotkeyMusicSync();
                break;

            case TUTORIAL.Demo:
                HotkeyMusicSync();
                HotkeyNoteSync();
                HotkeyTutorial();
                break;
        }

        // Enter is checked for every tutorial type.
        HotkeyEnter();
    }

    protected void HotkeyNoteSync()
    {
        if (Input.GetKeyDown(KeyCode.Minus))
        {
            // 싱크 빼기
            user.NoteOffset = Mathf.Clamp(user.NoteOffset - 1, User.MIN_NOTE_OFFSET, User.MAX_NOTE_OFFSET);
            hotKeySe.Play();

            OnApplyChangeSpeed();
        }
        else if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.Plus))
        {
            // 싱크 더하기
            user.NoteOffset = Mathf.Clamp(user.NoteOffset + 1, User.MIN_NOTE_OFFSET, User.MAX_NOTE_OFFSET);
            hotKeySe.Play();

            OnApplyChangeSpeed();
        }
    }

    protected void HotkeyMusicSync()
    {
        if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            // 싱크 빼기
            user.SyncOffset = Mathf.Clamp(user.SyncOffset - 1, User.MIN_SYNC_OFFSET, User.MAX_SYNC_OFFSET);
            hotKeySe.Play();

            OnApplyChangeSync();
        }
        else if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            // 싱크 더하기
            user.SyncOffset = Mathf.Clamp(user.SyncOffset + 1, User.MIN_SYNC_OFFSET, User.MAX_SYNC_OFFSET);
            hotKeySe.Play();

            OnApplyChangeSync();
        }
    }

    protected void HotkeyEnter()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Singleton<Popup>.Instance.Show(enterMent, "예", "아니오", delegate (int index)
            {
                // Index 0 is the first button of the popup.
                if (index == 0)
                {
                    enterFunc();
                }
            });
        }
    }

    protected void HotkeyTutorial()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            Singleton<Popup>.Instance.Show("튜토리얼을 다시 보시겠습니까?", "예", "아니오", delegate (int index)
            {
                if (index == 0)
                {
                    // 비활성
                    isHotkey = false;

                    TutorialData.Instance.ResetTimmingTutorial();
                    Singleton<Fader>.Instance.FadeOut(delegate
                    {
                        SceneManager.LoadScene("Timming");
                    });
                }
            });
        }
    }

    protected override void OnApplyChangeSpeed()
    {
        base.OnApplyChangeSpeed();
        // The speed is shown with one decimal, so 2.5 displays as "x2.5".
        speedText.text = "현재 배속:x" + User.Instance.UserSpeed.ToString("0.0");
    }

    protected override void OnApplyChangeSync()
    {
        base.OnApplyChangeSync();

        string plus = string.Empty;
        // Unlike the hit text, zero gets no "+" here: 0 shows as "0" and 3 shows as "+3".
        if (user.SyncOffset > 0) plus = "+";
        musicSyncText.text = $"노래 싱크 : {plus}{user.SyncOffset}";

        plus = string.Empty;
        if (user.NoteOffset > 0) plus = "+";
        noteSyncText.text = $"노트 싱크 : {plus}{user.NoteOffset}";

        // 마지막 판단선 -> 눈금척
        if (!isShowGuide)
        {
            realJudgeLine.transform.localPosition = new Vector3(0f, User.NoteSyncHeight, 0f);
            realJudgeLine.gameObject.SetActive(true);
            realJudgeLine.GetComponent<Animation>().Stop();
            realJudgeLine.GetComponent<Animation>().Play();
        }
    }
}
