/*
 * Exercises SceneLoaderBase switching: the screen-obscured event, the loading flag and the
 * no-sleep setting. It also checks an offer that replaces the target scene and leaves the target
 * suspended, and the two callbacks of a simulated transition in order. Each test starts the game
 * and ends with MainMenu current.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneLoadingTests
{
	/// Shown once when leaving the main menu, in the rate-me scene.
	class TestOffer : SceneOfferBase
	{
		/// <summary>
		/// Set by OnShow, so CanBeShown refuses after the first time.
		/// </summary>
		public bool used;
		public override HashSet<string> ScenesList() { return new HashSet<string> { "MainMenu" }; }
		public override string OfferScene() { return "RateMeScene"; }
		/// <summary>
		/// Both this flag and the base rules must allow the offer.
		/// </summary>
		public override bool CanBeShown(string current_scene) { return !used && base.CanBeShown(current_scene); }
		public override OfferReply OnShow(string current_scene) { used = true; return base.OnShow(current_scene); }
	}

	[Fact]
	public void SwitchObscuresLoadsAndKeepsScreenAwake()
	{
		Game.Start();
		// Clears the interstitial timer so no ad is due at the switch.
		ManagerGoogle.ResetLastInterstitialTime(); // none due when leaving the game: no ad left on screen
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		bool obscured = false;
		// Records whether the event fires while MainMenu is still active, before Game replaces it.
		System.Action onObscured = () => obscured = SceneManager.GetActiveScene().name == "MainMenu";
		SceneLoaderBase.OnScreenObscured += onObscured;
		SceneLoader.SwitchToScene(Scenes.Game);
		// The flag is up right after the call and down once Game has loaded.
		Assert.True(SceneLoaderBase.IsLoadingLevel());
		Player.RunSeconds(2);
		SceneLoaderBase.OnScreenObscured -= onObscured;
		Assert.True(obscured);
		Assert.Equal("Game", SceneLoaderBase.GetCurrentSceneName());
		Assert.False(SceneLoaderBase.IsLoadingLevel());
		SceneLoader.SwitchToScene(Scenes.MainMenu);
		Player.RunSeconds(2);
		Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());
	}

	[Fact]
	public void OfferSceneIsShownInPlaceOfTargetThenTargetFollows()
	{
		Game.Start();
		ManagerGoogle.ResetLastInterstitialTime();
		// Gives RateMeScene an index and an empty loader so the offer's scene can load.
		SceneManager.RegisterScene("RateMeScene", (int)Scenes.RateMeScene, () => { });
		SceneLoaderBase.AddOffer(new TestOffer());
		Assert.NotNull(SceneLoaderBase.FindOffer<TestOffer>());
		SceneLoader.SwitchToScene(Scenes.Game);
		Player.RunSeconds(2);
		Assert.Equal("RateMeScene", SceneLoaderBase.GetCurrentSceneName());
		Assert.Equal("Game", SceneLoaderBase.GetSuspendedSceneName());
		// Following the suspended name finishes the trip and clears it.
		SceneLoaderBase.SwitchToScene(SceneLoaderBase.GetSuspendedSceneName(), TransitionMethod.Change);
		Player.RunSeconds(2);
		Assert.Equal("Game", SceneLoaderBase.GetCurrentSceneName());
		Assert.Null(SceneLoaderBase.GetSuspendedSceneName());
		SceneLoader.SwitchToScene(Scenes.MainMenu);
		Player.RunSeconds(2);
	}

	[Fact]
	public void SimulatedTransitionCallsBackWhileObscuredThenAtTheEnd()
	{
		Game.Start();
		var calls = new List<string>();
		SceneLoaderBase.SimulateTransition(() => calls.Add("obscured"), () => calls.Add("complete"));
		Player.RunSeconds(0.3f);
		// At 0.3 s no callback yet; by 0.8 s only obscured; by 1.4 s complete. The current scene
		// stays MainMenu.
		Assert.Empty(calls);
		Player.RunSeconds(0.5f);
		Assert.Equal(new[] { "obscured" }, calls);
		Player.RunSeconds(0.6f);
		Assert.Equal(new[] { "obscured", "complete" }, calls);
		Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());
	}
}
