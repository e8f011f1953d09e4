using OBTAVEL.ADS.Core.Mediation;

namespace OBTAVEL.ADS.Core.Mediation {

public class AdContentSettings {

	/// <summary>
	/// The highest content rating asked of the network; None asks for no limit.
	/// </summary>
	public enum ContentRating { None }

	/// <summary>
	/// Passed to the network as the child-directed flag when the provider accepts its settings.
	/// </summary>
	public bool tagged_for_children;
	public bool is_designed_for_families;
	public ContentRating content_rating;

	/// <summary>
	/// Rating defaults to None, which is what AdProviderBase.Init always leaves it at.
	/// </summary>
	public AdContentSettings(bool tagged_for_children, bool is_designed_for_families, ContentRating content_rating = ContentRating.None) {
		this.tagged_for_children = tagged_for_children;
		this.is_designed_for_families = is_designed_for_families;
		this.content_rating = content_rating;
	}
}

}
