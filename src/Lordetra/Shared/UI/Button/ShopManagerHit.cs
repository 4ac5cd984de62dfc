/*
 * Shop list whose items are the hit entries assigned in the inspector.
 */
using UnityEngine;
using Lordetra.Shop;

public class ShopManagerHit : ShopManager
{
    [Header("Data")]
    [SerializeField]
    private ShopDataHit[] datas;

    protected override ShopData[] GetDatasHandler()
    {
        return datas;
    }
}
