/*
 * Builds serialized request strings for the social server. Each static method constructs one
 * request object from its arguments and returns its Serialize() output, keeping no state between
 * calls. Id-only messages reuse SocialServerRequest, either through CreateBaseMessage or directly
 * with an enum id cast to int. The methods ending in JSONString build the account, login and
 * purchase requests that SocialServerInterface POSTs, and four of them take the player id and
 * token as arguments. Most of the other methods back the queued TCP sends in that class.
 */
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.league;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Has a public constructor but no fields; every member is static, so no instance is needed to
    /// call them.
    /// </summary>
    class SocialServerMessageCreator
    {
        public SocialServerMessageCreator()
        {
        }

        /// <summary>
        /// For messages that carry nothing but an id, such as the heartbeat that
        /// SocialServerInterface queues.
        /// </summary>
        public static string CreateBaseMessage(int id)
        {
            return new SocialServerRequest(id).Serialize();
        }

        public static string CreateAuthenticateMessage(string playerId, string authToken, string version, string deviceId, string pushToken)
        {
            // Besides the caller's values, the request also gets the minimum build from
            // ApplicationConfig, read at the time of the call.
            return new AuthenticationRequest(playerId, authToken, version, deviceId, pushToken, ApplicationConfig.Singleton().GetMinBuild()).Serialize();
        }

        /// <summary>
        /// Builds a GetQuickGameRequest tagged with the RequestGame id.
        /// </summary>
        public static string CreateGetGameServerMessage()
        {
            return new GetQuickGameRequest((int)SocialServerMessageId.RequestGame).Serialize();
        }

        public static string CreateSeenVideoMessage() {
            return new SocialServerRequest((int)SocialServerMessageId.SeenVideo).Serialize();
        }

        /// <summary>
        /// No tier check here; SocialServerInterface.SendLotteryMessage limits tiers to 1 to 3
        /// before calling.
        /// </summary>
        public static string CreateBuyLotteryMessage(int tier) {
            return new BuyLotteryRequest(tier).Serialize();
        }
        
        public static string CreateBuyPrestigeMessage(int shipId) {
            return new BuyPrestigeRequest(shipId).Serialize();
        }

        public static string CreateSetActiveShipMessage(int shipId)
        {
            return new SetActiveShipRequest(shipId).Serialize();
        }

        public static string CreateSetActiveHatMessage(int hatId)
        {
            return new SetActiveHatRequest(hatId).Serialize();
        }       

        public static string CreatePlayerSearchMessage(string username, int usernameCode)
        {
            return new PlayerSearchRequest(username, usernameCode).Serialize();
        }

        public static string CreateFriendRequestMessage(string friendId, bool manuallyAdded)
        {
            return new FriendRequest(friendId, manuallyAdded).Serialize();
        }

        public static string CreateRemoveFriendMessage(string friendId)
        {
            return new RemoveFriendRequest(friendId).Serialize();
        }

        public static string CreateAcceptFriendRequestMessage(string friendId)
        {
            return new AcceptFriendRequest(friendId).Serialize();
        }

        public static string CreateRemoveFriendRequestMessage(string friendId)
        {
            return new RemoveWantToBeFriendRequest(friendId).Serialize();
        }

        public static string CreateClaimDailyChallengeMessage(int dailyChallengeId)
        {
            return new ClaimDailyChallengeRequest(dailyChallengeId).Serialize();
        }

        public static string CreateSetPlayerStateMessage(PlayerState newState)
        {
            return new SetOnlineStateRequest(newState).Serialize();
        }

        public static string CreateInviteToGameMessage(string friendId, string serverAddress, long sessionId)
        {
            return new InviteToGameRequest(friendId, serverAddress, sessionId).Serialize();
        }

        public static string CreateGetMyLeagueMessage()
        {
            return new SocialServerRequest((int)SocialServerMessageId.GetMyLeague).Serialize();
        }

        /// <summary>
        /// The caller chooses the league type through leagueMessageId; SocialServerInterface passes
        /// GetLeagueDetails, GetFriendLeagueDetails or GetHallOfFameDetails.
        /// </summary>
        public static string CreateGetPlayerRankingDetailsMessage(int leagueMessageId, string playerId) {
            return new GetPlayerRankingDetails(leagueMessageId, playerId).Serialize();
        }

        public static string CreateGetEliteLeagueMessage()
        {
            return new SocialServerRequest((int)SocialServerMessageId.GetEliteLeague).Serialize();
        }

        public static string CreateGetFriendLeagueMessage() {
            return new SocialServerRequest((int)SocialServerMessageId.GetFriendLeague).Serialize();
        }

        /// <summary>
        /// Same output as CreateGetPlayerRankingDetailsMessage called with the
        /// GetFriendLeagueDetails id.
        /// </summary>
        public static string CreateGetFriendRankingDetailsMessage(string playerId) {
            return new GetPlayerRankingDetails((int)SocialServerMessageId.GetFriendLeagueDetails, playerId).Serialize();
        }

        public static string CreateGetHallOfFameLeagueMessage()
        {
            return new SocialServerRequest((int)SocialServerMessageId.GetHallOfFame).Serialize();
        }

        public static string CreateGetTopPlayerMessage() {
            return new SocialServerRequest((int)SocialServerMessageId.GetTopPlayer).Serialize();
        }

        public static string CreateGetHallOfFameDetailsMessage(string playerId)
        {
            // Same output as CreateGetPlayerRankingDetailsMessage called with the
            // GetHallOfFameDetails id.
            return new GetPlayerRankingDetails((int)SocialServerMessageId.GetHallOfFameDetails, playerId).Serialize();
        }

        public static string CreateCompletedOnboardingMessage(int trophiesWon)
        {
            return new CompletedOnboardingRequest(trophiesWon).Serialize();
        }

        public static string CreateRegisterJSONString(string username, string deviceId, string language, string architecture, string model, string platform, string version)
        {
            return new RegisterRequest(username, deviceId, language, architecture, model, platform, version).Serialize();
        }

        /// <summary>
        /// Email and password go into the request as given; no player id or token is needed to log
        /// in.
        /// </summary>
        public static string CreateLoginCredentialsJSONString(string email, string password)
        {
            return new LoginCredentialsRequest(email, password).Serialize();
        }

        public static string CreateChangeEmailPasswordJSONString(string playerId, string authToken, string email, string password)
        {
            // Player id and token are passed in rather than looked up, so the caller decides which
            // credentials go into the payload.
            return new SetEmailAndPasswordRequest(playerId, authToken, email, password).Serialize();
        }

        public static string CreateChangeUsernameJSONString(string playerId, string authToken, string newUsername)
        {
            return new ChangeUsernameRequest(playerId, authToken, newUsername).Serialize();
        }

        public static string CreateIAPPurchaseIOSJSONString(string playerId, string authToken, string receipt, int itemId)
        {
            return new IAPPurchaseIOSRequest(playerId, authToken, receipt, itemId).Serialize();
        }

        public static string CreateIAPPurchaseAndroidJSONString(string playerId, string authToken, string signature, string receipt, int itemId)
        {
            // The signature comes before the receipt here, and the request constructor gets them
            // in that same order.
            return new IAPPurchaseAndroidRequest(playerId, authToken, signature, receipt, itemId).Serialize();
        }
    }
}
