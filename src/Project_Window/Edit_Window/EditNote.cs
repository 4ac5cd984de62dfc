/*
 * Editor note that reacts to the pointer only after SetNote has marked it set. SetNote can play a
 * placement animation. Once set, hovering tints it yellow while music is stopped. A right click
 * asks EditGenerator to erase it, stops further raycasts and plays a removal animation. On a
 * successful hit, if the shared isShowPoint flag is on, it spawns a randomly coloured marker under
 * the topmost transform of its hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EditNote : Note, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField]
    private CanvasGroup group;
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private Image hitPointPrefab;
    /// <summary>
    /// Static, so this single toggle controls hit markers for every EditNote at once.
    /// </summary>
    public static bool isShowPoint;
    // 설치까지 완료해야 노트 동작함. (설치 중엔 X)
    private bool isSet;
    private Transform rootParent;

    protected virtual void OnEnable()
    {
        noteImage.color = Color.white;
        // Climbs to the hierarchy root so hit markers are parented there rather than to the note,
        // and Destroy on the note does not take them with it.
        rootParent = transform.parent;
        while (rootParent.parent != null)
        {
            rootParent = rootParent.parent;
        }
    }
    protected virtual void OnDisable()
    {
        // Restores unit scale so a re-enabled note starts at its normal size.
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }
    public override void SetNote(KEY key, NoteData data, bool isEditMode = false)
    {
        base.SetNote(key, data, isEditMode);
        if (isEditMode)
        {
            anim.Play("Note_Set");
        }
        isSet = true;
    }
    public override void HitSuccess()
    {
        base.HitSuccess();
        if (isShowPoint)
        {
            var obj = Instantiate(hitPointPrefab, transform.position, transform.rotation, rootParent);
            obj.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSet || Music.Instance.isPlaying) return;
        noteImage.color = Color.yellow;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        // Unlike enter, exit ignores isPlaying, so a yellow tint applied before playback began is
        // still cleared.
        if (!isSet) return;
        noteImage.color = Color.white;
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isSet || Music.Instance.isPlaying ||
            eventData.button != PointerEventData.InputButton.Right) return;
        EditGenerator.Instance.EraseNote(this);
        // Turns off raycasts so the note cannot be hovered or clicked again while "Note_Remove"
        // plays.
        group.blocksRaycasts = false;
        anim.Play("Note_Remove");
    }
    /// <summary>
    /// Destroys the whole note GameObject along with its children.
    /// </summary>
    public void OnDestroyNote() => Destroy(gameObject);
}
