// Stand-in for UnityEngine's AudioClip, AudioSource, AudioListener and UnityEngine.Audio's mixer: silent playback that keeps time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;
        public bool loadInBackground => false;
        public bool ambisonic => false;
        public delegate void PCMReaderCallback(float[] data);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) =>
            Create(name, lengthSamples, channels, frequency, stream);
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1;
    }

    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> sources = new List<AudioSource>();
        float vol = 1, pos, delay;
        [NonSerialized] bool playing, paused;
        [NonSerialized] readonly List<float> shots = new List<float>();

        public AudioClip clip;
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch = 1;
        public bool loop, mute, playOnAwake = true, ignoreListenerPause, ignoreListenerVolume, bypassEffects, bypassListenerEffects, bypassReverbZones;
        public AudioMixerGroup outputAudioMixerGroup;
        public float spatialBlend, panStereo, dopplerLevel = 1, spread, minDistance = 1, maxDistance = 500, reverbZoneMix = 1;
        public AudioRolloffMode rolloffMode;
        public AudioVelocityUpdateMode velocityUpdateMode;
        public int priority = 128;
        /// <summary>Playing (not paused): the clip, a pending delayed start, or a one-shot.</summary>
        public bool isPlaying => !paused && (playing || shots.Count > 0);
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
        public void Play() => PlayDelayed(0);
        public void Play(ulong delay) => PlayDelayed(delay / 44100f);
        public void PlayDelayed(float seconds)
        {
            if (clip == null || !CanPlay()) return;
            // a source already playing restarts; a stopped one starts where `time` was set
            if (playing) pos = 0;
            playing = true; paused = false; delay = Math.Max(0, seconds);
            // the player's sound output: each start is written to the log
            Debug.Log("Audio: " + clip.name + " plays on " + gameObject.name + (mute ? " (muted)" : ""));
        }
        public void PlayScheduled(double dspTime) => Play();
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1);
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null || !CanPlay()) return;
            shots.Add(c.length);
        }
        public void Pause() { if (playing || shots.Count > 0) paused = true; }
        public void UnPause() => paused = false;
        public void Stop() { playing = paused = false; pos = 0; delay = 0; shots.Clear(); }
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        /// <summary>Advances playback by one frame of real (unscaled) time, as audio runs apart from Time.timeScale.</summary>
        internal void Tick(float dt)
        {
            if (paused || AudioListener.pause && !ignoreListenerPause) return;
            float step = dt * Math.Abs(pitch);
            for (int i = shots.Count - 1; i >= 0; i--) if ((shots[i] -= step) <= 0) shots.RemoveAt(i);
            if (!playing) return;
            if (clip == null) { Stop(); return; }
            if (delay > 0) { delay -= dt; if (delay > 0) return; step = -delay * Math.Abs(pitch); delay = 0; }
            pos += step;
            if (pos < clip.length) return;
            if (loop && clip.length > 0) pos %= clip.length;
            else { playing = false; pos = 0; }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        public AudioMixerGroup outputAudioMixerGroup;
        public AudioMixerGroup AddGroup(string name) { var g = new AudioMixerGroup { name = name, audioMixer = this }; groups.Add(g); return g; }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath ?? "")).ToArray();
        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
        public bool ClearFloat(string name) => floats.Remove(name);
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; internal set; } }
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { }
    }
}
