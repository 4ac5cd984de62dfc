/*
 * Registers builders for the normal mode scenes and builds the sync room and the game scene. It
 * also holds helpers used across the partial class. The sync room builds three guides, each under
 * its own inactive root, in reverse order so that each one can be given its successor. The game
 * scene starts from PlayField and adds a game over menu and an option handler. The shared helpers
 * build the note field, gear and judgement, the option handler, labels and checkmarked toggles,
 * and they can move or replace objects held in component fields.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>일반 모드: 싱크 조절 룸, 곡 선택, 게임, 결과, 그리고 덧씌우는 옵션.</summary>
public static partial class Scenes
{
    static partial void RegisterNormal()
    {
        SceneManager.builders["Timming"] = Timming;
        SceneManager.builders["Main"] = MusicSelect;
        SceneManager.builders["Game"] = Game;
        SceneManager.builders["Result"] = Result;
        SceneManager.builders["Option"] = OptionScene;
    }

    /// <summary>싱크 조절 룸: 노래 싱크, 노트 싱크, 확인의 세 안내가 차례로 켜진다(두 번째 입장부터는 확인만).</summary>
    private static void Timming()
    {
        HitSound();
        var bgm = Add<TimmingBGM>("TimmingBGM");
        var source = Get<AudioSource>(bgm, "audioSource");
        source.clip = SharedAssets.Clip("TimmingBGM", 8f);
        source.loop = true;

        // Guides are built last to first: demo has no next guide, note gets demo, and music gets
        // note. This way each nextGuide already exists when it is set.
        var demo = Guide(bgm, TimmingGuide.TUTORIAL.Demo, null, "Tip. [ ] : 노래 싱크   - = : 노트 싱크   F1 : 튜토리얼   Enter : 끝내기",
            "마지막으로 실제 게임처럼 쳐 보며 확인합니다.\\n[ ] 키는 노래 싱크, - = 키는 노트 싱크입니다.",
            "F1 키로 튜토리얼을 다시 볼 수 있습니다.\\n다 맞췄다면 Enter 키를 누르세요.");
        var note = Guide(bgm, TimmingGuide.TUTORIAL.NoteSync, demo, "Tip. - = : 노트 싱크   Enter : 다음",
            "이번에는 노트 싱크를 맞춥니다.\\n노트를 치는 느낌에 맞게 - = 키로 판정선을 옮기세요.",
            "다 맞췄다면 Enter 키를 누르세요.");
        var music = Guide(bgm, TimmingGuide.TUTORIAL.MusicSync, note, "Tip. [ ] : 노래 싱크   Enter : 다음",
            "싱크 조절 룸입니다.\\n먼저 노래 싱크를 맞춥니다.",
            "노트가 판정선에 닿을 때 소리가 나도록 [ ] 키로 노래 싱크를 조절하세요.\\n한 칸은 약 3.3밀리초입니다.",
            "D F J K 키로 노트를 치면 오차가 밀리초로 나옵니다.\\n다 맞췄다면 Enter 키를 누르세요.");
        // The stored order is the play order: music sync, then note sync, then demo.
        Set(bgm, "guidPanels", new[] { music, note, demo });
    }

    /// <summary>안내 하나: 꺼진 뿌리 오브젝트 아래 노트 필드, 기어, 판정, 튜토리얼.</summary>
    private static GameObject Guide(TimmingBGM bgm, TimmingGuide.TUTORIAL type, GameObject next, string tip, params string[] pages)
    {
        // Each guide's root has no parent and starts inactive, so none of its parts run until it
        // is switched on.
        var root = Obj(type.ToString(), null, false).transform;
        var guide = Add<TimmingGuide>("NoteField", root);
        NoteField(guide);
        Set(guide, "tutorialType", type);
        Set(guide, "bgm", bgm);
        // All three assets come from Resources/Timming. If an asset is missing, Resources.Load
        // returns null and that field is left null.
        Set(guide, "infoFile", Resources.Load<TextAsset>("Timming/info"));
        Set(guide, "sheetFile", Resources.Load<TextAsset>("Timming/sheet"));
        Set(guide, "audioClip", Resources.Load<AudioClip>("Timming/music"));
        Clip(Get<RectTransform>(guide, "realJudgeLine").gameObject.AddComponent<Animation>(), "RealJudgeLine", 0.5f);
        Move(guide, "offsetMilliText", Get<GameObject>(guide, "offsetMilliPanel").transform);
        Label(Get<GameObject>(guide, "tipPanel").transform, tip);
        // Demo passes null, so its nextGuide keeps whatever default the component has.
        if (next != null) Set(guide, "nextGuide", next);
        var tutorial = Tutorial(root, "Tutorial", pages);
        // The tutorial is switched on now, so it shows as soon as its guide's root is activated.
        tutorial.gameObject.SetActive(true);
        Set(guide, "noteSyncTurorial", tutorial);

        var judgement = Gear<TimmingJudgement>(guide, root);
        Get<UnityEvent>(judgement, "onEndJudge").AddListener(guide.OnEndJudgement);
        Get<UnityEvent<JUDGE, double, double>>(judgement, "onHitOffset").AddListener(guide.OnHitMilliText);
        // Four hotkey labels start empty and are stored on the judgement for it to fill.
        Set(judgement, "hotKeys", Enumerable.Range(0, 4).Select(i => Label(judgement.transform, string.Empty, "HotKey" + i)).ToArray());
        // The sync room passes no open callback and ignores the close command string; it only
        // tells the judgement that the option closed.
        Set(guide, "handler", Handler(root, Option.SCENE.Timming, null, _ => judgement.OnCloseOption()));
        return root.gameObject;
    }

    /// <summary>게임: 노트 필드, 기어, 판정, 게임 오버, 카드, 일시정지.</summary>
    private static void Game()
    {
        var generator = PlayField<NoteGenerator, CardSe, GearBox>("Game");
        // PlayField placed the generator under a root named after the scene, and the game over
        // screen and the handler join that same root.
        var root = generator.transform.parent;
        var over = Add<GameOver>("GameOver", root);
        Label(over.transform, "GAME OVER");
        var menu = Get<GameObject>(over, "menuWindow").AddComponent<MenuWindow>();
        // "retry" and "goSelect" are the same command strings used by the option menu, so both
        // paths reach the same OnCloseOption.
        MenuButton<TitleButtonUI>(menu, "Retry", () => generator.OnCloseOption("retry"));
        MenuButton<TitleButtonUI>(menu, "Select", () => generator.OnCloseOption("goSelect"));
        Chain(menu);
        Set(generator, "gameOver", over);
        Handler(root, Option.SCENE.Game, generator.OnOpenOption, generator.OnCloseOption);
    }

    /// <summary>노트를 치는 화면: 노트 필드, 기어, 판정, 카드와 그 소리, 효과, 타이머(게임 오버와 일시정지는 씬마다 더한다).</summary>
    private static T PlayField<T, TSe, TBox>(string name) where T : NoteGenerator where TSe : CardSe where TBox : GearBox
    {
        // The generic types let other scenes substitute their own generator, card sound and gear
        // box subclasses while sharing this layout.
        HitSound();
        var root = Obj(name).transform;
        var generator = Add<T>("NoteField", root);
        NoteField(generator);
        Label(Get<GameObject>(generator, "autoModePanel").transform, "AUTO PLAY");

        var judgement = Gear<Judgement>(generator, root);
        // Hits, misses and the end of judging are all forwarded to the generator.
        Get<UnityEvent<JUDGE, int>>(judgement, "onHitNote").AddListener(generator.OnNoteHit);
        Get<UnityEvent>(judgement, "onMissNote").AddListener(generator.OnNoteMiss);
        Get<UnityEvent>(judgement, "onEndJudge").AddListener(generator.OnEndJudgement);

        var cards = Add<CardActivator>("CardActivator", root);
        // Three card panels start inactive under the activator.
        Set(cards, "activePanels", Enumerable.Range(0, 3).Select(i => Add<CardActivePanel>("CardPanel" + i, cards.transform, false)).ToArray());
        Set(generator, "cardActivator", cards);
        var cardSe = Add<TSe>("CardSe", root);
        Set(cardSe, "seEffect", SharedAssets.seEffect);
        // The four card sounds are loaded by name and stored in this fixed order.
        Set(cardSe, "clips", new[] { "ActiveCard", "Recovery", "ShieldActive", "IneBoss" }.Select(n => SharedAssets.Clip(n)).ToArray());
        Set(generator, "cardSe", cardSe);

        var effecter = Add<GearEffecter>("GearEffecter", root);
        Set(effecter, "bgm", Get<AudioSource>(generator, "musicAudio"));
        Move(effecter, "fullComboText", Get<Animation>(effecter, "fullComboAnim").transform);
        Label(Get<Animation>(effecter, "newRecordAnim").transform, "NEW RECORD");

        var timer = Add<GameTimer>("GameTimer", root);
        Move(timer, "timerText", Get<GameObject>(timer, "timerPanel").transform);

        // The gear box gets the generator's back and base pivots, in that order. It is built last
        // so that both pivot fields are read after the rest of the layout exists.
        Set(Add<TBox>("GearBox", root), "gearContents", new[] { "gearBackPivot", "gearBasePivot" }.Select(p => Get<RectTransform>(generator, p)).ToArray());
        return generator;
    }

    /// <summary>타격음 재생기(SE_HIT 순서의 소리): 노트를 치거나 미리 보는 씬에 둔다.</summary>
    private static void HitSound() => Set(Add<DirectWav>("DirectWav"), "hitClips", SharedAssets.hitClips);

    /// <summary>노트 필드: 노트 프리팹과, 필드와 함께 내려가는 박자선.</summary>
    private static void NoteField(Generator generator)
    {
        Set(generator, "notePrefab", SharedAssets.notePrefab);
        Set(generator, "longNotePrefab", SharedAssets.longNotePrefab);
        // The beat bar manager lives on the generator's own object, and the generator holds a
        // reference to it.
        var beats = generator.gameObject.AddComponent<BeatBarManager>();
        Set(beats, "beatPrefab", SharedAssets.beatPrefab);
        Set(generator, "beatManager", beats);
    }

    /// <summary>기어 자리(스킨의 기어로 바뀔 자리표시), 판정, 콤보와 판정 글.</summary>
    private static T Gear<T>(Generator generator, Transform parent) where T : Judgement
    {
        // GearBack and GearBase start inactive under the generator's pivots. The judgement, combo
        // and judge texts go under the given parent instead.
        Set(generator, "gearBack", Add<GearBack>("GearBack", Get<Transform>(generator, "gearBackPivot"), false));
        Set(generator, "gearBase", Add<GearBase>("GearBase", Get<Transform>(generator, "gearBasePivot"), false));
        var judgement = Add<T>("Judgement", parent);
        Set(generator, "judgement", judgement);
        var combo = Add<ComboUI>("ComboUI", parent);
        Get<TMP_Text>(combo, "comboTitle").text = "COMBO";
        Get<TMP_Text>(combo, "rateTitle").text = "RATE";
        // The colour array has one default entry per JUDGE value below Count.
        Set(Add<JudgeUI>("JudgeUI", parent), "judgeColors", new JudgeUI.JudgeColor[(int)JUDGE.Count]);
        return judgement;
    }

    /// <summary>Escape 로 옵션을 여는 처리기.</summary>
    private static OptionHandler Handler(Transform parent, Option.SCENE scene, UnityAction onOpen, UnityAction<string> onClose)
    {
        var handler = Add<OptionHandler>("OptionHandler", parent);
        Set(handler, "optionType", scene);
        // The open callback is optional, while the close callback is always registered and
        // receives the command string.
        if (onOpen != null) Get<UnityEvent>(handler, "onOpenPause").AddListener(onOpen);
        Get<UnityEvent<string>>(handler, "onClosePause").AddListener(onClose);
        return handler;
    }

    public static TMP_Text Label(Transform parent, string text, string name = "Label")
    {
        var label = Add<TextMeshProUGUI>(name, parent);
        // Turns the two-character sequence backslash-n into a real line break, which is why the
        // texts in these files write \\n.
        label.text = text.Replace("\\n", "\n");
        return label;
    }

    /// <summary>켜졌을 때 보이는 표시가 있는 토글들.</summary>
    private static Toggle[] Toggles(Transform parent, string name, int count)
    {
        // The range starts at 1, so the names run from name1 to name plus count, for example
        // Level1 to Level15.
        return Enumerable.Range(1, count).Select(i => Check(Add<Toggle>(name + i, parent))).ToArray();
    }

    private static Toggle Check(Toggle toggle)
    {
        // The checkmark becomes the toggle's graphic, so it is shown only while the toggle is on.
        var mark = Add<Image>("Checkmark", toggle.transform);
        mark.sprite = SharedAssets.on;
        toggle.graphic = mark;
        return toggle;
    }

    /// <summary>대역이 새 자식으로 채운 필드의 오브젝트를 다른 부모 아래로 옮긴다.</summary>
    private static void Move(object target, string field, Transform parent)
    {
        // The field must hold a GameObject or a Component; any other type fails the cast.
        // SetParent with false keeps local position and scale rather than world ones.
        object value = Field(target, field).GetValue(target);
        (value as GameObject ?? ((Component)value).gameObject).transform.SetParent(parent, false);
    }

    /// <summary>새 자식으로 채운 필드를 자기 오브젝트의 컴포넌트로 바꾼다(애니메이션 이벤트는 자기 오브젝트로 간다).</summary>
    public static T Own<T>(Component target, string field) where T : Component
    {
        // The old object is destroyed and a new component is added to the target's own object. The
        // field then points at that new component.
        Object.Destroy(((Component)Field(target, field).GetValue(target)).gameObject);
        var own = target.gameObject.AddComponent<T>();
        Set(target, field, own);
        return own;
    }
}
