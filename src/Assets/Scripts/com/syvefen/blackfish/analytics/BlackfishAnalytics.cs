/*
 * Static helpers that report gameplay, onboarding, purchase and social events to Unity Analytics
 * and start crash reporting. Each event method first asks ShouldLog and returns silently when it
 * says no. Most send one Analytics.CustomEvent with a fixed event name and a small parameter
 * dictionary. TrackPurchase uses Analytics.Transaction instead, and StartCrashAnalytics
 * initializes CrashReporting with a build label. The class keeps no state of its own; the only
 * shared dependency is the ApplicationConfig singleton, which is created on first use if no
 * earlier code has done so.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.config;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.CrashLog;

namespace Assets.Scripts.com.syvefen.blackfish.analytics
{
    public class BlackfishAnalytics
    {
        /// <summary>
        /// Returns false inside the editor or when ApplicationConfig reports a test build. Because
        /// of the short-circuit, the editor check alone decides in the editor, and
        /// ApplicationConfig.Singleton() is not touched there.
        /// </summary>
        private static bool ShouldLog()
        {
            if (Application.isEditor || ApplicationConfig.Singleton().IsATestBuild())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a single "gameOver" event with three numeric parameters. The result returned by
        /// CustomEvent is discarded, so a rejected or failed send goes unnoticed by callers.
        /// </summary>
        public static void TrackGame(int totalSkulls, int position, int coins)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("gameOver", new Dictionary<string, object>
                {
                    {"skulls", totalSkulls},
                    {"pos", position},
                    {"coins", coins}
                });
            }
        }


        public static void LostGameConnection()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("LostGameConnection", new Dictionary<string, object>
                {
                    {"disconnected", true}
                });
            }
        }

        public static void PlayedFriendGame()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("PlayedFriendGame", new Dictionary<string, object>
                {
                    {"PlayedFriendGame", true}
                });
            }
        }

        /// <summary>
        /// The event is named "MinBuild" while its parameter is "version", so dashboards must look
        /// for that event name.
        /// </summary>
        public static void UseVersion(int version)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("MinBuild", new Dictionary<string, object>
                {
                    { "version", version }
                });
            }
        }

        /// <summary>
        /// The int is sent unchanged as "didWatch"; no mapping to a boolean happens here, so the
        /// caller decides which values mean watched.
        /// </summary>
        public static void WatchedAdOffer(int yes)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("WatchedAdOffer", new Dictionary<string, object>
                {
                    { "didWatch", yes }
                });
            }
        }

        public static void TrackChangeUsernameStages(int stage)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("ChangeUsername", new Dictionary<string, object>
                {
                    { "stage", stage }
                });
            }
        }
        public static void TrackOnboardingStagesPostGame(int stage)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("OnboardingProgressPostGame", new Dictionary<string, object>
                {
                    { "stage", stage }
                });
            }
        }

        /// <summary>
        /// Sends two events for one call: "OnboardingProgressPreGame" carrying the stage number,
        /// then the per-stage flag event below. The second method checks ShouldLog again, which
        /// gives the same answer here.
        /// </summary>
        public static void TrackOnboardingStagesPreGame(int stage)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("OnboardingProgressPreGame", new Dictionary<string, object>
                {
                    { "stage", stage }
                });
                TrackOnboardingStagesPreGameAll(stage);
            }
        }

        /// <summary>
        /// The stage is folded into the parameter name rather than its value, so stage 3 sends
        /// {"stage3": true}. Each stage then appears as its own key that can be counted separately.
        /// </summary>
        public static void TrackOnboardingStagesPreGameAll(int stage)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("OnboardingProgressPreGameAll", new Dictionary<string, object>
                {
                    { "stage" + stage, true }
                });
            }
        }

        public static void TrackOnboardingStages(int stage)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("OnboardingProgressIngame", new Dictionary<string, object>
                {
                    { "stage", stage }
                });
            }
        }

        public static void StartedOnboarding()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("StartedOnboarding", new Dictionary<string, object>
                {
                    { "startedOnboarding", true }
                });
            }
        }

        /// <summary>
        /// Snapshot of five player counters sent together in one "PlayerData" event; the parameter
        /// is named "gamesPlayed" although the argument is numberOfGamesPlayed.
        /// </summary>
        public static void TrackPlayerData(int ships, int coins, int friends, int numberOfGamesPlayed, int totalRating)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("PlayerData", new Dictionary<string, object>
                {
                    {"ships", ships},
                    {"coins", coins},
                    {"friends", friends},
                    {"gamesPlayed", numberOfGamesPlayed},
                    {"totalRating", totalRating}
                });
            }
        }

        /// <summary>
        /// Forwards the store purchase fields unchanged to Analytics.Transaction rather than
        /// building a custom event, so price and currency are reported as a transaction.
        /// </summary>
        public static void TrackPurchase(string productId, decimal price, string currency, string receipt, String signature)
        {
            if (ShouldLog())
            {
                Analytics.Transaction(productId, price, currency, receipt, signature);
            }
        }

        public static void WatchedVideoAd(int number)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("VideoAdsWatched", new Dictionary<string, object>
                {
                    {"ads", number}
                });
            }
        }

        /// <summary>
        /// The three lottery tiers use separate event names, each with the same "number" parameter,
        /// so tiers are told apart by event name only.
        /// </summary>
        public static void BoughtLotteryTier1(int number)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("BoughtLotteryTier1", new Dictionary<string, object>
                {
                    {"number", number}
                });
            }
        }
        public static void BoughtLotteryTier2(int number)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("BoughtLotteryTier2", new Dictionary<string, object>
                {
                    {"number", number}
                });
            }
        }
        public static void BoughtLotteryTier3(int number)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("BoughtLotteryTier3", new Dictionary<string, object>
                {
                    {"number", number}
                });
            }
        }
        public static void BoughtPrestige(int number)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("BoughtPrestige", new Dictionary<string, object>
                {
                    {"number", number}
                });
            }
        }
        /// <summary>
        /// The challenge identifier goes out under the key "challenge", unlike the other counters
        /// here, which use "number".
        /// </summary>
        public static void ClaimedDailyChallenge(int number)
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("ClaimedDailyChallenge", new Dictionary<string, object>
                {
                    {"challenge", number}
                });
            }
        }
        public static void RateApp()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("RateApp", new Dictionary<string, object>
                {
                    { "ratedApp", true }
                });
            }
        }
        public static void LikeFacebook()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("LikeFacebook", new Dictionary<string, object>
                {
                    { "likedFacebook", true }
                });
            }
        }
        public static void FollowTwitter()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("FollowTwitter", new Dictionary<string, object>
                {
                    { "followedTwitter", true }
                });
            }
        }
        public static void HaveDoubleCoin()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("HaveDoubleCoin", new Dictionary<string, object>
                {
                    { "boughtDoubleCoin", true }
                });
            }
        }
        /// <summary>
        /// The event name and its parameter key "frocedUpdate" must match what the analytics
        /// dashboard expects; renaming either starts a new series.
        /// </summary>
        public static void ClickedForcedUpdated()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("ClickedForcedUpdated", new Dictionary<string, object>
                {
                    { "frocedUpdate", true }
                });
            }
        }
        public static void UsedSink()
        {
            if (ShouldLog())
            {
                Analytics.CustomEvent("UsedSink", new Dictionary<string, object>
                {
                    { "usedSink", true }
                });
            }
        }

        /// <summary>
        /// Unlike ShouldLog, only the editor is excluded, so test builds still start crash
        /// reporting. The build label is "Build:" plus GetMinBuild, so with the current constant it
        /// reads "Build:23".
        /// </summary>
        public static void StartCrashAnalytics()
        {
            if (Application.isEditor)
            {
                return;
            }
            CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", "Build:" + ApplicationConfig.Singleton().GetMinBuild(),
               "User");
        }
    }
}
