/*
 * Closet option row cycled with left and right arrows. When the button is locked, only the Locked
 * sound plays. Otherwise BundlePackage.closet.ChangeOption moves the option. When it reports a
 * change, a slide sound plays, the label and arrow visibility refresh, and the circle-note option
 * also raises onMoveArow.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

public class ClosetButton : UIButton
{
    [Header("Closet")]
    [SerializeField]
    private CLOSET_OPTION type;
    [SerializeField]
    private TMP_Text optionText;
    [SerializeField]
    private Image leftArrow;
    [SerializeField]
    private Image rightArrow;
    [Header("Event")]
    [SerializeField]
    private UnityEvent onMoveArow;
    public override void Init()
    {
        UpdateCloset();
    }
    protected override UIButton OnArrowLeft()
    {
        if (isLocked)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.Locked, false);
        }
        else if (BundlePackage.closet.ChangeOption(type, true))
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateCloset();
            if (type == CLOSET_OPTION.CIRCLE_NOTE)
            {
                onMoveArow?.Invoke();
            }
        }
        return this;
    }
    protected override UIButton OnArrowRight()
    {
        if (isLocked)
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.Locked, false);
        }
        else if (BundlePackage.closet.ChangeOption(type, false))
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove, false);
            UpdateCloset();
            if (type == CLOSET_OPTION.CIRCLE_NOTE)
            {
                onMoveArow?.Invoke();
            }
        }
        return this;
    }

    private void UpdateCloset()
    {
        var left = false;
        var right = false;
        // GetClosetContent returns the label and, through the two out flags, whether each arrow
        // image is enabled.
        optionText.text = BundlePackage.closet.GetClosetContent(type, out left, out right);
        leftArrow.enabled = left;
        rightArrow.enabled = right;
    }
}
