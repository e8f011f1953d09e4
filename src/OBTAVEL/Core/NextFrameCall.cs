using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Calls actions on the next frame on the main thread, in the order they were added.
    /// </summary>
    public static class NextFrameCall
    {
        static readonly object sync = new object();
        static List<Action> queue = new List<Action>();
        static bool scheduled;
        static bool save_requested;

        public static void Add(Action action)
        {
            if (action == null)
                return;
            lock (sync)
            {
                queue.Add(action);
                if (scheduled)
                    return;
                scheduled = true;
            }
            CoroutineHandler.Start(CallNextFrame());
        }

        /// <summary>
        /// Saves PlayerPrefs next frame; any number of requests in a frame save once.
        /// </summary>
        public static void SavePrefs()
        {
            lock (sync)
            {
                if (save_requested)
                    return;
                save_requested = true;
            }
            Add(Save);
        }

        static void Save()
        {
            lock (sync)
                save_requested = false;
            PlayerPrefs.Save();
        }

        static IEnumerator CallNextFrame()
        {
            yield return null;
            List<Action> actions;
            lock (sync)
            {
                actions = queue;
                queue = new List<Action>();
                scheduled = false;
            }
            foreach (Action action in actions)
            {
                try { action(); }
                catch (Exception e) { e.LogException("NextFrameCall"); }
            }
        }
    }
}
