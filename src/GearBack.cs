/*
 * Sets up the gear's back panel and updates it during play. On Awake it snaps to the parent
 * origin, hides the break effect, and picks the judge-bar sprite and height from the closet's note
 * shape and skin. Callers then push HP changes, hide the judge bar, show the break effect, or hand
 * lane toggles to the judge lines. IndexToLocalX is static and maps a lane index to a horizontal
 * offset without an instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class GearBack : Singleton<GearBack>
{
    [SerializeField]
    private Image hpImage;

    [SerializeField]
    private GameObject breakEffect;

    [Header("Color")]
    [SerializeField]
    private Color safeColor;
    [SerializeField]
    private Color warningColor;
    [SerializeField]
    private Color dangerColor;

    [Header("judgeLine")]
    [SerializeField]
    private Image judgeBar;
    [SerializeField]
    private JudgeLine[] judgeLines;

    public JudgeLine[] GetJudgeLines()
    {
        return judgeLines;
    }

    protected override void Awake()
    {
        base.Awake();
        transform.localPosition = Vector3.zero;
        breakEffect.SetActive(false);

        bool isCircleNote = BundlePackage.closet.isCircleNote;
        GearBundle gearBundle = BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType);
        // Circle notes get the circle bar at height 100 and all others the normal bar at height
        // 150; the bar's width is kept.
        judgeBar.sprite = isCircleNote ? gearBundle.judgeBarCircle : gearBundle.judgeBarNormal;
        RectTransform judgeRect = judgeBar.GetComponent<RectTransform>();
        judgeRect.sizeDelta = new Vector2(judgeRect.sizeDelta.x, isCircleNote ? 100 : 150);
    }

    public void SetupButtons(Toggle[] buttons)
    {
        // Toggles are paired with judge lines by position, so buttons must not be longer than
        // judgeLines.
        for (int i = 0; i < buttons.Length; i++)
        {
            judgeLines[i].SetButton(buttons[i]);
        }
    }

    public void UpdateHp(float hp, float maxHp)
    {
        float ratio = hp / maxHp;
        hpImage.fillAmount = ratio;

        // The same ratio sets both fill and tint: 0.3 or below is danger, up to 0.7 is warning,
        // above is safe. For example, 50 of 100 gives 0.5, which is warning.
        if(ratio <= 0.3f)
        {
            hpImage.color = dangerColor;
        }
        else if(ratio <= 0.7f)
        {
            hpImage.color = warningColor;
        }
        else
        {
            hpImage.color = safeColor;
        }
    }

    public void RemoveJudgeBar()
    {
        judgeBar.enabled = false;
    }

    public static float IndexToLocalX(int index)
    {
        float basicOffset = 125;
        // Lanes are 125 apart and centred on zero: index 0 gives 62.5 - 250 = -187.5, and index 3
        // gives 187.5.
        return basicOffset / 2 + basicOffset * index - 250;
    }

    public void PlayBreakEffect()
    {
        breakEffect.SetActive(true);
    }
}
