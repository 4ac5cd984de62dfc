/*
 * Wraps a UI toggle whose on and off images take plus-mode or normal sprites from a ModeSprite
 * set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeToggle : MonoBehaviour
{
    [SerializeField] private Toggle toggle;

    [SerializeField] private Image onSpriteRenderer;
    [SerializeField] private Image offSpriteRenderer;

    public void ChangeSprite(ResourceBundle.ModeSprite sprite, bool isPlusMode)
    {
        onSpriteRenderer.sprite = isPlusMode ? sprite.plusOn : sprite.normalOn;
        offSpriteRenderer.sprite = isPlusMode ? sprite.plusOff : sprite.normalOff;
    }

    public void SwitchToggle(bool isOn)
    {
        toggle.isOn = isOn;
    }

    public void SetActive(bool isActive) => gameObject.SetActive(isActive);
}
