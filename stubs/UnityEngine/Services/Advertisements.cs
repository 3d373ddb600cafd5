// Stand-in for UnityEngine.Advertisements (Unity Ads): supported on Android and iOS as in Unity,
// but no ad is ever ready here, and a show request ends as Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static void Initialize(string appId)
        {
            Console.WriteLine("Advertisement: Initialize " + appId + " (no ads are served here)");
        }

        public static bool IsReady(string placementId)
        {
            return false;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("Advertisement: no ad to show for " + placementId);
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Failed);
        }
    }
}
