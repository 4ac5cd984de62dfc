/*
 * One shop entry. Setup shows an item's icon, name and price, resets the outline, and marks the
 * item as owned when the closet already has its id.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lordetra.Shop;

public class ShopPanel : MonoBehaviour, ISoloButtons<ShopData>
{
	public ShopData shopData { get; private set; }

	[SerializeField]
	private Image iconImage;
	[SerializeField]
	private TMP_Text nameText;
	[SerializeField]
	private TMP_Text priceText;
	[SerializeField]
	private GameObject sellImage;

	[SerializeField]
	private GameObject outline;

	private RectTransform rect;
	private Closet closet;

	/// <summary>
	/// Looked up once and then cached.
	/// </summary>
	public RectTransform Rect
	{
        get
        {
			if (rect == null)
            {
				rect = GetComponent<RectTransform>();
            }
            return rect;
        }
	}

	public void Setup(ShopData shopData)
	{
		this.shopData = shopData;

		iconImage.sprite = shopData.icon;
		nameText.text = shopData.name;
		priceText.text = shopData.price.ToString("#,##0");

		closet = BundlePackage.closet;
		OnSwitchSelected(false);
		UpdateContent();
	}

	/// <summary>
	/// Only gear and hit items are checked against the closet; for any other type the owned marker
	/// keeps its previous state.
	/// </summary>
	protected void UpdateContent()
	{
		if (shopData is ShopDataGear)
		{
			ShopDataGear gearData = (ShopDataGear)shopData;
			sellImage.SetActive(closet.IsHaveItem(gearData.id));
		}
		else if (shopData is ShopDataHit)
		{
			ShopDataHit hitData = (ShopDataHit)shopData;
			sellImage.SetActive(closet.IsHaveItem(hitData.id));
		}
	}

	/// <summary>
	/// The outline marks the selected entry.
	/// </summary>
	public void OnSwitchSelected(bool isOn)
	{
		outline.SetActive(isOn);
	}
}
