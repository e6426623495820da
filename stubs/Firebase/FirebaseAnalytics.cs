// Stand-in for Firebase Analytics (Firebase.Analytics): events and user properties are recorded in memory; nothing is sent.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public readonly string Name;
        public readonly object Value;
        public Parameter(string name, string value) { Name = name; Value = value; }
        public Parameter(string name, long value) { Name = name; Value = value; }
        public Parameter(string name, double value) { Name = name; Value = value; }
    }

    public static class FirebaseAnalytics
    {
        public const string EventLevelUp = "level_up";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string ParameterLevel = "level";
        public const string ParameterCurrency = "currency";
        public const string ParameterLocation = "location";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";
        public const string ParameterItemName = "item_name";
        public const string ParameterItemId = "item_id";

        public static readonly List<KeyValuePair<string, Parameter[]>> Events = new List<KeyValuePair<string, Parameter[]>>();
        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();

        /// <summary>
        /// Events are only appended to the in-memory Events list; Firebase Analytics batches them
        /// for upload and keeps no readable list.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters) { Events.Add(new KeyValuePair<string, Parameter[]>(name, parameters)); }
        public static void SetUserProperty(string name, string property) { UserProperties[name] = property; }
    }
}
