/*
 * Shop list whose items are the gear entries assigned in the inspector.
 */
using UnityEngine;
using Lordetra.Shop;

public class ShopManagerGear : ShopManager
{
    [Header("Data")]
    [SerializeField]
    private ShopDataGear[] datas;

    protected override ShopData[] GetDatasHandler()
    {
        return datas;
    }
}
