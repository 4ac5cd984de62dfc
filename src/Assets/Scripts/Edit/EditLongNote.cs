/*
 * Editor long note. Once placed it turns yellow under the pointer and white again when the pointer
 * leaves. A right click removes it from the generator's list, stops it taking raycasts and plays
 * its remove animation; OnDestroyNote destroys the object. When isShowPoint is set, each
 * successful hit drops a randomly coloured marker under the topmost transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 에디터 전용
/// </summary>
public class EditLongNote : LongNote, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private CanvasGroup group;
    [SerializeField] private Animation anim;
    [SerializeField] private Image hitPointPrefab;

    public static bool isShowPoint = false;

    private bool isSet = false;
    private Transform rootParent;

    /// <summary>
    /// Colours are reset on every enable. The hierarchy is walked up to the root so hit markers are
    /// not parented to the moving note.
    /// </summary>
    protected virtual void OnEnable()
    {
        noteImage.color = Color.white;
        tailNoteImage.color = Color.white;
        lineImage.color = Color.white;

        rootParent = transform.parent;
        while (rootParent.parent != null)
            rootParent = rootParent.parent;
    }

    public override void SetNote(KEY key, NoteData data, bool isEditMode = false)
    {
        base.SetNote(key, data, isEditMode);
        if (isEditMode) anim.Play("LongNote_Set");
        isSet = true;
    }

    public override void HitSuccess()
    {
        base.HitSuccess();
        if (isShowPoint)
        {
            Image point = Instantiate(hitPointPrefab, transform.position, transform.rotation, rootParent);
            point.color = new Color(Random.value, Random.value, Random.value);
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (!isSet) return;
        noteImage.color = Color.yellow;
        tailNoteImage.color = Color.yellow;
        lineImage.color = Color.yellow;
    }
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (!isSet) return;
        noteImage.color = Color.white;
        tailNoteImage.color = Color.white;
        lineImage.color = Color.white;
    }
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Unset notes ignore clicks, and only the right button erases. Turning off blocksRaycasts
        // keeps the note from taking more pointer events during its animation.
        if (!isSet || eventData.button != PointerEventData.InputButton.Right) return;
        EditGenerator.Instance.EraseNote(this);
        group.blocksRaycasts = false;
        anim.Play("LongNote_Remove");
    }

    public void OnDestroyNote()
    {
        Destroy(gameObject);
    }
}
