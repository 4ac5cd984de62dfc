/*
 * Checks the rules the normal game relies on by calling game classes directly instead of running
 * the game. It covers judgement windows per game mode through the Probe subclass, long-note tick
 * counts, and scoring, combo, rank and high-score bookkeeping on Record objects built by Play.
 * These tests join the engine collection because they set shared static state such as
 * BundlePackage.closet and Music.Instance.
 */
using Lordetra.UserRecord;
using UnityEngine;
using Xunit;
using Record = Lordetra.UserRecord.Record;

/// <summary>일반 모드가 기대는 규칙: 모드마다의 판정 폭, 롱노트 틱, 점수와 정확도, 랭크, 기록.</summary>
[Collection("engine")]
public class NormalRuleTests
{
    private class Probe : Judgement
    {
        /// <summary>
        /// Lets a test call TryJudge for one note time and get back its judgement.
        /// </summary>
        public JUDGE At(double noteTime) => TryJudge(noteTime);
    }

    [Theory]
    [InlineData(GAMEMODE.OFF, 60, JUDGE.Perfect)]
    [InlineData(GAMEMODE.OFF, -80, JUDGE.Great)]
    [InlineData(GAMEMODE.OFF, 150, JUDGE.Bad)]
    [InlineData(GAMEMODE.OFF, 170, JUDGE.None)]
    [InlineData(GAMEMODE.PLUS, 60, JUDGE.Good)]
    [InlineData(GAMEMODE.PLUS, -100, JUDGE.Miss)]
    [InlineData(GAMEMODE.MINUS, 90, JUDGE.Perfect)]
    [InlineData(GAMEMODE.MINUS, 220, JUDGE.Miss)]
    public void JudgementWindowsWidenOrNarrowByGameMode(GAMEMODE mode, double late, JUDGE expected)
    {
        // Engine state is reset first, and the closet's gameMode is set before any judging, so the
        // windows come from the mode under test.
        Engine.Reset();
        BundlePackage.closet = new Closet { gameMode = mode };
        var probe = new GameObject("Probe").AddComponent<Probe>();
        var audio = probe.gameObject.AddComponent<AudioSource>();
        audio.clip = AudioClip.Create("Song", 44100 * 8, 1, 44100, false);
        Music.Instance.InitMusic(audio, null);
        Music.Instance.startDelayTime = 0;
        Engine.Frame();
        probe.Setup();

        // 노트 시각 2000ms 에서 late 만큼 늦게 누름(싱크는 노래 시각에 더해짐)
        audio.time = (float)((2000 + late + Music.SYNC_MILLISEC + User.SyncMilliSec) / 1000);
        Assert.Equal(expected, probe.At(2000));
    }

    [Fact]
    public void LongNoteTicksEveryQuarterBeat()
    {
        // One 1/64 of a 120 bpm bar is 31.25 ms, so a quarter beat is 125 ms. A 1000 ms long note
        // spans eight quarter beats and counts 9; 10 ms more gives 10.
        Music.Instance.notePerMilliSec = 60000d / 120 * 4 / 64;
        Assert.Equal(1, new NoteData { type = NOTE.Single, headMilliSec = 1000, tailMilliSec = 1000 }.ComboCount());
        Assert.Equal(9, new NoteData { type = NOTE.Long, headMilliSec = 1000, tailMilliSec = 2000 }.ComboCount());
        Assert.Equal(10, new NoteData { type = NOTE.Long, headMilliSec = 1000, tailMilliSec = 2010 }.ComboCount());
    }

    [Fact]
    public void ScoreAndRateWeighEachJudgement()
    {
        // P, G, D and M average to 52.5%, and 350,000 × 0.525 = 183,750. The final miss drops the
        // combo to 0 after a best of 3.
        var record = Play(JUDGE.Miss, "PGDM");
        Assert.Equal(52.5f, record.noteScore.rate, 2);
        Assert.Equal(183750, record.noteScore.score);
        Assert.Equal(0, record.Combo);
        Assert.Equal(3, record.noteScore.highCombo);
        Assert.Equal(350000, Play(JUDGE.Miss, "PPPP").noteScore.score);

        // 플러스 모드는 Bad 부터 콤보가 끊김
        Assert.Equal(0, Play(JUDGE.Bad, "PPPB").Combo);
        // The first argument of Play is the judgement that cuts the combo. With Miss, the same
        // final B keeps the combo at 4.
        Assert.Equal(4, Play(JUDGE.Miss, "PPPB").Combo);
    }

    [Theory]
    [InlineData("PPPP", RANK.Kagae)]
    [InlineData("PPPG", RANK.Bob)]
    [InlineData("PPPPPPPPPPPPPPPPPPPG", RANK.Hacker)]
    [InlineData("PPGG", RANK.Chicken)]
    [InlineData("PPPPPPGGGG", RANK.Pro)]
    [InlineData("PPDM", RANK.Noob)]
    public void RankFollowsTheRate(string judges, RANK rank)
    {
        // Each case is scored from its judgements, and the rank follows the resulting rate.
        // All-perfect gets the top rank; adding Greats, a Bad or a Miss lowers the rate and the
        // rank.
        Assert.Equal(rank, Play(JUDGE.Miss, judges).GetScoreBase().rank);
    }

    [Fact]
    public void RecordKeepsTheBestScoreAndCountsEveryPlay()
    {
        var high = new HighScoreData("Song", MODE.Messi, false);
        var fullCombo = Play(JUDGE.Miss, "GGGG").GetScoreBase();
        var better = Play(JUDGE.Miss, "PPPM").GetScoreBase();

        // A better score returns true. The all-Great run scores less, so it returns false but
        // still sets full combo. A failed empty ScoreBase returns false and only adds a fail.
        // Afterwards the best score and oldScore both hold the PPPM score, with two clears, one
        // fail and all three plays in beforeList.
        Assert.True(high.OnRecord(better, true));
        Assert.False(high.OnRecord(fullCombo, true));
        Assert.False(high.OnRecord(new ScoreBase(), false));

        Assert.Equal(better.noteScore.score, high.noteScore.score);
        Assert.Equal(better.noteScore.score, high.oldScore.noteScore.score);
        Assert.True(high.isFullCombo);
        Assert.Equal(2, high.clearCount);
        Assert.Equal(1, high.failCount);
        Assert.Equal(3, high.beforeList.Count);
    }

    /// <summary>P G D B M 로 적은 판정을 차례로 기록한다(모두 단노트).</summary>
    private static Record Play(JUDGE cutJudge, string judges)
    {
        var record = new Record(cutJudge, judges.Length, judges.Length);
        foreach (char c in judges)
        {
            // The letters P to M map to 0 to 4 by position and are cast to JUDGE. Any other letter
            // gives -1.
            var judge = (JUDGE)"PGDBM".IndexOf(c);
            record.AddJudge(judge, judge);
        }
        return record;
    }
}
