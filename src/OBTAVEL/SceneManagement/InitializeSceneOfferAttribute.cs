using System;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// Marks an offer class that SceneLoaderBase creates with its parameterless constructor and adds
	/// before the first scene loads.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class InitializeSceneOfferAttribute : Attribute
	{
	}
}
