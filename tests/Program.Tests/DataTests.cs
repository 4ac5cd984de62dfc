using System.IO;
using Lordetra.UserRecord;
using UnityEngine;
using Xunit;

/// <summary>플레이어 루프 없이 게임의 데이터 코드만으로: 채보 저장과 읽기, 기록.</summary>
[Collection("engine")]
public class DataTests
{
    [Fact]
    public void SheetSavedAndLoadedBackThroughCryptManager()
    {
        // A fresh folder per run, so a sheet left by another run can't be loaded in place of the
        // one saved here.
        string data = Path.Combine(Path.GetTempPath(), "sheet-" + Path.GetRandomFileName());
        Application.dataPath = data;
        Paths.rootMusicPath = Application.dataPath + "/Music";
        Directory.CreateDirectory(Paths.GetMusicFolderPath("Song"));

        var sheet = new MusicSheet(new MusicSheet.SheetData { fileName = "Song_Messi", maker = "tester", mode = MODE.Messi, level = 3 });
        sheet.notes = new[]
        {
            new NoteData { type = NOTE.Single, index = 0, headMilliSec = 500, tailMilliSec = 500 },
            new NoteData { type = NOTE.Long, index = 3, headMilliSec = 1000, tailMilliSec = 2000 },
        };
        sheet.Save("Song");

        string stored = File.ReadAllText(Paths.GetMusicFilePath("Song", "Song_Messi", "txt"));
        // The file on disk holds CryptManager's output, so the maker's name must not show in plain
        // text, yet Load gives it back.
        Assert.DoesNotContain("tester", stored);

        var loaded = new MusicSheet();
        Assert.True(loaded.Load("Song", "Song_Messi"));
        Assert.Equal("tester", loaded.Maker);
        Assert.Equal(3, loaded.level);
        Assert.Equal(2, loaded.notes.Length);
        Assert.Equal(NOTE.Long, loaded.notes[1].type);
        Assert.Equal(2000, loaded.notes[1].tailMilliSec);
    }

    [Fact]
    public void RecordKeepsTheBetterScore()
    {
        BundlePackage.closet = new Closet();
        var record = new UserRecord();
        var sheet = new MusicSheet(new MusicSheet.SheetData { fileName = "Song_Angel", mode = MODE.Angel, notes = new NoteData[0] });
        var bundle = new PlayMusicBundle("Song", "Song", null, new MusicInfo(), null, null, null, new[] { sheet });

        Assert.True(record.OnRecord(Score(RANK.Pro, 700000), bundle, true, false));
        // A lower score is refused with false, and the stored best stays at 700000 and Pro.
        Assert.False(record.OnRecord(Score(RANK.Noob, 300000), bundle, true, false));

        var high = record.GetHighScore("Song", MODE.Angel, false);
        Assert.Equal(700000, high.noteScore.score);
        Assert.Equal(RANK.Pro, high.rank);
        // Both scores were recorded with the last OnRecord argument false, so the record under
        // true stays at zero.
        Assert.Equal(0, record.GetHighScore("Song", MODE.Angel, true).noteScore.score);
    }

    private static ScoreBase Score(RANK rank, int score)
    {
        var result = new ScoreBase(rank) { rootFileName = "Song" };
        result.noteScore.score = score;
        result.noteScore.perfect = 10;
        return result;
    }
}
