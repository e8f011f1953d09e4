// Stand-in for UnityEngine.Video.VideoPlayer: no decoding and no picture. Prepare reads the MP4
// file named by url (the movie header's length, the first track header with a size), a missing or
// unreadable file is an error; Play then runs for that length in game time (paused with timeScale 0,
// as the player's game-time mode does) at 30 frames a second, and the end is the loop point.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public bool playOnAwake = true, isLooping;
        public VideoSource source;
        public VideoRenderMode renderMode;
        public string url;
        public Texture texture { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Setting time only stores the number, with no seek and no clamp to length. Unity seeks to
        /// the new time.
        /// </summary>
        public double time { get; set; }
        public double length { get; private set; }
        public float frameRate => isPrepared ? 30 : 0;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);

        bool preparing, muted;

        /// <summary>
        /// One flag serves every track because trackIndex is ignored. Unity keeps a separate mute
        /// state for each audio track.
        /// </summary>
        public bool GetDirectAudioMute(ushort trackIndex) => muted;
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => muted = mute;

        /// <summary>Reads the file on the next frame, then prepareCompleted or errorReceived.</summary>
        public void Prepare()
        {
            if (!isPrepared) preparing = true;
        }

        public void Play()
        {
            // An unprepared player loads the file synchronously inside Play and raises no
            // prepareCompleted. Unity prepares in the background and starts once ready.
            if (!isPrepared && !Load()) return;
            isPlaying = true;
            Debug.Log("Video: " + Path.GetFileName(url) + " plays (" + length + " s)" + (muted ? " muted" : ""));
        }

        public void Stop()
        {
            isPlaying = isPrepared = preparing = false;
            time = 0;
        }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                if (Load()) Player.Safe(prepareCompleted, this);
            }
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < length) return;
            time = isLooping ? time % Math.Max(length, 1e-3) : length;
            isPlaying = isLooping;
            Player.Safe(loopPointReached, this);
        }

        bool Load()
        {
            try
            {
                int width = 0, height = 0;
                double seconds = -1;
                using (var reader = new BinaryReader(File.OpenRead(url)))
                    ReadBoxes(reader, reader.BaseStream.Length, ref seconds, ref width, ref height);
                if (seconds < 0) throw new InvalidDataException("no movie header");
                length = seconds;
                texture = new RenderTexture(Math.Max(width, 1), Math.Max(height, 1), 0);
                isPrepared = true;
                return true;
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException || e is InvalidDataException || e is NotSupportedException)
            {
                Debug.LogError("VideoPlayer cannot read " + url + ": " + e.Message);
                Player.Safe(errorReceived, this, e.Message);
                return false;
            }
        }

        /// <summary>Walks the boxes up to end: into moov and trak, mvhd gives the length, tkhd the size.</summary>
        static void ReadBoxes(BinaryReader r, long end, ref double seconds, ref int width, ref int height)
        {
            while (r.BaseStream.Position + 8 <= end)
            {
                long start = r.BaseStream.Position, size = BigEndian(r, 4);
                string type = new string(r.ReadChars(4));
                if (size == 1) size = BigEndian(r, 8);
                if (size < 8 || start + size > end) throw new InvalidDataException("bad box " + type);
                int version = type == "mvhd" || type == "tkhd" ? r.ReadByte() : 0;
                int wide = version == 1 ? 8 : 4;
                if (type == "moov" || type == "trak")
                    ReadBoxes(r, start + size, ref seconds, ref width, ref height);
                else if (type == "mvhd")
                {
                    r.ReadBytes(3 + 2 * wide);
                    long scale = BigEndian(r, 4);
                    seconds = (double)BigEndian(r, wide) / Math.Max(scale, 1);
                }
                else if (type == "tkhd" && width == 0)
                {
                    r.ReadBytes(3 + 3 * wide + 8 + 8 + 8 + 36);
                    width = (int)(BigEndian(r, 4) >> 16);
                    height = (int)(BigEndian(r, 4) >> 16);
                }
                r.BaseStream.Position = start + size;
            }
        }

        static long BigEndian(BinaryReader r, int bytes)
        {
            long value = 0;
            for (int i = 0; i < bytes; i++) value = value << 8 | r.ReadByte();
            return value;
        }
    }
}
