/*
 * Adds editor behaviour to the shared note generator. It opens a song folder into an editable
 * bundle and rebuilds the note lane from it. Each frame it either lets notes move while music
 * plays or, when stopped or paused, turns mouse drags on beat lines into new notes and scrolls the
 * timeline. Play, pause and stop events reset the notes and choose whether Judgement receives
 * them. Each note list change is written back into bundle.sheet.notes, and the combo total is sent
 * to EditInfoUI. The user's sync offset is zeroed while editing and restored on quit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditGenerator : Generator
{
    /// <summary>
    /// Set in Awake; EditInfoUI and EditLongNote reach the generator through this.
    /// </summary>
    public static EditGenerator Instance { get; private set; }
    /// <summary>
    /// Assigned only after a folder loads into a non-null bundle; most methods below dereference
    /// it, so they assume a song has been opened.
    /// </summary>
    public EditMusicBundle bundle { get; private set; }
    [Header("Editor")]
    [SerializeField] private RectTransform gearRect;
    [SerializeField] private GraphicRaycaster raycaster;

    [Header("Note")]
    [SerializeField] private RectTransform startLine;
    [SerializeField] private EditPreviewNote previewNote;
    [SerializeField] private EditPreviewLongNote previewLongNote;

    [Header("Area")]
    [SerializeField] private RectTransform perfectArea;

    /// <summary>
    /// Reused every frame by NoteMaker and cleared before each raycast.
    /// </summary>
    private List<RaycastResult> hits = new List<RaycastResult>();
    /// <summary>
    /// Created in StartGenerator; NoteMaker only updates its position.
    /// </summary>
    private PointerEventData pointer;

    /// <summary>
    /// Mirrors the last Music event received, so Update can tell a pause apart from playback that
    /// ended on its own.
    /// </summary>
    private MUSIC_STATE musicState;
    private int userSyncOffset;
    /// <summary>
    /// True from a left press on a beat line until the button is released or the raycast finds
    /// nothing.
    /// </summary>
    private bool isGenerating;
    protected bool isPlayingBefore;

    private class StartLine
    {
        public float offset;
        public int index;
        public StartLine(float offset, int index)
        {
            this.offset = offset;
            this.index = index;
        }
    }
    enum MUSIC_STATE { Play, Pause, Stop }

    /// <summary>
    /// The perfect-area height depends on the newly set music's millisecond-to-height scale, so it
    /// is recomputed after base setup.
    /// </summary>
    public override void SetupGenerator(MusicBundle bundle)
    {
        base.SetupGenerator(bundle);
        UpdatePerfectArea();
    }

    protected void Awake()
    {
        base.Awake();
        Instance = this;
        isEditMode = true;
    }

    #region Project
    /// <summary>
    /// isCancel is passed straight to the directory dialog; StartGenerator passes false for the
    /// first open. A null bundle from LoadEditBundle leaves the current bundle untouched.
    /// </summary>
    public void OnSelectMusic(bool isCancel = true)
    {
        Singleton<EditDirectory>.Instance.Open(
            "편집할 노래를 선택해주세요",
            "열기",
            EditDirectory.TYPE.Load,
            EditDirectory.EXTENTION.Directory,
            isCancel,
            (directory) =>
            {
                MusicDB.LoadEditBundle(directory, (bundle) =>
                {
                    if (bundle != null)
                    {
                        this.bundle = bundle;
                        OnOpenNewMusic();
                    }
                });
            });
    }
    /// <summary>
    /// If the info is incomplete, the music-info form runs first and the same three setup steps run
    /// in its callback.
    /// </summary>
    private void OnOpenNewMusic()
    {
        if (bundle.info.IsSetInfo())
        {
            Singleton<SystemPopup>.Instance.Show("파일을 열었습니다.");
            Singleton<EditInfoUI>.Instance.Setup(bundle);
            SetupGenerator(bundle);
        }
        else
        {
            bundle.ChangeMusicInfo(true, () =>
            {
                Singleton<SystemPopup>.Instance.Show("파일을 열었습니다.");
                Singleton<EditInfoUI>.Instance.Setup(bundle);
                SetupGenerator(bundle);
            });
        }
    }
    /// <summary>
    /// Re-runs UI and generator setup on the current bundle without reloading it from disk.
    /// </summary>
    public void UpdateGenerator()
    {
        Singleton<EditInfoUI>.Instance.Setup(bundle);
        SetupGenerator(bundle);
    }
    #endregion

    protected override void StartGenerator()
    {
        pointer = new PointerEventData(null);
        previewNote.gameObject.SetActive(false);
        previewLongNote.gameObject.SetActive(false);

        // 컨트롤러 상태가 초기 값으로 시작 되어야 함 (초기값 = 정지)
        musicState = MUSIC_STATE.Stop;

        // These handlers keep musicState and the Judgement note list in step with playback.
        music.onPlayMusic += OnPlayMusic;
        music.onPauseMusic += OnPauseMusic;
        music.onStopMusic += OnStopMusic;

        // The saved offset goes back in OnApplicationQuit; zero means editor note heights use no
        // personal offset.
        userSyncOffset = user.SyncOffset;
        user.SyncOffset = 0;

        OnSelectMusic(false);
    }

    private void OnApplicationQuit()
    {
        user.SyncOffset = userSyncOffset;
    }

    /// <summary>
    /// Nothing runs until Music reports a set clip.
    /// </summary>
    protected void Update()
    {
        if (!music.isSetMusic) return;

        // PLAY == TRUE, STOP == FALSE, PAUSE == FALSE
        // Play, Stop, Pause 시에 노트 움직임 및 생성 제어
        if (music.isPlaying)
        {
            // While playing, notes only move; editing and wheel scrolling are skipped.
            UpdateMove();
        }
        else
        {
            //  Pause 시에 Stop 방지
            if (musicState == MUSIC_STATE.Play) music.OnStopMusic();
            // When playback stops without a Pause event, musicState is still Play and OnStopMusic
            // is forced. Then drawing and scrolling run.
            NoteMaker();
            Scrolling();
        }

        // 노트 보여주기
        ShowingNote();

        // Speed and beat snap are read every frame, whether playing or not.
        ChangeSpeed();
        ChangeBeatSnap();

        // 시작과 중지
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Left Ctrl with Space stops and returns, so OnPlayMusic is not also called in the
            // same frame.
            if (Input.GetKey(KeyCode.LeftControl))
            {
                music.OnStopMusic();
                return;
            }

            music.OnPlayMusic();
        }
    }
    /// <summary>
    /// Every note is reset and handed to Judgement so it can be judged during playback; the edit
    /// previews are hidden.
    /// </summary>
    private void OnPlayMusic()
    {
        // 노트 리셋
        foreach (Note note in noteList) note.ResetNote();
        Singleton<Judgement>.Instance.SetupNote(noteList);

        previewLongNote.gameObject.SetActive(false);
        previewNote.gameObject.SetActive(false);

        musicState = MUSIC_STATE.Play;
    }
    /// <summary>
    /// An empty list stops Judgement from judging notes while paused. SetPositionForce then snaps
    /// the notes back to the current time.
    /// </summary>
    private void OnPauseMusic()
    {
        foreach (Note note in noteList) note.ResetNote();
        Singleton<Judgement>.Instance.SetupNote(new List<Note>());

        // 강제로 위치 보정
        SetPositionForce();

        musicState = MUSIC_STATE.Pause;
    }
    /// <summary>
    /// Same reset as pause, but musicState becomes Stop.
    /// </summary>
    private void OnStopMusic()
    {
        foreach (Note note in noteList) note.ResetNote();
        Singleton<Judgement>.Instance.SetupNote(new List<Note>());

        // 강제로 위치 보정
        SetPositionForce();

        musicState = MUSIC_STATE.Stop;
    }
    /// <summary>
    /// After the base creates the note, the sheet array is rebuilt from every note's data in
    /// noteList order. The summed ComboCount becomes the displayed count.
    /// </summary>
    protected override void CreateNote(Note notePrefab, NoteData data, bool isEditMode = false)
    {
        base.CreateNote(notePrefab, data, isEditMode);
        bundle.sheet.notes = noteList.Select(note => note.data).ToArray();
        Singleton<EditInfoUI>.Instance.OnChangeNoteCount(bundle.sheet.notes.Select(note => note.ComboCount()).Sum());
    }
    /// <summary>
    /// Only removes the note from the list and the sheet; the note object itself is left to the
    /// caller, as EditLongNote does with its remove animation.
    /// </summary>
    public void EraseNote(Note note)
    {
        noteList.Remove(note);
        bundle.sheet.notes = noteList.Select(item => item.data).ToArray();
        Singleton<EditInfoUI>.Instance.OnChangeNoteCount(bundle.sheet.notes.Select(data => data.ComboCount()).Sum());
    }

    /// <summary>
    /// The speed text is updated only when the base call actually changed UserSpeed; ?. allows for
    /// EditInfoUI not existing.
    /// </summary>
    protected override void ChangeSpeed()
    {
        float preSpeed = user.UserSpeed;
        base.ChangeSpeed();
        if (preSpeed != user.UserSpeed)
            Singleton<EditInfoUI>.Instance?.ChangeSpeedText(user.UserSpeed);
    }
    /// <summary>
    /// Left Ctrl with the mouse wheel is a second speed shortcut, used only when the base keys gave
    /// 0. For example, a raw scroll of -0.1 becomes -1.
    /// </summary>
    protected override int InputChangeSpeed()
    {
        int value = base.InputChangeSpeed();

        // 추가 단축키
        if (Input.GetKey(KeyCode.LeftControl) && value == 0)
        {
            float scroll = Input.GetAxisRaw("Mouse ScrollWheel");
            if (scroll < 0) value = -1;
            else if (scroll > 0) value = 1;
            else value = 0;
        }

        return value;
    }
    /// <summary>
    /// Left Alt with the wheel steps BeatSnap by one, clamped to 1–16. At 16, scrolling up gives
    /// 17, which clamps back to 16. Since nothing changed, the beat lines and text are not updated.
    /// </summary>
    private void ChangeBeatSnap()
    {
        int changedValue = 0;

        if (Input.GetKey(KeyCode.LeftAlt))
        {
            float deltaBeat = Input.GetAxis("Mouse ScrollWheel");

            if (deltaBeat < 0) changedValue = -1;
            else if (deltaBeat > 0) changedValue = 1;
        }

        if (changedValue != 0)
        {
            var preBeatSnap = user.BeatSnap;
            var currentBeatSnap = Mathf.Clamp(user.BeatSnap + changedValue, 1, 16);
            if (preBeatSnap != currentBeatSnap)
            {
                user.BeatSnap = currentBeatSnap;
                beatManager.UpdateBeatSnap();
                Singleton<EditInfoUI>.Instance.ChangeBeatSnapText(user.BeatSnap);
            }
        }
    }
    /// <summary>
    /// Moving the song slider jumps the view, so notes are re-placed at once.
    /// </summary>
    public void OnChangeMusicSlide()
    {
        SetPositionForce();
    }
    /// <summary>
    /// Plain wheel scrolling moves the slider only when the cursor is over the gear area and
    /// neither Ctrl nor Alt is held, because those combinations change speed and snap.
    /// </summary>
    private void Scrolling()
    {
        if (RectTransformUtility.RectangleContainsScreenPoint(gearRect, Input.mousePosition)
            && !Input.GetKey(KeyCode.LeftControl)
            && !Input.GetKey(KeyCode.LeftAlt))
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");

            if (scroll > 0) Singleton<EditSliderUI>.Instance.ScollSlider(true);
            else if (scroll < 0) Singleton<EditSliderUI>.Instance.ScollSlider(false);
        }
    }

    /// <summary>
    /// Does nothing when the sheet is already empty. Otherwise it nulls the sheet array, destroys
    /// every note object, and resets the count to 0.
    /// </summary>
    public void ClearAllNote()
    {
        if (bundle.sheet.notes == null || bundle.sheet.notes.Length == 0) return;

        bundle.sheet.notes = null;
        foreach (Note note in noteList)
            Destroy(note.gameObject);
        noteList.Clear();
        Singleton<EditInfoUI>.Instance.OnChangeNoteCount(0);
    }

    #region Note Maker
    /// <summary>
    /// Both previews are hidden at the start of each call and shown again only if the cursor is on
    /// a beat line. Only the first raycast hit is examined.
    /// </summary>
    private void NoteMaker()
    {
        previewLongNote.gameObject.SetActive(false);
        previewNote.gameObject.SetActive(false);

        pointer.position = Input.mousePosition;

        hits.Clear();
        raycaster.Raycast(pointer, hits);

        if (hits.Count > 0)
        {
            RaycastResult hit = hits[0];
            EditBeatBarLine editLine = hit.gameObject.GetComponent<BeatBarLineHandler>()?.GetEditNoteLine();

            // With no beat line under the cursor and no drag in progress, there is nothing to
            // preview or create.
            if (editLine == null && !isGenerating) return;

            if (editLine != null)
            {
                previewNote.gameObject.SetActive(true);
                editLine.SetPreviewPosition(previewNote);
            }

            // The press position is stored in startLine, which becomes the head of the note.
            if (Input.GetMouseButtonDown(0) && editLine != null)
            {
                startLine.transform.position = previewNote.transform.position;
                isGenerating = true;
            }
            else if (Input.GetMouseButton(0) && isGenerating)
            {
                // Heights are compared in this rect's local space. If the cursor is at or below
                // the start, no long preview is shown.
                float point = rect.InverseTransformPoint(Input.mousePosition).y;
                float start = rect.InverseTransformPoint(this.startLine.position).y;

                if (start >= point)
                {
                    previewLongNote.gameObject.SetActive(false);
                    return;
                }

                previewLongNote.gameObject.SetActive(true);
                previewLongNote.transform.position = this.startLine.position;

                // Off a beat line, the preview follows the cursor freely; on a line, its top snaps
                // to that line's position.
                float width = previewLongNote.rect.sizeDelta.x;
                if (editLine == null)
                {
                    previewLongNote.rect.sizeDelta = new Vector2(width, point - start);
                }
                else
                {
                    float end = rect.InverseTransformPoint(editLine.GetPosition()).y;
                    previewLongNote.rect.sizeDelta = new Vector2(width, end - start);
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // On release over a beat line, the preview is moved to the release line. The head
                // and tail heights are then converted to milliseconds.
                if (editLine != null && isGenerating)
                {
                    float start = this.startLine.localPosition.y;

                    editLine.SetPreviewPosition(previewNote);

                    float end = syncPivot.InverseTransformPoint(previewNote.rect.position).y;

                    double startMilliSec = music.HeightToMilliSec(start);
                    double endMilliSec = music.HeightToMilliSec(end);

                    // Equal times make a single note; a later tail makes a long note; an earlier
                    // tail creates nothing. The lane comes from the preview's editIndex on the
                    // release line.
                    if (startMilliSec <= endMilliSec)
                    {
                        bool isShort = startMilliSec == endMilliSec;
                        NoteData data = new NoteData
                        {
                            type = isShort ? NOTE.Single : NOTE.Long,
                            index = previewNote.editIndex,
                            headMilliSec = startMilliSec,
                            tailMilliSec = endMilliSec
                        };

                        CreateNote(isShort ? notePrefab : longNotePrefab, data, true);
                    }
                }

                // Any release ends the drag, even off a beat line.
                isGenerating = false;
            }
        }
        else
        {
            // If the cursor leaves every raycast target, any drag in progress is cancelled.
            isGenerating = false;
        }
    }
    #endregion

    /// <summary>
    /// Remembers whether the music was playing on its own before pausing for the options window.
    /// </summary>
    public void OnOpenOption()
    {
        isPlayingBefore = music.isPlayingSelf;
        music.OnPauseMusic();
        isPauseGame = true;
    }
    /// <summary>
    /// Playback resumes only if it was playing before; command is not used here.
    /// </summary>
    public void OnCloseOption(string command)
    {
        if (isPlayingBefore) music.OnPlayMusic();
        isPauseGame = false;
    }
    /// <summary>
    /// The offset is sync seconds × beat height × speed. For example, 50 ms, a beat height of 400
    /// and speed 2 give 0.05 × 400 × 2 = 40 units above the pivot.
    /// </summary>
    protected override void OnApplyChangeSync()
    {
        float offset = (float)(Music.SYNC_MILLISEC / 1000d * Music.FIXED_BEAT_HEIGHT * user.UserSpeed);
        syncPivot.localPosition = new Vector3(0, offset, 0);

        UpdatePerfectArea();
    }

    /// <summary>
    /// Doubling covers both the early and late sides of the perfect window. A window that maps to
    /// 30 units makes an area 60 units tall.
    /// </summary>
    public void UpdatePerfectArea()
    {
        double perfectMilliSec = Singleton<Judgement>.Instance.GetPerfectJudgeMilliSec();
        float heightOffset = music.MilliSecToHeight(perfectMilliSec) * 2f;
        perfectArea.sizeDelta = new Vector2(perfectArea.sizeDelta.x, heightOffset);
    }
}
