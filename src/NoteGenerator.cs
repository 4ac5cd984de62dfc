/*
 * Runs a play session on top of Generator. It builds the skinned gear, sets HP and miss damage
 * from the chart mode, loads equipped cards and starts the music after a lead-in. Judgement
 * callbacks then drive it. Hits restore HP and periodically fire a recovery card. Misses spend
 * shields or HP, and zero HP may trigger revival cards before game over. When judging ends, it
 * records results and achievements, waits, and loads the result scene. The option menu pauses
 * through the shared isPauseGame flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Lordetra.UserRecord;

public class NoteGenerator : Generator
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened generator.
    /// </summary>
    public static NoteGenerator Instance { get; set; }

    [Header("Play")]
    [SerializeField]
    private Judgement judgement;
    [SerializeField]
    private GameObject videoImage;
    [SerializeField]
    protected GameObject autoModePanel;
    [SerializeField]
    protected GameOver gameOver;

    [Header("Gear")]
    [SerializeField]
    private Transform gearBackPivot;
    [SerializeField]
    protected GearBack gearBack;
    [SerializeField]
    private Transform gearBasePivot;
    [SerializeField]
    protected GearBase gearBase;

    [Header("Item")]
    [SerializeField]
    protected CardActivator cardActivator;
    [SerializeField]
    protected CardSe cardSe;

    /// <summary>
    /// Only writable from outside; read at clear time to award the random-play achievement.
    /// </summary>
    public static bool isPlayRandomMusic
    {
        private get;
        set;
    }

    protected bool isStartGame = false;
    protected bool isGameOver = false;
    protected bool isGameClear = false;
    /// <summary>
    /// Lead-in seconds copied into Music, which IEPlayGame counts down before the audio starts.
    /// </summary>
    protected float startDelayTime = 2f;

    protected int hp;
    protected int maxHp;
    protected int damage;

    protected bool isGodMode = false;
    /// <summary>
    /// Seconds left in which misses cost nothing; Tree2 sets it to 5.
    /// </summary>
    protected float shieldTime = 0f;
    /// <summary>
    /// Remaining Tree2 uses, loaded from the card's value in OnPlayGame.
    /// </summary>
    protected int shield;
    protected Dictionary<CARD, HaveCard> activeCards;

    /// <summary>
    /// Hits since the last automatic recovery.
    /// </summary>
    int hitCount = 0;

    public event Action onPauseGame;
    public event Action onUnpauseGame;

    protected new void Awake()
    {
        // Runs first so the base setup is in place before the gear is rebuilt.
        base.Awake();

        NoteGenerator.Instance = this;

        this.gameOver.gameObject.SetActive(false);
        autoModePanel.SetActive(false);

        activeCards = new Dictionary<CARD, HaveCard>();

        // The scene's gear objects are replaced by the current skin's prefabs under their pivots.
        // Both must exist before the buttons and judge lines are wired below.
        Destroy(this.gearBack.gameObject);
        Destroy(this.gearBase.gameObject);
        this.gearBack = Instantiate<GearBack>(BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType).gearBasement, gearBackPivot);
        this.gearBase = Instantiate<GearBase>(BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType).gearBase, gearBasePivot);

        this.gearBack.SetupButtons(this.gearBase.GetGearButtons());
        this.judgement.SetupJudgeLine(this.gearBack.GetJudgeLines());
    }

    private new void Start()
    {
        base.Start();

        SetMain();
    }

    protected virtual void SetMain()
    {
        autoModePanel.SetActive((BundlePackage.closet.gameMode == GAMEMODE.AUTO));
        this.judgement.SwitchAutoPlay((BundlePackage.closet.gameMode == GAMEMODE.AUTO));
    }

    protected override void StartGenerator()
    {
        // Without a loading fader it fades in normally; otherwise the loading panel fades out and
        // destroys itself.
        if (Singleton<LoadingFader>.Instance == null)
        {
            Singleton<Fader>.Instance.FadeIn();
        }
        else
        {
            Singleton<LoadingFader>.Instance.FadeOut();
        }

        this.videoImage.SetActive(false);
        this.music.startDelayTime = startDelayTime;

        MODE mode = this.user.selectedBundle.sheet.mode;
        // HP and damage per mode: Messi 400 with 20 per miss (20 misses), Angel 825 with 50 (17
        // misses), Wakgood or Minsu 1000 with 80 (13 misses).
        switch (mode)
        {
            case MODE.Messi:
                this.hp = this.maxHp = 400;
                this.damage = 20;
                break;

            case MODE.Angel:
                this.hp = this.maxHp = 500 + 300 + 25;
                this.damage = 50;
                break;

            case MODE.Wakgood:
            case MODE.Minsu:
                this.hp = this.maxHp = 500 + 300 + 200;
                this.damage = 80;
                break;
        }
        this.gearBack.UpdateHp(this.hp, this.maxHp);

        this.OnInitActiveCard();

        SetupGenerator(this.user.selectedBundle);

        // Places the notes before the countdown starts.
        SetPositionForce();

        StartCoroutine(IEPlayGame());
    }

    protected virtual void OnInitActiveCard()
    {
        // Cards load only in equip modes. A card the closet returns as null is skipped by
        // AddActiveCard.
        if (BundlePackage.closet.IsEquipMode(this.user.selectedBundle.sheet.mode))
        {
            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Noobpro2));
            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Snail2));
            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Tree2));

            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.TrueEye2));
            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Bmw2));
            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Tool2));

            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Break2));
            this.AddActiveCard(BundlePackage.closet.GetHaveCard(CARD.Wakcho2));

            // Besides being stored, Noobpro2 also hands its value to the judgement.
            if (IsExistCard(CARD.Noobpro2))
            {
                Card card = BundlePackage.resourceBundle.GetCardEquip(CARD.Noobpro2);
                this.judgement.AddNoobProCard(CARD.Noobpro2, card.Value);
            }
        }
    }

    protected void AddActiveCard(HaveCard card)
    {
        if (card == null)
        {
            return;
        }

        // Dictionary.Add throws if the same card id is added twice.
        this.activeCards.Add(card.id, card);
    }

    protected bool IsExistCard(CARD id)
    {
        return this.activeCards.ContainsKey(id);
    }

    public virtual void ActiveCard(CARD id)
    {
        // Cards that were not equipped are ignored, so callers can fire any id without checking.
        if (!IsExistCard(id))
        {
            return;
        }

        Card data = BundlePackage.resourceBundle.GetCardEquip(id);
        cardSe.PlaySE("ActiveCard");

        switch (id)
        {
            case CARD.Noobpro2:
                this.cardActivator.ActivateCard(this.activeCards[CARD.Noobpro2]);
                break;

            case CARD.Snail2:
                // Restores Value percent of max HP, capped at max; for example, max 1000 and Value
                // 10 give +100.
                int recoveryValue = Mathf.RoundToInt(this.maxHp * data.Value * 0.01f);
                this.hp = Mathf.Clamp(this.hp + recoveryValue, 0, this.maxHp);
                this.gearBack.UpdateHp(this.hp, this.maxHp);
                this.cardActivator.ActivateCard(this.activeCards[CARD.Snail2]);
                cardSe.PlaySE("Recovery");
                break;

            case CARD.Tree2:
                // Uses one shield and opens a 5-second window in which misses deal no damage.
                this.shield -= 1;
                this.shieldTime = 5f;
                this.cardActivator.ActivateCard(this.activeCards[CARD.Tree2]);
                cardSe.ShieldEffect();
                cardSe.PlaySE("ShieldActive");
                break;

            case CARD.TrueEye2:
                this.judgement.UpdateJudgeMillSecRate(data.Value);
                this.cardActivator.ActivateCard(this.activeCards[CARD.TrueEye2]);
                break;

            case CARD.Bmw2:
                // Raises current and max HP by Value percent of current HP; for example, 1000 HP
                // and Value 20 give 1200 / 1200.
                int maxUp = Mathf.RoundToInt(this.hp * data.Value * 0.01f);
                this.hp += maxUp;
                this.maxHp += maxUp;
                this.gearBack.UpdateHp(this.hp, this.maxHp);
                this.cardActivator.ActivateCard(this.activeCards[CARD.Bmw2]);
                break;

            case CARD.Tool2:
                // Cuts miss damage by Value percent, rounded; for example, 80 with Value 25
                // becomes 60.
                this.damage -= Mathf.RoundToInt(this.damage * data.Value * 0.01f);
                this.cardActivator.ActivateCard(this.activeCards[CARD.Tool2]);
                break;

            case CARD.Break2:
                this.hp = this.maxHp;
                this.gearBack.UpdateHp(this.hp, this.maxHp);
                cardSe.BreakEffect();
                this.cardActivator.ActivateCard(this.activeCards[CARD.Break2]);
                break;

            case CARD.Wakcho2:
                // God mode stops CheckGameOver from ending the game for the rest of the session.
                this.isGodMode = true;
                this.cardActivator.ActivateCard(this.activeCards[CARD.Wakcho2]);
                break;
        }
    }

    protected IEnumerator IEPlayGame()
    {
        // Two frames pass before the music is stopped and rewound and the note list is handed to
        // the judgement.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        music.OnStopMusic();

        this.judgement.SetupNote(noteList);

        yield return new WaitForSeconds(1f);

        OnPlayGame();

        // The countdown only runs while unpaused. Meanwhile song time reads from about -2000 ms up
        // to 0 minus the sync offset, because the audio still sits at 0.
        while (music.startDelayTime > 0f)
        {
            if (!isPauseGame)
            {
                music.startDelayTime = Mathf.Clamp(music.startDelayTime - Time.deltaTime, 0f, startDelayTime);
            }
            yield return null;
        }

        // The notes are snapped to the now-zero lead-in before play begins.
        isStartGame = true;
        SetPositionForce();
        videoImage.SetActive(true);
        music.OnPlayMusic();
    }

    protected virtual void OnPlayGame()
    {
        if (IsExistCard(CARD.Tree2))
        {
            // The shield count comes from the Tree2 card's value.
            this.shield = BundlePackage.resourceBundle.GetCardEquip(CARD.Tree2).Value;
        }

        // These three cards act once at game start; any that are not equipped are skipped by
        // ActiveCard.
        ActiveCard(CARD.TrueEye2);
        ActiveCard(CARD.Bmw2);
        ActiveCard(CARD.Tool2);
    }

    protected virtual void Update()
    {
        if (!music.isSetMusic)
            return;

        // Notes move only after the lead-in and while unpaused; otherwise their positions are
        // forced every frame.
        if (!Generator.isPauseGame && isStartGame)
        {
            UpdateMove();
        }
        else
        {
            SetPositionForce();
        }

        if (shieldTime > 0f)
        {
            shieldTime = Mathf.Clamp(shieldTime - Time.deltaTime, 0f, 99f);
        }

        // Note showing and speed changes stop once the game is over or cleared.
        if (!this.isGameOver && !this.isGameClear)
        {
            ShowingNote();
            ChangeSpeed();
        }
    }

    public virtual void OnNoteHit(JUDGE judge, int combo)
    {
        if (this.isGameOver)
            return;

        hitCount++;

        // Recovery fires every 150 hits, but only while HP is below max. At full HP the counter
        // keeps climbing, so the next hit below max fires it.
        if(hitCount >= 150 && this.hp < this.maxHp)
        {
            hitCount = 0;
            ActiveCard(CARD.Snail2);
            this.gearBack.UpdateHp(this.hp, this.maxHp);
        }

        if (this.hp < this.maxHp)
        {
            // Only judges whose enum value is below Great add 1 HP.
            if ((int)judge < (int)(JUDGE.Great))
            {
                this.hp = Mathf.Clamp(this.hp + 1, 0, this.maxHp);
                this.gearBack.UpdateHp(this.hp, this.maxHp);
            }
        }
    }

    public void OnNoteMiss()
    {
        if (this.isGameOver)
            return;

        // Inside the shield window a miss costs nothing. Otherwise a remaining shield is spent
        // instead of HP, and that path returns before CheckGameOver.
        if (this.shieldTime <= 0f)
        {
            if (this.shield > 0)
            {
                ActiveCard(CARD.Tree);
                ActiveCard(CARD.Tree2);
                return;
            }

            // For example, 100 HP with 80 damage leaves 20, and any result below 0 is clamped to
            // 0.
            this.hp = Mathf.Clamp(this.hp - this.damage, 0, this.maxHp);
            this.gearBack.UpdateHp(this.hp, this.maxHp);
        }

        CheckGameOver();
    }

    protected virtual void CheckGameOver()
    {
        // Break2 rolls each time HP reaches 0; with Value 30, a roll under 30 out of 100 refills
        // HP fully.
        if (this.hp <= 0)
        {
            if (IsExistCard(CARD.Break2))
            {
                Card data = BundlePackage.resourceBundle.GetCardEquip(CARD.Break2);
                float percent = UnityEngine.Random.value * 100f;
                if (percent < data.Value)
                {
                    ActiveCard(CARD.Break2);
                }
            }
        }

        if (this.hp <= 0)
        {
            // If Break2 did not save the player, Wakcho2 switches on god mode. From then on HP can
            // stay at 0 without ending the game.
            if (!isGodMode && IsExistCard(CARD.Wakcho2))
            {
                ActiveCard(CARD.Wakcho2);
                isGodMode = true;
            }

            if (!isGodMode)
                OnGameOver();
        }
    }

    protected void OnGameOver()
    {
        this.isGameOver = true;

        // Judging is disabled and the option menu locked before the game-over panel appears.
        this.judgement.enabled = false;

        OptionHandler.SwitchLock(true);

        Singleton<GearEffecter>.Instance.OnGameOver();

        this.gameOver.gameObject.SetActive(true);
        this.gameOver.OnGameOver();
    }

    public virtual void OnEndJudgement()
    {
        // Guards so the clear sequence starts only once and never after a game over.
        if (this.isGameOver || this.isGameClear)
            return;

        this.isGameClear = true;
        StartCoroutine(IEWaitEndMusic());
    }

    protected IEnumerator IEWaitEndMusic()
    {
        OptionHandler.SwitchLock(true);

        bool isOneMiss = false;

        bool isFullCombo = Judgement.result.IsFullCombo();
        if (isFullCombo)
        {
            Singleton<GearEffecter>.Instance.OnFullCombo(Judgement.result.IsPerfect());
        }

        // Free play saves records and checks achievements. Auto play instead sets up a Noob-rank
        // score, and story mode checks only levels 12 and 15.
        if (!this.user.isStoryMode)
        {
            if (BundlePackage.closet.gameMode == GAMEMODE.AUTO)
            {
                Judgement.result.Setup(new ScoreBase(
                    RANK.Noob
                    ));
            }
            else
            {
                MusicBundle current = this.user.selectedBundle;
                // OnRecord reports whether this play set a new record, which triggers the
                // new-score effect.
                bool isNewRecord = BundlePackage.userRecord.OnRecord(Judgement.result, current,
                    true, BundlePackage.closet.isPlusMode);

                if (isNewRecord)
                {
                    Singleton<GearEffecter>.Instance.OnNewScore();
                }

                if (Judgement.result.IsArchiveNooo(BundlePackage.closet.isPlusMode))
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.Noooo, isShowPopup: true);
                }

                BundlePackage.archivement.OnCheck(ARCHIVEMENT.OhMyEye, isShowPopup: true);

                if (BundlePackage.closet.isPlusMode)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.RhythmGhost, isShowPopup: true);
                }
                else
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.WJPlayer, isShowPopup: true);
                }

                BundlePackage.archivement.OnCheck(ARCHIVEMENT.WJStreamer, isShowPopup: true);

                if (Judgement.result.noteScore.rate >= 99f)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.Ninety_nine, isShowPopup: true);
                }

                if (isPlayRandomMusic)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.RandomPlayer, isShowPopup: true);
                }

                if (current.mode == MODE.Wakgood)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.AlsoWakgood, isShowPopup: true);
                }
                else if (current.mode == MODE.Minsu)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.SoManyMinsu, isShowPopup: true);
                }

                if (Judgement.result.IsFullCombo())
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.Thats_It, isShowPopup: true);
                }

                // Compares the music recorded as repeated with this chart's root file name.
                if (BundlePackage.userRecord.repeatMusic == current.rootFileName)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.SuperRepeat, isShowPopup: true);
                }

                if(user.UserSpeed <= User.MIN_USER_SPEED)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.Snail, isShowPopup: true);
                }
                else if(user.UserSpeed >= User.MAX_USER_SPEED)
                {
                    BundlePackage.archivement.OnCheck(ARCHIVEMENT.Waksrada, isShowPopup: true);
                }
            }
        }
        else if(BundlePackage.storyBundle.value.storyLevel == 12)
        {
            BundlePackage.archivement.OnCheck(ARCHIVEMENT.ThankYou, isShowPopup: true);
        }
        else if(BundlePackage.storyBundle.value.storyLevel == 15)
        {
            // The hidden story flag is set only when level 15 is cleared without god mode.
            if(!isGodMode)
            {
                BundlePackage.archivement.OnCheck(ARCHIVEMENT.WhyClear, isShowPopup: true);
                StoryGenerator.isClearHidden = true;
            }
            else
            {
                StoryGenerator.isClearHidden = false;
            }
        }

        // A full combo waits 2.2 s; other clears wait 1.5 s.
        float endWaitTime = (isFullCombo || isOneMiss) ? 2.2f : 1.5f;
        bool isEndFast = Setting.Instance.IsEndFast;

        while (true)
        {
            if (!this.music.isPlaying)
            {
                this.videoImage.gameObject.SetActive(false);
            }

            endWaitTime = Mathf.Clamp(endWaitTime - Time.deltaTime, 0f, 10f);

            // With fast ending the loop leaves once the timer expires; otherwise it also waits for
            // the audio to stop. Both cases wait while the game is paused.
            if (isEndFast)
            {
                if (!Generator.isPauseGame && endWaitTime <= 0f)
                {
                    break;
                }       
            }
            else
            {
                if (!Generator.isPauseGame && !this.music.isPlaying && endWaitTime <= 0f)
                {
                    break;
                }
            }

            yield return null;
        }

        Singleton<Fader>.Instance.FadeOut(() =>
        {
            SceneManager.LoadScene("Result");
        });
    }

    public void OnOpenOption()
    {
        Generator.isPauseGame = true;

        if (this.onPauseGame != null)
        {
            this.onPauseGame();
        }

        // The music is only paused after the lead-in; before that, isPauseGame alone halts the
        // countdown.
        if (this.isStartGame)
        {
            this.music.OnPauseMusic();
        }
    }

    public void OnCloseOption(string command)
    {
        switch (command)
        {
            case "retry":
                this.music.video.Pause();
                this.videoImage.gameObject.SetActive(false);
                Singleton<Fader>.Instance.FadeOut(() =>
                {
                    SceneManager.LoadScene("Game");
                });
                break;

            case "goSelect":
                this.music.video.Pause();
                Singleton<Fader>.Instance.FadeOut(() =>
                {
                    SceneManager.LoadScene("Main");
                });
                break;

            case "goStory":
                this.music.video.Pause();
                Singleton<Fader>.Instance.FadeOut(() =>
                {
                    SceneManager.LoadScene("StoryMain");
                });
                break;

            case "goTitle":
                this.music.video.Pause();
                Singleton<Fader>.Instance.FadeOut(() =>
                {
                    SceneManager.LoadScene("Title");
                });
                break;

            case "goTitleStory":
                this.music.video.Pause();
                // Life drops by one but never below 1. On Hell difficulty, reaching 1 also clears
                // the saved story, and the change is saved before leaving.
                BundlePackage.storyBundle.value.life = Mathf.Clamp(BundlePackage.storyBundle.value.life - 1, 1, 99);
                if (BundlePackage.storyBundle.value.life == 1 && BundlePackage.storyBundle.value.difficult == STORY_DIFFICULT.Hell)
                {
                    BundlePackage.storyBundle.value.isHaveStory = false;
                }
                BundlePackage.storyBundle.SaveStory();
                Singleton<Fader>.Instance.FadeOut(() =>
                {
                    SceneManager.LoadScene("Title");
                });
                break;

            case "continue":
            // Unknown commands also resume. GameTimer runs first, and its callback unpauses the
            // game, raises the event and restarts the music if play had begun.
            default:
                Singleton<GameTimer>.Instance.StartTimer(() =>
                {
                    Generator.isPauseGame = false;

                    if (this.onUnpauseGame != null)
                    {
                        this.onUnpauseGame();
                    }

                    if (this.isStartGame)
                    {
                        this.music.OnPlayMusic();
                    }
                });
                break;
        }
    }
}
