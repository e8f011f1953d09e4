/*
 * Turns analytics events into text and writes them to the Unity log; every overload ends in Send.
 * Dictionary overloads wrap the parameters in braces, and enum overloads use the member's name as
 * the event name.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace OBTAVEL
{
    public enum AnalyticsEvents
    {
        UpdateApp,
        network_status,
        pr,
        OBTAVEL_NOTIFICATIONS,
        OBTAVEL_PROMOTION
    }

    /// <summary>
    /// Analytics events; each is written to the log as a line "Analytics: event details".
    /// </summary>
    public static class AnalyticsManager
    {
        public static void Log(string eventName, Dictionary<string, object> parameters)
        {
            // The separator is added only after the opening brace has company: a→1, b→2 gives "{a:
            // 1, b: 2}"; null or empty parameters give "{}".
            StringBuilder text = new StringBuilder("{");
            if (parameters != null)
                foreach (KeyValuePair<string, object> pair in parameters)
                    text.Append(text.Length > 1 ? ", " : "").Append(pair.Key).Append(": ").Append(pair.Value);
            Send(eventName, text.Append("}").ToString());
        }

        public static void Log(string eventName, string parameter, string value)
        {
            Log(eventName, new Dictionary<string, object> { { parameter, value } });
        }

        public static void Log(AnalyticsEvents eventName, string action)
        {
            // Unlike the dictionary overloads, the action goes out as is, without braces.
            Send(eventName.ToString(), action);
        }

        public static void Log(AnalyticsEvents eventName, string parameter, object value)
        {
            Log(eventName.ToString(), new Dictionary<string, object> { { parameter, value } });
        }

        public static void LogEvent(string category, string action)
        {
            Send(category, action);
        }

        static void Send(string eventName, string details)
        {
            Debug.Log("Analytics: " + eventName + " " + details);
        }
    }
}
