using OBTAVEL.IAP;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The offer to buy coins, opened when a mission costs more than the balance. Closing it goes back to the game as a
/// cancelled mission start does. Buying goes through the billing manager; a purchase that succeeds hands the product
/// to CoinsManager.BuyCoins and closes the panel, a cancelled one leaves it open.
/// </summary>
public class PurchasePanel : MonoBehaviour
{
    [SerializeField] Products _product;
    [SerializeField] Text _productText;

    void OnEnable()
    {
        BillingManagerBase.OnPurchaseSucceded += OnPurchaseSucceded;
    }

    void OnDisable()
    {
        BillingManagerBase.OnPurchaseSucceded -= OnPurchaseSucceded;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _productText.text = BillingManagerBase.GetPropertyByName(_product.ToString()).product;
    }

    public void BuyButton()
    {
        BillingManagerBase.Purchase(_product.ToString());
    }

    void OnPurchaseSucceded(ProductProperties prop)
    {
        CoinsManager.instance.BuyCoins(prop);
        CloseButton();
    }

    public void CloseButton()
    {
        gameObject.SetActive(false);
        MissionsController.OnStartMissionCanceled();
    }
}
