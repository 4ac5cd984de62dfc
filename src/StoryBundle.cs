/*
 * Holds a story-mode save and the per-member story scripts, and builds new runs. Init loads each
 * TextAsset into memberStory, keyed by asset name. NewSaveFile picks four member categories, gives
 * each three songs with modes from GetModes, adds two final single-song stages and saves. During
 * play, storyLevel advances through three waves per stage: stageIndex and waveIndex derive from
 * it, the Story* methods turn the wave into a STORY_STATE, and GetStory uses that state and the
 * stage's category to pick script rows. Card lookups scan the save's haveCards list.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "StoryBundle_", menuName = "LORDETRA/StoryBundle", order = 5)]
public class StoryBundle : SaveBundle<StorySaveData>
{
    public static int MAXHP_EASY = 150;
    public static int MAXHP_NORMAL = 100;
    public static int MAXHP_HARD = 80;
    public static int MAXHP_HELL = 50;

    public TextAsset[] storys;
    public Dictionary<string, Story> memberStory;
    
    /// <summary>
    /// Three waves per stage: level 7 gives stage 2, wave 1. The intro level -1 truncates toward
    /// zero to stage 0.
    /// </summary>
    public int stageIndex => (int)(value.storyLevel / 3f);
    /// <summary>
    /// C#'s remainder keeps the sign, so level -1 gives wave -1; the Story* switches below have no
    /// case for it and leave storyState unchanged.
    /// </summary>
    public int waveIndex => value.storyLevel % 3;

    public Stage GetCurrentStage()
    {
        return value.stages[stageIndex];
    }

    public void StoryInvite()
    {
        value.storyState = STORY_STATE.Invite;
    }
    public void StoryMain()
    {
        switch (waveIndex)
        {
            case 0: value.storyState = STORY_STATE.Main1; break;
            case 1: value.storyState = STORY_STATE.Main2; break;
            case 2: value.storyState = STORY_STATE.Main3; break;
        }
    }
    public void StoryWin()
    {
        switch (waveIndex)
        {
            case 0: value.storyState = STORY_STATE.Win1; break;
            case 1: value.storyState = STORY_STATE.Win2; break;
            case 2: value.storyState = STORY_STATE.Win3; break;
        }
    }    
    public void StoryDefeat()
    {
        switch (waveIndex)
        {
            case 0: value.storyState = STORY_STATE.Defeat1; break;
            case 1: value.storyState = STORY_STATE.Defeat2; break;
            case 2: value.storyState = STORY_STATE.Defeat3; break;
        }
    }
    public void StoryClear()
    {
        value.storyState = STORY_STATE.Clear;
    }

    public StoryRow[] GetStory()
    {
        string tmpKey = string.Empty;
        STORY_STATE state = value.storyState;

        // Story keys are the lowercase category names or "intro", and they must match TextAsset
        // names registered in Init; a missing key makes the dictionary lookup throw.
        if (value.storyLevel < 0) tmpKey = "intro";
        else tmpKey = value.stages[stageIndex].category.ToString().ToLower();

        // Level 15 is stage 5, wave 0. When the static isClearHidden flag is set, the Win2 rows
        // are shown instead and the flag is cleared, so this happens only once.
        if (value.storyLevel == 15 && StoryGenerator.isClearHidden)
        {
            state = STORY_STATE.Win2;
            StoryGenerator.isClearHidden = false;
        }

        return memberStory[tmpKey].storyRows[state];
    }

    /// <summary>
    /// Each table holds sixteen modes. NewSaveFile reads them in order, three per stage, so indices
    /// 0–11 cover the four member stages. In the Hell table every third entry is Minsu, which lines
    /// up with the boss song placed third in each Hell stage.
    /// </summary>
    public MODE[] GetModes(STORY_DIFFICULT difficult)
    {
        MODE[] modes = null;
        switch (difficult)
        {
            case STORY_DIFFICULT.Easy:
                modes = new MODE[]
                {
                    MODE.Messi, MODE.Messi, MODE.Messi,
                    MODE.Messi, MODE.Messi, MODE.Messi,
                    MODE.Messi, MODE.Messi, MODE.Messi,

                    MODE.Angel, MODE.Angel, MODE.Angel,
                    MODE.Angel, MODE.None, MODE.None,

                    MODE.Minsu
                };
                break;

            case STORY_DIFFICULT.Normal:
                modes = new MODE[]
                {
                    MODE.Messi, MODE.Messi, MODE.Messi,
                    MODE.Messi, MODE.Angel, MODE.Angel,
                    MODE.Angel, MODE.Angel, MODE.Angel,
                    MODE.Angel, MODE.Wakgood, MODE.Wakgood,
                    MODE.Wakgood, MODE.None, MODE.None,

                    MODE.Minsu
                };
                break;

            case STORY_DIFFICULT.Hard:
                modes = new MODE[]
                {
                    MODE.Angel, MODE.Angel, MODE.Angel,
                    MODE.Angel, MODE.Angel, MODE.Wakgood,
                    MODE.Wakgood, MODE.Wakgood, MODE.Wakgood,
                    MODE.Wakgood, MODE.Wakgood, MODE.Wakgood,
                    MODE.Wakgood, MODE.None, MODE.None,

                    MODE.Minsu
                };
                break;

            case STORY_DIFFICULT.Hell:
                modes = new MODE[]
                {
                    MODE.Wakgood, MODE.Wakgood, MODE.Minsu,
                    MODE.Wakgood, MODE.Wakgood, MODE.Minsu,
                    MODE.Wakgood, MODE.Wakgood, MODE.Minsu,
                    MODE.Wakgood, MODE.Wakgood, MODE.Minsu,
                    MODE.Minsu, MODE.None, MODE.None,

                    MODE.Minsu
                };
                break;
        }

        return modes;
    }

    public bool IsExistCard(CARD id)
    {
        for (int i=0; i<value.haveCards.Count; i++)
        {
            if(value.haveCards[i].id == id)
            {
                return true;
            }
        }

        return false;
    }

    public HaveCard GetHaveCard(CARD id)
    {
        // Returns the first match, or null when the id is not held, so callers must check for
        // null.
        for (int i = 0; i < value.haveCards.Count; i++)
        {
            if (value.haveCards[i].id == id)
            {
                return value.haveCards[i];
            }
        }

        return null;
    }

    public void RemoveHaveCard(HaveCard card)
    {
        value.haveCards.Remove(card);
    }

    public override void Init(string key, string beforeFile)
    {
        base.Init(key, beforeFile);

        memberStory = new Dictionary<string, Story>();
        // Each TextAsset name becomes a key; two assets with the same name make Dictionary.Add
        // throw.
        foreach (var item in this.storys)
        {
            memberStory.Add(item.name, new Story(item.text.Trim()));
        }
    }

    public void NewSaveFile(STORY_DIFFICULT difficult, bool isExist)
    {
        // A fresh list replaces any cards from the previous run; only Easy starts with cards, two
        // of them.
        value.haveCards = new List<HaveCard>();

        value.difficult = difficult;
        switch (value.difficult)
        {
            case STORY_DIFFICULT.Easy:
                value.life = 5;
                value.hp = value.maxHp = MAXHP_EASY;
                value.haveCards.Add(new HaveCard(BundlePackage.resourceBundle.GetCard(CARD.Tree, 1))); 
                value.haveCards.Add(new HaveCard(BundlePackage.resourceBundle.GetCard(CARD.Snail, 1)));
                break;

            case STORY_DIFFICULT.Normal:
                value.life = 3;
                value.hp = value.maxHp = MAXHP_NORMAL;
                break;

            case STORY_DIFFICULT.Hard:
                value.life = 2;
                value.hp = value.maxHp = MAXHP_HARD;
                break;

            case STORY_DIFFICULT.Hell:
                value.life = 1;
                value.hp = value.maxHp = MAXHP_HELL;
                break;
        }

        // -1 marks the intro, which GetStory maps to the "intro" script.
        value.storyLevel = -1;
        value.isBeforeFail = false;

        value.stages = new Stage[6];
        value.isReadStory = false;
        // Without an existing story, stages stays as six null entries and only the stats are
        // saved.
        value.isHaveStory = isExist;

        if (isExist)
        {
            STORY_CATEGORY[] categorys = { STORY_CATEGORY.INE, STORY_CATEGORY.JINGBURGER, STORY_CATEGORY.LILPA, STORY_CATEGORY.JURURU, STORY_CATEGORY.GOSEGU, STORY_CATEGORY.VIICHAN };
            categorys.Shuffle(Random.Range(400, 900));

            // All six member categories are shuffled and the first four kept, so each run uses
            // four distinct members.
            STORY_CATEGORY[] tmpCategorys = new STORY_CATEGORY[4] { categorys[0], categorys[1], categorys[2], categorys[3] };

            MODE[] tmpModes = GetModes(value.difficult);
            int preModeIndex = 0, preStageIndex = 0;

            if (value.difficult == STORY_DIFFICULT.Hell)
            {
                // In Hell, each member stage ends on a Minsu-mode song. One such song is drawn per
                // category, and the four are sorted by sheet level so the stages get harder in
                // order.
                MinsuBundle[] minsus = new MinsuBundle[4];
                int minsuIndex = 0;
                foreach (var preCategory in tmpCategorys)
                {
                    var bundles = BundlePackage.allBundles.Where(b => b.info.storyCategory == preCategory && b.IsContains(MODE.Minsu)).ToArray();
                    bundles.Shuffle(50);
                    minsus[minsuIndex++] = new MinsuBundle(preCategory, bundles[Random.Range(0, bundles.Length)]);
                }

                System.Array.Sort(minsus, (a, b) =>
                {
                    if (a.bundle.sheet.level < b.bundle.sheet.level)
                        return -1;
                    if (a.bundle.sheet.level > b.bundle.sheet.level)
                        return 1;
                    return 0;
                });

                foreach (var minsu in minsus)
                {
                    // Two more songs come from the same category, excluding the boss; the category
                    // needs at least two others or the indexing below throws.
                    var bundles = BundlePackage.allBundles.Where(b => b.info.storyCategory == minsu.id && b.rootFileName != minsu.bundle.rootFileName).ToArray();
                    bundles.Shuffle(100);

                    var readyBundles = new PlayMusicBundle[3];
                    for (int i = 0; i < 2; i++)
                    {
                        readyBundles[i] = bundles[i];
                    }
                    // The boss goes last so it receives the Minsu entry at every third index of
                    // the Hell mode table.
                    readyBundles[2] = minsu.bundle;

                    for (int i = 0; i < readyBundles.Length; i++)
                    {
                        readyBundles[i].ChangeMode(tmpModes[preModeIndex++]);
                    }
                    // Songs are ordered by sheet level after their modes are set, so the boss need
                    // not stay last.
                    readyBundles = readyBundles.OrderBy(b => b.sheet.level).ToArray();

                    value.stages[preStageIndex++] = new Stage(minsu.id, readyBundles.Select(b => b.rootFileName).ToArray());
                }

                // Hell always ends with the same two fixed songs rather than random picks.
                value.stages[4] = new Stage(STORY_CATEGORY.ISEDOL, new string[] { "Uma legend" });
                value.stages[5] = new Stage(STORY_CATEGORY.WAKGOOD, new string[] { "Only You" });
            }
            else
            {
                foreach (var preCategory in tmpCategorys)
                {
                    // Only songs offering all three regular modes qualify, since the difficulty's
                    // mode table assigns modes from these three; each category needs at least
                    // three such songs.
                    var bundles = BundlePackage.allBundles.Where(b => b.info.storyCategory == preCategory && 
                    b.IsContains(MODE.Messi) && b.IsContains(MODE.Angel) && b.IsContains(MODE.Wakgood)).ToArray();
                    bundles.Shuffle(100);

                    var readyBundles = new PlayMusicBundle[3];
                    for (int i = 0; i < 3; i++)
                    {
                        readyBundles[i] = bundles[i];
                    }

                    for (int i = 0; i < readyBundles.Length; i++)
                    {
                        readyBundles[i].ChangeMode(tmpModes[preModeIndex++]);
                    }
                    readyBundles = readyBundles.OrderBy(b => b.sheet.level).ToArray();

                    value.stages[preStageIndex++] = new Stage(preCategory, readyBundles.Select(b => b.rootFileName).ToArray());
                }

                var tmp = new Stage[4];
                for (int i = 0; i < 4; i++) tmp[i] = value.stages[i];
                // Reorders the four member stages by the average sheet level of their songs,
                // looked up by rootFileName. For example, averages of 4.7 and 3.3 put the 3.3
                // stage first. First throws if a name is missing from allBundles.
                tmp = tmp.OrderBy(stage => stage.readyList.Select(rootName => BundlePackage.allBundles.Where(b => b.rootFileName == rootName).First().sheet.level).Average()).ToArray();
                for (int i = 0; i < 4; i++) value.stages[i] = tmp[i];

                var isedoles = BundlePackage.allBundles.Where(b => b.info.storyCategory == STORY_CATEGORY.ISEDOL)
                    .Select(b => b.rootFileName).ToArray();
                isedoles.Shuffle(100);
                // Stage 4 is a random ISEDOL song with no mode change.
                value.stages[4] = new Stage(STORY_CATEGORY.ISEDOL, new string[] { isedoles[0] });
                
                int min = 0, max = 0;
                // Level window for the final song: Easy 1–1, Normal 1–2, Hard 2–4; Hell never
                // reaches this branch.
                switch (difficult)
                {
                    case STORY_DIFFICULT.Easy:
                        min = 1;
                        max = 1;
                        break;

                    case STORY_DIFFICULT.Normal:
                        min = 1;
                        max = 2;
                        break;

                    case STORY_DIFFICULT.Hard:
                        min = 2;
                        max = 4;
                        break;
                }
                var wakgoods = BundlePackage.allBundles.Where(b => b.info.storyCategory == STORY_CATEGORY.WAKGOOD 
                && b.IsContains(MODE.Minsu) && b.ContainsLevel(min, max)).Select(b => b.rootFileName).ToArray();
                wakgoods.Shuffle(100);
                // Stage 5 is a random WAKGOOD song that has a Minsu chart within the window; an
                // empty match makes wakgoods[0] throw.
                value.stages[5] = new Stage(STORY_CATEGORY.WAKGOOD, new string[] { wakgoods[0] });
            }
        }

        // Runs in both paths, so a run without stages still persists the new stats.
        Save();
    }

    public void SaveStory()
    {
        Save();
    }

    public void ReloadStory()
    {
        // Reloads the stored save and writes it straight back.
        Load();
        Save();
    }

    /// <summary>
    /// Pairs a category with its boss song. The constructor switches the song to Minsu mode at
    /// once, so the mode is set before the Hell sort reads its sheet level.
    /// </summary>
    class MinsuBundle
    {
        public STORY_CATEGORY id;
        public PlayMusicBundle bundle;
        public MinsuBundle(STORY_CATEGORY member, PlayMusicBundle bundle)
        {
            this.id = member;
            this.bundle = bundle;
            bundle.ChangeMode(MODE.Minsu);
        }
    }
}
