using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// An offer shown when leaving one of the scenes in ScenesList, at most once per Interval.
	/// </summary>
	public abstract class SceneOfferBase : ISceneOffer
	{
		/// <summary>
		/// Unscaled time of the last show; float.MinValue until the first, so that one passes any
		/// interval.
		/// </summary>
		public float last_show_time = float.MinValue;
		/// <summary>
		/// The scene the player was going to when the offer was last asked.
		/// </summary>
		public string target_scene;

		public virtual int priority { get { return 0; } }

		/// <summary>
		/// The scenes after which the offer is shown.
		/// </summary>
		public abstract HashSet<string> ScenesList();
		ICollection<string> ISceneOffer.ScenesList() { return ScenesList(); }

		public virtual string OfferScene() { return null; }

		/// <summary>
		/// Delay between shows, in seconds.
		/// </summary>
		public virtual float Interval(string current_scene) { return 0; }

		public virtual bool CanBeShown(string current_scene)
		{
			return Time.unscaledTime - last_show_time >= Interval(current_scene);
		}

		public virtual OfferReply OnShow(string current_scene)
		{
			last_show_time = Time.unscaledTime;
			return OfferReply.OK;
		}

		/// <summary>
		/// Called when the player leaves the offer's scene.
		/// </summary>
		public virtual OfferReply OnClose() { return OfferReply.OK; }

		public virtual bool IsEmpty() { return IsInvalidOfferScene(OfferScene()); }
		public virtual bool IsValid() { return !IsInvalidScenesList(ScenesList()); }

		public OfferReply TryShow(string current_scene, string target_scene)
		{
			// The target is stored first, since CanBeShown overrides may read it.
			this.target_scene = target_scene;
			if (ScenesList().Contains(current_scene) && CanBeShown(current_scene))
				return OnShow(current_scene);
			return OfferReply.goHead;
		}

		public static bool IsInvalidOfferScene(string scene_name)
		{
			return string.IsNullOrEmpty(scene_name) || scene_name == Scenes.None.ToString();
		}

		public static bool IsInvalidScenesList(ICollection<string> scenes)
		{
			return scenes == null || scenes.Count == 0;
		}
	}
}
