using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 시작: --data DIR 은 Application.dataPath(노래는 DIR/Music, DIR 의 부모가 게임 폴더),
/// --scene NAME 은 처음 씬(기본 DataLoad), --cut 은 SheetCutter 씬의 값. 그 뒤 Application.Quit() 또는 입력의 끝까지 플레이어 루프를 돌린다.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        string scene = "DataLoad";
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data" when i + 1 < args.Length:
                    data = args[++i];
                    break;
                case "--scene" when i + 1 < args.Length:
                    scene = args[++i];
                    break;
                case "--cut" when i + 4 < args.Length:
                    Scenes.cut = new[] { args[++i], args[++i], args[++i], args[++i] };
                    break;
                default:
                    Console.Error.WriteLine("usage: Program [--data DIR] [--scene NAME] [--cut FOLDER FILE START_MS END_MS]");
                    return 2;
            }
        }

        Start(data, scene);
        Engine.Run(Console.In);
        return 0;
    }

    /// <summary>데이터 폴더를 정하고, 공유 에셋과 씬 표를 만든 뒤 첫 씬을 연다.</summary>
    public static void Start(string data, string scene)
    {
        Directory.CreateDirectory(data);
        Application.dataPath = data;
        Application.version = typeof(Program).Assembly.GetName().Version.ToString(3);
        Scenes.Register();
        SharedAssets.Create();
        SceneManager.Load(scene, LoadSceneMode.Single);
    }
}
