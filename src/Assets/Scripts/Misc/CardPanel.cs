/*
 * Shows the owned cards from the story save as a pooled list of card objects, refreshed each time
 * the panel is switched on.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 스토리 모드에서 가지고 있는 카드 목록을 보여주는 패널
/// </summary>
public class CardPanel : MonoBehaviour
{
    [SerializeField] private EquipCardObject cardPrefab;

    private List<EquipCardObject> cards = new List<EquipCardObject>();

    public virtual void UpdateCardPanel()
    {
        var haveCards = BundlePackage.storyBundle.value.haveCards;
        SetupCardList(haveCards, haveCards.Count);
    }

    protected void SetupCardList(List<HaveCard> items, int count)
    {
        // The pool only grows. Objects past count are hidden, not destroyed, so a shorter list
        // later reuses them.
        while (cards.Count < count)
            cards.Add(Instantiate(cardPrefab, transform));

        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].gameObject.SetActive(i < count);

            if (i < count)
                cards[i].Setup(BundlePackage.resourceBundle.GetCard(items[i].id, items[i].level));
        }
    }

    public void SwitchPanel(bool isOn)
    {
        if (gameObject.activeSelf == isOn)
            return;

        gameObject.SetActive(isOn);

        if (isOn)
            UpdateCardPanel();
    }
}
