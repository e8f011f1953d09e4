using System.Collections.Generic;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// Something SceneLoaderBase asks, highest priority first, each time it switches scenes.
	/// </summary>
	public interface ISceneOffer
	{
		int priority { get; }
		ICollection<string> ScenesList();
		/// <summary>Asked once when the offer is added; an invalid offer is not kept.</summary>
		bool IsValid();
		/// <summary>Asked once when the offer is added, before IsValid; an empty offer is not kept.</summary>
		bool IsEmpty();
		OfferReply TryShow(string current_scene, string target_scene);
		/// <summary>The scene that shows the offer, or null for an offer without a scene.</summary>
		string OfferScene();
	}
}
