using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// README 의 시작 명령처럼 게임을 따로 된 프로세스로 돌린다: 입력 줄의 스크립트를 표준 입력으로 넣고, 나온 글을 돌려받는다.
/// 게임 폴더는 임시 폴더이고, 데이터 폴더는 그 아래 Data 이다.
/// </summary>
public sealed class Game : IDisposable
{
    /// <summary>Title 이 뜨고 아무 키로 메뉴를 연 데까지, 그리고 Normal 로 곡 선택(Main)이 뜬 데까지의 입력.</summary>
    public const string ToTitleMenu = "until versionText\nwait 2\nReturn\nwait 1\n";
    /// <summary>
    /// Return on the title menu picks Normal; the script blocks until the speed label is printed,
    /// so it only fits saves where the timing room is already marked as seen.
    /// </summary>
    public const string ToMain = ToTitleMenu + "Return\nuntil 현재 배속 : X\nwait 1.5\n";

    /// <summary>
    /// A random folder per instance gives each test its own working directory and its own
    /// PlayerPrefs.json.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-" + Path.GetRandomFileName());

    public string Data => Path.Combine(Folder, "Data");

    public string Music => Path.Combine(Data, "Music");

    /// <summary>패치 서버 대역의 주소(127.0.0.1:포트). 없으면 서버 주소는 풀리지 않는다.</summary>
    public string Server;

    /// <summary>
    /// Creating Data also creates Folder, which must exist before Run uses it as the working
    /// directory.
    /// </summary>
    public Game() => Directory.CreateDirectory(Data);

    /// <summary>
    /// Runs the game once to the end of the script. Prefs written by earlier runs on the same
    /// instance carry over.
    /// </summary>
    public string Run(string script, string scene = null, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Folder,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
        start.ArgumentList.Add("--data");
        start.ArgumentList.Add(Data);
        if (scene != null)
        {
            start.ArgumentList.Add("--scene");
            start.ArgumentList.Add(scene);
        }
        foreach (var arg in args) start.ArgumentList.Add(arg);
        // The variable is always set, to empty when Server is null, so the child never inherits a
        // value from the test process.
        start.Environment["UNITY_HOSTS"] = Server == null ? string.Empty : "patchserver.example=" + Server;
        using var process = Process.Start(start);
        // Both streams are drained asynchronously before any input is written. A full stderr pipe
        // could otherwise stall the child while only stdout is read.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        // Removing CRs and trimming makes CRLF scripts and scripts with blank edges produce the
        // same commands, ending in exactly one newline.
        process.StandardInput.Write(script.Replace("\r", string.Empty).Trim() + "\n");
        // Closing stdin marks the end of the script for the game.
        process.StandardInput.Close();
        // 180000 ms is three minutes. On timeout the whole process tree is killed and the partial
        // stdout becomes the exception message.
        if (!process.WaitForExit(180000))
        {
            process.Kill(true);
            throw new TimeoutException(output.Result);
        }
        // Stderr comes after all of stdout, so only stdout keeps the order in which things were
        // printed.
        return output.Result + error.Result;
    }

    /// <summary>PlayerPrefs 파일의 값들.</summary>
    public JObject Prefs => JObject.Parse(File.ReadAllText(Path.Combine(Folder, "PlayerPrefs.json")));

    /// <summary>PlayerPrefs 파일에 값을 넣는다: 정수는 그대로, 저장(게임의 클래스)은 JsonUtility 와 CryptManager 로.</summary>
    public Game Set(string key, object value)
    {
        string path = Path.Combine(Folder, "PlayerPrefs.json");
        var prefs = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        // Only int is stored raw. Every other value, including other numeric types, is serialized
        // and encrypted.
        prefs[key] = value is int number ? number : CryptManager.Encrypt(UnityEngine.JsonUtility.ToJson(value));
        File.WriteAllText(path, prefs.ToString());
        return this;
    }

    /// <summary>그 튜토리얼들과 싱크 조절 룸의 첫 입장, 곡 선택의 튜토리얼을 본 것으로 한다.</summary>
    public Game Seen(params string[] tutorials)
    {
        // TimmingEntry and Normal are always added, so a bare Seen() still skips the timing room
        // and the song-select tutorial.
        foreach (var tutorial in tutorials.Append("TimmingEntry").Append("Normal")) Set("Tutorial_" + tutorial, 1);
        return this;
    }

    /// <summary>Music 에 곡 폴더를 더한다: 소리는 Ine 1 의 것, 정보와 채보는 JsonUtility 와 CryptManager 로.</summary>
    public void AddSong(string folder, MusicInfo info, params MusicSheet.SheetData[] sheets)
    {
        string path = Path.Combine(Music, folder);
        Directory.CreateDirectory(path);
        // This needs Music/Ine 1/Ine 1.ogg to exist, and it throws if the same folder is added
        // twice.
        File.Copy(Path.Combine(Music, "Ine 1", "Ine 1.ogg"), Path.Combine(path, folder + ".ogg"));
        // A null info writes no .info file.
        if (info != null) File.WriteAllText(Path.Combine(path, folder + ".info"), CryptManager.Encrypt(UnityEngine.JsonUtility.ToJson(info)));
        foreach (var sheet in sheets) File.WriteAllText(Path.Combine(path, sheet.fileName + ".txt"), CryptManager.Encrypt(UnityEngine.JsonUtility.ToJson(sheet)));
    }

    /// <summary>CryptManager 로 저장된 PlayerPrefs 의 저장 파일(USER_RECORD 등)을 읽는다.</summary>
    public T Save<T>(string key) => UnityEngine.JsonUtility.FromJson<T>(CryptManager.Decrypt((string)Prefs[key]));

    public void Dispose()
    {
        try
        {
            // An IOException leaves the temporary folder behind instead of failing the test.
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
