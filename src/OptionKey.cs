/*
 * Shows a key's name and widens its panel and text rects to the text's preferred width.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionKey : UIButton
{
    [Header("Key")]
    [SerializeField] private RectTransform keyPanelRect;
    [SerializeField] private RectTransform keyTextRect;
    [SerializeField] private TMP_Text keyText;

    public void UpdateKey(KeyCode key)
    {
        keyText.text = key.ToString();
        // 25 units of padding: a preferred width of 40 makes both rects 65 wide, heights
        // unchanged.
        keyPanelRect.sizeDelta = new Vector2(keyText.preferredWidth + 25f, keyPanelRect.sizeDelta.y);
        keyTextRect.sizeDelta = new Vector2(keyText.preferredWidth + 25f, keyTextRect.sizeDelta.y);
    }
}
