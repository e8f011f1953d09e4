using OBTAVEL.Audio;

namespace OBTAVEL
{
	/// The audio API: AudioControllerBase's statics plus the groups by StreamGroup.
	public class AudioController : AudioControllerBase
	{
		protected AudioController() {}

		public static AudioStreamContainer GetGroup(StreamGroup group)
		{
			return GetContainer(group);
		}
	}

	public static class AudioHandlerExtensions
	{
		/// the group's container, as AudioController.GetGroup
		public static AudioStreamContainer Container(this StreamGroup group)
		{
			return AudioController.GetGroup(group);
		}
	}
}
