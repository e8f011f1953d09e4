/*
 * Holds loading in a coroutine until the network state allows it. With no connection it waits,
 * showing a wait message only while a level is loading, until a connection appears or the caller's
 * predicate returns false. On mobile data with the WiFi-only preference set, it shows a panel with
 * a toggle and waits for local-area network or for the preference to be cleared. Local-area
 * network or any other state ends the wait at once. When the first wait starts off local-area
 * network, its network status is logged to analytics, and the status at the end of that wait is
 * logged as well.
 */
using System;
using System.Collections;
using UnityEngine;
using OBTAVEL.SceneManagement;

namespace OBTAVEL
{
    public static class NetworkReachabilityHandler
    {
        /// <summary>
        /// User preference read by the mobile-data case. Accepting the panel copies its toggle into
        /// this value, and cancelling sets it to false.
        /// </summary>
        public static bool isUseWiFiOnly = true;

        public static string LangTextWaitNetworcConnection()
        {
            if (Languages.GetLanguage() == Languages.Language.Russian)
                return "Ожидание сетевого подключения";
            else  return "Waiting for network connection";
        }

        /// <summary>
        /// Set by SendAnalyticsStatus. Once it is true, neither the opening nor the closing status
        /// event is logged again.
        /// </summary>
        static bool analyticsAlreadySend = false;

        public static IEnumerator WaitAllowLoading()
        {
            // Uses a predicate that always returns true, so a missing connection is waited out
            // with no limit.
            return WaitAllowLoading(AlwaysWaitConnetion);
        }
        public static IEnumerator WaitAllowLoading(Func<bool> IsStillWaitReachable)
        {
            WarningPanel panel = null;

            bool needSendResult = false;
            if (!analyticsAlreadySend)
            {
                if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
                {
                    var netStatus = Application.internetReachability == NetworkReachability.NotReachable ? "not connected" : "Mobile";
                    AnalyticsManager.Log(AnalyticsEvents.network_status, "Network Status", netStatus);
                    needSendResult = true;
                } 
            }
            // Each pass reads reachability again. A wait that ends in another state, for example
            // mobile after no connection, is handled by that state's case on the next pass.
            while (true)
            {         
                switch (Application.internetReachability)
                {
                    case NetworkReachability.NotReachable:

                        if (!IsStillWaitReachable())
                        {
                            if (needSendResult) SendAnalyticsStatus();
                            yield break;
                        }

                        if (SceneLoaderBase.IsLoadingLevel())
                        {
                            panel = WarningPanel.Show(LangTextWaitNetworcConnection(), true);
                        }

                        // Checks the predicate every frame, so the caller can stop waiting while
                        // the device is still disconnected.
                        do
                        {
                            yield return null;
                        }
                        while (IsStillWaitReachable() && Application.internetReachability == NetworkReachability.NotReachable);

                        if (panel) panel.HideMessage();
                        break;

                    case NetworkReachability.ReachableViaCarrierDataNetwork:

                        if (!isUseWiFiOnly)
                        {
                            if (needSendResult) SendAnalyticsStatus();
                            yield break;
                        }

                        string message, toggle_message;
                        if (Languages.GetLanguage() == Languages.Language.Russian)
                        {
                            message = "Рекомендуется использовать только сеть WiFi";
                            toggle_message = "Использовать WiFi сеть";
                        }
                        else
                        {
                            message = "Recommended to use WiFi only";
                            toggle_message = "Using WiFi only";
                        }

                        // The accept lambda uses the panel variable, which is assigned before any
                        // click can happen. Both buttons close the panel.
                        panel = WarningPanel.Show(message, true)
                           .SetToggle(toggle_message, null, true)
                           .OnAccept(()=> { panel.TryGetToggleValue(ref isUseWiFiOnly); }, true)
                           .OnCancel(WarningMessageCancel, true);

                        // Leaves only when the preference is turned off or local-area network
                        // appears. Losing the connection keeps the loop running here, because only
                        // local-area network ends it.
                        do { yield return null; }
                        while (isUseWiFiOnly && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork);

                        panel.HideMessage();
                        break;

                    default:
                        if (needSendResult) SendAnalyticsStatus();
                        yield break;
                }
            }
        }

        /// <summary>
        /// Reports the reachability at the time of the call, which can differ from the state seen
        /// at the start. Local-area network and any other state are reported as "WIFI".
        /// </summary>
        static void SendAnalyticsStatus()
        {
            if (analyticsAlreadySend) return;
            analyticsAlreadySend = true;

            string netStatus;
            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable: netStatus = "not connected"; break;
                case NetworkReachability.ReachableViaCarrierDataNetwork: netStatus = "Mobile"; break;
                default: netStatus = "WIFI"; break;
            }
            AnalyticsManager.Log(AnalyticsEvents.network_status, "Network Continue", netStatus);
        }

        static bool AlwaysWaitConnetion()
        {
            return true;
        }
        static void WarningMessageCancel()
        {
            isUseWiFiOnly = false;
        }
    }
}
