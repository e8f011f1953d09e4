using System;
using UnityEngine;

namespace OBTAVEL
{
    public static class ConvertExtensions
    {
        /// <summary>
        /// The enum value named by the text (case ignored); default(T) if it names none.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct
        {
            T result;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result))
                return result;
            return default(T);
        }

        /// <summary>
        /// The clip names as "[a, b]".
        /// </summary>
        public static string ConvertToString(this AudioClip[] clips)
        {
            if (clips == null)
                return "null";
            string[] names = new string[clips.Length];
            for (int i = 0; i < clips.Length; i++)
                names[i] = clips[i] ? clips[i].name : "null";
            return "[" + string.Join(", ", names) + "]";
        }
    }
}
