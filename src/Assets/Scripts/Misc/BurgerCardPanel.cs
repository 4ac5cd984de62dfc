/*
 * Builds the card list from the story's held cards. When none are held, it adds one card from
 * GetCard(CARD.Pop, 1), so SetupCardList always gets at least one item and a count of at least 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class BurgerCardPanel : CardPanel
{
    public override void UpdateCardPanel()
    {
        List<HaveCard> items = new List<HaveCard>();

        for (int i = 0; i < BundlePackage.storyBundle.value.haveCards.Count; i++)
            items.Add(BundlePackage.storyBundle.value.haveCards[i]);

        int itemCount = items.Count;

        if (itemCount <= 0)
        {
            itemCount = 1;
            items.Add(new HaveCard(BundlePackage.resourceBundle.GetCard(CARD.Pop, 1)));
        }



        SetupCardList(items, itemCount);
    }
}
