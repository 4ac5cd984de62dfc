/*
 * Abstract base for a scrolling note field. Awake resets mute and pause state and clears the
 * shared Music. Start binds audio and video, caches the transform and rect, places the sync pivot,
 * then calls the subclass's StartGenerator. SetupGenerator loads a bundle, remaps lanes by the
 * chosen pattern and builds notes, which are kept sorted in noteList. Subclasses scroll the field
 * with UpdateMove or SetPositionForce, cull off-screen notes with ShowingNote, and handle speed
 * keys through ChangeSpeed. A speed change rescales notes, beat bars, field position and sync
 * pivot together.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;

public abstract class Generator : MonoBehaviour
{
    [Header("Video")]
    [SerializeField]
    private AudioSource musicAudio;
    [SerializeField]
    private VideoPlayer musicVideo;

    [Header("Note")]
    [SerializeField]
    protected Transform noteParent;
    [SerializeField]
    protected Note notePrefab;
    [SerializeField]
    protected LongNote longNotePrefab;

    [Header("Beat")]
    [SerializeField]
    protected RectTransform syncPivot;
    [SerializeField]
    protected BeatBarManager beatManager;
    [SerializeField]
    protected float heightOffset = 0;

    protected List<Note> noteList;
    protected Music music;
    protected User user;

    /// <summary>
    /// Hides Component.transform with a cached reference that is assigned in Start, so it is null
    /// before Start runs.
    /// </summary>
    protected new Transform transform;
    protected RectTransform rect;

    protected bool isLockChangeSpeed = false;
    protected bool isEditMode = false;

    /// <summary>
    /// Static so other components can read the pause state; the JudgeUI and Judgement coroutines
    /// check it each frame, and Awake resets it to false.
    /// </summary>
    public static bool isPauseGame { get; protected set; }
    /// <summary>
    /// Holds the root file name of the bundle most recently set up; Judgement copies it into each
    /// new Record.
    /// </summary>
    public static string playMusicName { get; private set; }

    protected virtual void Awake()
    {
        DirectWav.isMute = false;
        isPauseGame = false;
        user = User.Instance;
        music = Music.Instance;
        music.ClearMusic();
    }

    protected virtual void Start()
    {
        music.InitMusic(musicAudio, musicVideo);
        transform = base.transform;
        noteList = new List<Note>();
        rect = GetComponent<RectTransform>();
        // Deactivates the prefab object, so only clones that CreateNote activates are visible.
        notePrefab.gameObject.SetActive(false);
        OnApplyChangeSync();

        StartGenerator();
    }

    protected void OnDestroy()
    {
        DirectWav.isMute = false;
    }

    public virtual void SetupGenerator(MusicBundle bundle)
    {
        playMusicName = bundle.rootFileName;
        music.SetupMusic(bundle);
        beatManager.Setup();

        // Judgement rebuilds its hit windows here, after SetupMusic has run.
        Judgement.Instance.Setup();

        // Notes from an earlier setup are destroyed first, so running setup again does not leave
        // the previous chart behind.
        foreach (Note note in noteList)
        {
            Destroy(note.gameObject);
        }
        noteList.Clear();

        int[] mapIndex = new int[] { 0, 1, 2, 3 };
        PATTERN pattern = BundlePackage.closet.pattern;
        // A song the user has never played ignores the closet pattern and keeps the default lane
        // order.
        if (user.selectedBundle != null && (BundlePackage.userRecord.IsPlayedMusic(user.selectedBundle.rootFileName) == false))
        {
            pattern = PATTERN.OFF;
        }

        switch (pattern)
        {
            case PATTERN.MIRROR:
                // Mirror reverses the lanes: lane 0 moves to 3 and lane 1 moves to 2.
                mapIndex = new int[] { 3, 2, 1, 0 };
                break;
            case PATTERN.RANDOM:
                Tool.Shuffle<int>(mapIndex, 100);
                break;
        }

        foreach (NoteData note in bundle.sheet.notes)
        {
            NoteData data = note;
            // Each note's lane goes through mapIndex, so under MIRROR a note on lane 1 is created
            // on lane 2. Single notes use notePrefab and every other type uses longNotePrefab.
            data.index = mapIndex[data.index];
            CreateNote(data.type == NOTE.Single ? notePrefab : longNotePrefab, data);
        }

        bundle.sheet.OnEndLoad();
        music.OnStopMusic();
    }

    protected virtual void CreateNote(Note notePrefab, NoteData data, bool isEditMode = false)
    {
        // A negative head is moved to 0 and the tail is pushed back by the same amount. For
        // example, head -200 with tail 1000 becomes head 0 with tail 1200.
        if(data.headMilliSec < 0)
        {
            data.tailMilliSec -= data.headMilliSec;
            data.headMilliSec = 0;
        }
        Note note = Instantiate(notePrefab, noteParent);
        note.gameObject.SetActive(true);
        note.SetNote(music.sheet.key, data, isEditMode);
        noteList.Add(note);

        // The whole list is re-sorted after every insertion, and sibling order is reset to match.
        // This way, notes later in the sort order draw on top.
        Note[] sortArray = noteList.ToArray();
        Sort.QuickSort(sortArray);
        foreach (var n in sortArray)
        {
            n.transform.SetAsLastSibling();
        }
        noteList = sortArray.ToList();
    }

    protected void UpdateMove()
    {
        // Scrolls down at beat height times speed per second, driven by frame time rather than by
        // the audio position.
        transform.localPosition += Vector3.down * (Music.FIXED_BEAT_HEIGHT * User.Instance.UserSpeed * Time.deltaTime);
        beatManager.OnMove();
    }

    protected void SetPositionForce()
    {
        if (!music.isSetMusic) return;
        int currentSample = music.currentSample;
        // The position is derived from the audio sample as sample / frequency seconds. For
        // example, sample 44100 at 44100 Hz is 1 s, giving y = -FIXED_BEAT_HEIGHT × speed. This
        // resyncs the field to the audio.
        transform.localPosition = Vector3.down * (float)(Music.FIXED_BEAT_HEIGHT * User.Instance.UserSpeed * (currentSample / (double)music.frequency));
        beatManager.OnMove();
    }

    protected void ShowingNote()
    {
        // The visible band in note space starts at the negated field offset plus heightOffset. It
        // ends 1080 further on, plus the sync pivot's y.
        float topY = -rect.localPosition.y + heightOffset;
        float bottomY = topY + 1080 + syncPivot.localPosition.y;

        foreach (var note in noteList)
        {
            float noteY = note.rectTransform.localPosition.y;
            float noteY2 = noteY + note.rectTransform.sizeDelta.y;

            // A note is active when any part of it, from its y up to y plus its height, overlaps
            // the band.
            note.gameObject.SetActive(noteY < bottomY && noteY2 > topY);
        }
    }

    protected virtual void ChangeSpeed()
    {
        int changeSpeed = InputChangeSpeed();
        if (changeSpeed != 0)
        {
            // When the speed is already at a limit, a step in that direction is ignored and
            // nothing is refreshed. Otherwise the speed moves 0.1 per key press and is clamped.
            if (changeSpeed < 0 && User.Instance.UserSpeed == User.MIN_USER_SPEED) return;
            if (changeSpeed > 0 && User.Instance.UserSpeed == User.MAX_USER_SPEED) return;
            user.UserSpeed = Mathf.Clamp(user.UserSpeed + 0.1f * changeSpeed, User.MIN_USER_SPEED, User.MAX_USER_SPEED);
            OnApplyChangeSpeed();
        }
    }

    protected virtual void OnApplyChangeSpeed()
    {
        // Every piece below depends on the new speed: the text, the music sizes, each note's
        // position, the beat bars, the field position taken from the current sample, and the sync
        // pivot height.
        GearBase.Instance.OnSpeed(user.UserSpeed);
        music.CalculateSize();

        foreach (Note note in noteList)
        {
            note.UpdatePosition();
        }

        beatManager.Setup();
        SetPositionForce();
        OnApplyChangeSync();
    }

    protected virtual int InputChangeSpeed()
    {
        // Speed changes are blocked while a window is open or the speed is locked. Key 1 slows the
        // notes and key 2 speeds them up.
        if (Windows.isShowing || isLockChangeSpeed)
        {
            return 0;
        }
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            return -1;
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            return 1;
        }
        return 0;
    }

    protected virtual void OnApplyChangeSync()
    {
        // The pivot height is the total sync offset in seconds, times beat height and speed, plus
        // the user's note sync height. For example, 100 ms at speed 2 gives 0.2 ×
        // FIXED_BEAT_HEIGHT + NoteSyncHeight.
        float syncY = (float)(((Music.SYNC_MILLISEC + User.SyncMilliSec) / 1000.0) * Music.FIXED_BEAT_HEIGHT * user.UserSpeed) + User.NoteSyncHeight;
        syncPivot.localPosition = new Vector3(0, syncY, 0);
    }


    private void Swap<T>(T[] array)
    {
        int a = UnityEngine.Random.Range(0, array.Length);
        int b = UnityEngine.Random.Range(0, array.Length);
        T temp = array[a];
        array[a] = array[b];
        array[b] = temp;

        return;
    }

    /// <summary>
    /// Subclass hook that runs at the end of Start, after the music and the sync pivot are set up.
    /// </summary>
    protected abstract void StartGenerator();
}
