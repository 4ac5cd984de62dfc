/*
 * Extends a note with a tail head and a connecting line, all skinned from the same gear bundle,
 * and stretches its rect from head time to tail time. Hit results change masking and tint
 * together. A hit turns masking on for all three images. A miss turns masking off and greys them.
 * ResetNote re-enables and restores them for reuse.
 */
using UnityEngine;
using UnityEngine.UI;

public class LongNote : Note
{
    [SerializeField]
    protected Image tailNoteImage;
    [SerializeField]
    protected Image lineImage;

    /// <summary>
    /// Grey, 70% opaque tint given to all three images once the note is missed or let go.
    /// </summary>
    private Color disableColor = new Color(0.6f, 0.6f, 0.6f, 0.7f);

    public override void SetNote(KEY key, NoteData data, bool isEditMode = false)
    {
        base.SetNote(key, data, isEditMode);

        // Masking stays off until a successful hit turns it on.
        SwitchMaskable(false);

        // The base call already set the head sprite; this overload also fills the tail and line
        // sprites for the same lane index.
        SetNote(data.index);

        SwitchColor(true);
    }

    public void SetNote(int index)
    {
        GearBundle gear = BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType);
        // The circle flag picks the C sprite arrays; the lane index must be a valid index into
        // whichever array is chosen.
        this.noteImage.sprite = (BundlePackage.closet.isCircleNote) ? gear.singleNoteC[index] : gear.singleNote[index];
        this.tailNoteImage.sprite = (BundlePackage.closet.isCircleNote) ? gear.singleNoteC[index] : gear.singleNote[index];
        this.lineImage.sprite = (BundlePackage.closet.isCircleNote) ? gear.longNoteC[index] : gear.longNote[index];
    }

    public override void UpdatePosition()
    {
        base.UpdatePosition();

        // The base call has just set the head's local y, so both heights are measured on the same
        // scale.
        float head = this.transform.localPosition.y;
        float tail = Music.Instance.MilliSecToHeight(data.tailMilliSec);
        // Height becomes tail height minus head height; for example, a head at 300 and a tail at
        // 940 give a rect 640 tall.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, (tail - head));
    }

    public override void HitSuccess()
    {
        base.HitSuccess();

        this.SwitchMaskable(true);
    }

    public override void HitFail()
    {
        base.HitFail();

        this.SwitchMaskable(false);
        this.SwitchColor(false);
    }

    /// <summary>
    /// Only greys the note; masking and image visibility are left as they are.
    /// </summary>
    public override void OneAwayLongNote()
    {
        this.SwitchColor(false);
    }

    public override void HitEnd()
    {
        // Unlike the base, the head image is not touched here; only the line and tail are hidden,
        // each skipped when unassigned.
        if (lineImage != null)
        {
            lineImage.enabled = false;
        }

        if (tailNoteImage != null)
        {
            tailNoteImage.enabled = false;
        }
    }

    public override void ResetNote()
    {
        base.ResetNote();

        tailNoteImage.enabled = true;
        lineImage.enabled = true;

        SwitchMaskable(false);
        SwitchColor(true);
    }

    private void SwitchMaskable(bool isOn)
    {
        this.noteImage.maskable = isOn;
        this.tailNoteImage.maskable = isOn;
        this.lineImage.maskable = isOn;
    }

    private void SwitchColor(bool isAlive)
    {
        this.noteImage.color = (isAlive) ? Color.white : disableColor;
        this.tailNoteImage.color = (isAlive) ? Color.white : disableColor;
        this.lineImage.color = (isAlive) ? Color.white : disableColor;
    }
}
