/*
 * Base chart note, placed in its lane at a height given by its head time and sorted by time and
 * then lane. SetNote stores the data, quantizes the head time to a 64th-of-bar step, names the
 * object, picks the skin sprite, positions it and caches its combo count. The hit and reset hooks
 * only toggle the head image, and subclasses extend them. Music must be set up first, because both
 * the step and the height come from its derived durations.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Note : MonoBehaviour, IComparable<Note>
{
    public NOTE type { get { return this.data.type; } }

    public RectTransform rectTransform;
    public int comboCount = 0;
    public NoteData data;
    public int noteIndex;
    public double Order
    {
        get
        {
            // The lane adds a tenth, so notes on the same step sort by lane; for example, step 12
            // in lane 3 gives 12.3.
            return noteIndex + data.index * 0.1;
        }
    }

    [Header("Image")]
    [SerializeField]
    protected Image noteImage;

    public int CompareTo(Note other)
    {
        if (this.Order < other.Order)
        {
            return -1;
        }
        else if (this.Order > other.Order)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    public virtual void SetNote(KEY key, NoteData data, bool isEditMode = false)
    {
        this.data = data;
        // Head time divided by ms per 64th note, rounded; for example, 1000 ms at 31.25 ms per
        // step gives step 32.
        noteIndex = Mathf.RoundToInt((float)(data.headMilliSec / Music.Instance.notePerMilliSec));

        GearBundle gear = BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType);
        // Single notes are named Note_ and every other type LongNote_, followed by the step and
        // the lane.
        gameObject.name = data.type == NOTE.Single ? string.Format("Note_{0}_{1}", noteIndex, data.index) : string.Format("LongNote_{0}_{1}", noteIndex, data.index);

        this.noteImage.sprite = (BundlePackage.closet.isCircleNote) ? gear.singleNoteC[data.index] : gear.singleNote[data.index];

        // Called on this instance, so overrides such as LongNote's also size the rect here.
        UpdatePosition();

        // Cached once; later changes to data do not update it.
        comboCount = data.ComboCount();
    }

    public virtual void UpdatePosition()
    {
        Vector3 pos = Vector3.zero;
        pos.x = GearBack.IndexToLocalX(data.index);
        pos.y = Music.Instance.MilliSecToHeight(this.data.headMilliSec);
        pos.z = 0f;

        transform.localPosition = pos;
    }

    public virtual void HitSuccess()
    {
        this.noteImage.enabled = false;
    }

    public virtual void HitFail()
    {
        this.noteImage.enabled = false;
    }

    public virtual void OneAwayLongNote()
    {
    }

    public virtual void HitEnd()
    {
        this.noteImage.enabled = false;
    }

    public virtual void ResetNote()
    {
        this.noteImage.enabled = true;
    }
}
