/*
 * Maps the JSON the server returns after authentication onto player profile, currency, friend
 * lists, owned items, settings, daily challenges, league data and purchase counters.
 * Newtonsoft.Json fills each public field from the short key in its JsonProperty attribute, so a
 * field can be renamed freely but changing a key breaks the mapping. The message id and error code
 * come from the SocialServerResponse base.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json;

#pragma warning disable 0649

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message {
	internal class AuthenticationResponse : SocialServerResponse {
		[JsonProperty(PropertyName = "u")]
		public string Username;
		[JsonProperty(PropertyName = "t")]
		public int UsernameCode;
		[JsonProperty(PropertyName = "d")]
		public int SoftCurrency;
		[JsonProperty(PropertyName = "h")]
		public int HardCurrency;
		[JsonProperty(PropertyName = "f")]
		public List<FriendData> Friends;
		[JsonProperty(PropertyName = "q")]
		public List<FriendData> Requests;
		[JsonProperty(PropertyName = "g")]
		public List<FriendData> GameInvites;
		[JsonProperty(PropertyName = "i")]
		public Dictionary<int, ShipData> itemsOwned;
		[JsonProperty(PropertyName = "ba")]
		public int LowGraphicsFPSThreshold = 25;
		[JsonProperty(PropertyName = "bb")]
		public int ActiveShip;
		[JsonProperty(PropertyName = "bi")]
		public int ActiveHat;
		[JsonProperty(PropertyName = "z")]
		public long FacebookId;
		[JsonProperty(PropertyName = "sa")]
		public int PushGameInvites;
		[JsonProperty(PropertyName = "sb")]
		public int PushFriendRequests;
		[JsonProperty(PropertyName = "sc")]
		public int PushUpdates;
		[JsonProperty(PropertyName = "ao")]
		public int HasMadeNameChange;
		[JsonProperty(PropertyName = "b")]
		public string Email;
		[JsonProperty(PropertyName = "v")]
		public Dictionary<string, double> advertisementState;
		[JsonProperty(PropertyName = "ab")]
		public string AbTestKey;
		[JsonProperty(PropertyName = "an")]
		public int AchievementNotifications;
		[JsonProperty(PropertyName = "ap")]
		public int ChallengeNotifications;
		[JsonProperty(PropertyName = "ar")]
		public int VideosRemaining;
		[JsonProperty(PropertyName = "as")]
		public bool PromptRateApp;
		[JsonProperty(PropertyName = "fb")]
		public int Spins;
		[JsonProperty(PropertyName = "fc")]
		public int NumberOfGames;
		[JsonProperty(PropertyName = "fd")]
		public Dictionary<Int32, DailyChallengeData> dailyChallenges;
		[JsonProperty(PropertyName = "fe")]
		public long DailyChallengesTimeRemaining;
		[JsonProperty(PropertyName = "fg")]
		public int RemainingGiftsToGive;
		[JsonProperty(PropertyName = "fh")]
		public int RemainingAdBoosts;
		[JsonProperty(PropertyName = "fj")]
		public int ConsecutiveLoginCount;
		[JsonProperty(PropertyName = "fk")]
		public int Level;
		[JsonProperty(PropertyName = "fl")]
		public int Experience;
		[JsonProperty(PropertyName = "fm")]
		public LeagueState LeagueState;
		[JsonProperty(PropertyName = "fn")]
		public LeagueRewardMessage LeagueRewards;
		[JsonProperty(PropertyName = "fr")]
		public ConfigOverrideData ConfigOverrideData;
		[JsonProperty(PropertyName = "bc")]
		public List<int> EarnCoins;
		[JsonProperty(PropertyName = "bd")]
		public int TotalVideosSeen;
		[JsonProperty(PropertyName = "be")]
		public int Tier1Purchases;
		[JsonProperty(PropertyName = "bf")]
		public int Tier2Purchases;
		[JsonProperty(PropertyName = "bg")]
		public int Tier3Purchases;
		[JsonProperty(PropertyName = "bh")]
		public int PrestigePurchases;
		
		/// <summary>
		/// Prints only username, code and soft currency, leaving email, ids and the rest of the
		/// profile out of logs.
		/// </summary>
		public override string ToString() {
			return "u: " + Username +
				", t: " + UsernameCode +
				", SoftCurrency: " + SoftCurrency;
		}
	}
}
