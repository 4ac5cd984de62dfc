using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// 패치 서버 대역을 한 번 띄우고, 그 서버에서 곡을 받은 첫 실행의 게임 폴더를 본으로 남긴다.
/// 곡이 필요한 테스트는 그 본을 복사해 쓴다.
/// </summary>
public sealed class Songs : IDisposable
{
    /// <summary>
    /// Lazy makes the server and the first run happen once per process, on first use. Disposal
    /// waits for process exit because no single test owns it.
    /// </summary>
    private static readonly Lazy<Songs> shared = new Lazy<Songs>(() =>
    {
        var songs = new Songs();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => songs.Dispose();
        return songs;
    });

    /// <summary>모든 테스트가 함께 쓰는 하나.</summary>
    public static Songs Shared => shared.Value;

    public readonly PatchServer.Server server;
    public readonly string address;
    public readonly Game template = new Game();
    public readonly string firstRun;

    public Songs()
    {
        int port = FreePort();
        server = PatchServer.Server.Start(port);
        address = "127.0.0.1:" + port;
        template.Server = address;
        // The first run's output is kept so StartTests can assert on the download without running
        // again.
        firstRun = template.Run("wait 8\nscreen");
    }

    /// <summary>곡과 ClientInfo.txt 를 가진 새 게임 폴더(저장 파일 없이).</summary>
    public Game NewGame(bool withServer = true)
    {
        // A null Server gives a game with songs but nothing to reach.
        var game = new Game { Server = withServer ? address : null };
        Copy(template.Data, game.Data);
        return game;
    }

    /// <summary>
    /// Port 0 lets the OS pick a free port. The listener is stopped so the caller can bind it.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// File.Copy throws on an existing file, so the target should be a new folder.
    /// </summary>
    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    public void Dispose()
    {
        server.Dispose();
        template.Dispose();
    }
}
