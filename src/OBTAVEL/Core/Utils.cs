using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace OBTAVEL
{
    public static class Utils
    {
        public static void LogException(this Exception e, string message)
        {
            Debug.LogError(message + "\n" + e);
        }

        /// <summary>
        /// The platform the build is for: the running one on a device; in the editor the game's
        /// build target, Android.
        /// </summary>
        public static RuntimePlatform GetTargetPlatform()
        {
            return Application.isEditor ? RuntimePlatform.Android : Application.platform;
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string Md5Sum(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        /// <summary>
        /// True if at least the given days have passed since the time saved under prefKey by
        /// SetCurrentTimeToPref; resultIfMissing when no time is saved.
        /// </summary>
        public static bool HasTimePassed(string prefKey, int days, bool resultIfMissing)
        {
            return HasTimePassed(prefKey, TimeSpan.FromDays(days), resultIfMissing);
        }

        public static bool HasTimePassed(string prefKey, TimeSpan time, bool resultIfMissing)
        {
            long saved;
            if (!long.TryParse(PlayerPrefs.GetString(prefKey, ""), out saved))
                return resultIfMissing;
            return DateTime.UtcNow - DateTime.FromBinary(saved) >= time;
        }

        public static void SetCurrentTimeToPref(string prefKey)
        {
            PlayerPrefs.SetString(prefKey, DateTime.UtcNow.ToBinary().ToString());
            NextFrameCall.SavePrefs();
        }

        /// <summary>
        /// Shuffles the list in place, or a copy of it with copy; returns the shuffled one.
        /// </summary>
        public static List<T> Shuffle<T>(List<T> list, bool copy)
        {
            if (copy)
                list = new List<T>(list);
            ShuffleItems(list);
            return list;
        }

        public static T[] Shuffle<T>(T[] array, bool copy)
        {
            if (copy)
                array = (T[])array.Clone();
            ShuffleItems(array);
            return array;
        }

        static void ShuffleItems<T>(IList<T> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T item = items[i];
                items[i] = items[j];
                items[j] = item;
            }
        }

        public static T[] CopyAndAddToEnd<T>(T[] array, T item)
        {
            T[] result = new T[array == null ? 1 : array.Length + 1];
            if (array != null)
                array.CopyTo(result, 0);
            result[result.Length - 1] = item;
            return result;
        }

        /// <summary>
        /// Speed that covers the distance from current to target in duration seconds.
        /// </summary>
        public static float CalcMultiplier(float current, float target, float duration)
        {
            return Mathf.Abs(target - current) / duration;
        }

        public static float CalcMultiplier(Vector3 current, Vector3 target, float duration)
        {
            return Vector3.Distance(current, target) / duration;
        }

        /// <summary>
        /// Fades the group's alpha to the target in duration seconds of real time.
        /// </summary>
        public static IEnumerator FadeAction(CanvasGroup group, float targetAlpha, float duration)
        {
            float speed = duration > 0 ? CalcMultiplier(group.alpha, targetAlpha, duration) : float.MaxValue;
            while (group && group.alpha != targetAlpha)
            {
                group.alpha = Mathf.MoveTowards(group.alpha, targetAlpha, Time.unscaledDeltaTime * speed);
                yield return null;
            }
        }

        /// <summary>
        /// Length of the animator's clip with that name, 0 if it has none.
        /// </summary>
        public static float GetClipLength(Animator animator, string clipName)
        {
            foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
                if (clip.name == clipName)
                    return clip.length;
            return 0;
        }

        /// <summary>
        /// A new asset named after the file of the path. There is no asset database at run time,
        /// so it is not written to the path.
        /// </summary>
        public static T CreateScriptableAsset<T>(string path) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }
    }
}
