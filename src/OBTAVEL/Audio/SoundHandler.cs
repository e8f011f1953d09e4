using System;
using System.Collections.Generic;
using OBTAVEL;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	/// Request to play sound, made by AudioController.Play(...).
	///
	/// Set it up with the fluent calls and start it with Start(), which gives the PlayingSound.
	/// By default it plays once at full volume in the FX group and duplicates are allowed.
	public sealed class SoundHandler
	{
		internal readonly AudioClip[] audio_clips;
		internal Action complete_action;
		internal Action stop_action;
		internal bool ignore_pause;
		internal AudioMixerGroup mixer_group;
		internal float pitch = 1f;
		internal float volume = 1f;
		internal float start_time;
		/// the stream watches a non-looping sound and completes it at its end
		internal bool managed_call_stop = true;

		StreamGroup group = StreamGroup.FX;
		bool loop;
		bool allow_duplicate = true;

		internal SoundHandler(params AudioClip[] clips)
		{
			List<AudioClip> list = new List<AudioClip>();
			foreach(AudioClip clip in clips)
				if(clip)
					list.Add(clip);
			audio_clips = list.ToArray();
		}

		public SoundHandler Group(StreamGroup group)
		{
			this.group = group;
			return this;
		}

		public SoundHandler Group(Groups group)
		{
			return Group((StreamGroup)group);
		}

		public SoundHandler Volume(float volume)
		{
			this.volume = volume;
			return this;
		}

		public SoundHandler Loop(bool loop)
		{
			this.loop = loop;
			return this;
		}

		/// with false the sound does not start while the same clip plays in its group;
		/// Start() then gives the one playing
		public SoundHandler AllowDuplicate(bool allow)
		{
			allow_duplicate = allow;
			return this;
		}

		public bool Loop()
		{
			return loop;
		}

		/// length of all the clips played once [sec]
		public float CalculateFullLength()
		{
			float length = 0;
			foreach(AudioClip clip in audio_clips)
				length += clip.length;
			return length / Mathf.Abs(pitch);
		}

		/// Plays on a free stream of the group. A solo group stops its other sounds first.
		public PlayingSound Start()
		{
			if(audio_clips.Length == 0)
				return PlayingSound.Empty;

			AudioStreamContainer container = AudioControllerBase.GetContainer(group);
			if(!allow_duplicate)
			{
				foreach(AudioClip clip in audio_clips)
				{
					PlayingSound playing = container.GetPlaying(clip.name);
					if(playing != null)
					{
						AudioControllerBase.LogMessage("Already playing " + clip.name);
						return playing;
					}
				}
			}

			if(container.Solo)
				container.StopSounds();

			return container.GetEmpty().Play(this, audio_clips.Length == 1);
		}
	}
}
