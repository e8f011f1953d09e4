using System;

namespace OBTAVEL.Audio
{
	/// How a group of streams plays.
	[Serializable]
	public sealed class AudioGroupSettings
	{
		/// a new sound stops the others of the group
		public bool isSoloGroup;
		/// background music: may be muted in background and outlives a scene change
		public bool isMusicLike;
		/// group volume is multiplied by this for its streams
		public float volume_multiplier = 1f;

		public AudioGroupSettings(bool isSoloGroup, bool isMusicLike, float volume_multiplier = 1f)
		{
			this.isSoloGroup = isSoloGroup;
			this.isMusicLike = isMusicLike;
			this.volume_multiplier = volume_multiplier;
		}
	}
}
