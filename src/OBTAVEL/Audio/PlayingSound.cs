/*
 * Acts as a handle to one started AudioStream, caching whether it is still playing and forwarding
 * getters and chaining setters to the stream while it is. The constructor subscribes Dispose to
 * the stream's OnStop, so a stop drops the stream reference. From then on, CheckAllow returns
 * false (logging when allowWarnings is set), getters return fixed defaults and setters do nothing.
 * As an IEnumerator it can be yielded from a coroutine to wait until playback ends.
 */
using System;
using System.Collections;
using OBTAVEL;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	public sealed class PlayingSound : IEnumerator, IDisposable
	{
		AudioStream stream;

		bool isPlaying;
		public bool allowWarnings;
		
		/// <summary>
		/// Empty has no stream, so isPlaying and allowWarnings stay false and every access returns
		/// defaults without logging.
		/// </summary>
		public static readonly PlayingSound Empty = new PlayingSound();

		PlayingSound()
		{
			
		}

		internal PlayingSound(AudioStream stream)
		{
			// A stream that is not playing gives a dead handle; for a live one, the OnStop
			// subscription is what later clears this handle.
			if(stream != null && stream.IsPlaying())
			{
				this.stream = stream;
				isPlaying = true;
				allowWarnings = true;
				stream.OnStop += Dispose;
			}
		}

		public bool IsPlaying()
			{ return isPlaying; }
		
		public bool IsSequence()
			{ return isPlaying && stream.IsSequence(); }

		public bool IsPaused()
			{ return CheckAllow() && stream.IsPaused(); }
		
		public float Volume()
		{ 
			if(CheckAllow())
				return stream.volume;
			return 1;
		}
			
		public bool Mute()
			{ return CheckAllow() && stream.mute; }

		public bool Loop()
			{ return CheckAllow() && stream.loop; }

		public bool IgnoreListenerPause()
			{ return CheckAllow() && stream.ignoreListenerPause; }

		public AudioClip Clip()
		{
			if(!isPlaying)
				return null;
			return stream.GetClip();
		}

		/// <summary>
		/// Unlike the other getters this checks the stream reference rather than CheckAllow, so a
		/// disposed handle returns 0.1 with no warning.
		/// </summary>
		public float Length()
			{ return stream != null ? stream.length : 0.1f; }
		
		public float TimeLeft()
		{
			if(CheckAllow())
			{
				// For a sequence this is the full sequence length, not the time remaining.
				if(IsSequence())
					return stream.length;

				return stream.timeLeft;
			}
			return 0.1f;
		}

		public float Time()
			{ return CheckAllow() ? stream.time : 0; }
		
		public int Loops()
		{
			if(CheckAllow())
			{
				if(stream.IsSequence())
					return stream.sequence_playing.repeats;
				// A single clip reports -1 when looping and 1 otherwise, matching Loops(-1) as
				// infinite repetition.
				return stream.loop ? -1 : 1;
			}
			return 0;
		}
		public float Pitch()
		{
			if(CheckAllow())
				return stream.src.pitch;
			return 1;
		}

		#region SETTERS
		public PlayingSound Volume(float volume)
		{
			// A negative volume becomes full volume, so Volume(-0.5f) sets 1.
			if(volume < 0)
				volume = 1;
			if(CheckAllow())
				stream.volume = volume;
			return this;
		}
			
		public PlayingSound Loop(bool loop)
		{
			if(CheckAllow())
				stream.loop = loop;
			return this;
		}

		public PlayingSound Loops(int repetitions)
		{
			if(CheckAllow())
				stream.Loops(repetitions);
			return this;
		}

		public PlayingSound Mute(bool mute)
		{
			if(CheckAllow())
				stream.mute = mute;
			return this;
		}

		public PlayingSound Pitch(float pitch)
		{
			if(CheckAllow())
				stream.src.pitch = pitch;

			return this;
		}

		public PlayingSound OnComplete(Action complete_action)
		{
			// On a finished handle the callback is passed to NextFrameCall.Add instead of being
			// dropped.
			if(CheckAllow())
				stream.OnComplete += complete_action;
			else if(complete_action != null)
				NextFrameCall.Add(complete_action);

			return this;
		}

		public PlayingSound OnStop(Action stop_action)
		{
			if(CheckAllow())
				stream.OnStop += stop_action;
			else if(stop_action != null)
				NextFrameCall.Add(stop_action);

			return this;
		}

		public PlayingSound MixerGroup(AudioMixerGroup mixer_group)
		{
			if(CheckAllow())
				stream.outputMixerGroup = mixer_group;
			return this;
		}

		public PlayingSound Time(float time)
		{
			if(CheckAllow())
				stream.time = time;
			return this;
		}

		public PlayingSound Wait()
		{
			return this;
		}

		public PlayingSound Stop()
		{
			// Uses isPlaying instead of CheckAllow, so stopping a finished handle logs nothing.
			if(isPlaying)
				stream.Stop();
			return this;
		}

		public PlayingSound Stop(float fade_duration)
		{
			if(isPlaying)
				stream.Stop(fade_duration);
			return this;
		}

		public PlayingSound Pause(bool paused)
		{
			if(CheckAllow())
				stream.Pause(paused);
			return this;
		}

		#endregion

		public void Dispose()
		{
			if(stream != null)
			{
				stream.OnStop -= Dispose;
			}

			isPlaying = false;
			stream = null;
		}

		/// only for generic sounds. if return false you can use snd.Volume() etc.
		public bool TryGetSource(out AudioSource custom_source)
		{
			if(CheckAllow() && stream.custom_source)
			{
				custom_source = stream.GetSource();
				return true;
			}
			custom_source = null;
			return false;
		}

		bool CheckAllow()
		{
			if(isPlaying)
				return true;

			if(allowWarnings)
				AudioControllerBase.LogMessage("Can not access the stream because it is already completed!");
			return false;
		}

		object IEnumerator.Current { get { return null; } }
		/// <summary>
		/// The coroutine keeps waiting while the sound plays, and also while
		/// AudioControllerBase.IsValidPlay() returns false.
		/// </summary>
		bool IEnumerator.MoveNext() { return isPlaying || AudioControllerBase.IsValidPlay() == false; }
		void IEnumerator.Reset() {}
		/// <summary>
		/// Converting a finished handle gives 0.1, from TimeLeft's default.
		/// </summary>
		public static implicit operator float(PlayingSound handler)	{ return handler.TimeLeft(); }

		public static bool operator == (PlayingSound s1,PlayingSound s2)
		{
			// A null reference and a stopped handle count alike, so a disposed handle == null is
			// true; two live handles are equal only when they wrap the same stream.
			bool s1_isnull = (object)s1 == null || s1.isPlaying == false;
			bool s2_isnull = (object)s2 == null || s2.isPlaying == false;
			
			if(s1_isnull && s2_isnull)
				return true;
			
			if(s1_isnull || s2_isnull)
				return false;
			return s1.stream == s2.stream;
		}

		public static bool operator != (PlayingSound s1, PlayingSound s2)
		{
			return !(s1 == s2);
		}
	}
}
