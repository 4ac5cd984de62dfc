/*
 * Tests that run the developer-tool scenes through the game harness and check both the console
 * output and the files left on disk. Each test starts a fresh game, prepares any input files, then
 * calls Run with a script and a scene name before asserting.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>개발 도구 씬: Converter, EncryptRelease, PublishManager.</summary>
public class ToolsTests
{
    [Fact]
    public void ConverterWritesEveryChartAndInfoEncryptedToOutput()
    {
        using var game = Songs.Shared.NewGame();
        string folder = Path.Combine(game.Music, "Ine 1");
        string chart = Path.Combine(folder, "Ine 1 Messi.txt");
        // One chart is rewritten as plain JSON so its notes can be compared with the converted
        // copy after that copy is decrypted.
        string json = CryptManager.Decrypt(File.ReadAllText(chart));
        File.WriteAllText(chart, json);
        // Expected count is every .txt and .info file in each immediate subfolder of Music; two
        // folders with one of each give 4.
        int files = Directory.GetDirectories(game.Music).Sum(d => Directory.GetFiles(d, "*.txt").Length + Directory.GetFiles(d, "*.info").Length);

        string output = game.Run("until 성공적으로\nscreen\nwait 4", "Converter");

        Assert.Contains($"Converter/commantText: 총 {files}의 파일을\\n성공적으로 변환했습니다.", output);
        Assert.Contains("Application.Quit", output);
        var converted = JsonUtility.FromJson<MusicSheet.SheetData>(CryptManager.Decrypt(File.ReadAllText(Path.Combine(folder, "output", "Ine 1 Messi.txt"))));
        var original = JsonUtility.FromJson<MusicSheet.SheetData>(json);
        Assert.Equal(original.notes, converted.notes);
        Assert.Equal("Ine Song 1", JsonUtility.FromJson<MusicInfo>(CryptManager.Decrypt(File.ReadAllText(Path.Combine(folder, "output", "Ine 1.info")))).title);
    }

    [Fact]
    public void EncryptReleaseWritesTheDecryptedRecord()
    {
        using var game = Songs.Shared.NewGame();
        // This first run stores a USER_RECORD pref, which the file written by the second run is
        // compared against.
        game.Run("wait 6");
        string output = game.Run("wait 1", "EncryptRelease");
        string written = File.ReadAllText(Path.Combine(game.Folder, "UserRecord.lordetra"));
        Assert.Equal(CryptManager.Decrypt((string)game.Prefs["USER_RECORD"]), written);
        Assert.Contains("\"highScoreList\"", written);
    }

    [Fact]
    public void PublishManagerFlagsAndRunsTheUpdater()
    {
        using var game = new Game();
        string update = Path.Combine(game.Folder, "DALTENIA_Update");
        Directory.CreateDirectory(update);
        File.Copy(Path.Combine(StartTests.Repo, "stubs", "DALTENIA_Launcher.exe"), Path.Combine(update, "DALTENIA_Launcher.exe"));
        // 0b111_101_101 is mode 755 (owner read, write and execute; others read and execute), so
        // the launcher stub can be run.
        File.SetUnixFileMode(Path.Combine(update, "DALTENIA_Launcher.exe"), (UnixFileMode)0b111_101_101);

        string output = game.Run("wait 2", "PublishManager");
        Assert.Contains("DALTENIA_Launcher: flag was '0', client updated", output);
        Assert.Contains("Application.Quit", output);
    }
}
