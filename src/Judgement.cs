/*
 * Judges player or auto-play input against the queued notes and keeps score. Setup derives hit
 * windows from the game mode. SetupNote filters the notes, fills each lane's queue and builds the
 * Record. Update then runs the input, miss and end checks each frame while music is set and no
 * window is showing. Every hit and miss goes through HitNote, which updates the record, events,
 * combo, score and judge text. Long notes are tracked by a coroutine that awards ticks while the
 * key is held. When the end time passes, the static result is filled and onEndJudge fires.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;
using Lordetra.UserRecord;

public class Judgement : Singleton<Judgement>
{
    /// <summary>
    /// A static score summary, replaced with a new ScoreBase in Start and filled by EndJudgeCheck.
    /// </summary>
    public static ScoreBase result;

    [Header("Event")]
    [SerializeField]
    private UnityEvent<JUDGE, int> onHitNote;
    [SerializeField]
    private UnityEvent onMissNote;
    [SerializeField]
    protected UnityEvent onEndJudge;

    protected Music music;
    private DirectWav hitSource;

    [SerializeField]
    private bool isAutoPlay;
    [SerializeField]
    private bool isPlusMode;

    private bool isShowRate;

    private JudgeLine[] judgeLines;
    private JUDGE[] judgeTypes;
    /// <summary>
    /// Window multipliers per JUDGE value, from Perfect upward. The loops below stop after these
    /// five entries, so JUDGE must follow this order.
    /// </summary>
    private readonly double[] judgeRates = new double[]
    {
        1d, 1.3d, 2d, 2.3d, 2.5d
    };

    private Record record;

    protected ComboUI comboUI;
    protected JudgeUI judgeUI;

    /// <summary>
    /// True from SetupNote until the end time is reached, so the end handling runs once per setup.
    /// </summary>
    protected bool isSetupJudgement = false;
    /// <summary>
    /// Counts notes not yet finished. When it reaches zero, RemoveRemaining moves the end time to
    /// that note.
    /// </summary>
    protected int remainingNote;
    private double lastNoteMilliSec;

    /// <summary>
    /// This time and the next field's note index throttle the hit sound. SetupNote resets them to
    /// -9999 and -1.
    /// </summary>
    private double lastInputMilliSec;
    private int lastHitNoteIndex;

    protected const double ONE_FRAME_MILLISEC = 16.67;
    private double JUDGE_FRAME_MILLISEC;
    private Dictionary<JUDGE, double> judgeMillSec;

    /// <summary>
    /// Any judgement at or beyond cutJudge counts as a failed hit.
    /// </summary>
    protected JUDGE cutJudge;
    /// <summary>
    /// The interval between long-note ticks, set to four times notePerMilliSec.
    /// </summary>
    private double longNoteOffsetTime;

    /// <summary>
    /// Card effect that gives a percent chance to turn a cut-level judgement into Perfect; it is
    /// set by AddNoobProCard.
    /// </summary>
    private CARD noobProCard = CARD.None;
    private float addingRatio = 0;
    private int noobProPersent = 0;

    protected void Start()
    {
        music = Music.Instance;
        comboUI = ComboUI.Instance;
        judgeUI = JudgeUI.Instance;
        hitSource = DirectWav.Instance;

        result = new ScoreBase();

        judgeTypes = new JUDGE[(int)JUDGE.Count];
        for (int i = 0; i < judgeTypes.Length; i++)
        {
            judgeTypes[i] = (JUDGE)i;
        }

        isShowRate = BundlePackage.closet.isShowRate;
    }

    public void Setup()
    {
        isPlusMode = BundlePackage.closet.isPlusMode;
        GAMEMODE mode = BundlePackage.closet.gameMode;
        // The base window in frames depends on the mode. Off and auto use 4 frames (66.68 ms) with
        // Miss as the cut. Plus uses 2.5 frames with Bad as the cut. Minus uses 5.5 frames with
        // Miss as the cut.
        switch (mode)
        {
            case GAMEMODE.OFF:
            case GAMEMODE.AUTO:
                JUDGE_FRAME_MILLISEC = ONE_FRAME_MILLISEC * 4;
                cutJudge = JUDGE.Miss;
                break;
            case GAMEMODE.PLUS:
                JUDGE_FRAME_MILLISEC = ONE_FRAME_MILLISEC * 2.5;
                cutJudge = JUDGE.Bad;
                break;
            case GAMEMODE.MINUS:
                JUDGE_FRAME_MILLISEC = ONE_FRAME_MILLISEC * 5.5;
                cutJudge = JUDGE.Miss;
                break;
        }

        judgeMillSec = new Dictionary<JUDGE, double>();
        // Each window is the base times its rate. In off mode the windows are ±66.68, ±86.68,
        // ±133.36, ±153.36 and ±166.7 ms.
        for (JUDGE i = JUDGE.Perfect; (int)i < judgeRates.Length; i++)
        {
            judgeMillSec[i] = JUDGE_FRAME_MILLISEC * judgeRates[(int)i];
        }

        // Needs Music's notePerMilliSec to be current; SetupGenerator calls this after SetupMusic.
        longNoteOffsetTime = Music.Instance.notePerMilliSec * 4;
    }

    public void SetupJudgeLine(JudgeLine[] judgeLines)
    {
        this.judgeLines = judgeLines;
    }

    public void UpdateJudgeMillSecRate(float ratio)
    {
        // The ratio adds up across calls, and each unit widens every window by 1% of the base. For
        // example, a total of 10 in off mode adds 6.668 ms to each window. Setup rebuilds the
        // windows from judgeRates alone but does not clear addingRatio, so the next call here adds
        // to the old total.
        addingRatio += ratio;

        for (JUDGE i = JUDGE.Perfect; (int)i < judgeRates.Length; i++)
        {
            judgeMillSec[i] = JUDGE_FRAME_MILLISEC * (judgeRates[(int)i] + addingRatio * 0.01f);
        }
    }

    public void SetupNote(List<Note> notes)
    {
        List<Note> newList = new List<Note>();

        // Current time comes from the sample position as a fraction of the track. For example,
        // halfway through a 120 s track gives 60000 ms.
        double currentMilliSec = (double)music.currentSample / music.maxSample * (music.maxTime * 1000);
        foreach (var note in notes)
        {
            // Drops notes whose head is already more than a Miss window in the past, or that start
            // after endMilliSec. For example, at 10000 ms with a 166.7 ms window, a note at 9800
            // is dropped and one at 9900 is kept. Setup must have run first so the windows exist.
            bool inside = (currentMilliSec - note.data.headMilliSec <= judgeMillSec[JUDGE.Miss]);
            if(inside && note.data.headMilliSec <= music.endMilliSec)
            {
                newList.Add(note);
            }
        }
        notes = newList;


        foreach (var judge in judgeLines)
        {
            judge.noteList.Clear();
        }

        foreach (var note in notes)
        {

            NoteData data = note.data;
            // Notes are queued in the order given, so the caller's order decides which note each
            // lane judges first.
            judgeLines[data.index].noteList.Enqueue(note);
        }

        int comboMax = 0;
        for (int i = 0; i < notes.Count; i++)
        {
            // A long note's comboCount covers its head hit plus the ticks that IELongNote awards.
            comboMax += notes[i].comboCount;
        }

        record = new Record(cutJudge, notes.Count, comboMax);
        record.rootFileName = Generator.playMusicName;

        double maxMilliSec = music.maxTime * 1000;
        // Finds the latest tail. Starting at -2000 means an empty list ends at about -1833 ms, so
        // judging ends on the first update.
        double lastNoteEndMilliSec = -2000;
        for (int i = 0; i < notes.Count; i++)
        {
            if (lastNoteEndMilliSec < notes[i].data.tailMilliSec)
            {
                lastNoteEndMilliSec = notes[i].data.tailMilliSec;
            }
        }

        // If the last tail runs past the track, the end time is the track length. Otherwise it is
        // the tail plus one Miss window, so a late final note can still be judged.
        if (lastNoteEndMilliSec > maxMilliSec)
        {
            lastNoteMilliSec = maxMilliSec;
        }
        else
        {
            lastNoteMilliSec = lastNoteEndMilliSec + judgeMillSec[JUDGE.Miss];
        }

        isSetupJudgement = true;
        remainingNote = notes.Count;

        lastInputMilliSec = -9999;
        lastHitNoteIndex = -1;
    }

    public void SwitchAutoPlay(bool isAutoPlay)
    {
        this.isAutoPlay = isAutoPlay;
    }

    public void SwitchPlusMode(bool isPlusMode)
    {
        this.isPlusMode = isPlusMode;
        BundlePackage.closet.gameMode = isPlusMode ? GAMEMODE.PLUS : GAMEMODE.OFF;
    }

    public double GetPerfectJudgeMilliSec()
    {
        // Returns 0 if called before Setup has built the dictionary.
        try
        {
            return judgeMillSec[JUDGE.Perfect];
        }
        catch(System.Exception)
        {
            return 0;
        }
    }

    protected void Update()
    {
        // Input runs before the miss check, so a press in the same frame is judged before the note
        // can be dropped as late.
        if (!music.isSetMusic || Windows.isShowing)
        {
            return;
        }

        UserInput();
        MissCheck();
        EndJudgeCheck();
    }

    protected virtual void HitNote(JUDGE judge, JUDGE recordJudge)
    {
        // The record is updated first, so the combo, score and rate passed on below already
        // include this judgement.
        record.AddJudge(judge, recordJudge);
        if (judge >= cutJudge)
        {
            onMissNote?.Invoke();
        }
        else
        {
            onHitNote?.Invoke(judge, record.Combo);
        }

        comboUI.OnCombo(record.Combo);
        GearBase.Instance.OnScore(record.noteScore.score);
        if (isShowRate)
        {
            comboUI.OnRate(record.noteScore.rate);
        }
        judgeUI.OnJudge(judge);
    }

    protected virtual JUDGE TryJudge(double noteTime, double ratio = 1)
    {
        double currentMilliSec = music.currentMilliSec;
        JUDGE judge = JUDGE.None;
        // Scans windows from tightest to widest and takes the first one that contains the current
        // time. For example, in off mode a note at 1000 ms pressed at 1100 ms misses ±66.68 and
        // ±86.68 and lands in ±133.36. If no window contains the time, the result stays None.
        for (JUDGE i = JUDGE.Perfect; (int)i < judgeRates.Length; i++)
        {
            double min = noteTime - judgeMillSec[i] * ratio;
            double max = noteTime + judgeMillSec[i] * ratio;

            if (currentMilliSec >= min && currentMilliSec <= max)
            {
                judge = i;
                break;
            }
        }

        // For a judgement at or past cutJudge, a roll under noobProPersent percent turns it into
        // Perfect and tells NoteGenerator the card was used.
        if(judge >= cutJudge && noobProPersent > 0 && UnityEngine.Random.value * 100 < noobProPersent)
        {
            judge = JUDGE.Perfect;
            NoteGenerator.Instance.ActiveCard(noobProCard);
        }

        // Auto-play forces Perfect after every other check.
        if (isAutoPlay)
        {
            judge = JUDGE.Perfect;
        }
        return judge;
    }

    private IEnumerator IELongNote(Note longNote, JudgeLine line, JUDGE hitJudge, KeyCode key)
    {
        // The head hit is already counted, so comboCount - 1 ticks remain. In plus mode, timed
        // ticks stop while one is still left, and that last tick can only come on release.
        int hitCount = longNote.comboCount - 1;
        double startMilliSec = longNote.data.headMilliSec;
        double endMilliSec = longNote.data.tailMilliSec;
        double nextHitTime = startMilliSec + longNoteOffsetTime;

        // If the key is still held at tail plus two Miss windows, the unfinished note is scored as
        // one miss.
        double lastMilliSec = endMilliSec + judgeMillSec[JUDGE.Miss] * 2;
        int lastPressHitCount = isPlusMode ? 1 : 0;

        while (hitCount > 0)
        {
            if (!Generator.isPauseGame)
            {
                double currentMilliSec = music.currentMilliSec;
                if (hitCount > lastPressHitCount)
                {
                    // A tick is due every longNoteOffsetTime after the head. Once the tail is
                    // reached, one tick is awarded per frame until only the withheld tick, if any,
                    // remains. The final tick passes hitJudge to the record.
                    if (currentMilliSec >= endMilliSec || currentMilliSec >= nextHitTime)
                    {
                        hitCount--;
                        nextHitTime += longNoteOffsetTime;
                        HitNote(JUDGE.Perfect, hitCount <= 0 ? hitJudge : JUDGE.None);
                        line.HitEffect();
                    }
                }

                bool isPressingEnd = false;
                // Auto-play releases at the tail, while a player releases when the key goes up.
                if (isAutoPlay && endMilliSec <= currentMilliSec)
                {
                    isPressingEnd = true;
                }
                else if(!isAutoPlay && Input.GetKey(key) == false)
                {
                    isPressingEnd = true;
                }

                if (isPressingEnd)
                {
                    // The release is judged against the tail. In plus mode the windows are 1.6
                    // times wider: the widest becomes 104.19 × 1.6 ≈ 166.7 ms. TryJudge's card and
                    // auto-play overrides also apply here.
                    JUDGE checkOver = TryJudge(endMilliSec, isPlusMode ? 1.6f : 1);
                    if (checkOver == JUDGE.None)
                    {
                        // A release outside every window counts as one miss and cuts off the note,
                        // and the remaining ticks are never awarded.
                        HitNote(JUDGE.Miss, JUDGE.Miss);
                        longNote.OneAwayLongNote();
                        break;
                    }
                    else
                    {
                        // A release inside a window awards all remaining ticks at once as Perfect,
                        // with the last one carrying hitJudge.
                        for (int i = 0; i < hitCount; i++)
                        {
                            HitNote(JUDGE.Perfect, i == hitCount - 1 ? hitJudge : JUDGE.None);
                        }
                        line.HitEffect();
                        longNote.HitEnd();
                        break;
                    }
                }
                else if (currentMilliSec > lastMilliSec)
                {
                    HitNote(JUDGE.Miss, JUDGE.Miss);
                    break;
                }
            }
            yield return null;
        }
        // Every way out of the loop counts the note as finished.
        RemoveRemaining(longNote);
    }

    protected void UserInput()
    {
        double currentMilliSec = music.currentMilliSec;
        for (int lane = 0; lane < judgeLines.Length; lane++)
        {
            JudgeLine line = judgeLines[lane];
            // The line lights only while its key is held, so in auto-play it never lights.
            line.Press(!isAutoPlay && Input.GetKey(line.mainKey));

            if (line.noteList.Count > 0)
            {
                bool hit = false;
                double noteTime = line.noteList.Peek().data.headMilliSec;

                // Auto-play hits the front note once its head time arrives; a player hits on the
                // key-down frame.
                if (isAutoPlay && noteTime <= currentMilliSec)
                {
                    hit = true;
                }
                else if (!isAutoPlay)
                {
                    hit = Input.GetKeyDown(line.mainKey);
                }

                if (hit)
                {
                    Note note = line.noteList.Peek();
                    JUDGE judge = TryJudge(noteTime);
                    // A press outside every window leaves the note queued, and MissCheck drops it
                    // later once it is late enough.
                    if (judge != JUDGE.None)
                    {
                        bool singleNote = note.data.type == NOTE.Single;
                        note = line.noteList.Dequeue();

                        // A cut-level press still consumes the note, but as a failure.
                        if (judge >= cutJudge)
                        {
                            HitNote(judge, judge);
                            note.HitFail();
                            RemoveRemaining(note);
                        }
                        else
                        {
                            // The hit sound plays only for a note index not below the last one
                            // sounded. It also needs at least 70 ms since the last input for the
                            // same index, or 30 ms for a different one. For example, two hits 20
                            // ms apart play one sound. The input time updates on every successful
                            // hit, even when no sound plays.
                            bool sameHitNote = lastHitNoteIndex == note.noteIndex;
                            float diffTime = Mathf.Abs((float)(currentMilliSec - lastInputMilliSec));
                            if (note.noteIndex >= lastHitNoteIndex)
                            {
                                if ((sameHitNote && diffTime >= 70) || (!sameHitNote && diffTime >= 30))
                                {
                                    hitSource.Play();
                                }
                                lastHitNoteIndex = note.noteIndex;
                            }
                            lastInputMilliSec = currentMilliSec;

                            // A long-note head records None, so its judgement enters the record as
                            // hitJudge when the hold ends.
                            HitNote(judge, singleNote ? judge : JUDGE.None);
                            note.HitSuccess();
                            line.HitEffect();
                            if (singleNote)
                            {
                                RemoveRemaining(note);
                            }
                            else
                            {
                                StartCoroutine(IELongNote(note, line, judge, line.mainKey));
                            }
                        }
                    }
                }
            }
        }
    }

    protected void MissCheck()
    {
        for (int lane = 0; lane < judgeLines.Length; lane++)
        {
            if (judgeLines[lane].noteList.Count > 0)
            {
                JudgeLine line = judgeLines[lane];

                Note note = line.noteList.Peek();
                double noteTime = note.data.headMilliSec;
                // Drops at most one note per lane per frame, once the front note is more than a
                // Miss window late.
                if ((music.currentMilliSec - noteTime) > judgeMillSec[JUDGE.Miss])
                {
                    note = line.noteList.Dequeue();
                    note.HitFail();
                    HitNote(JUDGE.Miss, JUDGE.Miss);
                    RemoveRemaining(note);
                }
            }
        }
    }

    protected void EndJudgeCheck()
    {
        if (!isSetupJudgement) return;

        // Fires only once, because isSetupJudgement is cleared before the result is filled.
        if (lastNoteMilliSec <= music.currentMilliSec)
        {
            isSetupJudgement = false;
            result.Setup(record.GetScoreBase());
            onEndJudge?.Invoke();
        }
    }

    private void RemoveRemaining(Note note)
    {
        // The note that brings the count to zero pulls the end time in to its head (single) or
        // tail (long). For example, a final single note at 90000 ms hit at 90050 ends judging at
        // once, without the extra Miss window.
        remainingNote--;
        if (remainingNote <= 0)
        {
            switch (note.type)
            {
                case NOTE.Single:
                    lastNoteMilliSec = note.data.headMilliSec;
                    break;
                case NOTE.Long:
                    lastNoteMilliSec = note.data.tailMilliSec;
                    break;
            }
        }
    }

    public void AddNoobProCard(CARD noobProCard, int noobProPersent)
    {
        // The percent is compared against Random.value × 100, so 0 disables the card and 100
        // always applies it.
        this.noobProCard = noobProCard;
        this.noobProPersent = noobProPersent;
    }
}
