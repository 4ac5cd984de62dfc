/*
 * Arrow handlers for the minimum and maximum buttons of the random level range. They keep the
 * minimum at 1 or more, the maximum at 20 or less, and the range at 3 or more. After each change
 * they refresh the level toggles and play a sound. Returning this keeps the focus on the button.
 */
using UnityEngine;

public class MainRandomButton : UIButton
{
    private enum TYPE
    {
        Min,
        Max
    }

    [Header("Type")]
    [SerializeField] private TYPE type = TYPE.Min;

    protected override UIButton OnArrowLeft()
    {
        int min = BundlePackage.closet.randomLevelMin;
        int max = BundlePackage.closet.randomLevelMax;
        
        if (type == TYPE.Min)
        {
            // The minimum cannot go below 1.
            if (min > 1)
            {
                BundlePackage.closet.randomLevelMin--;

                MainRandomLevel.Instance.UpdateRandomLevel();
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);
            }
        }
        else
        {
            // The maximum decreases only while the gap is 4 or more; for example, with min 1 and
            // max 4, the gap is 3 and the step is refused with a popup.
            if (Mathf.Abs(max - min) >= 4)
            {
                BundlePackage.closet.randomLevelMax--;
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);

                MainRandomLevel.Instance.UpdateRandomLevel();
            }
            else
            {
                AudioManager.Instance.PlaySe(AudioManager.SE.Locked);
                Singleton<SystemPopup>.Instance.Show("레벨 구간은 3이하로 줄어들 수 없습니다.");
            }
        }

        return this;
    }

    protected override UIButton OnArrowRight()
    {
        int min = BundlePackage.closet.randomLevelMin;
        int max = BundlePackage.closet.randomLevelMax;

        if (type == TYPE.Min)
        {
            // The same gap rule applies when the minimum increases.
            if (Mathf.Abs(max - min) >= 4)
            {
                BundlePackage.closet.randomLevelMin++;

                MainRandomLevel.Instance.UpdateRandomLevel();
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);
            }
            else
            {
                AudioManager.Instance.PlaySe(AudioManager.SE.Locked);
                Singleton<SystemPopup>.Instance.Show("레벨 구간은 3이하로 줄어들 수 없습니다.");
            }
        }
        else
        {
            // The maximum cannot go above 20.
            if (max < 20)
            {
                BundlePackage.closet.randomLevelMax++;
                MainRandomLevel.Instance.UpdateRandomLevel();

                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);
            }
        }

        return this;
    }
}
