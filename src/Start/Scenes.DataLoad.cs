using System;
using System.Linq;
using DALTENIA.Version;
using UnityEngine;

public static partial class Scenes
{
    private static readonly string[] loadingTips =
    {
        "Tip. 옵션에서 키 설정을 바꿀 수 있습니다.",
        "Tip. 싱크 조절 룸에서 음악과 노트의 싱크를 맞출 수 있습니다.",
        "Tip. 노트 속도는 1, 2 키로 바꿀 수 있습니다.",
    };

    /// <summary>패치와 로드: 버전 확인, 패치 내려받기, 모든 곡과 저장 파일 로드, 그리고 Title.</summary>
    private static void DataLoad()
    {
        Persistent();

        var version = Add<VersionBundle>("VersionBundle");
        var package = Add<BundlePackage>("BundlePackage");

        var back = Add<RandomBack>("RandomBack");
        Set(back, "sprites", SharedAssets.backgrounds);
        Set(back, "tips", loadingTips.ToArray());

        var patch = Add<MusicPatchManager>("MusicPatchManager");
        Set(patch, "versionBundle", version);
        Set(patch, "package", package);
    }

    /// <summary>씬이 바뀌어도 남는 팝업, 페이더, 소리 관리자: 처음 한 번만 만든다.</summary>
    private static void Persistent()
    {
        if (Singleton<Popup>.Instance != null) return;

        var root = Obj("Persistent");
        UnityEngine.Object.DontDestroyOnLoad(root);

        var audio = Add<AudioManager>("AudioManager", root.transform);
        Set(audio, "seClips", Enum.GetNames(typeof(AudioManager.SE)).Select(n => SharedAssets.Clip(n)).ToArray());

        var popup = Add<Popup>("Popup", root.transform);
        Set(popup, "buttonTexts", Enumerable.Range(0, 3).Select(i => Add<TMPro.TextMeshProUGUI>("button" + i, popup.transform)).ToArray<TMPro.TMP_Text>());

        var system = Add<SystemPopup>("SystemPopup", root.transform);
        Clip(Get<Animation>(system, "anim"), "SystemPopup", 2f);

        Add<Fader>("Fader", root.transform);

        // 업적 팝업: 애니메이션이 도는 동안 panel 과 그 안의 그림과 글이 보인다.
        var archive = Add<ArchivementPopup>("ArchivementPopup", root.transform);
        var anim = Get<Animation>(archive, "anim");
        EditUnder(archive, anim.transform, "panel");
        EditUnder(archive, Get<GameObject>(archive, "panel").transform, "iconImage", "frameImage", "titleText", "descriptionText");
        ShownWhilePlaying(Clip(anim, "ArchivementPopup", 2f), "panel");
    }

    /// <summary>클립이 도는 동안 그 경로(빈 글이면 애니메이션의 오브젝트)를 켜고, 클립의 끝에 끈다.</summary>
    public static void ShownWhilePlaying(AnimationClip clip, string path)
    {
        clip.SetCurve(path, typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(clip.length, 0f)));
    }

    /// <summary>애니메이션에 그 길이의 자리표시 클립과, 끝에 보낼 이벤트를 붙인다.</summary>
    public static AnimationClip Clip(Animation anim, string name, float length, params string[] endEvents)
    {
        var clip = new AnimationClip { length = length };
        foreach (var e in endEvents) clip.AddEvent(new AnimationEvent { time = length, functionName = e });
        anim.AddClip(clip, name);
        return clip;
    }
}
