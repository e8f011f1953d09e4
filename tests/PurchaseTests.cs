using System.Collections.Generic;
using OBTAVEL.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// Buying through the billing manager: the store stand-in answers unpaid unless the test pays.
public class PurchaseTests
{
	[Fact]
	public void StoreCancelsUnpaidPurchasesAndOnlyAPaidOneIsKept()
	{
		Game.Start();
		var succeeded = new List<string>();
		var cancelled = new List<string>();
		System.Action<ProductProperties> onSucceeded = p => succeeded.Add(p.sku), onCancelled = p => cancelled.Add(p.sku);
		BillingManagerBase.OnPurchaseSucceded += onSucceeded;
		BillingManagerBase.OnPurchaseCancelled += onCancelled;
		try
		{
			BillingManagerBase.Purchase("SKU_COINS");
			Assert.Equal(new[] { "sku_coins" }, cancelled);
			Assert.Empty(succeeded);
			Assert.False(BillingManagerBase.IsProductPurchased("SKU_COINS"));

			StoreController.PayNextPurchase("sku_coins");
			BillingManagerBase.Purchase("SKU_COINS");
			Assert.Equal(new[] { "sku_coins" }, succeeded);
			Assert.True(BillingManagerBase.IsProductPurchased("SKU_COINS"));
			Assert.False(BillingManagerBase.IsProductPurchased("SKU_ADMOB"));

			// The test's payment was for one purchase only.
			BillingManagerBase.Purchase("SKU_COINS");
			Assert.Equal(2, cancelled.Count);
			Assert.Single(succeeded);
		}
		finally
		{
			BillingManagerBase.OnPurchaseSucceded -= onSucceeded;
			BillingManagerBase.OnPurchaseCancelled -= onCancelled;
		}
	}
}
