/*
 * Drives a tabbed league screen in a Unity scene: five ranked lists (own league, top 50, friends,
 * hall of fame, prizes), a 3D preview of a selected player's ship and hat, and a stats and
 * name-plate panel. Awake finds every scene object by hierarchy path, loads shared sprites and
 * prefabs, and builds one RankedPlayerList record per tab; Awake must run before OnShow or any tab
 * method, since those read the records. Start subscribes the response handlers to
 * SocialServerInterface data events, but only for an existing user; OnDestroy unsubscribes them.
 * Tab methods and OnShow send list requests, and response handlers rebuild rows from prefabs,
 * cache full player details per list and highlight the server's default selection. Clicking a row
 * shows cached details at once or requests them, and a reply is shown only if it matches the row
 * still highlighted in the active list.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    using com.syvefen.blackfish.config;
    using com.syvefen.blackfish.network.entrypoint;
    using com.syvefen.blackfish.network.entrypoint.message.response.league;
    using com.syvefen.blackfish.utils;

    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.UI;

    using Image = UnityEngine.UI.Image;

    /// <summary>
    /// Owns the league UI for its scene. The prefab and sprite fields are static, so every instance
    /// shares them, while list state, highlights and caches live in the instance fields below.
    /// </summary>
    public class LeagueController : MonoBehaviour
    {
        #region Static Variables

        /// <summary>
        /// Prefabs are static and loaded only while still null, so they are fetched from Resources
        /// once and then shared by all instances and by the static row builders.
        /// </summary>
        private static GameObject _leagueEntryPrefab = null;
        private static GameObject _leagueHeaderEntryPrefab = null;
        private static GameObject _leagueNextHeaderEntryPrefab = null;
        private static GameObject _leaguePrizeEntryPrefab = null;
        /// <summary>
        /// Tab icon sprites come in active and inactive pairs; ChangeButtonState picks one of each
        /// pair depending on whether that tab is selected. Unlike the prefabs, these are reloaded
        /// on every Awake.
        /// </summary>
        private static Sprite _myLeagueSpriteActive = null;
        private static Sprite _myLeagueSpriteInActive = null;
        private static Sprite _friendsSpriteActive = null;
        private static Sprite _friendsSpriteInActive = null;
        private static Sprite _top50SpriteActive = null;
        private static Sprite _top50SpriteInActive = null;
        private static Sprite _prizesSpriteActive = null;
        private static Sprite _prizesSpriteInActive = null;
        /// <summary>
        /// League badge sprites are fetched from StoreConfig by the League value cast to int, and
        /// GetLeagueSprite and SetMyLeagueBadge map a League to one of them.
        /// </summary>
        private static Sprite _leagueBadgeWood = null;
        private static Sprite _leagueBadgeBronze = null;
        private static Sprite _leagueBadgeSilver = null;
        private static Sprite _leagueBadgeGold = null;
        private static Sprite _leagueBadgeDiamond = null;
        private static Sprite _leagueBadgeElite = null;
        private static Sprite _coinSprite = null;
        private static Sprite _shipSprite = null;
        /// <summary>
        /// Tier header badge for the player's own league. OnShow reloads it from the current
        /// league, and the static CreateTierHeaderEntry reads it, so OnShow must run before
        /// my-league rows are built.
        /// </summary>
        private static Sprite _tierSprite = null;

        #endregion

        #region Non-Static Variables

        // Optimization Variables
        private bool _loadFullMainMenu = false;
        /// <summary>
        /// Tier number of the last tier header added to the my-league list. -1 means none yet,
        /// which forces a header before the first row; OnReceiveMyLeagueResponse resets it for each
        /// new list.
        /// </summary>
        private int _myLeagueTierInsert = -1;
        /// <summary>
        /// League value, as int, of the last league header added to the friends list. -1 forces a
        /// header before the first friend; OnReceiveFriendLeagueResponse resets it.
        /// </summary>
        private int _friendLeagueHeaderInsert = -1;

        // UI Transform references
        private Transform _activeButtonParentTransform = null;
        private Transform _inactiveButtonParentTransform = null;
        private CanvasGroup _detailsPanel = null;
        private CanvasGroup _prizesInfoPanel = null;
        private CanvasGroup _playerStatsPanel = null;
        private Transform _myLeagueButton = null;
        private Image _myLeagueButtonIcon = null;
        private Transform _friendsButton = null;
        private Image _friendsButtonIcon = null;
        private Transform _top50Button = null;
        private Image _top50ButtonIcon = null;
        private Transform _prizesButton = null;
        private Image _prizesButtonIcon = null;
        /// <summary>
        /// One record per tab, each holding its row container, scroll and canvas group, header
        /// text, detail-request callback, details cache and highlight state.
        /// </summary>
        private RankedPlayerList _myLeague = null;
        private RankedPlayerList _eliteLeague = null;
        private RankedPlayerList _friendLeague = null;
        private RankedPlayerList _hallOfFame = null;
        private RankedPlayerList _prizes = null;
        /// <summary>
        /// Holds the five tab records in the order Awake adds them;
        /// HideAllLeaguesExceptActiveLeague and GetActiveLeagueList walk it in that order.
        /// </summary>
        private List<RankedPlayerList> _allRankingLists = null;
        private Text _headerTextObject = null;
        private Image _myLeagueCover = null;
        private Image _myLeagueBadge = null;

        /// <summary>
        /// True after a my-league reply without league state, default selection or list. While set,
        /// the "Hide My League" cover is shown on the my-league tab and the league badge stays
        /// hidden.
        /// </summary>
        private bool _showPlayOneGame = false;
        private RectTransform _namePlateGroup = null;
        private Text _namePlateTextObject = null;
        private Text _namePlatePrestigeTextObject = null;
        private Image _namePlateImage = null;
        private Image _namePlateStarImage = null;
        private Image _namePlateStarShineImage = null;
        private MeshRenderer _previewShipRenderer = null;
        private MeshFilter _previewShipMesh = null;
        private MeshRenderer _previewHatRenderer = null;
        private MeshFilter _previewHatMesh = null;
        private Camera _previewShipCamera = null;
        private Button _friendRequestButton = null;

        // Player Stats References
        private Text _gamesValue = null;
        private Text _winsValue = null;
        private Text _killsValue = null;
        private Text _deathsValue = null;
        private Text _avgTrophiesValue = null;
        private Text _topTrophiesValue = null;

        // States
        private LeagueMode _activeLeagueMode = LeagueMode.MyLeague; // assuming starting on my league
        /// <summary>
        /// Record for the active tab. It stays null until the first ShowLeague or
        /// ResetLeagueOverlay call, and the detail-response handlers read its mode and highlighted
        /// player.
        /// </summary>
        private RankedPlayerList _activeLeagueList = null;
        /// <summary>
        /// Seconds left in the league period, taken from the last my-league reply. It is not
        /// counted down locally, so GetLeagueHelpText formats the value as it arrived.
        /// </summary>
        private long _leagueTimeRemaining = 0;
        // we do not have the player ids because the player simply sends it and we dont sent back the id
        // a player can individually send multiple requests to different friends so we have to store it somewhere to show the button or not
        private List<string> alreadySentRequestTo;

        // Prizes details
        private Text _leagueDetails = null;
        private Text _leagueTimeRemainingText = null;

        #endregion

        #region MonoBehavior Functions

        /// <summary>
        /// The shared assets are loaded first because the icon assignments below use the inactive
        /// sprites. Each hierarchy path must exist, because a missing object makes the following
        /// GetComponent or transform access throw.
        /// </summary>
        public void Awake()
        {
            InitializeStaticReferencesIfNull();

            // UI Transform references
            _activeButtonParentTransform = GameObject.Find("Canvas UI/League UI/Background").transform;
            _inactiveButtonParentTransform = GameObject.Find("Canvas UI/League UI/BackgroundDark").transform;
            _detailsPanel = GameObject.Find("Canvas UI/League UI/Details Panel").GetComponent<CanvasGroup>();
            _playerStatsPanel = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats").GetComponent<CanvasGroup>();
            _prizesInfoPanel = GameObject.Find("Canvas UI/League UI/Prizes Details Panel").GetComponent<CanvasGroup>();

            _myLeagueButton = GameObject.Find("Canvas UI/League UI/Background/My League Button").transform;
            _myLeagueButtonIcon = _myLeagueButton.Find("IconImage").GetComponent<Image>();
            _friendsButton = GameObject.Find("Canvas UI/League UI/BackgroundDark/Friends Button").transform;
            _friendsButtonIcon = _friendsButton.Find("IconImage").GetComponent<Image>();
            // Only the friends, top 50 and prizes icons start inactive. The my-league icon keeps
            // whatever sprite the scene gives it until ChangeButtonState sets it.
            _friendsButtonIcon.sprite = _friendsSpriteInActive;

            _top50Button = GameObject.Find("Canvas UI/League UI/BackgroundDark/Top 50 Button").transform;
            _top50ButtonIcon = _top50Button.Find("IconImage").GetComponent<Image>();
            _top50ButtonIcon.sprite = _top50SpriteInActive;

            _prizesButton = GameObject.Find("Canvas UI/League UI/BackgroundDark/Prizes").transform;
            _prizesButtonIcon = _prizesButton.Find("IconImage").GetComponent<Image>();
            _prizesButtonIcon.sprite = _prizesSpriteInActive;
            _leagueDetails = GameObject.Find("Canvas UI/League UI/Prizes Details Panel/LeagueInfo2").GetComponent<Text>();
            _leagueTimeRemainingText = GameObject.Find("Canvas UI/League UI/Prizes Details Panel/TimeRemainingWhite").GetComponent<Text>();

            _headerTextObject = GameObject.Find("Canvas UI/League UI/Header/Text").GetComponent<Text>();

            _previewShipRenderer = GameObject.Find("LeagueShipPreview/PreviewMesh").GetComponent<MeshRenderer>();
            // The ship and hat preview stay hidden until ShowPlayerStats has a player to render.
            _previewShipRenderer.enabled = false;
            _previewShipMesh = GameObject.Find("LeagueShipPreview/PreviewMesh").GetComponent<MeshFilter>();

            _previewHatRenderer = GameObject.Find("LeagueShipPreview/PreviewMesh/Hat").GetComponent<MeshRenderer>();
            _previewHatRenderer.enabled = false;
            _previewHatMesh = GameObject.Find("LeagueShipPreview/PreviewMesh/Hat").GetComponent<MeshFilter>();

            _previewShipCamera = GameObject.Find("LeagueShipPreview/PreviewCamera").GetComponent<Camera>();

            _myLeagueCover = GameObject.Find("Canvas UI/League UI/MyLeagueBackgroundTop").GetComponent<Image>();
            _myLeagueBadge = GameObject.Find("Canvas UI/League UI/MyLeagueBadge").GetComponent<Image>();

            // Name Plate Code
            _namePlateTextObject = GameObject.Find("Canvas UI/League UI/Details Panel/Name Plate/Player Name Text").GetComponent<Text>();
            _namePlatePrestigeTextObject = GameObject.Find("Canvas UI/League UI/Details Panel/Name Plate/Player Star/Player Star Text").GetComponent<Text>();
            _namePlateGroup = GameObject.Find("Canvas UI/League UI/Details Panel/Name Plate").GetComponent<RectTransform>();
            _namePlateImage = GameObject.Find("Canvas UI/League UI/Details Panel/Name Plate").GetComponent<Image>();
            _namePlateStarImage = GameObject.Find("Canvas UI/League UI/Details Panel/Name Plate/Player Star").GetComponent<Image>();
            _namePlateStarShineImage = GameObject.Find("Canvas UI/League UI/Details Panel/Name Plate/Player Star/Shine").GetComponent<Image>();

            // Player Friend Request Code
            _friendRequestButton = GameObject.Find("Canvas UI/League UI/Details Panel/Send Friend Request Button").GetComponent<Button>();
            // The friend request button stays hidden until RefreshFriendRequestButton decides that
            // the shown player can be sent a request.
            _friendRequestButton.gameObject.SetActive(false);

            // Player Stats Code
            _gamesValue = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats/GamesValue").GetComponent<Text>();
            _winsValue = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats/WinsValue").GetComponent<Text>();
            _killsValue = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats/KillsValue").GetComponent<Text>();
            _deathsValue = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats/DeathValue").GetComponent<Text>();
            _avgTrophiesValue = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats/AvgSkullsValue").GetComponent<Text>();
            _topTrophiesValue = GameObject.Find("Canvas UI/League UI/Details Panel/Player Stats/TopSkullsValue").GetComponent<Text>();

            // Leagues
            _loadFullMainMenu = !ApplicationConfig.Singleton().CreateNewUser;
            _allRankingLists = new List<RankedPlayerList>();

            // The my-league header starts empty because OnReceiveMyLeagueResponse sets it to the
            // league name, or to "MY LEAGUE" for an empty reply.
            _myLeague = CreateLeagueListAndAttachListObject(
                "Canvas UI/League UI/Background/MyLeagueScrollRect",
                LeagueMode.MyLeague,
                string.Empty,
                SendPlayerDetailsRequest);

            _allRankingLists.Add(_myLeague);

            _eliteLeague = CreateLeagueListAndAttachListObject(
                "Canvas UI/League UI/Background/EliteLeagueScrollRect",
                LeagueMode.EliteLeague,
                "TOP 50",
                SendElitePlayerDetailsRequest);

            _allRankingLists.Add(_eliteLeague);

            _friendLeague = CreateLeagueListAndAttachListObject(
                "Canvas UI/League UI/Background/FriendLeagueScrollRect",
                LeagueMode.FriendLeague,
                "FRIENDS",
                SendFriendDetailsRequest);

            _allRankingLists.Add(_friendLeague);

            _hallOfFame = CreateLeagueListAndAttachListObject(
                "Canvas UI/League UI/Background/HallOfFameLeagueScrollRect",
                LeagueMode.HallOfFame,
                "HALL OF FAME",
                SendHallOfFamePlayerDetailsRequest);

            _allRankingLists.Add(_hallOfFame);

            // The prizes tab gets no detail callback. Its rows are prize panels built by
            // CreatePrizesEntry, not clickable player rows.
            _prizes = CreateLeagueListAndAttachListObject(
                "Canvas UI/League UI/Background/PrizesScrollRect",
                LeagueMode.Prizes,
                "LEAGUE INFO",
                null);

            _allRankingLists.Add(_prizes);

            // Created here so that the friend request click handler can add to it.
            alreadySentRequestTo = new List<string>();
        }

        /// <summary>
        /// Builds a tab record from one scroll-view path: rows go into its "LayoutRect" child, and
        /// the ScrollRect and CanvasGroup are read from the path's own object. The callback runs
        /// when a row in this list is clicked and when AutoHighlightFirstElement needs details that
        /// are not cached.
        /// </summary>
        private RankedPlayerList CreateLeagueListAndAttachListObject(string listObjectDirectory, LeagueMode leagueMode, string headerText, Action<string> sendPlayerDetailsRequest)
        {
            return new RankedPlayerList()
            {
                ListObject = GameObject.Find(listObjectDirectory + "/LayoutRect"),
                LeagueMode = leagueMode,
                HeaderText = headerText,
                ScrollRect = GameObject.Find(listObjectDirectory).GetComponent<ScrollRect>(),
                CanvasGroup = GameObject.Find(listObjectDirectory).GetComponent<CanvasGroup>(),
                SendPlayerDetailsRequest = sendPlayerDetailsRequest,
            };
        }

        /// <summary>
        /// The null checks apply only to the four prefabs; the sprites are reloaded on every call.
        /// Badge sprites come from StoreConfig keyed by each League value cast to int.
        /// </summary>
        private static void InitializeStaticReferencesIfNull()
        {
            if (_leagueEntryPrefab == null)
            {
                _leagueEntryPrefab = Resources.Load<GameObject>("Prefabs/UI/League/LeagueEntry");
            }

            if (_leagueHeaderEntryPrefab == null)
            {
                _leagueHeaderEntryPrefab = Resources.Load<GameObject>("Prefabs/UI/League/LeagueHeader");
            }

            if (_leagueNextHeaderEntryPrefab == null)
            {
                _leagueNextHeaderEntryPrefab = Resources.Load<GameObject>("Prefabs/UI/League/NextLeagueHeader");
            }

            if (_leaguePrizeEntryPrefab == null)
            {
                _leaguePrizeEntryPrefab = Resources.Load<GameObject>("Prefabs/UI/League/LeaguePrize");
            }

            _myLeagueSpriteActive = Resources.Load<Sprite>("Images/UI/League/icn_league_you");
            _myLeagueSpriteInActive = Resources.Load<Sprite>("Images/UI/League/icn_league_you_inactive");
            _friendsSpriteActive = Resources.Load<Sprite>("Images/UI/League/icn_league_friends");
            _friendsSpriteInActive = Resources.Load<Sprite>("Images/UI/League/icn_league_friends_inactive");
            _top50SpriteActive = Resources.Load<Sprite>("Images/UI/League/icn_league_top50");
            _top50SpriteInActive = Resources.Load<Sprite>("Images/UI/League/icn_league_top50_inactive");
            _prizesSpriteActive = Resources.Load<Sprite>("Images/UI/League/icn_league_rewards");
            _prizesSpriteInActive = Resources.Load<Sprite>("Images/UI/League/icn_league_rewards_inactive");

            var storeConfig = StoreConfig.Singleton();
            _leagueBadgeWood = storeConfig.GetLeagueBadgeSprite((int)League.Wood);
            _leagueBadgeBronze = storeConfig.GetLeagueBadgeSprite((int)League.Bronze);
            _leagueBadgeSilver = storeConfig.GetLeagueBadgeSprite((int)League.Silver);
            _leagueBadgeGold = storeConfig.GetLeagueBadgeSprite((int)League.Gold);
            _leagueBadgeDiamond = storeConfig.GetLeagueBadgeSprite((int)League.Diamond);
            _leagueBadgeElite = storeConfig.GetLeagueBadgeSprite((int)League.Elite);
            _coinSprite = Resources.Load<Sprite>("Images/UI/Common/icn_coins");
            _shipSprite = Resources.Load<Sprite>("Images/UI/Shop/icn_ships");
        }

        /// <summary>
        /// Runs each time the screen is shown. It resets the own, friends and top 50 lists so they
        /// are fetched again, then selects the my-league tab. The hall of fame and prizes lists
        /// keep their rows and caches across showings.
        /// </summary>
        public void OnShow()
        {
            // When the league screen is loaded, always clear the list and re-request
            // This is because the league changes rapidly (not long polling, polling isn't
            // fast enough to show the correct league)
            ClearList(_myLeague);
            _myLeague.SentRequest = false;
            // Emptying the details cache also forces fresh detail requests, because
            // GetCachedPlayer now misses for every player in this list.
            _myLeague.RankedPlayerDetails.Clear();

            ClearList(_friendLeague);
            _friendLeague.SentRequest = false;
            _friendLeague.RankedPlayerDetails.Clear();

            ClearList(_eliteLeague);
            _eliteLeague.SentRequest = false;
            _eliteLeague.RankedPlayerDetails.Clear();

            // set the my league badge up
            League myLeague = League.Wood; // assume we're in wood
            // The name plate is hidden until ShowPlayerStats turns it back on for a selected
            // player.
            if (_namePlateGroup)
            {
                _namePlateGroup.gameObject.SetActive(false);
            }

            // If the social interface or its data is missing, the league falls back to Wood for
            // choosing the tier sprite.
            if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
            {
                myLeague = SocialServerInterface.Singleton().Data().GetMyLeagueState().League;
            }

            // Tier header sprites are named by the League value as int, so every my-league tier
            // header built after this uses the sprite of the player's current league.
            _tierSprite = Resources.Load<Sprite>("Images/UI/League/icn_league_tier_" + (int)myLeague);

            // Start as not showing anything on screen
            if (_previewShipRenderer != null && _myLeague.ListObject.transform.childCount <= 0)
            {
                // ClearList above has already detached every row, so the child count is 0 here
                // whenever the list object exists, and the preview is hidden until a new selection
                // is shown.
                _previewShipRenderer.enabled = false;
                HidePlayOneGameToBePlaced();
            }

            if (_previewHatRenderer != null && _myLeague.ListObject.transform.childCount <= 0)
            {
                _previewHatRenderer.enabled = false;
            }

            // Unlike the check above, SetMyLeagueBadge reads the social data without a null check,
            // so the interface and its data must exist by now.
            SetMyLeagueBadge();

            // Brings back the "play one game" cover if the last my-league reply had nothing to
            // show. The flag is kept from that reply until a valid one clears it.
            if (_showPlayOneGame)
            {
                ShowPlayOneGameToBePlaced();
            }

            // SentRequest was reset at the top of this method, so this branch is the one taken
            // here and a fresh my-league list is always requested.
            if (!_myLeague.SentRequest)
            {
                _myLeague.SentRequest = true;
                SocialServerInterface.Singleton().SendGetMyLeagueMessage();
            }
            else if (_myLeague.PreviousHighlightedRankedPlayer != null)
            {
                RankedPlayer cachedPlayer = GetCachedPlayer(_myLeague, _myLeague.PreviousHighlightedRankedPlayer.PlayerId);
                if (cachedPlayer != null)
                {
                    ShowPlayerStats(cachedPlayer);
                }
            }

            // The mode is switched directly rather than through ShowMyLeague, because ShowMyLeague
            // does nothing when the mode is already MyLeague.
            ShowLeague(LeagueMode.MyLeague);
        }

        private void CreateMyEntry(int position, RankedPlayerMin entryData)
        {
            // Traced through GetTierForPosition for a list of 25 rows: headers I, II, III, IV and
            // V go in before positions 1, 2, 5, 11 and 21.
            int tier = GetTierForPosition(position);
            // A header is only added when the tier changes, so entries must arrive in ascending
            // position order. _myLeagueTierInsert is reset for each new list.
            if (_myLeagueTierInsert != tier)
            {
                _myLeagueTierInsert = tier;
                CreateTierHeaderEntry(position, _myLeague);
            }

            CreateLeagueEntry(position, entryData, _myLeague, SendPlayerDetailsRequest);
        }

        /// <summary>
        /// Top 50 rows have no headers; each row's click goes to SendElitePlayerDetailsRequest.
        /// </summary>
        private void CreateEliteEntry(int position, RankedPlayerMin entryData)
        {
            CreateLeagueEntry(position, entryData, _eliteLeague, SendElitePlayerDetailsRequest);
        }

        /// <summary>
        /// Friends are grouped under one header per league. This works only because
        /// OnReceiveFriendLeagueResponse sorts friends by league first, so each league's rows are
        /// contiguous.
        /// </summary>
        private void CreateFriendEntry(int position, RankedPlayerMin entryData)
        {
            // A friend with no league state is treated as Wood both for grouping and for the
            // header badge.
            if (entryData.LeagueState == null)
            {
                entryData.LeagueState = new LeagueState(League.Wood);
            }

            if ((int)entryData.LeagueState.League != _friendLeagueHeaderInsert)
            {
                _friendLeagueHeaderInsert = (int)entryData.LeagueState.League;
                CreateLeagueHeaderEntry(entryData.LeagueState.League, _friendLeague);
            }

            CreateLeagueEntry(position, entryData, _friendLeague, SendFriendDetailsRequest);
        }

        /// <summary>
        /// Hall of fame rows have no headers; each row's click goes to
        /// SendHallOfFamePlayerDetailsRequest.
        /// </summary>
        private void CreateHallOfFameEntry(int position, RankedPlayerMin entryData)
        {
            CreateLeagueEntry(position, entryData, _hallOfFame, SendHallOfFamePlayerDetailsRequest);
        }

        /// <summary>
        /// Builds one prize panel for a league. Slot i of the name, tier-background and icon arrays
        /// shows prize group i, so the prefab must hold at least as many of each component as the
        /// config returns groups. GetComponentsInChildren also counts a component on the named
        /// child itself.
        /// </summary>
        private void CreatePrizesEntry(League leagueToShowPrizesFor, RankedPlayerList parentList)
        {
            GameObject entry = UnityEngine.Object.Instantiate(_leaguePrizeEntryPrefab);
            int leagueAsInt = (int)leagueToShowPrizesFor;
            Sprite backgroundSprite = Resources.Load<Sprite>("Images/UI/League/icn_league_tier_" + leagueAsInt);
            Image leagueIcon = entry.transform.Find("LeagueBadgeIcon").GetComponent<Image>();
            leagueIcon.sprite = GetLeagueSprite(leagueToShowPrizesFor);

            List<List<LeaguePrize>> prizeData = AwardsConfig.Singleton().GetLeaguePrizes(leagueToShowPrizesFor);
            Text[] prizeNames = entry.transform.Find("PrizeNames").GetComponentsInChildren<Text>();
            Image[] prizeBackgrounds = entry.transform.Find("PrizeTiers").GetComponentsInChildren<Image>();
            Image[] prizeIcons = entry.transform.Find("PrizeIcons").GetComponentsInChildren<Image>();

            for (int i = 0; i < prizeData.Count; i++)
            {
                List<LeaguePrize> prizes = prizeData[i];
                // Only the first prize of each group is displayed, so every group must hold at
                // least one prize.
                LeaguePrize firstPrize = prizes[0];

                // Coin prizes show the amount and ship prizes show the ship's title. Any other
                // type keeps the prefab's icon and text, but still gets the tier background below.
                if (firstPrize.Type.Equals("SOFT_CURRENCY"))
                {
                    prizeIcons[i].sprite = _coinSprite;
                    prizeNames[i].text = string.Empty + firstPrize.Amount;
                }
                else if (firstPrize.Type.Equals("ITEM"))
                {
                    prizeIcons[i].sprite = _shipSprite;
                    prizeNames[i].text = StoreConfig.Singleton().GetShipTitle(firstPrize.ItemId);
                }

                prizeBackgrounds[i].sprite = backgroundSprite;
            }

            entry.transform.SetParent(parentList.ListObject.transform, false);
            entry.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// League header used by the friends list: it shows the league badge and clears the title
        /// text, so the badge alone names the league.
        /// </summary>
        private static void CreateLeagueHeaderEntry(League leagueToAddHeaderFor, RankedPlayerList parentList)
        {
            GameObject leagueHeaderEntry = UnityEngine.Object.Instantiate(_leagueHeaderEntryPrefab);
            Image headerLeagueIconBadge = leagueHeaderEntry.transform.Find("LeagueBadgeIcon").GetComponent<Image>();
            headerLeagueIconBadge.sprite = GetLeagueSprite(leagueToAddHeaderFor);
            Text headerTitleText = headerLeagueIconBadge.transform.Find("League Name Text").GetComponent<Text>();
            headerTitleText.text = string.Empty;
            leagueHeaderEntry.transform.SetParent(parentList.ListObject.transform, false);
            leagueHeaderEntry.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Returns null for any League value not matched below, which leaves the target Image with
        /// no sprite.
        /// </summary>
        private static Sprite GetLeagueSprite(League league)
        {
            if (league == League.Wood)
            {
                return _leagueBadgeWood;
            }
            else if (league == League.Bronze)
            {
                return _leagueBadgeBronze;
            }
            else if (league == League.Silver)
            {
                return _leagueBadgeSilver;
            }
            else if (league == League.Gold)
            {
                return _leagueBadgeGold;
            }
            else if (league == League.Diamond)
            {
                return _leagueBadgeDiamond;
            }
            else if (league == League.Elite)
            {
                return _leagueBadgeElite;
            }

            return null;
        }

        /// <summary>
        /// Maps a 1-based list position to a tier: 1 gives tier 1, 2 to 4 give tier 2, 5 to 10 give
        /// tier 3, 11 to 20 give tier 4, and 21 or more give tier 5. Positions of 0 or below fall
        /// into tier 1.
        /// </summary>
        private static int GetTierForPosition(int position)
        {
            if (position <= 1)
            {
                return 1;
            }
            else if (position <= 4)
            {
                return 2;
            }
            else if (position <= 10)
            {
                return 3;
            }
            else if (position <= 20)
            {
                return 4;
            }
            else
            {
                return 5;
            }
        }

        /// <summary>
        /// Gives the Roman numeral for tiers 1 to 4. Every other value, including 0 or negatives,
        /// gives "V".
        /// </summary>
        private static string GetTierAsText(int tier)
        {
            if (tier == 1)
            {
                return "I";
            }
            else if (tier == 2)
            {
                return "II";
            }
            else if (tier == 3)
            {
                return "III";
            }
            else if (tier == 4)
            {
                return "IV";
            }
            else
            {
                return "V";
            }
        }

        /// <summary>
        /// Tier header for the my-league list. The position picks the numeral, for example position
        /// 7 gives tier 3 and "III", and the badge is the league tier sprite that OnShow loaded.
        /// </summary>
        private static void CreateTierHeaderEntry(int position, RankedPlayerList parentList)
        {
            GameObject leagueHeaderEntry = UnityEngine.Object.Instantiate(_leagueHeaderEntryPrefab);
            string tierAsText = GetTierAsText(GetTierForPosition(position));

            // Set defaults for the league header icon badge and text 
            Image headerLeagueIconBadge = leagueHeaderEntry.transform.Find("LeagueBadgeIcon").GetComponent<Image>();
            Text headerTitleText = headerLeagueIconBadge.transform.Find("League Name Text").GetComponent<Text>();
            headerTitleText.text = tierAsText.ToUpper();
            headerLeagueIconBadge.sprite = _tierSprite;

            leagueHeaderEntry.transform.SetParent(parentList.ListObject.transform, false);
            leagueHeaderEntry.transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Same layout as CreateTierHeaderEntry, but it loads the tier sprite itself when OnShow
        /// has not yet set it. That fallback needs SocialServerInterface and its data to exist.
        /// </summary>
        private static void CreateFriendHeaderEntry(int position, RankedPlayerList parentList)
        {
            GameObject leagueHeaderEntry = UnityEngine.Object.Instantiate(_leagueHeaderEntryPrefab);
            string tierAsText = GetTierAsText(GetTierForPosition(position));

            // Set defaults for the league header icon badge and text 
            Image headerLeagueIconBadge = leagueHeaderEntry.transform.Find("LeagueBadgeIcon").GetComponent<Image>();
            Text headerTitleText = headerLeagueIconBadge.transform.Find("League Name Text").GetComponent<Text>();
            headerTitleText.text = tierAsText.ToUpper();
            if (_tierSprite == null)
            {
                _tierSprite = Resources.Load<Sprite>("Images/UI/League/icn_league_tier_" + (int)SocialServerInterface.Singleton().Data().GetMyLeagueState().League);
            }
            
            headerLeagueIconBadge.sprite = _tierSprite;


            leagueHeaderEntry.transform.SetParent(parentList.ListObject.transform, false);
            leagueHeaderEntry.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// First row of the my-league list, naming the league above the player's own along with how
        /// to reach it. From Diamond the step is shown as reaching the top 50; from every other
        /// league it is shown as the trophy rating that AwardsConfig requires for the next league.
        /// </summary>
        private static void CreateNextLeagueHeaderEntry(League myLeague, RankedPlayerList parentList)
        {
            GameObject entry = UnityEngine.Object.Instantiate(_leagueNextHeaderEntryPrefab);
            League leagueToShowHeaderFor = GetNextLeague(myLeague);
            int nextLeagueRatingRequired = AwardsConfig.Singleton().GetNextLeagueRatingRequired(myLeague);

            string title;
            if (myLeague != League.Diamond)
            {
                // League.ToString gives the enum member name, which the ToUpper call below
                // capitalises along with the rest of the title.
                title = leagueToShowHeaderFor.ToString() + " LEAGUE\nREACH " + nextLeagueRatingRequired + " TROPHIES TO ADVANCE";
            }
            else
            {
                title = leagueToShowHeaderFor.ToString() + " LEAGUE\nBE TOP 50 PLAYER TO ADVANCE";
            }

            Text headerTitleText = entry.transform.Find("League Name Text").GetComponent<Text>();
            headerTitleText.text = title.ToUpper();
            Image headerLeagueIconBadge = entry.transform.Find("LeagueBadgeIcon").GetComponent<Image>();
            headerLeagueIconBadge.sprite = GetLeagueSprite(leagueToShowHeaderFor);
            entry.transform.SetParent(parentList.ListObject.transform, false);
            entry.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Returns the League found one index earlier in the enum's value order. A value of 0 or
        /// below returns the input unchanged, so the lowest value has no league after it.
        /// </summary>
        private static League GetNextLeague(League myLeague)
        {
            int leagueAsInt = (int)myLeague;
            if (leagueAsInt <= 0)
            {
                return myLeague;
            }
            else
            {
                // Enum.GetValues returns members sorted by underlying value, so this indexing
                // assumes the values match their positions in that array.
                League[] leagueValues = (League[])Enum.GetValues(typeof(League));
                return leagueValues[leagueAsInt - 1];
            }
        }

        /// <summary>
        /// Builds one player row with a 1-based position and name, for example "3. NAME", plus the
        /// rating. The player's own row is coloured with ApplicationConfig's orange. The click
        /// handler captures this row and its data, moves the list's highlight onto it, and passes
        /// the player ID to the list's detail callback.
        /// </summary>
        private static void CreateLeagueEntry(int position, RankedPlayerMin entryData, RankedPlayerList parentList, Action<string> OnClickList)
        {
            GameObject leagueEntry = UnityEngine.Object.Instantiate(_leagueEntryPrefab);
            Text playerName = leagueEntry.transform.Find("Player Name Text").GetComponent<Text>();
            playerName.text = position + ". " + entryData.Username.ToUpper();
            Text score = leagueEntry.transform.Find("Score Text").GetComponent<Text>();
            score.text = string.Empty + entryData.Rating; // Set the score to be the # of skulls
            if (entryData.PlayerId.Equals(SocialServerInterface.Singleton().Data().GetPlayerId()))
            {
                playerName.color = ApplicationConfig.BlackfishOrange;
                score.color = ApplicationConfig.BlackfishOrange;
            }

            Button viewButton = leagueEntry.transform.Find("Get League Details Button").GetComponent<Button>();
            // The previous highlight is cleared and the new one stored before the callback runs,
            // because the detail reply handlers show stats only for the player now stored as
            // highlighted.
            viewButton.onClick.AddListener(delegate
            {
                RemoveHighlightEntry(parentList.PreviousHighlightedEntry);
                HighlightEntry(leagueEntry);

                parentList.PreviousHighlightedEntry = leagueEntry;
                parentList.PreviousHighlightedRankedPlayer = entryData;

                OnClickList.Invoke(entryData.PlayerId);
            });

            leagueEntry.transform.SetParent(parentList.ListObject.transform, false);
            leagueEntry.transform.localScale = Vector3.one;
            // Storing the row object on the data lets AutoHighlight find and highlight this row
            // later from the response data alone.
            entryData.ListEntryObject = leagueEntry;
        }

        /// <summary>
        /// Shared click handler for my-league rows. A cached player is shown at once; otherwise a
        /// detail request goes out, and OnReceiveRankingPlayerDetails caches the reply and shows it
        /// if that player is still highlighted.
        /// </summary>
        public void SendPlayerDetailsRequest(string playerId)
        {
            RankedPlayer playerDetails = GetCachedPlayer(_myLeague, playerId);
            SoundPlayer.Play("UI/Toggle");

            if (playerDetails == null)
            {
                SocialServerInterface.Singleton().SendGetPlayerLeagueDetailsMessage(playerId);
            }
            else
            {
                ShowPlayerStats(playerDetails);
            }
        }

        /// <summary>
        /// Same flow as SendPlayerDetailsRequest but checks the top 50 cache. The request message
        /// and its reply handler are the same as for my league, which is why that handler caches
        /// into both lists.
        /// </summary>
        public void SendElitePlayerDetailsRequest(string playerId)
        {
            RankedPlayer playerDetails = GetCachedPlayer(_eliteLeague, playerId);
            SoundPlayer.Play("UI/Toggle");

            if (playerDetails == null)
            {
                SocialServerInterface.Singleton().SendGetPlayerLeagueDetailsMessage(playerId);
            }
            else
            {
                ShowPlayerStats(playerDetails);
            }
        }

        /// <summary>
        /// Same flow for the friends list, but with the friend-specific detail message, whose reply
        /// goes to OnReceiveFriendLeagueDetailsResponse.
        /// </summary>
        public void SendFriendDetailsRequest(string playerId)
        {
            RankedPlayer playerDetails = GetCachedPlayer(_friendLeague, playerId);
            SoundPlayer.Play("UI/Toggle");

            if (playerDetails == null)
            {
                SocialServerInterface.Singleton().SendGetFriendLeagueDetailsMessage(playerId);
            }
            else
            {
                ShowPlayerStats(playerDetails);
            }
        }

        /// <summary>
        /// Same flow for the hall of fame, checked against its own cache and sent with the hall of
        /// fame detail message.
        /// </summary>
        public void SendHallOfFamePlayerDetailsRequest(string playerId)
        {
            RankedPlayer playerDetails = GetCachedPlayer(_hallOfFame, playerId);
            SoundPlayer.Play("UI/Toggle");

            if (playerDetails == null)
            {
                SocialServerInterface.Singleton().SendGetHallOfFameDetails(playerId);
            }
            else
            {
                ShowPlayerStats(playerDetails);
            }
        }

        /// <summary>
        /// Until BindActions runs, the list and detail replies requested by this screen never reach
        /// the handlers here.
        /// </summary>
        public void Start()
        {
            if (_loadFullMainMenu)
            {
                BindActions();
            }
        }

        /// <summary>
        /// Unsubscribing keeps the social data events from calling into this component after it is
        /// destroyed.
        /// </summary>
        public void OnDestroy()
        {
            UnbindActions();
        }

        /// <summary>
        /// Connects each server response event to its handler. Nothing is bound if the interface or
        /// its data is missing at the time of the call.
        /// </summary>
        public void BindActions()
        {
            SocialServerInterface socialServerEntrypoint = SocialServerInterface.Singleton();
            if (socialServerEntrypoint != null && socialServerEntrypoint.Data() != null)
            {
                socialServerEntrypoint.Data().OnReceiveMyLeagueResponse += OnReceiveMyLeagueResponse;
                socialServerEntrypoint.Data().OnReceiveLeagueDetailsResponse += OnReceiveRankingPlayerDetails;
                socialServerEntrypoint.Data().OnReceiveEliteLeagueResponse += OnReceiveEliteLeagueResponse;
                socialServerEntrypoint.Data().OnReceiveFriendLeagueResponse += OnReceiveFriendLeagueResponse;
                socialServerEntrypoint.Data().OnReceiveFriendLeagueDetailsResponse += OnReceiveFriendLeagueDetailsResponse;
                socialServerEntrypoint.Data().OnReceiveHallOfFameResponse += OnReceiveHallOfFameResponse;
                socialServerEntrypoint.Data().OnReceiveHallOfFameDetailsResponse += OnReceiveHallOfFameDetailsResponse;
                socialServerEntrypoint.Data().OnReceiveTopPlayerDetailsResponse += OnReceiveTopPlayerDetailsResponse;
            }
        }

        /// <summary>
        /// Mirrors BindActions one-for-one, so any handler added there must also be removed here.
        /// </summary>
        public void UnbindActions()
        {
            SocialServerInterface socialServerEntrypoint = SocialServerInterface.Singleton();
            if (socialServerEntrypoint != null && socialServerEntrypoint.Data() != null)
            {
                socialServerEntrypoint.Data().OnReceiveMyLeagueResponse -= OnReceiveMyLeagueResponse;
                socialServerEntrypoint.Data().OnReceiveLeagueDetailsResponse -= OnReceiveRankingPlayerDetails;
                socialServerEntrypoint.Data().OnReceiveEliteLeagueResponse -= OnReceiveEliteLeagueResponse;
                socialServerEntrypoint.Data().OnReceiveFriendLeagueResponse -= OnReceiveFriendLeagueResponse;
                socialServerEntrypoint.Data().OnReceiveFriendLeagueDetailsResponse -= OnReceiveFriendLeagueDetailsResponse;
                socialServerEntrypoint.Data().OnReceiveHallOfFameResponse -= OnReceiveHallOfFameResponse;
                socialServerEntrypoint.Data().OnReceiveHallOfFameDetailsResponse -= OnReceiveHallOfFameDetailsResponse;
                socialServerEntrypoint.Data().OnReceiveTopPlayerDetailsResponse -= OnReceiveTopPlayerDetailsResponse;
            }
        }

        public void Update()
        {

        }

        /// <summary>
        /// The badge is refreshed on every call, even when my league is already active. The sound,
        /// request and mode switch happen only when coming from another tab.
        /// </summary>
        public void ShowMyLeague()
        {
            SetMyLeagueBadge();
            if (_activeLeagueMode != LeagueMode.MyLeague)
            {
                SoundPlayer.Play("UI/Button");

                if (_showPlayOneGame)
                {
                    ShowPlayOneGameToBePlaced();
                }
                // SentRequest stays true after the first request, so later visits reuse the built
                // rows and show the cached details of the highlighted player instead of requesting
                // again.
                if (!_myLeague.SentRequest)
                {
                    _myLeague.SentRequest = true;
                    SocialServerInterface.Singleton().SendGetMyLeagueMessage();
                }
                else if (_myLeague.PreviousHighlightedRankedPlayer != null)
                {
                    RankedPlayer cachedPlayer = GetCachedPlayer(_myLeague, _myLeague.PreviousHighlightedRankedPlayer.PlayerId);
                    if (cachedPlayer != null)
                    {
                        ShowPlayerStats(cachedPlayer);
                    }
                }

                ShowLeague(LeagueMode.MyLeague);
            }
        }

        /// <summary>
        /// Switching to top 50 hides the "play one game" cover, which belongs only to the my-league
        /// tab. The list is requested once per showing, since OnShow resets its SentRequest.
        /// </summary>
        public void ShowEliteLeague()
        {
            if (_activeLeagueMode != LeagueMode.EliteLeague)
            {
                SoundPlayer.Play("UI/Button");

                HidePlayOneGameToBePlaced();
                if (!_eliteLeague.SentRequest)
                {
                    _eliteLeague.SentRequest = true;
                    SocialServerInterface.Singleton().SendGetEliteLeagueMessage();
                }
                else if (_eliteLeague.PreviousHighlightedRankedPlayer != null)
                {
                    RankedPlayer cachedPlayer = GetCachedPlayer(_eliteLeague, _eliteLeague.PreviousHighlightedRankedPlayer.PlayerId);
                    if (cachedPlayer != null)
                    {
                        ShowPlayerStats(cachedPlayer);
                    }
                }

                ShowLeague(LeagueMode.EliteLeague);
            }
        }

        /// <summary>
        /// Unlike the other tabs, the click sound plays even when the friends tab is already
        /// active.
        /// </summary>
        public void ShowFriendLeague()
        {
            SoundPlayer.Play("UI/Button");

            if (_activeLeagueMode != LeagueMode.FriendLeague)
            {
                HidePlayOneGameToBePlaced();
                if (!_friendLeague.SentRequest)
                {
                    _friendLeague.SentRequest = true;
                    SocialServerInterface.Singleton().SendGetFriendLeagueMessage();
                }
                else if (_friendLeague.PreviousHighlightedRankedPlayer != null)
                {
                    RankedPlayer cachedPlayer = GetCachedPlayer(_friendLeague, _friendLeague.PreviousHighlightedRankedPlayer.PlayerId);
                    if (cachedPlayer != null)
                    {
                        ShowPlayerStats(cachedPlayer);
                    }
                }

                ShowLeague(LeagueMode.FriendLeague);
            }
        }

        /// <summary>
        /// Requested on first visit only. OnShow does not reset this list, so its SentRequest stays
        /// true for the rest of this component's lifetime.
        /// </summary>
        public void ShowHallOfFame()
        {
            if (_activeLeagueMode != LeagueMode.HallOfFame)
            {
                SoundPlayer.Play("UI/Button");

                HidePlayOneGameToBePlaced();
                if (!_hallOfFame.SentRequest)
                {
                    _hallOfFame.SentRequest = true;
                    SocialServerInterface.Singleton().SendGetHallOfFame();
                }
                else if (_hallOfFame.PreviousHighlightedRankedPlayer != null)
                {
                    RankedPlayer cachedPlayer = GetCachedPlayer(_hallOfFame, _hallOfFame.PreviousHighlightedRankedPlayer.PlayerId);
                    if (cachedPlayer != null)
                    {
                        ShowPlayerStats(cachedPlayer);
                    }
                }

                ShowLeague(LeagueMode.HallOfFame);
            }
        }

        /// <summary>
        /// Prize panels are built only when the prizes list is empty, and OnShow never clears it,
        /// so they are built once. The order runs from Elite down to Bronze, and Wood gets no
        /// panel. The top-player request is sent once, and its reply is shown through
        /// OnReceiveTopPlayerDetailsResponse.
        /// </summary>
        public void ShowPrizes()
        {
            if (_activeLeagueMode != LeagueMode.Prizes)
            {
                SoundPlayer.Play("UI/Button");

                _leagueDetails.enabled = true;

                _leagueTimeRemainingText.text = GetLeagueHelpText();

                HidePlayOneGameToBePlaced();
                if (_prizes.ListObject.transform.childCount <= 0)
                {
                    CreatePrizesEntry(League.Elite, _prizes);
                    CreatePrizesEntry(League.Diamond, _prizes);
                    CreatePrizesEntry(League.Gold, _prizes);
                    CreatePrizesEntry(League.Silver, _prizes);
                    CreatePrizesEntry(League.Bronze, _prizes);
                }

                if (!_prizes.SentRequest)
                {
                    _prizes.SentRequest = true;
                    SocialServerInterface.Singleton().SendGetTopPlayerMessage();
                }
                else if (_prizes.PreviousHighlightedRankedPlayer != null)
                {
                    RankedPlayer cachedPlayer = GetCachedPlayer(_prizes, _prizes.PreviousHighlightedRankedPlayer.PlayerId);
                    if (cachedPlayer != null)
                    {
                        ShowPlayerStats(cachedPlayer);
                    }
                }

                ShowLeague(LeagueMode.Prizes);
            }
        }

        /// <summary>
        /// The old tab's button is reset before the mode changes, because ChangeButtonState acts on
        /// the mode it is given. The active record is then looked up for the detail handlers, and
        /// the prizes tab swaps the player stats panel for the prize info panel.
        /// </summary>
        private void ShowLeague(LeagueMode newLeague)
        {
            ChangeButtonState(_activeLeagueMode, false);
            _activeLeagueMode = newLeague;
            HideAllLeaguesExceptActiveLeague();
            _activeLeagueList = GetActiveLeagueList();
            ChangeButtonState(_activeLeagueMode, true);
            ShowTopCoverAndBadgeIfMyLeague();

            if (_activeLeagueMode == LeagueMode.Prizes)
            {
                CanvasGroupUtils.ShowCanvasGroup(_detailsPanel);
                CanvasGroupUtils.ShowCanvasGroup(_prizesInfoPanel);
                CanvasGroupUtils.HideCanvasGroup(_playerStatsPanel);
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(_detailsPanel);
                CanvasGroupUtils.HideCanvasGroup(_prizesInfoPanel);
                CanvasGroupUtils.ShowCanvasGroup(_playerStatsPanel);
            }
        }

        /// <summary>
        /// The my-league cover follows the active tab. While the "play one game" state is set, the
        /// badge stays hidden even on my league.
        /// </summary>
        private void ShowTopCoverAndBadgeIfMyLeague()
        {
            if (_showPlayOneGame)
            {
                _myLeagueCover.enabled = (_activeLeagueMode == LeagueMode.MyLeague);
                _myLeagueBadge.enabled = false;
                return;
            }

            _myLeagueCover.enabled = (_activeLeagueMode == LeagueMode.MyLeague);
            _myLeagueBadge.enabled = (_activeLeagueMode == LeagueMode.MyLeague);
        }

        /// <summary>
        /// Reads the player's current league from the social data, which must be present, and
        /// leaves the badge sprite unchanged for any League value not listed.
        /// </summary>
        private void SetMyLeagueBadge()
        {
            League myLeague = SocialServerInterface.Singleton().Data().GetMyLeagueState().League;
            if (myLeague == League.Wood)
            {
                _myLeagueBadge.sprite = _leagueBadgeWood;
            }
            else if (myLeague == League.Bronze)
            {
                _myLeagueBadge.sprite = _leagueBadgeBronze;
            }
            else if (myLeague == League.Silver)
            {
                _myLeagueBadge.sprite = _leagueBadgeSilver;
            }
            else if (myLeague == League.Gold)
            {
                _myLeagueBadge.sprite = _leagueBadgeGold;
            }
            else if (myLeague == League.Diamond)
            {
                _myLeagueBadge.sprite = _leagueBadgeDiamond;
            }
            else if (myLeague == League.Elite)
            {
                _myLeagueBadge.sprite = _leagueBadgeElite;
            }
        }

        /// <summary>
        /// Moves a tab's button under the active or inactive background and swaps its icon to
        /// match. HallOfFame has no branch, so its mode changes no button.
        /// </summary>
        private void ChangeButtonState(LeagueMode league, bool highlighted)
        {
            Transform targetParent = highlighted ? _activeButtonParentTransform : _inactiveButtonParentTransform;
            if (league == LeagueMode.MyLeague)
            {
                _myLeagueButton.SetParent(targetParent);
                _myLeagueButtonIcon.sprite = highlighted ? _myLeagueSpriteActive : _myLeagueSpriteInActive;
            }
            else if (league == LeagueMode.FriendLeague)
            {
                _friendsButton.SetParent(targetParent);
                _friendsButtonIcon.sprite = highlighted ? _friendsSpriteActive : _friendsSpriteInActive;
            }
            else if (league == LeagueMode.EliteLeague)
            {
                _top50Button.SetParent(targetParent);
                _top50ButtonIcon.sprite = highlighted ? _top50SpriteActive : _top50SpriteInActive;
            }
            else if (league == LeagueMode.Prizes)
            {
                _prizesButton.SetParent(targetParent);
                _prizesButtonIcon.sprite = highlighted ? _prizesSpriteActive : _prizesSpriteInActive;
            }
        }

        /// <summary>
        /// Shows only the active tab's canvas group, sets the header text from that tab's record,
        /// and sets every button's state, so no earlier ChangeButtonState call is needed for
        /// correctness.
        /// </summary>
        private void HideAllLeaguesExceptActiveLeague()
        {
            for (int i = 0; i < _allRankingLists.Count; i++)
            {
                if (_allRankingLists[i].LeagueMode != _activeLeagueMode)
                {
                    ChangeButtonState(_allRankingLists[i].LeagueMode, false);
                    CanvasGroupUtils.HideCanvasGroup(_allRankingLists[i].CanvasGroup);
                }
                else
                {
                    CanvasGroupUtils.ShowCanvasGroup(_allRankingLists[i].CanvasGroup);
                    _headerTextObject.text = _allRankingLists[i].HeaderText.ToUpper();
                    ChangeButtonState(_allRankingLists[i].LeagueMode, true);
                }
            }
        }

        /// <summary>
        /// Returns the first record whose mode matches the active mode, or null if none does.
        /// </summary>
        private RankedPlayerList GetActiveLeagueList()
        {
            for (int i = 0; i < _allRankingLists.Count; i++)
            {
                if (_allRankingLists[i].LeagueMode == _activeLeagueMode)
                {
                    return _allRankingLists[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Resets the tabs and header to my league without sending requests or touching the details
        /// and prizes panels.
        /// </summary>
        public void ResetLeagueOverlay()
        {
            _activeLeagueMode = LeagueMode.MyLeague; // we assume after the end panel show the default active list is my league
            HideAllLeaguesExceptActiveLeague();
            _activeLeagueList = GetActiveLeagueList();
        }

        /// <summary>
        /// The row's root must carry an Image; its colour is the only thing that marks a selection.
        /// A null row, such as when there was no previous selection, is ignored.
        /// </summary>
        private static void HighlightEntry(GameObject entry)
        {
            if (entry == null)
            {
                return;
            }
            Color entryColor = ApplicationConfig.LightGrey;
            entry.GetComponent<Image>().color = entryColor;
        }

        private static void RemoveHighlightEntry(GameObject entry)
        {
            if (entry == null)
            {
                return;
            }
            Color entryColor = Color.white;
            entry.GetComponent<Image>().color = entryColor;
        }

        /// <summary>
        /// Returns null for a null ID, since a Dictionary lookup with a null key throws, and also
        /// returns null on a cache miss, which tells callers to send a detail request.
        /// </summary>
        private RankedPlayer GetCachedPlayer(RankedPlayerList list, string playerId)
        {
            if (playerId == null)
            {
                return null;
            }

            RankedPlayer playerDetails;
            list.RankedPlayerDetails.TryGetValue(playerId, out playerDetails);
            return playerDetails;
        }

        /// <summary>
        /// The first details stored for an ID are kept; later replies for the same player don't
        /// replace them until OnShow clears the cache.
        /// </summary>
        private void CachePlayerDetails(RankedPlayerList list, RankedPlayer player)
        {
            if (!list.RankedPlayerDetails.ContainsKey(player.PlayerIdString))
            {
                list.RankedPlayerDetails[player.PlayerIdString] = player;
            }
        }

        /// <summary>
        /// Acts only in the main menu scene and only when this object has a "Hide My League" child.
        /// After hiding the cover, it restores the badge on the my-league tab unless the "play one
        /// game" state is set.
        /// </summary>
        private void HidePlayOneGameToBePlaced()
        {
            if (Application.loadedLevel != MenuScenes.MAIN_MENU)
            {
                return;
            }

            Transform hideMyLeagueCover = transform.Find("Hide My League");
            if (!hideMyLeagueCover)
            {
                return;
            }

            CanvasGroup canvasGroup = hideMyLeagueCover.GetComponent<CanvasGroup>();
            CanvasGroupUtils.HideCanvasGroup(canvasGroup);

            if (_myLeagueBadge != null && _activeLeagueMode == LeagueMode.MyLeague)
            {
                if (!_showPlayOneGame)
                {
                    _myLeagueBadge.enabled = true;
                }
            }
        }

        /// <summary>
        /// Unlike the hide path, there is no scene or null check here, so the "Hide My League"
        /// child must exist whenever this is called.
        /// </summary>
        private void ShowPlayOneGameToBePlaced()
        {
            CanvasGroup canvasGroup = transform.Find("Hide My League").GetComponent<CanvasGroup>();
            CanvasGroupUtils.ShowCanvasGroup(canvasGroup);
            if (_myLeagueBadge != null)
            {
                _myLeagueBadge.enabled = false;
            }
        }

        /// <summary>
        /// Adding and then subtracting the same span gives back _leagueTimeRemaining seconds as a
        /// TimeSpan. For example, 93784 seconds formats as "1D 2H 3M". Any positive value under a
        /// minute still passes the TotalMinutes check and shows "0D 0H 0M", and leftover seconds
        /// are dropped.
        /// </summary>
        private string GetLeagueHelpText()
        {
            if (_leagueTimeRemaining > 0)
            {
                DateTime currentDate = DateTime.UtcNow;
                DateTime endDate = currentDate.AddSeconds(_leagueTimeRemaining);
                TimeSpan difference = (endDate - currentDate);
                if (difference.TotalMinutes > 0)
                {
                    return difference.Days + "D " + difference.Hours + "H " + difference.Minutes + "M";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the my-league list from a reply. A reply missing its league state, default
        /// selection or list switches to the "play one game" state with a generic header. Otherwise
        /// it writes the league header, adds the next-league row, adds tiered player rows in server
        /// order, and highlights the server's default selection.
        /// </summary>
        private void OnReceiveMyLeagueResponse(LeagueResponse leagueResponse)
        {
            ClearList(_myLeague);
            _myLeagueTierInsert = -1;

            // Stored before the validity check, so even an empty reply updates the time shown on
            // the prizes tab.
            _leagueTimeRemaining = leagueResponse.TimeRemaining;

            if (leagueResponse.LeagueState == null || leagueResponse.DefaultSelection == null || leagueResponse.List == null)
            {
                _showPlayOneGame = true;
                if (_activeLeagueMode == LeagueMode.MyLeague)
                {
                    ShowPlayOneGameToBePlaced();
                }

                _myLeague.HeaderText = "MY LEAGUE";
                if (_activeLeagueMode == LeagueMode.MyLeague)
                {
                    _headerTextObject.text = _myLeague.HeaderText.ToString().ToUpper();
                }

                Debug.LogWarning("The incoming list has invalid arguments, assuming there is nothing to show: "
                    + leagueResponse.LeagueState + " " + leagueResponse.DefaultSelection + " " + leagueResponse.List);
                return;
            }

            _showPlayOneGame = false;
            HidePlayOneGameToBePlaced();

            _myLeague.HeaderText = leagueResponse.LeagueState.League.ToString().ToUpper() + " LEAGUE";
            if (_activeLeagueMode == LeagueMode.MyLeague)
            {
                _headerTextObject.text = _myLeague.HeaderText.ToUpper();
            }

            // Caching the default selection means AutoHighlight can show its stats without another
            // request.
            CachePlayerDetails(_myLeague, leagueResponse.DefaultSelection);
            List<RankedPlayerMin> rankedPlayers = leagueResponse.List;
            RankedPlayerMin matchingPlayer = null;

            // Kept so that AutoHighlightFirstElement can find the first row of this list.
            _myLeague.RankedPlayersMinimized = rankedPlayers;

            // create the next league entry at the beginning
            if (leagueResponse.LeagueState.League != League.Elite)
            {
                CreateNextLeagueHeaderEntry(leagueResponse.LeagueState.League, _myLeague);
            }

            for (int i = 0; i < rankedPlayers.Count; i++)
            {
                // Positions are 1-based, and CreateMyEntry relies on them rising by one for its
                // tier headers.
                CreateMyEntry(i + 1, rankedPlayers[i]);
                // If the default selection is not in the list, matchingPlayer stays null and
                // AutoHighlight changes nothing.
                if (rankedPlayers[i].PlayerId.Equals(leagueResponse.DefaultSelection.PlayerIdString))
                {
                    matchingPlayer = rankedPlayers[i];
                }
            }

            AutoHighlight(LeagueMode.MyLeague, _myLeague, matchingPlayer, leagueResponse.DefaultSelection);
        }

        /// <summary>
        /// Detail replies for my-league and top 50 clicks share this message, so each reply is
        /// cached in both lists. The stats are shown only when the active tab is one of those two
        /// and the reply is for its highlighted player, so a reply to an older click is cached but
        /// not displayed.
        /// </summary>
        private void OnReceiveRankingPlayerDetails(RankedPlayer details)
        {
            CachePlayerDetails(_myLeague, details);
            CachePlayerDetails(_eliteLeague, details);

            // Show player rankings based on active population
            if (_activeLeagueList.LeagueMode == LeagueMode.MyLeague || _activeLeagueList.LeagueMode == LeagueMode.EliteLeague)
            {
                if (_activeLeagueList.PreviousHighlightedRankedPlayer != null &&
                    details.PlayerIdString.Equals(_activeLeagueList.PreviousHighlightedRankedPlayer.PlayerId))
                {
                    ShowPlayerStats(details);
                }
            }
        }

        /// <summary>
        /// Rebuilds the top 50 list from the reply in server order, without headers. The old rows
        /// are cleared only after the reply passes the check above, so an empty reply leaves the
        /// previous rows on screen.
        /// </summary>
        private void OnReceiveEliteLeagueResponse(LeagueResponse leagueResponse)
        {
            // As in the friend handler, a reply without a list or default selection shows nothing.
            if (leagueResponse.DefaultSelection == null || leagueResponse.List == null)
            {
                return;
            }
            List<RankedPlayerMin> rankedPlayers = leagueResponse.List;
            ClearList(_eliteLeague);

            CachePlayerDetails(_eliteLeague, leagueResponse.DefaultSelection);

            _eliteLeague.RankedPlayersMinimized = rankedPlayers;

            RankedPlayerMin matchingPlayer = null;

            for (int i = 0; i < rankedPlayers.Count; i++)
            {
                CreateEliteEntry(i + 1, rankedPlayers[i]);
                if (rankedPlayers[i].PlayerId.Equals(leagueResponse.DefaultSelection.PlayerIdString))
                {
                    matchingPlayer = rankedPlayers[i];
                }
            }

            AutoHighlight(LeagueMode.EliteLeague, _eliteLeague, matchingPlayer, leagueResponse.DefaultSelection);
        }

        /// <summary>
        /// Rebuilds the friends list: missing league states become Wood, friends are sorted and
        /// grouped under league headers, and the server's default selection is highlighted.
        /// </summary>
        private void OnReceiveFriendLeagueResponse(LeagueResponse leagueResponse)
        {
            if (leagueResponse.DefaultSelection == null || leagueResponse.List == null)
            {
                Debug.LogWarning("The incoming list has invalid arguments, assuming there is nothing to show: "
                    + leagueResponse.DefaultSelection + " " + leagueResponse.List);
                return;
            }
            // Resetting the league tracker makes the first friend get a header again.
            _friendLeagueHeaderInsert = -1;
            List<RankedPlayerMin> rankedPlayers = leagueResponse.List;
            rankedPlayers.ForEach(x => x.LeagueState = x.LeagueState ?? new LeagueState(League.Wood));
            // Different leagues sort by ascending League value, and within a league by descending
            // rating, so for example two Gold friends rated 700 and 500 appear in that order. The
            // sort changes the reply's own list in place.
            rankedPlayers.Sort(delegate (RankedPlayerMin x, RankedPlayerMin y) {
                if (x.LeagueState.League == y.LeagueState.League)
                {
                    return y.Rating - x.Rating;
                }
                return (int)x.LeagueState.League - (int)y.LeagueState.League;
            });
            CachePlayerDetails(_friendLeague, leagueResponse.DefaultSelection);
            ClearList(_friendLeague);
            RankedPlayerMin matchingPlayer = null;
            for (int i = 0; i < rankedPlayers.Count; i++)
            {
                CreateFriendEntry(i + 1, rankedPlayers[i]);
                if (rankedPlayers[i].PlayerId.Equals(leagueResponse.DefaultSelection.PlayerIdString))
                {
                    matchingPlayer = rankedPlayers[i];
                }
            }

            AutoHighlight(LeagueMode.FriendLeague, _friendLeague, matchingPlayer, leagueResponse.DefaultSelection);
        }

        /// <summary>
        /// Caches a friend's details and shows them only if the friends tab is active and this
        /// friend is the highlighted one.
        /// </summary>
        private void OnReceiveFriendLeagueDetailsResponse(RankedPlayer details)
        {
            CachePlayerDetails(_friendLeague, details);

            if (_activeLeagueList.LeagueMode == LeagueMode.FriendLeague && _activeLeagueList.PreviousHighlightedRankedPlayer != null)
            {
                if (details.PlayerIdString.Equals(_activeLeagueList.PreviousHighlightedRankedPlayer.PlayerId))
                {
                    ShowPlayerStats(details);
                }
            }
        }

        private void OnReceiveHallOfFameResponse(LeagueResponse leagueResponse)
        {
        }

        /// <summary>
        /// Moves the list's highlight to the given row even when its tab is not active, so a later
        /// visit to that tab can show the cached stats. It returns true only when the stats were
        /// shown now because the tab is active; a null entry changes nothing and returns false.
        /// </summary>
        private bool AutoHighlight(LeagueMode modeToMatch, RankedPlayerList list, RankedPlayerMin entryToSetActive, RankedPlayer statsToShow)
        {
            if (entryToSetActive != null)
            {
                RemoveHighlightEntry(list.PreviousHighlightedEntry);
                HighlightEntry(entryToSetActive.ListEntryObject);
                list.PreviousHighlightedEntry = entryToSetActive.ListEntryObject;
                list.PreviousHighlightedRankedPlayer = entryToSetActive;
                
                if (modeToMatch == _activeLeagueMode)
                {
                    ShowPlayerStats(statsToShow);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Highlights the first row of a list's last reply. If the tab is active it shows the
        /// cached stats, or else asks for them through the list's detail callback, which is null
        /// for the prizes list.
        /// </summary>
        private void AutoHighlightFirstElement(LeagueMode modeToMatch, RankedPlayerList list)
        {
            List<RankedPlayerMin> rankedPlayers = list.RankedPlayersMinimized;
            if (rankedPlayers == null || rankedPlayers.Count <= 0)
            {
                Debug.LogWarning("Empty list to auto highlight first value " + list.LeagueMode);
                return;
            }
            RankedPlayerMin entryToSetActive = rankedPlayers[0];

            if (entryToSetActive != null)
            {
                RemoveHighlightEntry(list.PreviousHighlightedEntry);
                HighlightEntry(entryToSetActive.ListEntryObject);
                list.PreviousHighlightedEntry = entryToSetActive.ListEntryObject;
                list.PreviousHighlightedRankedPlayer = entryToSetActive;

                if (modeToMatch == _activeLeagueMode)
                {
                    RankedPlayer cachedPlayer = GetCachedPlayer(list, entryToSetActive.PlayerId);
                    if (cachedPlayer != null)
                    {
                        ShowPlayerStats(cachedPlayer);
                    }
                    else
                    {
                        list.SendPlayerDetailsRequest.Invoke(entryToSetActive.PlayerId);
                    }
                }
            }
        }

        private void OnReceiveHallOfFameDetailsResponse(RankedPlayer details)
        {
        }

        /// <summary>
        /// Caches a top player's details in the my-league, top 50 and prizes lists. It also marks
        /// that player as the prizes list's highlighted player, which lets ShowPrizes show the
        /// cached stats on later visits. The stats are displayed now only on the prizes tab.
        /// </summary>
        private void OnReceiveTopPlayerDetailsResponse(RankedPlayer details)
        {
            CachePlayerDetails(_myLeague, details);
            CachePlayerDetails(_eliteLeague, details);
            CachePlayerDetails(_prizes, details);

            // RankedPlayerMin.Convert builds the summary form that the highlight fields hold from
            // the full details.
            _prizes.PreviousHighlightedRankedPlayer = RankedPlayerMin.Convert(details);

            if (_activeLeagueList.LeagueMode == LeagueMode.Prizes)
            {
                ShowPlayerStats(details);
            }
        }

        /// <summary>
        /// Renders a player's active ship, and hat when its ID is above 0, in the preview. It
        /// positions the preview camera per ship, picks the name plate and star sprites from ship
        /// tier and prestige, and fills the stats panel, finishing with the friend request button
        /// state.
        /// </summary>
        private void ShowPlayerStats(RankedPlayer details)
        {
            if (_namePlateGroup)
            {
                if (!_namePlateGroup.gameObject.activeSelf)
                {
                    _namePlateGroup.gameObject.SetActive(true);
                }
            }

            // If an idle wave spawner is in the scene, the preview ship's parent is passed to it
            // as the boat to animate.
            GameObject idleWaveSpawner = GameObject.Find("Idle Wave Spawner");
            if (idleWaveSpawner)
            {
                List<GameObject> boatsToAnimate = new List<GameObject>();
                boatsToAnimate.Add(_previewShipMesh.transform.parent.gameObject);

                idleWaveSpawner.GetComponent<IdleWaveSpawner>().SetBoatsToIdleWave(boatsToAnimate);
            }

            // Render the player's selected object
            StoreConfig storeReference = StoreConfig.Singleton();
            _previewShipMesh.mesh = storeReference.GetMeshForShipId(details.ActiveShipId);
            _previewShipRenderer.enabled = true;

            _previewHatRenderer.enabled = (details.ActiveHatId > 0);
            if (details.ActiveHatId > 0)
            {
                _previewHatMesh.mesh = storeReference.GetMeshForHatId(details.ActiveHatId);
                _previewHatMesh.transform.localPosition = storeReference.GetShipHatPosition(details.ActiveShipId);
            }

            Vector3 shipCameraOffset = storeReference.GetShipCameraOffset(details.ActiveShipId);
            _previewShipCamera.transform.localPosition = ApplicationConfig.MainMenuPreviewCameraPosition + shipCameraOffset;

            // update name plate image
            _namePlateImage.enabled = true;
            if (_namePlateImage.enabled)
            {
                int shipTier = storeReference.GetShipTier(details.ActiveShipId);
                // Prestige is stored from 0, so a stored prestige of 0 picks plate level 1 and is
                // shown as "1" below.
                int prestigeLevel = details.ActiveShipPrestige + 1; // increase by one because zero indexed
                _namePlateImage.sprite = ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(shipTier, prestigeLevel);
            }
            _namePlateStarImage.enabled = true;
            _namePlateStarShineImage.enabled = _namePlateStarImage.enabled;
            if (_namePlateStarImage.enabled)
            {
                int shipTier = storeReference.GetShipTier(details.ActiveShipId);
                int prestigeLevel = details.ActiveShipPrestige + 1; // increase by one because zero indexed
                _namePlateStarImage.sprite = ShipPlateHelper.Singleton().GetStarSpriteBasedOnTierAndPrestige(shipTier, prestigeLevel);
            }

            _namePlateTextObject.text = details.Username.ToUpper();
            _namePlatePrestigeTextObject.text = string.Empty + (details.ActiveShipPrestige + 1); // increase by one because zero indexed
            _namePlatePrestigeTextObject.enabled = true;

            _gamesValue.text = string.Empty + details.NumberOfGames;
            // WinRate is used as a fraction, so for example 0.4567 becomes 45.67, rounds to one
            // decimal and shows as "45.7%".
            _winsValue.text = Math.Round((details.WinRate * 100), 1) + "%";
            _killsValue.text = string.Empty + details.Kills;
            _deathsValue.text = string.Empty + details.Deaths;
            // The average-trophies text shows HighestPrestige and the top-trophies text shows
            // NumberOfShips.
            _avgTrophiesValue.text = string.Empty + details.HighestPrestige;
            _topTrophiesValue.text = string.Empty + details.NumberOfShips;

            
            RefreshFriendRequestButton(details);
        }

        /// <summary>
        /// The button is hidden first and shown again only on the my-league tab, and only for a
        /// player who is not the local player, not already a friend and not already sent a request
        /// from this screen.
        /// </summary>
        private void RefreshFriendRequestButton(RankedPlayer details)
        {
            _friendRequestButton.gameObject.SetActive(false);

            // Only show in my league
            if (_activeLeagueMode != LeagueMode.MyLeague)
            {
                return;
            }

            string playerId = details.PlayerIdString;
            SocialServerInterface entrypoint = SocialServerInterface.Singleton();
            if (playerId != null && entrypoint != null && entrypoint.Data() != null)
            {
                bool isMe = playerId.Equals(entrypoint.Data().GetPlayerId());
                bool isAlreadyAFriend = entrypoint.Data().IsAlreadyFriendWith(playerId);
                bool sentRequestToAlready = alreadySentRequestTo != null && alreadySentRequestTo.Contains(playerId);

                // Show if not  itself and not already friends
                if (!isMe && !isAlreadyAFriend && !sentRequestToAlready)
                {
                    _friendRequestButton.gameObject.SetActive(true);
                    // Listeners are removed before adding, because this runs on every stats
                    // display; without it, clicks would also send requests to players shown
                    // earlier.
                    _friendRequestButton.onClick.RemoveAllListeners();
                    _friendRequestButton.onClick.AddListener(delegate ()
                    {
                        // Recording the ID before sending keeps the button hidden for this player
                        // when their stats are shown again.
                        alreadySentRequestTo.Add(playerId);
                        entrypoint.SendFriendRequestMessage(playerId, false);
                        _friendRequestButton.gameObject.SetActive(false);
                    });
                }
            }
        }

        /// <summary>
        /// Empties a list's row container. A null record or list object, or a list with no rows, is
        /// left alone.
        /// </summary>
        private void ClearList(RankedPlayerList listToClear)
        {
            if (listToClear == null || listToClear.ListObject == null)
            {
                return;
            }

            Transform parentTransform = listToClear.ListObject.transform;
            int numChildren = parentTransform.childCount;
            if (numChildren <= 0)
            {
                return;
            }

            // Children are gathered before detaching because DetachChildren empties the index that
            // GetChild reads.
            List<GameObject> children = new List<GameObject>();
            for (int i = numChildren - 1; i >= 0; i--)
            {
                children.Add(parentTransform.GetChild(i).gameObject);
            }
            // Destroy takes effect only at the end of the frame, so detaching first drops the
            // child count to 0 at once. New rows added this frame then don't mix with old ones,
            // and OnShow's child-count checks see the list as empty.
            parentTransform.DetachChildren();
            for (int i = children.Count - 1; i >= 0; i--)
            {
                Destroy(children[i]);
            }
        }

        #endregion
    }
}
