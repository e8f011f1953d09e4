using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBTAVEL.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// Switches scenes behind the ServiceFade screen. While the screen is black the offers are asked,
	/// highest priority first; one with a scene of its own has that scene loaded instead, and the
	/// target waits as the suspended scene.
	/// </summary>
	public static class SceneLoaderBase
	{
		const float FADE_DURATION = 0.5f;

		static readonly List<ISceneOffer> offers = new List<ISceneOffer>();
		static ISceneOffer shown_offer;
		static string suspended_scene;
		static bool is_loading;

		public static event Action<float> OnLoadProgressChange;
		public static event Action OnScreenObscured;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void InitializeOffers()
		{
			// Startup begins with no offers and no switch under way.
			offers.Clear();
			shown_offer = null;
			suspended_scene = null;
			is_loading = false;
			foreach (Type type in typeof(SceneLoaderBase).Assembly.GetTypes())
				if (!type.IsAbstract && typeof(ISceneOffer).IsAssignableFrom(type) && type.IsDefined(typeof(InitializeSceneOfferAttribute), false))
					AddOffer((ISceneOffer)Activator.CreateInstance(type));
		}

		/// <summary>
		/// IsEmpty is asked before IsValid, so an offer that acts there (the never-sleep screen) does
		/// so even with an empty scenes list.
		/// </summary>
		public static void AddOffer(ISceneOffer offer)
		{
			if (offer.IsEmpty() || !offer.IsValid())
				return;
			int index = offers.FindIndex(o => o.priority < offer.priority);
			offers.Insert(index < 0 ? offers.Count : index, offer);
		}

		public static T FindOffer<T>() where T : class, ISceneOffer
		{
			return offers.OfType<T>().FirstOrDefault();
		}

		public static string GetCurrentSceneName() { return SceneManager.GetActiveScene().name; }

		/// <summary>
		/// The scene an offer scene was shown in place of; null when none waits.
		/// </summary>
		public static string GetSuspendedSceneName() { return suspended_scene; }

		public static bool IsLoadingLevel() { return is_loading; }

		public static void SwitchToScene(string scene_name, TransitionMethod method = TransitionMethod.Fade)
		{
			if (is_loading || string.IsNullOrEmpty(scene_name))
			{
				Debug.LogWarning("SceneLoader: can't switch to \"" + scene_name + "\"" + (is_loading ? " while loading" : ""));
				return;
			}
			is_loading = true;
			CoroutineHandler.Start(Switch(scene_name, method));
		}

		/// <summary>
		/// A fade out and in without loading: while the screen is black the offers without a scene
		/// are asked and on_obscured runs; on_complete runs when it is clear again.
		/// </summary>
		public static void SimulateTransition(Action on_obscured, Action on_complete = null)
		{
			CoroutineHandler.Start(Simulate(on_obscured, on_complete));
		}

		static IEnumerator Switch(string target, TransitionMethod method)
		{
			yield return Obscure(method);
			yield return NetworkReachabilityHandler.WaitAllowLoading();
			target = AskOffers(GetCurrentSceneName(), target);
			if (OnLoadProgressChange != null) OnLoadProgressChange(0);
			// The sounds of the scene left stop; the music-like ones play on.
			AudioControllerBase.ReleaseOnChangeScene();
			SceneManager.LoadScene(target);
			// The load takes effect at the end of the frame.
			yield return null;
			AudioControllerBase.ReleaseOnChangeScene(true);
			if (OnLoadProgressChange != null) OnLoadProgressChange(1);
			ServiceFade.HideLoadingUI();
			yield return Fade(0, FADE_DURATION);
			is_loading = false;
		}

		static IEnumerator Simulate(Action on_obscured, Action on_complete)
		{
			yield return Obscure(TransitionMethod.Fade);
			AskSceneLessOffers(GetCurrentSceneName());
			if (on_obscured != null) on_obscured();
			yield return Fade(0, FADE_DURATION);
			if (on_complete != null) on_complete();
		}

		static IEnumerator Obscure(TransitionMethod method)
		{
			yield return Fade(1, method == TransitionMethod.Change ? 0 : FADE_DURATION);
			if (method == TransitionMethod.DarkScreen)
				ServiceFade.ShowLoadingUI();
			if (OnScreenObscured != null) OnScreenObscured();
		}

		static IEnumerator Fade(float alpha, float duration)
		{
			bool done = false;
			ServiceFade.FadeScreen(alpha, duration, () => done = true);
			while (!done)
				yield return null;
		}

		/// <summary>
		/// A simulated transition stays in its scene, so only the offers without a scene of their
		/// own (the interstitial) are asked; the first that takes the turn ends the asking.
		/// </summary>
		static void AskSceneLessOffers(string current)
		{
			foreach (ISceneOffer offer in offers.ToArray())
				if (SceneOfferBase.IsInvalidOfferScene(offer.OfferScene()) && offer.TryShow(current, current) != OfferReply.goHead)
					break;
		}

		/// <summary>
		/// Leaving an offer scene closes its offer. Then the first offer that takes the turn ends the
		/// asking; it gets its scene loaded when it has one.
		/// </summary>
		static string AskOffers(string current, string target)
		{
			if (shown_offer != null)
			{
				OfferReply closed = shown_offer is SceneOfferBase ? ((SceneOfferBase)shown_offer).OnClose() : OfferReply.OK;
				shown_offer = null;
				suspended_scene = null;
				if (closed == OfferReply.FORCE_LOAD_SCENE)
					return target;
			}
			foreach (ISceneOffer offer in offers.ToArray())
			{
				OfferReply reply = offer.TryShow(current, target);
				if (reply == OfferReply.goHead)
					continue;
				if (reply == OfferReply.OK && !SceneOfferBase.IsInvalidOfferScene(offer.OfferScene()))
				{
					shown_offer = offer;
					suspended_scene = target;
					return offer.OfferScene();
				}
				break;
			}
			return target;
		}
	}
}
