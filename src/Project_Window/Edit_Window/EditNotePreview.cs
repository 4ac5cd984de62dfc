/*
 * Preview versions of the tap and long editor notes. Each caches its RectTransform in Awake and
 * starts with editIndex 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditPreviewNote : EditNote, IEditIndex
{
    public RectTransform rect { get; set; }
    public int editIndex { get; set; }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        editIndex = 0;
    }
    /// <summary>
    /// An empty override, so previews skip EditNote's white tint reset and root-parent lookup.
    /// </summary>
    protected override void OnEnable()
    {
    }
}

public class EditPreviewLongNote : EditLongNote, IEditIndex
{
    public RectTransform rect { get; set; }
    public int editIndex { get; set; }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        editIndex = 0;
    }
    protected override void OnEnable()
    {
    }
}
