/*
 * Plain data classes that Newtonsoft.Json fills from or writes to JSON using one- or two-letter
 * keys set by JsonProperty. FriendData also holds client-side state with no short key, such as
 * scene objects, invite time and play-session details. LeagueState provides a shared default in
 * the Wood league.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Prestige is read from key "p" and the time it was gained from key "t".
    /// </summary>
    internal class ShipData
    {
        [JsonProperty(PropertyName = "p")] public int Prestige;
        [JsonProperty(PropertyName = "t")] public long GottenAtTimestamp;
    }

    public class FriendData
    {
        // playerId
        [JsonProperty(PropertyName = "p")] public string PlayerId;

        // username
        [JsonProperty(PropertyName = "n")] public string Username;

        // usernameCode
        [JsonProperty(PropertyName = "t")] public int UsernameCode;

        // picture index
        [JsonProperty(PropertyName = "i")] public int Picture;

        // pushable
        [JsonProperty(PropertyName = "u")] public bool Pushable;

        // facebookId
        [JsonProperty(PropertyName = "f")] public long FacebookId;

        // lastOnline
        [JsonProperty(PropertyName = "l")] public long LastOnline;

        /// <summary>
        /// Starts as Offline until code elsewhere assigns another state.
        /// </summary>
        public PlayerState OnlineState = PlayerState.Offline;

        /// <summary>
        /// Scene objects for this friend's request-list, friend-list and invite entries; these
        /// fields have no JsonProperty attribute.
        /// </summary>
        public GameObject friendRequestListEntryObject;
        public GameObject friendListEntryObject;
        public GameObject gameInviteObject;

        public String FriendPlayServerAddress;
        public int FriendPlaySessionId;

        /// <summary>
        /// new DateTime() is DateTime.MinValue, the value held until an invite time is stored.
        /// </summary>
        public DateTime LastInviteSent = new DateTime();

        public override string ToString()
        {
            // Gives "name[id]"; for example Username "Ann" and PlayerId "42" give "Ann[42]", and a
            // null Username gives "[42]".
            return Username + "[" + PlayerId + "]";
        }
    }

    /// <summary>
    /// Each field is nullable, so a null means the JSON gave no value for that key.
    /// </summary>
    internal class ConfigOverrideData
    {
        [JsonProperty(PropertyName = "s")] public float? CustomBaseSpeed;
        [JsonProperty(PropertyName = "t")] public float? CustomTopSpeed;
        [JsonProperty(PropertyName = "td")] public float? CustomTopSpeedDelay;
        [JsonProperty(PropertyName = "c")] public int? CustomBaseCannonChargeTime;
        [JsonProperty(PropertyName = "cd")] public int? CustomExtraCannonChargeTime;
    }

    internal class FriendStateData
    {
        [JsonProperty(PropertyName = "p")] public string PlayerId;
        [JsonProperty(PropertyName = "s")] public PlayerState NewOnlineState;
        [JsonProperty(PropertyName = "g")] public int Progression;
        [JsonProperty(PropertyName = "z")] public int Zone;
    }

    internal class DailyChallengeData
    {
        [JsonProperty(PropertyName = "p")] public int Progression;
        /// <summary>
        /// Key "a" maps to Completed and key "c" maps to Awarded.
        /// </summary>
        [JsonProperty(PropertyName = "a")] public int Completed;
        [JsonProperty(PropertyName = "c")] public int Awarded;
    }

    public class LeagueState
    {
        // league
        [JsonProperty(PropertyName = "l")] public League League;

        // division
        [JsonProperty(PropertyName = "d")] public int Division;

        // placement
        [JsonProperty(PropertyName = "p")] public int Placement;

        // weeklyKey
        [JsonProperty(PropertyName = "w")] public String WeeklyKey;

        public LeagueState(League league)
        {
            League = league;
        }

        /// <summary>
        /// A single shared instance with public writable fields, so a change to it is seen by every
        /// holder.
        /// </summary>
        public static LeagueState NoLeagueYet = new LeagueState(Assets.Scripts.com.syvefen.blackfish.network.entrypoint.League.Wood);
    }

    public class LeaguePrize
    {
        // type
        [JsonProperty(PropertyName = "type")] public String Type;

        // amount
        [JsonProperty(PropertyName = "amount")] public int Amount;

        // item
        [JsonProperty(PropertyName = "itemId")] public int ItemId;

        // notify
        [JsonProperty(PropertyName = "notify")] public bool Notify;
    }
}
