/*
 * Builds two editor scenes in code. The chart editor gets a gear, a generator, and info, playback,
 * menu, file and song-info windows, all wired together by hand. The chart cutter receives its
 * folder, file and cut range from the cut array. RegisterEditor adds both builders to the scene
 * table. ChartEditor fills the static bundle values itself, because it does not run through
 * DataLoad. The helpers at the end size, move and wire the objects these builders create.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>SheetCutter 의 인스펙터 값: 곡 폴더, 채보 파일 이름(모드 앞), 자를 구간의 시작과 끝(ms).</summary>
    public static string[] cut;

    /// <summary>
    /// Entries are keyed by scene name, so registering again replaces the builders rather than
    /// adding new ones.
    /// </summary>
    static partial void RegisterEditor()
    {
        SceneManager.builders["Editor"] = ChartEditor;
        SceneManager.builders["SheetCutter"] = ChartCutter;
    }

    /// <summary>
    /// 채보 에디터: 가운데 기어(판정선 위로 박자 칸과 노트가 흐른다), 오른쪽 정보 창, 아래 재생 바, 왼쪽 위 메뉴,
    /// 왼쪽의 파일 창과 곡 정보 창. 캔버스의 레이캐스터가 마우스 아래의 박자 줄을 찾는다.
    /// </summary>
    private static void ChartEditor()
    {
        // Persistent returns at once when a Popup instance already exists, so coming from other
        // scenes does not duplicate the shared objects.
        Persistent();
        // DataLoad 를 거치지 않고 열리므로, 그때 채워지던 정적 값은 에셋의 것으로 둔다.
        var closet = Engine.GetSharedAsset<ClosetBundle>();
        // The ??= assignments keep any values already set by an earlier DataLoad and only fill the
        // ones that are null.
        closet.value ??= new Closet();
        BundlePackage.closet ??= closet.value;
        BundlePackage.resourceBundle ??= Engine.GetSharedAsset<ResourceBundle>();

        var root = Add<GraphicRaycaster>("Editor");
        // Moves the root to the middle of a 1920×1080 layout, so the children's positions below
        // are measured from the screen centre.
        root.transform.localPosition = new Vector3(960, 540);
        var back = Add<EditBackground>("Background", root.transform);
        Set(back, "sprites", SharedAssets.backgrounds);
        Get<Image>(back, "backImage").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);

        // 기어(판정선이 y=0): 뒤판과 판정 UI 는 레이캐스트에서 박자 줄 뒤에 오도록 생성기보다 먼저 둔다.
        var gear = Add<EditGearBox>("Gear", root.transform);
        // With the bottom-centre pivot from EditRect, the gear's bottom edge sits 440 below the
        // centre, and its 1080-tall rect extends upward from there.
        EditRect(gear, 0, -440, 500, 1080);
        EditRect(Get<Image>(gear, "backImage"), 0, 0, 500, 1080);
        var gearBack = Add<GearBack>("GearBack", gear.transform);
        var lanes = Enumerable.Range(0, 4).Select(i =>
        {
            var lane = Add<JudgeLine>("Lane" + i, gearBack.transform);
            Set(lane, "index", i);
            // Each lane sits on y 0, at the x that GearBack.IndexToLocalX gives for its index.
            lane.transform.localPosition = new Vector3(GearBack.IndexToLocalX(i), 0);
            return lane;
        }).ToArray();
        Set(gearBack, "judgeLines", lanes);
        var gearBase = Add<GearBase>("GearBase", gear.transform);
        Set(gearBase, "gearButtons", Enumerable.Range(0, 4).Select(i => Add<Toggle>("Button" + i, gearBase.transform)).ToArray());
        // The gear buttons are handed to GearBack only after both the lanes and the buttons exist.
        gearBack.SetupButtons(gearBase.GetGearButtons());
        // 게임의 생성기들이 하듯 판정에 기어의 판정선을 건넨다(EditGenerator 에는 이 호출이 없다).
        Add<Judgement>("Judgement", gear.transform).SetupJudgeLine(gearBack.GetJudgeLines());
        Add<ComboUI>("ComboUI", gear.transform);
        Set(Add<JudgeUI>("JudgeUI", gear.transform), "judgeColors", new JudgeUI.JudgeColor[5]);
        HitSound();

        // 생성기: 시간만큼 아래로 흐르고, 싱크 피벗 아래에 박자 칸과 노트, 누른 자리(startLine)가 있다.
        var generator = Add<EditGenerator>("Generator", gear.transform);
        // The beat bar manager is placed on the generator's own object rather than on a child.
        var beats = generator.gameObject.AddComponent<EditBeatBarManager>();
        var sync = Get<RectTransform>(generator, "syncPivot");
        // Beat bars, notes and startLine all sit under syncPivot, so anything that moves the pivot
        // moves all of them together.
        EditUnder(beats, sync, "beatParent");
        EditUnder(generator, sync, "noteParent", "startLine");
        Set(beats, "beatPrefab", SharedAssets.editBeatBar);
        Set(generator, "beatManager", beats);
        Set(generator, "gearRect", gear.transform);
        Set(generator, "raycaster", root);
        var notes = Get<Transform>(generator, "noteParent");
        // Placed-note templates go under noteParent. The preview templates go under the gear and
        // get no clips, because their clip name is null.
        Set(generator, "notePrefab", EditNoteTemplate<EditNote>("EditNote", notes, "Note"));
        Set(generator, "longNotePrefab", EditNoteTemplate<EditLongNote>("EditLongNote", notes, "LongNote"));
        Set(generator, "previewNote", EditNoteTemplate<EditPreviewNote>("PreviewNote", gear.transform, null));
        Set(generator, "previewLongNote", EditNoteTemplate<EditPreviewLongNote>("PreviewLongNote", gear.transform, null));
        var perfect = Add<Image>("PerfectArea", gear.transform);
        // The perfect area starts hidden and takes no raycasts, so it does not intercept clicks
        // meant for the beat rows under it.
        perfect.raycastTarget = false;
        perfect.enabled = false;
        Set(generator, "perfectArea", perfect.transform);

        Handler(root.transform, Option.SCENE.Editor, generator.OnOpenOption, generator.OnCloseOption);

        // 정보 창: 이름, 박자, BPM, 콤보 수, 모드와 레벨과 제작자, 켜고 끄는 것들, 속도와 스냅.
        var info = Add<EditInfoUI>("Info", root.transform);
        info.transform.localPosition = new Vector3(650, 0);
        Set(info, "backImage", back.gameObject);
        Set(info, "perfectAreaImage", perfect);
        Add<Text>("Label", Get<GameObject>(info, "autoPanel").transform).text = "AUTO";
        Get<Toggle>(info, "backToggle").onValueChanged.AddListener(info.OnBackToggle);
        Get<Toggle>(info, "autoToggle").onValueChanged.AddListener(info.OnAutoToggle);
        Get<Toggle>(info, "plusToggle").onValueChanged.AddListener(info.OnPlusToggle);
        Get<Toggle>(info, "observeToggle").onValueChanged.AddListener(info.OnObserveToggle);
        var mode = Get<Dropdown>(info, "modeDrop");
        // Options are the MODE names from value 0 up to MODE.Count, excluding Count itself.
        mode.AddOptions(Enumerable.Range(0, (int)MODE.Count).Select(m => ((MODE)m).ToString()).ToList());
        mode.onValueChanged.AddListener(_ => info.OnChangeMode());
        var level = Get<Dropdown>(info, "levelDrop");
        // Options run from 1 to 15, so dropdown index 0 means level 1.
        level.AddOptions(Enumerable.Range(1, 15).Select(l => l.ToString()).ToList());
        level.onValueChanged.AddListener(_ => info.OnChangeLevel());
        foreach (var drop in new[] { mode, level })
        {
            // Each dropdown gets a caption Text here, and RefreshShownValue then shows the current
            // option in it.
            drop.captionText = Add<Text>("Label", drop.transform);
            drop.RefreshShownValue();
        }
        Get<InputField>(info, "makerField").onEndEdit.AddListener(_ => info.OnChangeMaker());

        // 재생 바: 누른 가로 자리가 곡의 자리(가운데가 절반).
        var slider = Add<EditSliderUI>("Slider", root.transform);
        slider.transform.localPosition = new Vector3(0, -500);
        // The Play label is stored in playButtonText; the Stop label is not stored.
        Set(slider, "playButtonText", EditButton(slider.transform, "PlayButton", "Play", -900, 0, slider.OnPlayButton));
        EditButton(slider.transform, "StopButton", "Stop", -800, 0, slider.OnStopButton);

        var top = Add<TopMenu>("TopMenu", root.transform);
        top.transform.localPosition = new Vector3(-900, 500);
        // Each entry is written as name:label, and the File and Edit titles sit 120 apart along x.
        Set(top, "menuContents", new[]
        {
            EditMenu(top, TOP_MENU.File, 0, "OpenMusic:노래 열기 (Ctrl+W)", "NewSheet:새로 만들기 (Ctrl+N)", "OpenSheet:열기 (Ctrl+O)",
                "SaveSheet:저장 (Ctrl+S)", "SaveSheetAs:다른 이름으로 저장 (Ctrl+Shift+S)"),
            EditMenu(top, TOP_MENU.Edit, 120, "MusicInfo:곡 정보 (Ctrl+Q)", "ClearNotes:노트 모두 지우기 (Ctrl+E)"),
        });

        // 파일 창: 목록(누르면 고르고, 두 번 누르면 연다), 이름 칸, 확인과 취소.
        var directory = Add<EditDirectory>("Directory", root.transform);
        directory.transform.localPosition = new Vector3(-600, 0);
        var panel = Get<GameObject>(directory, "panel").transform;
        // The file panel starts closed.
        panel.gameObject.SetActive(false);
        EditUnder(directory, panel, "fileParent", "titleText", "inputField");
        // fileParent has just been moved into the panel, so the file template ends up inside the
        // panel too.
        var file = Add<EditFile>("File", Get<Transform>(directory, "fileParent"), false);
        Set(file, "overlayColor", new Color(1f, 1f, 1f, 0.5f));
        Set(file, "selectedColor", Color.yellow);
        Set(directory, "filePrefab", file);
        // EditButton returns the Label, so its parent is the confirm button; the directory's
        // confirmText object is moved under that button, next to the empty Label.
        EditUnder(directory, EditButton(panel, "ConfirmButton", string.Empty, 100, -300, directory.OnConfirm).transform.parent, "confirmText");
        EditButton(panel, "CancelButton", "취소", 200, -300, directory.OnCancel);

        // 곡 정보 창: 제목, 가수, BPM, 주소, 버전, 시간, 분류 둘, 박자.
        var musicInfo = Add<EditMusicInfo>("MusicInfoWindow", root.transform);
        musicInfo.transform.localPosition = new Vector3(-600, 0);
        var infoPanel = Get<GameObject>(musicInfo, "panel").transform;
        EditUnder(musicInfo, infoPanel, "cancelButton", "windowText", "titleText", "artistText", "bpmText", "urlText", "versionText", "timeText",
            "musicCategoryDropdown", "storyCategoryDropdown", "meterDropdown");
        var cancel = Get<GameObject>(musicInfo, "cancelButton");
        // The cancel object comes from the window's field and gets its Button here, instead of
        // being built by EditButton.
        cancel.AddComponent<Button>().onClick.AddListener(musicInfo.OnCancel);
        Add<Text>("Label", cancel.transform).text = "취소";
        EditButton(infoPanel, "ApplyButton", "확인", 100, -300, musicInfo.OnConfirm);
        // Options are 3/4 then 4/4, so index 0 is 3/4. The two category dropdowns get no options
        // here.
        Get<TMP_Dropdown>(musicInfo, "meterDropdown").AddOptions(new List<string> { "3/4", "4/4" });
        foreach (var name in new[] { "musicCategoryDropdown", "storyCategoryDropdown", "meterDropdown" })
        {
            var drop = Get<TMP_Dropdown>(musicInfo, name);
            drop.captionText = Add<TextMeshProUGUI>("Label", drop.transform);
            drop.RefreshShownValue();
        }
    }

    /// <summary>채보 자르기: 곡의 모드마다 `파일 모드` 채보에서 구간의 노트를 빼고 뒤의 노트를 당겨 저장한다.</summary>
    private static void ChartCutter()
    {
        Persistent();
        var cutter = Add<SheetCutter>("SheetCutter");
        // Reads the four values Program takes after --cut, in this order: folder, file, start and
        // end.
        Set(cutter, "folderName", cut[0]);
        Set(cutter, "fileName", cut[1]);
        // Parsed with the invariant culture, so "1500.5" reads the same under any system locale;
        // text that is not a number throws FormatException.
        Set(cutter, "startMiliSec", double.Parse(cut[2], CultureInfo.InvariantCulture));
        Set(cutter, "endMiliSec", double.Parse(cut[3], CultureInfo.InvariantCulture));
    }

    /// <summary>아래 가운데가 피벗인 자리와 크기(기어 안의 것은 판정선 위로 자란다).</summary>
    public static RectTransform EditRect(Component c, float x, float y, float width, float height)
    {
        var rect = c.GetComponent<RectTransform>();
        // With a bottom-centre pivot, localPosition sets the middle of the bottom edge and the
        // height extends upward: a 10-tall note at y 0 spans 0 to 10.
        rect.pivot = new Vector2(0.5f, 0f);
        rect.sizeDelta = new Vector2(width, height);
        rect.localPosition = new Vector3(x, y);
        return rect;
    }

    /// <summary>대역이 채운 직렬화 필드의 오브젝트를 씬에서의 부모 아래로 옮긴다.</summary>
    private static void EditUnder(Component owner, Transform parent, params string[] fields)
    {
        foreach (var field in fields)
        {
            // A field may hold a GameObject or a component; for a component, its GameObject is
            // moved. SetParent with false keeps the local position rather than the world position.
            var value = Get<UnityEngine.Object>(owner, field);
            (value as GameObject ?? ((Component)value).gameObject).transform.SetParent(parent, false);
        }
    }

    /// <summary>글이 달린 버튼. 그 글을 돌려준다.</summary>
    private static Text EditButton(Transform parent, string name, string label, float x, float y, UnityAction onClick)
    {
        var button = Add<Button>(name, parent);
        button.transform.localPosition = new Vector3(x, y);
        button.onClick.AddListener(onClick);
        var text = Add<Text>("Label", button.transform);
        text.text = label;
        return text;
    }

    /// <summary>위 메뉴 하나: 누르면 항목 창이 열리고, 항목(`이름:글`)은 제 번호로 TopMenu 에 간다.</summary>
    private static TopMenuContent EditMenu(TopMenu top, TOP_MENU menu, float x, params string[] entries)
    {
        var content = Add<TopMenuContent>(menu + "Content", top.transform, false);
        // Clicking the title button shows the content window.
        var title = EditButton(top.transform, menu.ToString(), menu.ToString(), x, 0, () => content.gameObject.SetActive(true));
        Set(content, "menu", menu);
        Set(content, "menuRect", title.transform.parent);
        Set(content, "contentRect", content.transform);
        // The content opens 100 to the right of its title and 150 below it, so the Edit menu at x
        // 120 opens at (220, -150).
        content.transform.localPosition = new Vector3(x + 100, -150);
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
        for (int i = 0; i < entries.Length; i++)
        {
            // Copied on each pass so that each click handler keeps its own row number instead of
            // the loop's final i.
            int index = i;
            string[] entry = entries[i].Split(':');
            // Rows step down 50 from y 100, so the third entry sits at y 0.
            var label = EditButton(content.transform, entry[0], entry[1], 0, 100 - 50 * i, () => content.OnSelectedElement(index));
            label.transform.parent.gameObject.AddComponent<TopMenuElement>();
        }
        return content;
    }

    /// <summary>
    /// 에디터의 노트: 판정 줄에서 위로 그려지는 작은 그림(지우기는 그 노트를 우클릭), 설치와 지우기 애니메이션,
    /// 지우기가 끝나면 OnDestroyNote.
    /// </summary>
    private static T EditNoteTemplate<T>(string name, Transform parent, string clip) where T : Note
    {
        var note = Add<T>(name, parent, false);
        // Every note and its images are 120 wide and 10 tall, with a bottom-centre pivot, so they
        // draw upward from their row.
        note.rectTransform = EditRect(note, 0, 0, 120, 10);
        EditRect(Get<Image>(note, "noteImage"), 0, 0, 120, 10);
        if (note is LongNote)
        {
            // The tail and line images of a long note get the same size and take no raycasts, so
            // clicks pass through them.
            foreach (var field in new[] { "tailNoteImage", "lineImage" }) EditRect(Get<Image>(note, field), 0, 0, 120, 10).GetComponent<Image>().raycastTarget = false;
        }
        Set(note, "hitPointPrefab", SharedAssets.hitPoint);
        var anim = note.gameObject.AddComponent<Animation>();
        Set(note, "anim", anim);
        // Placed notes get 0.2 s _Set and _Remove clips, and the remove clip sends OnDestroyNote
        // when it ends.
        if (clip != null)
        {
            Clip(anim, clip + "_Set", 0.2f);
            Clip(anim, clip + "_Remove", 0.2f, "OnDestroyNote");
        }
        return note;
    }
}
