using System;

namespace OBTAVEL.IAP
{
    /// <summary>
    /// A product of the store: its name (a Products value) and the store's sku.
    /// </summary>
    [Serializable]
    public class ProductProperties
    {
        public string product;
        public string sku;
    }
}
