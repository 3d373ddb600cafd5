/*
 * Keeps the signed-in player's client-side state as the social server reports it: currency, owned
 * products and their prestige, the active ship and hat, daily challenges, league state and pending
 * league popups, ad, game and purchase counters, and the friend, request, invite and search lists.
 * OnAuthentication fills the lists and most values from the login reply, and the other methods
 * rely on it having run first. Later server messages and local actions then change the state
 * through the setters. Each change is announced through public Action fields that callers
 * subscribe to and RemoveAllActionSubscribers clears. Friend online-state messages that arrive
 * before their friend is known are parked in a cache and applied when the friend list is built or
 * that friend is added.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.ads;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.league;
using Assets.Scripts.com.syvefen.blackfish.player;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	/// <summary>
	/// Plain mutable store with no locking; Actions are raised synchronously inside the method that
	/// made the change, so subscribers already see the updated fields.
	/// </summary>
	internal class SocialServerData
	{
		private string _username;
		/// <summary>
		/// Numeric suffix shown after '#' by GetPlayerNameWithCode.
		/// </summary>
		private int _usernameCode;
		private string _playerId;

        private int _softCurrency;

        private int _activeShipId;
        private int _activeHatId;

        /// <summary>
        /// Kept as the server's int flag; HasMadeNameChange treats exactly 1 as true.
        /// </summary>
        private int _nameChanged;
        /// <summary>
        /// Only SetLastCachedRating writes it; nothing here fills it from the server.
        /// </summary>
        private int _lastCachedRating;
        private LeagueState _currentLeagueState;
        /// <summary>
        /// Pending league reward popup; it counts as pending while non-null, until
        /// ClearLeagueRewardsToShow runs.
        /// </summary>
        private LeagueRewardMessage _leaguePrizeToShow;
        /// <summary>
        /// Pending league state change, consumed and cleared by ShowLeagueEvent.
        /// </summary>
        private NewLeagueStateMessage _leagueEventToShow;
        /// <summary>
        /// Used as a stack: GetNextLeaguePromotionPrize takes prizes from the end of the list.
        /// </summary>
        private List<LeaguePrize> _leaguePromotionPrizesToShow;

        /// <summary>
        /// Kept at zero or above by DecrementNumberOfAdsLeftToday.
        /// </summary>
        private int _adsRemainingToday;
        private int _totalAdsSeen;
        private bool _shouldPromptRateApp;
        private int _numberOfGamesPlayed;
        /// <summary>
        /// Reset to 0 on each authentication, while _numberOfGamesPlayed starts from the server's
        /// count; IncrementNumberOfGamesPlayed raises both.
        /// </summary>
        private int _numberOfGamesPlayedThisSession;

        /// <summary>
        /// Codes of one-time coin actions already done; the methods here test only codes 2 and 3.
        /// </summary>
        private List<int> _earnCoins;
	    /// <summary>
	    /// Public, yet also read and raised through the lottery and prestige getters and Increment
	    /// methods.
	    /// </summary>
	    public int _tier1Purchases;
	    public int _tier2Purchases;
	    public int _tier3Purchases;
	    public int _prestigePurchases;

        //action conditions
		public Action OnAuthenticated;
		/// <summary>
		/// Each Action is null when it has no subscriber, so every raise below checks for null
		/// first.
		/// </summary>
		public Action OnChangeSoftCurrency;
		/// <summary>
		/// Raised by both SetActiveShipId and SetActiveHatId, and only when the id really changes.
		/// </summary>
		public Action OnChangeActiveShip;
        public Action OnCreateFriendLists;
        public Action<FriendData> OnNewFriend;
        public Action<FriendData> OnRemoveFriend;
        public Action<FriendData> OnNewFriendRequest;
        public Action<FriendData> OnRemoveFriendRequest;
        public Action<FriendData> OnNewGameInvite;
        public Action<FriendData> OnRemoveGameInvite;
        public Action<List<FriendData>> OnPlayerSearchResults;
        /// <summary>
        /// Arguments are the friend, its previous state and its new state.
        /// </summary>
        public Action<FriendData, PlayerState, PlayerState> OnFriendChangeOnlineState;

        /// <summary>
        /// No method here raises the league, hall-of-fame or top-player Actions;
        /// RemoveAllActionSubscribers clears them.
        /// </summary>
        public Action<LeagueResponse> OnReceiveMyLeagueResponse;
        public Action<LeagueResponse> OnReceiveEliteLeagueResponse;
        public Action<RankedPlayer> OnReceiveLeagueDetailsResponse;

        public Action<LeagueResponse> OnReceiveFriendLeagueResponse;
        public Action<RankedPlayer> OnReceiveFriendLeagueDetailsResponse;

        public Action<LeagueResponse> OnReceiveHallOfFameResponse;
        public Action<RankedPlayer> OnReceiveHallOfFameDetailsResponse;
        public Action<RankedPlayer> OnReceiveTopPlayerDetailsResponse;

		/// <summary>
		/// Keyed by product id, with the value's Prestige per product. Unlike the lists, it is not
		/// defaulted when the login reply lacks it; OwnsProduct and GetNumberOfOwnedShips check for
		/// null.
		/// </summary>
		private Dictionary<int, ShipData> _productsOwned;

        /// <summary>
        /// Keyed by the same key that AwardsConfig uses for goal and description; Completed and
        /// Awarded are 0/1 flags.
        /// </summary>
        private Dictionary<int, DailyChallengeData> _dailyChallenges;
        /// <summary>
        /// Recomputed from the Awarded flags at login and raised by ClaimedDailyChallenge;
        /// SetDailyChallengeClaimed does not change it.
        /// </summary>
        private int _numberOfDailiesClaimed;

        /// <summary>
        /// Null until OnAuthentication; OnReceiveGetOnlineFriends uses a null _friends as the sign
        /// that login has not finished.
        /// </summary>
        private List<FriendData> _friends;
        private List<FriendData> _friendRequests;
        private List<FriendData> _gameInvites;
        private List<FriendData> _playerSearchResults;

		/// <summary>
		/// Created up front so online-state messages received before login, or before their friend
		/// exists, have somewhere to wait.
		/// </summary>
		private List<FriendStateData> _friendStateCacheForEarlyMessagesIn = new List<FriendStateData>();

		public SocialServerData()
		{
		}

		/// <summary>
		/// The order matters: the lists are set before OnCreateFriendLists so its subscribers see
		/// them, cached online states are applied only once _friends exists, and config overrides
		/// land before OnAuthenticated.
		/// </summary>
		public void OnAuthentication(AuthenticationResponse response)
		{
			_username = response.Username;
		    _usernameCode = response.UsernameCode;
			_playerId = SocialServerInterface.Singleton().GetPlayerId();
			_softCurrency = response.SoftCurrency;
			// Taken as given, possibly null.
			_productsOwned = response.itemsOwned;
			_activeShipId = response.ActiveShip;
		    _activeHatId = response.ActiveHat;
		    _nameChanged = response.HasMadeNameChange;

            // Missing collections in the reply become empty ones, so later Count and Contains
            // calls have a list to work on.
            _dailyChallenges = response.dailyChallenges ?? new Dictionary<int, DailyChallengeData>();

            _friends = response.Friends ?? new List<FriendData>();
            _friendRequests = response.Requests ?? new List<FriendData>();
            _gameInvites = response.GameInvites ?? new List<FriendData>();
            // Search results never carry over from an earlier login.
            _playerSearchResults = new List<FriendData>();

		    // A reply without league state maps to LeagueState.NoLeagueYet.
		    _currentLeagueState = response.LeagueState ?? LeagueState.NoLeagueYet;

            _earnCoins = response.EarnCoins ?? new List<int>();
            _adsRemainingToday = response.VideosRemaining;
            _totalAdsSeen = response.TotalVideosSeen;
            _shouldPromptRateApp = response.PromptRateApp;
            _numberOfGamesPlayed = response.NumberOfGames;
            // Games this session count from zero after each login.
            _numberOfGamesPlayedThisSession = 0;
		    _tier1Purchases = response.Tier1Purchases;
		    _tier2Purchases = response.Tier2Purchases;
		    _tier3Purchases = response.Tier3Purchases;
		    _prestigePurchases = response.PrestigePurchases;

		    // Cleared before league rewards are stored, so promotion prizes from an earlier login
		    // are not shown again.
		    _leaguePromotionPrizesToShow = new List<LeaguePrize>();
		    if (response.LeagueRewards != null) {
                // With false, the reward message is only stored for display; its prizes are not
                // added to currency or owned products.
                SetLeaguePrizeToShow(response.LeagueRewards, false);
		    }

		    // Hands the reply's advertisement state to the ad layer before any subscriber runs.
		    AdInterface.GetInstance().SetAdProviders(response.advertisementState);

            if (OnCreateFriendLists != null) {
                OnCreateFriendLists();
            }

            // States that still match no friend are added back into this same cache during the
            // pass and are then dropped by the Clear below.
            SetFriendOnlineStateFromList(_friendStateCacheForEarlyMessagesIn);
            _friendStateCacheForEarlyMessagesIn.Clear();

		    // Runs before OnAuthenticated, so its subscribers already see the overridden Ship
		    // values.
		    UpdateConfigNumber(response);

			if (OnAuthenticated != null) {
				OnAuthenticated();
			}

            // Recounted after OnAuthenticated, so subscribers of that Action still see the
            // previous count.
            _numberOfDailiesClaimed = 0;
            foreach (DailyChallengeData data in _dailyChallenges.Values) {
                if (data.Awarded == 1) {
                    _numberOfDailiesClaimed++;
                }
            }
		}

        /// <summary>
        /// Count only; it does not touch any challenge's Awarded flag.
        /// </summary>
        public void ClaimedDailyChallenge()
        {
            _numberOfDailiesClaimed ++;
        }

        /// <summary>
        /// The threshold is three claims: with 2 claimed this gives false, with 3 or more true.
        /// </summary>
        public bool ClaimedAllDailies()
        {
            return _numberOfDailiesClaimed >= 3;
        }

	    /// <summary>
	    /// Only the counter is reset; the challenge flags in _dailyChallenges stay as they are.
	    /// </summary>
	    public void ResetNumberOfDailiesClaimed()
	    {
	        _numberOfDailiesClaimed = 0;
	    }

	    public bool HasMadeNameChange()
	    {
	        return _nameChanged == 1;
	    }
        
        /// <summary>
        /// Sets the flag to exactly the value HasMadeNameChange tests for.
        /// </summary>
        public void ChangedName()
	    {
	        _nameChanged = 1;
	    }

	    public void SetLastCachedRating(int newRating)
	    {
	        _lastCachedRating = newRating;
	    }

	    public int GetLastCachedRating()
	    {
	        return _lastCachedRating;
	    }

        /// <summary>
        /// Clears all twenty Action fields and leaves the player data alone.
        /// </summary>
        public void RemoveAllActionSubscribers()
        {
            OnAuthenticated = null;
            OnChangeSoftCurrency = null;
            OnChangeActiveShip = null;
            OnCreateFriendLists = null;
            OnNewFriend = null;
            OnRemoveFriend = null;
            OnNewFriendRequest = null;
            OnRemoveFriendRequest = null;
            OnNewGameInvite = null;
            OnRemoveGameInvite = null;
            OnPlayerSearchResults = null;
            OnFriendChangeOnlineState = null;
            OnReceiveMyLeagueResponse = null;
            OnReceiveEliteLeagueResponse = null;
            OnReceiveLeagueDetailsResponse = null;
            OnReceiveFriendLeagueResponse = null;
            OnReceiveFriendLeagueDetailsResponse = null;
            OnReceiveHallOfFameResponse = null;
            OnReceiveHallOfFameDetailsResponse = null;
            OnReceiveTopPlayerDetailsResponse = null;
        }

	    /// <summary>
	    /// Each override applies only when it is present. An absent one leaves the Ship static as
	    /// it was, including a value set by an earlier login.
	    /// </summary>
	    private void UpdateConfigNumber(AuthenticationResponse response)
	    {
	        if (response.ConfigOverrideData != null) {
	            if (response.ConfigOverrideData.CustomBaseSpeed != null) {
                    Ship.SHIP_BASE_SPEED = (float)response.ConfigOverrideData.CustomBaseSpeed;
	            }

	            if (response.ConfigOverrideData.CustomTopSpeed != null)
	            {
	                Ship.SHIP_TOP_SPEED = (float)response.ConfigOverrideData.CustomTopSpeed;
	            }

	            if (response.ConfigOverrideData.CustomTopSpeedDelay != null)
	            {
	                Ship.SHIP_TOP_SPEED_WAIT_MS = (float)response.ConfigOverrideData.CustomTopSpeedDelay;
	            }

	            if (response.ConfigOverrideData.CustomBaseCannonChargeTime != null)
	            {
	                // The int cast drops any fraction, so an override of 1500.9 ms becomes 1500.
	                Ship.SHIP_AIM_CHARGE_TIME_MS = (int)response.ConfigOverrideData.CustomBaseCannonChargeTime;
	            }

	            if (response.ConfigOverrideData.CustomExtraCannonChargeTime != null)
	            {
	                Ship.SHIP_AIM_EXTRA_CHARGE_TIME_PER_CANNON_MS = (int)response.ConfigOverrideData.CustomExtraCannonChargeTime;
	            }
	        }
	    }

		/// <summary>
		/// A name "Pilot" with code 42 gives "Pilot#42".
		/// </summary>
		public string GetPlayerNameWithCode()
		{
		    return GetPlayerName() + "#" + _usernameCode;
		}

		public string GetPlayerName()
		{
			return _username;
		}

		public string GetPlayerId()
		{
			return _playerId;
		}

		/// <summary>
		/// Besides the new name and code, this also marks that a name change was made.
		/// </summary>
		public void SetNewUsername(string username, int usernameCode)
        {
			_username = username;
			_usernameCode = usernameCode;
            ChangedName();
		}

        public bool HasLeagueRewardsToShow()
	    {
	        return _leaguePrizeToShow != null;
	    }

        public int GetNumberOfAdsLeftToday()
        {
            return _adsRemainingToday;
        }

        public int GetNumberOfGamesPlayed()
        {
            return _numberOfGamesPlayed;
        }

        public int GetNumberOfGamesPlayedThisSession()
        {
            return _numberOfGamesPlayedThisSession;
        }

        /// <summary>
        /// One finished game counts toward both the lifetime total and the session total.
        /// </summary>
        public void IncrementNumberOfGamesPlayed()
        {
            _numberOfGamesPlayed++;
            _numberOfGamesPlayedThisSession++;
        }

        public int GetNumberOfAdsSeen()
	    {
	        return _totalAdsSeen;
	    }

	    /// <summary>
	    /// Unlike the ads-left counter, this total has no limit.
	    /// </summary>
	    public void IncrementNumberOfAdsSeen()
	    {
	        _totalAdsSeen++;
	    }

        public bool ShouldPromptRateApp()
        {
            return _shouldPromptRateApp;
        }

        /// <summary>
        /// Sets the flag only locally; nothing here sends it to the server.
        /// </summary>
        public void SetHasRatedApp()
        {
            _shouldPromptRateApp = false;
        }

	    /// <summary>
	    /// The three tier counters and the prestige counter each come from the login reply and only
	    /// ever grow here.
	    /// </summary>
	    public int GetNumberOfLotteryTier1Purchased() {
	        return _tier1Purchases;
	    }

	    public void IncrementLotteryTier1Purchased() {
	        _tier1Purchases++;
	    }

	    public int GetNumberOfLotteryTier2Purchased() {
	        return _tier2Purchases;
	    }

	    public void IncrementLotteryTier2Purchased() {
	        _tier2Purchases++;
	    }

	    public int GetNumberOfLotteryTier3Purchased() {
	        return _tier3Purchases;
	    }

        public void IncrementLotteryTier3Purchased()
	    {
	        _tier3Purchases++;
	    }

        public int GetNumberOfPrestigePurchased()
	    {
	        return _prestigePurchases;
	    }

        public void IncrementPrestigePurchased()
	    {
	        _prestigePurchases++;
	    }

	    /// <summary>
	    /// Code 2 in _earnCoins is the state these two Facebook methods read and write.
	    /// </summary>
	    public bool HasLikedUsOnFacebook() {
	        return _earnCoins.Contains(2);
	    }

        /// <summary>
        /// The guard keeps at most one code 2 in the list.
        /// </summary>
        public void SetHasLikedUsOnFacebook() {
            if (HasLikedUsOnFacebook()) {
                return;
            }
	        _earnCoins.Add(2);
	    }

        /// <summary>
        /// Code 3 plays the same role for the Twitter pair.
        /// </summary>
        public bool HasFollowedUsOnTwitter()
        {
            return _earnCoins.Contains(3);
        }

        public void SetHasFollowedUsOnTwitter()
        {
            if (HasFollowedUsOnTwitter()) {
                return;
            }
            _earnCoins.Add(3);
	    }


        /// <summary>
        /// Floored at zero: 0 becomes -1 and is then reset to 0.
        /// </summary>
        public void DecrementNumberOfAdsLeftToday()
	    {
	        _adsRemainingToday--;
	        if (_adsRemainingToday < 0) {
	            _adsRemainingToday = 0;
	        }
	    }

	    /// <summary>
	    /// The message is stored even when it has no prizes and must not be null. With
	    /// addRewardNow, each "ITEM" prize is granted at prestige 0 and each "SOFT_CURRENCY" prize
	    /// adds its Amount, raising OnChangeSoftCurrency once per prize. Other prize types are
	    /// skipped.
	    /// </summary>
	    public void SetLeaguePrizeToShow(LeagueRewardMessage leaguePrizeToShow, bool addRewardNow)
        {
            _leaguePrizeToShow = leaguePrizeToShow;
	        if (_leaguePrizeToShow.Prizes != null && addRewardNow) {
	            for (int i = 0; i < _leaguePrizeToShow.Prizes.Count; i++) {
	                LeaguePrize prize = _leaguePrizeToShow.Prizes[i];
	                if (prize.Type == "ITEM") {
	                    // Prestige 0 adds the product when it is missing and leaves an existing
	                    // entry's prestige alone.
	                    SetShipOwnedStatus(prize.ItemId, 0);
	                } else if (prize.Type == "SOFT_CURRENCY") {
	                    AddSoftCurrency(prize.Amount);
	                }
	            }
	        }
        }

        public LeagueState GetMyLeagueState()
        {
            return _currentLeagueState;
        }

        public void SetMyLeagueState(LeagueState newLeagueState)
        {
            _currentLeagueState = newLeagueState;
        }

        public LeagueRewardMessage GetLeagueRewardsToShow()
        {
            return _leaguePrizeToShow;
        }

        public void ClearLeagueRewardsToShow()
        {
            _leaguePrizeToShow = null;
        }

        public bool HasLeagueEventToShow()
        {
            return _leagueEventToShow != null;
        }

        public NewLeagueStateMessage GetLeagueEventToShow()
        {
            return _leagueEventToShow;
        }

        /// <summary>
        /// The argument must not be null. When the new message has no promotion prizes, the prizes
        /// already queued are kept.
        /// </summary>
        public void SetLeagueEventToShow(NewLeagueStateMessage leagueEventToShow)
        {
            _leagueEventToShow = leagueEventToShow;
            if (leagueEventToShow.LeaguePromotionPrizes != null)
            {
                _leaguePromotionPrizesToShow = leagueEventToShow.LeaguePromotionPrizes;
            }
        }

        public bool HasLeaguePromotionPrizeToShow()
        {
            if (_leaguePromotionPrizesToShow == null) {
                return false;
            }
            return _leaguePromotionPrizesToShow.Count > 0;
        }

        /// <summary>
        /// The prize is popped from the end: for [A, B, C] calls return C, then B, then A, then
        /// null.
        /// </summary>
        public LeaguePrize GetNextLeaguePromotionPrize()
        {
            if (!HasLeaguePromotionPrizeToShow()) {
                return null;
            }

            LeaguePrize prize = _leaguePromotionPrizesToShow[_leaguePromotionPrizesToShow.Count - 1];
            _leaguePromotionPrizesToShow.RemoveAt(_leaguePromotionPrizesToShow.Count - 1);
            return prize;
        }

        /// <summary>
        /// The league state is applied before any scene check. Wood clears the event without a
        /// popup. In an unsupported scene the state is applied, but the event stays pending for a
        /// later call.
        /// </summary>
        public void ShowLeagueEvent()
        {
            if (HasLeagueEventToShow()) {
                NewLeagueStateMessage leagueEventMessage = GetLeagueEventToShow();
                SetMyLeagueState(leagueEventMessage.LeagueState);


				if(leagueEventMessage.LeagueState.League == League.Wood){
					ClearLeagueEventToShow();
					return;
				}

                Transform parentCanvas;
                // Both allowed scenes find the parent canvas by the same name.
                if (Application.loadedLevel == MenuScenes.MAIN_MENU) {
                    parentCanvas = GameObject.Find(MenuScenes.BASE_CANVAS_NAME).transform;
                } else if (Application.loadedLevel == MenuScenes.GAME_SCENE) {
                    parentCanvas = GameObject.Find(MenuScenes.BASE_CANVAS_NAME).transform;
                } else {
                    Debug.LogError("Could not display league promotion, in wrong scene: " + Application.loadedLevel);
                    return;
                }
                                
                string title;
                string body;

                // Placement and Promotion use the league-styled overlay with the player's name and
                // code as body; any other change is shown as a demotion with the generic overlay.
                if (leagueEventMessage.StateChange == LeagueStateChange.Placement) {
                    title = "YOU'VE BEEN PLACED IN " + leagueEventMessage.LeagueState.League.ToString().ToUpper() + " LEAGUE";
                    // The body is built from the instance held by SocialServerInterface, not from
                    // this object.
                    SocialServerData myData = SocialServerInterface.Singleton().Data();
                    body = myData.GetPlayerNameWithCode();
                    
                    CustomOverlay.ShowLeaguePromotionEventText(leagueEventMessage.LeagueState.League, title, body, parentCanvas);
                } else if (leagueEventMessage.StateChange == LeagueStateChange.Promotion) {
                    title = "YOU'VE BEEN PROMOTED TO " + leagueEventMessage.LeagueState.League.ToString().ToUpper() + " LEAGUE";
                    SocialServerData myData = SocialServerInterface.Singleton().Data();
                    body = myData.GetPlayerNameWithCode();

                    CustomOverlay.ShowLeaguePromotionEventText(leagueEventMessage.LeagueState.League, title, body, parentCanvas);
                } else {
                    title = "DEMOTION";
                    body = "You've been demoted to " + leagueEventMessage.LeagueState.League + " League";

                    CustomOverlay.ShowWithText(title, body, parentCanvas);
                } 
                // Cleared only after an overlay was requested, so a wrong-scene return leaves it
                // for a retry.
                ClearLeagueEventToShow();
            }
        }

        public void ClearLeagueEventToShow()
        {
            _leagueEventToShow = null;
        }

        /// <summary>
        /// Replaces the balance outright, unlike AddSoftCurrency, and notifies even when the value
        /// is unchanged.
        /// </summary>
        public void SetSoftCurrency(int newSoftCurrency)
	    {
            _softCurrency = newSoftCurrency;
            if (OnChangeSoftCurrency != null) {
                OnChangeSoftCurrency();
            }
        }
        
        /// <summary>
        /// A negative argument subtracts; there is no floor at zero.
        /// </summary>
        public void AddSoftCurrency(int addSoftCurrency)
	    {
            _softCurrency += addSoftCurrency;
			if (OnChangeSoftCurrency != null) {
				OnChangeSoftCurrency();
			}
		}

        /// <summary>
        /// Product 1000 always gives 0. An owned product gives its stored Prestige plus one, so a
        /// new entry with Prestige 0 reports 1; an unowned one gives 0.
        /// </summary>
        public int GetShipPrestige(int shipId)
        {
            if (shipId == 1000) {
                return 0;
            }

            if (OwnsProduct(shipId)) {
                return _productsOwned[shipId].Prestige + 1;
            }

            return 0;
        }

        /// <summary>
        /// Compares ammo types: going from 4 to 5 moves type 2 to 3 and gives true; going from 6 to
        /// 9 stays at type 3 and gives false.
        /// </summary>
        public bool GotNewAmmunitionFromShipPrestige(int oldPrestige, int newPrestige)
        {
            return GetAmmoTypeFromShipPrestige(oldPrestige) != GetAmmoTypeFromShipPrestige(newPrestige);
        }

        /// <summary>
        /// Steps take the first threshold met, from highest down: below 2 gives 1, 2–4 gives 2, 5–9
        /// gives 3, 10–19 gives 4, and so on up to 100 or more giving 10; 45 gives 7.
        /// </summary>
        public int GetAmmoTypeFromShipPrestige(int shipPrestige)
        {
            if (shipPrestige >= 100) {
                return 10;
            }
            if (shipPrestige >= 80) {
                return 9;
            }
            
            if (shipPrestige >= 50) {
                return 8;
            }
            if (shipPrestige >= 40) {
                return 7;
            }
            
            if (shipPrestige >= 30) {
                return 6;
            }
            if (shipPrestige >= 20) {
                return 5;
            }

            if (shipPrestige >= 10) {
                return 4;
            }
            if (shipPrestige >= 5) {
                return 3;
            }

            if (shipPrestige >= 2) {
                return 2;
            }

            return 1;
        }

        public int GetSoftCurrency()
        {
            return _softCurrency;
        }

        public int GetActiveShipId()
        {
            return _activeShipId;
        }

		public int GetActiveHatId()
		{
			return _activeHatId;
		}

        /// <summary>
        /// True when product 1016 is owned or pre-owned.
        /// </summary>
        public bool OwnsDoubleCoinsShip()
        {
            return OwnsProduct(1016);
        }

        /// <summary>
        /// The pre-owned check comes first, so those products count as owned even before login has
        /// filled _productsOwned.
        /// </summary>
        public bool OwnsProduct(int shipId)
        {
            if (StoreConfig.Singleton().IsPreOwnedProduct(shipId)) {
                return true;
            }

            if(_productsOwned == null){
                return false;
            }

            return _productsOwned.ContainsKey(shipId);
        }

        /// <summary>
        /// Only product 1000 is excluded, the same id for which GetShipPrestige returns 0.
        /// </summary>
        public bool CanActiveShipGetPrestige(int shipId)
        {
            return shipId != 1000;
        }

        /// <summary>
        /// Counts only keys that the store says are ships, starting from -1, so the result is one
        /// less than that count, floored at 0: three ship keys give 2, and none or a null map give
        /// 0.
        /// </summary>
        public int GetNumberOfOwnedShips()
	    {
	        int totalOwned = -1;
	        StoreConfig store = StoreConfig.Singleton();
	        if (_productsOwned != null) {
	            foreach (int shipId in _productsOwned.Keys) {
	                if (store.ProductIsAShip(shipId)) {
	                    totalOwned ++;
	                }
	            }
	        }

            if (totalOwned < 0) {
                totalOwned = 0;
            }

	        return totalOwned;
	    }

        /// <summary>
        /// Setting the current id again raises no Action.
        /// </summary>
        public void SetActiveShipId(int newActiveShipId)
		{
            if (_activeShipId != newActiveShipId) {
                _activeShipId = newActiveShipId;
                if (OnChangeActiveShip != null) {
                    OnChangeActiveShip();
                }
            }
		}

        /// <summary>
        /// Hat changes notify through OnChangeActiveShip; there is no separate hat Action.
        /// </summary>
        public void SetActiveHatId(int newHatId)
		{
			if (_activeHatId != newHatId) {
				_activeHatId = newHatId;
				if (OnChangeActiveShip != null) {
					OnChangeActiveShip();
				}
			}
		}

        /// <summary>
        /// Integer division and then a clamp: 50 gives 0, 250 gives 2, 999 gives 3, and a negative
        /// balance gives 0.
        /// </summary>
        public int GetHighestAffordableTier()
	    {
	        return Mathf.Clamp(_softCurrency / 100, 0, 3);
	    }

	    /// <summary>
	    /// The first purchase adds a default entry; each repeat adds the ship's store tier to its
	    /// Prestige, so prestige 2 with tier 3 becomes 5. It requires _productsOwned to exist.
	    /// </summary>
	    public void SetShipOwnedWithIAP(int shipId)
	    {
            if (!_productsOwned.ContainsKey(shipId)) {
                _productsOwned.Add(shipId, new ShipData());
            } else {
                int tier = StoreConfig.Singleton().GetShipTier(shipId);
                _productsOwned[shipId].Prestige += tier;
            }
	    }

        /// <summary>
        /// A new entry takes the given prestige. An existing one is overwritten only by a value
        /// above 0, so 7 stays 7 when 0 is passed but becomes 3 when 3 is passed.
        /// </summary>
        public void SetShipOwnedStatus(int shipId, int shipPrestige)
		{
            if (!_productsOwned.ContainsKey(shipId)) {
				_productsOwned.Add(shipId, new ShipData());
				_productsOwned[shipId].Prestige = shipPrestige;
            } else if(shipPrestige > 0){
				_productsOwned[shipId].Prestige = shipPrestige;
            }
		}

        /// <summary>
        /// An unknown key gets a fresh DailyChallengeData marked completed; with no challenge map
        /// at all, nothing happens.
        /// </summary>
        public void SetDailyChallengeCompleted(int dailyChallengeKey)
        {
            if (_dailyChallenges != null) {
                if (_dailyChallenges.ContainsKey(dailyChallengeKey)) {
                    _dailyChallenges[dailyChallengeKey].Completed = 1;
                } else {
                    _dailyChallenges[dailyChallengeKey] = new DailyChallengeData();
                    _dailyChallenges[dailyChallengeKey].Completed = 1;
                }
            }
        }

        /// <summary>
        /// Unknown keys are ignored, and the claimed counter is left to ClaimedDailyChallenge.
        /// </summary>
        public void SetDailyChallengeClaimed(int dailyChallengeKey)
        {
            if (_dailyChallenges != null) {
                if (_dailyChallenges.ContainsKey(dailyChallengeKey)) {
                    _dailyChallenges[dailyChallengeKey].Awarded = 1;
                }
            }
        }

        /// <summary>
        /// Returns the first challenge in dictionary enumeration order that is completed but not
        /// awarded, or -1 when there is none.
        /// </summary>
        public int GetDailyChallengeOfferKey()
	    {
            if (_dailyChallenges != null) {
                foreach (int dailyChallengeKey in _dailyChallenges.Keys) {
                    DailyChallengeData data = _dailyChallenges[dailyChallengeKey];
                    if (data.Completed == 1 && data.Awarded == 0) {
                        return dailyChallengeKey;
                    }
                }
            }
	        return -1;
	    }

        /// <summary>
        /// Picks the unfinished challenge with the highest Progression; on a tie, the first one met
        /// stays. With none, Progression stays -1 and Max and Description keep their defaults.
        /// </summary>
        public DailyChallengeUIInfo GetDailyChallengeWithMostProgress()
        {
            DailyChallengeData data = null;
            int key = 0;

            DailyChallengeUIInfo uiInfo = new DailyChallengeUIInfo();
            uiInfo.Progression = -1;

            if (_dailyChallenges != null) {
                foreach (int dailyChallengeKey in _dailyChallenges.Keys) {
                    DailyChallengeData currentData = _dailyChallenges[dailyChallengeKey];
                    if (currentData.Completed != 1) {
                        if (data == null) {
                            data = currentData;
                            key = dailyChallengeKey;
                        } else if (currentData.Progression > data.Progression) {
                            data = currentData;
                            key = dailyChallengeKey;
                        }
                    } 
                }
            }

            if (data != null) {
                uiInfo.Progression = data.Progression;
                uiInfo.Max = AwardsConfig.Singleton().GetAwardGoal(key);
                uiInfo.Description = AwardsConfig.Singleton().GetAwardDescription(key);
            }

            return uiInfo;
        }

        public List<FriendData> GetFriends()
        {
            return _friends;
        }

        /// <summary>
        /// A linear scan by PlayerId that needs _friends to be set.
        /// </summary>
        public bool IsAlreadyFriendWith(string playerId)
        {
            for (int i = _friends.Count - 1; i >= 0; i--) {
                if (_friends[i].PlayerId.Equals(playerId)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unknown ids give the placeholder "??" rather than null.
        /// </summary>
        public string GetFriendNameWithId(string id)
        {
            for (int i = _friends.Count - 1; i >= 0; i--) {
                if (_friends[i].PlayerId.Equals(id)) {
                    return _friends[i].Username;
                }
            }

            return "??";
        }

        public FriendData GetFriendDataWithId(string id)
        {
            // Before the login reply there is no friend list, so no one is found yet.
            if (_friends == null) {
                return null;
            }
            for (int i = _friends.Count - 1; i >= 0; i--) {
                if (_friends[i].PlayerId.Equals(id)) {
                    return _friends[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Any pending request from this player is removed first, and OnRemoveFriendRequest is
        /// raised even if none existed. A player already in the list by id is not added again. A
        /// cached online state is copied onto the friend before OnNewFriend, so subscribers see the
        /// right state.
        /// </summary>
        public void AddNewFriend(FriendData newFriend)
        {
			RemoveFriendRequest(newFriend.PlayerId);

            if (IsAlreadyFriendWith(newFriend.PlayerId)) {
                return;
            }

            if (!_friends.Contains(newFriend)) {
                _friends.Add(newFriend);
            }

            // Only the newest cached entry for this player is used and removed; older ones for the
            // same id stay cached.
            for (int i = _friendStateCacheForEarlyMessagesIn.Count - 1; i >= 0; i--) {
                if (_friendStateCacheForEarlyMessagesIn[i].PlayerId.Equals(newFriend.PlayerId)) {
                    newFriend.OnlineState = _friendStateCacheForEarlyMessagesIn[i].NewOnlineState;
                    _friendStateCacheForEarlyMessagesIn.RemoveAt(i);
                    break;
                }
            }

            if (OnNewFriend != null) {
                OnNewFriend(newFriend);
            }
        }

        public void RemoveFriend(string friendId)
        {
            FriendData removedFriend = null; 
            for (int i = _friends.Count - 1; i >= 0; i--) {
                if (_friends[i].PlayerId.Equals(friendId)) {
                    removedFriend = _friends[i];
                    _friends.RemoveAt(i);
                    break;
                }
            }

            if (removedFriend != null && OnRemoveFriend != null) {
                OnRemoveFriend(removedFriend);
            }
        }

        /// <summary>
        /// OnRemoveFriendRequest fires here with the moved request, and then again inside
        /// AddNewFriend, whose RemoveFriendRequest finds nothing and passes null.
        /// </summary>
        public void MoveFriendRequestToFriendList(string playerId)
        {
            FriendData newFriend = null;
            for (int i = _friendRequests.Count - 1; i >= 0; i--) {
                if (_friendRequests[i].PlayerId.Equals(playerId)) {
                    newFriend = _friendRequests[i];
                    _friendRequests.RemoveAt(i);

                    if (OnRemoveFriendRequest != null) {
                        OnRemoveFriendRequest(newFriend);
                    }

                    break;
                }
            }

            if (newFriend != null) {
                AddNewFriend(newFriend);
            } else {
                Debug.LogWarning("Could not find request to move to friends");
            }

        }

        public List<FriendData> GetFriendRequests()
        {
            return _friendRequests;
        }

        /// <summary>
        /// An existing request from the same player is removed, which raises OnRemoveFriendRequest,
        /// and the new one goes to the end. The unread notification count rises only for a player
        /// not already in the list. The loop stops right after the removal, so the changed list is
        /// not iterated further.
        /// </summary>
        private void AddNewFriendRequestAndRemoveDuplicates(FriendData newFriendRequest)
        {
            bool trulyNew = true;
            for (int i = 0; i < _friendRequests.Count; i++) {
                if (_friendRequests[i].PlayerId.Equals(newFriendRequest.PlayerId)) {
                    RemoveFriendRequest(newFriendRequest.PlayerId);
                    trulyNew = false;
                    break;
                }
            }

            _friendRequests.Add(newFriendRequest);

            if (trulyNew) {
                ApplicationConfig.Singleton().unreadFriendNotificaions++;
            }
        }

        public void AddNewFriendRequest(FriendData newFriendRequest)
        {
            AddNewFriendRequestAndRemoveDuplicates(newFriendRequest);
            if (OnNewFriendRequest != null) {
                OnNewFriendRequest(newFriendRequest);
            }
        }

        /// <summary>
        /// Subscribers are notified whether or not a request matched, and receive null when none
        /// did.
        /// </summary>
        public void RemoveFriendRequest(string friendId)
        {
            FriendData removedFriend = null;
            for (int i = _friendRequests.Count - 1; i >= 0; i--) {
                if (_friendRequests[i].PlayerId.Equals(friendId)) {
                    removedFriend = _friendRequests[i];
                    _friendRequests.RemoveAt(i);
                    break;
                }
            }

            if (OnRemoveFriendRequest != null) {
                OnRemoveFriendRequest(removedFriend);
            }
        }

        public List<FriendData> GetGameInvites()
        {
            return _gameInvites;
        }

        /// <summary>
        /// Gives false only when this player's invite already has the same server address and
        /// session. An invite from the same player with other values is removed, raising
        /// OnRemoveGameInvite, and true is returned so the caller adds the new one.
        /// </summary>
        private bool AddNewGameInviteIfNotDuplicate(string playerId, string serverAddress, int sessionId)
        {
            for (int i = 0; i < _gameInvites.Count; i++) {
                if (_gameInvites[i].PlayerId.Equals(playerId)) {
                    if(_gameInvites[i].FriendPlayServerAddress.Equals(serverAddress) && _gameInvites[i].FriendPlaySessionId.Equals(sessionId)) {
                        return false;
                    }
                    RemoveGameInvite(playerId);
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// The friend's own FriendData is updated and added, so _friends and _gameInvites hold the
        /// same object. A replacement invite also raises the unread count.
        /// </summary>
        public void AddNewGameInvite(string playerId, string serverAddress, int sessionId)
        {
            FriendData friend = GetFriendDataWithId(playerId);
            if (friend == null) {
                Debug.LogError("Got game invite from not a friend! " + playerId);
                return;
            }

            if (AddNewGameInviteIfNotDuplicate(playerId, serverAddress, sessionId)) {
                friend.FriendPlayServerAddress = serverAddress;
                friend.FriendPlaySessionId = sessionId;
                _gameInvites.Add(friend);
                

                ApplicationConfig.Singleton().unreadFriendNotificaions++;

                if (OnNewGameInvite != null) {
                    OnNewGameInvite(friend);
                }
            }
        }

        /// <summary>
        /// Only an actual removal notifies subscribers.
        /// </summary>
        public void RemoveGameInvite(string friendId)
        {
            FriendData removedFriend = null;
            for (int i = _gameInvites.Count - 1; i >= 0; i--) {
                if (_gameInvites[i].PlayerId.Equals(friendId)) {
                    removedFriend = _gameInvites[i];
                    _gameInvites.RemoveAt(i);
                    break;
                }
            }

            if (OnRemoveGameInvite != null && removedFriend != null) {
                OnRemoveGameInvite(removedFriend);
            }
        }

        /// <summary>
        /// Null results become an empty list, so subscribers always get a list.
        /// </summary>
        public void OnReceivePlayerSearchResults(List<FriendData> searchResults)
        {
            _playerSearchResults = searchResults ?? new List<FriendData>();

            if (OnPlayerSearchResults != null) {
                OnPlayerSearchResults(_playerSearchResults);
            }
        }

        /// <summary>
        /// Before login, the message's states replace the whole cache rather than add to it;
        /// OnAuthentication applies them once _friends exists.
        /// </summary>
        public void OnReceiveGetOnlineFriends(GetOnlineFriends message)
	    {
            if (_friends == null) {
				_friendStateCacheForEarlyMessagesIn = message.FriendStates ?? new List<FriendStateData>();
                return;
            }

            if (message.FriendStates != null) {
                List<FriendStateData> onlineStates = message.FriendStates;
                SetFriendOnlineStateFromList(onlineStates);
            }
	    }

        /// <summary>
        /// States for players not found, including every state before login, are cached for
        /// OnAuthentication or AddNewFriend to apply.
        /// </summary>
        public void OnReceiveFriendChangeOnlineState(FriendChangeOnlineState message)
        {
            FriendStateData onlineState = message.FriendState;
            FriendData friend = GetFriendDataWithId(onlineState.PlayerId);
            if (friend == null) {
                _friendStateCacheForEarlyMessagesIn.Add(onlineState);
                return;
            }

            PlayerState oldState = friend.OnlineState;
            PlayerState newState = onlineState.NewOnlineState;
            friend.OnlineState = newState;
            if (OnFriendChangeOnlineState != null) {
                OnFriendChangeOnlineState(friend, oldState, newState);
            }
        }

        /// <summary>
        /// Unlike the message paths, an unknown player is only logged here, not cached.
        /// </summary>
        public void SetFriendOnlineState(string playerId, PlayerState newState)
        {
            FriendData friend = GetFriendDataWithId(playerId);
            if (friend == null) {
                Debug.LogWarning("Could not find friend to change online state for: " + playerId);
                return;
            }

            PlayerState oldState = friend.OnlineState;
            friend.OnlineState = newState;
            if (OnFriendChangeOnlineState != null) {
                OnFriendChangeOnlineState(friend, oldState, newState);
            }
        }

        /// <summary>
        /// Walks from the end. When the list passed in is the cache itself, entries added for
        /// unmatched players land past the current index and are not visited again.
        /// </summary>
        private void SetFriendOnlineStateFromList(List<FriendStateData> onlineStates)
        {
            for (int i = onlineStates.Count -1; i >= 0; i--) {
                FriendStateData onlineState = onlineStates[i];

                FriendData friend = GetFriendDataWithId(onlineState.PlayerId);
                if (friend == null) {
                    Debug.LogWarning("Could not find friend to change online state for: " + onlineState.PlayerId + 
                        ", caching it for a later new friend message, hopefully");
                    _friendStateCacheForEarlyMessagesIn.Add(onlineState);
                    continue;
                }

                PlayerState oldState = friend.OnlineState;
                PlayerState newState = onlineState.NewOnlineState;
                friend.OnlineState = newState;
                if (OnFriendChangeOnlineState != null) {
                    OnFriendChangeOnlineState(friend, oldState, newState);
                }
            }
        }

	    /// <summary>
	    /// Any state other than Offline counts as online.
	    /// </summary>
	    public int NumberOfFriendsOnline()
	    {
	        int onlineCount = 0;
            if (_friends != null && _friends.Count > 0) {
	            for (int i = 0; i < _friends.Count; i++) {
                    FriendData friend = _friends[i];
                    if (friend.OnlineState != PlayerState.Offline) {
	                    onlineCount++;
	                }
	            }
	        }

            return onlineCount;
	    }

        /// <summary>
        /// Weekly prizes and product 1016 count as satisfied even when not owned. The &amp;= keeps
        /// looping but the result stays false once any ship fails.
        /// </summary>
        public bool OwnsAllPurchasableShips()
	    {
	        bool hasAllShips = true;

            Dictionary<int, ShipProduct> shipConfig = StoreConfig.Singleton().ships;
            foreach(int shipId in shipConfig.Keys) {
                hasAllShips &= OwnsProduct(shipId) || StoreConfig.Singleton().IsWeeklyPrize(shipId) || shipId == 1016;
            }

	        return hasAllShips;
	    }

	    /// <summary>
	    /// Uses the same exclusions as OwnsAllPurchasableShips and also leaves out ids for which
	    /// StoreConfig.IsInVersion is false.
	    /// </summary>
	    public List<int> PurchasableShipsNotOwned()
	    {
            List<int> returner = new List<int>();
            Dictionary<int, ShipProduct> shipConfig = StoreConfig.Singleton().ships;
            foreach (int shipId in shipConfig.Keys) {
                if (!OwnsProduct(shipId) && !StoreConfig.Singleton().IsWeeklyPrize(shipId) && shipId != 1016 && StoreConfig.Singleton().IsInVersion(shipId)) {
                    returner.Add(shipId);
                }
            }
	        return returner;
	    }
	}
}
