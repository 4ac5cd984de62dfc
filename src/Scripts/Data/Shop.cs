/*
 * Shop items bought with stones. TryBuy only checks: it returns HaveItem if the closet already
 * owns the id, otherwise NotEnoutgh if the balance is short, otherwise Success. BuyItem spends the
 * price and grants the item.
 */
using UnityEngine;

namespace Lordetra.Shop
{
	public enum SHOP_SESULT
	{
		None = -1,
		Success,
		NotEnoutgh,
		HaveItem,
	}
	[System.Serializable]
	public abstract class ShopData
	{
		public string name;
		public Sprite icon;
		public int price;
		public abstract SHOP_SESULT TryBuy(Closet closet, Archivement archivement);
		public abstract void BuyItem(Closet closet, Archivement archivement);
	}
	[System.Serializable]
	public class ShopDataGear : ShopData
	{
		public SKIN_MEMBER id;
		/// <summary>
		/// Makes no ownership or balance check of its own, so it relies on a prior Success from
		/// TryBuy.
		/// </summary>
		public override void BuyItem(Closet closet, Archivement archivement)
		{
			archivement.UseStone(price);
			closet.BuyItem(id, true);
		}
		public override SHOP_SESULT TryBuy(Closet closet, Archivement archivement)
		{
			if (closet.IsHaveItem(id)) return SHOP_SESULT.HaveItem;
			if (!archivement.isEnoughStone(price)) return SHOP_SESULT.NotEnoutgh;
			return SHOP_SESULT.Success;
		}
	}
	[System.Serializable]
	public class ShopDataHit : ShopData
	{
		public SE_HIT id;
		public override void BuyItem(Closet closet, Archivement archivement)
		{
			archivement.UseStone(price);
			closet.BuyItem(id, true);
		}
		public override SHOP_SESULT TryBuy(Closet closet, Archivement archivement)
		{
			if (closet.IsHaveItem(id)) return SHOP_SESULT.HaveItem;
			if (!archivement.isEnoughStone(price)) return SHOP_SESULT.NotEnoutgh;
			return SHOP_SESULT.Success;
		}
	}
}
