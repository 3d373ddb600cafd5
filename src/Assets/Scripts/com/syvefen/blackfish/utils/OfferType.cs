/*
 * Offer kinds start at 1, so a default 0 names no member.
 */
namespace Assets.Scripts.com.syvefen.blackfish.utils
{
	public enum OfferType
	{
		None = 1,
		FakeOnboardingDaily,
		RewardedAd,
		ClaimDaily,
		NameChange,
		PiggyBank,
		DirectIAP,
		Prestige,
		SpendCoins,
		RateApp,
		LikeUsOnFacebook,
		FollowUsOnTwitter,
		PrestigeIAP
	}
}
