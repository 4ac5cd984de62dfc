/*
 * Adapts the note generator to story mode. Hp, max hp and damage come from the story save and its
 * difficulty. Bosses are picked in Awake, owned cards are registered, and boss skills run during
 * play. OnPlayGame starts CheckBossSkill. That coroutine runs some bosses' skills in sequence and
 * queues LILPA and JURURU at sample positions, which Update fires as the music reaches them. The
 * final hp is written back to the story save on clear or on game over.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryGenerator : NoteGenerator
{
    /// <summary>
    /// Base damage chosen by difficulty in StartGenerator. The Tool card lowers it and the WAKGOOD
    /// boss rescales it.
    /// </summary>
    private const int EASY_DAMAGE = 4;
    private const int NORMAL_DAMAGE = 7;
    private const int HARD_DAMAGE = 10;
    private const int HELL_DAMAGE = 15;

    public static bool isClearHidden = false;

    [Header("Story")]
    [SerializeField] private BossSkillActive bossSkill = null;
    [SerializeField] private Image bossStanding = null;

    /// <summary>
    /// Filled by SetBoss. An empty list means a regular stage: no boss skills, and no Wakcho card
    /// registered.
    /// </summary>
    private List<STORY_CATEGORY> bosses = null;
    /// <summary>
    /// Timed boss activations in ascending sample order. Update consumes them from the front.
    /// </summary>
    private List<BossActiveSample> bossActiveSample = null;
    /// <summary>
    /// Hp taken by the JINGBURGER skill when the Bmw card is owned. OnEndJudgement adds it back.
    /// </summary>
    private int removedHp;
    /// <summary>
    /// -1 means GOSEGU has not changed the speed. Any positive value is restored on clear, on quit
    /// or on destroy.
    /// </summary>
    private float beforeUserSpeed = -1;

    protected void Awake()
    {
        base.Awake();

        // Registers this subclass as the shared generator instance after the base Awake, before
        // the bosses are set.
        NoteGenerator.Instance = this;
        SetBoss();
    }

    private void SetBoss()
    {
        bosses = new List<STORY_CATEGORY>();

        // Bosses appear only on wave index 2 or at story levels 12 and 15.
        if (BundlePackage.storyBundle.waveIndex == 2 || BundlePackage.storyBundle.value.storyLevel == 12 || BundlePackage.storyBundle.value.storyLevel == 15)
        {
            // An ISEDOL stage fields several bosses. On Hell it is the fixed five. Otherwise it is
            // every category from 0 to 5 not used by a saved stage: if the stages use 0, 2 and 4,
            // the bosses are 1, 3 and 5.
            if (BundlePackage.storyBundle.GetCurrentStage().category == STORY_CATEGORY.ISEDOL)
            {
                if (BundlePackage.storyBundle.value.difficult == STORY_DIFFICULT.Hell)
                {
                    bosses.AddRange(new STORY_CATEGORY[] {
                                STORY_CATEGORY.INE,
                                STORY_CATEGORY.LILPA,
                                STORY_CATEGORY.JURURU,
                                STORY_CATEGORY.GOSEGU,
                                STORY_CATEGORY.VIICHAN
                        });
                }
                else
                {
                    var bossIndexes = Enumerable.Range(0, 6).ToArray().Except(BundlePackage.storyBundle.value.stages.Select(s => (int)s.category)).ToArray();
                    bosses.AddRange(bossIndexes.Select(index => (STORY_CATEGORY)index).ToArray());
                }

                Debug.Log(string.Join(',', bosses));
            }
            else
            {
                bosses.Add(BundlePackage.storyBundle.GetCurrentStage().category);
                // The boss standing image is shown only before level 12.
                if (BundlePackage.storyBundle.value.storyLevel < 12)
                {
                    bossStanding.sprite = BundlePackage.resourceBundle.GetMemberSprite($"{bosses[0].ToKey()}01");
                    bossStanding.enabled = true;
                }
            }

            // Owning Wakcho cuts each boss's added start delay to 1. Example: INE and VIICHAN
            // together add 6 without it and 2 with it.
            bool haveWakcho = BundlePackage.storyBundle.GetHaveCard(CARD.Wakcho) != null;

            foreach (var boss in bosses)
            {
                switch (boss)
                {
                    case STORY_CATEGORY.JINGBURGER:
                        startDelayTime += haveWakcho ? 1 : 4;
                        break;
                    case STORY_CATEGORY.INE:
                    case STORY_CATEGORY.VIICHAN:
                        startDelayTime += haveWakcho ? 1 : 3;
                        break;
                    case STORY_CATEGORY.GOSEGU:
                        startDelayTime += haveWakcho ? 1 : 3;
                        // GOSEGU also locks speed changes, because its skill sets the speed
                        // itself.
                        isLockChangeSpeed = true;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Left empty so the base SetMain body does not run for story stages.
    /// </summary>
    protected override void SetMain()
    {

    }

    protected override void StartGenerator()
    {
        base.StartGenerator();
        // Hp is taken from the story save after the base start, so damage carries over between
        // stages.
        maxHp = BundlePackage.storyBundle.value.maxHp;
        hp = BundlePackage.storyBundle.value.hp;

        switch (BundlePackage.storyBundle.value.difficult)
        {
            case STORY_DIFFICULT.Easy:
                damage = EASY_DAMAGE;
                break;
            case STORY_DIFFICULT.Normal:
                damage = NORMAL_DAMAGE;
                break;
            case STORY_DIFFICULT.Hard:
                damage = HARD_DAMAGE;
                break;
            case STORY_DIFFICULT.Hell:
                damage = HELL_DAMAGE;
                break;
        }

        gearBack.UpdateHp(hp, maxHp);
    }

    protected override void OnInitActiveCard()
    {
        bossSkill.gameObject.SetActive(false);
        bossStanding.enabled = false;

        // Wakcho is registered only on boss stages.
        if (bosses.Count > 0)
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Wakcho));

        // Against JINGBURGER, the other cards are registered only when Wakcho is active. Without
        // Wakcho the stage runs with only the cards registered before this check.
        if (!bosses.Contains(STORY_CATEGORY.JINGBURGER) || IsExistCard(CARD.Wakcho))
        {
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Break));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Tree));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Snail));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.TrueEye));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.FalseEye));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Penchi));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Tool));
            AddActiveCard(BundlePackage.storyBundle.GetHaveCard(CARD.Noobpro));

            if (IsExistCard(CARD.Noobpro))
            {
                var card = BundlePackage.resourceBundle.GetCard(CARD.Noobpro, activeCards[CARD.Noobpro].level);
                // Passes the Noobpro card value to the judgement once, at registration.
                Judgement.Instance.AddNoobProCard(CARD.Noobpro, card.Value);
            }
        }
    }

    private IEnumerator CheckBossSkill()
    {
        bossActiveSample = new List<BossActiveSample>();
        var randomSample = new List<int>();
        // Two trigger points fall at 20–30% and 60–70% of the song. With maxSample 1000, the first
        // lands between 200 and 300.
        randomSample.Add((int)(music.maxSample * Random.Range(0.2f, 0.3f)));
        randomSample.Add((int)(music.maxSample * Random.Range(0.6f, 0.7f)));
        // With both LILPA and JURURU, two more points are added and all four are shuffled, so each
        // boss gets two random points of the four.
        if (bosses.Contains(STORY_CATEGORY.LILPA) && bosses.Contains(STORY_CATEGORY.JURURU))
        {
            randomSample.Add((int)(music.maxSample * Random.Range(0.4f, 0.5f)));
            randomSample.Add((int)(music.maxSample * Random.Range(0.8f, 0.9f)));
            randomSample.Shuffle(50);
        }

        foreach (var boss in bosses)
        {
            switch (boss)
            {
                case STORY_CATEGORY.INE:
                case STORY_CATEGORY.JINGBURGER:
                case STORY_CATEGORY.GOSEGU:
                case STORY_CATEGORY.VIICHAN:
                    // These bosses run one after another: each yield waits for the previous
                    // ActiveBoss to finish.
                    yield return StartCoroutine(ActiveBoss(boss));
                    break;
                case STORY_CATEGORY.LILPA:
                case STORY_CATEGORY.JURURU:
                    for (int i = 0; i < 2; i++)
                    {
                        // Each timed boss takes the next two points from the front of the list.
                        bossActiveSample.Add(new BossActiveSample(boss, randomSample[0]));
                        randomSample.RemoveAt(0);
                    }
                    break;
                case STORY_CATEGORY.WAKGOOD:
                    if (BundlePackage.storyBundle.value.difficult == STORY_DIFFICULT.Hell)
                    {
                        // On Hell, base damage is multiplied by 10 and clamped: 15 becomes 150,
                        // clamped to 100. Other difficulties halve it, rounding up: 7 becomes 4.
                        damage = Mathf.Clamp(damage * HARD_DAMAGE, 0, 100);
                    }
                    else
                    {
                        damage = Mathf.Clamp(Mathf.CeilToInt(damage * 0.5f), 0, 100);
                    }
                    break;
            }
        }

        if (bossActiveSample.Count > 0)
        {
            // Update only checks the first entry, so the list must be in ascending sample order.
            bossActiveSample = bossActiveSample.OrderBy(sample => sample.activeSample).ToList();
        }
    }

    protected override void OnPlayGame()
    {
        if (bosses.Count() > 0)
            StartCoroutine(CheckBossSkill());

        if (IsExistCard(CARD.Tree))
            shield = BundlePackage.resourceBundle.GetCard(CARD.Tree, activeCards[CARD.Tree].level).Value;

        // These three cards apply once at start. ActiveCard ignores any card that is not active.
        ActiveCard(CARD.TrueEye);
        ActiveCard(CARD.FalseEye);
        ActiveCard(CARD.Tool);
    }

    /// <summary>
    /// Applies one active card's effect using its level's value, and shows it through
    /// cardActivator. Cards that are not active are ignored.
    /// </summary>
    public override void ActiveCard(CARD id)
    {
        if (!IsExistCard(id))
            return;

        var card = BundlePackage.resourceBundle.GetCard(id, activeCards[id].level);
        cardSe.PlaySE("ActiveCard");

        switch (id)
        {
            case CARD.Noobpro:
                cardActivator.ActivateCard(activeCards[id]);
                break;
            case CARD.Snail:
                // Heals a percentage of max hp, capped at max hp. With maxHp 120 and value 10 it
                // heals 12.
                var recoverHp = Mathf.RoundToInt(maxHp * (card.Value * 0.01f));
                this.hp = Mathf.Clamp(this.hp + recoverHp, 0, maxHp);
                gearBack.UpdateHp(this.hp, maxHp);
                cardActivator.ActivateCard(activeCards[id]);
                cardSe.PlaySE("Recovery");
                break;
            case CARD.Tree:
                // Spends one shield charge and sets shieldTime to 5.
                shield--;
                shieldTime = 5;
                cardActivator.ActivateCard(activeCards[id]);
                cardSe.ShieldEffect();
                cardSe.PlaySE("ShieldActive");
                break;
            case CARD.TrueEye:
                // TrueEye adds its value to the judgement millisecond rate, and FalseEye subtracts
                // its value.
                Judgement.Instance.UpdateJudgeMillSecRate(card.Value);
                cardActivator.ActivateCard(activeCards[id]);
                break;
            case CARD.FalseEye:
                Judgement.Instance.UpdateJudgeMillSecRate(-card.Value);
                cardActivator.ActivateCard(activeCards[id]);
                break;
            case CARD.Break:
                this.hp = maxHp;
                gearBack.UpdateHp(this.hp, maxHp);
                cardSe.BreakEffect();
                cardActivator.ActivateCard(activeCards[id]);
                break;
            case CARD.Tool:
                // Lowers the per-miss damage by the card value, applied once in OnPlayGame.
                damage -= card.Value;
                cardActivator.ActivateCard(activeCards[id]);
                break;
            case CARD.Penchi:
                // Same percentage heal as Snail, used at stage clear.
                var plusHp = Mathf.RoundToInt(maxHp * (card.Value * 0.01f));
                this.hp = Mathf.Clamp(this.hp + plusHp, 0, maxHp);
                gearBack.UpdateHp(this.hp, maxHp);
                cardActivator.ActivateCard(activeCards[id]);
                break;
            case CARD.Wakcho:
                cardActivator.ActivateCard(activeCards[CARD.Wakcho]);
                break;
        }
    }

    /// <summary>
    /// Shows and runs one boss skill. With Wakcho active, the Wakcho card activates instead of the
    /// boss effect, followed by a 1-second wait. Most delays use Wait, so they pause with the game.
    /// </summary>
    public IEnumerator ActiveBoss(STORY_CATEGORY boss)
    {
        if (boss != STORY_CATEGORY.WAKGOOD)
            yield return StartCoroutine(Wait(0.5f));

        bossSkill.SetupBossSkill(boss);
        bossSkill.gameObject.SetActive(true);

        bossSkill.ActiveSkill(IsExistCard(CARD.Wakcho));
        if (IsExistCard(CARD.Wakcho))
        {
            ActiveCard(CARD.Wakcho);
            yield return new WaitForSeconds(1f);
        }
        else
        {
            switch (boss)
            {
                case STORY_CATEGORY.INE:
                    yield return StartCoroutine(Wait(1.2f));
                    cardSe.BossEffect(STORY_CATEGORY.INE, false);
                    yield return StartCoroutine(Wait(0.1f));
                    GearEffecter.Instance.GearShake();
                    yield return StartCoroutine(Wait(0.1f));
                    // Halves current hp, rounding up: 15 becomes 8.
                    hp = Mathf.CeilToInt(hp * 0.5f);
                    gearBack.UpdateHp(hp, maxHp);
                    StorySystemPopup.Instance2.Show("현재 체력 절반 감소!!");
                    yield return new WaitForSeconds(1.5f);
                    break;
                case STORY_CATEGORY.JINGBURGER:
                    yield return StartCoroutine(Wait(1f));
                    cardSe.BossEffect(STORY_CATEGORY.JINGBURGER, false);
                    yield return StartCoroutine(Wait(1.5f));
                    StorySystemPopup.Instance2.Show("모든 스킬 효과 제거!!");
                    if (BundlePackage.storyBundle.GetHaveCard(CARD.Bmw) != null)
                    {
                        switch (BundlePackage.storyBundle.value.difficult)
                        {
                            case STORY_DIFFICULT.Easy:
                                // removedHp is the max hp gained above the difficulty's base max
                                // hp.
                                removedHp = maxHp - StoryBundle.MAXHP_EASY;
                                break;
                            case STORY_DIFFICULT.Normal:
                                removedHp = maxHp - StoryBundle.MAXHP_NORMAL;
                                break;
                            case STORY_DIFFICULT.Hard:
                                removedHp = maxHp - StoryBundle.MAXHP_HARD;
                                break;
                            case STORY_DIFFICULT.Hell:
                                removedHp = maxHp - StoryBundle.MAXHP_HELL;
                                break;
                        }

                        // The cap keeps at least 1 hp. Example: maxHp 120 on a base of 100 with hp
                        // 15 gives 20, capped to 14, leaving hp 1.
                        if (removedHp >= hp)
                            removedHp = hp - 1;

                        hp = Mathf.Clamp(hp - removedHp, 1, 999);
                        gearBack.UpdateHp(hp, maxHp);
                    }

                    yield return new WaitForSeconds(1.5f);
                    break;
                case STORY_CATEGORY.LILPA:
                    yield return StartCoroutine(Wait(0.7f));
                    cardSe.BossEffect(STORY_CATEGORY.LILPA, true);
                    yield return StartCoroutine(Wait(0.1f));
                    GearEffecter.Instance.GearShake();
                    yield return StartCoroutine(Wait(7.9f));
                    cardSe.BossEffect(STORY_CATEGORY.LILPA, false);
                    break;
                case STORY_CATEGORY.JURURU:
                    cardSe.BossEffect(STORY_CATEGORY.JURURU, true);
                    yield return StartCoroutine(Wait(8));
                    cardSe.BossEffect(STORY_CATEGORY.JURURU, false);
                    break;
                case STORY_CATEGORY.GOSEGU:
                    // The old speed is saved first so it can be restored later.
                    beforeUserSpeed = user.UserSpeed;
                    // The new speed is 1.0 to 2.4, because the integer Range excludes 25.
                    user.UserSpeed = Random.Range(10, 25) * 0.1f;
                    OnApplyChangeSpeed();
                    yield return StartCoroutine(Wait(0.7f));
                    cardSe.BossEffect(STORY_CATEGORY.GOSEGU, false);
                    yield return StartCoroutine(Wait(0.2f));
                    StorySystemPopup.Instance2.Show("노트의 속도가 줄어든다!!");
                    yield return new WaitForSeconds(1.5f);
                    break;
                case STORY_CATEGORY.VIICHAN:
                    Judgement.Instance.UpdateJudgeMillSecRate(-30);
                    yield return StartCoroutine(Wait(0.7f));
                    cardSe.BossEffect(STORY_CATEGORY.VIICHAN, false);
                    yield return StartCoroutine(Wait(0.2f));
                    StorySystemPopup.Instance2.Show("노트 판정 범위 30% 감소!!");
                    yield return new WaitForSeconds(1.5f);
                    break;
                case STORY_CATEGORY.WAKGOOD:
                    StorySystemPopup.Instance2.Show("형은 신이야!!");
                    break;
            }
        }
    }

    /// <summary>
    /// Counts down only while the game is not paused. The WaitForSeconds calls elsewhere keep
    /// running during a pause.
    /// </summary>
    public IEnumerator Wait(float waitTime)
    {
        while (waitTime > 0)
        {
            if (!Generator.isPauseGame)
                waitTime -= Time.deltaTime;

            yield return null;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (!music.isSetMusic || music.isSetMusic == false || isPauseGame == true)
            return;

        // At most one queued boss fires per frame. Two points passed in the same frame fire on
        // consecutive frames.
        if (bossActiveSample != null && bossActiveSample.Count() > 0 && bossActiveSample[0].activeSample <= music.currentSample)
        {
            StartCoroutine(ActiveBoss(bossActiveSample[0].boss));
            bossActiveSample.RemoveAt(0);
        }
    }

    public override void OnNoteHit(JUDGE judge, int combo)
    {
        if (isGameOver)
            return;

        // Every 100th combo (100, 200, ...) triggers Snail, but only while hp is below max.
        if (combo > 0 && combo % 100 == 0 && hp < maxHp)
        {
            ActiveCard(CARD.Snail);
        }
    }

    protected override void CheckGameOver()
    {
        if (hp > 0)
            return;

        // At story level 15 below Hell, the first time hp reaches 0 runs the WAKGOOD skill instead
        // of game over and sets god mode. Later zero-hp checks return early while god mode is on.
        if (BundlePackage.storyBundle.value.storyLevel == 15 && (int)BundlePackage.storyBundle.value.difficult < (int)STORY_DIFFICULT.Hell)
        {
            if (isGodMode)
                return;

            isGodMode = true;
            // Wakcho is dropped so ActiveBoss runs the WAKGOOD effect rather than the Wakcho
            // block.
            if (IsExistCard(CARD.Wakcho))
                activeCards.Remove(CARD.Wakcho);

            StartCoroutine(ActiveBoss(STORY_CATEGORY.WAKGOOD));
            return;
        }

        if (IsExistCard(CARD.Break))
        {
            var card = BundlePackage.resourceBundle.GetCard(CARD.Break, activeCards[CARD.Break].level);
            // Break has a card.Value percent chance to restore full hp. With value 30, about 3 in
            // 10 deaths are undone.
            if (Random.value * 100 < card.Value)
                ActiveCard(CARD.Break);
        }

        // Rechecked because Break may have refilled hp.
        if (hp <= 0)
        {
            BundlePackage.storyBundle.value.hp = hp;
            OnGameOver();
        }
    }

    public override void OnEndJudgement()
    {
        if (isGameOver || isGameClear)
            return;

        isGameClear = true;
        // Hp removed by JINGBURGER is returned before Penchi and before saving.
        hp += removedHp;
        if (hp < maxHp)
            ActiveCard(CARD.Penchi);

        BundlePackage.storyBundle.value.hp = hp;

        // Wakcho is consumed from the owned cards when a stage is cleared with it active.
        if (IsExistCard(CARD.Wakcho))
            BundlePackage.storyBundle.RemoveHaveCard(activeCards[CARD.Wakcho]);

        if (beforeUserSpeed > 0)
            User.Instance.UserSpeed = beforeUserSpeed;

        StartCoroutine(IEWaitEndMusic());
    }

    private void OnApplicationQuit()
    {
        if (beforeUserSpeed > 0)
            User.Instance.UserSpeed = beforeUserSpeed;
    }

    protected void OnDestroy()
    {
        base.OnDestroy();

        if (beforeUserSpeed > 0)
            User.Instance.UserSpeed = beforeUserSpeed;
    }

    /// <summary>
    /// Pairs a boss with the music sample at which Update triggers its skill.
    /// </summary>
    private struct BossActiveSample
    {
        public STORY_CATEGORY boss;
        public int activeSample;

        public BossActiveSample(STORY_CATEGORY boss, int activeSample)
        {
            this.boss = boss;
            this.activeSample = activeSample;
        }
    }
}
