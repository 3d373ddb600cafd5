// Stands in for the Heyzap ads SDK: rewarded (incentivized) video. No network: Fetch makes one
// ad available, Show "plays" it and reports the states a real SDK reports to the listener.
using System;

namespace Heyzap
{
    public class HeyzapAds
    {
        internal static bool Started;

        /// <summary>
        /// The publisher id is ignored in this stub, which only sets Started, while the Heyzap SDK
        /// starts with that publisher's account.
        /// </summary>
        public static void Start(string publisher_id, int options)
        {
            Started = true;
            Console.WriteLine("Heyzap: started (options " + options + ")");
        }
    }

    public class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        private const string DefaultTag = "default";
        private static AdDisplayListener _listener;
        private static bool _available;

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            _listener = listener;
        }

        public static void Fetch()
        {
            if (!HeyzapAds.Started)
            {
                Report("fetch_failed");
                return;
            }
            _available = true;
            Report("available");
        }

        public static bool IsAvailable()
        {
            return _available;
        }

        public static void Show()
        {
            if (!_available)
            {
                Report("failed");
                return;
            }
            _available = false;
            Console.WriteLine("Heyzap: showing incentivized ad");
            Report("show");
            Report("incentivized_result_complete");
            Report("hide");
        }

        private static void Report(string state)
        {
            if (_listener != null)
            {
                _listener(state, DefaultTag);
            }
        }
    }
}
