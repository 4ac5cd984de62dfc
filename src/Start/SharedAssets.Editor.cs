/*
 * Builds the editor prefabs once. The first is a hit-point image carrying EditHitLine. The second
 * is a one-beat bar whose sixteen snap lines are stacked by a VerticalLayoutGroup, with a lane
 * container and a bar-count text kept outside that layout.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>에디터의 에셋: 한 박자 칸 프리팹, 관찰 모드의 타격 표시.</summary>
public static partial class SharedAssets
{
    public static EditBeatBar editBeatBar;
    public static Image hitPoint;

    static partial void CreateEditor(ResourceBundle resource)
    {
        hitPoint = Prefab<Image>("HitPoint");
        hitPoint.gameObject.AddComponent<EditHitLine>();

        // 한 박자: 스냅 줄 16개를 레이아웃이 위에서부터 나눠 놓고, 맨 아래 줄이 박자다.
        editBeatBar = Prefab<EditBeatBar>("Beat");
        editBeatBar.gameObject.AddComponent<VerticalLayoutGroup>();
        Scenes.EditRect(editBeatBar, 0, 0, 500, 0);
        Scenes.Set(editBeatBar, "barLines", Enumerable.Range(0, 16).Select(i =>
        {
            var line = Scenes.Add<EditBeatBarLine>("Line" + i, editBeatBar.transform);
            Scenes.EditRect(line, 0, 0, 500, 0);
            var image = Scenes.Get<Image>(line, "lineImage");
            // The visible line ignores raycasts, so pointer input reaches the event image. That
            // image's BeatBarLineHandler points back to this line.
            image.raycastTarget = false;
            Scenes.EditRect(image, 0, 0, 500, 2);
            var handler = Scenes.Get<Image>(line, "eventImage");
            Scenes.EditRect(handler, 0, 0, 500, 1);
            Scenes.Set(handler.gameObject.AddComponent<BeatBarLineHandler>(), "editBeatLine", line);
            return line;
        }).ToArray());
        var lanes = Scenes.Obj("Lanes", editBeatBar.transform);
        // ignoreLayout keeps the lane container, and later the count text, out of the vertical
        // stack. Their positions are set by hand: lane i at GearBack.IndexToLocalX(i) and the
        // count at x = -300.
        lanes.AddComponent<LayoutElement>().ignoreLayout = true;
        Scenes.Set(editBeatBar, "verticalLines", Enumerable.Range(0, 4)
            .Select(i => Scenes.EditRect(Scenes.Obj("VerticalLine" + i, lanes.transform).transform, GearBack.IndexToLocalX(i), 0, 125, 0)).ToArray());
        var count = Scenes.Get<TMP_Text>(editBeatBar, "barCountText");
        count.raycastTarget = false;
        count.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        count.transform.localPosition = new Vector3(-300, 0);
    }
}
