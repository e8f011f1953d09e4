namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// How SceneLoaderBase covers the screen while it switches scenes.
	/// </summary>
	public enum TransitionMethod
	{
		/// <summary>Fades to black, loads the scene and fades back in.</summary>
		Fade,
		/// <summary>Like Fade, with the loading indicator shown while the screen is black.</summary>
		DarkScreen,
		/// <summary>Cuts to black at once, loads the scene and fades back in.</summary>
		Change
	}
}
