/*
 * Drives the main-menu friends panel. It builds UI entries for friends, friend requests, game
 * invites and player search results from the social server interface's data object, and keeps them
 * in four GameObject lists. SortAndSetTransformParent reparents those lists, in a fixed section
 * order under headers, into one scroll layout. Awake finds scene objects and loads sprites and
 * prefab copies. Start subscribes to the data object's events and, unless a new user is being
 * created, builds the lists; later events for new or removed friends, requests, invites and
 * online-state changes edit the lists and re-sort. Friend buttons either invite, queue an invite
 * until the game connection is marked live, or make this player host, and delete mode rebinds
 * those same buttons to remove friends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    /// <summary>
    /// Each FriendData handled here gets a back-reference to the entry built for it
    /// (friendListEntryObject, friendRequestListEntryObject or gameInviteObject). The event
    /// handlers use that reference to find the entry again in a list and destroy it.
    /// </summary>
    public class FriendsController : MonoBehaviour
    {
        /// <summary>
        /// Prefab and sprite fields are static, so they are shared by every instance and kept
        /// across scene loads and are filled only while null. The instance fields below are looked
        /// up again in each Awake.
        /// </summary>
        private static GameObject _friendListRequestEntryPrefab;
        private static GameObject _friendEntryPrefab;
        private static GameObject _gameInviteEntryPrefab;

        /// <summary>
        /// One header object per section. AddHeader activates and parents a header only while its
        /// section has at least one entry.
        /// </summary>
        private GameObject _gameInvitesTitleEntry;
        private GameObject _friendsRequestTitleEntry;
        private GameObject _friendsOnlineTitleEntry;
        private static Sprite _trashcanOffIcon;
        private static Sprite _trashcanIcon;
        private static Sprite _playIcon;
        private static Sprite _checkIcon;
        private static Sprite _offlineFriendIcon;
        private static Sprite _busyFriendIcon;
        private static Sprite _onlineFriendIcon;

        private CanvasGroup _friendsListHeader;
        private CanvasGroup _searchListHeader;
        private Text _headerText;
        private Text _friendsSearchString;
        private Text _friendSreachInfo;
        private Transform _friendSearchLayoutObject;
        private static GameObject _friendSearchEntryPrefab;
        private Transform _friendListLayoutObject;
        private RectTransform _friendListLayoutRect;
        /// <summary>
        /// Four lists of entry objects, walked in the order invites, requests, online friends,
        /// offline friends. SortAndSetTransformParent takes the layout's content from these lists,
        /// not from the transform's current children.
        /// </summary>
        private List<GameObject> _gameInvitesList;
        private List<GameObject> _friendRequestsList;
        private List<GameObject> _onlineFriendsList;
        private List<GameObject> _offlineFriendsList;
        /// <summary>
        /// Set in Awake to the inverse of the config's CreateNewUser flag. While it is false, Start
        /// does not build the lists; they appear only when the data object raises
        /// OnCreateFriendLists.
        /// </summary>
        private bool _loadFullMainMenu;
        /// <summary>
        /// Player ids whose invites wait for
        /// SetGameConnectionLiveAndSendGameInvteToAllCachedPlayers, filled by the host branch of a
        /// friend button while GameServerConnectionIsUp is false.
        /// </summary>
        private List<string> _playersToInviteToGame;
        private Button _deleteButton;
        private Image _deleteButtonImage;
        /// <summary>
        /// Awake resets this to false, and in the shown code only SetGameConnectionLive sets it
        /// back to true. The host branch of a friend button reads it to choose between sending an
        /// invite now and queueing the id.
        /// </summary>
        public bool GameServerConnectionIsUp;

        public void ShowFriendsListAndPlaySound()
        {
            SoundPlayer.Play("UI/Back");
            ShowFriendsList();
        }

        /// <summary>
        /// Does nothing outside the main menu scene. Otherwise it swaps the visible canvas groups
        /// to the friend list, clears any search, and marks friend notifications as seen in both
        /// the config counter and PlayerPrefs. It shows the "no friends yet" hint only when
        /// friends, requests and invites are all empty.
        /// </summary>
        public void ShowFriendsList()
        {
            if (Application.loadedLevel != MenuScenes.MAIN_MENU)
            {
                return;
            }
            
            CanvasGroupUtils.ShowCanvasGroup(_friendsListHeader); 
            CanvasGroupUtils.HideCanvasGroup(_searchListHeader);
            CanvasGroupUtils.ShowCanvasGroup(_friendListLayoutObject.GetComponent<CanvasGroup>());
            CanvasGroupUtils.HideCanvasGroup(_friendSearchLayoutObject.GetComponent<CanvasGroup>());

            // Clears the search input text and destroys old result entries, so switching back
            // never leaves stale search results behind.
            ResetSearch();
            
            _headerText.text = Localization.Singleton().GetTextOnKey("FRIENDS");
            ApplicationConfig.Singleton().unreadFriendNotificaions = 0;
            PlayerPrefs.SetInt("showedFriendNotification", 1);
            
            // Cleared first, so the hint set below is the only text that can remain, and only when
            // the data check passes.
            _friendSreachInfo.text = string.Empty;
            var singleton = SocialServerInterface.Singleton();
            if (singleton != null && singleton.Data() != null)
            {
                var data = singleton.Data();
                var friendCount = data.GetFriends().Count;
                var friendRequestCount = data.GetFriendRequests().Count;
                var gameInviteCount = data.GetGameInvites().Count;
                // The hint needs all three counts to be zero: with 0 friends, 1 request and 0
                // invites it stays empty, because the request already fills the list.
                if (friendCount <= 0 && friendRequestCount <=0 && gameInviteCount <=0)
                {
                    _friendSreachInfo.text =Localization.Singleton().GetTextOnKey("NOFRIENDSYET");
                }
            }
        }

        /// <summary>
        /// Mirror of ShowFriendsList for the search view, but with no scene check, no search reset
        /// and no notification handling.
        /// </summary>
        public void ShowSearchList()
        {
            SoundPlayer.Play("UI/Button");
            
            CanvasGroupUtils.ShowCanvasGroup(_searchListHeader);
            CanvasGroupUtils.HideCanvasGroup(_friendsListHeader);
            CanvasGroupUtils.ShowCanvasGroup(_friendSearchLayoutObject.GetComponent<CanvasGroup>());
            CanvasGroupUtils.HideCanvasGroup(_friendListLayoutObject.GetComponent<CanvasGroup>());

            _headerText.text = Localization.Singleton().GetTextOnKey("SEARCH");
        }

        /// <summary>
        /// InitializeStaticReferencesIfNull runs first, so the lists and headers exist before Start
        /// binds events. GameObject.Find paths are absolute scene paths, while transform.Find paths
        /// are relative to this object; each lookup expects its object to exist under that exact
        /// name.
        /// </summary>
        public void Awake()
        {
            InitializeStaticReferencesIfNull();

            // Example: CreateNewUser true gives _loadFullMainMenu false, so Start skips
            // CreateFriendLists.
            _loadFullMainMenu = !ApplicationConfig.Singleton().CreateNewUser;
            _playersToInviteToGame = new List<string>();
            GameServerConnectionIsUp = false;

            //FriendDeleteButton
            _deleteButton = GameObject.Find("Canvas UI/Friends UI/FriendList/DeleteButton").GetComponent<Button>();
            // The delete button starts in the "off" state: its click enters delete mode, and
            // SetFriendDeleteModeOn and SetFriendDeleteModeOff then swap this listener back and
            // forth.
            _deleteButton.onClick.AddListener(delegate { SetFriendDeleteModeOn(); });
            _deleteButtonImage = GameObject.Find("Canvas UI/Friends UI/FriendList/DeleteButton/Image").GetComponent<Image>();
            _friendSreachInfo = GameObject.Find("Canvas UI/Friends UI/InfoText").GetComponent<Text>();
            _friendsListHeader = transform.Find("FriendList").GetComponent<CanvasGroup>();
            _searchListHeader = transform.Find("SearchList").GetComponent<CanvasGroup>();
            _headerText = transform.Find("Header/Text").GetComponent<Text>();

            _friendSearchLayoutObject = transform.Find("Background/SearchScrollRect/LayoutRect");
            _friendsSearchString = transform.Find("SearchList/InputField/Text").GetComponent<Text>();

            // The same layout object is kept twice: as a Transform for parenting entries, and as a
            // RectTransform for the forced layout rebuild in SortAndSetTransformParent.
            _friendListLayoutObject = transform.Find("Background/FriendsScrollRect/LayoutRect");
            _friendListLayoutRect = transform.Find("Background/FriendsScrollRect/LayoutRect").GetComponent<RectTransform>();
        }

        /// <summary>
        /// The four entry lists are replaced with empty ones on every call, while each sprite is
        /// loaded only when its static field is still null. Called from Awake and from
        /// CreateFriendLists; in the latter, ClearFriendList runs next and destroys the entries
        /// still parented to the layout.
        /// </summary>
        private void InitializeStaticReferencesIfNull()
        {
            _gameInvitesList = new List<GameObject>();
            _friendRequestsList = new List<GameObject>();
            _onlineFriendsList = new List<GameObject>();
            _offlineFriendsList = new List<GameObject>();
            _offlineFriendIcon = _offlineFriendIcon ?? Resources.Load<Sprite>("Images/UI/Friends/icn_friend_status_offline");
            _busyFriendIcon = _busyFriendIcon ?? Resources.Load<Sprite>("Images/UI/Friends/icn_friend_status_busy");
            _onlineFriendIcon = _onlineFriendIcon ?? Resources.Load<Sprite>("Images/UI/Friends/icn_friend_status_online");
            
            //FriendDeleteButton
            _trashcanOffIcon = _trashcanOffIcon ?? Resources.Load<Sprite>("Images/UI/Friends/icn_delete");
            _trashcanIcon = _trashcanIcon ?? Resources.Load<Sprite>("Images/UI/Friends/icn_minus");

            _playIcon = _playIcon ?? Resources.Load<Sprite>("Images/UI/Common/icn_play");
            _checkIcon = _checkIcon ?? Resources.Load<Sprite>("Images/UI/Friends/icn_yes"); ;

            // These prefab fields are assigned an instantiated copy while they have none in this
            // scene, like the sprites above. Entries are then instantiated from these copies.
            if (_friendEntryPrefab == null)
            {
                _friendSearchEntryPrefab = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/FriendSearchResultEntry"));
                _friendListRequestEntryPrefab = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/FriendListRequestEntry"));
                _friendEntryPrefab = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/FriendEntry"));
                _gameInviteEntryPrefab = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/GameInviteEntry"));
            }

            // The headers are made fresh on each call; the previous ones are destroyed.
            Destroy(_gameInvitesTitleEntry);
            Destroy(_friendsRequestTitleEntry);
            Destroy(_friendsOnlineTitleEntry);
            _gameInvitesTitleEntry = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/GameInvitesTitleEntry"));
            _friendsRequestTitleEntry = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/FriendRequestsTitleEntry"));
            _friendsOnlineTitleEntry = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Friends/FriendsTitleEntry"));
        }

        /// <summary>
        /// Labels the entry "name#code"; for example Username "abc" and UsernameCode 42 give
        /// "abc#42". If the player is already a friend, the button shows the check icon and has no
        /// listener. Otherwise the first click sends one friend request, then removes its own
        /// listener and shows the check icon, so each entry can send at most one request.
        /// </summary>
        private GameObject CreateSearchEntry(FriendData entryData)
        {
            var friendEntryGameObject = Instantiate(_friendSearchEntryPrefab);
            friendEntryGameObject.transform.Find("Player Name Text").GetComponent<Text>().text = entryData.Username + "#" + entryData.UsernameCode;
            var searchButton = friendEntryGameObject.transform.Find("Send Request Button").GetComponent<Button>();
            var data = SocialServerInterface.Singleton().Data();
            if (data.IsAlreadyFriendWith(entryData.PlayerId))
            {
                searchButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                searchButton.onClick.RemoveAllListeners();
            }
            else
            {
                searchButton.onClick.AddListener(delegate
                    {
                        SoundPlayer.Play("UI/Toggle");
                        SocialServerInterface.Singleton().SendFriendRequestMessage(entryData.PlayerId, true);
                        searchButton.onClick.RemoveAllListeners();
                        searchButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                    }
                );   
            }
            return friendEntryGameObject;
        }
        
        /// <summary>
        /// Asks the social server interface to send its request-game message; it takes no player or
        /// session from this class.
        /// </summary>
        private void RequestFriendGameLobby()
        {
            var entrypoint = SocialServerInterface.Singleton();
            entrypoint.SendRequestGameMessage();
        }
        
        /// <summary>
        /// Rate-limited per friend: an invite is sent only when more than 4 seconds have passed
        /// since LastInviteSent. Example: last sent at t=10 s, click at t=13 s, 14 &lt; 13 is
        /// false, so nothing is sent; at t=15 s it sends and stamps 15. The server address and
        /// session id are read from the config at send time.
        /// </summary>
        public void SendGameInviteToPlayer(FriendData friend)
        {
            if (friend.LastInviteSent.AddSeconds(4) < DateTime.UtcNow)
            {
                friend.LastInviteSent = DateTime.UtcNow;
                SocialServerInterface.Singleton().SendGameInviteMessage(friend.PlayerId, ApplicationConfig.Singleton().FriendGameServerAdress, ApplicationConfig.Singleton().FriendGameSessionId);
            }
        }
        
        public void SetGameConnectionLive()
        {
            GameServerConnectionIsUp = true;
        }
        
        /// <summary>
        /// Sends every queued invite directly with SocialServerInterface, without the 4-second
        /// check in SendGameInviteToPlayer, then empties the queue. An id queued twice is sent
        /// twice.
        /// </summary>
        public void SetGameConnectionLiveAndSendGameInvteToAllCachedPlayers()
        {
            SetGameConnectionLive();
            foreach (string playerId in _playersToInviteToGame)
            {
                SocialServerInterface.Singleton().SendGameInviteMessage(playerId, ApplicationConfig.Singleton().FriendGameServerAdress, ApplicationConfig.Singleton().FriendGameSessionId);
            }
            _playersToInviteToGame.Clear();
        }
        
        /// <summary>
        /// The entry shows only the username, without the code. Its button has three paths chosen
        /// by config flags: as guest it invites at once through the rate limit; as host it invites
        /// or queues depending on GameServerConnectionIsUp; with neither flag set it becomes host.
        /// Every path switches the icon to the check mark.
        /// </summary>
        private GameObject CreateFriendEntry(FriendData entryData)
        {
            var friendEntryGameObject = Instantiate(_friendEntryPrefab);
            friendEntryGameObject.transform.Find("Player Name Text").GetComponent<Text>().text = entryData.Username;
            var inviteButton = friendEntryGameObject.transform.Find("Send Game Button").GetComponent<Button>();

            inviteButton.onClick.AddListener(delegate
            {
                SoundPlayer.Play("UI/Toggle");
                // Guest mode, set when a game invite is accepted in CreateGameInviteEntry.
                if (ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad)
                {
                    SendGameInviteToPlayer(entryData);
                    inviteButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                }
                else if (ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad)
                {
                    if (GameServerConnectionIsUp)
                    {
                        SendGameInviteToPlayer(entryData);
                    }
                    else
                    {
                        _playersToInviteToGame.Add(entryData.PlayerId);
                    }
                    inviteButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                }
                else
                {
                    // This player is neither guest nor host yet, so they become host. The queue is
                    // reset so it holds only this friend, a custom game request is queued, and the
                    // main menu is shown. The invite goes out once the connection
                    // is reported live.
                    ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = true;
                    _playersToInviteToGame.Clear();
                    _playersToInviteToGame.Add(entryData.PlayerId);
                    SocialServerInterface.Singleton().QueueStringToEntryPoint(new GetQuickGameRequest((int)SocialServerMessageId.RequestCustomGame).Serialize());
                    // Found here by object name, while the invite Confirm handler finds the main
                    // menu controller by tag.
                    GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowMainMenu();
                    inviteButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                }
            });
            
            return friendEntryGameObject;
        }

        /// <summary>
        /// Confirm updates the local data first, then sends the accept message; Deny removes the
        /// request locally, then sends the removal. Neither listener touches the entry's GameObject
        /// or the lists directly.
        /// </summary>
        private GameObject CreateRequestEntry(FriendData entryData)
        {
            var friendEntryGameObject = Instantiate(_friendListRequestEntryPrefab);
            friendEntryGameObject.transform.Find("Player Name Text").GetComponent<Text>().text = entryData.Username;

            friendEntryGameObject.transform.Find("Confirm Button").GetComponent<Button>().onClick.AddListener(delegate
                {
                    SoundPlayer.Play("UI/Toggle");
                    SocialServerInterface.Singleton().Data().MoveFriendRequestToFriendList(entryData.PlayerId);
                    SocialServerInterface.Singleton().SendAcceptFriendRequestMessage(entryData.PlayerId);
                }
            );
            friendEntryGameObject.transform.Find("Deny Button").GetComponent<Button>().onClick.AddListener(delegate
                {
                    SoundPlayer.Play("UI/Back");
                    SocialServerInterface.Singleton().Data().RemoveFriendRequest(entryData.PlayerId);
                    SocialServerInterface.Singleton().SendRemoveFriendRequestMessage(entryData.PlayerId);
                }
            );

            return friendEntryGameObject;
        }


        /// <summary>
        /// The label is the localized "PLAYWITH" text followed by the inviting friend's username.
        /// Confirm leaves any active friend lobby, switches the config to guest mode with the
        /// friend's server address and session id, drops the invite from the data, re-sorts, and
        /// asks the main menu controller to run its scene-change logic. Deny drops the invite and
        /// clears the friend's address and session.
        /// </summary>
        private GameObject CreateGameInviteEntry(FriendData entryData)
        {
            var friendEntryGameObject = Instantiate(_gameInviteEntryPrefab);
            friendEntryGameObject.transform.Find("Player Name Text").GetComponent<Text>().text = Localization.Singleton().GetTextOnKey("PLAYWITH") + entryData.Username;

            friendEntryGameObject.transform.Find("Confirm Button").GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        SoundPlayer.Play("UI/Toggle");
                        var friendLobbyGo = GameObject.Find("Canvas UI/FriendLobby UI");
                        if (friendLobbyGo != null)
                        {
                            var friendLobbyController = friendLobbyGo.GetComponent<FriendLobbyController>();
                            // Exits only when the lobby controller reports it is actually in a
                            // friend lobby; a missing lobby object or component skips this step.
                            if (friendLobbyController != null && friendLobbyController.isInFriendLobby())
                            {
                                friendLobbyController.ExitFriendGame();   
                            }
                        }

                        // The three flags are set together. After this, CreateFriendEntry's
                        // buttons take the guest branch, because it is tested before the host
                        // flag.
                        ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad = true;
                        ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = false;
                        ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = false;
                        // Copied before RemoveGameInvite, so the config keeps the invite's address
                        // and session even though the FriendData is also passed on to the data
                        // object.
                        ApplicationConfig.Singleton().FriendGameServerAdress = entryData.FriendPlayServerAddress;
                        ApplicationConfig.Singleton().FriendGameSessionId = entryData.FriendPlaySessionId;
                        // The entry's own removal from _gameInvitesList happens only in
                        // OnRemoveGameInvite; the sort here rebuilds the layout from whatever the
                        // lists hold.
                        SocialServerInterface.Singleton().Data().RemoveGameInvite(entryData.PlayerId);
                        SortAndSetTransformParent();
                        
                        // Each step is null-checked, so a scene without this tagged object or
                        // component just skips the scene-change call.
                        var mainMenuController = GameObject.FindGameObjectWithTag("Main Menu Controller");
                        if (mainMenuController != null)
                        {
                            var menuController = mainMenuController.GetComponent<MainMenuController>();
                            if (menuController != null)
                            {
                                menuController.HandleMessagesAndAutoChangeSceneLogic();
                            }
                        }
                    }
                );
            friendEntryGameObject.transform.Find("Deny Button").GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        SoundPlayer.Play("UI/Back");
                        SocialServerInterface.Singleton().Data().RemoveGameInvite(entryData.PlayerId);
                        // After a deny, the FriendData holds no invite target: its address becomes
                        // null and its session id becomes 0.
                        entryData.FriendPlayServerAddress = null;
                        entryData.FriendPlaySessionId = 0;
                        SortAndSetTransformParent();
                    }
                );

            return friendEntryGameObject;
        }

        /// <summary>
        /// Collects the children first and destroys them afterwards instead of destroying while
        /// iterating the transform. A null parent or one without children is left as it is.
        /// </summary>
        private void ClearChildren(Transform parent)
        {
            if (parent != null && parent.childCount > 0)
            {
                var children = new List<GameObject>(parent.childCount);
                foreach (Transform child in parent)
                {
                    children.Add(child.gameObject);
                }
                children.ForEach(child => Destroy(child));
            }
        }

        private void ClearFriendSearchList()
        {
            ClearChildren(_friendSearchLayoutObject);
        }

        private void ClearFriendList()
        {
            ClearChildren(_friendListLayoutObject);
        }

        /// <summary>
        /// Bound to the data object's OnPlayerSearchResults event. It replaces all search entries
        /// with one per result, and an empty result list shows the localized "NOPLAYERFOUND" text.
        /// </summary>
        private void UpdateFriendSearchList(List<FriendData> searchResults)
        {
            ClearFriendSearchList();
            foreach (var searchresult in searchResults)
            {
                var searchResultEntry = CreateSearchEntry(searchresult);
                // Passing false keeps the entry's local values so the layout group positions it;
                // the scale is then forced to 1.
                searchResultEntry.transform.SetParent(_friendSearchLayoutObject, false);
                searchResultEntry.transform.localScale = Vector3.one;
            }

            if (searchResults.Count == 0)
            {
                _friendSreachInfo.text = Localization.Singleton().GetTextOnKey("NOPLAYERFOUND");   
            }
        }

        /// <summary>
        /// Builds entries from the data object's friends, requests and game invites into the lists,
        /// then places them. A null invite collection is treated as empty, and the two helpers
        /// return early on null or empty input. Without an interface or data object, no entries are
        /// added and only the sort runs.
        /// </summary>
        private void RefreshFriendList()
        {
            var singleton = SocialServerInterface.Singleton();
            if (singleton != null && singleton.Data() != null)
            {
                CreateFriendListElementAndAdd(singleton.Data().GetFriends());
                CreateFriendRequestListElementAndAdd(singleton.Data().GetFriendRequests());
                foreach (var invite in singleton.Data().GetGameInvites() ?? new List<FriendData>())
                {
                    // The back-reference lets OnRemoveGameInvite later find and destroy this
                    // entry.
                    invite.gameInviteObject = CreateGameInviteEntry(invite);
                    _gameInvitesList.Add(invite.gameInviteObject);
                }
            }

            SortAndSetTransformParent();
        }

        /// <summary>
        /// Returns without building anything for null or empty input, or before the lists exist.
        /// Every state other than Offline, including Playing, puts the entry in the online list.
        /// </summary>
        private void CreateFriendListElementAndAdd(List<FriendData> friends)
        {
            if (friends == null || friends.Count <= 0)
            {
                return;
            }
            if (_offlineFriendsList == null || _onlineFriendsList == null)
            {
                return;
            }
            foreach (var friend in friends)
            {
                friend.friendListEntryObject = CreateFriendEntry(friend);
                if (friend.OnlineState == PlayerState.Offline)
                {
                    _offlineFriendsList.Add(friend.friendListEntryObject);   
                }
                else
                {
                    _onlineFriendsList.Add(friend.friendListEntryObject);
                }
                SetFriendOnlineIcon(friend);
            }
        }

        /// <summary>
        /// Same guards as the friend version, and one request entry is added per request in the
        /// given order.
        /// </summary>
        private void CreateFriendRequestListElementAndAdd(List<FriendData> friendRequests)
        {
            if (friendRequests == null || friendRequests.Count <= 0)
            {
                return;
            }
            if (_friendRequestsList == null)
            {
                return;
            }
            foreach (var friendRequest in friendRequests)
            {
                friendRequest.friendRequestListEntryObject = CreateRequestEntry(friendRequest);
                _friendRequestsList.Add(friendRequest.friendRequestListEntryObject);
            }
        }

        /// <summary>
        /// Rebuilds the layout's content from the lists: DetachChildren first removes every child,
        /// then headers and entries are re-added in a fixed order. Each SetParent appends, so the
        /// section order follows the call order. Example: 0 invites, 2 requests, 1 online, 3
        /// offline gives requests header, 2 requests, friends header, 1 online, 3 offline, while
        /// the invites header is made inactive and unparented.
        /// </summary>
        private void SortAndSetTransformParent()
        {
            if (_friendListLayoutObject == null)
            {
                return;
            }

            // Anything that was under the layout but is in no list and is no header stays detached
            // after this call.
            _friendListLayoutObject.DetachChildren();
            
            AddHeader(_gameInvitesList.Count, _gameInvitesTitleEntry, _friendListLayoutObject);
            SetListElementParent(_gameInvitesList, _friendListLayoutObject);
            
            AddHeader(_friendRequestsList.Count, _friendsRequestTitleEntry, _friendListLayoutObject);
            SetListElementParent(_friendRequestsList, _friendListLayoutObject);
            
            // A single header covers both online and offline friends, so it shows when either list
            // has entries.
            AddHeader(_onlineFriendsList.Count + _offlineFriendsList.Count, _friendsOnlineTitleEntry, _friendListLayoutObject);
            SetListElementParent(_onlineFriendsList, _friendListLayoutObject);
            SetListElementParent(_offlineFriendsList, _friendListLayoutObject);

            // Forces the layout to recompute immediately, so the new order and positions apply
            // within the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_friendListLayoutRect);
        }

        /// <summary>
        /// Example: listCount 0 makes the header inactive and moves it to the scene root, while
        /// listCount 3 activates it and appends it to the parent at scale 1.
        /// </summary>
        private void AddHeader(int listCount, GameObject listHeader, Transform parent)
        {
            bool set = listCount > 0;
            listHeader.SetActive(set);
            if (set)
            {
                listHeader.transform.SetParent(parent, false);
                listHeader.transform.localScale = Vector3.one;
            }
            else
            {
                listHeader.transform.SetParent(null, false);
            }
        }

        /// <summary>
        /// Appends each element in list order, which sets its position within the section, and
        /// resets its scale to 1.
        /// </summary>
        private void SetListElementParent(List<GameObject> listElements, Transform parent)
        {
            for (int i = 0; i < listElements.Count; i++)
            {
                listElements[i].transform.SetParent(parent, false);
                listElements[i].transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Events are bound even when the lists are not built yet, so a later OnCreateFriendLists
        /// event can build them.
        /// </summary>
        public void Start()
        {
            BindActions();
            
            if (_loadFullMainMenu)
            {
                CreateFriendLists();
            }
        }

        public void OnDestroy()
        {
            // Removes this component's handlers from the data object; otherwise its events would
            // still call methods on a destroyed component.
            UnbindActions();
        }

        /// <summary>
        /// Binds nothing when the interface or its data object is null at call time. Each call adds
        /// one more subscription per event.
        /// </summary>
        public void BindActions()
        {
            var singleton = SocialServerInterface.Singleton();
            if (singleton != null && singleton.Data() != null)
            {
                var data = singleton.Data();
                data.OnCreateFriendLists += CreateFriendLists;
                data.OnPlayerSearchResults += UpdateFriendSearchList;
                data.OnNewFriend += OnNewFriend;
                data.OnNewFriendRequest += OnNewFriendRequest;
                data.OnNewGameInvite += OnNewGameInvite;
                data.OnRemoveFriend += OnRemoveFriend;
                data.OnRemoveFriendRequest += OnRemoveFriendInvite;
                data.OnRemoveGameInvite += OnRemoveGameInvite;
                data.OnFriendChangeOnlineState += OnFriendChangeOnlineState;
            }
        }

        /// <summary>
        /// Each -= removes one subscription per event, matching one BindActions call.
        /// </summary>
        public void UnbindActions()
        {
            var singleton = SocialServerInterface.Singleton();
            if (singleton != null && singleton.Data() != null)
            {
                var data = singleton.Data();
                data.OnCreateFriendLists -= CreateFriendLists;
                data.OnPlayerSearchResults -= UpdateFriendSearchList;
                data.OnNewFriend -= OnNewFriend;
                data.OnNewFriendRequest -= OnNewFriendRequest;
                data.OnNewGameInvite -= OnNewGameInvite;
                data.OnRemoveFriend -= OnRemoveFriend;
                data.OnRemoveFriendRequest -= OnRemoveFriendInvite;
                data.OnRemoveGameInvite -= OnRemoveGameInvite;
                data.OnFriendChangeOnlineState -= OnFriendChangeOnlineState;
            }
        }

        /// <summary>
        /// The order is needed: the lists and headers are recreated first, the old layout children
        /// are destroyed next, and only then are entries rebuilt from the data and sorted.
        /// </summary>
        private void CreateFriendLists()
        {
            InitializeStaticReferencesIfNull();
            ClearFriendList();
            RefreshFriendList();
        }

        /// <summary>
        /// Removes and destroys the invite's entry and hides the invite header once the list is
        /// empty, but does not re-sort the layout. A null invite only runs the header check.
        /// </summary>
        private void OnRemoveGameInvite(FriendData inviteToRemove)
        {
            if (_gameInvitesList == null)
            {
                return;
            }
            if (inviteToRemove != null)
            {
                _gameInvitesList.Remove(inviteToRemove.gameInviteObject);
                Destroy(inviteToRemove.gameInviteObject);
            }
            if (_gameInvitesList.Count <= 0 && _gameInvitesTitleEntry != null)
            {
                _gameInvitesTitleEntry.SetActive(false);
                _gameInvitesTitleEntry.transform.SetParent(null, false);
            }
        }

        /// <summary>
        /// The same pattern as OnRemoveGameInvite, applied to friend request entries and their
        /// header.
        /// </summary>
        private void OnRemoveFriendInvite(FriendData friend)
        {
            if (_friendRequestsList == null)
            {
                return;
            }
            if (friend != null)
            {
                _friendRequestsList.Remove(friend.friendRequestListEntryObject);
                Destroy(friend.friendRequestListEntryObject);
            }
            if (_friendRequestsList.Count <= 0 && _friendsRequestTitleEntry != null)
            {
                _friendsRequestTitleEntry.SetActive(false);
                _friendsRequestTitleEntry.transform.SetParent(null, false);
            }
        }

        /// <summary>
        /// The entry is removed from both lists, because the friend's current state is not checked.
        /// The layout is then re-sorted, which also updates the friends header.
        /// </summary>
        private void OnRemoveFriend(FriendData friend)
        {
            _onlineFriendsList.Remove(friend.friendListEntryObject);
            _offlineFriendsList.Remove(friend.friendListEntryObject);
            Destroy(friend.friendListEntryObject);
            
            SortAndSetTransformParent();
        }

        /// <summary>
        /// The prefab guard skips invites that arrive before InitializeStaticReferencesIfNull has
        /// created the prefab copies.
        /// </summary>
        private void OnNewGameInvite(FriendData friend)
        {
            if (_gameInviteEntryPrefab == null)
            {
                return;
            }
            friend.gameInviteObject = CreateGameInviteEntry(friend);
            _gameInvitesList.Add(friend.gameInviteObject);            
            
            SortAndSetTransformParent();
        }

        /// <summary>
        /// Adds a request entry and re-sorts, then clears the info text so a "no friends yet" or
        /// search hint no longer shows.
        /// </summary>
        private void OnNewFriendRequest(FriendData friend)
        {
            if (_friendListRequestEntryPrefab == null)
            {
                return;
            }

            friend.friendRequestListEntryObject = CreateRequestEntry(friend);
            _friendRequestsList.Add(friend.friendRequestListEntryObject);
            
            SortAndSetTransformParent();
            // Unity's boolean check on the Text component is false when it is null or destroyed.
            if (_friendSreachInfo)
                _friendSreachInfo.text = string.Empty;
        }

        /// <summary>
        /// Takes the friend's request entry out of the request list by reference, then builds a
        /// friend entry and sorts it by online state. This method removes the request entry from
        /// the list only and does not destroy its GameObject.
        /// </summary>
        private void OnNewFriend(FriendData friend)
        {  
            if (_friendEntryPrefab == null)
            {
                return;
            }

            for (int i = 0; i < _friendRequestsList.Count; i++)
            {
                if (_friendRequestsList[i].Equals(friend.friendRequestListEntryObject))
                {
                    _friendRequestsList.RemoveAt(i);
                    break;
                }
            }

            friend.friendListEntryObject = CreateFriendEntry(friend);
            if (friend.OnlineState == PlayerState.Offline)
            {
                _offlineFriendsList.Add(friend.friendListEntryObject);   
            }
            else
            {
                _onlineFriendsList.Add(friend.friendListEntryObject);
            }
            SetFriendOnlineIcon(friend);
            
            SortAndSetTransformParent();
            if (_friendSreachInfo)
                _friendSreachInfo.text = string.Empty;
        }

        public void Update()
        {
        }

        public void OnSearchInputChange()
        {
        }

        /// <summary>
        /// Copies the entered text into the Text component that OnSearchButtonPressed reads.
        /// </summary>
        public void OnSearchInputEnd(string input)
        {
            _friendsSearchString.text = input;
        }

        /// <summary>
        /// Splits the input into a name and a numeric code around '#'. Examples: "abc#123" sends
        /// ("abc", 123); "abc#x" sends ("abc", 0); "abc" sends ("abc", 0); "a#b#c" splits into 3
        /// parts and shows TOMANYHASH without sending. Empty input shows ENTERUSERNAME.
        /// </summary>
        public void OnSearchButtonPressed()
        {
            SoundPlayer.Play("UI/Button");

            _friendSreachInfo.text = string.Empty;
            var text = _friendsSearchString.text;

            if (text.Length <= 0)
            {
                Debug.LogWarning("Invalid username length: " + text.Length);
                _friendSreachInfo.text = Localization.Singleton().GetTextOnKey("ENTERUSERNAME");
                return;
            }

            var usernameCode = 0;
            // Trimming happens after the length check, so the check tests the untrimmed text.
            text = text.Trim();
            if (text.Contains("#"))
            {
                var split = text.Split('#');
                if (split.Length != 2)
                {
                    Debug.LogWarning("Too many #: " + split.Length);
                    _friendSreachInfo.text = Localization.Singleton().GetTextOnKey("TOMANYHASH");
                    return;
                }
                text = split[0];
                // A code that does not parse becomes 0, the same value used when no '#' is given.
                var codeSuccesfull = Int32.TryParse(split[1], out usernameCode);
                if (!codeSuccesfull)
                {
                    usernameCode = 0;
                }
            }

            SocialServerInterface.Singleton().SendPlayerSearchMessage(text, usernameCode);
        }
        
        private void ResetSearch()
        {
            _friendsSearchString.text = string.Empty;
            ClearFriendSearchList();
        }

        /// <summary>
        /// Clears the search, then shows the friend list; ShowFriendsList clears the search again,
        /// but only in the main menu scene.
        /// </summary>
        public void ResetFriendOverlay()
        {
            ResetSearch();
            ShowFriendsList();
        }

        /// <summary>
        /// Returns without change when the friend, its entry, the "OnlineIcon" child or its Image
        /// is missing. Offline, Online and Playing each map to one sprite; any other state keeps
        /// the current sprite.
        /// </summary>
        private void SetFriendOnlineIcon(FriendData friend)
        {
            if (friend == null || friend.friendListEntryObject == null)
            {
                return;
            }
            Transform friendTransform = friend.friendListEntryObject.transform;
            Transform onlineIconTransform = friendTransform.Find("OnlineIcon");
            if (!onlineIconTransform)
            {
                return;
            }
            Image onlineIcon = onlineIconTransform.GetComponent<Image>();
            if (!onlineIcon)
            {
                return;
            }
            if (friend.OnlineState == PlayerState.Offline)
            {
                onlineIcon.sprite = _offlineFriendIcon;
            }
            else if (friend.OnlineState == PlayerState.Online)
            {
                onlineIcon.sprite = _onlineFriendIcon;
            }
            else if (friend.OnlineState == PlayerState.Playing)
            {
                onlineIcon.sprite = _busyFriendIcon;
            }   
        }

        /// <summary>
        /// Both the old and new states map Offline to the offline list and every other state to the
        /// online list. Example: Online to Playing removes the entry from the online list and
        /// appends it to the end of the same list.
        /// </summary>
        private void OnFriendChangeOnlineState(FriendData friend, PlayerState oldState, PlayerState newState)
        {
            //Remove old entry
            List<GameObject> listToRemoveFrom = oldState == PlayerState.Offline ? _offlineFriendsList : _onlineFriendsList;
            for (int i = 0; i < listToRemoveFrom.Count; i++)
            {
                if (listToRemoveFrom[i].Equals(friend.friendListEntryObject))
                {
                    listToRemoveFrom.RemoveAt(i);
                    break;
                }
            }
            //addNewEntry
            List<GameObject> listToAddTo = newState == PlayerState.Offline ? _offlineFriendsList : _onlineFriendsList;
            listToAddTo.Add(friend.friendListEntryObject);
            
            //update icon
            SetFriendOnlineIcon(friend);

            //sort objects
            SortAndSetTransformParent();
        }

        /// <summary>
        /// Leaves delete mode: the delete button is set back to enter delete mode and shows the
        /// trashcan-off icon. Each friend entry's button is rebound to the same three-branch invite
        /// logic that CreateFriendEntry installs. Friends without an entry object are skipped.
        /// </summary>
        public void SetFriendDeleteModeOff()
        {
            SoundPlayer.Play("UI/Button");
            _deleteButton.onClick.RemoveAllListeners();
            _deleteButton.onClick.AddListener(delegate { SetFriendDeleteModeOn(); });
            _deleteButtonImage.sprite = _trashcanOffIcon;

            var friends = SocialServerInterface.Singleton().Data().GetFriends();

            for (int i = 0; i < friends.Count; i++)
            {
                var friend = friends[i];

                if (friend.friendListEntryObject != null)
                {
                    var friendButton = friend.friendListEntryObject.transform.Find("Send Game Button").GetComponent<Button>();

                    friendButton.onClick.RemoveAllListeners();
                    friendButton.onClick.AddListener(delegate
                        {
                            SoundPlayer.Play("UI/Toggle");
                            if (ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad)
                            {
                                SendGameInviteToPlayer(friend);
                                friendButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                            }
                            else if (ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad)
                            {
                                if (GameServerConnectionIsUp)
                                {
                                    SendGameInviteToPlayer(friend);
                                }
                                else
                                {
                                    _playersToInviteToGame.Add(friend.PlayerId);
                                }
                                friendButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                            }
                            else
                            {
                                ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = true;
                                _playersToInviteToGame.Clear();
                                _playersToInviteToGame.Add(friend.PlayerId);
                                SocialServerInterface.Singleton().QueueStringToEntryPoint(new GetQuickGameRequest((int)SocialServerMessageId.RequestCustomGame).Serialize());
                                GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowMainMenu();
                                friendButton.transform.Find("Icon").GetComponent<Image>().sprite = _checkIcon;
                            }
                        });

                    var icon = friendButton.transform.Find("Icon").GetComponent<Image>();
                    icon.sprite = _playIcon;
                    // The play icon sits 10 units to the right, while delete mode sets the icon
                    // back to zero.
                    icon.transform.localPosition = (Vector3.right * 10);
                }
            }
        }

        /// <summary>
        /// With no friends, it only shows an overlay and the button stays in the "off" state.
        /// Otherwise the delete button's listener and icon switch to leaving delete mode, and each
        /// friend button is rebound so its click deletes that friend.
        /// </summary>
        public void SetFriendDeleteModeOn()
        {
            SoundPlayer.Play("UI/Button");
            if (SocialServerInterface.Singleton().Data().GetFriends().Count <= 0)
            {
                var canvasTransform = GameObject.Find("Canvas UI").transform;
                CustomOverlay.ShowWithText("No Friends", "You have no friends to delete yet!", canvasTransform);
                return;
            }

            _deleteButton.onClick.RemoveAllListeners();
            _deleteButton.onClick.AddListener(delegate { SetFriendDeleteModeOff(); });
            _deleteButtonImage.sprite = _trashcanIcon;

            var friends = SocialServerInterface.Singleton().Data().GetFriends();

            for (int i = 0; i < friends.Count; i++)
            {
                var friend = friends[i];

                if (friend.friendListEntryObject != null)
                {
                    var friendButton = friend.friendListEntryObject.transform.Find("Send Game Button").GetComponent<Button>();

                    friendButton.onClick.RemoveAllListeners();
                    friendButton.onClick.AddListener(delegate
                        {
                            SoundPlayer.Play("UI/Toggle");
                            // The friend is removed from the local data first, then the removal
                            // message is sent; this listener does not touch the entry or the lists
                            // itself.
                            SocialServerInterface.Singleton().Data().RemoveFriend(friend.PlayerId);
                            SocialServerInterface.Singleton().SendRemoveFriendMessage(friend.PlayerId);
                        });

                    var icon = friendButton.transform.Find("Icon").GetComponent<Image>();
                    icon.sprite = _trashcanOffIcon;
                    icon.transform.localPosition = Vector3.zero;
                }
            }
        }
    }
}
