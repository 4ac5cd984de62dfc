/*
 * Builds the note and beat prefabs, the hit clips and rank sprites, and one gear bundle per skin.
 * The bundles are stored on the ResourceBundle passed in, replacing the empty array that
 * SharedAssets.Create set before registering that same instance. Gear runs once for each
 * SKIN_MEMBER value below COUNT and derives every asset name from the lower-cased skin name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class SharedAssets
{
    public static Note notePrefab;
    public static LongNote longNotePrefab;
    public static BeatBar beatPrefab;

    /// <summary>타격음(SE_HIT 순서).</summary>
    public static AudioClip[] hitClips;

    /// <summary>랭크 그림(Noob..Kagae, 그리고 Mark), 켜진 칸, 자물쇠.</summary>
    public static Sprite[] ranks;
    public static Sprite on;
    public static Sprite locked;

    static partial void CreateNormal(ResourceBundle resource)
    {
        notePrefab = NotePrefab<Note>("Note");
        longNotePrefab = NotePrefab<LongNote>("LongNote");
        beatPrefab = Prefab<BeatBar>("BeatBar");
        Scenes.Set(beatPrefab, "barLine", Scenes.Add<BeatBarLine>("barLine", beatPrefab.transform));
        hitClips = Enumerable.Range(0, (int)SE_HIT.COUNT).Select(i => Clip(((SE_HIT)i).ToString())).ToArray();
        // This makes seven sprites: rank_ plus the names of RANK values 0 to 5, then rank_Mark at
        // index 6.
        ranks = Enumerable.Range(0, 6).Select(i => Sprite("rank_" + (RANK)i)).Append(Sprite("rank_Mark")).ToArray();
        on = Sprite("on");
        locked = Sprite("lock");
        Scenes.Set(resource, "gearBundles", Enumerable.Range(0, (int)SKIN_MEMBER.COUNT).Select(i => Gear((SKIN_MEMBER)i)).ToArray());
    }

    /// <summary>
    /// Destroys the object that the note's rectTransform field points to and points the field at
    /// the note's own transform. Destroy is deferred to the end of the frame, and the cast requires
    /// that transform to be a RectTransform.
    /// </summary>
    private static T NotePrefab<T>(string name) where T : Note
    {
        var note = Prefab<T>(name);
        Object.Destroy(note.rectTransform.gameObject);
        note.rectTransform = (RectTransform)note.transform;
        return note;
    }

    /// <summary>스킨 하나의 기어: 판정선 넷과 체력 게이지가 있는 뒤판, 키 버튼 넷과 속도, 점수가 있는 앞판, 노트 그림과 소리.</summary>
    private static GearBundle Gear(SKIN_MEMBER skin)
    {
        string key = skin.ToString().ToLower();
        var back = Prefab<GearBack>("GearBack_" + key);
        var hp = Scenes.Get<Image>(back, "hpImage");
        hp.type = Image.Type.Filled;
        hp.sprite = Sprite("hp");
        Scenes.Set(back, "judgeLines", Enumerable.Range(0, 4).Select(i =>
        {
            var line = Scenes.Add<JudgeLine>("JudgeLine" + i, back.transform);
            // Each judge line stores its lane index, from 0 to 3.
            Scenes.Set(line, "index", i);
            return line;
        }).ToArray());

        var front = Prefab<GearBase>("GearBase_" + key);
        Scenes.Set(front, "gearButtons", Enumerable.Range(0, 4).Select(i => Scenes.Add<Toggle>("GearButton" + i, front.transform)).ToArray());

        // For the WAKGOOD skin, Notes("long_c") yields wakgood_long_c0 to wakgood_long_c3, one
        // sprite for each of the four lanes.
        Sprite[] Notes(string kind) => Enumerable.Range(0, 4).Select(i => Sprite(key + "_" + kind + i)).ToArray();
        return new GearBundle
        {
            gearID = skin,
            gearBasement = back,
            gearBase = front,
            previewLine = Sprite(key + "_line"),
            judgeBarNormal = Sprite(key + "_judgebar"),
            judgeBarCircle = Sprite(key + "_judgebar_c"),
            singleNote = Notes("note"),
            longNote = Notes("long"),
            singleNoteC = Notes("note_c"),
            longNoteC = Notes("long_c"),
            audio = new GearBundle.GearAudio { equip = Clip(key + "_equip"), fullCombo = Clip(key + "_fullcombo"), gameOver = Clip(key + "_gameover") },
        };
    }
}
