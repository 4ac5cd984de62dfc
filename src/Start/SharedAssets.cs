/*
 * Creates all shared assets at start-up. Create registers the audio mixer, fills a ResourceBundle
 * with placeholder sprites and clips, and passes it to Engine.SetSharedAsset. It then builds the
 * sound-effect prefab and the StoryBundle, and calls the four feature builders in a fixed order.
 * Prefab, Sprite and Clip are the factories that every builder uses: Prefab places each new object
 * under one hidden holder kept across scene loads. Sprite makes a named 1×1 sprite, and Clip makes
 * a named silent mono clip of 44100 × seconds samples.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Unity 의 에셋 파일이 쥐고 있던 공유 에셋: ResourceBundle, StoryBundle, 자리표시 스프라이트와 소리, 믹서.
/// 코드가 이름으로 찾는 것은 그 이름으로 만든다.
/// </summary>
public static partial class SharedAssets
{
    /// <summary>배경 b00-b09.</summary>
    public static Sprite[] backgrounds;

    public static SeEffect seEffect;

    private static readonly string[] memberKeys = { "i", "b", "l", "j", "g", "v", "d", "w", "p" };

    public static void Create()
    {
        Resources.Register("Mixer", new AudioMixer("Master", "BGM", "HIT", "SE", "Voice"));

        var resource = ScriptableObject.CreateInstance<ResourceBundle>();
        // i runs from 0 to 9, giving b00 to b09.
        backgrounds = Enumerable.Range(0, 10).Select(i => Sprite("b0" + i)).ToArray();
        Scenes.Set(resource, "backgrounds", backgrounds);
        Scenes.Set(resource, "characters", memberKeys.Select(k => Sprite(k + "01")).ToArray());
        Scenes.Set(resource, "cardSprites", Enum.GetNames(typeof(CARD)).Select(n => Sprite(n.ToLower())).ToArray());
        Scenes.Set(resource, "cardFrames", Enum.GetNames(typeof(CARD_TYPE)).Select(n => Sprite("frame_" + n)).ToArray());
        Scenes.Set(resource, "modeSprites", Enumerable.Range(0, (int)MODE.Count).Select(i => new ResourceBundle.ModeSprite
        {
            normalOff = Sprite("mode" + i + "_off"),
            normalOn = Sprite("mode" + i + "_on"),
            plusOff = Sprite("mode" + i + "_plus_off"),
            plusOn = Sprite("mode" + i + "_plus_on"),
        }).ToArray());
        Scenes.Set(resource, "archiveFrames", Enumerable.Range(0, (int)Lordetra.Archive.ARCHIVE_RANK.Count + 1).Select(i => Sprite("archive_frame" + i)).ToArray());
        Scenes.Set(resource, "archiveSprites", Enum.GetNames(typeof(ARCHIVEMENT)).Select(n => Sprite(n.ToLower())).ToArray());
        // Each member key gives two clips, k08 and k09, for 18 clips, followed by a01 to a06. That
        // makes 24 in the order i08, i09, b08 and so on through p09, then a01 to a06.
        Scenes.Set(resource, "voices", memberKeys.SelectMany(k => new[] { k + "08", k + "09" })
            .Concat(Enumerable.Range(1, 6).Select(i => "a0" + i)).Select(n => Clip(n)).ToArray());
        Scenes.Set(resource, "cardTypeColors", Enum.GetNames(typeof(CARD_TYPE)).Select(_ => Color.white).ToArray());
        // Left empty here. CreateNormal later sets the real bundles on this same instance after it
        // has been registered.
        Scenes.Set(resource, "gearBundles", new GearBundle[0]);
        Engine.SetSharedAsset(resource);

        seEffect = Prefab<SeEffect>("SeEffect");
        Scenes.Get<AudioSource>(seEffect, "source").clip = Clip("SeEffect");

        var story = ScriptableObject.CreateInstance<StoryBundle>();
        // Names that load as null are dropped, so the array can be shorter and later stories move
        // to lower indices.
        story.storys = new[] { "intro", "ine", "jingburger", "lilpa", "jururu", "gosegu", "viichan", "isedol", "wakgood" }
            .Select(n => Resources.Load<TextAsset>(n)).Where(t => t != null).ToArray();
        Engine.SetSharedAsset(story);

        CreateNormal(resource);
        CreateMenus(resource);
        CreateStory(resource);
        CreateEditor(resource);
    }

    // 기능마다의 파일(SharedAssets.<기능>.cs)이 자기 에셋을 만든다.
    static partial void CreateNormal(ResourceBundle resource);
    static partial void CreateMenus(ResourceBundle resource);
    static partial void CreateStory(ResourceBundle resource);
    static partial void CreateEditor(ResourceBundle resource);

    private static GameObject prefabs;

    /// <summary>씬 밖에 남는 프리팹: 꺼진 보관함 아래에 있어 스스로는 돌지 않고, 복사본은 켜진 채로 나온다.</summary>
    public static T Prefab<T>(string name) where T : Component
    {
        // The holder is created only on the first call, and every later call reuses it.
        if (prefabs == null)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
        }
        var go = new GameObject(name);
        go.transform.SetParent(prefabs.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>그 이름의 자리표시 스프라이트.</summary>
    public static Sprite Sprite(string name)
    {
        // Each call makes a new texture and a new sprite, so two calls with the same name return
        // different objects.
        var sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>그 이름의 자리표시 소리(0.5초 무음).</summary>
    public static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
}
