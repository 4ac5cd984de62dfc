/*
 * Dropdown panel of one top menu. It hides itself as soon as the mouse leaves both its header and
 * content rectangles. When an element is picked, it raises onSelectedMenu with its menu and the
 * element index, then closes.
 */
using System;
using UnityEngine;
public class TopMenuContent : MonoBehaviour
{
    [SerializeField]
    private TOP_MENU menu;
    [SerializeField]
    private RectTransform menuRect;
    [SerializeField]
    private RectTransform contentRect;
    public event Action<TOP_MENU, int> onSelectedMenu;

    private void Update()
    {
        var isInMenu = RectTransformUtility.RectangleContainsScreenPoint(menuRect, Input.mousePosition);
        var isInContent = RectTransformUtility.RectangleContainsScreenPoint(contentRect, Input.mousePosition);
        if (!isInMenu && !isInContent)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnSelectedElement(int index)
    {
        // Null-conditional, so a panel with no subscriber still closes.
        onSelectedMenu?.Invoke(menu, index);
        gameObject.SetActive(false);
    }
}
