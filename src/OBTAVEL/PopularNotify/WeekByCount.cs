/*
 * Serializable struct wrapping one byte array so Unity serializers can store it.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;
using File = System.IO.File;

namespace OBTAVEL.PopularNotify
{
    [Serializable]
    public struct WeekByCount
    {
        public byte[] day;
    }
}
