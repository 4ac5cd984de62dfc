/*
 * Tests the story mode's rules by starting the game in this process against a fresh game folder
 * and then calling its story, save, card and generator code directly. Load boots the game to the
 * Title screen. Play also starts a new save, lets the test edit it, and runs the story screen
 * until the story game is ready. Run feeds input lines to the engine and steps frames. Get reads
 * private fields, and Seed searches for a Random seed that produces a wanted roll. Shared statics
 * such as the bundles, User.Instance and CardSelector.onEndSelect carry over between steps, which
 * is why Load and Dispose reset them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// 스토리 모드가 기대는 규칙: 대사 파일과 그 파서, 레벨과 상태의 이동, 난이도마다의 새 저장, 데미지와 카드, 보스 스킬,
/// 패배와 목숨, 카드 뽑기와 고르기. 게임은 같은 프로세스에서 시작부로 띄운다.
/// </summary>
[Collection("engine")]
public class StoryRuleTests : IDisposable
{
    /// <summary>
    /// Resource names of the dialogue files, in the order later used as keys for the member
    /// stories.
    /// </summary>
    private static readonly string[] files = { "intro", "ine", "jingburger", "lilpa", "jururu", "gosegu", "viichan", "isedol", "wakgood" };

    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own game folder, and Dispose
    /// releases it afterwards.
    /// </summary>
    private readonly Game game = Songs.Shared.NewGame();

    public void Dispose()
    {
        // Play turns story mode on in a shared singleton; clearing it here keeps the flag out of
        // the next test.
        User.Instance.isStoryMode = false;
        game.Dispose();
    }

    /// <summary>
    /// Read through BundlePackage on every use, so after Load these always point at the freshly
    /// loaded bundle and save.
    /// </summary>
    private StoryBundle story => BundlePackage.storyBundle;

    private StorySaveData save => BundlePackage.storyBundle.value;

    [Fact]
    public void TheParserMakesBlocksAndEveryFileHasTheBlocksTheStoryReads()
    {
        // 머리줄 다음부터: ID 가 있는 줄이 블록을 열고, ID 가 빈 줄은 그 블록에 이어진다. @ 는 줄바꿈, SIDE 가 비면 왼쪽
        var sample = new Story("ID,NAME,TALK,SIDE,SPRITE1,SPRITE2,BG,VOICE\nMain1,A,하나@둘,,i01,,b02,\n,B,셋,R,i01,v01,,v08\nWin1,C,넷,L,,,,");
        // The key list holds None ahead of the two named blocks even though no line opens it, so a
        // parsed story always exposes a None entry.
        Assert.Equal(new[] { STORY_STATE.None, STORY_STATE.Main1, STORY_STATE.Win1 }, sample.storyRows.Keys);
        var main = sample.storyRows[STORY_STATE.Main1];
        // The Main1 line gives the first row: "@" becomes a newline, and an empty SIDE makes
        // isLeft true.
        Assert.Equal(("A", "하나\n둘", true, "b02"), (main[0].name, main[0].talk, main[0].isLeft, main[0].bg));
        // The next line has an empty ID, so it becomes Main1's second row; SIDE "R" gives isLeft
        // false, and both sprite2 and voice are read.
        Assert.Equal(("B", false, "v01", "v08"), (main[1].name, main[1].isLeft, main[1].sprite2, main[1].voice));

        // Blocks that every ordinary member file has to contain.
        var member = new[] { STORY_STATE.Invite, STORY_STATE.Main1, STORY_STATE.Main2, STORY_STATE.Main3, STORY_STATE.Win1, STORY_STATE.Win2, STORY_STATE.Win3,
            STORY_STATE.Defeat1, STORY_STATE.Defeat2, STORY_STATE.Defeat3, STORY_STATE.Clear };
        // Smaller set used by the last two files, which have no second or third win or defeat.
        var last = new[] { STORY_STATE.Invite, STORY_STATE.Main1, STORY_STATE.Win1, STORY_STATE.Defeat1, STORY_STATE.Clear };
        foreach (var name in files)
        {
            var blocks = new Story(Resources.Load<TextAsset>(name).text.Trim()).storyRows;
            // intro only needs Invite, isedol needs the smaller set, wakgood needs the smaller set
            // plus Win2, and every other file needs the full member set.
            var needed = name == "intro" ? new[] { STORY_STATE.Invite } : name == "isedol" ? last : name == "wakgood" ? last.Append(STORY_STATE.Win2) : member;
            // Indexing a missing state throws, so a block that is absent fails the test just as an
            // empty one does.
            Assert.All(needed, state => Assert.NotEmpty(blocks[state]));
        }
    }

    [Fact]
    public void TheLevelPicksTheStageTheWaveAndTheBlock()
    {
        // Built outside the game, so only the bundle's own state-and-level logic is being tested
        // here.
        var bundle = ScriptableObject.CreateInstance<StoryBundle>();
        bundle.memberStory = files.ToDictionary(n => n, n => new Story(Resources.Load<TextAsset>(n).text.Trim()));
        // Level -1 means the invitation that comes before the first stage. The six stages are
        // fixed so that each index maps to a known member.
        bundle.value = new StorySaveData { storyLevel = -1, stages = new[] { STORY_CATEGORY.GOSEGU, STORY_CATEGORY.INE, STORY_CATEGORY.LILPA, STORY_CATEGORY.VIICHAN,
            STORY_CATEGORY.ISEDOL, STORY_CATEGORY.WAKGOOD }.Select(c => new Stage(c, "Song")).ToArray() };
        bundle.StoryInvite();
        Assert.Equal("우왁굳", bundle.GetStory()[0].name);

        bundle.value.storyLevel = 5;
        // Stage and wave come from the level in groups of three: level 5 gives 5 / 3 = 1 and 5 % 3
        // = 2, which is the third song of stage 1 (INE).
        Assert.Equal((1, 2), (bundle.stageIndex, bundle.waveIndex));
        bundle.StoryMain();
        // Wave 2 is the boss song, so the main block for INE reads the boss line.
        Assert.Equal("아이네의 보스 곡입니다.", bundle.GetStory()[0].talk);
        bundle.StoryWin();
        // A win on wave index 2 selects Win3.
        Assert.Equal(STORY_STATE.Win3, bundle.value.storyState);
        bundle.value.storyLevel = 9;
        bundle.StoryDefeat();
        // Level 9 is stage 3 (VIICHAN), wave 0, so the defeat talks about the first song.
        Assert.Equal("첫 번째 곡은 비챤의 승리!", bundle.GetStory()[0].talk);

        bundle.value.storyLevel = 12;
        // Level 12 is stage 4 (ISEDOL), and its clear reads the isedol file.
        bundle.StoryClear();
        Assert.Equal("이세돌을 모두 이겼습니다!", bundle.GetStory()[0].talk);
        // 숨겨진 스테이지를 신의 도움 없이 깨면 Win2 를 한 번
        bundle.value.storyLevel = 15;
        // Level 15 is stage 5 (WAKGOOD).
        bundle.StoryWin();
        StoryGenerator.isClearHidden = true;
        Assert.Equal("신을 이겼다!", bundle.GetStory()[0].talk);
        Assert.Equal("형은 신이야!!", bundle.GetStory()[0].talk);
    }

    [Theory]
    [InlineData(1, "", 2, false)]
    [InlineData(2, "until textPointer/Label\nReturn\nuntil StageFlower\nuntil textPointer/Label\nReturn\n", 3, true)]
    [InlineData(12, "until textPointer/Label\nReturn\nuntil confirmButton\nReturn\nuntil textPointer/Label\nReturn\n", 15, true)]
    public void AClearMovesTheStoryOn(int level, string script, int next, bool isRead)
    {
        // Level 1 clears in the middle of a stage, so no dialogue plays and isReadStory ends up
        // false. Levels 2 and 12 end a stage, so the script steps through the talks (and the
        // credits after 12) before the card hint appears. Clearing 12 jumps straight to 15.
        Load();
        story.NewSaveFile(STORY_DIFFICULT.Easy, true);
        (save.storyLevel, save.isReadStory, save.musicState, save.hp, save.life) = (level, true, MUSIC_STATE.Clear, 10, 3);
        SceneManager.LoadScene("StoryMain");
        Run("wait 0.1\n" + script + "until Tab : 카드 보기");
        Assert.Equal((next, isRead, MUSIC_STATE.Challenge), (save.storyLevel, save.isReadStory, save.musicState));
        // 이세돌을 깨면 크레딧, 그리고 체력을 채우고 목숨 없이 숨겨진 스테이지로
        Assert.Equal(level == 12 ? (150, 0, 1) : (10, 3, 0), (save.hp, save.life, BundlePackage.userRecord.storyClearCount[0]));
    }

    [Theory]
    [InlineData(STORY_DIFFICULT.Easy)]
    [InlineData(STORY_DIFFICULT.Normal)]
    [InlineData(STORY_DIFFICULT.Hard)]
    [InlineData(STORY_DIFFICULT.Hell)]
    public void NewSaveFileMakesTheStagesOfTheDifficulty(STORY_DIFFICULT difficult)
    {
        Load();
        story.NewSaveFile(difficult, true);
        // One mode per song, indexed as stage * 3 + song for the four member stages.
        var modes = story.GetModes(difficult);
        // The first four stages belong to members, and each one has a different category.
        var members = save.stages.Take(4).ToArray();
        Assert.Equal(4, members.Select(s => s.category).Distinct().Count());
        for (int s = 0; s < 4; s++)
        {
            // Each ready entry is a song root name that has to match exactly one loaded bundle.
            var songs = members[s].readyList.Select(root => BundlePackage.allBundles.Single(b => b.rootFileName == root)).ToArray();
            Assert.Equal(3, songs.Distinct().Count());
            Assert.All(songs, b => Assert.Equal(members[s].category, b.info.storyCategory));
            // 곡마다 그 레벨의 모드로 쉬운 것부터
            var levels = songs.Select((b, i) => b.MusicSheets.Single(m => m.mode == modes[s * 3 + i]).level).ToArray();
            Assert.Equal(levels.OrderBy(l => l), levels);
            if (difficult == STORY_DIFFICULT.Hell)
                Assert.Equal(MODE.Minsu, modes[s * 3 + 2]);
        }
        // The last two stages always hold one fixed song each, whatever the difficulty.
        Assert.Equal(new[] { "Uma legend" }, save.stages[4].readyList);
        Assert.Equal(new[] { "Only You" }, save.stages[5].readyList);
        // Index 15 is required to be Minsu for every difficulty.
        Assert.Equal(MODE.Minsu, modes[15]);

        // Passing false clears the save instead of starting one: there is no story, and every
        // stage slot is null.
        story.NewSaveFile(difficult, false);
        Assert.False(save.isHaveStory);
        Assert.All(save.stages, Assert.Null);
    }

    [Theory]
    [InlineData(STORY_DIFFICULT.Easy, 4)]
    [InlineData(STORY_DIFFICULT.Normal, 7)]
    [InlineData(STORY_DIFFICULT.Hard, 10)]
    [InlineData(STORY_DIFFICULT.Hell, 15)]
    public void AMissCostsTheDifficultysDamageFromTheSavedHp(STORY_DIFFICULT difficult, int damage)
    {
        // hp 40 and no cards, so nothing changes the difficulty's base damage.
        var generator = Play(difficult, s => (s.hp, s.haveCards) = (40, new()));
        Assert.Equal((40, damage), (Get<int>(generator, "hp"), Get<int>(generator, "damage")));
        generator.OnNoteMiss();
        Assert.Equal(40 - damage, Get<int>(generator, "hp"));
    }

    [Fact]
    public void TreeShieldsAsOftenAsItsValueAndSnailHealsEveryHundredCombo()
    {
        // Tree level 2 gives two shields, and Snail level 3 gives the combo heal checked below.
        var generator = Play(STORY_DIFFICULT.Easy, s => (s.hp, s.haveCards) = (50, Cards((CARD.Tree, 2), (CARD.Snail, 3))));
        Assert.Equal(2, Get<int>(generator, "shield"));
        for (int i = 0; i < 2; i++)
        {
            generator.OnNoteMiss();
            // Each shielded miss starts a five-second shield window.
            Assert.Equal(5f, Get<float>(generator, "shieldTime"));
            // 나무의 5초가 지난 것으로
            Scenes.Set(generator, "shieldTime", 0f);
        }
        // Two shields absorbed two misses, so hp is unchanged. The third miss costs Easy's damage:
        // 50 - 4 = 46.
        Assert.Equal(50, Get<int>(generator, "hp"));
        generator.OnNoteMiss();
        Assert.Equal(46, Get<int>(generator, "hp"));

        generator.OnNoteHit(JUDGE.Perfect, 99);
        // The heal fires at combo 100 and not at 99; level 3 heals 15, giving 46 + 15 = 61.
        Assert.Equal(46, Get<int>(generator, "hp"));
        generator.OnNoteHit(JUDGE.Perfect, 100);
        Assert.Equal(46 + 15, Get<int>(generator, "hp"));
    }

    [Theory]
    [InlineData(CARD.TrueEye, 10f, 4, 0)]
    [InlineData(CARD.FalseEye, -10f, 4, 0)]
    [InlineData(CARD.Tool, 0f, 2, 0)]
    [InlineData(CARD.Noobpro, 0f, 4, 10)]
    public void EyesMoveTheWindowToolLowersDamageAndNoobproTurnsMisses(CARD card, float window, int damage, int noobpro)
    {
        // Tool is given at level 2 (Easy damage 4 drops to 2), and every other card at level 1.
        var generator = Play(STORY_DIFFICULT.Easy, s => s.haveCards = Cards((card, card == CARD.Tool ? 2 : 1)));
        Assert.Equal((window, damage, noobpro), (Get<float>(Judgement.Instance, "addingRatio"), Get<int>(generator, "damage"), Get<int>(Judgement.Instance, "noobProPersent")));
    }

    [Fact]
    public void BreakRevivesByChanceAndPenchiHealsAtTheEnd()
    {
        // hp 4 equals Easy's damage of 4, so a single miss is lethal unless Break revives.
        var generator = Play(STORY_DIFFICULT.Easy, s => (s.hp, s.haveCards) = (4, Cards((CARD.Break, 3), (CARD.Penchi, 1))));
        // 깨부 3레벨: 30% 확률로 체력을 모두 채움
        Random.InitState(Seed(v => v < 0.3f));
        generator.OnNoteMiss();
        // A revive refills hp to the maximum of 150.
        Assert.Equal(150, Get<int>(generator, "hp"));
        Scenes.Set(generator, "hp", 4);
        // The same lethal miss with a roll of 0.3 or more, so the game is over.
        Random.InitState(Seed(v => v >= 0.3f));
        generator.OnNoteMiss();
        Assert.True(Get<bool>(generator, "isGameOver"));

        generator = Play(STORY_DIFFICULT.Easy, s => (s.hp, s.haveCards) = (50, Cards((CARD.Penchi, 1))));
        // Penchi level 1 adds 30 to the saved hp when judgement ends: 50 + 30.
        generator.OnEndJudgement();
        Assert.Equal(50 + 30, save.hp);
    }

    [Theory]
    [InlineData(STORY_CATEGORY.INE)]
    [InlineData(STORY_CATEGORY.JINGBURGER)]
    [InlineData(STORY_CATEGORY.LILPA)]
    [InlineData(STORY_CATEGORY.JURURU)]
    [InlineData(STORY_CATEGORY.GOSEGU)]
    [InlineData(STORY_CATEGORY.VIICHAN)]
    public void TheThirdSongIsTheMembersBossSkill(STORY_CATEGORY boss)
    {
        // Maps the boss's Korean name to the English prefix used in that member's song root names;
        // anything unmatched falls to Viichan.
        string member = boss.ToKorea() switch { "아이네" => "Ine", "징버거" => "Jingburger", "릴파" => "Lilpa", "주르르" => "Jururu", "고세구" => "Gosegu", _ => "Viichan" };
        var generator = Play(STORY_DIFFICULT.Easy, s =>
        {
            // Stage 0 becomes that member's three songs, and level 2 starts on the third one, the
            // boss song.
            s.stages[0] = new Stage(boss, member + " 1", member + " 2", member + " 3");
            (s.storyLevel, s.hp, s.haveCards) = (2, 100, Cards((CARD.Tool, 1)));
        });
        // 스킬이 보이는 때까지(릴파는 노래가 사라질 때까지 조금 더)
        Run("until " + new Dictionary<STORY_CATEGORY, string> { [STORY_CATEGORY.INE] = "현재 체력 절반 감소!!", [STORY_CATEGORY.JINGBURGER] = "모든 스킬 효과 제거!!",
            [STORY_CATEGORY.LILPA] = "bossImage: [l01]\nwait 1.5", [STORY_CATEGORY.JURURU] = "[jururu_blind]", [STORY_CATEGORY.GOSEGU] = "노트의 속도가 줄어든다!!",
            [STORY_CATEGORY.VIICHAN] = "노트 판정 범위 30% 감소!!" }[boss]);
        switch (boss)
        {
            case STORY_CATEGORY.INE:
                // INE halves the current hp: 100 becomes 50.
                Assert.Equal(50, Get<int>(generator, "hp"));
                break;
            case STORY_CATEGORY.JINGBURGER:
                // 카드는 쓰이지 않고 보여진 뒤 사라짐
                Assert.Empty(Get<Dictionary<CARD, HaveCard>>(generator, "activeCards"));
                // With the Tool card removed, damage is back to Easy's base of 4.
                Assert.Equal(4, Get<int>(generator, "damage"));
                Assert.Equal("치즐도구", Get<TMPro.TMP_Text>(Object.FindObjectOfType<BurgerCardPanel>().GetComponentInChildren<EquipCardObject>(), "nameText").text);
                break;
            case STORY_CATEGORY.LILPA:
                Assert.True(DirectWav.isMute);
                Assert.Equal(0f, Music.Instance.audio.volume);
                break;
            case STORY_CATEGORY.JURURU:
                Assert.True(Object.FindObjectOfType<JururuBlind>().transform.Find("panel").gameObject.activeSelf);
                break;
            case STORY_CATEGORY.GOSEGU:
                // Gosegu changes the speed to a value between 1 and 2.4 and locks further speed
                // changes.
                Assert.InRange(User.Instance.UserSpeed, 1f, 2.4f);
                Assert.True(Get<bool>(generator, "isLockChangeSpeed"));
                break;
            case STORY_CATEGORY.VIICHAN:
                Assert.Equal(-30f, Get<float>(Judgement.Instance, "addingRatio"));
                break;
        }
    }

    [Theory]
    [InlineData(STORY_DIFFICULT.Easy)]
    [InlineData(STORY_DIFFICULT.Hell)]
    public void IsedolBringsTheOtherMembersAndTheHiddenWakgoodHasHisRules(STORY_DIFFICULT difficult)
    {
        var generator = Play(difficult, s => s.storyLevel = 12);
        // Casts 0 through 5 to categories. On Hell the Isedol stage brings every member except
        // JINGBURGER; on other difficulties it brings the members that have no stage in the save.
        var bosses = Enumerable.Range(0, 6).Select(i => (STORY_CATEGORY)i).Where(c => difficult == STORY_DIFFICULT.Hell ? c != STORY_CATEGORY.JINGBURGER : !save.stages.Any(s => s.category == c));
        Assert.Equal(bosses, Get<List<STORY_CATEGORY>>(generator, "bosses"));

        // hp 1 and no cards on the hidden Wakgood stage, so one miss empties hp.
        generator = Play(difficult, s => (s.storyLevel, s.hp, s.haveCards) = (15, 1, new()));
        // 우왁굳: 데미지가 절반(악몽은 10배), 체력이 다해도 악몽이 아니면 신의 가호로 계속
        Assert.Equal(difficult == STORY_DIFFICULT.Hell ? 100 : 2, Get<int>(generator, "damage"));
        generator.OnNoteMiss();
        // Gives the game a moment to react to the empty hp before the flags are read.
        Run("wait 0.1");
        Assert.Equal(difficult != STORY_DIFFICULT.Hell, Get<bool>(generator, "isGodMode"));
        Assert.Equal(difficult == STORY_DIFFICULT.Hell, Get<bool>(generator, "isGameOver"));
    }

    [Theory]
    [InlineData(STORY_DIFFICULT.Easy, 3, 2, true)]
    [InlineData(STORY_DIFFICULT.Easy, 1, 1, true)]
    [InlineData(STORY_DIFFICULT.Normal, 1, 1, true)]
    [InlineData(STORY_DIFFICULT.Hard, 1, 0, false)]
    [InlineData(STORY_DIFFICULT.Hell, 1, 0, false)]
    public void ADefeatTakesALifeAndTheLastLifeEndsTheStory(STORY_DIFFICULT difficult, int life, int left, bool isHave)
    {
        // hp 1 with no cards, so the first miss is a defeat.
        var generator = Play(difficult, s => (s.life, s.hp, s.haveCards) = (life, 1, new()));
        generator.OnNoteMiss();
        // Waits out the game-over screen, confirms the defeat talk, and lets the story screen
        // settle.
        Run("wait 4\nuntil textPointer/Label\nReturn\nwait 1");
        Assert.Equal((left, isHave, true, MUSIC_STATE.Fail, STORY_STATE.Defeat1), (save.life, save.isHaveStory, save.isBeforeFail, save.musicState, save.storyState));
        // 쉬움과 보통은 마지막 목숨을 잃어도 목숨 하나와 가득 찬 체력으로 남고, 그 밖에는 체력을 채우고 다음 도전으로
        Assert.Equal(isHave ? save.maxHp : 0, save.hp);
        // The story-over screen only appears when the last life was lost.
        Assert.Equal(life == 1, Object.FindObjectOfType<StoryGameOverEnd>() != null);
    }

    [Theory]
    [InlineData(STORY_DIFFICULT.Normal, 3, 2, true)]
    [InlineData(STORY_DIFFICULT.Normal, 1, 1, true)]
    [InlineData(STORY_DIFFICULT.Hell, 2, 1, false)]
    public void LeavingThePausedGameForTitleCostsALife(STORY_DIFFICULT difficult, int life, int left, bool isHave)
    {
        var generator = Play(difficult, s => s.life = life);
        // Acts as if Title was chosen from the pause menu. Normal with one life keeps the story at
        // one life, while Hell loses the story even with a life left.
        generator.OnCloseOption("goTitleStory");
        Assert.Equal((left, isHave), (save.life, save.isHaveStory));
    }

    [Fact]
    public void TheDrawOffersThreeDifferentCardsThatCanStillBeHad()
    {
        Load();
        story.NewSaveFile(STORY_DIFFICULT.Easy, true);
        // Tree at level 3 and Wakcho are held, and Snail at level 1 should be offered at level 2.
        save.haveCards = Cards((CARD.Tree, 3), (CARD.Snail, 1), (CARD.Wakcho, 1));
        var seen = new HashSet<CARD>();
        // 300 seeds, each giving one draw of three cards, checked for distinct ids and the right
        // levels.
        for (int seed = 0; seed < 300; seed++)
        {
            Random.InitState(seed);
            var cards = BundlePackage.resourceBundle.GetCardGacha();
            Assert.Equal(3, cards.Select(c => c.id).Distinct().Count());
            Assert.All(cards, c => Assert.Equal(c.id == CARD.Snail ? 2 : 1, c.level));
            seen.UnionWith(cards.Select(c => c.id));
        }
        // 최대 레벨의 카드, 가진 ?쓰지마세요 그럼, 체력이 가득할 때의 산펠레그리노는 나오지 않음
        Assert.Equal(Enum.GetValues<CARD>().Where(c => c > CARD.None && c <= CARD.Wakcho).Except(new[] { CARD.Tree, CARD.Wakcho, CARD.Water }).OrderBy(c => c), seen.OrderBy(c => c));
    }

    [Theory]
    [InlineData(CARD.Water, 125, 150, 5, 1)]
    [InlineData(CARD.Subscribe, 50, 150, 6, 1)]
    [InlineData(CARD.Bmw, 65, 165, 5, 1)]
    [InlineData(CARD.Snail, 50, 150, 5, 2)]
    [InlineData(CARD.Thief, 50, 150, 5, 2)]
    [InlineData(CARD.Drops, 50, 150, 5, 2)]
    [InlineData(CARD.Pop, 50, 150, 5, 1)]
    public void APickedCardGoesIntoTheSave(CARD card, int hp, int maxHp, int life, int snail)
    {
        // Starting from hp 50, Tree 3 and Snail 1: Water gives 125, Subscribe raises life to 6,
        // Bmw raises both hp and max hp by 15, and Snail, Thief and Drops each leave Snail at
        // level 2.
        Load();
        story.NewSaveFile(STORY_DIFFICULT.Easy, true);
        save.hp = 50;
        save.haveCards = Cards((CARD.Tree, 3), (CARD.Snail, 1));
        bool isEnd = false;
        // The selector reports the end of selection through this static callback; Load resets it
        // to null.
        CardSelector.onEndSelect = () => isEnd = true;
        SceneManager.LoadScene("SelectCard", LoadSceneMode.Additive);
        Engine.Frame();
        // 첫 칸에 그 카드가 오도록 뽑기를 맞춘 뒤, 첫 칸을 고름
        Random.InitState(Seed(_ => BundlePackage.resourceBundle.GetCardGacha()[0].id == card, true));
        Run("wait 0.6\nReturn\nwait 0.1");
        Assert.True(isEnd);
        Assert.Equal((hp, maxHp, life, snail), (save.hp, save.maxHp, save.life, save.haveCards.Single(c => c.id == CARD.Snail).level));
        // Only Bmw adds a third card entry; every other pick leaves the two held cards.
        Assert.Equal(card == CARD.Bmw ? 3 : 2, save.haveCards.Count);
    }

    [Fact]
    public void GomemDrawsAgainWithoutUsingThePick()
    {
        Load();
        story.NewSaveFile(STORY_DIFFICULT.Easy, true);
        bool isEnd = false;
        CardSelector.onEndSelect = () => isEnd = true;
        SceneManager.LoadScene("SelectCard", LoadSceneMode.Additive);
        Engine.Frame();
        // Seeds the draw so that Gomem lands in the first slot, the one Return picks.
        Random.InitState(Seed(_ => BundlePackage.resourceBundle.GetCardGacha()[0].id == CARD.Gomem, true));
        Run("wait 0.6");
        var selector = Object.FindObjectOfType<CardSelector>();
        // Keeps the drawn array so the test can check that picking Gomem replaces it.
        var drawn = Get<Card[]>(selector, "gachaCards");
        Run("Return\nwait 0.1");
        // Gomem draws again without ending the selection or adding a card, so the new Easy save
        // still has only its two starting cards.
        Assert.False(isEnd);
        Assert.NotSame(drawn, Get<Card[]>(selector, "gachaCards"));
        Assert.Equal(2, save.haveCards.Count);
    }

    /// <summary>이 게임 폴더로 같은 프로세스에서 게임을 시작해 Title 까지(패치 확인, 곡과 저장 파일의 로드) 돌린다.</summary>
    private void Load()
    {
        // Clears engine state, open windows and the card callback left over from the previous run.
        Engine.Reset();
        Windows.openWindows.Clear();
        CardSelector.onEndSelect = null;
        // Marks the three tutorials as seen so none of them interrupts the scripted input.
        File.WriteAllText(Path.Combine(game.Folder, "PlayerPrefs.json"), "{\"Tutorial_TimmingEntry\":1,\"Tutorial_Story\":1,\"Tutorial_Boss\":1}");
        // Points the patch host at the shared local song server so the patch check stays in this
        // test setup.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "patchserver.example=" + Songs.Shared.address);
        Application.dataPath = game.Data;
        Paths.rootMusicPath = Application.dataPath + "/Music";
        // Boots from the DataLoad scene; reaching versionText means the Title screen is up.
        Program.Start(game.Data, "DataLoad");
        Run("until versionText");
    }

    /// <summary>그 난이도의 새 스토리를 고친 저장으로 스토리 화면에서 곡을 고르고, 카드가 쓰인 뒤(노래가 나오기 전)의 스토리 게임을 돌려준다.</summary>
    private StoryGenerator Play(STORY_DIFFICULT difficult, Action<StorySaveData> edit)
    {
        Load();
        story.NewSaveFile(difficult, true);
        (save.storyLevel, save.isReadStory) = (0, true);
        edit(save);
        User.Instance.isStoryMode = true;
        SceneManager.LoadScene("StoryMain");
        // Waits for the card hint, starts the song, and stops once the song title is shown; the
        // final 1.5 seconds covers the cards being applied.
        Run("wait 0.1\nuntil Tab : 카드 보기\nwait 2\nReturn\nuntil musicNameText\nwait 1.5");
        return Object.FindObjectOfType<StoryGenerator>();
    }

    /// <summary>입력 줄들을 README 의 뜻대로 돌린다.</summary>
    private static void Run(string script)
    {
        // Engine.Execute handles one line and returns a frame count, which is then stepped one
        // Engine.Frame at a time; a count of zero or less runs no frames.
        foreach (var line in script.Split('\n'))
            for (int frames = Engine.Execute(line); frames > 0; frames--)
                Engine.Frame();
    }

    private static T Get<T>(object target, string field) => Scenes.Get<T>(target, field);

    private static List<HaveCard> Cards(params (CARD id, int level)[] cards)
    {
        // Each id and level becomes a held card built from the resource bundle's card data.
        return cards.Select(c => new HaveCard(BundlePackage.resourceBundle.GetCard(c.id, c.level))).ToList();
    }

    /// <summary>그 조건을 맞추는 첫 씨앗(조건은 Random.value 하나, 또는 씨앗을 넣은 뒤의 뽑기).</summary>
    private static int Seed(Func<float, bool> match, bool isDraw = false)
    {
        // Returns the first seed from 0 upward that matches, and keeps searching until one does.
        // With isDraw the predicate receives 0 and does its own drawing.
        for (int seed = 0; ; seed++)
        {
            Random.InitState(seed);
            if (match(isDraw ? 0 : Random.value)) return seed;
        }
    }
}
