namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Handler ids for SocialServerMessageParser. Each equals the "m" id of the reply its handler
    /// is written for. The ids the server never sends to this client (no SocialServerMessageId
    /// member) take free numbers above the enum, so registering them cannot clash.
    /// </summary>
    public static class OutgoingMessage
    {
        public const int MSG_CST_CHALLENGE = (int)SocialServerMessageId.Challenge;
        public const int MSG_COM_AUTHENTICATION = (int)SocialServerMessageId.Autentication;
        public const int MSG_COM_GET_GAME_SERVER = (int)SocialServerMessageId.RequestGame;
        public const int MSG_COM_GET_CUSTOM_GAME_SERVER = (int)SocialServerMessageId.RequestCustomGame;
        public const int MSG_COM_SENDING_AD_SUCCESS = (int)SocialServerMessageId.SeenVideo;
        public const int MSG_COM_ACHIEVEMENT_UPDATE = (int)SocialServerMessageId.GotAchievement;
        public const int MSG_COM_CLAIM_DAILY_CHALLENGE = (int)SocialServerMessageId.ClaimDailyChallenge;
        public const int MSG_COM_PLAYER_SEARCH = (int)SocialServerMessageId.PlayerSearch;

        // The friend ids follow their handlers: an incoming request, an acceptance of ours, and
        // the answer to our own request (which needs no action).
        public const int MSG_COM_REQUEST_FRIEND = (int)SocialServerMessageId.ReceiveFriendRequest;
        public const int MSG_CST_OTHER_REQUESTED_USER = (int)SocialServerMessageId.ReceiveAcceptedFriend;
        public const int MSG_CST_REQUESTIN_FRIEND = (int)SocialServerMessageId.FriendRequest;
        public const int MSG_CST_DELETED_FRIEND = (int)SocialServerMessageId.ReceiveDeletedFriend;
        public const int MSG_CST_RECEIVE_GAME_INVITE = (int)SocialServerMessageId.ReceiveGameInvite;

        public const int MSG_COM_GET_ONLINE_FRIENDS_STATES = (int)SocialServerMessageId.GetOnlineFriends;
        public const int MSG_COM_SET_PLAYER_STATE = (int)SocialServerMessageId.SetPlayerState;
        public const int MSG_COM_HEARTBEAT = (int)SocialServerMessageId.Heartbeat;

        public const int MSG_COM_NEW_LEAGUE_STATE = (int)SocialServerMessageId.NewLeagueState;
        public const int MSG_COM_GET_MY_LEAGUE = (int)SocialServerMessageId.GetMyLeague;
        public const int MSG_COM_GOT_LEAGUE_PRIZES = (int)SocialServerMessageId.GotLeaguePrizes;
        public const int MSG_COM_GET_RANKED_PLAYER_DETAILS = (int)SocialServerMessageId.GetLeagueDetails;
        public const int MSG_COM_GET_TOP_10 = (int)SocialServerMessageId.GetEliteLeague;
        public const int MSG_COM_GET_FRIEND_LEAGUE = (int)SocialServerMessageId.GetFriendLeague;
        public const int MSG_COM_GET_FRIEND_LEAGUE_DETAILS = (int)SocialServerMessageId.GetFriendLeagueDetails;
        public const int MSG_COM_GET_HALL_OF_FAME = (int)SocialServerMessageId.GetHallOfFame;
        public const int MSG_COM_GET_HALL_OF_FAME_DETAILS = (int)SocialServerMessageId.GetHallOfFameDetails;
        public const int MSG_COM_GO_TO_TOP_PLAYER = (int)SocialServerMessageId.GetTopPlayer;
        public const int MSG_COM_EARN_COINS = (int)SocialServerMessageId.ClaimEarnCoins;

        public const int MSG_COM_ANNOUNCEMENT = 104;
        public const int MSG_CST_SUSPEND = 105;
        public const int MSG_CST_FORCE_UPDATE_APP = 106;
        public const int MSG_CST_PLAY_WITH_FRIEND = 107;
        public const int MSG_CST_EXIT_FRIENDLOBBY = 108;
        public const int MSG_CST_READY_FOR_FRIEND_GAME = 109;
        public const int MSG_COM_SIP_MILESTONE = 110;
        public const int MSG_CST_SHOW_APPSTORE_RATE_PAGE = 111;
        public const int MSG_CST_GO_TO_LEAGUE_MODE = 112;

        // Secure (HTTP) replies; their map is separate, so 10 and 12 do not clash with the above.
        public const int MSG_COM_PURCHASE_IOS = (int)SecureSocialServerMessageType.IAPItemIOS;
        public const int MSG_COM_PURCHASE_ANDROID = (int)SecureSocialServerMessageType.IAPItemAndroid;
    }
}
