/*
 * Runs the editor and the sheet cutter inside the test process, through Program.Start and
 * Engine.Run, and does not start a child process, so NewData first resets the static engine state
 * before each test. Tests either drive the Editor scene with a script of input commands and then
 * read EditGenerator.Instance's bundle, or call rule methods such as
 * EditBeatBarLine.SetPreviewPosition and NoteData.ComboCount directly. The "engine" collection
 * makes xUnit run these tests one at a time, so two tests never share the statics at once. Sheets
 * are built with MusicSheet and Save before the scene starts, and the cutter's result is read back
 * with MusicSheet.Load.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>에디터가 기대는 규칙: 놓인 노트의 스냅과 레인, 단노트와 롱노트, 콤보 수, SheetCutter 의 자르기와 당기기.</summary>
[Collection("engine")]
public class EditorRuleTests
{

    /// <summary>그 곡들을 가진 새 데이터 폴더(같은 프로세스의 정적 상태도 새로).</summary>
    private static string NewData(params string[] songs)
    {
        // Clears the engine, the open window list and the two BundlePackage statics, so nothing
        // left by an earlier test in this process reaches the new scene.
        Engine.Reset();
        Windows.openWindows.Clear();
        BundlePackage.closet = null;
        BundlePackage.resourceBundle = null;
        // A new random temp folder on every call keeps the copies below from meeting an earlier
        // test's files; rootMusicPath is built from dataPath, so it must be set after it.
        Application.dataPath = Path.Combine(Path.GetTempPath(), "editor-" + Path.GetRandomFileName(), "Data");
        Paths.rootMusicPath = Application.dataPath + "/Music";
        foreach (var song in songs)
        {
            // Each song folder is filled with every file from the folder of the same name in the
            // shared template's Music directory; a song missing there makes Directory.GetFiles
            // throw.
            Directory.CreateDirectory(Paths.GetMusicFolderPath(song));
            foreach (var file in Directory.GetFiles(Path.Combine(Songs.Shared.template.Music, song)))
                File.Copy(file, Path.Combine(Paths.GetMusicFolderPath(song), Path.GetFileName(file)));
        }
        // Snap 4 and speed 3 are fixed so the line heights and times the tests assert, such as 750
        // ms, do not depend on saved user settings.
        User.Instance.BeatSnap = 4;
        User.Instance.UserSpeed = 3;
        return Application.dataPath;
    }

    private static void Play(string scene, string script)
    {
        // Program.Start loads the scene from the data folder that NewData set, so NewData must run
        // first; Engine.Run then feeds the script's command lines in order.
        Program.Start(Application.dataPath, scene);
        Engine.Run(new StringReader(script));
    }

    /// <summary>
    /// The lane goes into index; for a single note the callers pass the same value for head and
    /// tail, which is what the click test expects the editor to store.
    /// </summary>
    private static NoteData Note(NOTE type, int lane, double head, double tail) => new NoteData { type = type, index = lane, headMilliSec = head, tailMilliSec = tail };

    [Fact]
    public void PointerPicksTheLaneAndTheLinePicksTheHeight()
    {
        NewData("Ine 1");
        Play("Editor", EditorTests.Open("Ine 1"));
        // barLines[1] of the bar with index 1 is the line whose time the last assertion traces to
        // 750 ms.
        var bar = Object.FindObjectsOfType<EditBeatBar>().Single(b => b.index == 1);
        var line = Scenes.Get<EditBeatBarLine[]>(bar, "barLines")[1];
        var lanes = Scenes.Get<RectTransform[]>(bar, "verticalLines");
        var preview = Scenes.Get<EditPreviewNote>(EditGenerator.Instance, "previewNote");
        // The preview is switched on by hand because SetPreviewPosition is called directly here,
        // not through a pointer event.
        preview.gameObject.SetActive(true);

        for (int lane = 0; lane < 4; lane++)
        {
            // Offsets of -60, 0 and +60 pixels from a lane's centre must all resolve to that lane
            // and to its centre x, and the +50 vertical offset must still give the line's own
            // height.
            foreach (float dx in new[] { -60f, 0f, 60f })
            {
                // 줄 칸 안의 어디든: 레인은 포인터의 가로 자리, 높이는 줄의 높이
                Input.mousePosition = new Vector3(lanes[lane].position.x + dx, line.GetPosition().y + 50);
                line.SetPreviewPosition(preview);
                Assert.Equal(lane, preview.editIndex);
                Assert.Equal(lanes[lane].position.x, preview.rect.position.x);
                Assert.Equal(line.GetPosition().y, preview.rect.position.y);
            }
        }
        // 스냅 4 의 두째 줄(위에서부터 1): 박자 1 에서 2/4 박 위, 120 BPM 에서 750ms
        float height = Scenes.Get<RectTransform>(EditGenerator.Instance, "syncPivot").InverseTransformPoint(preview.rect.position).y;
        // Precision 2 makes Assert.Equal round both values to two decimals before comparing.
        Assert.Equal(750, Music.Instance.HeightToMilliSec(height), 2);
    }

    [Fact]
    public void ClickIsASingleNoteUpwardDragALongOneDownwardDragNothing()
    {
        NewData("Ine 1");
        // A click in lane 0 makes a single at 0 ms, an upward drag in lane 3 makes a long note
        // from 125 to 750 ms, and a downward drag in lane 1 must add nothing.
        Play("Editor", EditorTests.Open("Ine 1") + "click Lane0@Beat(Clone)/Line3\nwait 0.2\n"
            + "drag Lane3@Beat(Clone)/Line2 Lane3@Beat(Clone)#2/Line1\nwait 0.2\n"
            + "drag Lane1@Beat(Clone)#2/Line1 Lane1@Beat(Clone)/Line1\nwait 0.2");

        // Sorting by lane makes the assertions independent of the order the notes are stored in.
        var notes = EditGenerator.Instance.bundle.sheet.notes.OrderBy(n => n.index).ToArray();
        // Two notes only: the downward drag produced none.
        Assert.Equal(2, notes.Length);
        Assert.Equal((NOTE.Single, 0), (notes[0].type, notes[0].index));
        Assert.Equal(notes[0].headMilliSec, notes[0].tailMilliSec);
        Assert.Equal(0, notes[0].headMilliSec, 2);
        Assert.Equal((NOTE.Long, 3), (notes[1].type, notes[1].index));
        Assert.Equal(125, notes[1].headMilliSec, 2);
        Assert.Equal(750, notes[1].tailMilliSec, 2);
    }

    [Fact]
    public void OpenedNotesKeepTheirTimeOrderAcrossLanes()
    {
        NewData("Ine 1");
        // 120 BPM 에서 1/64 마디(31.25ms) 앞의 3번 줄 노트가 0번 줄 노트보다 먼저다
        var sheet = new MusicSheet(new MusicSheet.SheetData { fileName = "Ine 1 Angel", maker = "Tester", mode = MODE.Angel, level = 1 });
        // The lane 0 note at 531.25 ms is listed before the lane 3 note at 500 ms, so a correct
        // result shows that opening orders notes by head time, not by file order.
        sheet.notes = new[] { Note(NOTE.Single, 0, 531.25, 531.25), Note(NOTE.Single, 3, 500, 500) };
        sheet.Save("Ine 1");
        Play("Editor", EditorTests.Open("Ine 1") + "hold LeftControl 0.1\nO\nwait 0.5\ntype inputField Ine 1 Angel\nReturn\nwait 0.5");

        // The expected order is by head time: 500, then 531.25.
        Assert.Equal(new[] { 500d, 531.25 }, EditGenerator.Instance.bundle.sheet.notes.Select(n => n.headMilliSec));
    }

    [Fact]
    public void ComboIsOneForASingleAndOneMoreForEachStartedSixteenthOfABarOfALong()
    {
        NewData();
        // ComboCount reads the tempo from Music.Instance, so a 120 BPM song with an 8-second mono
        // clip at 44100 Hz is set up first; no song folder is needed.
        Music.Instance.SetupMusic(new EditMusicBundle("Song", "Song", new MusicInfo { title = "Song", bpm = 120 }, AudioClip.Create("Song", 44100 * 8, 1, 44100, false)));

        Assert.Equal(1, Note(NOTE.Single, 0, 500, 500).ComboCount());
        // At 120 BPM a bar is 2000 ms and a sixteenth 125 ms: 500 to 1500 spans 8 sixteenths, plus
        // 1 for the head gives 9; 500 to 630 is 130 ms, which starts 2 sixteenths, giving 3.
        Assert.Equal(9, Note(NOTE.Long, 0, 500, 1500).ComboCount());
        Assert.Equal(3, Note(NOTE.Long, 0, 500, 630).ComboCount());
    }

    [Fact]
    public void CutterDropsTheSpanAndPullsLaterNotesBack()
    {
        NewData("Ine 1");
        // The Ine 1 copy is renamed to Song, its .txt charts are deleted and its audio and info
        // are renamed, so the chart saved below is the only one the cutter finds.
        Directory.Move(Paths.GetMusicFolderPath("Ine 1"), Paths.GetMusicFolderPath("Song"));
        foreach (var file in Directory.GetFiles(Paths.GetMusicFolderPath("Song"), "*.txt")) File.Delete(file);
        File.Move(Paths.GetMusicFilePath("Song", "Ine 1", "ogg"), Paths.GetMusicFilePath("Song", "Song", "ogg"));
        File.Move(Paths.GetMusicFilePath("Song", "Ine 1", "info"), Paths.GetMusicFilePath("Song", "Song", "info"));
        var sheet = new MusicSheet(new MusicSheet.SheetData { fileName = "Song Angel", maker = "Tester", mode = MODE.Angel, level = 1 });
        sheet.notes = new[]
        {
            Note(NOTE.Single, 0, 500, 500),
            Note(NOTE.Single, 1, 1000, 1000),
            Note(NOTE.Single, 2, 1400, 1400),
            Note(NOTE.Single, 3, 1480, 1480),
            Note(NOTE.Long, 0, 1500, 2000),
            Note(NOTE.Single, 1, 2500, 2500),
        };
        sheet.Save("Song");

        // Scenes.cut carries the cutter's arguments: Song twice, then the span from 1000 to 1500
        // ms, which is 500 ms to remove.
        Scenes.cut = new[] { "Song", "Song", "1000", "1500" };
        // The SheetCutter scene cuts as it starts; the one-second wait lets it finish writing.
        Play("SheetCutter", "wait 1");

        // 시작 전은 그대로, 구간(끝에서 1/64 마디 31.25ms 앞까지)은 빠지고, 그 뒤는 500ms 당겨진다.
        var cut = new MusicSheet();
        Assert.True(cut.Load("Song", "Song Angel"));
        // Traced: 500 comes before the span and stays; 1000 and 1400 lie inside it and drop; 1480
        // is past 1500 - 31.25 = 1468.75, so it is kept and moved back by 500 to 980; the long
        // note and the note at 2500 move to 1000-1500 and 2000.
        Assert.Equal(new[]
        {
            Note(NOTE.Single, 0, 500, 500),
            Note(NOTE.Single, 3, 980, 980),
            Note(NOTE.Long, 0, 1000, 1500),
            Note(NOTE.Single, 1, 2000, 2000),
        }, cut.notes);
    }
}
