using System.Linq;
using OBTAVEL;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UIUtilitiesTests
{
	static Text Shown(string text)
	{
		return Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.text == text);
	}

	static GameObject Inactive(string name)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		return go;
	}

	[Fact]
	public void EscapeInMainMenuAsksToQuitAndAcceptEndsTheHost()
	{
		string output = Game.Host(Game.NewDataFolder(), "key Escape", "show Message", "key Escape", "wait 1", "show Message",
			"key Escape", "click AcceptButton", "show Cloud1");
		int open = output.IndexOf("Text \"Do you want to quit?\""), closed = output.IndexOf("show: no object Message");
		Assert.InRange(open, 0, closed);
		Assert.True(closed < output.IndexOf("Application.Quit"));
		Assert.DoesNotContain("Cloud1 active", output);
	}

	[Fact]
	public void SceneSwitchWaitsForNetworkAndWarnsOnMobileData()
	{
		Game.Start();
		ManagerGoogle.ResetLastInterstitialTime(); // none due when leaving the game: no ad left on screen
		try
		{
			Application.internetReachability = NetworkReachability.NotReachable;
			SceneLoader.SwitchToScene(Scenes.Game);
			Player.RunSeconds(3);
			Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());
			Assert.True(Shown("Waiting for network connection"));
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Player.RunSeconds(2);
			Assert.Equal("Game", SceneLoaderBase.GetCurrentSceneName());
			Assert.False(Shown("Waiting for network connection"));

			Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
			SceneLoader.SwitchToScene(Scenes.MainMenu);
			Player.RunSeconds(2);
			Assert.Equal("Game", SceneLoaderBase.GetCurrentSceneName());
			Text warning = Shown("Recommended to use WiFi only");
			Assert.True(warning.transform.parent.Find("Toggle").GetComponent<Toggle>().isOn);
			Player.Click(warning.transform.parent.Find("CancelButton").gameObject);
			Player.RunSeconds(2);
			Assert.False(NetworkReachabilityHandler.isUseWiFiOnly);
			Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());
		}
		finally
		{
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			NetworkReachabilityHandler.isUseWiFiOnly = true;
		}
	}

	[Fact]
	public void NewerWarningHidesTheOneBeforeUntilItCloses()
	{
		Game.Start();
		WarningPanel quit = WarningPanel.Show("Quit?", false).OnCancel(null, true);
		WarningPanel wait = WarningPanel.ShowPleaseWait();
		Assert.False(quit.gameObject.activeSelf);
		Player.Click(wait.gameObject);
		Player.RunSeconds(1);
		Assert.False(wait);
		Assert.True(quit.gameObject.activeSelf);
		Assert.True(WarningPanel.IsShown);
		Player.Click(quit.transform.Find("Panel/CancelButton").gameObject);
		Player.RunSeconds(1);
		Assert.False(quit);
		Assert.False(WarningPanel.IsShown);
	}

	[Fact]
	public void OrderedViewOfHigherOrderClosesTheDialogueBelow()
	{
		Game.Start();
		GameObject root = Inactive("Dialogue");
		var dialogue = root.AddComponent<DialoguePanel>();
		dialogue.pannel = (RectTransform)Inactive("Pannel").transform;
		dialogue.blocker = Inactive("Blocker");
		dialogue.contains_external_links = true;
		dialogue.order_of_view = 1;
		root.SetActive(true);
		Player.Frame();
		dialogue.TogglePannel();
		Player.RunSeconds(0.5f);
		Assert.True(dialogue.pannel.gameObject.activeSelf);

		GameObject button = Inactive("MoreGames");
		button.AddComponent<OrderedGameObject>().order = 2;
		button.SetActive(true);
		Player.RunSeconds(0.5f);
		Assert.True(button.activeSelf);
		Assert.False(dialogue.pannel.gameObject.activeSelf);
		Object.Destroy(root);
		Object.Destroy(button);
		Player.Frame();
	}
}
