/*
 * Runs the pre-game friend lobby: it eases the main camera to a fixed lobby pose, fills a row of
 * preview ship slots and their name plates as players join or leave, and exits or starts the
 * friend game. Update does the per-frame work while the lobby flag is set. It calls LoadScene
 * once, refreshes the host's play button, advances the camera tween and watches the Back key. Name
 * plate 0 belongs to the local player and is filled when the tween ends, while preview slot i
 * under PlayerShips maps to plate i + 1. Leaving or starting the game clears the lobby flag first,
 * and flags on ApplicationConfig steer what the main menu does next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.ui;

/// <summary>
/// Friend lobby: shows the joined players' ships and name plates before a friend game starts
/// </summary>
public class FriendLobbyController : MonoBehaviour
{
    // Camera Attributes
    private const int _mainCameraStartLerpTimeInMS = 2000;
    private Transform _mainCamera;
    private Vector3 _mainCameraStartPosition;
    /// <summary>
    /// Fixed world pose the lobby camera ends at; SetCamera captures the pose it starts from, so
    /// the scene's placement only decides the starting point of the tween.
    /// </summary>
    private Vector3 _mainCameraTargetPosition = new Vector3(-4.4f, 3.8f, 2.55f);
    private Quaternion _mainCameraStartRotation;
    private Quaternion _mainCameraTargetRotation = Quaternion.Euler(42.76f, 50.8f, 0f);
    /// <summary>
    /// Origin time of the 2000 ms tween, read on every lobby frame by LerpCameraToFinalPosition.
    /// </summary>
    private DateTime _mainCameraStartTime;
    /// <summary>
    /// Set once LoadScene has run, either from SetUpGUI or from the first lobby frame in Update, so
    /// scene setup is not repeated every frame.
    /// </summary>
    private bool _sceneGenerated;

    /// <summary>
    /// Parent whose children are the preview ship slots: an active child is a taken slot and an
    /// inactive child is free, and each carries a ShipPreviewData holding its player id.
    /// </summary>
    private GameObject _playerShipList;
    /// <summary>
    /// Children are name plates indexed by plate number; UpdateNamePlate only touches plates 0 to
    /// 3.
    /// </summary>
    private GameObject _namePlatesGameObject;

    private Text _infoText;

    private CanvasGroup _playButton;
    private CanvasGroup _chatButton;

    private bool _inFriendLobby;
    /// <summary>
    /// Request to open the friends menu once the camera has arrived; cleared whenever the lobby is
    /// left so it cannot fire on a later visit.
    /// </summary>
    private bool _showFrindOverlay;
    private IdleWaveSpawner _idleWaveSpawner;


    /// <summary>
    /// Records the camera's current pose and the current UTC time as the tween origin; it must run
    /// before the lerp so the first frame starts from where the camera actually is.
    /// </summary>
    private void SetCamera()
    {
        //this is so we control where the camera is rather than relying on editor settings.
        _mainCameraStartPosition = _mainCamera.position;
        _mainCameraStartRotation = _mainCamera.rotation;
        _mainCameraStartTime = DateTime.UtcNow;
    }

    public void SetIsInFriendLobby(bool inLobby)
    {
        // Leaving the lobby also drops any pending friends overlay request.
        if (!inLobby)
        {
            _showFrindOverlay = false;
        }

        _inFriendLobby = inLobby;
    }

    public bool isInFriendLobby()
    {
        return _inFriendLobby;
    }

    // Use this for initialization
    public void Awake()
    {
        // Later methods use these references without checks, except for the PlayerShips object,
        // which ShowPlayerShips and IsPlayerAlreadyAdded test for null.
        _mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
        _playerShipList = GameObject.Find("PlayerShips");
        _playButton = GameObject.Find("Canvas UI/FriendLobby UI/Play Button").GetComponent<CanvasGroup>();
        _chatButton = GameObject.Find("Canvas UI/FriendLobby UI/Chat Button").GetComponent<CanvasGroup>();
        _namePlatesGameObject = GameObject.Find("Canvas UI/FriendLobby UI/NamePlates");

        // The info text is searched under this object's own hierarchy, unlike the other lookups,
        // which search the whole scene.
        _infoText = transform.Find( "InfoBackground/Text" ).GetComponent<Text>();

    }

    public void Start()
    {
        GameObject spawner = GameObject.Find("Idle Wave Spawner");
        // The idle wave spawner is optional; without it, joining and leaving ships are not added
        // to or removed from idle waves.
        if (spawner)
        {
            _idleWaveSpawner = spawner.GetComponent<IdleWaveSpawner>();
        }
    }

    /*
    * This is done to have a fancier camera than just "popping" the camera to the location player like the previous camera transition.
    */
    private void LerpCameraToFinalPosition()
    {
        // Wall-clock time rather than frame time, so the tween lasts 2000 ms at any frame rate.
        TimeSpan timeElapsed = (DateTime.UtcNow - _mainCameraStartTime);

        if (timeElapsed.TotalMilliseconds <= _mainCameraStartLerpTimeInMS)
        {
            // Fraction of the tween done, from 0 to 1. For example, 500 ms elapsed gives t = 500 /
            // 2000 = 0.25, a quarter of the way from the start pose to the target.
            float t = (float)(timeElapsed.TotalMilliseconds / _mainCameraStartLerpTimeInMS);
            Camera.main.transform.position = Vector3.Lerp(
                _mainCameraStartPosition,
                _mainCameraTargetPosition,
                t);

            Camera.main.transform.rotation = Quaternion.Lerp(
                _mainCameraStartRotation,
                _mainCameraTargetRotation,
                t);
        }
        else if (Camera.main.transform.position != _mainCameraTargetPosition)
        {
            // Past 2000 ms the pose is snapped to the target, since the last lerp frame usually
            // stops short of t = 1. Once the position equals the target this branch is no longer
            // taken, so it runs once per tween, and this is where the local player's plate 0 is
            // filled.
            Camera.main.transform.position = _mainCameraTargetPosition;
            Camera.main.transform.rotation = _mainCameraTargetRotation;

            // Plate 0 shows the local player's active ship, its prestige and league;
            // gameSessionPlayerId 0 is passed because plate 0 never gets a kick button.
            SocialServerData data = SocialServerInterface.Singleton().Data();

            int activeShipId = data.GetActiveShipId();
            int activeShipPrestige = data.GetShipPrestige(activeShipId);

            UpdateNamePlate(
                0,
                activeShipId,
                data.GetPlayerName(),
                activeShipPrestige,
                false,
                0,
                (int) data.GetMyLeagueState().League);
        } else if(_showFrindOverlay)
        {
            // This branch is reached only after the snap frame, so the friends menu opens one
            // frame after the camera arrives; the flag is cleared first so the menu does not open
            // every frame.
            _showFrindOverlay = false;
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowFriendsMenu();
        }
    }

    public void ShowFriendsOverlayAfterEntry()
    {
        _showFrindOverlay = true;
    }

    void JoinGame()
    {
        // Only runs when the auto friend play guest flag is set; otherwise the current game server
        // connection is left as it is.
        if (ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad)
        {
            GameServerModule gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
            if (gameServerModule != null)
            {
                // An open connection is closed first, so the following Connect starts a new one
                // after the address and game type below are set.
                if (gameServerModule.IsConnected())
                {
                    gameServerModule.Disconnect();
                }
                
                SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
                socialServerInterface.TargetGameServerAddress = ApplicationConfig.Singleton().FriendGameServerAdress;
                // The target address and game type are set on the shared social interface before
                // Connect is called.
                socialServerInterface.TargetGameType = 4;

                gameServerModule.Connect();
            }
            else
            {
                Debug.LogError("Trying to connect to Friend game while connected to a game server");
            }
 
        }
    }

    void LoadScene()
    {
        // SetCamera runs first so the tween timer starts at lobby entry, and JoinGame may then
        // reconnect a guest before the ship list is shown and earlier clients are caught up.
        SetCamera();
        JoinGame();
        ShowPlayerShips();
        GameServerModule gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
        // Asks the module to handle clients that connected before this one; the log below reports
        // how many human clients are known at this point.
        gameServerModule.CatchUpClientsConnectedBeforeMe();
        SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
        // Only a game type 3 connection that is still up tells the friends UI that the game
        // connection is live; otherwise invites wait for this lobby's session id.
        GameObject friendsUi = GameObject.Find("Canvas UI/Friends UI");
        if (friendsUi != null)
        {
            FriendsController friendsController = friendsUi.GetComponent<FriendsController>();
            if (friendsController != null)
            {
                friendsController.GameServerConnectionIsUp = socialServerInterface.TargetGameType == GameTypes.CUSTOM && gameServerModule.IsConnected();
            }
        }
        Debug.Log("Client list size as we generate lobby scene: " + gameServerModule.GetHumanClients().Count);

        // The messages are being read when connecting. 
        // Until we find a better somehow we are reseting the unread messages on zero when we comming to the friend lobby
        // to better sync between the counter and the actual unread messages.
        ApplicationConfig.Singleton().unreadChatMessagesNotificaions = 0;
    }

    public void ShowPlayerShips()
    {
        // Null when no PlayerShips object was found in Awake.
        if (_playerShipList != null)
        {
            Debug.Log("Activate preview list");
            _playerShipList.SetActive(true);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (isInFriendLobby()) {
            // SetUpGUI calls LoadScene directly and sets this guard, so this path runs it only
            // when SetUpGUI did not.
            if (!_sceneGenerated)
            {
                _sceneGenerated = true;
                LoadScene();
            }

            // Only when the host menu flag is set; for a guest the play button stays as SetUpGUI
            // left it.
            if (ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad)
            {
                UpdatePlayButton();
            }
            LerpCameraToFinalPosition();


            // Back handling only on Android or in the editor; AndroidButtonClickIsToFast makes the
            // frame skip presses that come too soon.
            if (Application.platform == RuntimePlatform.Android || Application.isEditor)
            {
                if (Input.GetKey(KeyCode.Escape))
                {
                    // Exit only while this lobby UI is fully shown (alpha 1), so a hidden lobby
                    // does not react to Back.
                    if (gameObject.GetComponent<CanvasGroup>().alpha == 1)
                    {
                        if (ApplicationConfig.Singleton().AndroidButtonClickIsToFast())
                        {
                            return;
                        }

                        //If we are in lobby and back button is pressed cancel friend game.
                        ExitFriendGame();
                    }
                }
            }
        }
    }

    private void UpdatePlayButton()
    {
        // Enables the play button as soon as any preview slot is active and stops at the first
        // one. With no active slot the button only loses interactability and its alpha is left
        // alone, so a host sees a visible but disabled button.
        for (int i = 0; i < _playerShipList.transform.childCount; ++i)
        {
            if (_playerShipList.transform.GetChild(i).gameObject.activeSelf)
            {
                if (!_playButton.interactable)
                {
                    _playButton.interactable = true;
                    _playButton.alpha = 1;
                }
                return;
            }
        }
        if (_playButton.interactable)
        {
            _playButton.interactable = false;
        }
    }


    /*
    * The final setup before having the window being visible, rendering and active.
    */
    public void SetUpGUI(bool isHost)
    {
        // A guest gets an invisible play button, while a host sees it but it stays disabled until
        // UpdatePlayButton finds an active slot.
        if (!isHost)
        {
            _playButton.alpha = 0f;
            _playButton.interactable = false;
        }
        else
        {
            _playButton.alpha = 1f;
            _playButton.interactable = false;
        }
        // PlayerPrefs.GetInt returns 0 for a key that was never saved, so the chat button is
        // hidden by default.
        if (PlayerPrefs.GetInt("chat") == 0)
        {
            CanvasGroupUtils.HideCanvasGroup(_chatButton);
        }
        else
        {
            CanvasGroupUtils.ShowCanvasGroup(_chatButton);
        }

        // The guard is set before LoadScene so Update does not run it a second time.
        _sceneGenerated = true;
        LoadScene();
    }

    public void UpdateInfoText( string newText )
    {
        _infoText.text = newText;
    }

    public void StartFriendGame()
    {
        // Leaving the lobby first stops Update from running the tween, the play button and Back
        // handling while the game loads.
        SetIsInFriendLobby(false);

        // we can't be the only one hitting the mute switch or we'll all
        // start hearing game mix and move from the lobby to game when
        // the music switches, we're enforcing switch (and button press)
        // for entire room here
        GameServerModule gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
        // CustomGameReady asks the server to start the game for everyone in the room. The switch
        // must not be local only.
        gameServerModule.SendStringToGameServer(GameServerMessageCreator.CreateBaseMessage((int)GameServerMessageId.CustomGameReady)); // Host requests everyone start fiend game

        // The local move to the loading screen follows the request right away, without waiting for
        // any reply.
        GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().MoveToLoadingGame();
    }

    public void KickThisPlayerFromTheGame()
    {
        // Suppresses the generic disconnect message and asks the main menu to show the kicked
        // notice on its next load, then leaves the same way a voluntary exit does.
        ApplicationConfig.Singleton().displayDisconnectedMessage = false;
        ApplicationConfig.Singleton().showWasKickedFromFriendGameAtMainMenuLoad = true;
        ExitFriendGame();
    }

    public void ExitFriendGame()
    {
        SetIsInFriendLobby(false);

        //if in friend lobby make sure preview ships are removed
        RemoveAllPreviewShips();

        // Clearing these flags keeps the next main menu load from reopening the host or guest
        // friend lobby or joining a game server automatically.
        ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = false;
        ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
        ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = false;

        GameServerModule gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
        gameServerModule.Disconnect();

        GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowMainMenu();
    }

    private void UpdateNamePlate(int plateNumber, int shipId, string username, int shipPrestige, bool hide, int gameSessionPlayerId, int league)
    {
        // Only plates 0 to 3 are handled and higher numbers are ignored; since slot i uses plate i
        // + 1, a slot at i = 3 would get plate 4 and show no plate.
        if (plateNumber < 4)
        {
            Transform plate = _namePlatesGameObject.transform.GetChild(plateNumber);

            Button kickButton = plate.Find("KickButton").GetComponent<Button>();

            if (hide)
            {
                CanvasGroupUtils.HideCanvasGroup( plate.GetComponent<CanvasGroup>() );
                // Hiding drops the kick listener, so a plate later reused for another player does
                // not also kick the previous one.
                kickButton.onClick.RemoveAllListeners();
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(plate.GetComponent<CanvasGroup>());

                Image shipNamePlate = plate.GetComponent<Image>();

                Text shipName = plate.Find("Ship Name").GetComponent<Text>();
                shipName.text = username;
                Image shipStar = plate.Find("Star").GetComponent<Image>();
                CanvasGroup shipStarGroup = plate.Find("Star").GetComponent<CanvasGroup>();

                Text starText = plate.Find("Star/Star text").GetComponent<Text>();

                // Plate and star sprites are both chosen from the ship's tier and its prestige.
                int shipTierNumber = StoreConfig.Singleton().GetShipTier(shipId);

                shipNamePlate.sprite = ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(shipTierNumber, shipPrestige);

                shipStar.sprite = ShipPlateHelper.Singleton().GetStarSpriteBasedOnTierAndPrestige(shipTierNumber, shipPrestige);


                if (ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad && plateNumber > 0) // only host can kick player
                {
                    CanvasGroupUtils.ShowCanvasGroup(plate.Find("KickButton").GetComponent<CanvasGroup>());
                    // The lambda captures this call's gameSessionPlayerId, so the kick message
                    // targets the player shown when the plate was filled.
                    kickButton.onClick.AddListener(() =>
                    {
                        GameServerModule gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
                        gameServerModule.SendStringToGameServer(GameServerMessageCreator.CreateKickMessage(gameSessionPlayerId));
                    });
                }
                else
                {
                    CanvasGroupUtils.HideCanvasGroup(plate.Find("KickButton").GetComponent<CanvasGroup>());
                }

                // Zero or lower prestige hides the star through its CanvasGroup alpha instead of
                // deactivating it; for example, prestige 3 shows the star with the text "3".
                if (shipPrestige > 0)
                {
                    shipStarGroup.alpha = 1.0f;
                    starText.text = "" + shipPrestige;
                }
                else
                {
                    shipStarGroup.alpha = 0.0f;
                }

                // badges
                Transform leagueBadgeTransform = plate.Find("LeagueBadge");
                // Plates without a LeagueBadge child are skipped.
                if (leagueBadgeTransform)
                {
                    Image leagueBadgeImage = leagueBadgeTransform.GetComponent<Image>();
                    // A negative league turns the badge image off; a valid one turns it back on.
                    if (league >= 0)
                    {
                        leagueBadgeImage.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite(league);
                        leagueBadgeImage.enabled = true;
                    }
                    else
                    {
                        leagueBadgeImage.enabled = false;
                    }
                }
            }
        }
    }

    private bool IsPlayerAlreadyAdded(string playerId)
    {
        // Logs and reports no duplicate when the ship list is missing.
        if (_playerShipList == null)
        {
            Debug.LogError("Player List is null");
            return false;
        }

        for (int i = 0; i < _playerShipList.transform.childCount; ++i)
        {
            // Inactive slots are skipped because they can still hold the id of a player who has
            // left.
            if (_playerShipList.transform.GetChild(i).gameObject.activeSelf)
            {
                string inListId = _playerShipList.transform.GetChild(i).gameObject.GetComponent<ShipPreviewData>().PlayerId;
                if (inListId != null && inListId.Equals(playerId) )
                {
                    Debug.Log("found duplicate " + playerId);
                    return true;
                }
            }
        }

        return false;
    }

    public void AddShipPreviewToMainMenu(string playerId, int shipId, string username, int shipPrestige, int gameSessionPlayerId, int hatId, int league)
    {
        Debug.Log("add player in friend lobby id " + playerId + " name " + username);
        // A player already shown is ignored, so a repeated join does not fill a second slot.
        if (IsPlayerAlreadyAdded(playerId))
        {
            return;
        }

        GameObject freeSlot = null;
        int plateNum = 0;

        // Takes the first inactive slot. For example, with slots 0 and 1 active, slot 2 is used
        // with plate 3; when every slot is active, freeSlot stays null and nothing is shown.
        for (int i = 0; i < _playerShipList.transform.childCount; ++i)
        {
            if (!_playerShipList.transform.GetChild(i).gameObject.activeSelf)
            {
                freeSlot = _playerShipList.transform.GetChild(i).gameObject;
                plateNum = i + 1;
                break;
            }
        }

        if (freeSlot)
        {
            freeSlot.SetActive(true);


            // ship mesh
            MeshFilter shipMesh = freeSlot.GetComponentInChildren<MeshFilter>();
            if (shipMesh != null)
            {
                shipMesh.mesh = StoreConfig.Singleton().GetMeshForShipId(shipId);
            }

            // hat mesh
            MeshFilter hatMesh = freeSlot.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
            if (hatMesh != null)
            {
                if (hatId > 0)
                {
                    hatMesh.mesh = StoreConfig.Singleton().GetMeshForHatId(hatId);
                    hatMesh.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(shipId);
                }
                else
                {
                    hatMesh.mesh = null;
                }
            }
            else
            {
                Debug.LogWarning("Failed to find own hat in loading game controller");
            }


            Animator shipBoatAnimator = freeSlot.GetComponentInChildren<Animator>();
            // Restarts the join animation from its beginning on layer 0 each time a slot is
            // reused.
            shipBoatAnimator.Play("PlayerJoin", 0, 0.0f);

            // The stored id is what IsPlayerAlreadyAdded and RemoveShipPreviewFromMainMenu compare
            // against.
            freeSlot.GetComponent<ShipPreviewData>().PlayerId = playerId;

            SoundPlayer.Play("Sfx/Watersplash", freeSlot);

            UpdateNamePlate(plateNum, shipId, username, shipPrestige, false, gameSessionPlayerId, league);

            // The splash comes from a pool and may be unavailable, in which case only the ship
            // appears.
            GameObject splashPrefab = PoolObject.Singleton().GetShipSplashPrefabAndActivate();
            if (splashPrefab)
            {
                splashPrefab.transform.position = freeSlot.transform.position;
            }

            if (_idleWaveSpawner)
            {
                _idleWaveSpawner.AddBoatToIdleWave(freeSlot);
            }

            
        }
    }

    public void RemoveAllPreviewShips()
    {
        // For each active slot, hides plate i + 1 and deactivates the slot; plate 0 stays shown,
        // and no explosion or idle wave removal happens here.
        for (int i = 0; i < _playerShipList.transform.childCount; ++i)
        {
            if (_playerShipList.transform.GetChild(i).gameObject.activeSelf)
            {
                UpdateNamePlate(i+1, 0 , null , 0, true, 0, 0);
                _playerShipList.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
       
    }

    public void RemoveShipPreviewFromMainMenu(string playerId)
    {
        for (int i = 0; i < _playerShipList.transform.childCount; ++i)
        {
            // Matches by player id among active slots only, and the loop keeps going after a
            // match.
            if (_playerShipList.transform.GetChild(i).gameObject.activeSelf &&
                _playerShipList.transform.GetChild(i).gameObject.GetComponent<ShipPreviewData>().PlayerId.Equals(playerId))
            {
                // The plate is hidden before the slot is deactivated; the inactive slot's
                // transform still gives the explosion position below.
                UpdateNamePlate(i + 1, 0, null, 0, true, 0, 0);

                _playerShipList.transform.GetChild(i).gameObject.SetActive(false);

                GameObject explosionPrefab = PoolObject.Singleton().GetExplosionPrefabAndActivate();
                if (explosionPrefab)
                {
                    explosionPrefab.transform.position = _playerShipList.transform.GetChild(i).position;
                    SoundPlayer.Play("Sfx/Explosion", explosionPrefab);
                }

                if (_idleWaveSpawner)
                {
                    // Removal from the idle wave happens after deactivation and uses the same slot
                    // object.
                    _idleWaveSpawner.RemoveBoatToIdleWave(_playerShipList.transform.GetChild(i).gameObject);
                }
                
            }
        }
    }
}
