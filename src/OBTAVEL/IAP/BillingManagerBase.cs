using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace OBTAVEL.IAP
{
    /// <summary>
    /// The game's way to the store: the products of OBTAVELSettings.settings.products_SKU (a
    /// Products name and its store sku), their purchase, and what has been bought, kept in
    /// PlayerPrefs. A purchase comes back through PurchaseSucceded; a failed one is logged and leaves
    /// what was bought before; PurchaseCancelled (the hidden window's toggle) takes a purchase back.
    /// </summary>
    public static class BillingManagerBase
    {
        const string purchased_pref = "OBTAVELPurchased_";

        public static event Action<ProductProperties> OnPurchaseSucceded;

        static StoreController store;

        public static ProductProperties GetPropertyByName(string name)
        {
            return Array.Find(OBTAVELSettings.settings.products_SKU, p => p.product == name);
        }

        static ProductProperties GetPropertyBySku(string sku)
        {
            return Array.Find(OBTAVELSettings.settings.products_SKU, p => p.sku == sku);
        }

        public static bool IsProductPurchased(string name)
        {
            ProductProperties prop = GetPropertyByName(name);
            return prop != null && PlayerPrefs.GetInt(purchased_pref + prop.sku, 0) == 1;
        }

        /// <summary>
        /// Asks the store to buy the product named name (a Products value).
        /// </summary>
        public static void Purchase(string name)
        {
            if (store == null)
            {
                store = StoreController.Initialize(new StoreListener(),
                    Array.ConvertAll(OBTAVELSettings.settings.products_SKU, p => p.sku));
            }
            store.InitiatePurchase(GetPropertyByName(name).sku);
        }

        static void PurchaseSucceded(string sku)
        {
            ProductProperties prop = GetPropertyBySku(sku);
            PlayerPrefs.SetInt(purchased_pref + sku, 1);
            NextFrameCall.SavePrefs();
            if (OnPurchaseSucceded != null) OnPurchaseSucceded(prop);
        }

        static void PurchaseCancelled(string sku)
        {
            PlayerPrefs.DeleteKey(purchased_pref + sku);
            NextFrameCall.SavePrefs();
        }

        class StoreListener : IStoreListener
        {
            public void ProcessPurchase(Product product)
            {
                PurchaseSucceded(product.id);
            }

            public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
            {
                Debug.Log("Billing: purchase of " + product.id + " failed: " + reason);
            }
        }
    }
}
