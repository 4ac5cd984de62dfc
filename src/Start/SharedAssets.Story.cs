/*
 * Builds the story-mode prefabs and keeps them in static fields for scenes to use: the dialogue
 * window, a card, the card sound effect, the stage map and the ending credits. Each builder
 * creates its object with Prefab, fills its fields with placeholder sprites and clips, and labels
 * its text. Card is public because the card-select scene also runs it on its own three cards.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>스토리 모드의 프리팹: 대화창, 카드 한 장, 카드 소리, 스테이지 지도, 엔딩 크레딧.</summary>
public static partial class SharedAssets
{
    public static StoryTalker talker;
    public static EquipCardObject storyCard;
    public static CardSeEffect cardSeEffect;
    public static StageFlower flower;
    public static EndingCredit credit;

    static partial void CreateStory(ResourceBundle resource)
    {
        talker = Talker();
        storyCard = Card(Prefab<EquipCardObject>("Card"));
        cardSeEffect = Prefab<CardSeEffect>("CardSeEffect");
        flower = Flower();
        credit = Credit();
    }

    /// <summary>대화창: 배경, 이름, 한 글자씩 나오는 대사, 다음 표시, 왼쪽과 오른쪽 인물, Escape 를 길게 누르는 건너뛰기.</summary>
    private static StoryTalker Talker()
    {
        var talker = Prefab<StoryTalker>("StoryTalker");
        var skip = Scenes.Get<GameObject>(talker, "skipButton").transform;
        Scenes.Label(skip, "ESC 길게 누르기 : 건너뛰기");
        var circle = Scenes.Get<Image>(talker, "skipCircle");
        circle.type = Image.Type.Filled;
        circle.sprite = Sprite("skip");
        // Reparents the filled skip circle under the skip button with worldPositionStays false, so
        // its local values now apply relative to the button.
        circle.transform.SetParent(skip, false);
        Scenes.Set(talker, "textAnim", Scenes.Add<TextAnimation>("textAnim", talker.transform));
        Scenes.Label(Scenes.Get<GameObject>(talker, "textPointer").transform, "▼");
        // Both speakers come from the same builder and differ only in the isLeft flag.
        Scenes.Set(talker, "leftCharactor", Charactor(talker.transform, "leftCharactor", true));
        Scenes.Set(talker, "rightCharactor", Charactor(talker.transform, "rightCharactor", false));
        var bgm = Scenes.Get<AudioSource>(talker, "audioBgm");
        // The placeholder is eight seconds long and loops.
        bgm.clip = Clip("StoryBGM", 8f);
        bgm.loop = true;
        return talker;
    }

    private static StoryCharactor Charactor(Transform parent, string name, bool isLeft)
    {
        var charactor = Scenes.Add<StoryCharactor>(name, parent);
        charactor.gameObject.AddComponent<Image>();
        // A 0.2-second clip on the character's own object. Speaking shows the character white, and
        // silence shows it gray.
        Scenes.Clip(charactor.gameObject.AddComponent<Animation>(), "Charactor", 0.2f);
        Scenes.Set(charactor, "isLeft", isLeft);
        Scenes.Set(charactor, "talkColor", Color.white);
        Scenes.Set(charactor, "untalkColor", Color.gray);
        return charactor;
    }

    /// <summary>카드 한 장: 그림, 이름, 종류, 설명, 고른 표시(처음에는 꺼짐).</summary>
    public static EquipCardObject Card(EquipCardObject card)
    {
        var selected = Scenes.Get<GameObject>(card, "selectedObject");
        Scenes.Label(selected.transform, "▶");
        selected.SetActive(false);
        return card;
    }

    /// <summary>스테이지 지도: 멤버 넷의 칸(깨면 멤버 그림, 아니면 물음표)과 그 사이의 선, 숨겨진 칸.</summary>
    private static StageFlower Flower()
    {
        var flower = Prefab<StageFlower>("StageFlower");
        var line = Scenes.Get<Image>(flower, "backLine");
        line.type = Image.Type.Filled;
        line.sprite = Sprite("line");
        // Each character of the key string gives two sprites, f<k>01 and f<k>02. Eight characters
        // therefore give sixteen sprites in the order fi01, fi02, fb01, fb02 and so on.
        Scenes.Set(flower, "memberSprites", "ibljgvdw".SelectMany(k => new[] { Sprite("f" + k + "01"), Sprite("f" + k + "02") }).ToArray());
        // Creates four panels, Stage1 to Stage4, plus one hidden panel built by the same
        // FlowPanel.
        Scenes.Set(flower, "flowPanels", Enumerable.Range(1, 4).Select(i => FlowPanel(flower.transform, "Stage" + i)).ToArray());
        Scenes.Set(flower, "hiddenPanel", FlowPanel(flower.transform, "Hidden"));
        Scenes.Get<AudioSource>(flower, "wakgoodVoice").clip = Clip("w09");
        return flower;
    }

    private static StageFlowPanel FlowPanel(Transform parent, string name)
    {
        var panel = Scenes.Add<StageFlowPanel>(name, parent);
        var anim = Scenes.Own<Animation>(panel, "anim");
        anim.playAutomatically = false;
        // Autoplay is off, so neither clip runs until asked. StageClear carries OnChangeDefeat,
        // and StageStart carries no event name.
        Scenes.Clip(anim, "StageClear", 0.5f, "OnChangeDefeat");
        Scenes.Clip(anim, "StageStart", 0.5f);
        Scenes.Get<Image>(panel, "queastionImage").sprite = Sprite("question");
        Scenes.Get<Image>(panel, "blind").sprite = Sprite("blind");
        return panel;
    }

    /// <summary>엔딩 크레딧: 올라가는 글, 빨리 감기와 확인 안내. 스토리 화면이 직접 돌리므로 컴포넌트는 꺼 둔다.</summary>
    private static EndingCredit Credit()
    {
        var credit = Prefab<EndingCredit>("EndingCredit");
        // enabled = false stops Unity from calling this component's Update and similar callbacks.
        credit.enabled = false;
        var text = Scenes.Get<RectTransform>(credit, "textRect");
        text.sizeDelta = new Vector2(1920, 800);
        Scenes.Label(text, "DALTENIA\\n\\nTHANK YOU FOR PLAYING", "creditText");
        Scenes.Label(Scenes.Get<GameObject>(credit, "speedButton").transform, "ESC : 빨리 감기");
        Scenes.Label(Scenes.Get<GameObject>(credit, "confirmButton").transform, "Enter : 확인");
        // Thirty seconds at 44100 Hz makes 1,323,000 silent samples.
        Scenes.Get<AudioSource>(credit, "bgmSource").clip = Clip("Credit", 30f);
        return credit;
    }
}
