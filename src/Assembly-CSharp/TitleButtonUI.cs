/*
 * Button that raises its inspector-assigned onSelected or onDeselected UnityEvent after the base
 * select or deselect handling; a null event is skipped.
 */
using UnityEngine;
using UnityEngine.Events;
public class TitleButtonUI : UIButton
{
    [SerializeField]
    protected UnityEvent onSelected;
    [SerializeField]
    protected UnityEvent onDeselected;

    public override void OnSelect()
    {
        base.OnSelect();
        onSelected?.Invoke();
    }

    public override void OnDeselect()
    {
        base.OnDeselect();
        onDeselected?.Invoke();
    }
}
