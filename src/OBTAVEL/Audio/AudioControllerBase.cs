using System;
using System.Collections.Generic;
using OBTAVEL;
using UnityEngine;

namespace OBTAVEL.Audio
{
	/// Group names for code that does not use StreamGroup; each is the StreamGroup container of
	/// the same value.
	public enum Groups
	{
		Fx = (int)StreamGroup.FX,
		Music = (int)StreamGroup.MUSIC
	}

	/// Plays sounds by clip name in groups, one AudioStreamContainer per StreamGroup named after it.
	///
	/// Clips are loaded from Resources "Sounds/<name>", else "<name>".
	/// Use AudioController in OBTAVEL to also get the groups by StreamGroup.
	public class AudioControllerBase
	{
		const string clips_folder = "Sounds/";

		static AudioStreamContainer[] containers;
		static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
		/// false while a scene changes: from ReleaseOnChangeScene() to ReleaseOnChangeScene(true)
		static bool valid_play = true;

		protected AudioControllerBase() {}

		internal static AudioStreamContainer GetContainer(StreamGroup group)
		{
			if(containers == null)
			{
				StreamGroup[] groups = (StreamGroup[])Enum.GetValues(typeof(StreamGroup));
				containers = new AudioStreamContainer[groups.Length];
				foreach(StreamGroup g in groups)
					containers[(int)g] = new AudioStreamContainer(GetSettings(g), g.ToString());
			}
			return containers[(int)group];
		}

		static AudioGroupSettings GetSettings(StreamGroup group)
		{
			switch(group)
			{
				case StreamGroup.MUSIC: return new AudioGroupSettings(true, true);
				default: return new AudioGroupSettings(false, false);
			}
		}

		public static AudioStreamContainer GetGroup(Groups group)
		{
			return GetContainer((StreamGroup)group);
		}

		/// request to play the clip; set it up and call Start()
		public static SoundHandler Play(string clip_name)
		{
			return new SoundHandler(LoadClip(clip_name));
		}

		public static SoundHandler Play(AudioClip clip)
		{
			return new SoundHandler(clip);
		}

		public static PlayingSound PlaySound(string clip_name, StreamGroup group, float volume = 1, bool loop = false)
		{
			return Play(clip_name).Group(group).Volume(volume).Loop(loop).Start();
		}

		/// plays the music alone in the MUSIC group; a music of that name already playing goes on
		public static PlayingSound PlayMusic(string clip_name, float volume, bool loop)
		{
			PlayingSound playing = GetContainer(StreamGroup.MUSIC).GetPlaying(clip_name);
			if(playing != null)
				return playing.Volume(volume).Loop(loop);
			return PlaySound(clip_name, StreamGroup.MUSIC, volume, loop);
		}

		/// stops the sound in every group; returns how many were stopped
		public static int StopSound(string clip_name)
		{
			int count = 0;
			foreach(StreamGroup group in Enum.GetValues(typeof(StreamGroup)))
				count += GetContainer(group).StopSound(clip_name);
			return count;
		}

		/// stops every sound of the group
		public static void Release(StreamGroup group)
		{
			GetContainer(group).StopSounds();
		}

		/// Call before a scene change: stops the sounds of the groups that are not music-like;
		/// waits on PlayingSound go on until it is called with done after the change.
		public static void ReleaseOnChangeScene(bool done = false)
		{
			valid_play = done;
			if(done)
				return;
			foreach(StreamGroup group in Enum.GetValues(typeof(StreamGroup)))
			{
				AudioStreamContainer container = GetContainer(group);
				if(!container.IsMusicLike())
					container.StopSounds();
			}
		}

		public static void MuteAllStreams(bool mute, bool save = false)
		{
			foreach(StreamGroup group in Enum.GetValues(typeof(StreamGroup)))
				GetContainer(group).Mute(mute, save);
		}

		public static void SetStreamsVolume(StreamGroup group, float volume)
		{
			GetContainer(group).SetVolume(volume);
		}

		/// false while a scene changes
		public static bool IsValidPlay()
		{
			return valid_play;
		}

		public static void LogMessage(string message)
		{
			if(OBTAVELSettings.settings.audio_controller_debug)
				Debug.Log("AudioController: " + message);
		}

		static AudioClip LoadClip(string clip_name)
		{
			if(string.IsNullOrEmpty(clip_name))
				return null;
			AudioClip clip;
			if(!clips.TryGetValue(clip_name, out clip) || !clip)
			{
				clip = Resources.Load<AudioClip>(clips_folder + clip_name);
				if(!clip)
					clip = Resources.Load<AudioClip>(clip_name);
				if(!clip)
					Debug.LogWarning("AudioController: clip " + clip_name + " not found");
				clips[clip_name] = clip;
			}
			return clip;
		}
	}
}
