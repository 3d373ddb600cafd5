namespace Assets.Scripts.com.syvefen.blackfish.ads
{
    /// <summary>
    /// Base of the ad networks. A network that overrides nothing offers no ads.
    /// </summary>
    public class AdProvider
    {
        public virtual void Init()
        {
        }

        public virtual bool HasInterstitial()
        {
            return false;
        }

        public virtual bool HasRewardedVideo()
        {
            return false;
        }

        public virtual void ShowInterstitial()
        {
        }

        public virtual void ShowRewardedVideo()
        {
        }
    }
}
