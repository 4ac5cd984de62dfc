/*
 * One entry of the file picker. It shows hover and selected colours and reports a press as a
 * selection. A second click within one second of the first is reported as a double click. A static
 * event lets any press clear the highlight of every live entry. A static field holds the selected
 * entry so that hovering does not overwrite its colour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class EditFile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler
{
    [SerializeField] private Image selectedImage;
    [SerializeField] private Text fileNameText;

    [SerializeField] private Color overlayColor;
    [SerializeField] private Color selectedColor;


    private static System.Action onDeselectedAll;
    private static EditFile selectedFile;

    private System.Action<string, bool> onSelected = null;

    private float clickTime;

    public void Setup(string fileName, System.Action<string, bool> onSelected)
    {
        fileNameText.text = fileName;
        this.onSelected = onSelected;

        selectedImage.color = Color.white;

        // Subscribed here and removed in OnDestroy, so destroyed entries stop receiving the clear
        // signal.
        onDeselectedAll += OnDeselected;
    }

    private void Update()
    {
        // The double-click window counts down from 1 to 0 seconds.
        clickTime = Mathf.Clamp(clickTime - Time.deltaTime, 0, 1);
    }

    private void OnDestroy()
    {
        onDeselectedAll -= OnDeselected;
    }

    private void OnDeselected()
    {
        selectedImage.color = Color.white;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

        if(selectedFile == this)
            return;

        selectedImage.color = overlayColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        if(selectedFile == this)
            return;
        
        selectedImage.color = Color.white;
    }

    public void OnPointerDown(PointerEventData eventData)
    {

        // Clears every entry's colour before this one is marked, so only one looks selected.
        onDeselectedAll();
        selectedFile = this;
        
        selectedImage.color = selectedColor;

        onSelected?.Invoke(fileNameText.text, false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        // The first click opens a one-second window; a click inside it counts as a double click.
        if(clickTime <= 0)
            clickTime = 1;
        else
            onSelected?.Invoke(fileNameText.text, true);
    }
}
