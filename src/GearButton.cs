/*
 * Holds one lane's toggle and swaps the sprites of its off and on images when given a skin's pair.
 */
using UnityEngine;
using UnityEngine.UI;

public class GearButton : MonoBehaviour
{
    [SerializeField]
    private Toggle button;
    [SerializeField]
    private Image off;
    [SerializeField]
    private Image on;

    public Toggle GetButton()
    {
        return button;
    }

    public void Setup(Sprite offSprite, Sprite onSprite)
    {
        off.sprite = offSprite;
        on.sprite = onSprite;
    }
}
