// Stand-in for the in-app store (UnityEngine.Purchasing): products registered by id, purchases
// answered to a listener. There is no store and no payment here, so it answers unpaid: every
// purchase comes back cancelled by the user. Only a test's own call, PayNextPurchase(productId),
// lets the next purchase of that product succeed; no host command, setting or key reaches it.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseFailureReason { ProductUnavailable, UserCancelled }

    /// <summary>Named by the settings container's aliases; nothing reads it.</summary>
    public class ProductCatalog { }

    /// <summary>Named by the settings container's aliases; nothing reads it.</summary>
    public class ProductDescription { }

    public class Product
    {
        public readonly string id;

        internal Product(string id) { this.id = id; }
    }

    public interface IStoreListener
    {
        void ProcessPurchase(Product product);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StoreController
    {
        static readonly HashSet<string> paid = new HashSet<string>();
        readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        readonly IStoreListener listener;

        StoreController(IStoreListener listener, IEnumerable<string> productIds)
        {
            this.listener = listener;
            foreach (string id in productIds)
                products[id] = new Product(id);
        }

        public static StoreController Initialize(IStoreListener listener, IEnumerable<string> productIds)
        {
            return new StoreController(listener, productIds);
        }

        /// <summary>
        /// For tests only: the next purchase of productId is paid.
        /// </summary>
        public static void PayNextPurchase(string productId)
        {
            paid.Add(productId);
        }

        Product GetProduct(string productId)
        {
            Product product;
            return products.TryGetValue(productId, out product) ? product : null;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = GetProduct(productId);
            if (product == null)
            {
                Debug.Log("Store: no product " + productId);
                listener.OnPurchaseFailed(new Product(productId), PurchaseFailureReason.ProductUnavailable);
            }
            else if (paid.Remove(productId))
            {
                Debug.Log("Store: " + productId + " paid");
                listener.ProcessPurchase(product);
            }
            else
            {
                Debug.Log("Store: purchase of " + productId + " cancelled by the user (the stand-in answers unpaid)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
            }
        }
    }
}
