/*
 * Unity Ads provider that offers only rewarded video, on the "rewardedVideo" placement. Init picks
 * a game id by platform, and HasRewardedVideo checks platform support and placement readiness.
 * ShowRewardedVideo plays the ad and passes HandleShowResult as its result callback. A Finished
 * result is reported to the social server, while skipped and failed results are only logged.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Assets.Scripts.com.syvefen.blackfish.ads
{
    public class BlackfishUnityAds : AdProvider
    {
        /// <summary>
        /// Extra switch that HasRewardedVideo requires along with readiness; it starts as true.
        /// </summary>
        private bool showRewardedVideo = true;

        public override bool HasInterstitial()
        {
            return false;
        }

        public override bool HasRewardedVideo()
        {
            return this.showRewardedVideo && Advertisement.isSupported && Advertisement.IsReady("rewardedVideo");
        }

        public override void Init()
        {
            if (Advertisement.isSupported)
            {
                // On platforms other than Android and iPhone, Initialize is not called, but the
                // start message is still logged.
                if (Application.platform == RuntimePlatform.Android)
                {
                    Advertisement.Initialize("YOUR_UNITY_ADS_ANDROID_GAME_ID");
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Advertisement.Initialize("YOUR_UNITY_ADS_IOS_GAME_ID");
                }
                UnityEngine.Debug.Log("ADS: UNITY ADS STARTED");
            }
        }

        public override void ShowInterstitial()
        {
        }

        /// <summary>
        /// Does nothing when the placement is not ready, so no result callback arrives in that
        /// case.
        /// </summary>
        public override void ShowRewardedVideo()
        {
            if (Advertisement.IsReady("rewardedVideo"))
            {
                UnityEngine.Debug.Log("ADS: SHOW UNITY ADS");
                ShowOptions showOptions = new ShowOptions();
                showOptions.resultCallback = new Action<ShowResult>(this.HandleShowResult);
                Advertisement.Show("rewardedVideo", showOptions);
            }
        }

        /// <summary>
        /// Only Finished sends the seen-video message; Skipped and Failed produce log output and
        /// nothing else.
        /// </summary>
        private void HandleShowResult(ShowResult result)
        {
            if (result == ShowResult.Finished)
            {
                UnityEngine.Debug.Log("The ad was successfully shown.");
                SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
                socialServerInterface.SendSeenVideoMessage();
            }
            else if (result == ShowResult.Skipped)
            {
                UnityEngine.Debug.Log("The ad was skipped before reaching the end.");
            }
            else if (result == ShowResult.Failed)
            {
                UnityEngine.Debug.LogError("The ad failed to be shown.");
            }
        }
    }
}
