/*
 * Buys coins from the panel opened by a 400-coin police mission when the balance is only 70. An
 * unpaid store answer leaves the panel open and the balance unchanged. A paid one closes the
 * panel, marks the product bought and counts coins up over about 2.5 s, saving the total to prefs.
 */
using OBTAVEL.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// Buying coins from the purchase panel that a mission too dear for the balance opens; the store stand-in
/// answers unpaid unless the test pays.
public class PurchaseTests : System.IDisposable
{
	public void Dispose() => Game.BackToMenu();

	static void Click(string name)
	{
		// Fails with the object's name when the click did not land.
		Assert.True(Player.Click(Program.Find(name)), name);
		Player.Frame();
	}

	[Fact]
	public void CancelledPurchaseKeepsTheBalanceAndAPaidOneCountsUp5000Coins()
	{
		Game.LoadGameScene(true, 70);
		Player.RunSeconds(1);
		UIManager.instance.SelectMissionHolder(MissionType.Police, 400);
		Click("StartMissionByCoinsButton");
		GameObject panel = Program.Find("PurchasePanel");
		Assert.True(panel.activeSelf);
		Assert.Equal("SKU_COINS", Program.Find("PurchaseProductText").GetComponent<Text>().text);

		Click("PurchaseBuyButton");
		Player.RunSeconds(1);
		Assert.True(panel.activeSelf);
		Assert.Equal(70, CoinsManager.instance.Coins);
		Assert.False(BillingManagerBase.IsProductPurchased("SKU_COINS"));

		StoreController.PayNextPurchase("sku_coins");
		Click("PurchaseBuyButton");
		Assert.False(panel.activeSelf);
		Assert.True(BillingManagerBase.IsProductPurchased("SKU_COINS"));
		Player.RunSeconds(1);
		// Mid count-up: above 70 but not yet 5070.
		Assert.InRange(CoinsManager.instance.Coins, 71, 5069);
		Player.RunSeconds(1.5f);
		// 70 plus the 5000 bought.
		Assert.Equal(5070, CoinsManager.instance.Coins);
		Assert.Equal(5070, PlayerPrefs.GetInt("CoinsAmount"));

		// A failed purchase leaves what was bought before.
		BillingManagerBase.Purchase("SKU_COINS");
		// A failed purchase does not clear the earlier one.
		Assert.True(BillingManagerBase.IsProductPurchased("SKU_COINS"));
	}

	[Fact]
	public void ACoinPickedWhileAPurchaseCountsUpStaysInTheBalance()
	{
		Game.LoadGameScene(true, 70);
		Player.RunSeconds(1);
		UIManager.instance.SelectMissionHolder(MissionType.Police, 400);
		Click("StartMissionByCoinsButton");
		StoreController.PayNextPurchase("sku_coins");
		Click("PurchaseBuyButton");
		Player.RunSeconds(1);
		CarController.instance.transform.position = Object.FindObjectOfType<Coin>().transform.position.SetY(0.36f);
		Player.RunSeconds(1.5f);
		// 5070 plus the one picked coin: the count-up adds to the live balance, not a total fixed
		// at purchase time.
		Assert.Equal(5071, CoinsManager.instance.Coins);
		Assert.Equal(5071, PlayerPrefs.GetInt("CoinsAmount"));
	}
}
