/*
 * Drives the in-game and kill-screen UI. Awake loads two prefabs and caches the kill-screen
 * widgets by their scene hierarchy paths, so those objects must exist when the component wakes.
 * Start spawns the onboarding level when a config flag asks for it. Update turns the back key into
 * a leave-game confirmation whose action disconnects from the game server and loads the main menu.
 * SetKillScreenText and UpdateRespawnText fill the kill screen from values their callers pass in.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    using Assets.Scripts.com.syvefen.blackfish.utils;
    using UnityEngine;
    using UnityEngine.UI;
    using Assets.Scripts.com.syvefen.blackfish.config;
    using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
    using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
    using System.Collections.Generic;

    public class IngameController : MonoBehaviour
    {
        private GameObject _playerScoreEntry;
        private GameObject _onboardingPrefab;
        private Text _killerNameText;
        private Text _killerStarText;
        private Text _killScreenRespawnText;

        private Image _killerShipBackground;
        private Image _killerShipStarBackground;
        private Image _killerLeagueBadge;
        private CanvasGroup _killerPresigeCanvasGroup;

        private CanvasGroup _inGameCanvasGroup;
        private CanvasGroup _killCamCanvasGroup;
        /// <summary>
        /// Starts at -1 so the first call with a non-negative value writes the text.
        /// </summary>
        private int _lastRespawnNumber = -1;
        private bool _leaveWarningActive;

        public void Awake()
        {
            _playerScoreEntry = (GameObject)Resources.Load("Prefabs/UI/Postgame/Player Score Entry");
            _onboardingPrefab = Resources.Load<GameObject>("Prefabs/Ingame/Levels/Onboarding");

            _inGameCanvasGroup = GameObject.Find("Canvas UI/Ingame UI").GetComponent<CanvasGroup>();
            _killCamCanvasGroup = GameObject.Find("Canvas UI/Kill Screen UI").GetComponent<CanvasGroup>();

            _killerNameText = GameObject.Find("Canvas UI/Kill Screen UI/Killer Container/Killer Name Plate/Player Name Text").GetComponent<Text>();
            _killerStarText = GameObject.Find("Canvas UI/Kill Screen UI/Killer Container/Killer Name Plate/Player Star/Player Star Text").GetComponent<Text>();
            _killerShipBackground = GameObject.Find("Canvas UI/Kill Screen UI/Killer Container/Killer Name Plate").GetComponent<Image>();
            _killerShipStarBackground = GameObject.Find("Canvas UI/Kill Screen UI/Killer Container/Killer Name Plate/Player Star").GetComponent<Image>();
            _killerLeagueBadge = GameObject.Find("Canvas UI/Kill Screen UI/Killer Container/Killer Name Plate/Player League").GetComponent<Image>();
            _killScreenRespawnText = GameObject.Find("Canvas UI/Kill Screen UI/Respawn Text Container/Respawn Text").GetComponent<Text>();
            _killerPresigeCanvasGroup = GameObject.Find("Canvas UI/Kill Screen UI/Killer Container/Killer Name Plate/Player Star").GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// The onboarding level is spawned when StartGameOnboarding, ForceStartPostLobby or
        /// ForceLottery is set in ApplicationConfig.
        /// </summary>
        public void Start()
        {
            _leaveWarningActive = false;

            if (ApplicationConfig.Singleton().StartGameOnboarding)
            {
                StartGameOnboarding();
            }
            else if (ApplicationConfig.Singleton().ForceStartPostLobby || ApplicationConfig.Singleton().ForceLottery)
            {
                StartGameOnboarding();
            }
        }

        /// <summary>
        /// Places the onboarding prefab at the origin and deactivates the object named Caribbean
        /// when the scene has an active one.
        /// </summary>
        private void StartGameOnboarding()
        {
            GameObject.Instantiate(_onboardingPrefab, Vector3.zero, Quaternion.identity);
            GameObject caribbean = GameObject.Find("Caribbean");
            if (caribbean)
            {
                caribbean.SetActive(false);
            }
        }

        public void Update()
        {
            // Unity reports the Android back button as KeyCode.Escape; the editor check lets the
            // same key work there.
            if (Application.platform == RuntimePlatform.Android || Application.isEditor == true)
            {
                // GetKey stays true on every frame the key is held, so a press is acted on only
                // when AndroidButtonClickIsToFast returns false.
                if (Input.GetKey(KeyCode.Escape))
                {
                    // Acts only while the in-game UI or the kill screen is fully shown, so the
                    // back key does nothing over other screens.
                    if (_inGameCanvasGroup.alpha == 1 || _killCamCanvasGroup.alpha == 1)
                    {
                        if (ApplicationConfig.Singleton().AndroidButtonClickIsToFast()) return;

                        // A second press while the warning is up closes it instead of stacking
                        // another overlay. _leaveWarningActive is reset only here and in Start.
                        if (_leaveWarningActive)
                        {
                            _leaveWarningActive = false;
                            CustomOverlay.DeleteActiveOverlay();
                        }
                        else
                        {
                            _leaveWarningActive = true;
                            CustomOverlay.ShowWithTextAndActionAndNoChoice("LEAVE THIS GAME?", "LEAVING A GAME WILL RESULT IN LOSS OF RATING", GameObject.Find("Canvas UI").transform,
                                () => 
                                {
                                    // Disconnects first, then cleans up the current session only
                                    // if one exists.
                                    GameServerModule gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
                                    gameServerModule.Disconnect();
                                    if (gameServerModule.GetCurrentGameSession() != null)
                                    {
                                        gameServerModule.GetCurrentGameSession().CleanUp();
                                    }
                                    ApplicationConfig config = ApplicationConfig.Singleton();
                                    // These ApplicationConfig flags are set false before the main
                                    // menu scene is loaded.
                                    config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
                                    config.showFriendPlayHostMenuAtMainMenuLoad = false;
                                    config.autoJoinGameServerAtMainMenuLoad = false;
                                    config.StartGameOnboarding = false;
                                    config.StartPostLobbyOnboarding = false;
                                    Application.LoadLevel(MenuScenes.MAIN_MENU);
                                }
                            );
                        }
                        Debug.Log("back to main");
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new score row: placementIndex 0 shows "1.", an Overtime of 15 shows "+15", and
        /// zero or negative overtime shows "-". The row is returned without a parent.
        /// </summary>
        private GameObject CreateScoreObject(PlayerScore playerScore, int placementIndex)
        {
            var scoreResultObject = Instantiate(_playerScoreEntry);

            scoreResultObject.transform.FindChild("Player Name Entry").GetComponent<Text>().text = playerScore.Username;
            scoreResultObject.transform.FindChild("Player Placement Entry").GetComponent<Text>().text = (placementIndex + 1) + ".";
            scoreResultObject.transform.FindChild("Kills Stat").GetComponent<Text>().text = playerScore.Kills.ToString();

            var timeText = "-";
            if (playerScore.Overtime > 0)
            {
                timeText = "+" + playerScore.Overtime;
            }
            scoreResultObject.transform.FindChild("Time Stat").GetComponent<Text>().text = timeText;
            scoreResultObject.transform.FindChild("Skulls Stat").GetComponent<Text>().text = playerScore.Skulls.ToString();

            return scoreResultObject;
        }

        public void PopulateScoreList(List<PlayerScore> playerScores)
        {

        }

        /// <summary>
        /// A prestige of 0 or less hides the star by setting its canvas group alpha to 0, though
        /// the star text is still written. A negative league hides the badge. The plate and star
        /// sprites are chosen by tier and prestige through ShipPlateHelper.
        /// </summary>
        public void SetKillScreenText(string killerName, int skulls, int shipPrestige, int shipTier, int myPlayerSessionSkulls, int league)
        {
            _killerNameText.text = killerName;

            _killerStarText.text = shipPrestige.ToString();
            if (shipPrestige <= 0)
            {
                _killerPresigeCanvasGroup.alpha = 0;
            }
            else
            {
                _killerPresigeCanvasGroup.alpha = 1;
            }
            _killerShipBackground.sprite = ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(shipTier, shipPrestige);
            _killerShipStarBackground.sprite = ShipPlateHelper.Singleton().GetStarSpriteBasedOnTierAndPrestige(shipTier, shipPrestige);

            if (league >= 0)
            {
                _killerLeagueBadge.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite(league);
                _killerLeagueBadge.enabled = true;
            }
            else
            {
                _killerLeagueBadge.enabled = false;
            }
        }

        /// <summary>
        /// Rewrites the text only when the value changes. The display counts down from 4, so
        /// passing 1 shows "RESPAWN IN 3 SECONDS".
        /// </summary>
        public void UpdateRespawnText(int secondsToRespawn)
        {
            if (secondsToRespawn != _lastRespawnNumber)
            {
                _lastRespawnNumber = secondsToRespawn;
                int secondsToRespawnToDisplay = 4 - secondsToRespawn;
                _killScreenRespawnText.text = "RESPAWN IN " + secondsToRespawnToDisplay + " SECONDS";
            }
        }
    }
}
