/*
 * Checks startup against the shared patch server. It covers the first run that built the template,
 * a rerun that finds nothing new, hidden song files, a missing server or missing songs, a server
 * that leads to the updater, and the title menu. Most tests copy the template game folder through
 * Songs.NewGame and read the output of one scripted Run.
 */
using System.IO;
using System.Linq;
using DALTENIA.Version;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>처음 실행: 패치, 로드, Title.</summary>
public class StartTests
{
    private static Songs songs => Songs.Shared;

    [Fact]
    public void FirstRunDownloadsEveryPatchIntoMusicAndOpensTitle()
    {
        // Reuses the output of the template's own first run, made by Songs with "wait 8" and one
        // screen dump, instead of downloading again.
        string output = songs.firstRun;
        Assert.Contains("Patch1의 적용 완료!", output);
        Assert.Contains("Patch2의 적용 완료!", output);
        Assert.Contains("scene: Title", output);
        Assert.Contains("Title/versionText: v", output);
        Assert.True(File.Exists(Path.Combine(songs.template.Data, "ClientInfo.txt")));
        var folders = Directory.GetDirectories(songs.template.Music).Select(Path.GetFileName).OrderBy(n => n);
        // Both sides are sorted, so only the set of folder names matters.
        Assert.Equal(PatchServer.Library.RootNames.OrderBy(n => n), folders);
        Assert.True(File.Exists(Path.Combine(songs.template.Music, "Ine 1", "Ine 1.ogg")));
    }

    [Fact]
    public void SecondRunDownloadsNothing()
    {
        // The copy already holds ClientInfo.txt and every song, so no patch should be downloaded.
        using var game = songs.NewGame();
        string output = game.Run("wait 6\nscreen");
        Assert.DoesNotContain("다운로드 완료", output);
        Assert.Contains("scene: Title", output);
        Assert.Equal(PatchServer.Library.RootNames.Length, Directory.GetDirectories(game.Music).Length);
    }

    [Fact]
    public void HiddenSongFilesLoadWithTheirSongs()
    {
        using var game = songs.NewGame();
        // 태그가 대문자인 숨겨진 곡, 둘째 번호만 있는 숨겨진 곡, 이름에 hidden 이 든 폴더 아래의 게임
        File.Copy(Path.Combine(game.Music, "Ine 1", "Ine 1.ogg"), Path.Combine(game.Music, "Ine 1", "Ine 1_Hidden1.ogg"));
        File.Copy(Path.Combine(game.Music, "Ine 2", "Ine 2.ogg"), Path.Combine(game.Music, "Ine 2", "Ine 2_hidden2.ogg"));
        string data = Path.Combine(game.Folder, "hidden", "Data");
        Directory.CreateDirectory(Path.GetDirectoryName(data));
        Directory.Move(game.Data, data);
        string output = game.Run("wait 6\nscreen", null, "--data", data);
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("scene: Title", output);
    }

    [Fact]
    public void WithoutServerTheGameGoesOnWithItsSongs()
    {
        // Without a server address the version check fails. Return dismisses the popup, and the
        // game goes on to Title with the songs it already has.
        using var game = songs.NewGame(withServer: false);
        string output = game.Run("wait 3\nscreen\nReturn\nwait 4\nscreen");
        Assert.Contains("Popup/messageText: 최신 버전을 확인할 수 없습니다.", output);
        Assert.Contains("scene: Title", output);
    }

    [Fact]
    public void WithoutSongsOrServerTheGameQuits()
    {
        // A bare Game has no copied data, so it has neither songs nor a server. It must show the
        // no-music popup and quit instead of reaching Title.
        using var game = new Game();
        string output = game.Run("wait 3\nReturn\nwait 1\nscreen\nReturn\nwait 2\nscreen");
        Assert.Contains("Popup/messageText: 게임을 실행할 음악 파일이 없습니다.", output);
        Assert.Contains("Application.Quit", output);
        Assert.DoesNotContain("scene: Title", output);
    }

    [Fact]
    public void NewerClientRunsTheUpdaterAndQuits()
    {
        int port = Songs.FreePort();
        // A second server started with 1 answers this client. A launcher stub in DALTENIA_Update,
        // made executable with mode 0755, must run, report flag 0 and leave UpdateFlag.txt holding
        // 1.
        using var server = PatchServer.Server.Start(port, 1);
        using var game = songs.NewGame();
        game.Server = "127.0.0.1:" + port;
        string update = Path.Combine(game.Folder, "DALTENIA_Update");
        Directory.CreateDirectory(update);
        File.Copy(Path.Combine(Repo, "stubs", "DALTENIA_Launcher.exe"), Path.Combine(update, "DALTENIA_Launcher.exe"));
        File.SetUnixFileMode(Path.Combine(update, "DALTENIA_Launcher.exe"), (UnixFileMode)0b111_101_101);

        string output = game.Run("wait 3\nscreen\nReturn\nwait 2");
        Assert.Contains("Popup/messageText: 클라이언트 업데이트 확인", output);
        Assert.Contains("DALTENIA_Launcher: flag was '0', client updated", output);
        Assert.Contains("Application.Quit", output);
        Assert.Equal("1", File.ReadAllText(Path.Combine(game.Folder, "UpdateFlag.txt")));
    }

    [Fact]
    public void TitleMenuMovesWithArrowsAndExitSaysGoodBye()
    {
        using var game = songs.NewGame();
        // Return opens the menu on Normal and three DownArrows reach Exit. Choosing Exit quits and
        // raises the GoodBye achievement to level 1 in the encrypted save.
        string output = game.Run("wait 5\nReturn\nwait 1\nscreen\nDownArrow\nDownArrow\nDownArrow\nwait 0.5\nscreen\nReturn\nwait 3");
        Assert.Contains("MenuPanel1/Normal/Selected: ▶", output);
        Assert.Contains("MenuPanel1/Exit/Selected: ▶", output);
        Assert.Contains("Application.Quit", output);
        var archive = JObject.Parse(CryptManager.Decrypt((string)game.Prefs["USER_ARCHIVEMENT"]));
        var goodBye = archive["save"].First(a => (int)a["id"] == (int)ARCHIVEMENT.GoodBye);
        Assert.Equal(1, (int)goodBye["currentLevel"]);
    }

    /// <summary>저장소의 뿌리 폴더.</summary>
    public static string Repo
    {
        get
        {
            // Walks up from the test binaries' folder until it finds a folder that contains stubs,
            // and returns that folder.
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
