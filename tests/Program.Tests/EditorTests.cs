/*
 * Drives the real game as a separate process through Game.Run, feeding it a script of wait, type,
 * click, drag, key and screen commands, then checks the screen dumps in the returned text and the
 * encrypted files left in the game's Music folder. Open and Ctrl build the pieces that recur:
 * choosing a song in the picker that the Editor scene shows first, and a Control shortcut followed
 * by a wait. Chart reads a saved chart back through CryptManager and JsonUtility, so tests can
 * compare notes before and after an edit. Each test takes its own game folder from
 * Songs.Shared.NewGame and disposes it at the end.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>채보 에디터(--scene Editor)와 SheetCutter: 곡 열기, 쓰기, 저장, 채보 열기, 재생, 자르기.</summary>
public class EditorTests
{
    // 처음 뜨는 곡 고르기 창에서 그 곡을 연다.
    internal static string Open(string song) => "wait 1\ntype inputField " + song + "\nReturn\nwait 1\n";

    /// <summary>
    /// Used for the editor's Control shortcuts (N, O, S, E, Q in these tests); the 0.5 s wait gives
    /// the shortcut's window or popup time to appear before the next command.
    /// </summary>
    private static string Ctrl(string key) => "hold LeftControl 0.1\n" + key + "\nwait 0.5\n";

    /// <summary>
    /// A chart is stored as CryptManager-encrypted JSON in a .txt file named after the chart inside
    /// its song folder; this undoes both layers.
    /// </summary>
    public static MusicSheet.SheetData Chart(Game game, string folder, string name) =>
        JsonUtility.FromJson<MusicSheet.SheetData>(CryptManager.Decrypt(File.ReadAllText(Path.Combine(game.Music, folder, name + ".txt"))));

    [Fact]
    public void PickerListsSongFoldersAndANewSongGetsItsInfo()
    {
        using var game = Songs.Shared.NewGame();
        // Aaa gets audio but no info, so choosing it must open the info window; NoAudio is a
        // folder without audio and must not be listed.
        game.AddSong("Aaa", null);
        Directory.CreateDirectory(Path.Combine(game.Music, "NoAudio"));
        // Order: choose Aaa, send the empty info form to get the title error, fill title and
        // artist with an empty BPM to get the BPM error, then fill BPM, length and a 3/4 meter;
        // Ctrl+Q reopens the info window to change the BPM to 150.
        string output = game.Run("wait 1\nscreen\ntype inputField Aaa\nclick ConfirmButton\nwait 1\nscreen\nReturn\nwait 0.5\nscreen\n"
            + "type titleText Aaa Song\ntype artistText Me\ntype bpmText \nReturn\nwait 0.5\nscreen\n"
            + "type bpmText 120\ntype timeText 8\ntype meterDropdown 3/4\nReturn\nwait 1\nscreen\n"
            + Ctrl("Q") + "type bpmText 150\nclick ApplyButton\nwait 0.5\nclick button0\nwait 1\nscreen", "Editor");

        Assert.Contains("Directory/panel/titleText: 편집할 노래를 선택해주세요", output);
        Assert.Contains("fileNameText: Aaa", output);
        Assert.Contains("fileNameText: Ine 1", output);
        Assert.DoesNotContain("fileNameText: NoAudio", output);
        Assert.Contains("MusicInfoWindow/panel/windowText: 기본 정보 입력: Aaa", output);
        Assert.Contains("Popup/messageText: 제목을 입력해주세요.", output);
        Assert.Contains("Popup/messageText: BPM을 입력해주세요.", output);
        Assert.Contains("Info/titleText: Aaa Song", output);
        Assert.Contains("Info/beatMeterText: 3/4", output);
        Assert.Contains("SystemPopup/messageText: 기본 정보를 성공적으로 변경했습니다.", output);
        Assert.Contains("Info/bpmText: 150", output);
        // The .info file must hold the 150 from the later change, not the 120 that was entered
        // first.
        var info = JsonUtility.FromJson<MusicInfo>(CryptManager.Decrypt(File.ReadAllText(Path.Combine(game.Music, "Aaa", "Aaa.info"))));
        Assert.Equal("Aaa Song", info.title);
        Assert.Equal(150, info.bpm);
        Assert.Equal(BEAT_METER.BEAT3, info.beatMeter);
    }

    [Fact]
    public void NotesArePlacedDrawnErasedAndCleared()
    {
        using var game = Songs.Shared.NewGame();
        // Ctrl+N starts a new file, and the Alt wheel steps set the beat snap shown as 1/4 below.
        string output = game.Run(Open("Ine 1") + Ctrl("N") + "hold LeftAlt 0.5\nwheel 1\nwait 0.1\nwheel 1\nwait 0.1\nwheel 1\nwait 0.2\n"
            + "click Lane2@Beat(Clone)/Line3\nwait 0.2\nclick Lane1@Beat(Clone)#2/Line1\nwait 0.2\n"
            + "drag Lane3@Beat(Clone)/Line2 Lane3@Beat(Clone)#2/Line2\nwait 0.3\nscreen\nrclick Note_24_1\nwait 0.5\nscreen\n"
            + Ctrl("E") + "screen", "Editor");

        Assert.Contains("SystemPopup/messageText: 파일을 새로 만들었습니다.", output);
        Assert.Contains("Info/beatSnapText: 1/4", output);
        // Splitting on the dump's first path makes the last three pieces the final three screens:
        // after drawing, after the right-click erase, and after Ctrl+E.
        string[] screens = output.Split("Editor/Background");
        string drawn = screens[^3], erased = screens[^2], cleared = screens[^1];
        // In each note's object name the last number matches the lane it was placed in.
        Assert.Contains("noteParent/Note_0_2/noteImage", drawn);
        Assert.Contains("noteParent/Note_24_1/noteImage", drawn);
        Assert.Contains("noteParent/LongNote_4_3/lineImage", drawn);
        Assert.Contains("Info/fileNameTxt: *Note Editor - 파일명 없음", drawn);
        // 단노트 둘과 500ms 롱노트(1 + 4틱)
        Assert.Contains("Info/comboCountText: 7", drawn);
        Assert.DoesNotContain("Note_24_1", erased);
        Assert.Contains("Info/comboCountText: 6", erased);
        Assert.DoesNotContain("noteParent/", cleared);
    }

    [Fact]
    public void SavedChartIsPlayedFromTheSongSelect()
    {
        using var game = Songs.Shared.NewGame();
        game.AddSong("Aaa", null);
        // The first Ctrl+S fails because the maker is empty and the second because there are no
        // notes; after two clicks the save dialog offers Aaa Messi; then mode Angel, level 3 and
        // Shift+Ctrl+S save under a new name, and the second such save asks to replace Aaa Angel.
        string edit = game.Run("wait 1\ntype inputField Aaa\nclick ConfirmButton\nwait 1\n"
            + "type titleText Aaa Song\ntype artistText Me\ntype bpmText 120\ntype timeText 8\nReturn\nwait 1\n"
            + Ctrl("S") + "screen\nReturn\nwait 0.5\ntype makerField Tester\n" + Ctrl("S") + "screen\nReturn\nwait 0.5\n"
            + "click Lane0@Beat(Clone)#3/Line0\nwait 0.2\nclick Lane1@Beat(Clone)#4/Line0\nwait 0.2\n"
            + Ctrl("S") + "screen\nReturn\nwait 0.5\n"
            + "type modeDrop Angel\ntype levelDrop 3\nhold LeftShift 0.1\n" + Ctrl("S") + "Return\nwait 0.5\n"
            + "hold LeftShift 0.1\n" + Ctrl("S") + "Return\nwait 0.5\nscreen\nclick button0\nwait 0.5\nscreen", "Editor");

        Assert.Contains("Popup/messageText: 저장 실패\\n제작자 이름이 비었습니다.", edit);
        Assert.Contains("Popup/messageText: 저장 실패\\n노트 정보가 없습니다.", edit);
        Assert.Contains("Directory/panel/inputField: Aaa Messi", edit);
        Assert.Contains("Popup/messageText: Aaa Angel이(가) 이미 있습니다.\\n바꾸시겠습니까?", edit);
        Assert.Contains("Info/fileNameTxt: Note Editor - Aaa Angel", edit);
        var messi = Chart(game, "Aaa", "Aaa Messi");
        Assert.Equal(("Tester", MODE.Messi, 2), (messi.maker, messi.mode, messi.notes.Length));
        var angel = Chart(game, "Aaa", "Aaa Angel");
        Assert.Equal((MODE.Angel, 3), (angel.mode, angel.level));

        // 다음 실행: 곡 선택의 맨 앞에 와서 그 채보로 게임이 돈다(1000ms, 0번 줄의 첫 노트가 내려온다).
        File.WriteAllText(Path.Combine(game.Folder, "PlayerPrefs.json"), "{\"Tutorial_TimmingEntry\":1,\"Tutorial_Normal\":1}");
        // This second run uses the same folder, so the charts saved by the editor run are what the
        // song select lists.
        string play = game.Run("until versionText\nwait 2\nReturn\nwait 1\nReturn\nuntil 현재 배속 : X\nwait 1.5\n"
            + "UpArrow\nUpArrow\nUpArrow\nwait 1\nscreen\nReturn\nuntil musicNameText\nwait 3.5\nscreen");
        Assert.Contains("MusicInfo/titleText: Aaa Song", play);
        Assert.Contains("GearEffecter/musicNameText: Aaa Song (Messi)", play);
        Assert.Contains("noteParent/Note_32_0/noteImage", play);
    }

    [Fact]
    public void OpenedChartComesBackWholeAndSavesTheSameNotes()
    {
        using var game = Songs.Shared.NewGame();
        // The chart is read before the run so its notes can be compared with what the editor
        // saves.
        var before = Chart(game, "Ine 1", "Ine 1 Wakgood");
        string output = game.Run(Open("Ine 1") + Ctrl("O") + "screen\ntype inputField Ine 1 Wakgood\nReturn\nwait 0.5\nscreen\n" + Ctrl("S") + "screen", "Editor");

        Assert.Contains("Directory/panel/titleText: 불러오기", output);
        Assert.Contains("fileNameText: Ine 1 Minsu", output);
        Assert.Contains("Info/fileNameTxt: Note Editor - Ine 1 Wakgood", output);
        Assert.Contains("Info/modeDrop/Label: Wakgood", output);
        // 단노트 열하나와 1000ms 롱노트 하나(1 + 8틱)
        Assert.Contains("Info/comboCountText: 20", output);
        Assert.Contains("SystemPopup/messageText: 파일 저장 완료", output);
        // Assert.Equal compares the two note arrays element by element, so opening and saving must
        // not move, drop or reorder any note.
        Assert.Equal(before.notes, Chart(game, "Ine 1", "Ine 1 Wakgood").notes);
    }

    [Fact]
    public void SpacePlaysAndPausesWheelAndSliderMoveKeysSetSpeedAndSnap()
    {
        using var game = Songs.Shared.NewGame();
        // Screens in order: playing, paused, after a slider click, playing by Space, after
        // Ctrl+Space, after the stop button, after wheeling over the gear, and after Alpha2 with
        // Control and Alt wheel steps.
        string output = game.Run(Open("Ine 1") + "click PlayButton\nwait 1\nscreen\nclick PlayButton\nwait 0.5\nscreen\nclick Slider\nwait 0.2\nscreen\n"
            + "Space\nwait 0.5\nscreen\nhold LeftControl 0.1\nSpace\nwait 0.3\nscreen\nSpace\nwait 0.5\nclick StopButton\nwait 0.3\nscreen\n"
            + "click Gear\nwheel 1\nwait 0.1\nwheel 1\nwait 0.1\nscreen\n"
            + "Alpha2\nwait 0.1\nhold LeftControl 0.1\nwheel 1\nwait 0.2\nhold LeftAlt 0.1\nwheel 1\nwait 0.2\nscreen", "Editor");

        // Skip(1) drops the text printed before the first dump, so screens[i] is the i-th screen
        // command.
        string[] screens = output.Split("Editor/Background").Skip(1).ToArray();
        Assert.Contains("Slider/PlayButton/Label: Pause", screens[0]);
        Assert.Contains("Slider/timeText: 00:01:0", screens[0]);
        Assert.Contains("Slider/PlayButton/Label: Play", screens[1]);
        // The whole timeText line of the paused screen must equal the one dumped while playing.
        Assert.Equal(Regex.Match(screens[0], "timeText: .*").Value, Regex.Match(screens[1], "timeText: .*").Value);
        Assert.Contains("Slider/timeText: 00:04:000", screens[2]);
        Assert.Contains("Slider/timeText: 00:04:5", screens[3]);
        // Ctrl+Space and the stop button must each return to 00:00:000 with the button reading
        // Play.
        foreach (var stopped in new[] { screens[4], screens[5] })
        {
            Assert.Contains("Slider/timeText: 00:00:000", stopped);
            Assert.Contains("Slider/PlayButton/Label: Play", stopped);
        }
        // Wheeling over the gear while stopped must move the time into the 240 to 259 ms range.
        Assert.Matches("Slider/timeText: 00:00:2[45]\\d", screens[6]);
        // Speed and snap must show in both the Info panel and the gear base.
        Assert.Contains("Info/speedText: 3.2", screens[7]);
        Assert.Contains("GearBase/speedText: x3.2", screens[7]);
        Assert.Contains("Info/beatSnapText: 1/2", screens[7]);
    }

    [Fact]
    public void SheetCutterCutsTheSpanOfEveryModeChart()
    {
        using var game = Songs.Shared.NewGame();
        var before = Chart(game, "Ine 2", "Ine 2 Angel");
        // The span from 1200 to 1500 ms, 300 ms long, is given as command-line arguments here, not
        // through Scenes.cut.
        string output = game.Run("wait 1\nscreen", "SheetCutter", "--cut", "Ine 2", "Ine 2", "1200", "1500");

        // 세 모드의 채보마다 1214, 1429ms 의 두 노트가 빠지고, Minsu 채보는 없다고 알린다.
        Assert.Equal(3, Regex.Matches(output, "노트 커팅 완료! : 2").Count);
        Assert.Contains("SystemPopup/messageText: 시트 일기 실패!", output);
        var after = Chart(game, "Ine 2", "Ine 2 Angel");
        // Note 0 lies before the span and stays; notes 1 and 2 fall inside it; every later head
        // moves back by 300 ms and starts at index 1 of the result.
        Assert.Equal(before.notes[0], after.notes[0]);
        Assert.Equal(before.notes.Skip(3).Select(n => n.headMilliSec - 300), after.notes.Skip(1).Select(n => n.headMilliSec));
    }
}
