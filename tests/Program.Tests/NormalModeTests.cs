/*
 * Drives the whole game through scripted input and checks what it prints. Game.Run takes
 * newline-separated key names, "wait" seconds, "until" text to wait for and "screen" dumps of the
 * UI tree, and returns everything as one string. Each test starts from Songs.Shared.NewGame, a
 * copy of the downloaded song folders. Asserts read that text, and some also read game.Prefs or
 * the decrypted save afterwards. ToFirst and ToFirstNote are concatenated so a test lands on the
 * first song of the list and stands just before its first note.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Lordetra.UserRecord;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>일반 모드: Title 의 Normal 부터 싱크 조절 룸, 곡 선택, 게임, 게임 오버, 일시정지, 오토, 결과.</summary>
public class NormalModeTests
{
    // 곡 선택(기본으로 고른 곡은 다섯째인 Jingburger Song 1)에서 맨 앞의 랜덤 다음 곡(Ine Song 1 또는 시험 곡)으로
    private const string ToFirst = Game.ToMain + "UpArrow\nUpArrow\nUpArrow\nwait 1\n";
    // 곡이 시작되는 화면을 보고 첫 노트(1000ms)까지 기다림
    private const string ToFirstNote = "Return\nuntil musicNameText\nwait 4.1\n";

    /// <summary>
    /// The only test here without Seen, because the sync room it checks is what a fresh save shows
    /// when Normal is first chosen.
    /// </summary>
    [Fact]
    public void TimingRoomComesFirstThenMain()
    {
        using var game = Songs.Shared.NewGame();
        // Each tutorial is awaited by its page path and then paged through with Return. In the
        // music sync step, three RightBracket and one LeftBracket net +2. In the note sync step,
        // one Equals and two Minus net -1. A screen dump is taken before each step is confirmed.
        string first = game.Run(Game.ToTitleMenu + "Return\nuntil MusicSync/Tutorial/Page0\nwait 1\nReturn\nwait 0.5\nReturn\nwait 0.5\nReturn\n"
            + "wait 1.35\nD\nRightBracket\nRightBracket\nRightBracket\nLeftBracket\nwait 0.2\nscreen\nReturn\nwait 0.3\nReturn\n"
            + "until NoteSync/Tutorial/Page0\nwait 1\nReturn\nwait 0.5\nReturn\nwait 0.5\nEquals\nMinus\nMinus\nwait 0.2\nscreen\nReturn\nwait 0.3\nReturn\n"
            + "until Demo/Tutorial/Page0\nwait 1\nReturn\nwait 0.5\nReturn\nwait 0.5\nReturn\nwait 0.3\nReturn\nuntil 현재 배속 : X");
        Assert.Contains("scene: Timming", first);
        Assert.Matches("offsetMilliText: .*현재 : [+-]?\\d+밀리초", first);
        Assert.Contains("MusicSync/NoteField/musicSyncText: 노래 싱크 : +2", first);
        Assert.Contains("NoteSync/NoteField/noteSyncText: 노트 싱크 : -1", first);
        Assert.Contains("scene: Main", first);
        // Reading both offsets back from Prefs as integers shows that the values were saved and
        // not only displayed.
        Assert.Equal(2, (int)game.Prefs["SYNC_OFFSET_VALUE"]);
        Assert.Equal(-1, (int)game.Prefs["NOTE_OFFSET_VALUE"]);

        // Prefs survive between Runs of the same Game, so choosing Normal again must skip the sync
        // room and open Main.
        string later = game.Run(Game.ToTitleMenu + "Return\nwait 3");
        Assert.DoesNotContain("scene: Timming", later);
        Assert.Contains("scene: Main", later);
    }

    /// <summary>
    /// The first dump shows the default list, with Random in the first bar and the fifth song
    /// picked. The last dump, taken after the key presses, must show the changed speed, category,
    /// song and mode.
    /// </summary>
    [Fact]
    public void SongSelectMovesAndRemembersTheLastSong()
    {
        using var game = Songs.Shared.NewGame().Seen();
        string output = game.Run(Game.ToMain + "screen\nDownArrow\nRightBracket\nRightBracket\nRightArrow\nAlpha2\nwait 1\nscreen\nReturn\nuntil scene: Game");
        Assert.Contains("barRect/Bar0/titleText: Random", output);
        Assert.Contains("MusicInfo/titleText: Jingburger Song 1", output);
        Assert.Contains("Categorys/Waktaverse/lockImage: [lock]", output);
        // Everything after the last speedText line belongs to the final dump, so values from the
        // first dump can't satisfy the assertions below.
        string after = output.Substring(output.LastIndexOf("Main/MainMusicLister/speedText"));
        Assert.Contains("speedText: 현재 배속 : X3.1", after);
        Assert.Contains("Categorys/Wakgood/toggle/Checkmark: [on]", after);
        Assert.Contains("MusicInfo/titleText: Only You", after);
        Assert.Contains("MusicInfo/infoBpmText: 130", after);
        Assert.Contains("MusicInfo/infoHighScoreText: 0", after);
        Assert.Contains("MusicInfo/Angel/onSpriteRenderer: [mode1_on]", after);
        Assert.Equal(4, Regex.Matches(after, "normalLevel/Level\\d+/Checkmark").Count);
        Assert.Equal(3.1, (double)game.Prefs["USER_SPEED"], 3);

        // A fresh Run that re-enters song select must restore the category, song and mode chosen
        // in the previous Run.
        string next = game.Run(Game.ToMain + "screen");
        Assert.Contains("Categorys/Wakgood/toggle/Checkmark: [on]", next);
        Assert.Contains("MusicInfo/titleText: Only You", next);
        Assert.Contains("MusicInfo/Angel/onSpriteRenderer: [mode1_on]", next);
    }

    /// <summary>
    /// RightArrow changes the mode of the default song before Return. The loading panel and the
    /// game banner must both name that mode, and the note objects must come from that mode's chart.
    /// </summary>
    [Fact]
    public void ReturnLoadsTheChartOfTheMode()
    {
        using var game = Songs.Shared.NewGame().Seen();
        string output = game.Run(Game.ToMain + "RightArrow\nwait 0.5\nReturn\nwait 0.6\nscreen\nuntil musicNameText\nwait 3\nscreen");
        Assert.Contains("MainLoading/LoadingPanel/titleText: Jingburger Song 1", output);
        Assert.Contains("MainLoading/LoadingPanel/Mode1: Angel", output);
        Assert.Contains("scene: Game", output);
        Assert.Contains("GearEffecter/musicNameText: Jingburger Song 1 (Angel)", output);
        // Angel 채보의 첫 노트: 1000ms(128 bpm 한 마디의 64분의 34), 0번 줄
        Assert.Contains("noteParent/Note_34_0/noteImage", output);
    }

    /// <summary>
    /// ToFirstNote ends 4.1 s after the song screen appears, so D lands on the 1000 ms note. Gaps
    /// of 0.2333 s aim K and J at the 1250 and 1500 ms notes.
    /// </summary>
    [Fact]
    public void KeysOnTheNotesTimesArePerfectAndUnpressedNotesMiss()
    {
        using var game = Songs.Shared.NewGame().Seen();
        // Ine Song 1 Messi: 1000ms D, 1250ms K, 1500ms J, 1750ms F(누르지 않음), 2000ms 부터 D 롱노트
        string output = game.Run(ToFirst + ToFirstNote + "D\nwait 0.2333\nK\nwait 0.2333\nJ\nwait 0.1\nscreen\nwait 0.4\nscreen");
        // The text before the last hpImage holds the dump taken 0.1 s after the third hit. The
        // rest holds the dump taken 0.4 s later, after the unpressed 1750 ms note has gone by as a
        // miss.
        int last = output.LastIndexOf("hpImage");
        string hits = output.Substring(0, last), missed = output.Substring(last);
        Assert.Contains("JudgeUI/judgeText: 레게노", hits);
        Assert.Contains("ComboUI/comboText: 3", hits);
        Assert.Contains("scoreText: 210000", hits);
        Assert.Contains("JudgeUI/judgeText: 응 아니야", missed);
        // One miss in this mode: 400 HP minus 20 leaves 380, which is 95%.
        Assert.Contains("hpImage: [hp] 95%", missed);
        Assert.DoesNotContain("ComboUI/comboText: 3", missed);
    }

    /// <summary>
    /// Three RightArrow steps pick the song's fourth mode. With no keys pressed, every note misses
    /// until HP runs out and GAME OVER appears.
    /// </summary>
    [Fact]
    public void GameOverWhenHpRunsOutIsRecordedAsAFail()
    {
        using var game = Songs.Shared.NewGame().Seen();
        // Ine Song 1 Minsu(16): 20 노트, 80 씩 13 번 놓치면 HP 1000 이 다한다.
        string output = game.Run(ToFirst + "RightArrow\nRightArrow\nRightArrow\nwait 0.5\nReturn\nuntil GAME OVER\nwait 4\nscreen");
        Assert.Contains("Game/GameOver/menuWindow/Retry/Selected: ▶", output);
        // The record is looked up by folder name, mode and false. One game over must count as one
        // fail and no clear.
        var high = game.Save<UserRecord>("USER_RECORD").GetHighScore("Ine 1", MODE.Minsu, false);
        Assert.Equal(1, high.failCount);
        Assert.Equal(0, high.clearCount);
        // Achievements are stored encrypted in Prefs. After decrypting, the FailMother entry must
        // show progress 1 after one failed play.
        var archive = JObject.Parse(CryptManager.Decrypt((string)game.Prefs["USER_ARCHIVEMENT"]));
        Assert.Equal(1, (int)archive["save"].First(a => (int)a["id"] == (int)ARCHIVEMENT.FailMother)["progress"]);
    }

    /// <summary>
    /// AddSong gives the first song three modes with four notes each. Each pass of play lets the
    /// first note go by, dumps the screen, pauses, takes the third menu entry back to song select
    /// and moves one mode right. Three passes therefore cover the three modes in order.
    /// </summary>
    [Fact]
    public void HpFallsByTheModesDamage()
    {
        using var game = Songs.Shared.NewGame().Seen();
        AddSong(game, 4, MODE.Messi, MODE.Angel, MODE.Wakgood);
        string play = ToFirstNote + "wait 0.3\nscreen\nEscape\nwait 0.5\nDownArrow\nDownArrow\nReturn\nuntil 현재 배속 : X\nwait 1.5\nRightArrow\nwait 0.5\n";
        // The expected percentages trace as 380/400 = 95%, 775/825 ≈ 93.9% shown as 94, and
        // 920/1000 = 92%.
        string output = game.Run(ToFirst + play + play + play);
        // 한 번 놓치면: Messi 400-20, Angel 825-50, Wakgood 1000-80
        Assert.Equal(new[] { "95", "94", "92" }, Regex.Matches(output, "hpImage: \\[hp\\] (\\d+)%").Select(m => m.Groups[1].Value));
    }

    /// <summary>
    /// One Run covers all three pause entries: Continue, Retry and Select. Each scene name appears
    /// exactly twice: Game from the first Return and from Retry, and Main from ToMain and from
    /// Select.
    /// </summary>
    [Fact]
    public void EscapePausesWithContinueRetryAndSelect()
    {
        using var game = Songs.Shared.NewGame().Seen();
        // The 3.5 s wait pauses before the first note. After Continue, dumps a second apart catch
        // each countdown value. "until judgeText" then waits for the first judgement, which is a
        // miss because no lane key is pressed.
        string output = game.Run(Game.ToMain + "Return\nuntil musicNameText\nwait 3.5\nEscape\nwait 0.5\nscreen\nReturn\nwait 0.5\nscreen\nwait 1\nscreen\nwait 1\nscreen\n"
            + "until judgeText\nscreen\nEscape\nwait 0.5\nDownArrow\nReturn\nwait 2\nEscape\nwait 0.5\nDownArrow\nDownArrow\nReturn\nwait 2");
        Assert.Contains("Option/Menu/Continue/Selected: ▶", output);
        Assert.Contains("Option/Menu/Retry/Label: Retry", output);
        Assert.Contains("Option/Menu/Select/Label: Select", output);
        Assert.Contains("timerText: 3", output);
        Assert.Contains("timerText: 2", output);
        Assert.Contains("timerText: 1", output);
        Assert.Contains("JudgeUI/judgeText: 응 아니야", output);
        Assert.Equal(2, Regex.Matches(output, "scene: Game").Count);
        Assert.Equal(2, Regex.Matches(output, "scene: Main").Count);
    }

    [Fact]
    public void AutoModePlaysItselfAndRecordsNoScore()
    {
        // Auto mode is set through the saved closet before the run. The game must judge notes on
        // its own, show the AUTO labels, and leave a zero score and no clear in the record.
        using var game = Songs.Shared.NewGame().Seen().Set("USER_CLOSET", new Closet { gameMode = GAMEMODE.AUTO });
        string output = game.Run(Game.ToMain + "screen\nReturn\nuntil musicNameText\nwait 5\nscreen\nuntil SCORE/panel/scoreText\nwait 1\nscreen");
        Assert.Contains("MusicInfo/autoModeFrame/Label: AUTO", output);
        Assert.Contains("autoModePanel/Label: AUTO PLAY", output);
        Assert.Contains("JudgeUI/judgeText: 레게노", output);
        Assert.Contains("Result/SCORE/panel/scoreText: 0", output);
        var high = game.Save<UserRecord>("USER_RECORD").GetHighScore("Jingburger 1", MODE.Messi, false);
        Assert.Equal(0, high.noteScore.score);
        Assert.Equal(0, high.clearCount);
    }

    /// <summary>
    /// D, F, J and K are pressed at the added song's four note times, matching lanes 0 to 3. All
    /// four are therefore perfect: 4 PERFECT, max combo 4, 100% and 350,000. Tab on the result
    /// opens the video popup, and Return confirms it, producing OpenURL with the song's url. The
    /// second Return goes back to song select, which must show the new high score and rank.
    /// </summary>
    [Fact]
    public void EndOfChartShowsTheResultAndKeepsTheRecord()
    {
        using var game = Songs.Shared.NewGame().Seen();
        AddSong(game, 4, MODE.Messi);
        string output = game.Run(ToFirst + ToFirstNote + "D\nwait 0.2333\nF\nwait 0.2333\nJ\nwait 0.2333\nK\n"
            + "until Enter : 곡 선택으로\nscreen\nTab\nwait 0.5\nscreen\nReturn\nwait 0.5\nReturn\nuntil 현재 배속 : X\nwait 1\nscreen");
        Assert.Contains("Result/PERFECT/panel/scoreText: 4", output);
        Assert.Contains("Result/MISS/panel/scoreText: 0", output);
        Assert.Contains("Result/MAXCOMBO/panel/scoreText: 4", output);
        Assert.Contains("Result/RATE/panel/scoreText: 100.00%", output);
        Assert.Contains("Result/SCORE/panel/scoreText: 350,000", output);
        Assert.Contains("Result/SCORE/newText/Label: NEW", output);
        Assert.Contains("Result/Rank/rankText: 리카게", output);
        Assert.Contains("Popup/messageText: 원본 영상을 볼까요?", output);
        Assert.Contains("OpenURL: https://example.com/aaa", output);
        Assert.Contains("MusicInfo/infoHighScoreText: 350,000", output);
        Assert.Contains("MusicInfo/rankImage: [rank_Kagae]", output);
        // Records are keyed by the folder name Aaa, not by the title Test Song. playCount becomes
        // 1 after the single play.
        var high = game.Save<UserRecord>("USER_RECORD").GetHighScore("Aaa", MODE.Messi, false);
        Assert.Equal(350000, high.noteScore.score);
        Assert.Equal(RANK.Kagae, high.rank);
        Assert.Equal(1, high.playCount);
    }

    /// <summary>싱크 조절 룸과 곡 선택의 튜토리얼을 이미 본 저장(과 그 밖의 저장 값).</summary>
    /// <summary>목록 맨 앞에 오는 시험 곡(Aaa): 1000ms 부터 250ms 마다 D F J K 를 차례로 치는 단노트.</summary>
    private static void AddSong(Game game, int count, params MODE[] modes)
    {
        // The url here is what the result popup opens. The 8 s length covers the four notes, which
        // end by 1750 ms.
        var info = new MusicInfo { title = "Test Song", artist = "Tester", bpm = 120, url = "https://example.com/aaa", time = 8 };
        // Every mode gets the same notes. Note i sits in lane i % 4 at 1000 + 250·i ms, with tail
        // equal to head. A count of 4 gives lanes 0 to 3 at 1000, 1250, 1500 and 1750 ms; a count
        // of 6 would wrap back to lanes 0 and 1.
        game.AddSong("Aaa", info, modes.Select(mode => new MusicSheet.SheetData
        {
            fileName = "Aaa " + mode, maker = "Tester", mode = mode, level = 1,
            notes = Enumerable.Range(0, count).Select(i => new NoteData { index = i % 4, headMilliSec = 1000 + 250 * i, tailMilliSec = 1000 + 250 * i }).ToArray(),
        }).ToArray());
    }
}
