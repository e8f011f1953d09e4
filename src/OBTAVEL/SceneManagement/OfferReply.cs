namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// An offer's answer when SceneLoaderBase asks it between two scenes.
	/// </summary>
	public enum OfferReply
	{
		/// <summary>The offer does not take this turn; the next offer is asked.</summary>
		goHead,
		/// <summary>The offer took the turn; an offer with a scene of its own has it loaded instead of the target.</summary>
		OK,
		/// <summary>The target scene is loaded at once and no other offer is asked.</summary>
		FORCE_LOAD_SCENE
	}
}
