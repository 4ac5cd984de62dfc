/*
 * Closet window. Each time it opens, it plays its open animation and door sound, registers with
 * Windows, halves the BGM volume and rebuilds the gear preview. On the first open it replaces the
 * placeholder children with a basement and base instantiated for each SKIN_MEMBER. The preview
 * shows only the equipped skin's pair, with the judge bar sprite and height chosen by the
 * circle-note setting. Closing locks input, saves the closet and plays the close animation, and
 * OnEndClose deactivates the object. OnDisable restores the BGM volume and unregisters the window.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animation))]
public class ClosetManager : MenuWindow
{
    [Header("Preview")]
    [SerializeField]
    private RectTransform pivotBasement;
    [SerializeField]
    private RectTransform pivotBase;
    [SerializeField]
    private Image previewJudgeBar;
    [SerializeField]
    private Image[] preivewLines;
    [SerializeField]
    private LongNote[] previewNotes;
    private Animation anim;
    private GameObject[] basements;
    private GameObject[] bases;
    /// <summary>
    /// BGM volume in effect when the closet opened, written back by OnDisable.
    /// </summary>
    private int inVolumn;

    protected void Start()
    {
        // Gives the MenuWindow base both Control keys as its athorCloseKeys.
        athorCloseKeys = new KeyCode[] { KeyCode.LeftControl, KeyCode.RightControl };
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        if (anim == null)
        {
            anim = GetComponent<Animation>();
        }
        inputDelayTime = 0.2f;
        anim.Play("OpenCloset");
        // A null basements array marks the first open; later opens reuse the instances built here.
        if (basements == null)
        {
            // Removes the single placeholder child under each pivot. Destroy takes effect at the
            // end of the frame.
            Destroy(pivotBasement.GetChild(0).gameObject);
            Destroy(pivotBase.GetChild(0).gameObject);
            basements = new GameObject[(int)SKIN_MEMBER.COUNT];
            bases = new GameObject[(int)SKIN_MEMBER.COUNT];
            for (var skin = SKIN_MEMBER.DEFAULT; skin < SKIN_MEMBER.COUNT; skin++)
            {
                var gb = Instantiate(BundlePackage.resourceBundle.GetGearBundle(skin).gearBasement, pivotBasement);
                // The judge bar is stripped from each basement copy; previewJudgeBar, set in
                // OnUpdatePreview, is used instead.
                gb.RemoveJudgeBar();
                basements[(int)skin] = gb.gameObject;
                bases[(int)skin] = Instantiate(BundlePackage.resourceBundle.GetGearBundle(skin).gearBase, pivotBase).gameObject;
            }
        }
        OnUpdatePreview();
        AudioManager.Instance.PlaySe(AudioManager.SE.OpenDoor, false);
        Windows.OpenWindow(gameObject);
        inVolumn = Setting.Instance.VolumnBGM;
        // Halves and rounds the volume; for example, 75 becomes RoundToInt(37.5) = 38.
        Setting.Instance.VolumnBGM = Mathf.RoundToInt(Setting.Instance.VolumnBGM * 0.5f);
    }
    protected void OnDisable()
    {
        // Releases the input lock set by OnCloseCloset, so the next open accepts input.
        isLockUpdate = false;
        Setting.Instance.VolumnBGM = inVolumn;
        Windows.CloseWindow(gameObject);
    }
    protected void Update()
    {
        // MenuWindow input handling is paused while the story tutorial is showing.
        if (!StoryTutorial.isShowTutorial)
        {
            base.Update();
        }
    }

    public void OnUpdatePreview()
    {
        for (var skin = SKIN_MEMBER.DEFAULT; skin < SKIN_MEMBER.COUNT; skin++)
        {
            basements[(int)skin].SetActive(false);
            bases[(int)skin].SetActive(false);
        }
        // Every pair is hidden first, then only the equipped skin's pair is shown. This relies on
        // OnEnable having built the arrays.
        basements[(int)BundlePackage.closet.skinType].SetActive(true);
        bases[(int)BundlePackage.closet.skinType].SetActive(true);

        var bundle = BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType);
        previewJudgeBar.sprite = BundlePackage.closet.isCircleNote ? bundle.judgeBarCircle : bundle.judgeBarNormal;
        var rect = previewJudgeBar.GetComponent<RectTransform>();
        // Height is 100 for circle notes and 150 otherwise, and the width is kept.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, BundlePackage.closet.isCircleNote ? 100 : 150);
        foreach (var line in preivewLines)
        {
            line.sprite = bundle.previewLine;
        }
        for (int i = 0; i < previewNotes.Length; i++)
        {
            previewNotes[i].SetNote(i);
        }
    }



    public void OnOpenCloset()
    {
        BundlePackage.closet.OnOpen();
        gameObject.SetActive(true);
    }
    public void OnCloseCloset()
    {
        // Blocks input while the close animation plays, until OnDisable clears the lock.
        isLockUpdate = true;
        BundlePackage.closet.OnClose();
        BundlePackage.closet.Save();
        anim.Play("CloseCloset");
        AudioManager.Instance.PlaySe(AudioManager.SE.CloseDoor, false);
    }
    private void OnEndClose()
    {
        gameObject.SetActive(false);
    }
}
