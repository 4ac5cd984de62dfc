/*
 * Registers four story-mode scene builders and defines them. Each builder creates its root objects
 * and attaches the scene's controller. It then fills the controller's fields with sub-components
 * and shared assets from SharedAssets and labels the text. Each sub-part is configured fully
 * before Set hands it to its controller. StoryMain is the hub of the story screen, and the
 * generator is the hub of the story game. The card selector is a separate root object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>스토리 모드: 스토리 화면, 스토리 게임, 마지막 엔딩, 그리고 결과 위에 덧씌우는 카드 고르기.</summary>
public static partial class Scenes
{
    static partial void RegisterStory()
    {
        // Each entry maps a scene name to its builder method. Assigning through the indexer again
        // under the same name would overwrite the entry.
        SceneManager.builders["StoryMain"] = StoryMainScene;
        SceneManager.builders["StoryGame"] = StoryGameScene;
        SceneManager.builders["FinalEnd"] = FinalEndScene;
        SceneManager.builders["SelectCard"] = SelectCardScene;
    }

    /// <summary>스토리 화면: 대화, 스테이지와 목숨, 체력, 곡 정보(미션과 보스 스킬), 가진 카드(Tab), 튜토리얼, 로딩.</summary>
    private static void StoryMainScene()
    {
        HitSound();
        var root = Obj("StoryMain").transform;
        var main = Add<StoryMain>("StoryMain", root);
        Clip(main.gameObject.AddComponent<Animation>(), "StoryMain_Start", 1f, "OnEndFadeIn");
        var mask = Own<Animation>(main, "screenMaskAnim");
        mask.playAutomatically = false;
        Clip(mask, "ScreenMask", 0.5f, "OnLoading");
        Set(main, "talkerPrefab", SharedAssets.talker);
        Set(main, "flowerPrefab", SharedAssets.flower);
        Set(main, "creditPrefab", SharedAssets.credit);

        // 멤버의 한마디
        Set(main, "talkSprites", Enumerable.Range(0, (int)STORY_CATEGORY.Count).Select(i => SharedAssets.Sprite("talk_" + (STORY_CATEGORY)i)).ToArray());
        var member = Get<CanvasGroup>(main, "memberGroup").transform;
        Move(main, "charactorImage", member);
        Move(main, "talkPanelImage", member);
        Set(main, "talkAnim", Add<TextAnimation>("talkAnim", Get<Image>(main, "talkPanelImage").transform));

        var info = Add<StoryMusicInfo>("MusicInfo", root);
        InfoPanel(info);
        Label(Get<TMPro.TMP_Text>(info, "infoMissionText").transform, "미션", "Title");
        Label(Get<TMPro.TMP_Text>(info, "infoBossSkillText").transform, "보스 스킬", "Title");
        Set(main, "musicInfo", info);
        // 조작판은 옵션 처리기와 함께 켜진다
        var handler = Handler(root, Option.SCENE.Main, null, main.OnCloseOption);
        Label(handler.transform, "Tab : 카드 보기   1 2 : 배속   Enter : 시작   ESC : 옵션", "Help");
        // The handler gets its help label first and is then switched off. The help line therefore
        // reappears only when the handler object is activated again.
        handler.gameObject.SetActive(false);
        Set(main, "optionHandler", handler);

        var life = Add<StoryLifePanel>("StoryLife", root);
        var hp = Get<Image>(life, "hpImage");
        // Filled type lets the image's fill amount show partial health instead of stretching the
        // sprite.
        hp.type = Image.Type.Filled;
        hp.sprite = SharedAssets.Sprite("hp");
        // Five toggles, Life1 to Life5, each with an enabled and a disabled image. The array keeps
        // creation order.
        Set(life, "lifeToggles", Enumerable.Range(1, 5).Select(i =>
        {
            var toggle = Add<StageToggle>("Life" + i, life.transform);
            Get<GameObject>(toggle, "enable").AddComponent<Image>().sprite = SharedAssets.Sprite("life");
            Get<GameObject>(toggle, "disable").AddComponent<Image>().sprite = SharedAssets.Sprite("life_empty");
            return toggle;
        }).ToArray());
        Set(main, "storyLife", life);

        var cards = Add<CardPanel>("CardPanel", root, false);
        Set(cards, "cardPrefab", SharedAssets.storyCard);
        Set(main, "cardPanel", cards);

        var waves = Obj("Waves", root).transform;
        // Each stage label's object is named after its text with spaces removed (STAGE 1 becomes
        // STAGE1). The array holds those GameObjects in list order.
        Set(main, "waveImages", new[] { "STAGE 1", "STAGE 2", "BOSS", "FINAL", "HIDDEN" }.Select(n => Label(waves, n, n.Replace(" ", string.Empty)).gameObject).ToArray());

        // In these regular literals, \\n is a backslash followed by an n, not a newline character.
        // The main tutorial has three pages and the boss tutorial has two.
        Set(main, "mainTutorial", Tutorial(root, "StoryTutorial",
            "스토리 모드입니다.\\n멤버마다 세 곡을 이기면 다음 멤버로 넘어갑니다.",
            "노트를 놓치면 체력이 줄고, 체력이 다하면 목숨을 하나 잃습니다.",
            "Tab 키로 가진 카드를, 1 2 키로 배속을 바꾸고 Enter 키로 시작합니다."));
        Set(main, "bossTutorial", Tutorial(root, "BossTutorial",
            "보스 스테이지입니다.\\n보스는 곡 도중에 스킬을 씁니다.",
            "곡 정보의 보스 스킬을 확인하세요."));

        // There are two loading screens. MainLoading sits under the scene root, while LoadingFader
        // is created without a parent, and each gets its own panel.
        var loading = Add<MainLoading>("MainLoading", root);
        Set(loading, "panel", Loading(loading.transform));
        var fader = Add<LoadingFader>("LoadingFader");
        Set(fader, "panel", Loading(fader.transform));
    }

    /// <summary>스토리 게임: 게임과 같은 화면에 보스 스킬, 보스 효과, 알림, 스토리의 게임 오버(대화, 스토리 실패)를 더한다.</summary>
    private static void StoryGameScene()
    {
        // PlayField builds the common game screen from the story-specific generator, sound-effect
        // and gear types. Everything else in this scene hangs off the generator's parent.
        var generator = PlayField<StoryGenerator, StorySE, StoryGearBox>("StoryGame");
        var root = generator.transform.parent;
        Move(generator, "bossStanding", root);

        // The cardSe field is typed as CardSe, so it is cast to StorySE. The cast throws if that
        // field holds any other type.
        var se = (StorySE)Get<CardSe>(generator, "cardSe");
        Set(se, "seEffect", SharedAssets.cardSeEffect);
        // 징버거: 가진 카드를 보여 주고 없앤다
        var burger = Get<GameObject>(se, "burgerFx");
        // The object is switched off before components are added, so BurgerSkill and
        // BurgerCardPanel do not run Awake until it is activated.
        burger.SetActive(false);
        var burgerSkill = burger.AddComponent<BurgerSkill>();
        var burgerCards = burger.AddComponent<BurgerCardPanel>();
        Set(burgerCards, "cardPrefab", SharedAssets.storyCard);
        // Besides the events that Clip attaches, this adds a time-0 event that calls
        // UpdateCardPanel on the clip's first frame.
        Clip(Own<Animation>(burgerSkill, "anim"), "JingburgerSkill", 2f, "PlayFx", "PlayAudio").AddEvent(new AnimationEvent { time = 0, functionName = "UpdateCardPanel" });
        var lilpa = Add<LilpaSkill>("lilpaSkill", se.transform, false);
        // Eight seconds at 44100 Hz makes 352800 silent samples.
        Get<AudioSource>(lilpa, "whiteNoice").clip = SharedAssets.Clip("WhiteNoise", 8f);
        Set(se, "lilpaSkill", lilpa);
        var jururu = Add<JururuBlind>("jururuBlind", se.transform, false);
        Clip(Get<Animation>(jururu, "anim"), "JururuBlind", 1f);
        var blind = Get<GameObject>(jururu, "panel");
        blind.AddComponent<Image>().sprite = SharedAssets.Sprite("jururu_blind");
        blind.SetActive(false);
        Set(se, "jururuBlind", jururu);

        var boss = Add<BossSkillActive>("BossSkill", root);
        var anim = Own<Animation>(boss, "anim");
        anim.playAutomatically = false;
        Clip(anim, "BossSkillActive", 2f);
        // The jammer clip lasts two seconds and calls OnJammer at the one-second mark, halfway
        // through.
        Clip(anim, "BossSkillJammer", 2f).AddEvent(new AnimationEvent { time = 1f, functionName = "OnJammer" });
        Get<AudioSource>(boss, "jammerVoice").clip = SharedAssets.Clip("Jammer");
        Set(generator, "bossSkill", boss);
        Clip(Get<Animation>(Add<StorySystemPopup>("StorySystemPopup", root), "anim"), "SystemPopup", 1.5f);

        var over = Add<StoryGameOver>("GameOver", root);
        Label(over.transform, "GAME OVER");
        Label(Get<GameObject>(over, "menuWindow").transform, "Enter : 스토리로");
        Set(over, "talkerPrefab", SharedAssets.talker);
        // The story-over panel gets its own StoryGameOverEnd and is hidden. Its text animation,
        // fail label and Enter label are all built underneath it.
        var end = Get<GameObject>(over, "storyOverPanel").AddComponent<StoryGameOverEnd>();
        end.gameObject.SetActive(false);
        Set(end, "textAnim", Add<TextAnimation>("textAnim", end.transform));
        Label(Get<GameObject>(end, "failPanel").transform, "STORY OVER");
        Label(Get<GameObject>(end, "submitPanel").transform, "Enter : 타이틀로");
        Set(generator, "gameOver", over);
        // Unlike the story screen, this scene passes both an open and a close callback and keeps
        // no reference to the handler.
        Handler(root, Option.SCENE.Story, generator.OnOpenOption, generator.OnCloseOption);
    }

    /// <summary>마지막 엔딩: 엔딩 장면이 끝나면 Title 로.</summary>
    private static void FinalEndScene()
    {
        var end = Add<FinalEnd>("FinalEnd");
        Clip(end.gameObject.AddComponent<Animation>(), "FinalEnd", 6f, "OnGoTitle");
        Label(end.transform, "THE END\\n플레이해 주셔서 감사합니다.");
    }

    /// <summary>카드 고르기(결과 위에 덧씌움): 뽑은 카드 세 장, ← → 로 고르고 Enter 로 결정.</summary>
    private static void SelectCardScene()
    {
        var selector = Add<CardSelector>("SelectCard");
        Label(selector.transform, "보상 카드를 고르세요", "Title");
        // Three cards, Card0 to Card2, each go through SharedAssets.Card so that their ▶ mark
        // starts hidden.
        Set(selector, "cards", Enumerable.Range(0, 3).Select(i => SharedAssets.Card(Add<EquipCardObject>("Card" + i, selector.transform))).ToArray());
        Label(selector.transform, "← → : 고르기   Enter : 결정", "Help");
    }
}
