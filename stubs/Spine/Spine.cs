// Stand-in for spine-csharp (Spine runtime): skeleton data with named animations and durations, and an AnimationState that keeps tracks and fires Start/Complete/End.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : List<T>
    {
        /// <summary>
        /// Gives a fresh copy holding exactly Count items, while spine-csharp's ExposedList.Items
        /// is the live backing array, which may be longer than Count. Writes into this array never
        /// reach the list.
        /// </summary>
        public T[] Items => ToArray();
    }

    public class Animation
    {
        public string name;
        public float duration;
        public Animation(string name, float duration) { this.name = name; this.duration = duration; }
        public float Duration => duration;
        public ExposedList<Timeline> timelines = new ExposedList<Timeline>();
    }

    public interface Timeline { }

    /// <summary>The animation's events with their times.</summary>
    public class EventTimeline : Timeline
    {
        public Event[] Events { get; }
        public EventTimeline(int frameCount) { Events = new Event[frameCount]; }
        public void SetFrame(int frameIndex, Event e) { Events[frameIndex] = e; }
    }

    public class EventData
    {
        public string name;
        public EventData(string name) { this.name = name; }
    }

    public class Event
    {
        public EventData Data { get; }
        public float Time { get; }
        public Event(float time, EventData data) { Time = time; Data = data; }
        public EventData data => Data;
        public float time => Time;
    }

    public class SkeletonData
    {
        public ExposedList<Animation> animations = new ExposedList<Animation>();
        public Animation FindAnimation(string animationName) => animations.Find(a => a.name == animationName);
    }

    public class Skeleton
    {
        public SkeletonData data;
        public bool flipX;
        public Skeleton(SkeletonData data) { this.data = data; }
        public SkeletonData Data => data;
        public bool FlipX { get => flipX; set => flipX = value; }
        public string skinName;
        /// <summary>
        /// Only stores the name here, while spine-csharp looks the skin up in the skeleton data and
        /// throws ArgumentException when no skin has that name.
        /// </summary>
        public void SetSkin(string skinName) => this.skinName = skinName;
    }

    public class TrackEntry
    {
        public Animation animation;
        public int trackIndex;
        public bool loop;
        public float delay, trackTime;
        internal TrackEntry next;
        internal bool completed;
        public Animation Animation => animation;
        public float TrackTime { get => trackTime; set => trackTime = value; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);
        public event TrackEntryDelegate Start, End, Complete;
        public event TrackEntryEventDelegate Event;

        readonly SkeletonData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data) { this.data = data; }

        Animation Find(string name) => data.FindAnimation(name) ?? throw new ArgumentException("Animation not found: " + name, nameof(name));

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => SetAnimation(trackIndex, Find(animationName), loop);

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            var entry = new TrackEntry { animation = animation, trackIndex = trackIndex, loop = loop };
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) => AddAnimation(trackIndex, Find(animationName), loop, delay);

        /// <summary>Queues after the last entry of the track: delay &lt;= 0 counts from the end of that entry's animation.</summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            while (last?.next != null) last = last.next;
            var entry = new TrackEntry { animation = animation, trackIndex = trackIndex, loop = loop };
            if (last == null) { entry.delay = Math.Max(delay, 0); SetCurrent(trackIndex, entry); }
            else { entry.delay = delay <= 0 ? Math.Max(0, last.animation.duration + delay) : delay; last.next = entry; }
            return entry;
        }

        void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var old = tracks[trackIndex];
            tracks[trackIndex] = entry;
            if (old != null) End?.Invoke(old);
            Start?.Invoke(entry);
        }

        /// <summary>Sends the events of the entry's animation whose time falls in (from, to], counted within each loop.</summary>
        void FireEvents(TrackEntry entry, float from, float to)
        {
            float d = entry.animation.duration;
            foreach (var timeline in entry.animation.timelines)
                if (timeline is EventTimeline events)
                    foreach (var e in events.Events)
                    {
                        if (e == null) continue;
                        for (float start = d > 0 && entry.loop ? (float)Math.Floor(from / d) * d : 0; start <= to; start += d > 0 && entry.loop ? d : float.PositiveInfinity)
                        {
                            float at = start + e.Time;
                            if (at > from && at <= to) Event?.Invoke(entry, e);
                        }
                    }
        }

        /// <summary>Advances every track: Complete at each end of a loop (once for a non-looping entry), then a queued entry takes over after its delay.</summary>
        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null) continue;
                float before = entry.trackTime;
                entry.trackTime += delta;
                float d = entry.animation.duration;
                FireEvents(entry, before, entry.trackTime);
                if (entry.loop ? d > 0 && Math.Floor(entry.trackTime / d) > Math.Floor(before / d) : !entry.completed && entry.trackTime >= d)
                {
                    entry.completed = true;
                    Complete?.Invoke(entry);
                }
                var next = entry.next;
                if (tracks[i] == entry && next != null && entry.trackTime >= next.delay)
                {
                    next.trackTime = entry.trackTime - next.delay;
                    SetCurrent(i, next);
                }
            }
        }
    }
}
