/*
 * Horizontal strip of gear tiles for one closet option, HIT or SKIN. The current tile is the index
 * held in the closet's hitType or skinType. Arrow input asks the closet to change the skin, then
 * re-marks the selected tile, scrolls the icon row until that tile lies inside myRect, and
 * refreshes the arrows that show hidden tiles on either side. Submitting equips an owned item. HIT
 * also plays its sound, at most once per 0.15 seconds. SKIN plays an equip voice, a Block sound
 * when equipping is refused, or a Locked sound when the skin is not owned.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;

public class ClosetGearManager : UIButton
{
    [Header("Skin")]
    [SerializeField]
    private CLOSET_OPTION type;
    [SerializeField]
    private GameObject cursorPanel;
    [SerializeField]
    private Image leftArrow;
    [SerializeField]
    private Image rightArrow;
    [SerializeField]
    private ClosetGearButton[] buttons;
    [Header("Rect")]
    [SerializeField]
    private RectTransform myRect;
    [SerializeField]
    private RectTransform iconRect;
    [SerializeField]
    private HorizontalLayoutGroup iconGroup;
    [Header("Event")]
    [SerializeField]
    private UnityEvent onSelected;
    /// <summary>
    /// Earliest Time.time at which the HIT sound may play again on submit.
    /// </summary>
    private float nextHitTime;
    /// <summary>
    /// Uses the closet's enum value directly as the array index, so the buttons must be ordered to
    /// match SE_HIT or SKIN_MEMBER. Any other option type yields null.
    /// </summary>
    private ClosetGearButton current
    {
        get
        {
            if (type == CLOSET_OPTION.HIT)
            {
                return buttons[(int)BundlePackage.closet.hitType];
            }
            else if(type == CLOSET_OPTION.SKIN)
            {
                return buttons[(int)BundlePackage.closet.skinType];
            }
            return null;
        }
    }

    public override void Init()
    {
        var closet = BundlePackage.closet;
        switch(type)
        {
            case CLOSET_OPTION.HIT:
                // Locks each tile the player does not own, casting the tile index to the enum, and
                // clears equip marks before the current tile is marked below.
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].OnSwitchLock(!closet.IsHaveItem((SE_HIT)i));
                    buttons[i].OnSwitchEquip(false);
                }
                // Points DirectWav at the current hit sound, as OnMovedContent does after each
                // change.
                DirectWav.Instance.ChangeCurrent();
                break;
            case CLOSET_OPTION.SKIN:
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].OnSwitchLock(!closet.IsHaveItem((SKIN_MEMBER)i));
                    buttons[i].OnSwitchEquip(false);
                }
                break;
        }
        current.OnSwitchEquip(true);
        UpdateEquip();
        UpdateArrow();
        // Runs UpdatePosition 0.1 seconds later instead of now, giving the layout group frames to
        // place the tiles before their positions are read.
        Invoke(nameof(UpdatePosition), 0.1f);
    }

    /// <summary>
    /// Only the current tile gets the selected overlay; the cursor, scroll and arrows refresh with
    /// it.
    /// </summary>
    public override void OnSelect()
    {
        selectedButton = this;
        cursorPanel.SetActive(true);
        current.OnSwitchSelected(true);
        UpdatePosition();
        UpdateArrow();
        onSelected?.Invoke();
    }
    /// <summary>
    /// Clears the highlight on every tile and hides both arrows, whatever is visible.
    /// </summary>
    public override void OnDeselect()
    {
        cursorPanel.SetActive(false);
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnSwitchSelected(false);
        }
        leftArrow.enabled = false;
        rightArrow.enabled = false;
    }
    public override void OnSubmit()
    {
        var closet = BundlePackage.closet;
        switch(type)
        {
            // 홈런봉은 focus 할때마다 사운드를 출력함
            case CLOSET_OPTION.HIT:
                // Equipping needs ownership, but the sound plays either way, so unowned hit sounds
                // can still be heard.
                if (closet.IsHaveCurrentHit())
                {
                    closet.EquipSkin(CLOSET_OPTION.HIT);
                    UpdateEquip();
                }
                if (Time.time >= nextHitTime)
                {
                    // With the 0.15 second gate, presses at 1.00 and 1.10 play once, and a press
                    // at 1.15 plays again.
                    nextHitTime = Time.time + 0.15f;
                    DirectWav.Instance.Play();
                }
                break;
            // 스킨은 눌렀을 때만 반응함.
            case CLOSET_OPTION.SKIN:
                if (closet.IsHaveCurrentSkin())
                {

                    // A false result means the closet refused to equip an owned skin, so the Block
                    // sound plays instead of the voice.
                    if(closet.EquipSkin(CLOSET_OPTION.SKIN))
                    {
                        var sound = BundlePackage.resourceBundle.GetGearBundle(closet.skinType).audio.equip;
                        AudioManager.Instance.PlayVoice(sound);
                        UpdateEquip();
                    }
                    else
                    {
                        AudioManager.Instance.PlaySe(AudioManager.SE.Block, false);
                    }
                }
                else
                {
                    AudioManager.Instance.PlaySe(AudioManager.SE.Locked, false);
                }
                break;
        }
    }

    protected override UIButton OnArrowLeft()
    {
        // true selects the left direction. If the closet reports no change, nothing is refreshed.
        if (BundlePackage.closet.ChangeSkin(type, true))
        {
            OnMovedContent();
        }
        return this;
    }
    protected override UIButton OnArrowRight()
    {
        if (BundlePackage.closet.ChangeSkin(type, false))
        {
            OnMovedContent();
        }
        return this;
    }
    private void OnMovedContent()
    {
        
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnSwitchSelected(false);
        }
        current.OnSwitchSelected(true);
        UpdatePosition();
        UpdateArrow();
        onSelected?.Invoke();
        if (type == CLOSET_OPTION.SKIN)
        {
            // The inherited isSlideAudio flag picks between the slide and focus sounds.
            AudioManager.Instance.PlaySe(isSlideAudio ? AudioManager.SE.SlideMove : AudioManager.SE.Focus, false);
        }
        else if(type == CLOSET_OPTION.HIT)
        {
            DirectWav.Instance.ChangeCurrent();
            // Pushes nextHitTime 0.1 seconds ahead, so a submit right after moving does not replay
            // the sound started here.
            nextHitTime = Time.time + 0.1f;
            DirectWav.Instance.Play();
        }
    }
    private void UpdatePosition()
    {
        // Scrolls only when the current tile's pivot position falls outside myRect.
        if (!current.Rect.IsInside(myRect))
        {
            // At least one tile must be inside myRect, because First() throws on an empty
            // sequence.
            var visible = buttons.Where(b => b.Rect.IsInside(myRect));
            var first = Array.IndexOf(buttons, visible.First());
            var last = Array.IndexOf(buttons, visible.Last());
            var currentIndex = Array.IndexOf(buttons, current);
            var shift = 0;
            // Shift is negative when the current tile lies before the first visible tile and
            // positive when it lies past the last. For example, with tiles 100 wide, spacing 20,
            // tiles 2 to 5 visible and current tile 7, shift is 2 and the row moves left by 240,
            // so tile 7 becomes the last visible tile.
            if (currentIndex < first)
            {
                shift = currentIndex - first;
            }
            else
            {
                shift = currentIndex - last;
            }
            var offset = current.Rect.sizeDelta.x + iconGroup.spacing;
            var pos = iconRect.localPosition;
            pos.x += -offset * shift;
            iconRect.localPosition = pos;
        }
    }
    private void UpdateArrow()
    {
        var visible = buttons.Where(b => b.Rect.IsInside(myRect));
        var first = Array.IndexOf(buttons, visible.First());
        var last = Array.IndexOf(buttons, visible.Last());

        // The left arrow shows only if tiles are hidden before the first visible tile; the right
        // arrow shows only if tiles are hidden after the last.
        leftArrow.enabled = first > 0;
        rightArrow.enabled = last < buttons.Length - 1;
    }
    private void UpdateEquip()
    {
        // Clears every mark first, so exactly one tile, the current one, shows as equipped.
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnSwitchEquip(false);
        }
        current.OnSwitchEquip(true);
    }
}
