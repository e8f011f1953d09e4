using System.Collections;
using OBTAVEL;
using UnityEngine;

namespace OBTAVEL.Audio
{
	/// Plays several clips one after another on the stream's source, then completes the stream.
	internal sealed class AudioSequenceStream
	{
		readonly AudioStream stream;
		internal readonly AudioClip[] clips;
		/// one pass over all clips [sec]
		internal readonly float length;
		/// passes left after the current one; negative repeats forever
		internal int repeats;
		Coroutine action;

		internal AudioSequenceStream(AudioStream stream, SoundHandler handler)
		{
			this.stream = stream;
			clips = handler.audio_clips;
			length = handler.CalculateFullLength();
			repeats = handler.Loop() ? -1 : 0;
			action = CoroutineHandler.Start(PlayClips());
		}

		IEnumerator PlayClips()
		{
			AudioSource src = stream.src;
			do
			{
				for(int i = 0; i < clips.Length; i++)
				{
					src.clip = clips[i];
					src.time = 0;
					src.Play();
					yield return new WaitForEndAudioSource(src);
				}
				yield return null;
			}
			while(repeats < 0 || repeats-- > 0);

			// cleared first, so the stream's Stop does not stop this running coroutine
			action = null;
			stream.CompleteStream();
		}

		internal void StopCoroutine()
		{
			CoroutineHandler.Stop(action);
			action = null;
		}
	}
}
