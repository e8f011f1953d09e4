/*
 * Deprecated PathInfo subclass that adds no behaviour; both constructors pass their arguments
 * unchanged to the matching PathInfo constructors.
 */
using System;

using UnityEngine;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// Without the error flag, code that uses this type still compiles, with a warning.
    /// </summary>
    [Obsolete("Class renamed to OBTAVEL.PathInfo")]
    public class PathToBundle : PathInfo
    {
        public PathToBundle(string postfix, bool unique = true) :
            base(postfix, unique)
        {
        }

        public PathToBundle(string prefix, string postfix) :
            base(prefix, postfix)
        {
        }
    }
}
