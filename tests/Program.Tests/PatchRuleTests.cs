/*
 * Checks patch and load rules outside the full game. Each test points Application.dataPath at a
 * fresh temp folder. It then either compares the patch list a VersionBundle builds from a server
 * VersionData with what the client already applied, or lets MusicDB load hand-made song folders
 * frame by frame. The EngineCollection definition makes every test in the engine collection run
 * one after another.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALTENIA.Version;
using UnityEngine;
using Xunit;

/// <summary>같은 프로세스에서 게임의 정적 상태를 쓰는 테스트는 차례로 돈다.</summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public sealed class EngineCollection { }

/// <summary>패치와 로드가 기대는 규칙: 클라이언트 버전에 대한 패치 목록, MusicDB 가 받는 곡 폴더.</summary>
[Collection("engine")]
public class PatchRuleTests
{
    private static string NewData()
    {
        Engine.Reset();
        // A random folder name gives each test an empty data folder, so nothing from earlier tests
        // is present.
        Application.dataPath = Path.Combine(Path.GetTempPath(), "rules-" + Path.GetRandomFileName(), "Data");
        Paths.rootMusicPath = Application.dataPath + "/Music";
        Directory.CreateDirectory(Paths.rootMusicPath);
        return Application.dataPath;
    }

    /// <summary>
    /// Each patch applies at its own version and removes no folders.
    /// </summary>
    private static VersionData Server(params (string name, int version)[] patches) => new VersionData
    {
        patchList = patches.Select(p => new Patch { bundleName = p.name, bundleVersion = p.version, applyVersion = p.version, removeFolders = new string[0] }).ToList(),
    };

    [Fact]
    public void PatchListHoldsOnlyWhatTheClientLacks()
    {
        NewData();
        var first = new GameObject().AddComponent<VersionBundle>();
        Assert.False(first.Init(Server(("Patch1", 1), ("Patch2", 1))));
        Assert.Equal(new[] { "Patch1", "Patch2" }, first.GetPatchList().Select(p => p.bundleName));
        // The next VersionBundle reads back both patches as applied. Only Patch2, now at version
        // 2, remains listed, and it unpacks into the music folder.
        first.UpdateClient("Patch1");
        first.UpdateClient("Patch2");

        // 다음 실행: Patch2 만 새 판이 나왔다.
        var next = new GameObject().AddComponent<VersionBundle>();
        Assert.False(next.Init(Server(("Patch1", 1), ("Patch2", 2))));
        var list = next.GetPatchList();
        Assert.Equal(new[] { "Patch2" }, list.Select(p => p.bundleName));
        Assert.Equal(Application.dataPath + "/Music", list[0].unZipPath);
    }

    [Fact]
    public void MusicDbSkipsAFolderWithoutInfoOrChart()
    {
        NewData();
        var template = Path.Combine(Songs.Shared.template.Music, "Ine 1");
        foreach (var name in new[] { "Complete", "NoInfo", "NoChart" })
        {
            string folder = Paths.GetMusicFolderPath(name);
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(template))
            {
                string ext = Path.GetExtension(file);
                // && binds before ||, so NoInfo skips only .info files and NoChart skips only .txt
                // files.
                if (name == "NoInfo" && ext == ".info" || name == "NoChart" && ext == ".txt") continue;
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
        }

        PlayMusicBundle[] loaded = null;
        // Loading finishes in a later frame, so frames are stepped until the callback hands over
        // the bundles.
        MusicDB.LoadPlaybundles(bundles => loaded = bundles, (progress, done) => { });
        while (loaded == null) Engine.Frame();

        Assert.Equal(new[] { "Complete" }, loaded.Select(b => b.folder));
        // The complete copy keeps the template song's four modes in this order.
        Assert.Equal(new[] { MODE.Messi, MODE.Angel, MODE.Wakgood, MODE.Minsu }, loaded[0].ActiveModes);
    }
}
