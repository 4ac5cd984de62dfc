/*
 * Tests the story mode from the outside by running the game on scripted key input against a fresh
 * game folder, then checking the printed screen dumps, scene loads and saved JSON. The script
 * constants and the New and Difficulty helpers build menu paths from the Title screen, NewStory
 * prepares a game that already has an Easy story, and Edit rewrites the saved story between runs.
 * The Player class keeps one game process running so a test can read what is on screen before
 * choosing its next input. It does this for the card pick, which depends on which cards were
 * drawn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>스토리 모드: 새 스토리, 스토리 화면, 스토리 게임과 보스, 클리어와 카드, 패배, 마지막 스테이지.</summary>
public class StoryTests
{
    // Title 의 Story 에서 새 스토리와 이어하기 창으로(스토리가 있으면 이어하기가 골라져 있음)
    private const string ToStoryMenu = Game.ToTitleMenu + "UpArrow\nReturn\nwait 0.5\n";
    /// <summary>
    /// Continue is already selected whenever a story exists, so Return opens it.
    /// </summary>
    private const string Continue = ToStoryMenu + "Return\n";
    // 조작판이 보이고 입력이 풀리면 곡을 시작
    private const string Start = "until Tab : 카드 보기\nwait 2\nReturn\nuntil musicNameText\n";

    [Theory]
    [InlineData(STORY_DIFFICULT.Easy, 5, 150)]
    [InlineData(STORY_DIFFICULT.Normal, 3, 100)]
    [InlineData(STORY_DIFFICULT.Hard, 2, 80)]
    [InlineData(STORY_DIFFICULT.Hell, 1, 50)]
    public void NewStoryIsSavedAndContinueOpensItsLevel(STORY_DIFFICULT difficult, int life, int hp)
    {
        using var game = Songs.Shared.NewGame().Seen();
        // 스토리가 없으면 이어하기는 잠겨 있다
        string first = game.Run(ToStoryMenu + "DownArrow\nReturn\nwait 1\nscreen\nUpArrow\n" + Difficulty(difficult) + "until textPointer/Label\nscreen");
        Assert.Contains("MenuPanel2/Continue/Selected: ▶", first);
        // Exactly one load of StoryMain, so the keypress on the locked entry opened nothing.
        Assert.Single(Regex.Matches(first, "scene: StoryMain"));
        Assert.Contains("StoryTalker(Clone)/textAnim/text: 이세계 아이돌이 노래 대결을 걸어 왔다.\\n리듬으로 이겨 보자!", first);
        var save = game.Save<StorySaveData>("USER_STORY");
        Assert.True(save.isHaveStory);
        // A new story starts at level -1, with life and full hp set per difficulty (Easy 5 and
        // 150, Hell 1 and 50).
        Assert.Equal((difficult, -1, life, hp, hp), (save.difficult, save.storyLevel, save.life, save.hp, save.maxHp));
        // Only Easy starts with cards, Tree and Snail.
        Assert.Equal(difficult == STORY_DIFFICULT.Easy ? new[] { CARD.Tree, CARD.Snail } : new CARD[0], save.haveCards.Select(c => c.id));
        Assert.Equal(4, save.stages.Take(4).Select(s => s.category).Distinct().Count());
        Assert.Equal((STORY_CATEGORY.ISEDOL, STORY_CATEGORY.WAKGOOD), (save.stages[4].category, save.stages[5].category));

        Edit(game, s => (s.storyLevel, s.isReadStory) = (4, true));
        string proceed = game.Run(Continue + "until stageText\nscreen");
        // Level 4 is stage 4 / 3 = 1, and the shown number is the level plus one.
        Assert.Contains($"stageText: Level 5 - {save.stages[1].category.ToKorea()}", proceed);

        // 있는 스토리 위에 새로 시작하면 먼저 묻는다
        string again = game.Run(New(STORY_DIFFICULT.Easy, true) + "wait 0.5\nscreen\nReturn\nuntil textPointer/Label");
        // Starting over an existing story shows a warning first; Return confirms it, and the save
        // is replaced with a fresh Easy story.
        Assert.Contains("Popup/messageText: <size=40>경고</size>\\n기존 플레이 데이터가 있습니다.", again);
        var renewed = game.Save<StorySaveData>("USER_STORY");
        Assert.Equal((STORY_DIFFICULT.Easy, -1, 5), (renewed.difficult, renewed.storyLevel, renewed.life));
    }

    [Fact]
    public void StoryMainTalksShowsTheStageAndPlaysItsSong()
    {
        using var game = Songs.Shared.NewGame().Seen();
        string output = game.Run(New(STORY_DIFFICULT.Easy, false) + "until textPointer/Label\nscreen\nReturn\nuntil textPointer/Label\nscreen\nReturn\n"
            + "until StageFlower\nwait 3\nscreen\nuntil textPointer/Label\nhold Escape 1.5\nuntil StoryTutorial/Page0\nscreen\nwait 1\nReturn\nwait 0.5\nReturn\nwait 0.5\nReturn\n"
            + "wait 1.5\nscreen\nhold Tab 0.5\nwait 0.2\nscreen\nwait 0.5\nAlpha2\nwait 0.2\nscreen\nReturn\nuntil musicNameText\nscreen");
        var stage = game.Save<StorySaveData>("USER_STORY").stages[0];
        string member = stage.category.ToKorea();
        Assert.Contains("StoryTalker(Clone)/nameText: 우왁굳", output);
        Assert.Contains("StoryTalker(Clone)/textAnim/text: 우리가 도와줄게!", output);
        Assert.Contains("StageFlower(Clone)/nextText: NEXT STAGE", output);
        // The stage screen shows four question marks, one for each member stage not yet revealed.
        Assert.Equal(4, Regex.Matches(output, "StageFlower\\(Clone\\)/Stage\\d/queastionImage: \\[question\\]").Count);
        Assert.Contains("StoryTutorial/Page0: 스토리 모드입니다.", output);
        // Once the tutorial appears, the talk's next-pointer is no longer shown.
        Assert.DoesNotContain("StoryTalker(Clone)/textPointer/Label: ▼", output.Substring(output.IndexOf("StoryTutorial/Page0")));

        // Everything after the last tutorial page belongs to the story screen and the start of the
        // song.
        string main = output.Substring(output.LastIndexOf("StoryTutorial/Page0"));
        Assert.Contains($"talkAnim/text: {member}의 첫 번째 곡입니다.", main);
        Assert.Contains($"stageText: Level 1 - {member} (쉬움)", main);
        Assert.Contains("StoryLife/hpText: 150/150", main);
        Assert.Contains("StoryLife/Life5/enable: [life]", main);
        Assert.Contains("MusicInfo/infoMissionText: 곡 완주하기", main);
        Assert.Contains("MusicInfo/infoBossSkillText: 알 수 없음", main);
        Assert.Contains("CardPanel/Card(Clone)/nameText: 참나무", main);
        Assert.Contains("CardPanel/Card(Clone)/nameText: 깜찍이", main);
        Assert.Contains("speedText: 현재 배속 : X3.1", main);
        Assert.Contains("scene: StoryGame", main);
        // The shown title is the root name with each space widened to " Song ", plus the first
        // Easy song's mode.
        Assert.Contains($"GearEffecter/musicNameText: {stage.readyList[0].Replace(" ", " Song ")} (Messi)", main);
    }

    [Fact]
    public void StoryGameCarriesHpAndTheBossUsesItsSkill()
    {
        using var game = NewStory();
        Edit(game, s =>
        {
            // Puts INE in stage 0. If INE already had a later slot, the old stage 0 moves there so
            // the four categories stay distinct.
            int ine = Array.FindIndex(s.stages, stage => stage.category == STORY_CATEGORY.INE);
            if (ine > 0) s.stages[ine] = s.stages[0];
            s.stages[0] = new Stage(STORY_CATEGORY.INE, "Ine 1", "Ine 2", "Ine 3");
            (s.storyLevel, s.isReadStory, s.hp) = (2, true, 100);
            s.haveCards = new() { new HaveCard { name = "치즐도구", id = CARD.Tool, level = 1, maxLevel = 3 } };
        });
        string output = game.Run(Continue + "until Tab : 카드 보기\nwait 1\nscreen\nwait 1\nReturn\nuntil musicNameText\nscreen\nwait 1.5\nscreen\nuntil 현재 체력 절반 감소!!\nscreen\nuntil [hp] 23%\nscreen");
        Assert.Contains("MusicInfo/infoBossSkillText: 현재 체력을 절반으로 만든다.", output);
        Assert.Contains("SystemPopup/messageText: <size=150%>BOSS STAGE</size>", output);
        // 저장된 체력 100/150, 보스가 절반(50)으로, 놓친 노트 다섯이 치즐도구로 4-1 씩: 35/150
        Assert.Matches("(?s)hpImage: \\[hp\\] 67%.*hpImage: \\[hp\\] 33%.*BossSkill/bossImage: \\[i01\\].*hpImage: \\[hp\\] 23%", output);
        Assert.Contains("CardActivator/CardPanel0/nameText: 치즐도구", output);
        Assert.DoesNotContain("not seen", output);
    }

    [Fact]
    public void AClearGivesAPickedCardAndTheNextSong()
    {
        using var game = NewStory();
        Edit(game, s => (s.storyLevel, s.isReadStory) = (0, true));
        // Player keeps the game running, because the card to pick is only known once the drawn
        // names have been read from the screen.
        using var player = new Player(game);
        // Plays the first song, confirms the win talk, and stops once the card-select help
        // appears.
        string cards = player.Send(Continue + Start + "until textPointer/Label\nscreen\nReturn\nuntil SelectCard/Help\nwait 1\nscreen", "SelectCard/Help");
        Assert.Contains("StoryTalker(Clone)/textAnim/text: 첫 번째 곡은 당신의 승리!", cards);
        var names = Regex.Matches(cards, "SelectCard/Card\\d/nameText: (.*)").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(3, names.Distinct().Count());
        // 고멤무스메(다시 뽑기)가 아닌 첫 카드를 고름
        int pick = Array.FindIndex(names, n => n != "고멤무스메");
        // Moves right pick times, picks, confirms, and waits for the next stage's card hint.
        string output = player.Finish(string.Concat(Enumerable.Repeat("RightArrow\nwait 0.2\n", pick)) + "Return\nuntil submitPanel/Label\nwait 0.5\nReturn\nuntil Tab : 카드 보기\nscreen");
        Assert.Contains("scene unloaded: SelectCard", output);
        Assert.Contains("stageText: Level 2 - ", output);

        var save = game.Save<StorySaveData>("USER_STORY");
        Assert.Equal(1, save.storyLevel);
        var have = save.haveCards.ToDictionary(c => c.name, c => c.level);
        switch (names[pick])
        {
            // Each case checks the picked card's effect: Subscribe adds a life, 튀어오르기 adds no
            // card, 돚거 and !드롭스 raise the level total to 3 and 4, Tree and Snail go up to level 2,
            // and any other card joins at level 1.
            case "구독": Assert.Equal(6, save.life); break;
            case "튀어오르기": Assert.Equal(2, have.Count); break;
            case "돚거": Assert.Equal(3, have.Values.Sum()); break;
            case "!드롭스": Assert.Equal(4, have.Values.Sum()); break;
            case "참나무": case "깜찍이": Assert.Equal(2, have[names[pick]]); break;
            default: Assert.Equal(1, have[names[pick]]); break;
        }
    }

    [Fact]
    public void DefeatTakesALifeAndTheLastLifeEndsTheStory()
    {
        using var game = NewStory();
        // hp 4 and no cards, so Easy's damage of 4 ends the first song on the first miss.
        Edit(game, s => (s.storyLevel, s.isReadStory, s.hp, s.haveCards) = (0, true, 4, new()));
        // 패배: 목숨 하나와 패배 대사, 스토리 화면. 다시 시작해 일시정지의 Title 로 나가면 목숨이 또 하나 준다
        string output = game.Run(Continue + Start + "until textPointer/Label\nscreen\nReturn\nuntil 스토리로\nscreen\nReturn\nuntil Tab : 카드 보기\nwait 0.5\nscreen\n"
            + "wait 2\nReturn\nuntil musicNameText\nwait 1\nEscape\nwait 0.5\nDownArrow\nwait 0.2\nscreen\nReturn\nuntil versionText");
        var stage = game.Save<StorySaveData>("USER_STORY").stages[0];
        Assert.Contains($"StoryTalker(Clone)/textAnim/text: 첫 번째 곡은 {stage.category.ToKorea()}의 승리!", output);
        Assert.Contains("StoryGame/GameOver/menuWindow/Label: Enter : 스토리로", output);
        Assert.Contains("StoryLife/Life5/disable: [life_empty]", output);
        Assert.Contains("StoryLife/hpText: 150/150", output);
        Assert.Contains("Option/Menu/Title/Selected: ▶", output);
        var save = game.Save<StorySaveData>("USER_STORY");
        // Easy's 5 lives lose one for the defeat and one for leaving the paused game: 3.
        Assert.Equal((3, true, true), (save.life, save.isBeforeFail, save.isHaveStory));

        // 어려움의 마지막 목숨: 스토리 실패 화면, 그리고 Title(스토리는 지워짐)
        Edit(game, s => (s.difficult, s.life, s.hp) = (STORY_DIFFICULT.Hard, 1, 4));
        // Hard's last life shows the story-over screen and returns to Title. The script then
        // reopens the story menu, and only one StoryMain load is allowed in the output.
        string over = game.Run(Continue + Start + "until textPointer/Label\nReturn\nuntil 아아아아아아아아아아아!!!\nwait 3\nscreen\nReturn\nuntil versionText\nwait 3\nReturn\nwait 1\nUpArrow\nReturn\nwait 0.5\nDownArrow\nReturn\nwait 1\nscreen");
        Assert.Contains("storyOverPanel/failPanel/Label: STORY OVER", over);
        Assert.Contains("storyOverPanel/submitPanel/Label: Enter : 타이틀로", over);
        Assert.Contains("MenuPanel2/Continue/Selected: ▶", over);
        Assert.Single(Regex.Matches(over, "scene: StoryMain"));
        save = game.Save<StorySaveData>("USER_STORY");
        Assert.Equal((0, false), (save.life, save.isHaveStory));
    }

    [Fact]
    public void TheLastStagesEndWithCreditsTheHiddenStageAndFinalEnd()
    {
        using var game = NewStory();
        Edit(game, s => s.storyLevel = 12);
        // From level 12 the script plays the Isedol stage through the credits, then the hidden
        // stage, then the final talk and THE END, ending on Title.
        string output = game.Run(Continue + "until StageFlower\nwait 4\nscreen\nuntil textPointer/Label\nReturn\nuntil Tab : 카드 보기\nscreen\n" + Start
            + "until textPointer/Label\nscreen\nReturn\nuntil submitPanel/Label\nwait 0.5\nReturn\n"
            + "until textPointer/Label\nscreen\nReturn\nuntil confirmButton\nscreen\nReturn\nuntil NEXT STAGE?\nscreen\nuntil textPointer/Label\nReturn\n"
            + "until Tab : 카드 보기\nscreen\nwait 2\nReturn\nuntil musicNameText\nscreen\nuntil textPointer/Label\nscreen\nReturn\nuntil submitPanel/Label\nwait 0.5\nReturn\n"
            + "until textPointer/Label\nscreen\nReturn\nuntil THE END\nscreen\nuntil versionText");
        // The four member images on the stage screen all match the pattern f.02.
        Assert.Equal(4, Regex.Matches(output, "StageFlower\\(Clone\\)/Stage\\d/memberImage: \\[f.02\\]").Count);
        Assert.Contains("stageText: Final - 이세돌 (쉬움)", output);
        // No card selection follows the Isedol stage.
        Assert.DoesNotContain("scene: SelectCard", output);
        Assert.Contains("StoryTalker(Clone)/textAnim/text: 이세돌을 모두 이겼습니다!", output);
        Assert.Contains("EndingCredit(Clone)/textRect/creditText: DALTENIA\\n\\nTHANK YOU FOR PLAYING", output);
        Assert.Contains("StageFlower(Clone)/Hidden/queastionImage: [question]", output);
        Assert.Contains("stageText: Level ??? (쉬움)", output);
        Assert.Contains("MusicInfo/infoBossSkillText: 팬치가 무언가를 준비중입니다. 데미지 50% 감소", output);
        Assert.Contains("GearEffecter/musicNameText: Only You (Minsu)", output);
        Assert.Contains("StoryTalker(Clone)/textAnim/text: 신을 이겼다!", output);
        Assert.Contains("StoryTalker(Clone)/textAnim/text: 이야기의 끝입니다.", output);
        Assert.Contains("FinalEnd/Label: THE END", output);
        // The last two scene loads are FinalEnd and then Title.
        Assert.Equal(new[] { "FinalEnd", "Title" }, Regex.Matches(output, "scene: (\\w+)").Select(m => m.Groups[1].Value).TakeLast(2));
        Assert.DoesNotContain("Exception", output);
        var save = game.Save<StorySaveData>("USER_STORY");
        // After the final end the level is 16, the story is gone, and the Easy clear count is 1.
        Assert.Equal((16, false), (save.storyLevel, save.isHaveStory));
        Assert.Equal(1, game.Save<UserRecord>("USER_RECORD").storyClearCount[(int)STORY_DIFFICULT.Easy]);
    }

    /// <summary>Title 에서 그 난이도의 새 스토리를 고른다(있는 스토리 위라면 묻는 창이 뜬다).</summary>
    private static string New(STORY_DIFFICULT difficult, bool isExist) => ToStoryMenu + (isExist ? "UpArrow\n" : string.Empty) + Difficulty(difficult);

    /// <summary>새 스토리를 누르고 난이도 창에서 그 난이도를 고른다.</summary>
    private static string Difficulty(STORY_DIFFICULT difficult) => "Return\nwait 0.5\n" + string.Concat(Enumerable.Repeat("DownArrow\n", (int)difficult)) + "Return\n";

    /// <summary>Title 에서 만든 쉬움 스토리가 있고, 튜토리얼은 모두 본 게임.</summary>
    private static Game NewStory()
    {
        var game = Songs.Shared.NewGame().Seen();
        // Stops at the first talk; the new Easy story is saved by then.
        game.Run(New(STORY_DIFFICULT.Easy, false) + "until textPointer/Label");
        return game.Seen("Story", "Boss");
    }

    /// <summary>스토리 저장을 게임의 클래스로 읽어 고친 뒤 다시 저장한다.</summary>
    private static void Edit(Game game, Action<StorySaveData> edit)
    {
        var save = game.Save<StorySaveData>("USER_STORY");
        edit(save);
        // Writes back under the same key, so the next Run starts from the edited story.
        game.Set("USER_STORY", save);
    }

    /// <summary>화면을 보고 다음 입력을 고르는 플레이어: 게임을 띄워 둔 채 입력 줄을 보낸다.</summary>
    private sealed class Player : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public Player(Game game)
        {
            // Runs Program.dll under dotnet with the game's data folder, with all three standard
            // streams redirected.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = game.Folder };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Program.dll"), "--data", game.Data }) start.ArgumentList.Add(arg);
            // Maps the patch host to this game's server, as Load does for in-process runs.
            start.Environment["UNITY_HOSTS"] = "patchserver.example=" + game.Server;
            process = Process.Start(start);
            // The output and error handlers run on other threads, so every append and read goes
            // through the same lock.
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>줄들을 보내고 그 글이 나올 때까지(최대 3분) 기다려, 그때까지 나온 글을 돌려준다.</summary>
        public string Send(string script, string seen)
        {
            // Flushing sends the lines right away while the process keeps running.
            process.StandardInput.Write(script + "\n");
            process.StandardInput.Flush();
            // Polls every 50 ms for up to 3 minutes. The returned text is all output so far, not
            // just the output since the last call.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromMinutes(3); Thread.Sleep(50))
                lock (output)
                    if (output.ToString().Contains(seen)) return output.ToString();
            throw new TimeoutException(output.ToString());
        }

        /// <summary>마지막 줄들을 보내고 입력을 닫아, 게임이 끝난 뒤 모든 글을 돌려준다.</summary>
        public string Finish(string script)
        {
            process.StandardInput.Write(script + "\n");
            // Closing standard input tells the game there is no more input, so it can run to its
            // end.
            process.StandardInput.Close();
            // 180000 ms is the same 3-minute limit that Send uses.
            if (!process.WaitForExit(180000)) throw new TimeoutException(output.ToString());
            // The parameterless WaitForExit also waits for the asynchronous output handlers to
            // finish, so the last lines are in the buffer.
            process.WaitForExit();
            lock (output) return output.ToString();
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree if a test stopped before the game exited.
            if (!process.HasExited) process.Kill(true);
            process.Dispose();
        }
    }
}
