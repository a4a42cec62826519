// Stand-in for GameAnalyticsSDK: keeps the events it is sent in a list, one line each; sends nothing.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAErrorSeverity { Info, Warning, Error }
    public enum GAProgressionStatus { Start, Complete }
    public enum GAResourceFlowType { Source, Sink }
    public static class GameAnalytics
    {
        public static readonly List<string> Events = new List<string>();

        static void Add(params object[] parts) { Events.Add(string.Join(":", parts)); }

        public static void NewDesignEvent(string eventName) => Add("Design", eventName);
        public static void NewDesignEvent(string eventName, float eventValue) => Add("Design", eventName, eventValue);
        public static void NewErrorEvent(GAErrorSeverity severity, string message) => Add("Error", severity, message);
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) => Add("Progression", progressionStatus, progression01);
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) => Add("Resource", flowType, currency, amount, itemType, itemId);
        /// <summary>
        /// The receipt and signature are left out of the stored line; the real SDK sends them on
        /// for receipt validation.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) => Add("Business", currency, amount, itemType, itemId, cartType);
    }
}
