/*
 * Runs the post-game screen in two stages. First it shows a row of preview ships, one per player,
 * and scrolls to the local player's ship while trophies fly to a counter and a league bar fills.
 * After the Forward button it shows an offers stage with up to two small offers or one large
 * purchase offer, and it ends by loading the main menu. Unity's Update drives nearly all of this,
 * but only while this object's CanvasGroup is fully opaque; on the first such frame it builds the
 * ship row, picks the offers and schedules the scroll one second later. Fields carry the progress
 * between frames: trophies still to spawn, a queue of spawn times that feeds the counter, DateTime
 * markers where MaxValue means not scheduled, and the two offer slots. SetPlayerScores must supply
 * the results before the screen becomes visible, unless a forced mode in ApplicationConfig builds
 * the list itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.ads;
using Assets.Scripts.com.syvefen.blackfish.analytics;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.iap;
using Assets.Scripts.com.syvefen.blackfish.network;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{

    /// <summary>
    /// Unity calls Awake, Start, Update, LateUpdate and OnDestroy in that lifecycle order, so every
    /// field that Awake resolves by path is in place before Update runs. Every other member here is
    /// reached either from those methods or from the public entry points.
    /// </summary>
    public class PostGameController : MonoBehaviour
    {
        /// <summary>
        /// Each spawned trophy adds one to the top-right counter only after its spawn time is more
        /// than this many milliseconds old. The counter therefore trails the flying trophies by
        /// about one second.
        /// </summary>
        private const int TrophyAnimationTimeMs = 1000;
        private Camera _mainCamera;
        /// <summary>
        /// The camera moves for this many seconds toward MainCameraPosition. While _cameraStartTime
        /// stays at MinValue, the elapsed time in MoveCamera is enormous, so the camera does not
        /// move until SetCamera has stamped a real start time.
        /// </summary>
        private int _cameraLerpTime = 2;
        private DateTime _cameraStartTime = DateTime.MinValue;
        private Vector3 _startCameraPos;
        private GameObject _postLobbyGameObject;
        private bool _sceneGenerated;
        private GameObject _shipList;
        private HorizontalListScrollController _listScroller;
        /// <summary>
        /// This is the spacing along local x between neighbouring preview ships. PopulateShipList
        /// places the ships with it and the scroll controller is given the same value, so the two
        /// must stay equal.
        /// </summary>
        private float _boatDistance = 2.0f;
        private GameObject _previewShipPrefab;
        /// <summary>
        /// The auto-scroll to the player's own ship lasts this many seconds per placement. For
        /// example, placement 4 takes 0.5 × 4 = 2 seconds, and placement 0 snaps at once.
        /// </summary>
        private float _timePerPosition = 0.5f;
        /// <summary>
        /// This is the local position the post-lobby camera slides to when the offers stage starts.
        /// </summary>
        private static readonly Vector3 MainCameraPosition = new Vector3(7.04f, 4.94f, -4.5f);
        /// <summary>
        /// This holds the time the last username change was sent. Its default is DateTime.MinValue,
        /// so the first ChangeName call is never throttled.
        /// </summary>
        private DateTime _sentUsernameToServer;
        /// <summary>
        /// This is the number of seconds ChangeName refuses a second send. Update uses the same
        /// number before it replaces the feedback text with a server timeout message.
        /// </summary>
        private int _maxWaitTime = 8;
        private bool _showUsernameTimeout;
        private Text _usernameInfoFeedbackText;
        private CanvasGroup _statsBackground;
        private CanvasGroup _moreOptionsBackgroundHor;
        private CanvasGroup _moreOptionsBackgroundVert;
        private CanvasGroup _positionMarks;
        private Image _moreOptionsButtonImage;
        private Text _thropies;
        private Text _kills;
        private Text _deaths;
        private Button _showMoreOptions;
        private Button _exitButton;
        /// <summary>
        /// The ad offer state is -1 when no ad offer was built, 0 when the rewarded-ad panel was
        /// built, and 1 when it was clicked. ShowLottery, PressMainMenuButton and PressPlayButton
        /// each report a non-negative value to analytics once and then reset it to -1.
        /// </summary>
        private int _gotAdOffer = -1;
        private Animator _playButtonAnimator;

        private Image _leagueIcon;


        private Transform _postLobbyUi;
        private GameObject _postLobby;
        private CanvasGroup _lightRayCanvasGroup;
        private Text _playerName;
        private Image _plateBackground;
        private Text _prestigeText;

        private Image _prestigeBackground;

        private CanvasGroup _prestigeBackgroundCanvasGroup;


        private Sprite _moreOptionsShowImage;
        private Sprite _moreOptionsHideImage;

        private Text _topRightScoreText;
        private Animation _topRightScoreAnimation;
        private Animator _topRightPanelAnimator;

        private Image _topRightScoreTrophyImage;

        private Text _topRightCoinScoreText;
        private Image _topRightScoreCoinImage;

        private GameObject _trophyFromGameGameObject;
        private GameObject _trophyFromPositionGameObject;
        private int _trophiesFromGameToCreate;
        private int _trophiesFromPositionToCreate;
        private bool _playingTrophySound;
        private bool _noTrophiesFromGame;
        private bool _noTrophiesFromPosition;

        private GameObject _primaryOfferPanel;
        private GameObject _secondaryOfferPanel;
        private GameObject _hugeOfferPanel;
        private MeshFilter _offerShipMesh;
        private Camera _offerCamera;

        private Sprite _yellowOfferBackground;
        private Sprite _greenOfferBackground;
        private Sprite _redOfferBackground;

        private Sprite _videoAdRewardButtonIcon;
        private Sprite _buyBoatButtonIcon;
        private Sprite _claimDailyButtonIcon;
        private Sprite _rateUsIcon;
        private Sprite _likeUsOnFacebookIcon;
        private Sprite _followUsOnTwitterIcon;
        private Sprite _buyPrestigeIcon;
        private Sprite _friendPlayIcon;
        private Sprite _changeNameIcon;

        public Action<bool> ShowLotteryCallback;
        private CanvasGroup _postGameUiObject;

        /// <summary>
        /// These are the two offer slots. None marks an empty slot, and CheckOffers keeps the
        /// large-purchase types only in the primary slot.
        /// </summary>
        private OfferType _primaryOffer = OfferType.None;
        private OfferType _secondaryOffer = OfferType.None;

        /// <summary>
        /// This is the local player's index in _players. It is set by PopulateShipList when a
        /// PlayerId matches, and it stays 0 if no entry matches. The index also selects the
        /// TrophyPrizes bonus and the ship the camera scrolls to.
        /// </summary>
        private int _myPlacement;
        private Image _myShipLight;
        private GameObject _lottery;

        private CanvasGroup _lotteryUiObject;

        /// <summary>
        /// Both markers start at MaxValue, so a test like "now &gt; marker" stays false until code
        /// schedules a real time. _startMoveList is set back to MaxValue after it fires so that the
        /// scroll runs only once.
        /// </summary>
        private DateTime _startWithPositionTrophies = DateTime.MaxValue;
        private DateTime _startMoveList = DateTime.MaxValue;

        private List<PlayerScore> _players;
        private List<GameObject> _playerObjects;
        private List<string> _sentFriendRequest;
        private string _playerIdForShipInFocus;
        private Image _sendFriendIconImage;
        /// <summary>
        /// Both trophy spawners share this timestamp, so game trophies and position trophies keep
        /// at least 50 ms between spawns, even across the hand-over between them.
        /// </summary>
        private DateTime _lastSpawnedTrophy = DateTime.MinValue;
        /// <summary>
        /// This is a queue of spawn times with one entry per spawned trophy, oldest first.
        /// UpdateTrophyCounterIfAnimationDone pops at most one entry per frame and adds one to the
        /// counter each time.
        /// </summary>
        private readonly List<DateTime> _spawnedTrophyIconAnimations = new List<DateTime>();
        /// <summary>
        /// These are the trophy GameObjects created so far. StopTrophyAnimation destroys them when
        /// the screen moves on to the offers stage.
        /// </summary>
        private readonly List<GameObject> _spawnedTrophies = new List<GameObject>();
        /// <summary>
        /// This starts at -1, so the first OnScrollEnd always counts as a change of ship and plays
        /// the scroll sound.
        /// </summary>
        private int _lastSelectedShip = -1;
        private MainMenuLoadingOverlay _loadingOverlay;
        /// <summary>
        /// This is the ship id that the store purchase buttons and RefreshStoreAfterBuyItem act on.
        /// It stays -1 until CreateHugeOffer or the PrestigeIAP offer sets it.
        /// </summary>
        private int _offerReward = -1;

        /// <summary>
        /// This is the start of the store wait that UpdateLoaderOverlay measures. Purchase clicks
        /// set it, and so does IAPInterface through UpdateLoadingOverlayTime.
        /// </summary>
        private DateTime _storeTimeOutStart = DateTime.MinValue;
        private bool _showTimeoutWarning = true;
        private int _ratingFill;
        /// <summary>
        /// This becomes true once the counter reaches the next league's required rating. After that
        /// the counter no longer tests for promotion, and the fill is computed from the league the
        /// social data then reports.
        /// </summary>
        private bool _leaguedUp;
        private Image _barBackground;
        private Image _barFill;
        private Image _barGrey;
        private Image _leagueBadge;
        private Image _leagueLevelUpIcon;
        /// <summary>
        /// This is the number of milliseconds of store waiting, with the warning enabled, after
        /// which the loader text changes to "No response...". The overlay itself closes at 15000
        /// ms.
        /// </summary>
        private float _timeoutStoreWaitTime = 12000f;
        private bool _checkIfHasPromotionToShow;

        /// <summary>
        /// This caches every scene reference by hierarchy path, tag or Resources path.
        /// GameObject.Find returns null for a missing or inactive object, and the GetComponent call
        /// after it then throws, so renaming or disabling any of these objects breaks the screen at
        /// load. It also hooks the store callbacks and the EditName response handler, which
        /// OnDestroy deregisters.
        /// </summary>
        public void Awake()
        {
            _mainCamera = GameObject.Find("PostLobby/Postlobby Camera").GetComponent<Camera>();
            _loadingOverlay = new MainMenuLoadingOverlay();

            _exitButton = GameObject.Find("Canvas UI/Postgame UI/Exit Button").GetComponent<Button>();
            _exitButton.gameObject.SetActive(false);
            _playButtonAnimator = GameObject.Find("Canvas UI/Postgame UI/Play Button/Offer Flash").GetComponent<Animator>();
            // The offer flash on the Play button stays stopped and inactive until
            // FlashPlayButtonIfNoOffers finds both offer slots empty.
            _playButtonAnimator.Stop();
            _playButtonAnimator.gameObject.SetActive(false);
            _postLobbyGameObject = GameObject.Find("PostLobby");
            _shipList = GameObject.Find("PostLobby/ShipList");
            _previewShipPrefab = Resources.Load<GameObject>("Prefabs/UI/Store/ShipPreview");

            _statsBackground = GameObject.Find("Postgame UI/StatsBackground").GetComponent<CanvasGroup>();
            _moreOptionsBackgroundHor =
                GameObject.Find("Postgame UI/StatsBackground/MoreOptionsBackgroundHor").GetComponent<CanvasGroup>();
            _moreOptionsBackgroundVert =
                GameObject.Find("Postgame UI/StatsBackground/MoreOptionsBackgroundHor/MoreOptionsBackgroundVert")
                    .GetComponent<CanvasGroup>();
            _moreOptionsButtonImage =
                GameObject.Find("Postgame UI/StatsBackground/MoreOptionsBackgroundHor/ShowOptionButton")
                    .GetComponent<Image>();
            _thropies = GameObject.Find("Postgame UI/StatsBackground/ThropyText").GetComponent<Text>();
            _kills = GameObject.Find("Postgame UI/StatsBackground/KillsText").GetComponent<Text>();
            _deaths = GameObject.Find("Postgame UI/StatsBackground/DeathText").GetComponent<Text>();
            _leagueIcon = GameObject.Find("Postgame UI/StatsBackground/Name Plate/LeagueIcon").GetComponent<Image>();
            _postLobbyUi = GameObject.Find("Postgame UI").GetComponent<Transform>();
            _lightRayCanvasGroup = GameObject.Find("Postgame UI/BoatLight").GetComponent<CanvasGroup>();
            _usernameInfoFeedbackText =
                GameObject.Find("Canvas UI/Postgame UI/UsernamePanel/Panel/FeedbackText").GetComponent<Text>();

            _playerName = GameObject.Find("Postgame UI/StatsBackground/Name Plate/Player Name Text").GetComponent<Text>();
            _prestigeText =
                GameObject.Find("Postgame UI/StatsBackground/Name Plate/Player Star/Player Star Text")
                    .GetComponent<Text>();
            _plateBackground = GameObject.Find("Postgame UI/StatsBackground/Name Plate").GetComponent<Image>();


            _prestigeBackground = GameObject.Find("Postgame UI/StatsBackground/Name Plate/Player Star").GetComponent<Image>();
            _prestigeBackgroundCanvasGroup = GameObject.Find("Postgame UI/StatsBackground/Name Plate/Player Star").GetComponent<CanvasGroup>();

            _topRightScoreText = GameObject.Find("Canvas UI/Postgame UI/Top Panel/Text").GetComponent<Text>();
            _topRightScoreAnimation = GameObject.Find("Canvas UI/Postgame UI/Top Panel/Text").GetComponent<Animation>();
            _topRightPanelAnimator = GameObject.Find("Canvas UI/Postgame UI/Top Panel").GetComponent<Animator>();
            _topRightScoreTrophyImage = GameObject.Find("Canvas UI/Postgame UI/Top Panel/Icon").GetComponent<Image>();

            // The coin counter shares the top panel with the trophy counter and stays hidden until
            // MoveToOffers swaps the two.
            _topRightCoinScoreText = GameObject.Find("Canvas UI/Postgame UI/Top Panel/CoinText").GetComponent<Text>();
            _topRightCoinScoreText.enabled = false;
            _topRightScoreCoinImage = GameObject.Find("Canvas UI/Postgame UI/Top Panel/CoinIcon").GetComponent<Image>();
            _topRightScoreCoinImage.enabled = false;
            
            _positionMarks = GameObject.Find("Canvas UI/Postgame UI/Positions").GetComponent<CanvasGroup>();
            _myShipLight = GameObject.Find("Canvas UI/Postgame UI/BoatLight").GetComponent<Image>();
            _sendFriendIconImage =
                GameObject.Find(
                    "Canvas UI/Postgame UI/StatsBackground/MoreOptionsBackgroundHor/MoreOptionsBackgroundVert/AddFriend/Image")
                    .GetComponent<Image>();
            _moreOptionsHideImage = Resources.Load<Sprite>("Images/UI/Postgame/btn_details_collapse");
            _moreOptionsShowImage = Resources.Load<Sprite>("Images/UI/Postgame/btn_details_expand");

            _trophyFromGameGameObject = Resources.Load<GameObject>("Prefabs/UI/Postgame/TrophyFromScore");
            _trophyFromPositionGameObject = Resources.Load<GameObject>("Prefabs/UI/Postgame/TrophyFromPosition");

            _yellowOfferBackground = Resources.Load<Sprite>("Images/UI/Postgame/wdw_offer_yellow");
            _yellowOfferBackground = Resources.Load<Sprite>("Images/UI/Postgame/wdw_offer_yellow");
            _greenOfferBackground = Resources.Load<Sprite>("Images/UI/Postgame/wdw_offer_green");
            _redOfferBackground = Resources.Load<Sprite>("Images/UI/Postgame/wdw_offer_red");

            _videoAdRewardButtonIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_video");
            _buyBoatButtonIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_lottery");
            _claimDailyButtonIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_claim_daily");
            _rateUsIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_rateus");
            _likeUsOnFacebookIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_facebook");
            _followUsOnTwitterIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_twitter");
            _buyPrestigeIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_prestige");
            _friendPlayIcon = Resources.Load<Sprite>("Images/UI/Common/icn_play_friends");
            _changeNameIcon = Resources.Load<Sprite>("Images/UI/Postgame/icn_offer_rename");

            _postGameUiObject = GameObject.FindGameObjectWithTag("PostGameUI").GetComponent<CanvasGroup>();
            _lotteryUiObject = GameObject.FindGameObjectWithTag("LotteryUI").GetComponent<CanvasGroup>();
            _postLobby = GameObject.Find("PostLobby");
            _lottery = GameObject.FindGameObjectWithTag("Lottery");
            // The first tagged Offer object becomes the primary panel and the second becomes the
            // secondary panel. At least two objects must carry the tag, or the array index throws.
            var offers = GameObject.FindGameObjectsWithTag("Offer");
            _primaryOfferPanel = offers[0];
            _secondaryOfferPanel = offers[1];
            _hugeOfferPanel = GameObject.Find("Postgame UI/Big Offer Panel");
            _offerShipMesh = GameObject.Find("PostLobby/ShipPreview/Mesh").GetComponent<MeshFilter>();
            _offerCamera = GameObject.Find("PostLobby/ShipPreview Camera").GetComponent<Camera>();
            _barBackground = GameObject.Find("Postgame UI/Top Panel/Bar Background").GetComponent<Image>();
            _barFill = GameObject.Find("Postgame UI/Top Panel/Bar Background/Bar Fill").GetComponent<Image>();
            _barGrey = GameObject.Find("Postgame UI/Top Panel/Bar Background/Bar Grey").GetComponent<Image>();
            _leagueBadge = GameObject.Find("Postgame UI/Top Panel/League Badge").GetComponent<Image>();
            _leagueLevelUpIcon = GameObject.Find("Postgame UI/Top Panel/League Badge/Level Up Icon").GetComponent<Image>();

            // Zero counts and cleared flags keep both trophy spawners idle until
            // OnCompletedMoveToMyShip fills them in.
            _trophiesFromGameToCreate = 0;
            _trophiesFromPositionToCreate = 0;
            _noTrophiesFromGame = false;
            _noTrophiesFromPosition = false;
            _sentFriendRequest = new List<string>();

            // The store code can rewrite the loader text and restart the timeout clock through
            // these two delegates while a purchase is pending.
            IAPInterface.Singleton().SetTextCallback = _loadingOverlay.SetLoaderText;
            IAPInterface.Singleton().UpdateLoadingOverlayTime = UpdateLoadingOverlayTime;

            // Secure EditName responses from the social server are routed to
            // EditNameServerResponse, which answers ChangeName.
            SocialServerMessageParser.RegisterSecureMessageEvent(SecureMessageResponse.EditName, EditNameServerResponse);

        }

        /// <summary>
        /// The store callback restarts the wait clock. With the warning on, the overlay allows 15
        /// seconds; with it off, it closes after 2 seconds with no warning text.
        /// </summary>
        private void UpdateLoadingOverlayTime(DateTime newTime, bool showTimeoutWarning)
        {
            _storeTimeOutStart = newTime;
            _showTimeoutWarning = showTimeoutWarning;
        }

        /// <summary>
        /// This runs after a completed purchase. It makes the bought ship (_offerReward) active on
        /// the server and in the local data, and closes the large offer panel. It relies on
        /// _offerReward still holding the id that CreateHugeOffer or the PrestigeIAP offer stored.
        /// </summary>
        public void RefreshStoreAfterBuyItem()
        {
            _loadingOverlay.HideLoadingScreen();
            SocialServerInterface socialServer = SocialServerInterface.Singleton();
            socialServer.SendSetActiveShipMessage(_offerReward);
            socialServer.Data().SetActiveShipId(_offerReward);
            CanvasGroupUtils.HideCanvasGroup(_hugeOfferPanel.GetComponent<CanvasGroup>());
        }

        /// <summary>
        /// This is called every visible frame and does nothing unless the overlay is showing. With
        /// the warning on, the text changes at 12 s and the overlay closes with BuyTimeout at 15 s.
        /// With the warning off, it simply closes after 2 s.
        /// </summary>
        private void UpdateLoaderOverlay()
        {
            if (_loadingOverlay != null && _loadingOverlay.IsLoading())
            {
                float timeoutDelayMs = _showTimeoutWarning ? 15000f : 2000f;
                if ((DateTime.UtcNow - _storeTimeOutStart).TotalMilliseconds > timeoutDelayMs)
                {
                    _loadingOverlay.HideLoadingScreen();
                    IAPInterface.Singleton().BuyTimeout();
                }
                else if (_showTimeoutWarning)
                {
                    if ((DateTime.UtcNow - _storeTimeOutStart).TotalMilliseconds > _timeoutStoreWaitTime)
                    {
                        _loadingOverlay.SetLoaderText("No response...");
                    }
                }
            } 
        }

        /// <summary>
        /// This stamps the start of the camera move and remembers where it began. MoveCamera then
        /// interpolates from this snapshot rather than from the camera's current position.
        /// </summary>
        private void SetCamera()
        {
            _cameraStartTime = DateTime.UtcNow;
            _startCameraPos = _mainCamera.transform.localPosition;
        }

        /// <summary>
        /// The camera moves linearly by elapsed wall time. For example, 1 second into the 2-second
        /// move gives relDist 0.5, halfway between the start and MainCameraPosition. After 2
        /// seconds the method stops touching the camera.
        /// </summary>
        private void MoveCamera()
        {
            var delta = (DateTime.UtcNow - _cameraStartTime).TotalSeconds;
            if (delta <= _cameraLerpTime)
            {
                var relDist = (float)(delta / _cameraLerpTime);
                _mainCamera.transform.localPosition = Vector3.Lerp(_startCameraPos, MainCameraPosition, relDist);
            }
        }

        /// <summary>
        /// This comparison sorts ascending by Skulls and then by Kills on a tie. For example,
        /// (Skulls 5, Kills 3) against (Skulls 5, Kills 1) returns 2, so the first player sorts
        /// after the second. Only the forced test list in PopulateShipList uses it.
        /// </summary>
        private int SortBySkulls(PlayerScore p1, PlayerScore p2)
        {
            var delta = p1.Skulls - p2.Skulls;
            if (delta == 0)
            {
                return p1.Kills - p2.Kills;
            }
            return delta;
        }

        /// <summary>
        /// This stores a reversed copy of the given scores and leaves the caller's list unchanged.
        /// For example, [A, B, C] becomes [C, B, A]. A player's index in the result is what the
        /// rest of the class treats as placement, for TrophyPrizes, position marks and
        /// _myPlacement. A null list throws.
        /// </summary>
        public void SetPlayerScores(List<PlayerScore> playerScores)
        {
            _players = new List<PlayerScore>();
            for (var i = 0; i < playerScores.Count; i++)
            {
                _players.Add(playerScores[playerScores.Count - i - 1]);
            }
        }

        /// <summary>
        /// When a friend game is about to follow, this swaps the Play button icon and logs the
        /// game. It then hides the post-lobby scene and the lottery until Update's first visible
        /// frame. It also wires the scroller's callbacks, so manual scrolling collapses the options
        /// menu and landing on a ship refreshes the stats panel.
        /// </summary>
        public void Start()
        {
            if (ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad ||
                ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad)
            {
                BlackfishAnalytics.PlayedFriendGame();
                GameObject.Find("Canvas UI/Postgame UI/Play Button/Icon").GetComponent<Image>().sprite = _friendPlayIcon;
            }
            _lottery.SetActive(false);
            _postLobby.SetActive(false);
            _postLobbyGameObject.SetActive(false);
            CanvasGroupUtils.HideCanvasGroup(_statsBackground);
            _listScroller = _shipList.GetComponent<HorizontalListScrollController>();
            _listScroller.OnSetStopAtPositionState = OnScrollEnd;
            _listScroller.OnStartedScroll = OnStartScroll;
            _listScroller.SetListElementDistance(_boatDistance);
            _listScroller.SetCanvas(transform.parent.gameObject);
        }

        private void OnStartScroll()
        {
            HideMoreOptions();
        }

        /// <summary>
        /// The scroller reports the index it stopped at, which indexes _players directly. A sound
        /// plays only when the index differs from the last one, so a scroll that lands on the same
        /// ship is silent.
        /// </summary>
        private void OnScrollEnd(int playerListIndex)
        {
            var player = _players[playerListIndex];

            if (_lastSelectedShip != playerListIndex)
            {
                // A ship counts as limited when it is a weekly prize or has the fixed id 1016.
                var isLimitedShip = StoreConfig.Singleton().IsWeeklyPrize(player.boatId) || player.boatId == 1016;
                if (isLimitedShip)
                {
                    SoundPlayer.Play("UI/ScrollShip");
                }
                else
                {
                    SoundPlayer.Play("UI/ScrollShip");
                }
            }
            _lastSelectedShip = playerListIndex;
            UpdateShipInfo(player, playerListIndex);
        }

        public void ToggleScoreScreen()
        {
            SoundPlayer.Play("UI/Toggle");
        }

        /// <summary>
        /// This fills the stats plate for the ship in focus. The trophy text adds the placement
        /// bonus from TrophyPrizes to the player's skulls; for example, with TrophyPrizes {5, 3,
        /// 1}, index 1 and 4 skulls, it shows "+7", while index 3 gets no bonus and shows "+4". It
        /// also sets which player the add-friend button targets, and clears that target for the
        /// local player's own ship.
        /// </summary>
        private void UpdateShipInfo(PlayerScore player, int index)
        {
            var cfg = ApplicationConfig.Singleton();
            var storeCfg = StoreConfig.Singleton();
            var ssi = SocialServerInterface.Singleton();
            var shipPlateHelper = ShipPlateHelper.Singleton();
            
            var trophyPrizes = cfg.TrophyPrizes;
            var bonusTrophies = 0;
            // Placements past the end of the prize table earn no bonus instead of indexing out of
            // range.
            if (index < trophyPrizes.Length)
            {
                bonusTrophies = trophyPrizes[index];
            }

            _kills.text = "" + player.Kills;
            _thropies.text = "+" + (player.Skulls + bonusTrophies);
            _deaths.text = "" + player.Deaths;
            _playerName.text = player.Username;
            _prestigeText.text = "" + player.prestige;
            _playerIdForShipInFocus = player.PlayerId;

            var tier = storeCfg.GetShipTier(player.boatId);
            _plateBackground.sprite = shipPlateHelper.GetPlateSpriteBasedOnTierAndPrestige(tier, player.prestige);
            _prestigeBackground.sprite = shipPlateHelper.GetStarSpriteBasedOnTierAndPrestige(tier, player.prestige);
            _leagueIcon.sprite = storeCfg.GetLeagueBadgeSprite(player.leaguePlacement);

            // The prestige star is hidden entirely for prestige 0.
            if (player.prestige == 0)
            {
                _prestigeBackgroundCanvasGroup.alpha = 0;
            }
            else
            {
                _prestigeBackgroundCanvasGroup.alpha = 1;
            }


            // With the focus id null, AddFriend ignores presses and the friend icon below is left
            // untouched.
            if (player.PlayerId.Equals(ssi.GetPlayerId()))
            {
                //hide ui
                _playerIdForShipInFocus = null;
                CanvasGroupUtils.HideCanvasGroup(_moreOptionsBackgroundHor);
            }
            else if (Mathf.Approximately(_moreOptionsBackgroundHor.alpha, 0f))
            {
                CanvasGroupUtils.ShowCanvasGroup(_moreOptionsBackgroundHor);
            }

            if (_playerIdForShipInFocus != null)
            {
                // The add icon appears only for a player who has no request from this screen and
                // is not already a friend. If social data is missing, the check fails and the
                // confirmed icon is shown.
                if (!_sentFriendRequest.Contains(_playerIdForShipInFocus) &&
                    ssi.Data() != null && !ssi.Data().IsAlreadyFriendWith(_playerIdForShipInFocus))
                {
                    _sendFriendIconImage.sprite = Resources.Load<Sprite>("Images/UI/Friends/icn_add");
                }
                else
                {
                    _sendFriendIconImage.sprite = Resources.Load<Sprite>("Images/UI/Friends/icn_yes");
                }
            }
        }

        /// <summary>
        /// The id is recorded locally before anything is sent, so a second press on the same player
        /// only plays the back sound. Ids beginning with "bot" are marked as requested and get the
        /// confirmed icon, but no friend request message is sent for them. This path reads Data()
        /// directly, so social data must be loaded.
        /// </summary>
        public void AddFriend()
        {
            if (_playerIdForShipInFocus != null)
            {
                if (!_sentFriendRequest.Contains(_playerIdForShipInFocus) && 
                    !SocialServerInterface.Singleton().Data().IsAlreadyFriendWith(_playerIdForShipInFocus))
                {
                    SoundPlayer.Play("UI/Button");
                    _sentFriendRequest.Add(_playerIdForShipInFocus);
                    if (!_playerIdForShipInFocus.StartsWith("bot"))
                    {
                        SocialServerInterface.Singleton().SendFriendRequestMessage(_playerIdForShipInFocus, false);
                    }
                    _sendFriendIconImage.sprite = Resources.Load<Sprite>("Images/UI/Friends/icn_yes");
                }
                else
                {
                    SoundPlayer.Play("UI/Back");
                }
            }
        }

        /// <summary>
        /// Reporting a player only gives audio feedback here.
        /// </summary>
        public void RepportPlayer()
        {
            SoundPlayer.Play("UI/Back");
        }

        /// <summary>
        /// This collapses the vertical options list without a sound, because it runs on every
        /// scroll start.
        /// </summary>
        private void HideMoreOptions()
        {
            _moreOptionsBackgroundVert.alpha = 0;
            _moreOptionsButtonImage.sprite = _moreOptionsShowImage;
        }

        /// <summary>
        /// The list is treated as open only when its alpha is about 1. Any other alpha opens it and
        /// switches the button to the collapse sprite.
        /// </summary>
        public void ToggleMoreOptions()
        {
            SoundPlayer.Play("UI/Toggle");
            if (Mathf.Approximately(_moreOptionsBackgroundVert.alpha,1f))
            {
                _moreOptionsBackgroundVert.alpha = 0;
                _moreOptionsButtonImage.sprite = _moreOptionsShowImage;
            }
            else
            {
                _moreOptionsBackgroundVert.alpha = 1;
                _moreOptionsButtonImage.sprite = _moreOptionsHideImage;
            }
        }

        /// <summary>
        /// This locks manual scrolling and sends the list to the local player's ship, with a
        /// duration proportional to placement; for example, placement 3 takes 1.5 seconds. The
        /// end-of-scroll callback must be set before the scroll starts so the arrival is not
        /// missed.
        /// </summary>
        private void MoveToMyShip()
        {
            var endShipIndex = _myPlacement;
            _listScroller.IsInteractable = false;
            var moveTime = _timePerPosition*endShipIndex;
            _listScroller.SetSnapToTime(moveTime);
            _listScroller.OnEndOfScroll = CheckOnBoardingOnCompletedMoveToMyShip;
            _listScroller.SetStopAtShipIndexState(endShipIndex);
        }

        /// <summary>
        /// During onboarding, the trophies overlay is shown first, and the stats and trophy
        /// sequence begin only after the overlay's action fires. Onboarding stage 2 is logged when
        /// the overlay opens and stage 3 when it is dismissed.
        /// </summary>
        private void CheckOnBoardingOnCompletedMoveToMyShip(int shipIndex)
        {
            if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
            {
                BlackfishAnalytics.TrackOnboardingStagesPostGame(2);
                CustomOverlay.ShowWithTextAndAction("Trophies",
                    "The player with the most trophies at the end of a games wins. You get some bonus trophies based on your position (1st, 2nd etc)",
                    GameObject.Find("Canvas UI").transform, () => {
                        BlackfishAnalytics.TrackOnboardingStagesPostGame(3);
                        OnCompletedMoveToMyShip(shipIndex);
                    });
            }
            else
            {
                OnCompletedMoveToMyShip(shipIndex);
            }
        }

        /// <summary>
        /// This starts the trophy phase once the list reaches the player's ship. It fills the stats
        /// plate, slides in the rating panel, and sets how many game and position trophies to
        /// spawn. It seeds the counter and the bar with the rating from before the match, and then
        /// shows Play or Forward depending on the offers that CheckOffers already chose.
        /// </summary>
        private void OnCompletedMoveToMyShip(int shipIndex)
        {
            // This flag lets Update show the onboarding league overlay only after this point.
            completedMoveToShip = true;
            OnScrollEnd(shipIndex);


            if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
            {
                var league = (int) SocialServerInterface.Singleton().Data().GetMyLeagueState().League;
                _leagueBadge.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite(league);
                _leagueIcon.sprite = _leagueBadge.sprite;
                // A league value of 0 or below has no bar, so the whole bar, its fill and the
                // level-up icon are hidden.
                if (league <= 0)
                {
                    _barBackground.enabled = false;
                    _barFill.enabled = false;
                    _barGrey.enabled = false;
                    _leagueLevelUpIcon.enabled = false;
                }
            }
            else
            {
                _leagueBadge.enabled = false;
            }

            _topRightPanelAnimator.Play("SlideInnRating",0,0f);
            _positionMarks.alpha = 1;
            // From here the scroller is used manually, so snapping becomes a quick 0.4 seconds.
            // The end-of-scroll callback is cleared so later stops do not rerun this method.
            _listScroller.SetSnapToTime(0.4f);
            _listScroller.OnEndOfScroll = null;
            CanvasGroupUtils.ShowCanvasGroup(_statsBackground);
            _trophiesFromGameToCreate = _players[shipIndex].Skulls;
            // As in UpdateShipInfo, a placement beyond the TrophyPrizes table gets no bonus.
            var trophyPrizes = ApplicationConfig.Singleton().TrophyPrizes;
            _trophiesFromPositionToCreate = shipIndex < trophyPrizes.Length ? trophyPrizes[shipIndex] : 0;
            // The label shows the total minus this match's earnings. For example, 160 total with
            // 20 earned shows 140, and the counter then climbs back to 160 one trophy at a time.
            UpdateRatingTextLabel(_players[shipIndex].TotalTrophies, _trophiesFromGameToCreate + _trophiesFromPositionToCreate);
            SocialServerData data = SocialServerInterface.Singleton().Data();
            if (data != null)
            {
                data.SetLastCachedRating(_players[shipIndex].TotalTrophies);
            }

            // With nothing to spawn, these flags let the spawners still schedule the next step and
            // re-enable scrolling.
            if (_trophiesFromGameToCreate == 0)
            {
                _noTrophiesFromGame = true;
            }
            if (_trophiesFromPositionToCreate == 0)
            {
                _noTrophiesFromPosition = true;
            }
            if (_trophiesFromGameToCreate > 0 || _trophiesFromPositionToCreate > 0)
            {
                if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
                {
                    League leagueID = SocialServerInterface.Singleton().Data().GetMyLeagueState().League;
                    int myTotalRating = _players[shipIndex].TotalTrophies;
                    // The bar starts from the rating before the match so that it can grow as
                    // trophies land. For example, with the current league starting at 100, the
                    // next at 200, and a total of 160 with 20 earned, the rating before the match
                    // is 140 and the fill is (140 − 100) / 100 = 0.4, clamped to the range 0 to 1.
                    int myCachedSoloRating = myTotalRating - (_trophiesFromGameToCreate + _trophiesFromPositionToCreate);
                    int totalRatingForNextLeague = AwardsConfig.Singleton().GetNextLeagueRatingRequired(leagueID);
                    int totalRatingForCurrentLeague = AwardsConfig.Singleton().GetCurrentLeagueRatingRequired(leagueID);
                    int ratingDifBetweenMyLeagues = totalRatingForNextLeague - totalRatingForCurrentLeague;
                    float ratingFillAmount = Mathf.Clamp((float) (myCachedSoloRating - totalRatingForCurrentLeague)/ (float) ratingDifBetweenMyLeagues, 0f, 1f);
                    _barFill.fillAmount = ratingFillAmount;
                }
            }
            else
            {
                League leagueID = SocialServerInterface.Singleton().Data().GetMyLeagueState().League;
                // When nothing was earned, the total itself is the starting point and the bar is
                // set once here.
                int myTotalRating = _players[shipIndex].TotalTrophies;
                int totalRatingForNextLeague = AwardsConfig.Singleton().GetNextLeagueRatingRequired(leagueID);
                int totalRatingForCurrentLeague = AwardsConfig.Singleton().GetCurrentLeagueRatingRequired(leagueID);
                int ratingDifBetweenMyLeagues = totalRatingForNextLeague - totalRatingForCurrentLeague;
                float ratingFillAmount = Mathf.Clamp((float) (myTotalRating - totalRatingForCurrentLeague)/ (float) ratingDifBetweenMyLeagues, 0f, 1f);
                _barFill.fillAmount = ratingFillAmount;
            }
            // During onboarding the exit button stays hidden, so the guided flow cannot be left
            // from here.
            if (!ApplicationConfig.Singleton().StartPostLobbyOnboarding)
            {
                _exitButton.gameObject.SetActive(true);
            }
            if (NoOffersFound())
            {
                CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Play Button").GetComponent<CanvasGroup>());
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Forward Button").GetComponent<CanvasGroup>());
            }
        }

        /// <summary>
        /// This switches to the offers stage. It points the list at the first ship, hides the
        /// position marks, league bar, stats panel and ship light, and zeroes the pending trophy
        /// counts before StopTrophyAnimation so no more trophies spawn. It then starts the camera
        /// move, swaps the top-right counter to coins, builds the offers and starts their drop-in
        /// animation.
        /// </summary>
        private void MoveToOffers()
        {
            _listScroller.LookAtShipAtIndex(0);
            _positionMarks.alpha = 0;

            _barFill.enabled = false;
            _barGrey.enabled = false;
            _barBackground.enabled = false;
            _leagueBadge.enabled = false;
            _leagueLevelUpIcon.enabled = false;

            // This arms Update's league-event check for the new stage.
            _checkIfHasPromotionToShow = true;
            _trophiesFromGameToCreate = 0;
            _trophiesFromPositionToCreate = 0;
            StopTrophyAnimation();
            _topRightPanelAnimator.Play("SlideOut",0,0f);

            SetCamera();
            _listScroller.IsInteractable = false;
            CanvasGroupUtils.HideCanvasGroup(_lightRayCanvasGroup);
            CanvasGroupUtils.HideCanvasGroup(_statsBackground);

            _topRightScoreTrophyImage.enabled = false;
            _topRightScoreText.enabled = false;
            _topRightScoreCoinImage.enabled = true;
            _topRightCoinScoreText.enabled = true;
            UpdateSoftCurrencyTextLabel();

            _myShipLight.gameObject.SetActive(false);

            ShowOffer();
            // The coroutine is started by name because PressPlayButton stops it by the same name,
            // and Unity stops a coroutine by name only when it was started that way.
            StartCoroutine("AnimateOffers");

            if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
            {
                BlackfishAnalytics.TrackOnboardingStagesPostGame(5);
                var overlayText = "Here you can claim challenges, watch ads and more to get coins. Lets claim one now!";
                CustomOverlay.ShowWithText("Get rewards", overlayText, GameObject.Find("Canvas UI").transform);
            }
        }

        /// <summary>
        /// During onboarding the coin label shows 0 until the staged challenge has been claimed.
        /// </summary>
        private bool claimedDummyChallenge = false;

        /// <summary>
        /// The staged onboarding claim sends nothing to the server. It logs stage 6, replaces the
        /// primary slot with the coin-spending offer, replays that panel's drop-in animation and
        /// rebuilds the panels. The secondary slot is None in onboarding, so its panel stays
        /// hidden.
        /// </summary>
        private void OnClaimedOnboardingFakeChallenge()
        {
            BlackfishAnalytics.TrackOnboardingStagesPostGame(6);
            claimedDummyChallenge = true;

            var overlayText = "You got some coins, lets spend them!";
            CustomOverlay.ShowWithText("YAY", overlayText, GameObject.Find("Canvas UI").transform);
            _primaryOffer = OfferType.SpendCoins;
            AnimateOffer(_primaryOfferPanel, "1");
            ShowOffer();
        }

        /// <summary>
        /// This is called once per frame. It spawns at most one game trophy per call and no sooner
        /// than 50 ms after the previous spawn, so 6 skulls take at least 250 ms after the first
        /// trophy. The last trophy schedules the position trophies 2 seconds later. With zero
        /// skulls, the flag path schedules them 2 seconds after the first frame in which the flag
        /// is seen.
        /// </summary>
        private void UpdateThropiesFromGame()
        {
            var currentTime = DateTime.UtcNow;
            if (_trophiesFromGameToCreate > 0)
            {
                if ((currentTime - _lastSpawnedTrophy).TotalMilliseconds < 50)
                {
                    return;
                }
                // instantiate 
                var animObject = Instantiate(_trophyFromGameGameObject);
                _spawnedTrophies.Add(animObject);
                // The trophy is parented under the post-game UI with its local layout kept
                // (worldPositionStays false), so its prefab animation runs in canvas space.
                animObject.transform.SetParent(_postLobbyUi, false);

                _trophiesFromGameToCreate--;

                _spawnedTrophyIconAnimations.Add(currentTime);
                _lastSpawnedTrophy = currentTime;
                if (_trophiesFromGameToCreate == 0)
                {
                    _startWithPositionTrophies = currentTime.AddSeconds(2);
                }
                // The counting sound starts with the first spawned trophy.
                // UpdateTrophyCounterIfAnimationDone or StopTrophyAnimation stops it.
                if (!_playingTrophySound)
                {
                    _playingTrophySound = true;
                    SoundPlayer.Play("UI/PointCounter");
                }
            }
            else if (_noTrophiesFromGame)
            {
                _noTrophiesFromGame = false;
                _startWithPositionTrophies = currentTime.AddSeconds(2);
            }
        }

        /// <summary>
        /// This waits for the time that UpdateThropiesFromGame scheduled, then spawns position
        /// trophies with the same 50 ms spacing. The last one re-enables manual scrolling and arms
        /// the league-event check. When the placement earns no bonus, the flag path instead
        /// re-enables scrolling and shows Play or Forward once the wait is over.
        /// </summary>
        private void UpdateThropiesFromPosition()
        {
            var currentTime = DateTime.UtcNow;

            if (currentTime > _startWithPositionTrophies && _trophiesFromPositionToCreate > 0)
            {
                if ((currentTime - _lastSpawnedTrophy).TotalMilliseconds < 50)
                {
                    return;
                }
                // instantiate 
                var animObject = Instantiate(_trophyFromPositionGameObject);
                _spawnedTrophies.Add(animObject);
                animObject.transform.SetParent(_postLobbyUi, false);

                _trophiesFromPositionToCreate--;

                _spawnedTrophyIconAnimations.Add(currentTime);
                _lastSpawnedTrophy = currentTime;
                
                if (_trophiesFromPositionToCreate < 1)
                {
                    _listScroller.IsInteractable = true;
                    _checkIfHasPromotionToShow = true;
                }
                if (!_playingTrophySound)
                {
                    _playingTrophySound = true;
                    SoundPlayer.Play("UI/PointCounter");
                }
            }
            else if (currentTime > _startWithPositionTrophies && _noTrophiesFromPosition)
            {
                _noTrophiesFromPosition = false;
                _listScroller.IsInteractable = true;
                if (NoOffersFound())
                {
                    CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Play Button").GetComponent<CanvasGroup>());
                }
                else
                {
                    CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Forward Button").GetComponent<CanvasGroup>());
                }
            }
        }

        /// <summary>
        /// This destroys the trophies spawned so far, but only while spawn times are still queued.
        /// Unity's bool operator on an Object skips entries that were already destroyed. The
        /// counting sound stops either way.
        /// </summary>
        private void StopTrophyAnimation()
        {

            if (_spawnedTrophyIconAnimations != null &&
                _spawnedTrophyIconAnimations.Count > 0)
            {
                for (var i = _spawnedTrophies.Count - 1; i >= 0; i--)
                {
                    if (_spawnedTrophies[i])
                    {
                        Destroy(_spawnedTrophies[i]);
                    }
                }
            }
            if (_playingTrophySound)
            {
                _playingTrophySound = false;
                SoundPlayer.Stop("UI/PointCounter");
            }
        }

        /// <summary>
        /// At most one queued trophy is counted per frame, once it is older than
        /// TrophyAnimationTimeMs. The counter's text is parsed and incremented, so it must hold a
        /// plain integer, as UpdateRatingTextLabel writes it. Each step then refills the league bar
        /// from the new count, and emptying the queue stops the counting sound.
        /// </summary>
        private void UpdateTrophyCounterIfAnimationDone()
        {
            if (_spawnedTrophyIconAnimations != null &&
                _spawnedTrophyIconAnimations.Count > 0)
            {
                var currentTime = DateTime.UtcNow;

                if ((currentTime - _spawnedTrophyIconAnimations[0]).TotalMilliseconds > TrophyAnimationTimeMs)
                {
                    _spawnedTrophyIconAnimations.RemoveAt(0);
                    var trophyScore = int.Parse(_topRightScoreText.text);
                    trophyScore++;
                    _topRightScoreText.text = "" + trophyScore;

                    if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
                    {
                        SocialServerData data = SocialServerInterface.Singleton().Data();
                        // When the social data has no league state, the NoLeagueYet league is
                        // used.
                        League leagueID = LeagueState.NoLeagueYet.League;
                        if (data.GetMyLeagueState() != null)
                        {
                            leagueID = data.GetMyLeagueState().League;
                        }
                        // After a promotion, the fill is computed against whatever league the data
                        // now reports, and Gold hides the bar entirely. Diamond and None leave the
                        // bar as it is.
                        if (_leaguedUp)
                        {
                            if (leagueID != League.None && leagueID != League.Diamond && leagueID != League.Gold)
                            {
                                int currentLeagueMinRating = AwardsConfig.Singleton().GetCurrentLeagueRatingRequired(leagueID);
                                int nextLeagueMinRating = AwardsConfig.Singleton().GetNextLeagueRatingRequired(leagueID);
                                int ratingDifBetweenLeagues = nextLeagueMinRating - currentLeagueMinRating;
                                float ratingFillAmount = Mathf.Clamp((float) (trophyScore - currentLeagueMinRating)/ (float) ratingDifBetweenLeagues, 0f, 1f);
                                _barFill.fillAmount = ratingFillAmount;
                            }
                            else if (leagueID == League.Gold)
                            {
                                _barFill.enabled = false;
                                _barGrey.enabled = false;
                                _barBackground.enabled = false;
                                _leagueLevelUpIcon.enabled = false;
                            }
                        }
                        else if (leagueID != League.None && leagueID != League.Diamond)
                        {
                            int totalRatingForCurrentLeague = AwardsConfig.Singleton().GetCurrentLeagueRatingRequired(leagueID);
                            int totalRatingForNextLeague = AwardsConfig.Singleton().GetNextLeagueRatingRequired(leagueID);
                            int ratingDifBetweenMyLeagues = totalRatingForNextLeague - totalRatingForCurrentLeague;
                            // For example, with 100 and 200 as the two required ratings, the count
                            // going from 199 to 200 fills the bar completely and shows the badge
                            // for the league value minus one. Below that threshold, 150 gives (150
                            // − 100) / 100 = 0.5.
                            if (trophyScore >= totalRatingForNextLeague)
                            {
                                _leaguedUp = true;
                                _barFill.fillAmount = 1f;
                                _leagueBadge.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite((int) leagueID - 1);
                                _leagueIcon.sprite = _leagueBadge.sprite;
                                _checkIfHasPromotionToShow = true;
                            }
                            else
                            {
                                float ratingFillAmount = Mathf.Clamp((float) (trophyScore - totalRatingForCurrentLeague)/ (float) ratingDifBetweenMyLeagues, 0f, 1f);
                                _barFill.fillAmount = ratingFillAmount;
                            }
                        }
                    }
                }

                if (_spawnedTrophyIconAnimations.Count <= 0 &&
                    _playingTrophySound)
                {
                    _playingTrophySound = false;
                    SoundPlayer.Stop("UI/PointCounter");
                }
            }
        }

        /// <summary>
        /// This builds eight test results when ForceStartPostLobby is set. Skulls are random from 0
        /// to 49, and index 6 carries the local player's id, name, ship and hat so that
        /// PopulateShipList can find a placement. The other seven share one fixed id.
        /// </summary>
        private List<PlayerScore> CreateFakePlayer()
        {
            _players = new List<PlayerScore>();
            for (var playerIndex = 0; playerIndex < 8; playerIndex++)
            {
                var player = new PlayerScore();
                player.PlayerId = "sdfs";
                player.Username = "sdaafs" + playerIndex;
                player.boatId = 1001 + playerIndex;
                player.prestige = playerIndex;
                player.Skulls = Random.Range(0, 50);
                player.Kills = playerIndex;
                player.Deaths = playerIndex-1;
                if (playerIndex == 6)
                {
                    player.PlayerId = SocialServerInterface.Singleton().GetPlayerId();
                    player.Username = SocialServerInterface.Singleton().Data().GetPlayerName();
                    player.boatId = SocialServerInterface.Singleton().Data().GetActiveShipId();
                    player.HatId = SocialServerInterface.Singleton().Data().GetActiveHatId();
                }
                _players.Add(player);
            }
            return _players;
        }

        /// <summary>
        /// This gives ForceLottery a one-player list made of the local player with fixed stats.
        /// </summary>
        private List<PlayerScore> CreateYourSelf()
        {
            _players = new List<PlayerScore>();
            var player = new PlayerScore();
            player.PlayerId = SocialServerInterface.Singleton().GetPlayerId();
            player.Username = SocialServerInterface.Singleton().Data().GetPlayerName();
            player.boatId = SocialServerInterface.Singleton().Data().GetActiveShipId();
            player.HatId = SocialServerInterface.Singleton().Data().GetActiveHatId();
            player.prestige = 0;
            player.Skulls = 2;
            player.Kills = 1;
            player.Deaths = 0;
            _players.Add(player);
            return _players;
        }

        /// <summary>
        /// This creates one preview ship per entry in _players, in list order, and tells the
        /// scroller how many there are. In the forced modes the list is replaced first. It also
        /// records _myPlacement, so it must run before anything that reads placement.
        /// </summary>
        public void PopulateShipList()
        {
            var storeConfig = StoreConfig.Singleton();
            var applicationConfig = ApplicationConfig.Singleton();
            var socialServer = SocialServerInterface.Singleton();
            if (applicationConfig.ForceStartPostLobby)
            {
                _players = CreateFakePlayer();
                _players.Sort(SortBySkulls);
            }
            else if (applicationConfig.ForceLottery)
            {
                _players = CreateYourSelf();
            }
            _playerObjects = new List<GameObject>();
            for (var i = 0; i < _players.Count; i++)
            {
                var player = _players[i];
                var previewShip = Instantiate(_previewShipPrefab);
                _playerObjects.Add(previewShip);
                previewShip.transform.SetParent(_shipList.transform);


                // move so local pos is 0 x z
                var playerPos = previewShip.transform.position;
                previewShip.transform.localPosition = new Vector3(playerPos.x, 0, playerPos.z);

                // move so all ships are in the distance
                previewShip.transform.localPosition += new Vector3(i*_boatDistance, 0, 0);

                // Layer 17 is set on the root and the first child, and a hat later copies the
                // root's layer, so the whole ship shares one layer.
                previewShip.layer = 17;

                previewShip.transform.GetChild(0).gameObject.layer = 17;

                var playerAnimator = previewShip.GetComponentsInChildren<Animator>();
                if (playerAnimator != null && playerAnimator.Length > 0)
                {
                    // A random start point in the idle animation keeps the ships from bobbing in
                    // sync.
                    playerAnimator[0].Play("ShipIdle", 0, Random.value);
                }

                if (player.PlayerId.Equals(socialServer.GetPlayerId()))
                {
                    _myPlacement = i;
                }

                var shipMeshFilter = previewShip.GetComponentInChildren<MeshFilter>();
                if (shipMeshFilter != null)
                {
                    shipMeshFilter.mesh = storeConfig.GetMeshForShipId(player.boatId);
                }

                // The hat mesh and its position depend on both the hat id and the ship id, because
                // each hull places the hat differently.
                if (player.HatId > 0)
                {
                    var hatMeshFilter =
                        previewShip.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
                    if (hatMeshFilter != null)
                    {
                        hatMeshFilter.transform.gameObject.layer = previewShip.layer;
                        hatMeshFilter.mesh = storeConfig.GetMeshForHatId(player.HatId);
                        hatMeshFilter.transform.localPosition = storeConfig.GetShipHatPosition(player.boatId);
                    }
                    else
                    {
                        Debug.LogError("Could not find hat mesh filter");
                    }
                }
            }
            _listScroller.SetTotalNumberOfElements(_players.Count);
        }

        /// <summary>
        /// This undoes the currency subscription made in PressForwardButton; in C#, removing a
        /// handler that was never added does nothing. It also stops the offer coroutine and
        /// releases the EditName handler registered in Awake.
        /// </summary>
        public void OnDestroy()
        {
            if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
            {
                SocialServerInterface.Singleton().Data().OnChangeSoftCurrency -= UpdateSoftCurrencyTextLabel;
            }
            StopAllCoroutines();
            SocialServerMessageParser.DeregisterSecureMessageEvent(
                SecureMessageResponse.EditName);
        }

        /// <summary>
        /// The screen counts as active only when this object's CanvasGroup alpha is about 1. While
        /// it is hidden or fading, Update and LateUpdate do nothing.
        /// </summary>
        private bool IsInPostLobby()
        {
            return Mathf.Approximately(transform.GetComponent<CanvasGroup>().alpha, 1f);
        }

        /// <summary>
        /// This is the frame loop of the screen. On the first visible frame it builds the scene,
        /// logs the match, chooses offers, and schedules the scroll to the player's ship one second
        /// later. On every visible frame it then runs the trophy spawners, the counter, the camera
        /// and the store overlay, in that order. Further down it shows the onboarding league
        /// overlay and handles the back key.
        /// </summary>
        public void Update()
        {
            if (IsInPostLobby())
            {
                var cfg = ApplicationConfig.Singleton();
                var ssi = SocialServerInterface.Singleton();
                var data = ssi.Data();
                var now = DateTime.UtcNow;

                // This runs once per scene and must follow SetPlayerScores, because
                // PopulateShipList reads _players.
                if (!_sceneGenerated)
                {
                    IAPInterface.Singleton().LoadProducts();
                    _sceneGenerated = true;   
                    if (_postLobbyGameObject)
                    {
                        _postLobbyGameObject.SetActive(true);
                    }
                    PopulateShipList();
                    _startMoveList = now.AddSeconds(1);

                    CanvasGroupUtils.HideCanvasGroup(_primaryOfferPanel.GetComponent<CanvasGroup>());
                    CanvasGroupUtils.HideCanvasGroup(_secondaryOfferPanel.GetComponent<CanvasGroup>());
                    CanvasGroupUtils.HideCanvasGroup(_hugeOfferPanel.GetComponent<CanvasGroup>());

                    // For example, at placement 0 with TrophyPrizes[0] = 5, a total of 120 and 8
                    // skulls, the logged total is 125 and the logged skull score is 13.
                    var bonusTrophies = 0;
                    if (_myPlacement < cfg.TrophyPrizes.Length)
                    {
                        bonusTrophies = cfg.TrophyPrizes[_myPlacement];
                    }
                    var totalScore = bonusTrophies;
                    if (_players != null && _myPlacement < _players.Count)
                    {
                        totalScore = _players[_myPlacement].TotalTrophies + bonusTrophies;
                        var skullScore = _players[_myPlacement].Skulls + bonusTrophies;
                        BlackfishAnalytics.TrackGame(skullScore, _myPlacement, _players[_myPlacement].Coins);
                    }
                    if (data != null)
                    {
                        BlackfishAnalytics.TrackPlayerData(data.GetNumberOfOwnedShips(), data.GetSoftCurrency(), data.GetFriends().Count, data.GetNumberOfGamesPlayed(), totalScore);
                    } 
                    // Offers are chosen here, before the trophy phase, so that
                    // OnCompletedMoveToMyShip and the position spawner can choose between the Play
                    // and Forward buttons.
                    CheckOffers();

                    if (cfg.StartPostLobbyOnboarding)
                    {
                        BlackfishAnalytics.TrackOnboardingStagesPostGame(1);
                    }
                    // ForceLottery skips the ship row and goes straight to the offers stage. The
                    // scroll check below is skipped for the same mode.
                    if (cfg.ForceLottery)
                    {
                        MoveToOffers();
                    }
                }
                // The username timeout is checked on every visible frame.
                if (_showUsernameTimeout &&
                (now - _sentUsernameToServer).TotalSeconds > _maxWaitTime)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SERVERTIMEOUT");
                    _showUsernameTimeout = false;
                }



                // move camera as needed
                if (!cfg.ForceLottery && now > _startMoveList)
                {
                    _startMoveList = DateTime.MaxValue;
                    MoveToMyShip();
                }

                UpdateThropiesFromGame();
                UpdateThropiesFromPosition();
                UpdateTrophyCounterIfAnimationDone();
                MoveCamera();

                UpdateLoaderOverlay();

                // This shows the onboarding league overlay once, after the move to the ship has
                // finished and every position trophy has spawned and been counted.
                if (ApplicationConfig.Singleton().StartPostLobbyOnboarding && !shownLeague && completedMoveToShip &&
                    _trophiesFromPositionToCreate <= 0 && _spawnedTrophyIconAnimations.Count <= 0)
                {
                    shownLeague = true;
                    BlackfishAnalytics.TrackOnboardingStagesPostGame(4);
                    var overlayText = "Trophies you earn adds to your ranking score. Fill the bar to advance to a higher league and earn prizes";
                    CustomOverlay.ShowWithText("League", overlayText, GameObject.Find("Canvas UI").transform);
                }

                // On Android, and in the editor, Escape acts as the back button. A press that
                // comes too soon after the last one returns from Update early, which also skips
                // the league-event check for that frame.
                if (Application.platform == RuntimePlatform.Android || Application.isEditor)
                {

                    if (Input.GetKey(KeyCode.Escape))
                    {
                        if (cfg.AndroidButtonClickIsToFast())
                        {
                            return;
                        }
                        PressMainMenuButton();
                    }
                }
                
                // Shows at most one pending league event per armed check. The bar is hidden for
                // Elite and for Diamond.
                if (_checkIfHasPromotionToShow && data != null && data.HasLeagueEventToShow())
                {
                    data.ShowLeagueEvent();
                    // The badge shows the league that the data reports after the event is shown.
                    League newLeague = data.GetMyLeagueState().League;
                    if (newLeague == League.Elite || newLeague == League.Diamond)
                    {
                        _barFill.enabled = false;
                        _barGrey.enabled = false;
                        _barBackground.enabled = false;
                        _leagueLevelUpIcon.enabled = false;
                    }
                    _leagueBadge.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite((int)newLeague);
                    if (_playerIdForShipInFocus != null && _playerIdForShipInFocus.Equals(data.GetPlayerId()))
                    {
                        _leagueIcon.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite((int)newLeague);
                    }
                }
            }
        }

        /// <summary>
        /// Marks are positioned after Update has moved the camera and the list, so they stay on
        /// their ships in the same frame.
        /// </summary>
        public void LateUpdate()
        {
            if (IsInPostLobby() && _sceneGenerated)
            {
                UpdatePositionBadgeScreenPositions();
            }
        }

        /// <summary>
        /// These two flags keep the onboarding league overlay from showing before the scroll
        /// finishes, or more than once.
        /// </summary>
        private bool completedMoveToShip = false;
        private bool shownLeague = false;

        /// <summary>
        /// This places one position mark under each ship and keeps the light over the local
        /// player's ship. It assumes eight mark slots. Ship i uses child 7 − padding − i, where
        /// padding = 8 − player count, and unused slots are deactivated. For example, with 8
        /// players ship 0 uses child 7; with 5 players the padding is 3, ship 0 uses child 4, ship
        /// 4 uses child 0, and children 5 to 7 are hidden.
        /// </summary>
        private void UpdatePositionBadgeScreenPositions()
        {
            if (_playerObjects == null || _positionMarks == null || _myShipLight == null || _mainCamera == null)
            {
                return;
            }
            var padding = 8 - _playerObjects.Count;
            for (var i = 0; i < _playerObjects.Count; i++)
            {
                var ship = _playerObjects[i].transform;
                var rectIndex = 7 - padding - i;

                if (rectIndex < _positionMarks.transform.childCount)
                {
                    var rect = _positionMarks.transform.GetChild(rectIndex);
                    // The mark sits half a world unit below the ship, converted to screen space
                    // with z flattened to 0.
                    var newPos = _mainCamera.WorldToScreenPoint(ship.position + Vector3.down*0.5f);
                    newPos.z = 0;
                    rect.position = newPos;
                }
            }

            if (padding > 0)
            {
                for (var i = 0; i < padding; i++)
                {
                    var index = 7 - i;
                    if ( index < _positionMarks.transform.childCount)
                    {
                        var rect = _positionMarks.transform.GetChild(7 - i);
                        rect.gameObject.SetActive(false);
                    }
                }
            }

            if (_myPlacement < _playerObjects.Count)
            {
                var ship = _playerObjects[_myPlacement].transform;
                var newPos = _mainCamera.WorldToScreenPoint(ship.position);
                // The light keeps the ship's screen x but is pinned to the top edge of the camera
                // view.
                newPos.y = _mainCamera.pixelHeight;
                newPos.z = 0;
                _myShipLight.transform.position = newPos;
            }
        }

        /// <summary>
        /// This writes the rating from before the match and plays the label's animation. The
        /// counter then adds one per trophy until it reaches the total again.
        /// </summary>
        private void UpdateRatingTextLabel(int totalRating, int ratingEarned)
        {
            _topRightScoreText.text = ""+(totalRating - ratingEarned);
            _topRightScoreAnimation.Play();
        }

        /// <summary>
        /// During onboarding the label shows 0 until the staged challenge is claimed. After that it
        /// reads the coins from the social data, which must then be loaded.
        /// </summary>
        private void UpdateSoftCurrencyTextLabel()
        {
            if (ApplicationConfig.Singleton().StartPostLobbyOnboarding && !claimedDummyChallenge)
            {
                _topRightCoinScoreText.text = "0";
            }
            else
            {
                _topRightCoinScoreText.text = "" + SocialServerInterface.Singleton().Data().GetSoftCurrency();
            }
        }

        /// <summary>
        /// This switches between the lottery and the post-game UI as one step. The lottery object
        /// and its CanvasGroup are shown and made interactive together, and the post-game group
        /// takes the opposite state.
        /// </summary>
        public void SetLotteryVisible(bool isVisible)
        {
            _lottery.SetActive(isVisible);
            _lotteryUiObject.alpha = isVisible ? 1 : 0;
            _lotteryUiObject.interactable = isVisible;
            _lotteryUiObject.blocksRaycasts = isVisible;
            GameSession.SetCanvasGroupVisible(_postGameUiObject, !isVisible);
        }


        /// <summary>
        /// A click that comes too soon after the last one is ignored. Otherwise a pending ad offer
        /// state is reported once and reset before the lottery opens.
        /// </summary>
        public void ShowLottery()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
            {
                return;
            }
            
            if (_gotAdOffer > -1)
            {
                BlackfishAnalytics.WatchedAdOffer(_gotAdOffer);
                _gotAdOffer = -1;
            }
            SetLotteryVisible(true);
        }

        /// <summary>
        /// On return from the lottery this always shows the Play button, refreshes the coin label
        /// and brings back the exit button.
        /// </summary>
        public void HideLottery()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
            {
                return;
            }
            SetLotteryVisible(false);
            CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Play Button").GetComponent<CanvasGroup>());

            UpdateSoftCurrencyTextLabel();

            _exitButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// The animator state name is built from the placement. For example, "1" plays
        /// Offer1Dropdown and "Big" plays OfferBigDropdown, starting at normalized time 0.2.
        /// </summary>
        private void AnimateOffer(GameObject offerPanel, string placement)
        {
            var offerAnimator = offerPanel.GetComponent<Animator>();
            offerAnimator.Play("Offer" + placement + "Dropdown", 0, 0.2f);
        }

        /// <summary>
        /// The panels drop in on a timeline: the large and primary panels at 0.7 s, the secondary
        /// at 1.3 s, and the Play and exit buttons at 1.8 s, except during onboarding.
        /// </summary>
        private IEnumerator AnimateOffers()
        {
            yield return new WaitForSeconds(0.7f);
            AnimateOffer(_hugeOfferPanel, "Big");
            AnimateOffer(_primaryOfferPanel, "1");

            yield return new WaitForSeconds(0.6f);
            AnimateOffer(_secondaryOfferPanel,"2");

            yield return new WaitForSeconds(0.5f);
            if (!ApplicationConfig.Singleton().StartPostLobbyOnboarding)
            {
                CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Play Button").GetComponent<CanvasGroup>());
                _exitButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// A large-purchase offer in the primary slot takes over the large panel. Otherwise both
        /// small panels are rebuilt from their slots. CheckOffers keeps the secondary slot empty
        /// whenever a large offer is chosen.
        /// </summary>
        private void ShowOffer()
        {
            if (_primaryOffer == OfferType.DirectIAP || _primaryOffer == OfferType.PiggyBank)
            {
                CreateHugeOffer(_primaryOffer);
            }
            else
            {
                CreateOffer(true, _primaryOfferPanel);
                CreateOffer(false, _secondaryOfferPanel);
            }

            UpdateSoftCurrencyTextLabel();
        }



        /// <summary>
        /// When the slot holding toRemove empties, it is refilled with the coin-spending offer if
        /// one is ready. The panel is destroyed instead if no offer is ready or if the other slot
        /// already shows that offer. The matching drop-in then replays, and the Play button flashes
        /// if both slots end up empty.
        /// </summary>
        public void CheckIfShouldShowSoftCurrencyOffer(OfferType toRemove)
        {
            if (_primaryOffer == toRemove)
            {
                _primaryOffer = IsOfferReady(OfferType.SpendCoins) ? OfferType.SpendCoins : OfferType.None;
                if (_primaryOffer == OfferType.None || _secondaryOffer == OfferType.SpendCoins)
                {
                    Destroy(_primaryOfferPanel);
                    _primaryOffer = OfferType.None;
                }
                if (_primaryOfferPanel != null)
                {
                    AnimateOffer(_primaryOfferPanel,"1");
                }
                ShowOffer();
            }
            else if (_secondaryOffer == toRemove)
            {
                _secondaryOffer = IsOfferReady(OfferType.SpendCoins) ? OfferType.SpendCoins : OfferType.None;
                if (_secondaryOffer == OfferType.None || _primaryOffer == OfferType.SpendCoins)
                {
                    Destroy(_secondaryOfferPanel);
                    _secondaryOffer = OfferType.None;
                }
                if (_secondaryOfferPanel != null)
                {
                    AnimateOffer(_secondaryOfferPanel,"2");
                }
                ShowOffer();
            }
            FlashPlayButtonIfNoOffers();
        }

        /// <summary>
        /// This fills the empty slots in the order OfferType values take, with each slot excluding
        /// the other's offer. If the primary slot is still empty, the secondary offer moves up into
        /// it. A large-purchase offer in either slot is moved to the primary slot and the secondary
        /// slot is cleared. Because readiness involves random rolls, calling this again can give
        /// different picks.
        /// </summary>
        public bool CheckOffers()
        {
            // Onboarding always shows the staged daily claim alone.
            if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
            {
                _primaryOffer = OfferType.FakeOnboardingDaily;
                _secondaryOffer = OfferType.None;
                return true;
            }
            if (_primaryOffer == OfferType.None)
            {
                _primaryOffer = GetFirstAvailableOffer(_secondaryOffer);
            }
            if (_secondaryOffer == OfferType.None)
            {
                _secondaryOffer = GetFirstAvailableOffer(_primaryOffer);
            }

            if (_primaryOffer == OfferType.None && _secondaryOffer != OfferType.None)
            {
                _primaryOffer = _secondaryOffer;
                _secondaryOffer = OfferType.None;
            }
            
            if (_primaryOffer == OfferType.DirectIAP || _primaryOffer == OfferType.PiggyBank ||
                _secondaryOffer == OfferType.DirectIAP || _secondaryOffer == OfferType.PiggyBank)
            {
                _primaryOffer = _primaryOffer == OfferType.DirectIAP || _primaryOffer == OfferType.PiggyBank ? _primaryOffer : _secondaryOffer;
                _secondaryOffer = OfferType.None;
            }

            return !NoOffersFound();
        }

        private bool NoOffersFound()
        {
            return _primaryOffer == OfferType.None && _secondaryOffer == OfferType.None;
        }

        /// <summary>
        /// Random.Range with integer bounds excludes the upper bound, so any index in the list can
        /// be picked. An empty list leaves no valid index.
        /// </summary>
        private int FindIAPOfferItem()
        {
            var data = SocialServerInterface.Singleton().Data();
            var list = data.PurchasableShipsNotOwned();
            var randomIndex = Random.Range(0, list.Count);
            return list[randomIndex];
        }

        /// <summary>
        /// Each call rolls its own random values, so the same offer can be ready on one call and
        /// not on the next. For example, PiggyBank needs at least 10 games in total, more than 2
        /// this session, no double-coins ship, and a roll of 0.06 or less. The placement conditions
        /// compare _myPlacement as an index, such as 7 or more for RateApp. Any type not listed is
        /// logged and counts as not ready.
        /// </summary>
        private bool IsOfferReady(OfferType offer)
        {
            var data = SocialServerInterface.Singleton().Data();
            var gamesPlayed = data.GetNumberOfGamesPlayed();
            var gamesPlayedThisSession = data.GetNumberOfGamesPlayedThisSession();
            switch (offer)
            {
                case OfferType.FakeOnboardingDaily:
                    return ApplicationConfig.Singleton().StartPostLobbyOnboarding;
                case OfferType.RewardedAd:
                    return GameSession.NotSeenVideoThisSession && AdInterface.GetInstance().IsRewardedVideoReady() &&
                           data.GetNumberOfAdsLeftToday() > 0 && Random.value > 0.5f;
                case OfferType.ClaimDaily:
                    return data.GetDailyChallengeOfferKey() > 0;
                case OfferType.PiggyBank:
                    return gamesPlayed >= 10 && Random.value <= 0.06f && !data.OwnsDoubleCoinsShip() && gamesPlayedThisSession > 2;
                case OfferType.DirectIAP:
                    return gamesPlayed >= 10 && Random.value <= 0.14f && !data.OwnsAllPurchasableShips() && gamesPlayedThisSession > 2;
                case OfferType.Prestige:
                    return data.GetSoftCurrency() >= 150 && gamesPlayed > 9 && Random.value > 0.5f && data.CanActiveShipGetPrestige(data.GetActiveShipId());
                case OfferType.SpendCoins:
                    return data.GetSoftCurrency() >= 100 && Random.value <= 0.8f;
                case OfferType.NameChange:
                    return Random.value <= 0.5f && !data.HasMadeNameChange() &&
                           data.GetPlayerName().StartsWith(CreateUserLoginController.PREMADE_NAME);
                case OfferType.RateApp:
                    return data.ShouldPromptRateApp() && _myPlacement >= 7 && gamesPlayed > 10 && Random.value <= 0.9f;
                case OfferType.LikeUsOnFacebook:
                    return !data.HasLikedUsOnFacebook() && _myPlacement >= 6 && gamesPlayed > 6 && Random.value <= 0.5f;
                case OfferType.FollowUsOnTwitter:
                    return !data.HasFollowedUsOnTwitter() && _myPlacement >= 6 && gamesPlayed > 6 && Random.value <= 0.5f;
                case OfferType.PrestigeIAP:
                    return Random.value <= 0.05f && data.CanActiveShipGetPrestige(data.GetActiveShipId()) && data.GetShipPrestige(data.GetActiveShipId()) >= 10 && gamesPlayedThisSession > 2;
                case OfferType.None:
                    return true;
            }
            Debug.LogError("Unhandled offer type: " + offer);
            return false;
        }

        /// <summary>
        /// This clears every flag that would make the main menu open a friend or join dialog, then
        /// disconnects from the game server if connected. It reports the ad offer state and ends
        /// onboarding before loading the menu.
        /// </summary>
        public void PressMainMenuButton()
        {
            var applicationConfig = ApplicationConfig.Singleton();
            if (applicationConfig.ClickIsToFast())
            {
                return;
            }
            SoundPlayer.Play("UI/Back");
            applicationConfig.showFriendPlayHostMenuAtMainMenuLoad = false;
            applicationConfig.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
            applicationConfig.autoJoinGameServerAtMainMenuLoad = false;
            applicationConfig.showHostLeftAtMainMenuLoad = false;
            applicationConfig.showGameIsFullAtMainMenuLoad = false;
            applicationConfig.showGameAlreadyStartedAtMainMenuLoad = false;
            applicationConfig.showGameUnavailableAtMainMenuLoad = false;

            var gameServerModule =
                GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
            if (gameServerModule.IsConnected())
            {
                gameServerModule.Disconnect();
            }

            if (_gotAdOffer > -1)
            {
                BlackfishAnalytics.WatchedAdOffer(_gotAdOffer);
                _gotAdOffer = -1;
            }
            applicationConfig.StartPostLobbyOnboarding = false;
            Application.LoadLevel(MenuScenes.MAIN_MENU);
        }

        /// <summary>
        /// This moves to the offers stage. The coin label is first subscribed to currency changes
        /// so that rewards claimed there show at once, and OnDestroy removes the subscription. The
        /// Forward and exit buttons are hidden; AnimateOffers brings the exit button back later
        /// outside onboarding.
        /// </summary>
        public void PressForwardButton()
        {
            var applicationConfig = ApplicationConfig.Singleton();
            if (applicationConfig.ClickIsToFast())
            {
                return;
            }
            SocialServerInterface.Singleton().Data().OnChangeSoftCurrency += UpdateSoftCurrencyTextLabel;
            UpdateSoftCurrencyTextLabel();
            MoveToOffers();
            CanvasGroupUtils.HideCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/Forward Button").GetComponent<CanvasGroup>());
            _exitButton.gameObject.SetActive(false);
            PressPlayButtonSound();
        }

        /// <summary>
        /// A pending league event is shown first, and the press goes no further, so a second press
        /// is needed to leave. Otherwise the main menu is told to join a game automatically, unless
        /// a friend game is set up.
        /// </summary>
        public void PressPlayButton()
        {
            var applicationConfig = ApplicationConfig.Singleton();
            if (applicationConfig.ClickIsToFast())
            {
                return;
            }

            var data = SocialServerInterface.Singleton().Data();
            if (data != null && data.HasLeagueEventToShow())
            {
                data.ShowLeagueEvent();
                return;
            }

            if (applicationConfig.autoFriendPlayMenuAsGuestAtMainMenuLoad ||
                applicationConfig.showFriendPlayHostMenuAtMainMenuLoad)
            {
                applicationConfig.autoJoinGameServerAtMainMenuLoad = false;
            }
            else
            {
                applicationConfig.autoJoinGameServerAtMainMenuLoad = true;
            }

            if (_gotAdOffer > -1)
            {
                BlackfishAnalytics.WatchedAdOffer(_gotAdOffer);
                _gotAdOffer = -1;
            }
            // This stops the drop-in coroutine before the scene changes so it cannot touch the
            // buttons afterwards.
            StopCoroutine("AnimateOffers");
            applicationConfig.StartPostLobbyOnboarding = false;
            Application.LoadLevel(MenuScenes.MAIN_MENU);
            
        }

        public void PressPlayButtonSound()
        {
            SoundPlayer.Play("UI/Button");
        }


        public void CloseNameOverlay()
        {
            CanvasGroupUtils.HideCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/UsernamePanel").GetComponent<CanvasGroup>());
        }

        /// <summary>
        /// A response resets the send time to MinValue, so ChangeName accepts a new attempt at
        /// once, and it stops the timeout message. Each known error code maps to its own localized
        /// text. On success the message is cast to ChangeUsernameResponse, and its name and code
        /// are stored locally.
        /// </summary>
        public void EditNameServerResponse(SocialServerResponse message)
        {
            _sentUsernameToServer = DateTime.MinValue;
            _showUsernameTimeout = false;
            if (message.ErrorCode != ServerError.SUCCESS)
            {
                if (message.ErrorCode == ServerError.NotEnoughGems)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("CANTAFFORDNAME");
                }
                else if (message.ErrorCode == ServerError.ThisIsNotANewUsername)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("NOTANEWNAME");
                }
                else if (message.ErrorCode == ServerError.UsernameBanned)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("NEWNAMEBANNED");
                }
                else
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SOMETHINGWENTWRONG");
                }
            }
            else
            {
                _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("USERNAMEUPDATED");
                var editPlayerName = (ChangeUsernameResponse) message;
                SocialServerInterface.Singleton().Data().SetNewUsername(editPlayerName.Username, editPlayerName.UsernameCode);
                BlackfishAnalytics.TrackChangeUsernameStages(3);
            }
        }

        /// <summary>
        /// The Play button flashes only when both offer slots are empty.
        /// </summary>
        private void FlashPlayButtonIfNoOffers()
        {
            if (NoOffersFound())
            {
                _playButtonAnimator.gameObject.SetActive(true);
                _playButtonAnimator.Play("OfferFlash", 0, 0f);
            }
        }

        /// <summary>
        /// Sends are throttled to one per _maxWaitTime seconds unless a response resets the clock.
        /// Spaces are removed only after the emptiness check, so "  Bob " is sent as "Bob", and a
        /// spaces-only entry goes to the validator as an empty string. A valid name starts the
        /// timeout and shows the updating text. A result the branches do not list leaves the
        /// feedback text unchanged.
        /// </summary>
        public void ChangeName()
        {
            var inputfieldUsername =
                GameObject.Find("Canvas UI/Postgame UI/UsernamePanel/Panel/Username/Username Inputfield")
                    .GetComponent<InputField>();
            if ((DateTime.UtcNow - _sentUsernameToServer).TotalSeconds < _maxWaitTime)
            {
                return;
            }
            var username = inputfieldUsername.text;
            if (username.Length > 0)
            {
                username = username.Replace(" ", string.Empty);
                var usernameCheck = TextInputValidator.IsUsernameValid(username);
                if (usernameCheck == TextInputResult.OK)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("UPDATINGUSERNAME");
                    _sentUsernameToServer = DateTime.UtcNow;
                    _showUsernameTimeout = true;
                    SocialServerInterface.Singleton().SendChangeUsernameMessage(username);
                }
                else if (usernameCheck == TextInputResult.SHORT)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SHORTUSERNAME");
                }
                else if (usernameCheck == TextInputResult.LONG)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("LONGUSERNAME");
                }
                else if (usernameCheck == TextInputResult.INVALIDCHAR)
                {
                    _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("INVALIDCHARACTERS");
                }
            }
            else
            {
                _usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("ENTERUSERNAME");
            }
        }

        /// <summary>
        /// Enum.GetValues returns the values sorted by their underlying numbers, so that order sets
        /// the priority. None and the excluded type are skipped, and None is returned when nothing
        /// is ready.
        /// </summary>
        private OfferType GetFirstAvailableOffer(OfferType excluded)
        {
            var offers = (OfferType[]) Enum.GetValues(typeof (OfferType));
            for (var i = 0; i < offers.Length; i++)
            {
                if (offers[i] == OfferType.None)
                {
                    continue;
                }
                if (offers[i] == excluded)
                {
                    continue;
                }
                if (IsOfferReady(offers[i]))
                {
                    return offers[i];
                }
            }
            return OfferType.None;
        }

        /// <summary>
        /// This builds one small offer panel from its slot. A destroyed panel is skipped and an
        /// empty slot hides it. Each offer type sets the text, the background, the icon and one
        /// click handler. The handlers capture primary and offerPanel, so a click clears the slot
        /// and destroys the panel it was built for. Types with no case here, such as the
        /// large-purchase ones, hide the panel.
        /// </summary>
        private void CreateOffer(bool primary, GameObject offerPanel)
        {
            if (offerPanel == null)
            {
                return;
            }
            var offerText = offerPanel.transform.Find("Description Text").GetComponent<Text>();

            var offerImage = offerPanel.transform.Find("Background Image").GetComponent<Image>();
            var offerButtonImage = offerPanel.transform.Find("Offer Button/Offer Icon").GetComponent<Image>();
            offerButtonImage.enabled = true;

            var offerButtonText = offerPanel.transform.Find("Offer Button/Price Text").GetComponent<Text>();
            var offerButton = offerPanel.transform.Find("Offer Button").GetComponent<Button>();

            var socialServerData = SocialServerInterface.Singleton().Data();
            
            // Each panel reads its own slot, so the same method serves both panels.
            var offer = primary ? _primaryOffer : _secondaryOffer;
            if (offer == OfferType.None)
            {
                CanvasGroupUtils.HideCanvasGroup(offerPanel.GetComponent<CanvasGroup>());
                return;
            }
            if (offerText != null && offerImage != null)
            {
                var success = true;
                var pointerClick = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
                pointerClick.callback = new EventTrigger.TriggerEvent();

                switch (offer)
                {
                    case OfferType.RewardedAd:
                        offerText.text = "WATCH A VIDEO - EARN 40 COINS";
                        // The reward text doubles to 80 coins when the player owns the
                        // double-coins ship.
                        if (SocialServerInterface.Singleton().Data().OwnsDoubleCoinsShip())
                        {
                            offerText.text = "WATCH A VIDEO - EARN 80 COINS";
                        }
                        offerImage.sprite = _yellowOfferBackground;
                        offerButtonImage.sprite = _videoAdRewardButtonIcon;
                        // Building this panel records that an ad offer was made; a click upgrades
                        // the state to 1 for the analytics report.
                        _gotAdOffer = 0;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                if (ApplicationConfig.Singleton().ClickIsToFast())
                                {
                                    return;
                                }
                                _gotAdOffer = 1;
                                SoundPlayer.Play("UI/Button");
                                // The social connection is kept alive while the ad runs. The local
                                // count of ads left today goes down and the count of ads seen goes
                                // up before the ad starts.
                                SocialServerModule.keepSocialConnectionAlive = true;
                                BlackfishAnalytics.WatchedVideoAd(SocialServerInterface.Singleton().Data().GetNumberOfAdsSeen());
                                socialServerData.DecrementNumberOfAdsLeftToday();
                                socialServerData.IncrementNumberOfAdsSeen();
                                AdInterface.GetInstance().ShowRewardedVideo();
                                GameSession.NotSeenVideoThisSession = false;
                            });
                        break;
                    case OfferType.SpendCoins:
                        offerText.text = "OPEN MYSTERY GIFTS, WIN BOATS AND HATS";
                        offerImage.sprite = _redOfferBackground;
                        offerButtonImage.sprite = _buyBoatButtonIcon;
                        // This handler has no click throttle of its own, because ShowLottery
                        // applies one. It opens the lottery in its default mode and then retires
                        // this panel.
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
                                {
                                    BlackfishAnalytics.TrackOnboardingStagesPostGame(7);
                                }
                                SoundPlayer.Play("UI/Button");
                                ShowLottery();
                                _lotteryUiObject.GetComponent<LotteryController>().OnShowLottery();

                                if (primary)
                                {
                                    _primaryOffer = OfferType.None;
                                }
                                else
                                {
                                    _secondaryOffer = OfferType.None;
                                }
                                Destroy(offerPanel);
                                FlashPlayButtonIfNoOffers();
                            });
                        break;
                    case OfferType.Prestige:
                        offerText.text = "GET PRESTIGE FOR YOUR BOAT!";
                        offerImage.sprite = _redOfferBackground;
                        offerButtonImage.sprite = _buyPrestigeIcon;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                SoundPlayer.Play("UI/Button");
                                ShowLottery();
                                _lotteryUiObject.GetComponent<LotteryController>().OnShowBuyPrestige();
                                if (primary)
                                {
                                    _primaryOffer = OfferType.None;
                                }
                                else
                                {
                                    _secondaryOffer = OfferType.None;
                                }
                                Destroy(offerPanel);
                                FlashPlayButtonIfNoOffers();
                            });
                        break;
                    case OfferType.PrestigeIAP:
                        // The offer applies to the ship the player is currently sailing. The
                        // amount in the text depends on its tier: 10, 15, 20 or 25 for tiers 1 to
                        // 4. Other tiers leave the text as it was.
                        _offerReward = SocialServerInterface.Singleton().Data().GetActiveShipId();
                        offerButtonText.text = IAPInterface.Singleton().getPriceText(_offerReward);
                        var title = StoreConfig.Singleton().GetShipTitle(_offerReward).ToUpper();
                        var tier = StoreConfig.Singleton().GetShipTier(_offerReward);
                        if (tier == 1)
                        {
                            offerText.text = "GET 10 PRESTIGE FOR " + title + "!"; 
                        }
                        else if (tier == 2)
                        {
                            offerText.text = "GET 15 PRESTIGE FOR " + title + "!";
                        }
                        else if (tier == 3)
                        {
                            offerText.text = "GET 20 PRESTIGE FOR " + title + "!";
                        }
                        else if (tier == 4)
                        {
                            offerText.text = "GET 25 PRESTIGE FOR " + title + "!";
                        }
                        offerImage.sprite = _redOfferBackground;
                        offerButtonImage.sprite = _buyPrestigeIcon;
                        // The icon is hidden so that the price text stands alone on the button.
                        offerButtonImage.enabled = false;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                if (ApplicationConfig.Singleton().ClickIsToFast())
                                {
                                    return;
                                }
                                SoundPlayer.Play("UI/ClaimOffer");
                                SocialServerModule.keepSocialConnectionAlive = true;

                                // The loading overlay and its timeout start only if the store
                                // accepts the purchase request. The panel is destroyed either way.
                                if (IAPInterface.Singleton().BuyItem(_offerReward))
                                {
                                    _storeTimeOutStart = DateTime.UtcNow;
                                    _showTimeoutWarning = true;
                                    _loadingOverlay.ShowLoadingScreen();
                                    _loadingOverlay.SetLoaderText("Contacting store");
                                }

                                Destroy(offerPanel);
                            });
                        break;
                    case OfferType.NameChange:
                        offerText.text = "CHOOSE YOUR NAME";
                        offerImage.sprite = _greenOfferBackground;
                        offerButtonImage.sprite = _changeNameIcon;
                        BlackfishAnalytics.TrackChangeUsernameStages(1);
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                if (ApplicationConfig.Singleton().ClickIsToFast())
                                {
                                    return;
                                }
                                BlackfishAnalytics.TrackChangeUsernameStages(2);
                                CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Postgame UI/UsernamePanel").GetComponent<CanvasGroup>());
                                Destroy(offerPanel);
                            });
                        break;
                    case OfferType.ClaimDaily:
                        // The text comes from the award named by the daily challenge key, and the
                        // coin part is added only when the award pays coins. Clicking sends the
                        // claim and leaves the panel and slot as they are here.
                        var key = SocialServerInterface.Singleton().Data().GetDailyChallengeOfferKey();
                        var challengeTitle = AwardsConfig.Singleton().GetAwardTitle(key);
                        var reward = AwardsConfig.Singleton().GetAwardSoftCurrencyPrize(key);
                        offerText.text = "CLAIM '" + challengeTitle.ToUpper() + "' CHALLENGE";
                        if (reward > 0)
                        {
                            offerText.text += " - EARN " + reward + " COINS";
                        }
                        offerImage.sprite = _greenOfferBackground;
                        offerButtonImage.sprite = _claimDailyButtonIcon;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                if (ApplicationConfig.Singleton().ClickIsToFast())
                                {
                                    return;
                                }
                                SoundPlayer.Play("UI/ClaimOffer");
                                SocialServerInterface.Singleton().SendClaimDailyChallengeMessage();
                                BlackfishAnalytics.ClaimedDailyChallenge(1);
                            });
                        break;
                    case OfferType.RateApp:
                        offerText.text = "RATE THE GAME";
                        offerImage.sprite = _greenOfferBackground;
                        offerButtonImage.sprite = _rateUsIcon;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                SoundPlayer.Play("UI/Button");
                                SocialServerModule.keepSocialConnectionAlive = true;

                                // This marks the app as rated on the server and locally before
                                // opening the store page for the current platform. Other platforms
                                // open nothing.
                                SocialServerInterface.Singleton().SendStringToEntryPoint(
                                    new SetRatedAppStateRequest(RateAppState.Rated).Serialize());
                                socialServerData.SetHasRatedApp();
                                BlackfishAnalytics.RateApp();
                                if (Application.platform == RuntimePlatform.Android)
                                {
                                    Application.OpenURL("market://details?id=YOUR_APP_PACKAGE_ID");
                                }
                                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                                {
                                    Application.OpenURL("https://itunes.apple.com/app/idYOUR_APP_ID");
                                }

                                if (primary)
                                {
                                    _primaryOffer = OfferType.None;
                                }
                                else
                                {
                                    _secondaryOffer = OfferType.None;
                                }
                                Destroy(offerPanel);
                                FlashPlayButtonIfNoOffers();
                            });
                        break;
                    case OfferType.LikeUsOnFacebook:
                        offerText.text = "LIKE SHIPREKT ON FACEBOOK - EARN 25 COINS";
                        offerImage.sprite = _greenOfferBackground;
                        offerButtonImage.sprite = _likeUsOnFacebookIcon;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                SoundPlayer.Play("UI/Button");
                                SocialServerModule.keepSocialConnectionAlive = true;

                                // The server is asked to grant coins for this action, and the
                                // local flag keeps IsOfferReady from offering it again.
                                SocialServerInterface.Singleton().SendStringToEntryPoint(
                                    new EarnCoinsRequest(2).Serialize());
                                socialServerData.SetHasLikedUsOnFacebook();
                                BlackfishAnalytics.LikeFacebook();
                                Application.OpenURL("https://www.facebook.com/YOUR_PAGE_NAME");

                                if (primary)
                                {
                                    _primaryOffer = OfferType.None;
                                }
                                else
                                {
                                    _secondaryOffer = OfferType.None;
                                }
                                Destroy(offerPanel);
                                FlashPlayButtonIfNoOffers();
                            });
                        break;
                    case OfferType.FollowUsOnTwitter:
                        offerText.text = "FOLLOW SHIPREKT ON TWITTER - EARN 25 COINS";
                        offerImage.sprite = _greenOfferBackground;
                        offerButtonImage.sprite = _followUsOnTwitterIcon;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                SoundPlayer.Play("UI/Button");
                                SocialServerModule.keepSocialConnectionAlive = true;

                                SocialServerInterface.Singleton().SendStringToEntryPoint(
                                    new EarnCoinsRequest(3).Serialize());
                                socialServerData.SetHasFollowedUsOnTwitter();
                                BlackfishAnalytics.FollowTwitter();
                                Application.OpenURL("https://twitter.com/YOUR_ACCOUNT_NAME");
                                if (primary)
                                {
                                    _primaryOffer = OfferType.None;
                                }
                                else
                                {
                                    _secondaryOffer = OfferType.None;
                                }
                                Destroy(offerPanel);
                                FlashPlayButtonIfNoOffers();
                            });
                        break;
                    // The staged onboarding claim calls OnClaimedOnboardingFakeChallenge and
                    // contacts no server.
                    case OfferType.FakeOnboardingDaily:
                        offerText.text = "CLAIM 'SHOW THEM YOUR SKILLS' CHALLENGE - EARN 100 COINS";
                        offerImage.sprite = _greenOfferBackground;
                        offerButtonImage.sprite = _claimDailyButtonIcon;
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                if (ApplicationConfig.Singleton().ClickIsToFast())
                                {
                                    return;
                                }
                                SoundPlayer.Play("UI/ClaimOffer");
                                OnClaimedOnboardingFakeChallenge();
                            });
                        break;
                    default:
                        success = false;
                        break;
                }
                // Clearing before adding means a rebuilt panel keeps exactly one click handler.
                offerButton.GetComponent<EventTrigger>().triggers.Clear();
                offerButton.GetComponent<EventTrigger>().triggers.Add(pointerClick);
                if (success)
                {
                    CanvasGroupUtils.ShowCanvasGroup(offerPanel.GetComponent<CanvasGroup>());
                }
                else
                {
                    CanvasGroupUtils.HideCanvasGroup(offerPanel.GetComponent<CanvasGroup>());
                }
            }
            else
            {
                Debug.LogWarning("Could not find offer icons.");
                CanvasGroupUtils.HideCanvasGroup(offerPanel.GetComponent<CanvasGroup>());
            }
        }

        /// <summary>
        /// This builds the large purchase panel. It chooses a ship, using the fixed id 1016 for
        /// PiggyBank, shows the plate for that ship's tier at prestige 1, its title, price and
        /// mesh, and aims the preview camera using the ship's offset. The coins banner is shown
        /// only for PiggyBank. Showing the panel hides the top-right counter panel, and hiding it
        /// brings the counter back.
        /// </summary>
        private void CreateHugeOffer(OfferType offerType)
        {
            if (_hugeOfferPanel == null)
            {
                return;
            }
            var offerImage = _hugeOfferPanel.transform.Find("Preview Panel/Prize Display").GetComponent<Image>();
            var offerText = offerImage.transform.Find("Prize Name Text").GetComponent<Text>();

            var offerButtonText = _hugeOfferPanel.transform.Find("Offer Button/Price Text").GetComponent<Text>();
            var offerButton = _hugeOfferPanel.transform.Find("Offer Button").GetComponent<Button>();
            var storeConfig = StoreConfig.Singleton();
            if (offerType == OfferType.None)
            {
                CanvasGroupUtils.HideCanvasGroup(_hugeOfferPanel.GetComponent<CanvasGroup>());
                return;
            }
            if (offerText != null && offerButtonText != null)
            {
                var success = true;
                var pointerClick = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
                pointerClick.callback = new EventTrigger.TriggerEvent();
                // A random ship is picked first, even for PiggyBank, whose fixed id then replaces
                // it.
                _offerReward = FindIAPOfferItem();

                _offerReward = offerType == OfferType.PiggyBank ? 1016 : _offerReward;
                offerImage.sprite = ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(storeConfig.GetShipTier(_offerReward), 1);
                offerText.text = storeConfig.GetShipTitle(_offerReward).ToUpper();
                offerButtonText.text = IAPInterface.Singleton().getPriceText(_offerReward);
                _offerShipMesh.mesh = storeConfig.GetMeshForShipId(_offerReward);
                _offerCamera.transform.localPosition = ApplicationConfig.IngamePreviewCameraPosition +
                                                       storeConfig.GetShipCameraOffset(_offerReward);

                CanvasGroupUtils.HideCanvasGroup(_hugeOfferPanel.transform.Find("Preview Panel/Coins Banner").GetComponent<CanvasGroup>());
                switch (offerType)
                {
                    case OfferType.PiggyBank:
                        CanvasGroupUtils.ShowCanvasGroup(_hugeOfferPanel.transform.Find("Preview Panel/Coins Banner").GetComponent<CanvasGroup>());
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                SoundPlayer.Play("UI/ClaimOffer");
                                SocialServerModule.keepSocialConnectionAlive = true;

                                // As with the small purchase offers, the loading overlay and its
                                // timeout start only when the store accepts the request.
                                if (IAPInterface.Singleton().BuyItem(_offerReward))
                                {
                                    _storeTimeOutStart = DateTime.UtcNow;
                                    _showTimeoutWarning = true;
                                    _loadingOverlay.ShowLoadingScreen();
                                    _loadingOverlay.SetLoaderText("Contacting store");
                                }
                            });
                        break;
                    case OfferType.DirectIAP:
                        pointerClick.callback.AddListener(
                            delegate(BaseEventData eventData)
                            {
                                SoundPlayer.Play("UI/ClaimOffer");
                                SocialServerModule.keepSocialConnectionAlive = true;

                                if (IAPInterface.Singleton().BuyItem(_offerReward))
                                {
                                    _storeTimeOutStart = DateTime.UtcNow;
                                    _showTimeoutWarning = true;
                                    _loadingOverlay.ShowLoadingScreen();
                                    _loadingOverlay.SetLoaderText("Contacting store");
                                }
                            });
                        break;
                    default:
                        success = false;
                        break;
                }
                offerButton.GetComponent<EventTrigger>().triggers.Clear();
                offerButton.GetComponent<EventTrigger>().triggers.Add(pointerClick);
                if (success)
                {
                    CanvasGroupUtils.ShowCanvasGroup(_hugeOfferPanel.GetComponent<CanvasGroup>());
                    _topRightPanelAnimator.gameObject.SetActive(false);
                }
                else
                {
                    CanvasGroupUtils.HideCanvasGroup(_hugeOfferPanel.GetComponent<CanvasGroup>());
                    _topRightPanelAnimator.gameObject.SetActive(true);
                }
            }
            else
            {
                Debug.LogWarning("Could not find offer objects.");
                CanvasGroupUtils.HideCanvasGroup(_hugeOfferPanel.GetComponent<CanvasGroup>());
                _topRightPanelAnimator.gameObject.SetActive(true);
            }
        }
    }
}
