using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

/// <summary>
/// README 의 시작 명령처럼 게임을 따로 된 프로세스로 돌린다: 입력 줄의 스크립트를 표준 입력으로 넣고, 나온 글을 돌려받는다.
/// 게임 폴더는 임시 폴더이고, 데이터 폴더는 그 아래 Data 이다.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-" + Path.GetRandomFileName());

    public string Data => Path.Combine(Folder, "Data");

    public string Music => Path.Combine(Data, "Music");

    /// <summary>패치 서버 대역의 주소(127.0.0.1:포트). 없으면 서버 주소는 풀리지 않는다.</summary>
    public string Server;

    public Game() => Directory.CreateDirectory(Data);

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
        start.Environment["UNITY_HOSTS"] = Server == null ? string.Empty : "patchserver.example=" + Server;
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(script.Replace("\r", string.Empty).Trim() + "\n");
        process.StandardInput.Close();
        if (!process.WaitForExit(180000))
        {
            process.Kill(true);
            throw new TimeoutException(output.Result);
        }
        return output.Result + error.Result;
    }

    /// <summary>PlayerPrefs 파일의 값들.</summary>
    public JObject Prefs => JObject.Parse(File.ReadAllText(Path.Combine(Folder, "PlayerPrefs.json")));

    /// <summary>CryptManager 로 저장된 PlayerPrefs 의 저장 파일(USER_RECORD 등)을 읽는다.</summary>
    public T Save<T>(string key) => UnityEngine.JsonUtility.FromJson<T>(CryptManager.Decrypt((string)Prefs[key]));

    public void Dispose()
    {
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
