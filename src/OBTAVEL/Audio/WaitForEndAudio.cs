/*
 * Provides two coroutine waits for audio end: WaitForEndAudio polls a flag that the stream's
 * OnStop clears, and WaitForEndAudioSource polls an AudioSource directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBTAVEL;

namespace OBTAVEL.Audio
{
	public class WaitForEndAudio : IEnumerator
	{
		protected bool isPlaying;

		public WaitForEndAudio(AudioStream stream)
		{
			if(stream != null && stream.IsPlaying())
			{
				isPlaying = true;
				stream.OnStop += OnStopStream;
			}
		}

		protected void OnStopStream()
		{
			isPlaying = false;
		}

		public bool MoveNext()
		{
			return isPlaying || AudioControllerBase.IsValidPlay() == false;
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}
	}

	public class WaitForEndAudioSource : IEnumerator
	{
		readonly AudioSource source;

		public object Current
			{ get { return null; } }

		public WaitForEndAudioSource(AudioSource source)
			{ this.source = source; }

		public bool MoveNext()
		{
			// not sure but if any action destroy the source this throws exception
			try
			{
				// Keeps waiting while playing or while the position is off sample zero, such as
				// when paused; any exception ends the wait.
				return source.isPlaying || source.timeSamples != 0;
			}
			catch
			{
				return false;
			}
		}

		public void Reset() {}
	}
}
