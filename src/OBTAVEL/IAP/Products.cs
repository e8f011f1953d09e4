/*
 * Numbers the purchasable products, with zero reserved for Empty.
 */
using UnityEngine;
using OBTAVEL;
using UnityEngine.Purchasing;

namespace OBTAVEL.IAP
{
    public enum Products
    {
        Empty = 0,
        SKU_ADMOB = 1,
        SKU_COINS = 2
    } 
}
