/*
 * Base for a shop list. Subclasses supply the items through GetDatasHandler, and the list base
 * fills ShopPanels from them. Buying calls TryBuy first, asks for confirmation on success, and
 * only then calls BuyItem, refreshing the panels and the stone count shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lordetra.Shop;

public abstract class ShopManager : UpdownSoloButton<ShopPanel, ShopData>
{
	[SerializeField]
    private Image panelImage;
	[SerializeField]
	private CustomSlider slider;
	[SerializeField]
	private TMP_Text rewardText;
	[SerializeField]
	private AudioSource buySe;

	public override void Init()
	{
		base.Init();

		// Formats with thousands separators, so 12345 shows as "12,345".
		rewardText.text = BundlePackage.archivement.Stone.ToString("#,##0");
	}

    protected override void UpdateSlider(int currentIndex, int max)
    {
		slider.MoveSlider(currentIndex, max);
    }

	public void OnBuyItem()
	{
		var data = current.shopData;
		var result = data.TryBuy(BundlePackage.closet, BundlePackage.archivement);

		switch (result)
		{
			case SHOP_SESULT.Success:
				{
					ShopPopup.Instance.Show($"{data.name}을 구매할까요?", "좋아", "싫어", (index) =>
					{
						// An index of zero or less is taken as agreement; any other answer leaves
						// the purchase undone.
						if (index <= 0)
						{
							data.BuyItem(BundlePackage.closet, BundlePackage.archivement);
							// Refreshes the panels so the bought item shows as owned.
							OnUpdatePanels();

							rewardText.text = BundlePackage.archivement.Stone.ToString("#,##0");
							buySe.Play();
						}
					});
				}
				break;
			case SHOP_SESULT.NotEnoutgh:
				{
					ShopPopup.Instance.Show("소지금이 부족합니다.");
				}
				break;
			case SHOP_SESULT.HaveItem:
				{
					ShopPopup.Instance.Show("이미 소지중인 아이템입니다.");
				}
				break;
		}
	}

	public override void OnSelect()
    {
		base.OnSelect();

		panelImage.enabled = true;
    }

	public override void OnDeselect()
    {
		base.OnDeselect();
		panelImage.enabled = false;
    }

	public override ShopData[] GetDatas() => GetDatasHandler();
	protected abstract ShopData[] GetDatasHandler();
}
