/*
 * Tile in a closet gear strip. It shows or hides its selected, locked and equipped overlay panels
 * on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClosetGearButton : MonoBehaviour
{
    [SerializeField]
    private GameObject selectedPanel;
    [SerializeField]
    private GameObject lockedPanel;
    [SerializeField]
    private GameObject equipPanel;
    private RectTransform rect;
    public RectTransform Rect
    {
        get
        {
            // Looked up on first access and cached, so callers can read Rect without ordering it
            // against Awake.
            if (rect == null)
            {
                rect = GetComponent<RectTransform>();
            }
            return rect;
        }
    }
    public void OnSwitchSelected(bool isOn)
    {
        selectedPanel.SetActive(isOn);
    }
    public void OnSwitchLock(bool isLock)
    {
        lockedPanel.SetActive(isLock);
    }
    public void OnSwitchEquip(bool isEquip)
    {
        equipPanel.SetActive(isEquip);
    }
}
