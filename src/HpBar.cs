/*
 * Fills an HP image by the hp-to-max ratio and tints it: danger at 0.3 or below, warning at 0.7 or
 * below, and safe above. For example, 80 of 100 gives 0.8, which shows the safe color.
 */
using UnityEngine;
using UnityEngine.UI;

public class HpBar : MonoBehaviour
{

    [SerializeField]
    private Image hpImage;
    [SerializeField]
    private Color safeColor;
    [SerializeField]
    private Color warningColor;
    [SerializeField]
    private Color dangerColor;

    public void UpdateHp(float hp, float maxHp)
    {
        float ratio = hp / maxHp;
        hpImage.fillAmount = ratio;

        if (ratio <= 0.3f)
        {
            hpImage.color = dangerColor;
        }
        else if (ratio <= 0.7f)
        {
            hpImage.color = warningColor;
        }
        else
        {
            hpImage.color = safeColor;
        }
    }
}
