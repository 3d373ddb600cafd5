/*
 * Runs a scripted tutorial match in which every score, heart and placement is kept in locally
 * created Client records. CreateMyPlayer, CreateMyBot and the two bot factories each add their
 * Client to one shared list and hook kill and damage callbacks on their Ship. A numbered
 * onboarding state advances through OnNewOnboardingState, driven by ship events, overlay callbacks
 * and Update's polling of distances and wall-clock deadlines. Overlays set Time.timeScale to 0 and
 * their callbacks restore it. At the end the clients are ranked by skulls, given position trophies
 * and passed to the post-game UI. Awake must have run before Start, because actor setup reads UI
 * references found there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.com.syvefen.blackfish.ai;
using Assets.Scripts.com.syvefen.blackfish.analytics;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.player;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    public class Onboarding : MonoBehaviour
    {
        /// <summary>
        /// Deadline for the "killed first enemy" popup. DateTime.MaxValue means disarmed. State 11
        /// sets it two seconds ahead, Update calls ShowPopup once it has passed, and ShowPopup puts
        /// it back to MaxValue so the popup appears only once.
        /// </summary>
        private DateTime _killedFirstEnemyTimer = DateTime.MaxValue;
        private CanvasGroup _countdownText;
        private CanvasGroup aimingHelperGroup;
        /// <summary>
        /// Ten cannon charge images, Cannon1 to Cannon10 under the aim dragger. Awake fills the
        /// list and CreateMyPlayer hands it to the player.
        /// </summary>
        private List<Image> _cannonChargeMarkers;
        private Image aimingHelperDragger;
        /// <summary>
        /// Ship identities are fixed in this scene: 1 is the local player, 2 the target-practice
        /// bot, 3 and 4 the moving bots, and 5 to 8 the final-battle bots. GetGameObjectForId and
        /// the client factories rely on this mapping.
        /// </summary>
        private Player MyPlayerObject;
        private Bot MyBotObject;
        private Bot MovingBot1;
        private Bot MovingBot2;
        private Bot BattleBot1;
        private Bot BattleBot2;
        private Bot BattleBot3;
        private Bot BattleBot4;
        private GameObject MyPlayerGameObject;
        private GameObject MyBotGameObject;
        private GameObject _mostWantedTracker;
        private GameObject[] _spawnPoints;
        /// <summary>
        /// Refers to the same tagged object as _postGameUiObject further down. GoToPostLobby uses
        /// this field, while the end-of-match code in Update uses the other one.
        /// </summary>
        private CanvasGroup _postGameUIObject;
        private CanvasGroup _ingameUIObject;

        private Button _playButton;
        private Button _exitButton;
        private Button _exitLotteyButton;
        private GameObject aimHelper;
        private Animator _leftJumpAnimator;
        private Animator _rightJumpAnimator;
        private Image _leftBarrelRollButton;
        /// <summary>
        /// The state most recently passed to OnNewOnboardingState. Update branches on 7, 8, 12, 14,
        /// 16 and 17, and DummyBotOnKilled checks for 14.
        /// </summary>
        private int currentOnboardingState;

        private Sprite _barrelRollNormal;
        private Sprite _barrelRollNormalFlash;
        private Sprite _jumpButtonNormal;

        /// <summary>
        /// Takes 0 or 1. In state 7, Update swaps it every 150 ms to flash the barrel-roll button,
        /// and state 8 puts the normal sprite back if the flash was left showing.
        /// </summary>
        private int _barrelRollFlashState;
        /// <summary>
        /// Next wall-clock time at which the flash may toggle. DateTime is used rather than game
        /// time, so the flashing continues while state 7 has timeScale at 0.
        /// </summary>
        private DateTime _newFlashTime = DateTime.UtcNow;

        private Image _onboardingArrow;
        /// <summary>
        /// Local position that the arrow bobs around. The state that reparents the arrow sets it,
        /// and Update adds a sine offset to it each frame.
        /// </summary>
        private Vector3 _onboardingArrowOffset;
        private Transform leftTurnTransform;
        private Transform rightTurnTranform;
        private Transform leftBarrelTransform;
        /// <summary>
        /// Start time of the arrow bob, reset whenever the arrow is shown so the motion begins at
        /// phase zero.
        /// </summary>
        private DateTime _onboardingArrowAnimationStart = DateTime.UtcNow;

        /// <summary>
        /// World point for the "Danger ahead" prompt. In state 12, coming within 5 units of it
        /// moves the game to state 13.
        /// </summary>
        private readonly Vector3 enemyNearbyPrompt = new Vector3(19.8f, 0, 5.68f);
        /// <summary>
        /// World point for the final battle. In state 16, coming within 4 units of it starts state
        /// 17 and its countdown.
        /// </summary>
        private readonly Vector3 finalBattlePrompt = new Vector3(-11, 0, -5);

        /// <summary>
        /// Wall-clock start of the moving-bot fight, set on entering state 14. Update ends that
        /// fight after 25 seconds.
        /// </summary>
        private DateTime MovingBotBattleStartetAt;

        private GameObject HeartContainerGroup;
        private GameObject ScoringContainerGroup;
        private GameObject Blocker1, Blocker2, Blocker3;
        private GameObject ArrowsFreeRoam, ArrowsToFinalBattle;

        /// <summary>
        /// Match-end deadline, and below it the scene-leave deadline. Both stay at MaxValue until
        /// the player reaches the final battle, which sets them 35 and 40 seconds ahead. While
        /// state 17 is paused, Update pushes both forward.
        /// </summary>
        private DateTime _toEndGame = DateTime.MaxValue;
        private DateTime _leaveScene = DateTime.MaxValue;
        private bool endedGame;
        private bool leftScene;
        /// <summary>
        /// Latch for the "30 sec left" announcement. With _toEndGame at MaxValue the remaining time
        /// is huge, so the announcement can only fire after the final-battle countdown starts.
        /// </summary>
        private bool shownTimeRemaining;
        private GameObject _announcementGameObject;
        private Text _announcementText;
        private Animation _announcementAnimation;
        private CanvasGroup _postGameUiObject;
        private CanvasGroup _ingameUiObject;

        private CanvasGroup _dailyChallengeCanvasGroup;
        private Image _dailyChallengeProgressImage;
        private Text _dailyChallengeProgressText;
        private Text _dailyChallengeDescription;
        /// <summary>
        /// The daily challenge panel stays fully visible for this many seconds after its last
        /// update. RemoveDailyChallengeGui then hides it.
        /// </summary>
        private int _dailyChallengeShowTimeInSec = 4;
        private DateTime _dailyChallengeShowTime = DateTime.MinValue;


        private GameObject _heartContainerGameObject;
        public Sprite EmptyHeartSprite;
        public Sprite FilledHeartSprite;

        private Animation _skullTextAnimation;
        private Text _positionText;
        private Text _skullsTextObject;
        private Animator _killTextUiAnimator;
        private Text _killerScreenKillerNameText;
        private Text _killedScreenKillerNameText;
        private Camera _killCamera;
        private CanvasGroup _killScreenObject;
        /// <summary>
        /// Latch so the "No worries" respawn overlay appears only for the player's first death.
        /// </summary>
        private bool shownKillTextDialog;


        private IngameController _ingameController;

        /// <summary>
        /// Every Client created in this scene, in creation order: player, target bot, moving bots,
        /// then battle bots. It is used for id lookup, placement and final scoring.
        /// </summary>
        private List<Client> _allClientsInGame;
        /// <summary>
        /// Snapshot of all Ship components, taken on entering states 14 and 16. LateUpdate iterates
        /// it, and ships created after a snapshot are missing from it until the next one.
        /// </summary>
        private Ship[] _allShipScripts;

        /// <summary>
        /// Resolves UI references by tag and by hierarchy path. GameObject.Find returns null for a
        /// missing path, so renaming any of these objects makes the chained GetComponent call throw
        /// here.
        /// </summary>
        public void Awake()
        {
            _allClientsInGame = new List<Client>();

            EmptyHeartSprite = Resources.Load<Sprite>("Images/UI/Ingame/icn_hp0");
            FilledHeartSprite = Resources.Load<Sprite>("Images/UI/Ingame/icn_hp1");

            _ingameController = GameObject.FindGameObjectWithTag("InGameController").GetComponent<IngameController>();
            _killTextUiAnimator = GameObject.FindGameObjectWithTag("KillTextUI").GetComponent<Animator>();
            _killCamera = GameObject.FindGameObjectWithTag("KillCamera").GetComponent<Camera>();
            // The kill camera stays off until the local player dies and ShowKillScreen turns it
            // on.
            _killCamera.gameObject.SetActive(false);

            _killerScreenKillerNameText = GameObject.Find("Canvas UI/Ingame UI/Kill Text/Killer Text").GetComponent<Text>();
            _killedScreenKillerNameText = GameObject.Find("Canvas UI/Ingame UI/Kill Text/Killed Text").GetComponent<Text>();
            _killScreenObject = GameObject.FindGameObjectWithTag("KillScreenUI").GetComponent<CanvasGroup>();
            _skullTextAnimation = GameObject.Find("Canvas UI/Ingame UI/Skull Container Image/Skull Text").GetComponent<Animation>();
            _positionText = GameObject.Find("Canvas UI/Ingame UI/Skull Container Image/Position Text").GetComponent<Text>();
            _skullsTextObject = GameObject.FindGameObjectWithTag("SkullsContainer").GetComponent<Text>();

            _postGameUiObject = GameObject.FindGameObjectWithTag("PostGameUI").GetComponent<CanvasGroup>();
            _ingameUiObject = GameObject.FindGameObjectWithTag("IngameUI").GetComponent<CanvasGroup>();


            _dailyChallengeCanvasGroup = GameObject.Find("Canvas UI/Ingame UI/DailyChallengeContainer").GetComponent<CanvasGroup>();
            _dailyChallengeProgressImage = GameObject.Find("Canvas UI/Ingame UI/DailyChallengeContainer/BarContainer/BarProgress").GetComponent<Image>();
            _dailyChallengeProgressText = GameObject.Find("Canvas UI/Ingame UI/DailyChallengeContainer/BarContainer/Text").GetComponent<Text>();
            _dailyChallengeDescription = GameObject.Find("Canvas UI/Ingame UI/DailyChallengeContainer/Descrition Text Container/Text").GetComponent<Text>();

            _countdownText = GameObject.Find("Canvas UI/Ingame UI/AnnouncementBackground").GetComponent<CanvasGroup>();
            aimingHelperGroup = GameObject.Find("Canvas UI/Ingame UI/Aim Cone Group").GetComponent<CanvasGroup>();
            aimingHelperDragger = GameObject.Find("Canvas UI/Ingame UI/Aim Cone Group/Dragger").GetComponent<Image>();
            HeartContainerGroup = GameObject.Find("Canvas UI/Ingame UI/Heart Container Image");
            ScoringContainerGroup = GameObject.Find("Canvas UI/Ingame UI/Skull Container Image");

            // The marker objects are numbered from 1, so index i maps to the name "Cannon" + (i +
            // 1).
            int numberOfCannons = 10;
            _cannonChargeMarkers = new List<Image>();
            for (int i = 0; i < numberOfCannons; i++)
            {
                _cannonChargeMarkers.Add(
                    GameObject.Find("Canvas UI/Ingame UI/Aim Cone Group/Dragger/Cannon" + (i + 1))
                        .GetComponent<Image>());
            }

            _rightJumpAnimator = GameObject.Find("Canvas UI/Ingame UI/ButtonRightBackground/Jump").GetComponent<Animator>();
            _leftBarrelRollButton = GameObject.Find("Canvas UI/Ingame UI/ButtonLeftBackground/BarrelRoll").GetComponent<Image>();
            _leftJumpAnimator = GameObject.Find("Canvas UI/Ingame UI/ButtonLeftBackground/Jump").GetComponent<Animator>();
            _mostWantedTracker = GameObject.FindGameObjectWithTag("MostWantedTracker");
            _postGameUIObject = GameObject.FindGameObjectWithTag("PostGameUI").GetComponent<CanvasGroup>();
            _ingameUIObject = GameObject.FindGameObjectWithTag("IngameUI").GetComponent<CanvasGroup>();
            _playButton = GameObject.Find("Canvas UI/Postgame UI/Play Button").GetComponent<Button>();
            _exitButton = GameObject.Find("Canvas UI/Postgame UI/Exit Button").GetComponent<Button>();
            _exitLotteyButton = GameObject.Find("Canvas UI/Lottery UI/Back Button").GetComponent<Button>();
            _barrelRollNormal = Resources.Load<Sprite>("Images/UI/Ingame/btn_barrel");
            _barrelRollNormalFlash = Resources.Load<Sprite>("Images/UI/Ingame/btn_barrel_flash");
            _jumpButtonNormal = Resources.Load<Sprite>("Images/UI/Ingame/btn_turn");

            // The connection warning is optional in this hierarchy and is looked up with null
            // checks. It is hidden because this scene has no connection to warn about.
            GameObject conWarning = GameObject.Find("Canvas UI/Ingame UI/ConnectionWarning");
            if (conWarning != null)
            {
                var conWarningImage = conWarning.GetComponent<Image>();
                if (conWarningImage != null)
                {
                    conWarningImage.enabled = false;
                }
            }

            // The arrow prefab is created under the ingame UI and kept hidden. States 2, 4 and 7
            // reparent it onto the button they point at.
            GameObject onboardingArrowGo = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Onboarding/OnboardingArrow"));
            onboardingArrowGo.transform.SetParent(_ingameUIObject.transform);
            onboardingArrowGo.transform.localPosition = Vector3.zero;
            onboardingArrowGo.transform.localScale = Vector3.one;

            _onboardingArrow = onboardingArrowGo.GetComponent<Image>();
            _onboardingArrow.enabled = false;

            leftTurnTransform = _ingameUIObject.transform.Find("ButtonLeftBackground/Jump");
            rightTurnTranform = _ingameUIObject.transform.Find("ButtonRightBackground/Jump");
            leftBarrelTransform = _ingameUIObject.transform.Find("ButtonLeftBackground/BarrelRoll");
            _announcementGameObject = GameObject.Find("Canvas UI/Ingame UI/AnnouncementBackground");

            _announcementText = GameObject.Find("Canvas UI/Ingame UI/AnnouncementBackground/Text").GetComponent<Text>();
            _announcementAnimation = GameObject.Find("Canvas UI/Ingame UI/AnnouncementBackground/Text").GetComponent<Animation>();
        }

        private void SendMyShootMessage(Vector3 position, Vector3 direction, int numberOfCannons, int seed)
        {
        }

        private void DummyBotUpdate(int identity, Vector3 position, float yRotation, int requestedVerificationKey)
        {
        }

        private void DummyBotShoot(int[] shootMessageParms, Vector3 position, Vector3 direction)
        {
        }

        /// <summary>
        /// Only the local player's respawn touches the UI. It refills all three hearts, hides the
        /// kill screen and camera, and brings the ingame UI back.
        /// </summary>
        public void PlayerRespawn(int playerIdentity, Vector3 position, float yRotation)
        {
            if (playerIdentity == 1)
            {
                SetActiveHearts(3);
                GameSession.SetCanvasGroupVisible(_killScreenObject, false);
                _killCamera.gameObject.SetActive(false);
                GameSession.SetCanvasGroupVisible(_ingameUiObject, true);
            }
        }

        /// <summary>
        /// Kill handler for the local player's ship. The argument layout is [0] victim id, [1]
        /// killer id, [2] the killer's life id when the shot was fired, and [3] projectile id. The
        /// cannon and skull updates run before RefreshPlacement so placement sees the new totals.
        /// </summary>
        public void PlayerKilled(int[] killedMessageArguments, Vector3 killedPosition)
        {
            int victimId = killedMessageArguments[0];
            int killerId = killedMessageArguments[1];

            if (victimId != 1 && killerId == 1)
            {
                SoundPlayer.Play("Sfx/SinkEnemy");
            }

            Client victimClient = GetClientForId(victimId);
            // A victim without a Client falls back to a reward of one skull.
            int skullReward = victimClient != null ? victimClient.GetSkullRewardForThisShip() : 1;

            int killerLifeIdRequired = killedMessageArguments[2];

            // Local player died. The player is taken out of aiming, the aim cone is hidden, all
            // hearts are emptied and the kill screen is shown before scoring runs.
            if (victimId.Equals(1))
            {
                SoundPlayer.Play("Sfx/Death", MyPlayerGameObject);
                MyPlayerObject.CheckIfAimingWhileKilled();
                aimingHelperGroup.alpha = 0;
                SetActiveHearts(0);
                ShowKillScreen(victimClient, GetClientForId(killerId), killedPosition);
            }

            int projectileId = killedMessageArguments[3];
            IncreaseCannonsAfterKill(killerId, killerLifeIdRequired);
            UpdateClientsAfterKill(victimId, killerId, killerLifeIdRequired, skullReward, projectileId);
            if (killerId.Equals(1))
            {
                MyPlayerObject.Ship.PlaySkullAnimation(killedPosition, skullReward);
            }

            ShowKillText(killerId, victimId);
            RefreshPlacement();

            // Updates offline stats. A killer id with no Client, such as -1 for a world death, is
            // counted as a suicide of the victim.
            if (victimClient != null)
            {
                victimClient.OfflineDeaths++;
                Client killerClient = GetClientForId(killerId);
                if (killerClient != null)
                {
                    killerClient.OfflineKills++;
                }
                else
                {
                    victimClient.OfflineSuicides++;
                }
            }
        }

        /// <summary>
        /// Switches to the kill screen. When the killer's object exists, the camera is parented to
        /// it at a fixed local offset and aimed half a unit above its pivot. Otherwise the death is
        /// shown as "End of the World".
        /// </summary>
        private void ShowKillScreen(Client victimClient, Client killerClient, Vector3 killedPosition)
        {
            int victimClientId = victimClient.Id;
            int killerId = killerClient != null ? killerClient.Id : -1;
            int skullReward = victimClient.GetSkullRewardForThisShip();
            if (victimClientId == 1)
            {
                Client victimClientObj = MyPlayerObject.PlayerClient;
                GameSession.SetCanvasGroupVisible(_ingameUiObject, false);
                GameSession.SetCanvasGroupVisible(_killScreenObject, true);
                _killCamera.gameObject.SetActive(true);
                GameObject killer = GetGameObjectForId(killerId);
                if (_killCamera != null && killer != null)
                {
                    int totalScore = victimClientObj.SessionsSkulls;
                    string killerName = killerClient.Username;
                    int killerTier = 3;
                    int killerPrestige = 0;
                    int killerLeagueIndex = killerClient.League;
                    // Tier and prestige are looked up from the killer's ship type only for a
                    // positive id. Otherwise the defaults of 3 and 0 stay.
                    if (killerId > 0)
                    {
                        killerTier = StoreConfig.Singleton().GetShipTier(killerClient.ShipType);
                        killerPrestige = killerClient.ShipPrestige;
                    }
                    _ingameController.SetKillScreenText(killerName, skullReward, killerPrestige, killerTier, totalScore, killerLeagueIndex);
                    _killCamera.transform.SetParent(killer.transform);
                    _killCamera.transform.localPosition = new Vector3(1.75f, 1.35f, 1.75f);
                    _killCamera.transform.LookAt(killer.transform.position + new Vector3(0.0f, 0.5f, 0.0f));
                }
                else if (_killCamera != null)
                {
                    int totalScore = victimClientObj.SessionsSkulls;
                    string killerName = "End of the World";
                    _ingameController.SetKillScreenText(killerName, 0, -1, 0, totalScore, -1);
                    // World-death view. The camera is detached, placed one unit above the death
                    // point and turned along the point's direction from the origin. It is then
                    // moved 20 units forward and 20 to the left in its own space and turned back
                    // to look at the death point.
                    _killCamera.transform.SetParent(null);
                    _killCamera.transform.position = killedPosition + Vector3.up;
                    _killCamera.transform.rotation = Quaternion.LookRotation(killedPosition.normalized);
                    _killCamera.transform.Translate(Vector3.forward * 20f);
                    _killCamera.transform.Translate(Vector3.left * 20f);
                    _killCamera.transform.LookAt(killedPosition);
                }
            }
            else
            {
                Debug.LogError("Attached check if game session over callback to non-local-player ship");
            }
        }

        /// <summary>
        /// Kill handler for every bot ship. Moving bots 3 and 4 are deactivated rather than
        /// destroyed, so later activeSelf checks and GetGameObjectForId still work on them. Once
        /// both are inactive during state 14, state 15 begins.
        /// </summary>
        private void DummyBotOnKilled(int[] killedMessageArguments, Vector3 killedPosition)
        {
            int victimClientIdToUpdate = killedMessageArguments[0];
            if (victimClientIdToUpdate == 3)
            {
                MovingBot1.gameObject.SetActive(false);
            }
            else if (victimClientIdToUpdate == 4)
            {
                MovingBot2.gameObject.SetActive(false);
            }

            if (currentOnboardingState == 14 && !MovingBot1.gameObject.activeSelf && !MovingBot2.gameObject.activeSelf)
            {
                OnNewOnboardingState(15);
            }

            int victimId = killedMessageArguments[0];
            int killerId = killedMessageArguments[1];

            if (victimId != 1 && killerId == 1)
            {
                SoundPlayer.Play("Sfx/SinkEnemy");
            }

            Client victimClient = GetClientForId(victimId);
            int skullReward = victimClient != null ? victimClient.GetSkullRewardForThisShip() : 1;

            int killerLifeIdRequired = killedMessageArguments[2];
            if (victimId.Equals(1))
            {
                SoundPlayer.Play("Sfx/Death", MyPlayerGameObject);
                MyPlayerObject.CheckIfAimingWhileKilled();
                aimingHelperGroup.alpha = 0;
                // The player's death is counted here; the Client block at the end of this method
                // also counts any victim with a Client.
                MyPlayerObject.PlayerClient.OfflineDeaths++;
            }

            int projectileId = killedMessageArguments[3];
            // Worked out before IncreaseCannonsAfterKill runs, because that call can raise
            // ExtraCannons. The player gets a +cannon pickup only for a kill from the current life
            // while holding fewer than 8 extra cannons.
            bool amIKiller = false;
            if (MyPlayerObject != null && MyPlayerObject.Ship != null && MyPlayerObject.PlayerClient != null)
            {
                amIKiller = killerId == 1 && killerLifeIdRequired == MyPlayerObject.PlayerClient.LifeId &&
                            MyPlayerObject.Ship.ExtraCannons < 8;
            }

            IncreaseCannonsAfterKill(killerId, killerLifeIdRequired);
            UpdateClientsAfterKill(victimId, killerId, killerLifeIdRequired, skullReward, projectileId);
            if (killerId.Equals(1))
            {
                MyPlayerObject.Ship.PlaySkullAnimation(killedPosition, skullReward);
            }

            ShowKillText(killerId, victimId);
            RefreshPlacement();
            if (amIKiller)
            {
                // The pickup comes from a pool and may be absent. It is placed only when one was
                // handed out.
                GameObject plusCannonPrefab = PoolObject.Singleton().GetPlusCannonPrefabAndActivate();
                if (plusCannonPrefab)
                {
                    plusCannonPrefab.transform.position = killedPosition;
                }
            }

            if (victimClient != null)
            {
                victimClient.OfflineDeaths++;
                Client killerClient = GetClientForId(killerId);
                if (killerClient != null)
                {
                    killerClient.OfflineKills++;
                }
                else
                {
                    victimClient.OfflineSuicides++;
                }
            }
        }

        /// <summary>
        /// Restarts the kill-text animation from time 0, so back-to-back kills replay it. Killer
        /// ids of 0 or below show "End of the World". The killed client must exist, because its
        /// Username is read without a check.
        /// </summary>
        public void ShowKillText(int killerId, int killedId)
        {
            _killTextUiAnimator.Play("killTextUI", -1, 0f);
            Client killerClient = GetClientForId(killerId);
            Client killedClient = GetClientForId(killedId);
            _killerScreenKillerNameText.text = killerId > 0 ? killerClient.Username : "End of the World";
            _killedScreenKillerNameText.text = killedClient.Username;
            if (killerId.Equals(1))
            {
                // The "+1 cannon" suffix is appended whenever the local player is the killer,
                // without checking the life id.
                _killedScreenKillerNameText.text += " (+1 cannon)".ToUpper();
            }
        }

        /// <summary>
        /// Each hit earns the attacker one skull. When the shot's life id matches the attacker's
        /// current LifeId, the skull goes to LifeSkulls. Otherwise it goes straight to
        /// SessionsSkulls, so a shot fired in an earlier life still counts. Example: LifeId 2 with
        /// a projectile tagged 1 adds to SessionsSkulls.
        /// </summary>
        private void UpdateClientsAfterDamage(int victimId, int killerId, int killerLifeIdRequired)
        {
            Client killerClient = GetClientForId(killerId);
            if (killerClient != null)
            {
                if (killerClient.LifeId == killerLifeIdRequired)
                {
                    killerClient.LifeSkulls++;
                }
                else
                {
                    killerClient.SessionsSkulls++;
                }
            }

            if (killerId == 1)
            {
                UpdatePlayerSkulls(MyPlayerObject.PlayerClient.SessionsSkulls + MyPlayerObject.PlayerClient.LifeSkulls);
            }
        }

        /// <summary>
        /// Scores a kill. The killer gains skullReward into LifeSkulls or SessionsSkulls by the
        /// same life-id rule as damage. The victim then banks its LifeSkulls into SessionsSkulls,
        /// so its total is unchanged. Example: victim with 3 session and 2 life skulls ends with 5
        /// and 0.
        /// </summary>
        private void UpdateClientsAfterKill(int victimId, int killerId, int killerLifeIdRequired,
            int skullReward, int projectileId)
        {
            Client victimClient = GetClientForId(victimId);
            Client killerClient = GetClientForId(killerId);
            if (killerClient != null)
            {
                if (killerClient.LifeId == killerLifeIdRequired)
                {
                    killerClient.LifeSkulls += skullReward;
                }
                else
                {
                    killerClient.SessionsSkulls += skullReward;
                }
            }

            if (victimClient != null)
            {
                victimClient.SessionsSkulls += victimClient.LifeSkulls;
                victimClient.LifeSkulls = 0;
            }

            if (victimId == 1)
            {
                UpdatePlayerSkulls(MyPlayerObject.PlayerClient.SessionsSkulls +
                                   MyPlayerObject.PlayerClient.LifeSkulls);
                MyPlayerObject.ResetKillStreak();
            }

            if (killerId == 1)
            {
                // Salvo tracking runs for every kill by the local player. The kill streak only
                // grows for kills from the current life, and the flag passed in tells the player
                // whether this kill was a salvo kill.
                bool wasSalvoKill = MyPlayerObject.AddPlayerSalvoKill(projectileId);
                if (killerClient != null && killerLifeIdRequired == killerClient.LifeId)
                {
                    MyPlayerObject.IncrementKillStreakAndShowAnnouncementText(!wasSalvoKill);
                }

                UpdatePlayerSkulls(MyPlayerObject.PlayerClient.SessionsSkulls +
                                   MyPlayerObject.PlayerClient.LifeSkulls);
            }
        }

        /// <summary>
        /// Only the local player gains cannons, and only for a kill made by a projectile from its
        /// current life.
        /// </summary>
        public void IncreaseCannonsAfterKill(int killerIdentity, int killerLifeId)
        {
            if (killerIdentity.Equals(1) && killerLifeId == MyPlayerObject.PlayerClient.LifeId)
            {
                MyPlayerObject.Ship.AddOneCannon();
            }
        }

        /// <summary>
        /// Damage handler for the bot ships. Layout: [0] victim id, [1] hearts left, [2] attacker
        /// id, [3] attacker life id. A hit by the player shows a one-skull animation at the bounce
        /// point, and a hit on the player shakes the camera.
        /// </summary>
        public void DummyBotDamage(int[] damageParameters, Vector3 bounceTargetLocation)
        {
            int victimShipIdToUpdate = damageParameters[0];
            int killerId = damageParameters[2];
            int killerLifeIdRequired = damageParameters[3];

            if (killerId == 1)
            {
                MyPlayerObject.Ship.PlaySkullAnimation(bounceTargetLocation, 1);
            }
            if (victimShipIdToUpdate == 1)
            {
                MyPlayerObject.PlayerCamera.SmallShake();
            }

            UpdateClientsAfterDamage(victimShipIdToUpdate, killerId, killerLifeIdRequired);
            RefreshPlacement();
        }

        /// <summary>
        /// Placement is 1 plus the number of clients with strictly more skulls, so ties share a
        /// place. Example: the player has 3 and the others have 5, 3 and 0, giving placement 2. A
        /// first place with zero skulls shows "-" instead of a rank.
        /// </summary>
        public void RefreshPlacement()
        {
            int mySkulls = MyPlayerObject.PlayerClient.SessionsSkulls + MyPlayerObject.PlayerClient.LifeSkulls;
            int placement = 1;
            for (int i = 0; i < _allClientsInGame.Count; i++)
            {
                if (_allClientsInGame[i].SessionsSkulls + _allClientsInGame[i].LifeSkulls > mySkulls)
                {
                    placement++;
                }
            }
            if (placement == 1 && mySkulls <= 0)
            {
                _positionText.text = "-";
            }
            else
            {
                _positionText.text = placement + GameSession.getPlacementString(placement);
            }
        }

        /// <summary>
        /// The skull counter may be missing, in which case nothing is shown.
        /// </summary>
        private void UpdatePlayerSkulls(int newSkulls)
        {
            if (_skullsTextObject == null)
            {
                return;
            }
            _skullsTextObject.text = string.Empty + newSkulls;
            _skullTextAnimation.Play();
        }

        /// <summary>
        /// Linear search by Id. Returns null for ids with no Client, such as -1 for world kills.
        /// </summary>
        private Client GetClientForId(int id)
        {
            for (int i = 0; i < _allClientsInGame.Count; i++)
            {
                Client client = _allClientsInGame[i];
                if (client.Id == id)
                {
                    return client;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps the fixed identities to scene objects. Unknown ids return null. The battle-bot
        /// fields are only assigned in state 16.
        /// </summary>
        private GameObject GetGameObjectForId(int id)
        {
            switch (id)
            {
                case 1:
                    return MyPlayerGameObject;
                case 2:
                    return MyBotGameObject;
                case 3:
                    return MovingBot1.gameObject;
                case 4:
                    return MovingBot2.gameObject;
                case 5:
                    return BattleBot1.gameObject;
                case 6:
                    return BattleBot2.gameObject;
                case 7:
                    return BattleBot3.gameObject;
                case 8:
                    return BattleBot4.gameObject;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the stationary target bot, id 2, at a fixed spot with two hearts. Its onboarding
        /// event is routed through OnNewOnboardingStateBot, so any stage it reports becomes state
        /// 11.
        /// </summary>
        private void CreateMyBot(string name)
        {
            MyBotGameObject = Instantiate(GameSession.BotPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            MyBotGameObject.transform.position = new Vector3(9.37f, 0, 35.9f);
            MyBotObject = MyBotGameObject.GetComponent<Bot>();

            int shipId = 1001;

            MyBotGameObject.GetComponent<NameTextLabel>().SetText(name, 28, Color.white);
            MeshFilter shipMeshFilter = MyBotObject.GetComponentInChildren<MeshFilter>();

            if (shipMeshFilter != null)
            {
                shipMeshFilter.mesh = StoreConfig.Singleton().GetMeshForShipId(shipId);
                int shipAmmoType = StoreConfig.Singleton().GetShipAmmoType(shipId);
                MyBotGameObject.GetComponent<Ship>().SetShipShootSounds(shipAmmoType);
            }
            else
            {
                Debug.Log("Could not find mesh filter");
            }
            Client client = new Client();
            client.PlayerId = "bot2";
            client.LifeId = 1;
            client.Id = 2;
            client.Username = name;
            client.LifeSkulls = 0;
            client.ShipType = shipId;
            client.ShipPrestige = 1;
            client.League = (int) League.Silver;

            Ship botShip = MyBotGameObject.GetComponent<Ship>();
            botShip.ShipClient = client;
            botShip.Hearts = 2;
            // OnTakeDamage is added to with +=, while OnKilled is assigned and so replaces any
            // earlier handler.
            botShip.OnTakeDamage += DummyBotDamage;
            botShip.OnKilled = DummyBotOnKilled;
            botShip.OnNewOnboardingState += OnNewOnboardingStateBot;

            _allClientsInGame.Add(client);
        }

        /// <summary>
        /// Builds a moving bot at the given x and z with a Client of the given id. The bot is not
        /// started here; state 14 sets GameIsStated on both moving bots.
        /// </summary>
        private Bot CreateEnemyMovingBot(float x, float z, int id, string name, int shipId)
        {
            GameObject enemyBot = Instantiate(GameSession.BotPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            enemyBot.transform.position = new Vector3(x, 0, z);
            Bot enemyBotScript = enemyBot.GetComponent<Bot>();

            enemyBot.GetComponent<NameTextLabel>().SetText(name, 28, Color.white);
            MeshFilter shipMeshFilter = enemyBotScript.GetComponentInChildren<MeshFilter>();
            if (shipMeshFilter != null)
            {
                shipMeshFilter.mesh = StoreConfig.Singleton().GetMeshForShipId(shipId);
                int shipAmmoType = StoreConfig.Singleton().GetShipAmmoType(shipId);
                enemyBot.GetComponent<Ship>().SetShipShootSounds(shipAmmoType);
            }
            else
            {
                Debug.Log("Could not find mesh filter");
            }

            Client client = new Client();
            client.PlayerId = "bot" + id;
            client.LifeId = 1;
            client.Id = id;
            client.Username = name;
            // Starting score is id minus 2, so bots begin ranked above a fresh player. Moving bots
            // 3 and 4 start with 1 and 2, and battle bots 5 to 8 with 3 to 6.
            client.LifeSkulls = id - 2;
            client.ShipType = shipId;
            client.ShipPrestige = 1;
            client.League = (int) League.Silver;

            enemyBotScript.BotClient = client;
            enemyBotScript.SetUpdateCallback(DummyBotUpdate);
            enemyBotScript.SetShootCallback(DummyBotShoot);

            Ship botShip = enemyBot.GetComponent<Ship>();
            botShip.ShipClient = client;
            botShip.OnKilled = DummyBotOnKilled;
            botShip.OnTakeDamage += DummyBotDamage;

            _allClientsInGame.Add(client);
            return enemyBotScript;
        }

        /// <summary>
        /// Builds a final-battle bot at a spawn point's position and rotation. It starts active at
        /// once, and its RespawnMe picks a spawn through ApplyRandomSpawnPoint.
        /// </summary>
        private Bot CreateEnemyFinalBattleBot(Transform spawnPoint, int id, string name, int shipId)
        {
            GameObject enemyBot = Instantiate(GameSession.BotPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            enemyBot.transform.position = spawnPoint.position;
            enemyBot.transform.rotation = spawnPoint.rotation;
            Bot enemyBotScript = enemyBot.GetComponent<Bot>();

            enemyBot.GetComponent<NameTextLabel>().SetText(name, 28, Color.white);

            MeshFilter shipMeshFilter = enemyBotScript.GetComponentInChildren<MeshFilter>();
            if (shipMeshFilter != null)
            {
                shipMeshFilter.mesh = StoreConfig.Singleton().GetMeshForShipId(shipId);
                int shipAmmoType = StoreConfig.Singleton().GetShipAmmoType(shipId);
                enemyBot.GetComponent<Ship>().SetShipShootSounds(shipAmmoType);
            }
            else
            {
                Debug.Log("Could not find mesh filter");
            }

            Client client = new Client();
            client.PlayerId = "bot" + id;
            client.LifeId = 1;
            client.Id = id;
            client.Username = name;
            client.LifeSkulls = id - 2;
            client.ShipType = shipId;
            client.ShipPrestige = 1;
            client.League = (int) League.Silver;

            enemyBotScript.BotClient = client;
            enemyBotScript.SetUpdateCallback(DummyBotUpdate);
            enemyBotScript.SetShootCallback(DummyBotShoot);

            Ship botShip = enemyBot.GetComponent<Ship>();
            botShip.ShipClient = client;
            botShip.RespawnMe = ApplyRandomSpawnPoint;
            botShip.OnTakeDamage += DummyBotDamage;
            botShip.OnKilled = DummyBotOnKilled;
            botShip.GameIsStated = true;

            _allClientsInGame.Add(client);
            return enemyBotScript;
        }

        /// <summary>
        /// Ignores the stage the target bot reports and always moves to state 11.
        /// </summary>
        private void OnNewOnboardingStateBot(int onboardingStage)
        {
            OnNewOnboardingState(11);
        }

        /// <summary>
        /// Places the aiming helper prefab at a fixed offset from the player's ship. State 11
        /// destroys it.
        /// </summary>
        private void CreateAimHelper()
        {
            aimHelper = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Ingame/ShootOnBoard"));
            aimHelper.transform.position =
                MyPlayerObject.GetComponent<Ship>().transform.position + new Vector3(-3, -1, 0);
        }

        /// <summary>
        /// Builds the local player, id 1, with its id and name taken from the social server
        /// interface. It wires the hearts UI, the respawn and kill handlers, the camera follow and
        /// the aim UI, then registers the Client first in the list.
        /// </summary>
        private void CreateMyPlayer()
        {
            MyPlayerGameObject = Instantiate(GameSession.MyPlayerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            MyPlayerObject = MyPlayerGameObject.GetComponent<Player>();
            MyPlayerObject.SetShootCallback(SendMyShootMessage);
            MyPlayerGameObject.transform.position = new Vector3(0f, 0f, 15f);

            MeshFilter shipMeshFilter = MyPlayerGameObject.GetComponentInChildren<MeshFilter>();
            if (shipMeshFilter != null)
            {
                shipMeshFilter.mesh = StoreConfig.Singleton().GetMeshForShipId(1009);
                int shipAmmoType = StoreConfig.Singleton().GetShipAmmoType(1009);
                MyPlayerObject.Ship.SetShipShootSounds(shipAmmoType);
            }
            else
            {
                Debug.Log("Could not find mesh filter");
            }

            Client client = new Client();
            client.PlayerId = SocialServerInterface.Singleton().GetPlayerId();
            client.LifeId = 1;
            client.Id = 1;
            client.Username = SocialServerInterface.Singleton().Data().GetPlayerName();
            client.League = (int) League.Silver;
            client.ShipPrestige = 1;
            client.ShipType = 1009;

            MyPlayerObject.PlayerClient = client;

            Ship myShip = MyPlayerObject.GetComponent<Ship>();
            myShip.ShipClient = client;
            // The damage event feeds the array overload of SetActiveHearts, which ignores damage
            // to ships other than id 1.
            myShip.OnTakeDamage += SetActiveHearts;
            myShip.OnRespawn = PlayerRespawn;
            myShip.OnKilled = PlayerKilled;

            PlayerCamera myCam = Camera.main.GetComponent<PlayerCamera>();
            // The camera follows the player's object and its child at index 1, so the prefab's
            // child order matters.
            myCam.SetFollowObject(MyPlayerGameObject, MyPlayerGameObject.transform.GetChild(1).gameObject);
            MyPlayerObject.AimHelperGroup = aimingHelperGroup;
            MyPlayerObject.Dragger = aimingHelperDragger;
            // The dragger gets its own copy of its material, so changes made through it do not
            // touch the shared material.
            MyPlayerObject.Dragger.material = new Material(MyPlayerObject.Dragger.material);
            MyPlayerObject.CannonUiMarkers = _cannonChargeMarkers;

            _allClientsInGame.Add(client);
        }

        /// <summary>
        /// Applies the setup for one onboarding step, then records the state and sends it to
        /// analytics. States without a branch here, such as 5, 9 and 17 to 19, only do that
        /// recording. From state 10 on, the stage is also passed to the player, the target bot and
        /// any moving bot still active; battle bots are not told.
        /// </summary>
        private void OnNewOnboardingState(int onboardingState)
        {
            if (onboardingState == 2)
            {
                _onboardingArrow.enabled = true;
                _onboardingArrowOffset = new Vector3(-308.75f, 231.25f, 0);
                _onboardingArrowAnimationStart = DateTime.UtcNow;
                _onboardingArrow.transform.SetParent(leftTurnTransform);
                _onboardingArrow.transform.localPosition = _onboardingArrowOffset;
                _onboardingArrow.transform.localScale = Vector3.one;
                _onboardingArrow.transform.localRotation = Quaternion.Euler(0, 0, 45);
                _leftJumpAnimator.Play("JumpButtonFlash", 0, 0f);
            }
            else if (onboardingState == 3)
            {
                _onboardingArrow.enabled = false;
                _leftJumpAnimator.Stop();
                // The animator is stopped mid-flash, so the normal sprite is put back explicitly.
                GameObject.Find("Canvas UI/Ingame UI/ButtonLeftBackground/Jump").GetComponent<Image>().sprite = _jumpButtonNormal;
            }
            else if (onboardingState == 4)
            {
                _onboardingArrow.enabled = true;
                _onboardingArrowOffset = new Vector3(-308.75f, 231.25f, 0);
                _onboardingArrowAnimationStart = DateTime.UtcNow;
                _onboardingArrow.transform.SetParent(rightTurnTranform);
                _onboardingArrow.transform.localPosition = _onboardingArrowOffset;
                _onboardingArrow.transform.localScale = Vector3.one;
                _rightJumpAnimator.Play("JumpButtonFlash", 0, 0f);
            }
            else if (onboardingState == 5)
            {
            }
            else if (onboardingState == 6)
            {
                _onboardingArrow.enabled = false;
                _rightJumpAnimator.Stop();
                GameObject.Find("Canvas UI/Ingame UI/ButtonRightBackground/Jump").GetComponent<Image>().sprite = _jumpButtonNormal;

                // After the right-turn lesson, the target bot fires a scripted shot toward the
                // player. The barrel-roll lesson follows in state 7.
                MyBotGameObject.GetComponent<Ship>().Shoot(2, 1, MyBotGameObject.transform.position, new Vector3(-2.6f, 0, -1), 0f, 0, true);
            }
            else if (onboardingState == 7)
            {
                // The game is paused for the barrel-roll prompt. The button flash and the arrow
                // bob are timed with DateTime, so they still animate while paused.
                Time.timeScale = 0;
                _onboardingArrow.enabled = true;
                _onboardingArrowOffset = new Vector3(-259.34998f, 194.24998f, 0f);
                _onboardingArrowAnimationStart = DateTime.UtcNow;
                _onboardingArrow.transform.SetParent(leftBarrelTransform);
                _onboardingArrow.transform.localPosition = _onboardingArrowOffset;
                _onboardingArrow.transform.localScale = Vector3.one;
            }
            else if (onboardingState == 8)
            {
                _onboardingArrow.enabled = false;
                Time.timeScale = 1;
            }
            else if (onboardingState == 10)
            {
                CreateAimHelper();
            }
            else if (onboardingState == 11)
            {
                // Unity's bool conversion on the helper is false once it has been destroyed or was
                // never created.
                if (aimHelper)
                {
                    Destroy(aimHelper);
                }

                MyPlayerObject.CheckIfAimingWhileKilled();
                // The two-second delay lets the kill play out before ShowPopup opens the next
                // dialog.
                _killedFirstEnemyTimer = DateTime.UtcNow.AddSeconds(2);
            }
            else if (onboardingState == 12)
            {
                ArrowsFreeRoam.SetActive(true);
            }
            else if (onboardingState == 13)
            {
                ArrowsFreeRoam.SetActive(false);
            }
            else if (onboardingState == 14)
            {
                // Takes the ship snapshot for LateUpdate's auto cannons and starts the two moving
                // bots. The fight start time is recorded for the 25-second limit.
                _allShipScripts = FindObjectsOfType<Ship>();
                MovingBot1.GetComponent<Ship>().GameIsStated = true;
                MovingBot2.GetComponent<Ship>().GameIsStated = true;
                MovingBotBattleStartetAt = DateTime.UtcNow;
            }
            else if (onboardingState == 15)
            {
                // Pauses for the "Excellent shooting" overlay. Its callback opens the path to the
                // battle, resumes time, shows the score and enters state 16. It also gives the
                // player spawn-point respawning from then on.
                Time.timeScale = 0;
                CustomOverlay.ShowWithTextAndAction("Excellent shooting", "You're now ready for a real challenge. There is a battle nearby. Go show them your skills!", GameObject.Find("Canvas UI").transform,
                    () =>
                    {
                        Blocker3.SetActive(false);
                        MyPlayerObject.killedWhileAiming = true;
                        MyPlayerObject.CheckIfAimingWhileKilled();
                        Time.timeScale = 1;
                        ScoringContainerGroup.SetActive(true);
                        OnNewOnboardingState(16);
                        MyPlayerObject.Ship.RespawnMe = ApplyRandomSpawnPoint;
                    });
            }
            else if (onboardingState == 16)
            {
                ArrowsToFinalBattle.SetActive(true);
                // The battle bots take the first four objects tagged Respawn, so the scene needs
                // at least four of them. The ship snapshot is then taken again so the new bots get
                // auto cannons.
                BattleBot1 = CreateEnemyFinalBattleBot(_spawnPoints[0].transform, 5, "Biter", 1011);
                BattleBot2 = CreateEnemyFinalBattleBot(_spawnPoints[1].transform, 6, "Gregor", 1018);

                BattleBot3 = CreateEnemyFinalBattleBot(_spawnPoints[2].transform, 7, "Sandor", 1002);

                BattleBot4 = CreateEnemyFinalBattleBot(_spawnPoints[3].transform, 8, "AngryCook", 1004);

                _allShipScripts = FindObjectsOfType<Ship>();
            }

            currentOnboardingState = onboardingState;
            BlackfishAnalytics.TrackOnboardingStages(onboardingState);
            if (onboardingState >= 10)
            {
                MyPlayerObject.GetComponent<Ship>().SetOnboardingStage(onboardingState);
                MyBotObject.GetComponent<Ship>().SetOnboardingStage(onboardingState);
                if (MovingBot1.gameObject.activeSelf)
                {
                    MovingBot1.GetComponent<Ship>().SetOnboardingStage(onboardingState);
                }

                if (MovingBot2.gameObject.activeSelf)
                {
                    MovingBot2.GetComponent<Ship>().SetOnboardingStage(onboardingState);
                }
            }
        }

        /// <summary>
        /// Only sets configuration flags for the next main-menu load. No scene is loaded here.
        /// </summary>
        private void ChangeScene()
        {
            ApplicationConfig.Singleton().StartGameOnboarding = false;
            ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = true;
            ApplicationConfig.Singleton().StartPostLobbyOnboarding = true;
        }

        private void ShowPopup()
        {
            // The timer is disarmed first, because Update checks it every frame and would
            // otherwise open the dialog again.
            _killedFirstEnemyTimer = DateTime.MaxValue;
            CustomOverlay.ShowOnboardingDialog(GameObject.Find("Canvas UI").transform, delegate
            {
                Blocker1.SetActive(true);
                OnNewOnboardingState(12);
                MyPlayerObject.GetComponent<Ship>().StartCountdownToTopSpeed();
                MyPlayerObject.killedWhileAiming = true;
                MyPlayerObject.Ship.SetOnboardingStage(12);
            });
        }

        private void DeleteGameActors()
        {
            Destroy(MyBotGameObject);
            Destroy(MyPlayerGameObject);
            Destroy(MovingBot1.gameObject);
            Destroy(MovingBot2.gameObject);

            // The battle bots only exist after state 16. A forced post-lobby or lottery start skips
            // that, so they are not destroyed there. Any other early exit still reaches these null
            // fields.
            if (!ApplicationConfig.Singleton().ForceStartPostLobby && !ApplicationConfig.Singleton().ForceLottery)
            {
                Destroy(BattleBot1.gameObject);
                Destroy(BattleBot2.gameObject);
                Destroy(BattleBot3.gameObject);
                Destroy(BattleBot4.gameObject);
            }
        }

        /// <summary>
        /// Used when a forced post-lobby or lottery start skips the tutorial. The post-game buttons
        /// stay non-interactive while the onboarding flag is set.
        /// </summary>
        private void GoToPostLobby()
        {
            DeleteGameActors();
            CanvasGroupUtils.HideCanvasGroup(_ingameUIObject);
            CanvasGroupUtils.ShowCanvasGroup(_postGameUIObject);

            if (ApplicationConfig.Singleton().StartGameOnboarding)
            {
                _playButton.interactable = false;
                _exitButton.interactable = false;
                _exitLotteyButton.interactable = false;
            }
        }

        /// <summary>
        /// Hearts and score are hidden at first. State 14 shows the hearts and the state 15
        /// callback shows the score.
        /// </summary>
        private void SetUpGUI()
        {
            _countdownText.alpha = 0;
            Destroy(_mostWantedTracker);
            HeartContainerGroup.SetActive(false);
            ScoringContainerGroup.SetActive(false);
        }

        /// <summary>
        /// Creation order fixes the client list order 1 to 4. The final stable sort keeps that
        /// order among equal scores, so the player ranks above tied bots.
        /// </summary>
        private void SetUpActors()
        {
            CreateMyPlayer();
            CreateMyBot("MrTargetPractice");
            MovingBot1 = CreateEnemyMovingBot(4f, -10f, 3, "MrGoon", 1005);
            MovingBot2 = CreateEnemyMovingBot(0f, -26.75f, 4, "MrLoon", 1009);
        }

        public void Start()
        {
            // Blockers 1 and 2 start open and are raised in later states. Blocker3 keeps its scene
            // state until the state 15 callback opens it.
            Blocker1 = transform.Find("Dynamic Land/Blocker1").gameObject;
            Blocker1.SetActive(false);
            Blocker2 = transform.Find("Dynamic Land/Blocker2").gameObject;
            Blocker2.SetActive(false);
            Blocker3 = transform.Find("Dynamic Land/Blocker3").gameObject;

            ArrowsFreeRoam = transform.Find("Arrows/FreeRoam").gameObject;
            ArrowsFreeRoam.SetActive(false);

            ArrowsToFinalBattle = transform.Find("Arrows/ToFinalBattle").gameObject;
            ArrowsToFinalBattle.SetActive(false);

            _spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
            SetUpGUI();
            SetUpActors();
            // Forced starts go straight to the post-game UI and return before the welcome overlay,
            // so no onboarding state is entered.
            if (ApplicationConfig.Singleton().ForceStartPostLobby ||
                ApplicationConfig.Singleton().ForceLottery)
            {
                GoToPostLobby();
                return;
            }

            BlackfishAnalytics.TrackOnboardingStages(1);
            {
                // Paused until the welcome overlay is closed. Its callback starts the player's
                // ship, asks it to advance a phase and only then subscribes to its onboarding
                // events.
                Time.timeScale = 0;
                CustomOverlay.ShowWithTextAndAction("Welcome Admiral", "Lets start with the basics controls",
                    GameObject.Find("Canvas UI").transform, delegate
                    {
                        BlackfishAnalytics.StartedOnboarding();
                        Time.timeScale = 1;
                        Ship myShip = MyPlayerObject.GetComponent<Ship>();
                        myShip.GameIsStated = true;
                        myShip.MoveToNextOnboaringPhase();
                        myShip.OnNewOnboardingState += OnNewOnboardingState;
                    });
            }
        }

        /// <summary>
        /// Hides the daily challenge panel once it has been fully visible for longer than 4 seconds
        /// since its last update. Example: shown at T, it is hidden on the first call after T+4s.
        /// Partial alpha values are left alone.
        /// </summary>
        private void RemoveDailyChallengeGui()
        {
            if (_dailyChallengeCanvasGroup == null)
            {
                return;
            }
            if (Mathf.Approximately(_dailyChallengeCanvasGroup.alpha, 1))
            {
                if ((DateTime.UtcNow - _dailyChallengeShowTime).TotalSeconds > _dailyChallengeShowTimeInSec)
                {
                    _dailyChallengeCanvasGroup.alpha = 0;
                }
            }
        }


        /// <summary>
        /// Both Skulls and TotalTrophies start at the client's session plus life skulls.
        /// AddPositionTrophies then adds the placement prize to TotalTrophies.
        /// </summary>
        private PlayerScore ConvertClientScore(Client client)
        {
            PlayerScore result = new PlayerScore();
            result.PlayerId = client.PlayerId;
            result.Username = client.Username;
            result.Skulls = client.SessionsSkulls + client.LifeSkulls;
            result.TotalTrophies = result.Skulls;
            result.boatId = client.ShipType;
            result.prestige = client.ShipPrestige;
            result.leaguePlacement = client.League;
            result.Kills = client.OfflineKills;
            result.Deaths = client.OfflineDeaths;

            return result;
        }

        /// <summary>
        /// Prizes are read from the end of the configured array, so first place gets the last
        /// entry, second place the one before it, and so on. The array needs at least as many
        /// entries as there are scores. Example: prizes [a, b, c, d] with four players give first
        /// place d.
        /// </summary>
        private void AddPositionTrophies(List<PlayerScore> playerScores)
        {
            int[] trophyPrizes = ApplicationConfig.Singleton().TrophyPrizes;
            for (int i = 0; i < playerScores.Count; i++)
            {
                playerScores[i].TotalTrophies += trophyPrizes[trophyPrizes.Length - 1 - i];
            }
        }

        /// <summary>
        /// Per-frame driver. On the frame after leaving, it tears the actors down and disables
        /// itself. Otherwise it runs one state-specific branch from an if/else chain, which the
        /// popup deadline takes first when it has passed. It then handles the countdowns, the arrow
        /// bob, the scene exit, the respawn overlay and the pause compensation.
        /// </summary>
        public void Update()
        {
            DateTime currentTime = DateTime.UtcNow;
            if (leftScene)
            {
                DeleteGameActors();
                gameObject.SetActive(false);
                enabled = false;
                return;
            }

            RemoveDailyChallengeGui();

            if (DateTime.UtcNow > _killedFirstEnemyTimer)
            {
                ShowPopup();
            }
            else if (currentOnboardingState == 7 && DateTime.UtcNow > _newFlashTime)
            {
                _newFlashTime = DateTime.UtcNow.AddMilliseconds(150);
                if (_barrelRollFlashState == 0)
                {
                    _barrelRollFlashState = 1;
                    _leftBarrelRollButton.sprite = _barrelRollNormalFlash;
                }
                else
                {
                    _barrelRollFlashState = 0;
                    _leftBarrelRollButton.sprite = _barrelRollNormal;
                }
            }
            else if (currentOnboardingState == 8 && _barrelRollFlashState == 1)
            {
                _barrelRollFlashState = 0;
                _leftBarrelRollButton.sprite = _barrelRollNormal;
            }
            else if (currentOnboardingState == 12)
            {
                // In state 12, getting within 5 units of the prompt point pauses the game and
                // shows the danger overlay. Its callback closes Blocker2, shows the hearts and
                // starts the fight in state 14.
                float distToPromptA = (enemyNearbyPrompt - MyPlayerGameObject.transform.position).magnitude;
                if (distToPromptA <= 5)
                {
                    Time.timeScale = 0;
                    OnNewOnboardingState(13);
                    CustomOverlay.ShowWithTextAndAction("Danger ahead", "Sink the 2 enemy ships, but don't lose your hearts!",
                        GameObject.Find("Canvas UI").transform, delegate
                        {
                            Blocker2.SetActive(true);
                            MyPlayerObject.killedWhileAiming = true;
                            Time.timeScale = 1;
                            HeartContainerGroup.SetActive(true);
                            OnNewOnboardingState(14);
                        });
                }
            }
            else if (currentOnboardingState == 14)
            {
                TimeSpan diff = currentTime - MovingBotBattleStartetAt;
                // After 25 seconds, any moving bot that still has hearts gets a Damage call with
                // its remaining heart count and -1, so the fight cannot drag on when the player
                // cannot finish it.
                if (diff.TotalSeconds >= 25)
                {
                    Ship botShip1 = MovingBot1.GetComponent<Ship>();
                    if (botShip1 && botShip1.Hearts > 0)
                    {
                        MovingBot1.GetComponent<Ship>()
                            .Damage(botShip1.Hearts, -1, Vector3.forward, 0, 0);
                    }
                    Ship botShip2 = MovingBot2.GetComponent<Ship>();
                    if (botShip2 && botShip2.Hearts > 0)
                    {
                        MovingBot2.GetComponent<Ship>()
                            .Damage(botShip2.Hearts, -1, Vector3.forward, 0, 0);
                    }
                }
            }
            else if (currentOnboardingState == 16)
            {
                float distToPromptB = (finalBattlePrompt - MyPlayerGameObject.transform.position).magnitude;
                // Reaching the final battle starts the match clock: the game ends 35 seconds later
                // and the scene is left 5 seconds after that.
                if (distToPromptB <= 4)
                {
                    OnNewOnboardingState(17);
                    ArrowsToFinalBattle.SetActive(false);
                    Blocker3.SetActive(true);
                    SetUpDailyChallenge();

                    _toEndGame = DateTime.UtcNow.AddSeconds(35);
                    _leaveScene = DateTime.UtcNow.AddSeconds(40);
                }
            }

            if (!shownTimeRemaining)
            {
                // Fires once less than 30 seconds remain, which is about 5 seconds after the
                // final-battle countdown starts.
                if ((_toEndGame - DateTime.UtcNow).TotalSeconds < 30)
                {
                    shownTimeRemaining = true;
                    SoundPlayer.Play("UI/TimesUp");
                    SetAnnouncementText("30 sec left".ToUpper());
                }
            }

            // Ends the match. State 18 is entered, the kill screen is cleared, "GAME OVER" is
            // shown, time is paused and the challenge is marked complete. Because the state is no
            // longer 17, the pause compensation below stops, and _leaveScene follows about 5
            // seconds later in wall-clock time.
            if (!endedGame && DateTime.UtcNow > _toEndGame)
            {
                endedGame = true;
                OnNewOnboardingState(18);
                SoundPlayer.Play("UI/TimesUp");
                GameSession.SetCanvasGroupVisible(_killScreenObject, false);
                _killCamera.gameObject.SetActive(false);
                GameSession.SetCanvasGroupVisible(_ingameUiObject, true);
                SetAnnouncementEndText("GAME OVER");
                Time.timeScale = 0;

                CompletedDailyChallenge();
                _toEndGame = DateTime.MaxValue;
            }

            if (_onboardingArrow != null && _onboardingArrow.enabled)
            {
                // Bobs the arrow with a 1.25 s period, 35 units along (-1, 1). Example: 0.3125 s
                // in gives cycles 0.25 and sin(π/2) = 1, so the arrow sits at offset + (-35, 35,
                // 0). Wall-clock time keeps it moving while paused.
                float runTime = (float) (DateTime.UtcNow - _onboardingArrowAnimationStart).TotalSeconds;
                float period = 1.25f;
                float cycles = runTime / period;
                float cyclePhase = cycles - (int) cycles;
                float amount = Mathf.Sin(2 * Mathf.PI * cyclePhase);
                _onboardingArrow.transform.localPosition = _onboardingArrowOffset + amount * 35 * new Vector3(-1, 1, 0);
            }

            // Leaves the match once. Time is resumed, scores are built and ranked, and the
            // player's trophies are clamped to just below the rating needed to leave Wood. The
            // result is reported only on a first-ever game in the Wood league and when above zero.
            // The config flags are then set and the post-game UI shown.
            if (!leftScene && DateTime.UtcNow > _leaveScene)
            {
                leftScene = true;
                RemoveDailyChallengeGui();
                Time.timeScale = 1;
                OnNewOnboardingState(19);
                _leaveScene = DateTime.MaxValue;

                bool giveExtraOnboardingTrophies = false;
                SocialServerData ssData = SocialServerInterface.Singleton().Data();
                if (ssData != null)
                {
                    int gamesPlayed = ssData.GetNumberOfGamesPlayed();
                    int gamesPlayedThisSession = ssData.GetNumberOfGamesPlayedThisSession();
                    League league = ssData.GetMyLeagueState().League;
                    if (gamesPlayed <= 0 && gamesPlayedThisSession <= 0 && league == League.Wood)
                    {
                        giveExtraOnboardingTrophies = true;
                    }
                }

                List<PlayerScore> scores = new List<PlayerScore>();
                for (int i = 0; i < _allClientsInGame.Count; i++)
                {
                    scores.Add(ConvertClientScore(_allClientsInGame[i]));
                }

                // OrderByDescending is a stable sort, so clients with equal skulls keep their list
                // order, with the player first.
                scores = scores.OrderByDescending(item => item.Skulls).ToList();


                AddPositionTrophies(scores);

                int myTrophies = 0;

                string myId = SocialServerInterface.Singleton().GetPlayerId();
                if (myId != null)
                {
                    for (int i = 0; i < scores.Count; i++)
                    {
                        PlayerScore playerScore = scores[i];
                        if (playerScore.PlayerId.Equals(myId))
                        {
                            // Example: if the next league needs 400, the player's total is clamped
                            // to the range 0 to 399.
                            playerScore.TotalTrophies = Mathf.Clamp(playerScore.TotalTrophies, 0,
                                AwardsConfig.Singleton().GetNextLeagueRatingRequired(League.Wood) - 1);
                            myTrophies = playerScore.TotalTrophies;
                            break;
                        }
                    }
                }

                if (giveExtraOnboardingTrophies && myTrophies > 0 && myId != null)
                {
                    SocialServerInterface.Singleton().SendCompletedOnboardingMessage(myTrophies);
                }

                ChangeScene();
                GameObject.Find("Canvas UI/Postgame UI")
                    .GetComponent<PostGameController>()
                    .SetPlayerScores(scores);

                GameSession.SetCanvasGroupVisible(_postGameUiObject, true);
                GameSession.SetCanvasGroupVisible(_ingameUiObject, false);
                GameSession.SetCanvasGroupVisible(_killScreenObject, false);
                _killCamera.gameObject.SetActive(false);
            }

            // Uses Unity's bool conversion on the player, which is false once the player object
            // has been destroyed.
            if (MyPlayerObject && MyPlayerObject.Ship.Respawning())
            {
                int aliveAgainCountDown = MyPlayerObject.Ship.GetTimeUntilAliveAgain();
                // On the first death with at least two seconds of countdown left, the game pauses
                // for the "No worries" overlay.
                if (!shownKillTextDialog && aliveAgainCountDown >= 2)
                {
                    shownKillTextDialog = true;
                    Time.timeScale = 0;
                    CustomOverlay.ShowWithTextAndAction("No worries", "You will soon respawn, but you lose all extra cannons",
                        GameObject.Find("Canvas UI").transform, delegate
                        {
                            Time.timeScale = 1;
                        });
                }

                // While paused, the respawn time is moved two seconds into the past, so the
                // countdown has already run out when the overlay closes.
                if (Time.timeScale <= 0)
                {
                    MyPlayerObject.Ship.SetTimeUntilAliveAgain(DateTime.UtcNow.AddSeconds(-2));
                }
                else
                {
                    _ingameController.UpdateRespawnText(MyPlayerObject.Ship.GetTimeUntilAliveAgain());
                }
            }

            // While state 17 is paused, both deadlines slide by unscaled frame time, so paused
            // time is not taken from the match. Example: a 3-second pause moves both deadlines 3
            // seconds later.
            if (Time.timeScale <= 0 && currentOnboardingState == 17)
            {
                _toEndGame = _toEndGame.AddSeconds(Time.unscaledDeltaTime);
                _leaveScene = _leaveScene.AddSeconds(Time.unscaledDeltaTime);
            }
        }

        /// <summary>
        /// Runs after every Update so each ship works out its auto cannons against the full
        /// snapshot. Entries for destroyed ships fail Unity's bool check and are skipped.
        /// </summary>
        public void LateUpdate()
        {
            if (_allShipScripts != null)
            {
                for (int i = 0; i < _allShipScripts.Length; i++)
                {
                    Ship shipScript = _allShipScripts[i];
                    if (shipScript)
                    {
                        shipScript.UpdateAutoCannons(_allShipScripts);
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the fade on the background and also plays it on the text, so a new announcement
        /// replaces one that is still fading.
        /// </summary>
        private void SetAnnouncementText(string newText)
        {
            _announcementText.text = newText;
            _announcementGameObject.GetComponent<UnityEngine.Animation>().Stop();
            _announcementGameObject.GetComponent<UnityEngine.Animation>().Play("FadeInAndOut");
            _announcementAnimation.Play("FadeInAndOut");
        }

        /// <summary>
        /// Stops the fade and forces both canvas groups to full alpha, so the end text stays on
        /// screen instead of fading out.
        /// </summary>
        private void SetAnnouncementEndText(string endText)
        {
            _announcementGameObject.GetComponent<UnityEngine.Animation>().Stop();
            _announcementText.GetComponent<CanvasGroup>().alpha = 1f;
            _announcementText.text = endText;
            _announcementText.color = Color.white;
            _announcementGameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }

        #region DailyChallenge

        /// <summary>
        /// Showing the challenge resets the show time, so RemoveDailyChallengeGui keeps it visible
        /// for 4 seconds.
        /// </summary>
        private void SetUpDailyChallenge()
        {
            _dailyChallengeShowTime = DateTime.UtcNow;
            _dailyChallengeCanvasGroup.alpha = 1;
            _dailyChallengeDescription.text = "Challenge: Show them your skills!";
            _dailyChallengeProgressText.text = "0/1";
            _dailyChallengeProgressImage.fillAmount = 0;
        }

        private void CompletedDailyChallenge()
        {
            _dailyChallengeShowTime = DateTime.UtcNow;
            _dailyChallengeCanvasGroup.alpha = 1;
            _dailyChallengeDescription.text = "Completed: Show them your skills!";
            _dailyChallengeProgressText.text = "1/1";
            _dailyChallengeProgressImage.fillAmount = 1;
        }

        #endregion

        #region Heart Management And Palm Control

        /// <summary>
        /// Damage-event adapter. Uses [0] as the ship id and [1] as the hearts left, and only
        /// updates the UI for the local player.
        /// </summary>
        public void SetActiveHearts(int[] damageParameters, Vector3 bouncePosition)
        {
            int damagedShipIdentifier = damageParameters[0];
            int heartsLeft = damageParameters[1];

            if (damagedShipIdentifier != 1)
            {
                return;
            }

            SetActiveHearts(heartsLeft);
        }

        /// <summary>
        /// The heart container is looked up lazily and cached. Its first three children are always
        /// set: child i is filled when i + 1 ≤ hearts. Example: 2 hearts fill children 0 and 1 and
        /// empty child 2. Values of 3 or more fill all, and 0 or less empties all.
        /// </summary>
        private void SetActiveHearts(int hearts)
        {
            if (_heartContainerGameObject == null)
            {
                _heartContainerGameObject = GameObject.FindGameObjectWithTag("HeartContainer");
            }

            if (_heartContainerGameObject != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (i + 1 <= hearts)
                    {
                        _heartContainerGameObject.transform.GetChild(i).GetComponent<Image>().sprite = FilledHeartSprite;
                    }
                    else
                    {
                        _heartContainerGameObject.transform.GetChild(i).GetComponent<Image>().sprite = EmptyHeartSprite;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Picks a respawn point without randomness. For each spawn it measures the distance to the
        /// nearest ship, including the respawning one. It prefers the spawn whose nearest ship is
        /// closest while still at least 20 units away. Example: nearest distances 12, 25 and 40
        /// pick the 25 spawn.
        /// </summary>
        private void ApplyRandomSpawnPoint(GameObject respawningShip)
        {
            if (_spawnPoints != null && _spawnPoints.Length > 0)
            {
                Ship[] ships = FindObjectsOfType<Ship>();

                const float minSpawnDistance = 20;
                float bestDistFound = float.MaxValue;
                GameObject bestSpot = null;

                for (int i = 0, numSpawns = _spawnPoints.Length; i < numSpawns; i++)
                {
                    GameObject spawnObj = _spawnPoints[i];
                    float smallestDist = float.MaxValue;
                    for (int k = 0, l = ships.Length; k < l; k++)
                    {
                        Ship ship = ships[k];
                        float dist = (ship.transform.position - spawnObj.transform.position).magnitude;
                        if (dist < smallestDist)
                        {
                            smallestDist = dist;
                        }
                    }

                    if (smallestDist < bestDistFound && smallestDist >= minSpawnDistance)
                    {
                        bestDistFound = smallestDist;
                        bestSpot = spawnObj;
                    }
                }

                if (bestSpot != null)
                {
                    respawningShip.transform.position = bestSpot.transform.position;
                    respawningShip.transform.rotation = bestSpot.transform.rotation;
                    return;
                }

                // Fallback when no spawn is 20 units clear: take the spawn whose nearest ship is
                // farthest. float.MinValue is the most negative float, so the first spawn always
                // qualifies. With no ships at all, every distance stays at MaxValue and the first
                // spawn is chosen.
                float commonBestDistanceFound = float.MinValue;

                for (int i = 0, numSpawns = _spawnPoints.Length; i < numSpawns; i++)
                {
                    GameObject spawnObj = _spawnPoints[i];
                    float smallestDist = float.MaxValue;
                    for (int k = 0, l = ships.Length; k < l; k++)
                    {
                        Ship ship = ships[k];
                        float dist = (ship.transform.position - spawnObj.transform.position).magnitude;
                        if (dist < smallestDist)
                        {
                            smallestDist = dist;
                        }
                    }

                    if (smallestDist > commonBestDistanceFound)
                    {
                        commonBestDistanceFound = smallestDist;
                        bestSpot = spawnObj;
                    }
                }

                if (bestSpot != null)
                {
                    respawningShip.transform.position = bestSpot.transform.position;
                    respawningShip.transform.rotation = bestSpot.transform.rotation;
                }
            }
        }
    }
}
