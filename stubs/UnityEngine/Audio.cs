// Stand-in for UnityEngine's AudioClip, AudioSource and UnityEngine.Audio's mixer group: silent playback that keeps time.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        /// <summary>
        /// channels and stream are ignored and no sample data is kept, unlike Unity, whose clip
        /// keeps its channel count and data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> sources = new List<AudioSource>();
        float vol = 1, pos;
        [NonSerialized] bool playing, paused;

        public AudioClip clip;
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch = 1;
        public bool loop, mute, playOnAwake = true, ignoreListenerPause;
        /// <summary>
        /// Only stored: no sound is routed through the group, unlike Unity.
        /// </summary>
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying => playing && !paused;
        public float time
        {
            get => pos;
            set => pos = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length);
        }
        public int timeSamples
        {
            get => clip == null ? 0 : Math.Min((int)(pos * clip.frequency), clip.samples);
            set => time = clip == null ? 0 : (float)value / clip.frequency;
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
        public void Play()
        {
            if (clip == null || !CanPlay()) return;
            // a source already playing restarts; a stopped one starts where `time` was set
            if (playing) pos = 0;
            playing = true; paused = false;
            // the player's sound output: each start is written to the log
            Debug.Log("Audio: " + clip.name + " plays on " + gameObject.name + (mute ? " (muted)" : ""));
        }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() => paused = false;
        public void Stop() { playing = paused = false; pos = 0; }
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        /// <summary>Advances playback by one frame of real (unscaled) time, as audio runs apart from Time.timeScale.</summary>
        internal void Tick(float dt)
        {
            if (paused || !playing) return;
            if (clip == null) { Stop(); return; }
            pos += dt * Math.Abs(pitch);
            if (pos < clip.length) return;
            if (loop && clip.length > 0) pos %= clip.length;
            else { playing = false; pos = 0; }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
