/*
 * Fills one card slot with a Card's sprite, name, type and text, shows a blank "?" slot, or
 * switches the selection highlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 카드 한 장을 보여주는 오브젝트
/// </summary>
public class EquipCardObject : MonoBehaviour
{
    [SerializeField]
    private Image cardImage;
    [SerializeField]
    private TMP_Text nameText;
    [SerializeField]
    private TMP_Text typeText;
    [SerializeField]
    private TMP_Text contextText;
    [SerializeField]
    private GameObject selectedObject;

    public void Setup(Card card)
    {
        cardImage.enabled = true;
        cardImage.sprite = card.sprite;
        nameText.text = card.name;
        typeText.text = card.type.ToKorea();
        // The text is used as a format string only when the card has values: a text with {0} and
        // Value 3 shows 3 in its place. Without values the text is shown as it is.
        contextText.text = card.values.Length > 0 ? string.Format(card.context, card.Value) : card.context;
    }

    /// <summary> 빈 칸 </summary>
    public void Question()
    {
        // Hides the image rather than clearing its sprite; Setup turns it back on.
        cardImage.enabled = false;
        nameText.text = "?";
        typeText.text = string.Empty;
        contextText.text = string.Empty;
    }

    public void SwitchSelected(bool isOn)
    {
        selectedObject.SetActive(isOn);
    }
}
