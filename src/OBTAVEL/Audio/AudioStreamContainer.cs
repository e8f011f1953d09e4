using System;
using System.Collections;
using System.Collections.Generic;
using OBTAVEL;
using UnityEngine;

namespace OBTAVEL.Audio
{
	public sealed class AudioStreamContainer
	{
		public delegate void CounterCallback(string snd_name, ref int counter);

		const string settings_volume_pref = "volume";
		const string settings_muted_pref = "muted";

		List<AudioStream> elements = new List<AudioStream>();
		readonly GameObject src_parent;

		// Container Delegates
		// In some cases sounds can be played by other API like ReplayKit
		// As for mute sounds it's acceptabled to call Unity Listneer Mute,
		// for counters(requests) we can use this delegates

		//! Retrieve information how many similar sounds are playing.
		public event CounterCallback OnSoundPlayingRequest;
		//! Stop similar sounds by your custom API.
		public event CounterCallback OnStopSound;

		//! Event when group volume is changed - it is used on new sound creation.
		public event Action<float> OnGroupVolumeChanged;
		//! Event when group mute state is changed.
		public event Action<bool> OnGroupMuted;

		public readonly string stream_type_name;
		public readonly AudioGroupSettings group_settings;
		public AudioStreamContainer(AudioGroupSettings group_settings, string name)
		{
			this.stream_type_name = name;
			this.group_settings = group_settings;
			this.solo_playing = group_settings.isSoloGroup;
			// Saved settings are keyed by prefix plus group name, e.g. "volume" + "Music" for a
			// group named Music.
			volume = PlayerPrefs.GetFloat(settings_volume_pref + name, 1);
			mute = PlayerPrefs.GetInt(settings_muted_pref + name, 0) == 1;

			src_parent = new GameObject("[" + name + "] AudioSources");
			UnityEngine.Object.DontDestroyOnLoad(src_parent);
		}

		/// stop first n sounds with snd_name
		/// 
		/// return number of stopped sounds with optional fade
		public int StopSound(string snd_name, float fade_duration = 0)
		{
			if(string.IsNullOrEmpty(snd_name))
				return 0;
			
			AudioControllerBase.LogMessage("StopSound " + snd_name);
			
			int state_count = 0;
			// Counts every matching stream, not just the first; the callback may then add sounds
			// played through other APIs.
			for(int i = 0; i < elements.Count; i++)
			{
				if(elements[i].IsPlayingClip(snd_name))
				{
					elements[i].Stop(fade_duration);
					state_count++;
				}
			}
			
			if(OnStopSound != null)
				OnStopSound(snd_name, ref state_count);
			
			return state_count;
		}

		/// check if sound with snd_name is playing now
		public bool IsSoundPlaying(string snd_name)
		{
			if(string.IsNullOrEmpty(snd_name))
				return false;

			// The delegate is only asked when no local stream matches; a local match returns
			// before it.
			int state_count = 0;
			for(int i = 0; i < elements.Count; i++)
			{
				if(elements[i].IsPlayingClip(snd_name))
					return true;
			}

			if(OnSoundPlayingRequest != null)
				OnSoundPlayingRequest(snd_name, ref state_count);

			return state_count > 0;
		}

		/// check if any sound in this group is playing
		public bool IsSoundPlayingAny()
		{
			for(int i = 0; i < elements.Count; i++)
			{
				if(elements[i].IsPlaying())
					return true;
			}

			int state_count = 0;
			// The callback gets a null name to mean any sound in this group.
			if(OnSoundPlayingRequest != null)
				OnSoundPlayingRequest(null, ref state_count);

			return state_count > 0;
		}

		/// stop playing all
		public void StopSounds(float fade_duration = 0)
		{
			for(int i = 0; i < elements.Count; i++)
			{
				elements[i].Stop(fade_duration);
			}

			int state_count = 0;
			if(OnStopSound != null)
				OnStopSound(null, ref state_count);
		}

		[Obsolete("Use StopSounds() instead")]
		public void Release()
		{
			StopSounds();
		}

		/// try to get playing stream by clip name
		///
		/// return AudioStream if playing or null otherwise
		/// return first match and in case of multiple playbacks ignore the others
		public PlayingSound GetPlaying(string snd_name)
		{
			if(string.IsNullOrEmpty(snd_name))
				return null;

			for(int i = 0; i < elements.Count; i++)
			{
				if(elements[i].IsPlayingClip(snd_name))
					return new PlayingSound(elements[i]);
			}
			return null;
		}

		public IEnumerable<PlayingSound> GetAllPlaying()
		{
			for(int i = 0; i < elements.Count; i++)
			{
				if(elements[i].IsPlaying())
					yield return new PlayingSound(elements[i]);
			}
		}

		/// internal search empty source to play
		internal AudioStream GetEmpty()
		{
			for(int i = 0; i < elements.Count; i++)
			{
				// Custom-source streams are never reused for generic plays.
				if(!elements[i].custom_source && !elements[i].IsPlaying())
					return elements[i];
			}

			AudioControllerBase.LogMessage("Creating new stream on group " + stream_type_name);
			// The new stream adds itself to elements in the AudioStream constructor.
			return new AudioStream(src_parent.AddComponent<AudioSource>(), this, false);
		}

		internal void BindStream(AudioStream stream)
		{
			elements.Add(stream);
		}

		internal void UnbindStream(AudioStream stream)
		{
			elements.Remove(stream);
		}

		public void Mute(bool param, bool save_settings = false)
		{
			// NOTE: sound on replaykit is not processed by this group's mute
			// so considery to use OnSoundPlayingRequest to additional check

			mute = param;
			if(save_settings)
			{
				PlayerPrefs.SetInt(settings_muted_pref + stream_type_name, param ? 1 : 0);
				NextFrameCall.SavePrefs();
			}

			for(int i = 0; i < elements.Count; i++)
				elements[i].OnGroupMute(param);

			if(OnGroupMuted != null)
				OnGroupMuted(param);
		}

		/// allow the group to be muted
		public bool IsMusicLike()
			{ return group_settings.isMusicLike; }

		/// get current state of group mute
		/// 
		/// user can control this functionality with Mute().
		/// applications also can call Mute(true) on background when call IsMusicLike() returns true
		public bool IsMuted()
		{
			return mute	;
		}

		#region Container Mute

		bool mute;

		#endregion

		#region Container Volume
		float volume;

		/// Container setter without save prefs parametr
		public float Volume
		{
			get { return volume; }
			set { SetVolume(value); }
		}

		/// Container volume setter
		public void SetVolume(float volume, bool save_settings =false)
		{
			// A running group fade would go on toward its old target.
			CoroutineHandler.Stop(fadeVolumeAction);
			if(save_settings)
			{
				PlayerPrefs.SetFloat(settings_volume_pref + stream_type_name, volume);
				NextFrameCall.SavePrefs();
			}

			// Streams and listeners get the group volume scaled by the settings multiplier, e.g.
			// 0.5 × 0.8 = 0.4; the stored value stays 0.5.
			float target_vol = volume * group_settings.volume_multiplier;

			for(int i = 0; i < elements.Count; i++)
				elements[i].OnGroupVolume(target_vol);

			if(OnGroupVolumeChanged != null)
				OnGroupVolumeChanged(target_vol);

			this.volume = volume;
		}

		/// Container smooth volume setter
		public void SetVolume(float volume, float duration, bool save_settings =false)
		{
			if(duration > 0)
			{
				// Prefs hold the final target right away, even though the live volume only gets
				// there when the fade ends.
				if(save_settings)
				{
					PlayerPrefs.SetFloat(settings_volume_pref + stream_type_name, volume);
					NextFrameCall.SavePrefs();
				}
				// Only one group fade runs at a time; a new one replaces the old.
				CoroutineHandler.Stop(fadeVolumeAction);
				fadeVolumeAction = CoroutineHandler.Start(FadeGropupVolume(volume, duration));
			}
			else
				SetVolume(volume, save_settings);
		}

		/// SFX and Custom streams use this multiply for they default volume
		///
		/// Generic streams it's simplified via this volume value differ to 1
		/// or when user calls container.SetVolume(val).
		/// In other cases generic streams will use this func only by init.
		public float VolumeMultiplierForStreams()
		{
			return volume * group_settings.volume_multiplier;
		}


		Coroutine fadeVolumeAction;
		#endregion

		#region Container Solo
		// Used on Play sound request

		bool solo_playing;
		public bool Solo
		{
			get { return solo_playing; }
			set { solo_playing = value; }
		}

		IEnumerator FadeGropupVolume(float target, float duration)
		{
			target = Mathf.Clamp01(target);
			// Steps happen every 0.2 s, so the step is one fifth of the per-second rate; fading 1
			// to 0 over 2 s moves 0.1 each step.
			float delta = 1f / duration * Mathf.Abs(volume - target);
			float step = delta * 0.2f;
			while(volume != target)
			{
				volume = Mathf.MoveTowards(volume, target, step);
				float target_vol = volume * group_settings.volume_multiplier;
				for(int i = 0; i < elements.Count; i++)
					elements[i].OnGroupVolume(target_vol);

				if(OnGroupVolumeChanged != null)
					OnGroupVolumeChanged(volume * group_settings.volume_multiplier);
				// Realtime wait, so group fades go on while time scale is zero.
				yield return new WaitForSecondsRealtime(0.2f);
			}
			fadeVolumeAction = null;
		}
		#endregion
	}
}
