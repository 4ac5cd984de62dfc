/*
 * One snap line of an editor beat bar. It tints its hit area red while the pointer is over it and
 * music is stopped. It places a note preview at its own height, in the key column the owning bar
 * reports under the mouse.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EditBeatBarLine : BeatBarLine, IPointerEnterHandler, IPointerExitHandler
{

    [SerializeField] protected Image lineImage;
    [SerializeField] private Image eventImage;

    private Color activeColor = new Color(1f, 0f, 0f, 0.3f);
    private Color deactiveColor = new Color(1f, 0f, 0f, 0f);

    /// <summary>
    /// Supplied by EditBeatBar.Init; Init must run before SetPreviewPosition.
    /// </summary>
    public delegate void VerticalData(out int index, out float positionX);
    private VerticalData onGetVerticalData;

    private RectTransform handlerTransform;

    public void Init(VerticalData onGetVerticalData)
    {
        handlerTransform = eventImage.GetComponent<RectTransform>();
        this.onGetVerticalData = onGetVerticalData;
    }

    /// <summary>
    /// Beat lines are widened to 1.2 on x while the current y scale is kept.
    /// </summary>
    public void UpdateSnapScale(bool isBeat) => lineImage.transform.localScale = new Vector3(isBeat ? 1.2f : 1f, lineImage.transform.localScale.y, 1f);

    public void UpdateSnapColor(bool isFirst)
    {
        lineImage.color = isFirst ? Color.white : new Color(0.7f, 0.7f, 0.7f, 0.5f);
        eventImage.color = deactiveColor;
    }

    public void SetPreviewPosition(IEditIndex preview)
    {
        int index = 0;
        float verticalPosition = 0;
        onGetVerticalData.Invoke(out index, out verticalPosition);

        Vector3 position = Vector3.zero;
        position.x = verticalPosition;
        position.y = handlerTransform.position.y;
        // The preview takes x from the column under the mouse and y from this line's hit area. The
        // column index becomes its edit index.
        preview.rect.position = position;
        preview.editIndex = index;
    }

    public Vector3 GetPosition() => handlerTransform.position;

    public void OnPointerEnter(PointerEventData eventData)
    {

        // The hover highlight only shows while music is stopped.
        if(!Music.Instance.isPlaying)
            eventImage.color = activeColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        eventImage.color = deactiveColor;
    }
}
