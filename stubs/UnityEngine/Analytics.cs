// Stand-in for Unity's UnityEngine.Analytics: custom events are kept, not sent (Unity is not rebuilt here).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>Every custom event sent, in order (cleared by Engine.Reset).</summary>
        public static readonly List<(string name, IDictionary<string, object> data)> SentEvents = new List<(string, IDictionary<string, object>)>();

        /// <summary>
        /// This stub always returns Ok; Unity's can return other results, such as when analytics is
        /// not initialized.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            SentEvents.Add((customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}
