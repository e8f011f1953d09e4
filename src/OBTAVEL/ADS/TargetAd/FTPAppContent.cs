/*
 * Holds an entry's image and title as plain serializable fields, plus a helper that cuts HTML
 * character references out of a string.
 */
using System;

namespace OBTAVEL.ADS.TargetAd
{
    [Serializable]
    public sealed class FTPAppContent
    {
        public string image;
        public string title;

        /// <summary>
        /// Removes each span from "&amp;#" through the next ";", e.g. "A&amp;#39;B" becomes "AB".
        /// It stops when no ";" follows.
        /// </summary>
        public static string UnencodeHtml(string str)
        {
            int currIndex = 0;
            currIndex = str.IndexOf("&#", currIndex);
            while (currIndex > -1)
            {
                int end = str.IndexOf(";", currIndex);
                if (end < 0)
                {
                    break;
                }

                str = str.Remove(currIndex, end - currIndex + 1);

                currIndex = str.IndexOf("&#", currIndex);
            }

            return str;
        }

    }
}
