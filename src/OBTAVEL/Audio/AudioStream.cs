using System;
using System.Collections;
using OBTAVEL;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	/// Representation of playing audio.
	/// 
	/// You can obtain this object via `SoundHandler.Start()` method.
	/// After that you can monitor the playback or change
	/// some settings like mixer, looping or other.
	/// You also can use this object to manipulate the sound.
	/// 
	/// The object is valid until the end of playback.
	/// When the sound is done, this AudioStream will be destroyed.
	/// To work with started sounds instead of AudioStream use PlayingSound.
	/// 
	public sealed class AudioStream
	{
		/// internal for direct access on inner playback cycle
		internal readonly AudioSource src;
		internal readonly AudioStreamContainer container;
		internal readonly bool custom_source;

		bool paused;
		bool busy;
		/// set from user mute call
		bool mute_self;

		SafeEvent<Action> stop_event;
		/// used for manual stop incase it is not looped (useful on AudioSources with disabled manageStop)
		Coroutine sound_stop_monitor;
		internal AudioSequenceStream sequence_playing;
		/// volume service func on start and on stop
		Coroutine smooth_voume_change_action;
	
		public event Action OnComplete;
		public event Action OnStop
			{ add { stop_event += value; } remove { stop_event -= value; } }

		/// user volume multiplier
		///
		/// used for simple calculation container mute
		float volume_self = 1f;

		/// Invokes on done of playback.
		///
		/// This event will be called only on natured end of playback.
		/// Use OnStop event to handle manual stop

		/// internal setup call
		internal AudioStream(AudioSource src, AudioStreamContainer container, bool custom_source)
		{
			this.src = src;
			this.src.playOnAwake = false;
			this.custom_source = custom_source;
			this.container = container;
			container.BindStream(this);
		}

		/// internal Play call
		internal PlayingSound Play(SoundHandler handler, bool firstOnly)
		{
			if(!src)
			{
				LogMessage("Play is called on null AudioSource", true);
				return PlayingSound.Empty;
			}

			OnComplete = handler.complete_action;
			stop_event = (SafeEvent<Action>)handler.stop_action;
			
			src.ignoreListenerPause = handler.ignore_pause;
			src.outputAudioMixerGroup = handler.mixer_group;
			src.pitch = handler.pitch;
			// Starts from the group mute only; mute_self was reset a few lines below, so a user
			// mute from an earlier play does not carry over.
			src.mute = container.IsMuted();
			busy = true;
			paused = false;
			mute_self = false;
			// Goes through the setter so src.volume picks up the group multiplier; volume_self
			// keeps the unscaled value.
			volume = handler.volume;

			float length = 0;

			if(firstOnly)
			{
				length = handler.audio_clips[0].length;

				src.loop = handler.Loop();
				src.clip = handler.audio_clips[0];
				
				// Start time wraps by clip length, e.g. start_time 7 on a 3 s clip starts at 1 s.
				if(handler.start_time > 0)
					src.time = handler.start_time % length;
				else
					src.time = 0;
				
				src.Play();
				
				// The stop monitor is only needed for non-looping single clips; a looping clip
				// never ends by itself.
				if(!handler.Loop() && handler.managed_call_stop)
					StartSoundStopMonitor();
				
				LogClip("Play");
			}
			else
			{
				// Sequences always run with src.loop off; repeats are handled by the sequence
				// stream, not by the AudioSource.
				src.loop = false;
				src.time = 0;
				sequence_playing = new AudioSequenceStream(this, handler);

				if(OBTAVELSettings.settings.audio_controller_debug)
					LogMessage("Playing sequence " + handler.audio_clips.ConvertToString());
			}

			return new PlayingSound(this);
		}

		#region INTERFACE

		public bool ignoreListenerPause
			{ get { return src.ignoreListenerPause; } }

		/// time until end of playback [sec]
		///
		/// looping sounds always return end of one cycle time
		public float timeLeft
		{
			// The clip time left divided by pitch, so a 10 s clip at pitch 2 and time 4 gives 3 s
			// left. Pitch 0 gives an infinite or undefined result.
			get
				{ return busy ? (src.clip.length - src.time) / src.pitch : 0; }
		}

		/// linear audio volume
		public float volume
		{
			get { return volume_self; }
			set
			{
				volume_self = value;
				if(container == null)
					src.volume = value;
				else
					src.volume = container.VolumeMultiplierForStreams() * value;
			}
		}
		
		/// set true to repeat current sound infinitely
		public bool loop
		{
			// A sequence counts as looping only when repeats is negative, which is how infinite
			// repeats are stored.
			get { return IsSequence() ? sequence_playing.repeats < 0 : src.loop; }
			set
			{
				if(IsPlaying())
				{
					if(IsSequence())
					{
						sequence_playing.repeats = value ? -1 : 0;
						src.loop = false;
					}
					else
					{
						// Toggling loop while playing must also start or kill the stop monitor, or
						// a non-looping clip would never complete.
						src.loop = value;
						if(src.loop)
							KillSoundStopMonitor();
						else
							StartSoundStopMonitor();
					}
				}
				else
					src.loop = value;
			}
		}

		public bool mute
		{
			get { return src.mute; }
			set
			{
				mute_self = value;
				if(container != null)
					src.mute = mute_self || container.IsMuted();
				else
					src.mute = mute_self;
			}
		}

		public AudioMixerGroup outputMixerGroup
			{ get { return src.outputAudioMixerGroup; } set { src.outputAudioMixerGroup = value; } }
		
		/// playback time [sec]
		///
		/// gets current sound time and sets playback starts time of new
		public float time
			{ get { return src.time; } set { src.time = value; } }
		
		/// full length of current sound [sec]
		public float length
		{
			get
			{
				if(IsSequence())
					return sequence_playing.length;

				if(src.clip)
					return src.clip.length / Mathf.Abs(src.pitch);
				return 0;
			}
		}

		public void Loops(int repetitions)
		{
			if(IsSequence())
			{
				src.loop = false;
				sequence_playing.repeats = repetitions;
			}
			else
			{
				// Single clips only accept "infinite" (negative) or "no loop"; any finite count
				// turns looping off and logs an error.
				if(repetitions < 0)
				{
					loop = true;
				}
				else
				{
					loop = false;
					LogClip("Set repetitions not supported for started single play. Try set number of repetitions before Start playback.", true);
				}
			}
		}

		/// true if stream is started multi-play
		public bool IsSequence()
			{ return sequence_playing != null; }


		/// true if sound is playing
		///
		/// in some cases it makes sense to check that the audio stream still exists
		public bool IsPlaying()
			{ return busy; }

		/// true if sound is paused
		public bool IsPaused()
			{ return paused; }
		
		/// true if sound is playing this clip name
		///
		/// in sequence it returns true in any play cycles
		public bool IsPlayingClip(string clip_name)
		{
			if(IsPlaying())
			{
				if(IsSequence())
				{
					for(int i = 0; i < sequence_playing.clips.Length; i++)
					{
						AudioClip clip = sequence_playing.clips[i];
						if(clip != null && clip_name.Equals(clip.name, StringComparison.OrdinalIgnoreCase))
							return true;
					}
				}
				else if(clip_name.Equals(GetClipName(), StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}


		void KillSoundStopMonitor()
		{
			CoroutineHandler.Stop(sound_stop_monitor);
			sound_stop_monitor = null;
		}
		void StartSoundStopMonitor()
		{
			if(sound_stop_monitor == null)
				sound_stop_monitor = CoroutineHandler.Start(new WaitForEndAudioSource(src), CompleteStream);
		}
		/// stop sound with optional fade
		public void Stop(float fade_duration)
		{
			if(fade_duration <= 0)
				Stop();
			else
				smooth_voume_change_action = CoroutineHandler.Start(SmoothVolumeAction(fade_duration, 0, Stop));
		}

		/// abrupt end of sound playback
		public void Stop()
		{
			if(busy)
			{
				// Kills a running fade first so it cannot call Stop again or keep writing volume
				// after the source is reset.
				CoroutineHandler.Stop(smooth_voume_change_action);
				if(sequence_playing != null)
				{
					sequence_playing.StopCoroutine();
					sequence_playing = null;
				}
				smooth_voume_change_action = null;
				sequence_playing = null;

				// Custom sources leave the group on stop; pooled ones stay bound so GetEmpty can
				// reuse them.
				if(custom_source)
					container.UnbindStream(this);
				
				KillSoundStopMonitor();
				
				busy = false;
				paused = false;

				if(src)
				{
					LogClip("Stopped");
					src.Stop();
					src.clip = null;
				}
				else
					LogMessage("Stop is called on null AudioSource");

				// Raised after busy is cleared, so handlers see the stream as stopped.
				// InvokeAndClear drops the handlers so each is called once.
				if(stop_event != null)
					stop_event.InvokeAndClear();
			}
		}
		
		/// temporary block sound playback
		public void Pause(bool pause)
		{
			if(!src)
				LogMessage("Pause is called on null AudioSource", true);
			else if(!busy)
				LogMessage("Pause is called on non-playing AudioStream", true);
			else if(paused != pause)
			{
				paused = pause;
				if(pause)
					src.Pause();
				else
					src.UnPause();
			}
		}

		/// get clip pointer, atributes and other work area
		public AudioClip GetClip()
		{
			AudioClip clip = null;
			if(src)
				clip = src.clip;
			
			return clip;
		}

		public string GetClipName()
		{
			string snd_name = "";
			AudioClip clip = GetClip();
			if(clip)
				snd_name = clip.name;
			return snd_name;
		}

		public string GetName()
		{
			return src ? src.gameObject.name : "source is missing";
		}

		/// internal simplified Stop call
		internal void CompleteStream()
		{
			if(busy)
			{
				// Stop runs first and raises OnStop, then OnComplete is called, so completion
				// handlers see a stopped stream.
				Stop();
				LogClip("Completed");
				if(OnComplete != null)
				{
					// Cleared before the call so a handler that starts a new play on this stream
					// does not get its callback wiped or called twice.
					Action cache = OnComplete;
					OnComplete = null;
					try
					{
						cache();
					}
					catch(Exception e) { Utils.LogException(e, "Audio On Complete"); }
				}
			}
		}
		
		/// internal service method
		/// required for SFX usage
		internal AudioSource GetSource()
		{
			return src;
		}
		
		/// internal service method
		internal void OnGroupMute(bool mute)
		{
			// A user mute wins over the group: group unmute does not unmute a stream the user
			// muted.
			if(mute_self)
				return;
			src.mute = mute;
		}
		/// internal service method
		internal void OnGroupVolume(float volume)
		{
			src.volume = volume_self * volume;
		}
		
		IEnumerator SmoothVolumeAction(float duration, float target, Action callback)
		{
			if(duration > 0)
			{
				// A non-looping fade is cut to the time left, so the sound reaches the target
				// before the clip ends.
				if(!loop)
					duration = Math.Min(duration, timeLeft);

				target = Mathf.Clamp01(target);
				// Rate per second; fading from 0.8 to 0 over 2 s gives 0.4 per second.
				float multiplier = 1f / duration * Mathf.Abs(src.volume - target);

				while(src.volume != target)
				{
					// Streams that ignore listener pause fade in unscaled time, so the fade also
					// runs while the game is paused or slowed.
					src.volume = Mathf.MoveTowards(src.volume, target, (ignoreListenerPause ? Time.unscaledDeltaTime : Time.deltaTime) * multiplier);
					yield return null;
				}
			}
			else
				src.volume = target;

			if(callback != null)
				callback();

		    smooth_voume_change_action = null;
		}

		void LogClip(string msg, bool error = false)
		{
			if(!error && !OBTAVELSettings.settings.audio_controller_debug)
				return;
			msg = "Audio " + GetName() + " [" + GetClipName() + "] " + msg;
			if(error)
				Debug.LogError(msg);
			else
				Debug.Log(msg);
		}

		static void LogMessage(string msg, bool error = false)
		{
			msg = "AudioStream: " + msg;

			if(error)
				Debug.LogError(msg);
			else if(OBTAVELSettings.settings.audio_controller_debug)
				Debug.Log(msg);
		}

		/// Check that the object is valid
		///
		/// May be useful if you switch between custom and generic play mode.
		/// If sound is done the object will be destroyed.
		/// If there is playing sound - the object is valid.
		public static implicit operator bool(AudioStream stream)
		{
			// Also false once the AudioSource is destroyed, even if the C# object still exists.
			return stream != null && stream.src;
		}

		#endregion
	}
}
