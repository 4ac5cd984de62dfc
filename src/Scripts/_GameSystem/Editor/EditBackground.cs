/*
 * Shows a randomly chosen sprite on the background image each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditBackground : MonoBehaviour
{
    [SerializeField] private Image backImage;
    [SerializeField] private Sprite[] sprites;

    private void OnEnable()
    {
        backImage.sprite = sprites[Random.Range(0, sprites.Length)];
    }
}
