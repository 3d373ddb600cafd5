/*
 * Plain holder for the state of one ranked-player list screen: its objects, the minimized entries,
 * full details keyed by string, the highlighted entry, and a callback that requests a player's
 * details. No logic runs here.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class RankedPlayerList
    {
        public GameObject ListObject;
        public List<RankedPlayerMin> RankedPlayersMinimized = new List<RankedPlayerMin>();
        public Dictionary<string, RankedPlayer> RankedPlayerDetails = new Dictionary<string, RankedPlayer>();
        public CanvasGroup CanvasGroup;
        public LeagueMode LeagueMode;
        public string HeaderText;

        public GameObject PreviousHighlightedEntry;
        public RankedPlayerMin PreviousHighlightedRankedPlayer;

        public Action<string> SendPlayerDetailsRequest;
        public ScrollRect ScrollRect;
        public bool SentRequest;
    }
}
