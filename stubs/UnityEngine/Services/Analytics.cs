// Stand-in for UnityEngine.Analytics (Unity Analytics): nothing is sent; each event is printed on
// one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public static class Analytics
    {
        /// <summary>
        /// This stub returns Ok for any name and data, even null or many entries, where Unity can
        /// report errors such as TooManyItems.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string fields = eventData == null ? "" : string.Join(", ",
                eventData.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
            Console.WriteLine("Analytics: " + customEventName + " {" + fields + "}");
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Analytics: transaction {0} {1} {2} (receipt {3}, signature {4})",
                productId, amount, currency, receiptPurchaseData == null ? "none" : "given", signature == null ? "none" : "given"));
            return AnalyticsResult.Ok;
        }
    }
}
