/*
 * Keeps a single shared instance that connects Heyzap incentivized video ads to the social server.
 * SetAdProviders starts the SDK and registers a display listener. IsRewardedVideoReady reports
 * whether an ad is available and requests one when none is. A completed view is reported through
 * SendSeenVideoMessage.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Heyzap;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Assets.Scripts.com.syvefen.blackfish.ads
{
    public class AdInterface
    {
        private static AdInterface _instance;

        private AdInterface()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static AdInterface GetInstance()
        {
            if (AdInterface._instance == null)
            {
                AdInterface._instance = new AdInterface();
            }
            return AdInterface._instance;
        }

        public void SetAdProviders(Dictionary<string, double> chances)
        {
            HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);
            // Only the "incentivized_result_complete" state reports the view to the server; every
            // other state is ignored.
            HZIncentivizedAd.AdDisplayListener adDisplayListener = delegate(string adState, string adTag)
            {
                if (adState.Equals("incentivized_result_complete"))
                {
                    UnityEngine.Debug.Log("The ad was successfully shown.");
                    SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
                    socialServerInterface.SendSeenVideoMessage();
                }
            };
            HZIncentivizedAd.SetDisplayListener(adDisplayListener);
        }

        public void ShowRewardedVideo()
        {
            if (HZIncentivizedAd.IsAvailable())
            {
                HZIncentivizedAd.Show();
            }
        }

        /// <summary>
        /// When no ad is available this requests one, so polling it keeps an ad loading; the call
        /// that starts the fetch still returns false.
        /// </summary>
        public bool IsRewardedVideoReady()
        {
            if (HZIncentivizedAd.IsAvailable())
            {
                return true;
            }
            HZIncentivizedAd.Fetch();
            return false;
        }

        public void ShowInterstitial()
        {
        }

        public bool IsInterstitialReady()
        {
            return false;
        }
    }
}
