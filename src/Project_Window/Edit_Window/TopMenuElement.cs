/*
 * Hides the element's selection highlight on disable, so it is not shown highlighted when the menu
 * reopens.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopMenuElement : MonoBehaviour
{
    [SerializeField]
    private Image selectedImage;
    private void OnDisable()
    {
        selectedImage.enabled = false;
    }
}
