/*
 * Hands a card to the first panel that is not active; if every panel is active, the card is not
 * shown.
 */
using UnityEngine;

public class CardActivator : MonoBehaviour
{
    [SerializeField]
    private CardActivePanel[] activePanels;

    public void ActivateCard(HaveCard card)
    {
        for (int i = 0; i < activePanels.Length; i++)
        {
            if (activePanels[i].isActive == false)
            {
                activePanels[i].Active(card);
                break;
            }
        }
    }
}
