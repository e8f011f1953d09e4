using System;

namespace OBTAVEL.ADS
{
    /// <summary>
    /// Tells listeners each time a provider's ad changes state: (identifier, type, ready).
    /// </summary>
    public static class AdEventsListener
    {
        public static event Action<string, AdType, bool> OnAdEvent;

        internal static void Raise(string identifier, AdType type, bool ready)
        {
            if (OnAdEvent != null) OnAdEvent(identifier, type, ready);
        }
    }
}
