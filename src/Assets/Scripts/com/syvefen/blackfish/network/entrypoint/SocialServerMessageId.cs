/*
 * Numeric ids, with gaps, for friend, game, achievement, league, shop and profile messages. A
 * member without a value takes the previous one plus one, so inserting a member shifts every later
 * implicit id.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	public enum SocialServerMessageId
	{
		Autentication = 1,
		RequestGame = 2,
		PurchaseItem = 5,
		RequestCustomGame = 10,
		InviteFriend,
		SeenVideo,
		AcceptFriendRequest = 17,
		RemoveFriend,
		RemoveFriendRequest,
		FriendRequest = 22,
		AddFacebookFriend = 24,
		PlayerSearch = 31,
		/// <summary>
		/// This implicit run follows PlayerSearch: ReceiveFriendRequest is 32 and ReceiveGameInvite
		/// is 35.
		/// </summary>
		ReceiveFriendRequest,
		ReceiveAcceptedFriend,
		ReceiveDeletedFriend,
		ReceiveGameInvite,
		Heartbeat = 37,
		RequestAchievements = 40,
		ClaimAchievements,
		UpdatePushSettings = 43,
		GetOnlineFriends,
		SetPlayerState,
		GotAchievement,
		RequestDailyChallenges,
		ClaimDailyChallenge,
		RequestRankingListDetails,
		Challenge = 51,
		ClaimEarnCoins = 65,
		GetEarnCoinsStatus,
		/// <summary>
		/// NewLeagueState is 80, and the league requests after it run from 81 to 87.
		/// </summary>
		NewLeagueState = 80,
		GetMyLeague,
		GetEliteLeague,
		GetFriendLeague,
		GetHallOfFame,
		GetLeagueDetails,
		GetFriendLeagueDetails,
		GetHallOfFameDetails,
		GotLeaguePrizes = 90,
		SeenLeaguePrizes,
		SetRatedAppState = 93,
		/// <summary>
		/// BuyLottery is 98, so CompletedOnboarding ends at 103.
		/// </summary>
		BuyLottery = 98,
		SetActiveShip,
		BuyPrestige,
		SetHat,
		GetTopPlayer,
		CompletedOnboarding
	}
}
