/*
 * Lazily created singleton that spawns notification dropdowns from one prefab for friend requests,
 * game invites and friends-online counts. Each dropdown plays a notification sound and makes its
 * whole Background a button. Clicking routes to the main menu controller or to the game-join
 * logic, and the friend-request and invite paths also decrement the unread friend counter before
 * destroying the dropdown. No reference to a dropdown is kept, so several can be on screen at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.ui;

namespace Assets.Scripts.com.syvefen.blackfish.utils {
public class DropdownHelper
{
	 /// <summary>
	 /// Created on the first Singleton() call; the private constructor blocks other instances.
	 /// </summary>
	 static DropdownHelper  singletonInstance;

	 GameObject DropdownPrefab;
	

	DropdownHelper ()
	{
		// The prefab is loaded once per instance, which with the singleton means once.
		DropdownPrefab = Resources.Load<GameObject> ("Prefabs/UI/Shared/DropdownOverlay");
	}

	public static DropdownHelper  Singleton ()
	{
		if (singletonInstance == null) {
			singletonInstance = new DropdownHelper ();
		}
		return singletonInstance;
	}

	/// <summary>
	/// The decrement is clamped at zero; for example 0 becomes -1 and is then reset to 0.
	/// </summary>
	void ReduceFriendNotifications(){
		ApplicationConfig.Singleton().unreadFriendNotificaions--;
		if ( ApplicationConfig.Singleton().unreadFriendNotificaions < 0){
			ApplicationConfig.Singleton().unreadFriendNotificaions = 0;
		}
	}
	/// <summary>
	/// Outside the main menu scene, only the counter is reduced and the dropdown destroyed.
	/// </summary>
	void ShowFriendMenu(GameObject dropdownHelperGameObject){
		if (Application.loadedLevel == ApplicationConfig.MAIN_MENU_SCENE) {
			ApplicationConfig.Singleton().autoOpenFriendsMenuAtMainMenuLoad = true;
			// The controller is found here by tag, whereas the friends-online click finds it by
			// object name.
			GameObject mainMenuControllerGameObject = GameObject.FindGameObjectWithTag ("Main Menu Controller");
			if( mainMenuControllerGameObject != null){
				MainMenuController mainMenuController = mainMenuControllerGameObject.GetComponent<MainMenuController>();
				if( mainMenuController != null){
					mainMenuController.ShowMainMenu();
				}
			}
		}

		ReduceFriendNotifications ();
		GameObject.Destroy(dropdownHelperGameObject);
	}
	/// <summary>
	/// Outside the main menu scene nothing is created and no sound plays.
	/// </summary>
	public void ShowFriendRequest(string name, Transform canvasTransform){
		if (Application.loadedLevel == ApplicationConfig.MAIN_MENU_SCENE) {
			GameObject dropdown = GameObject.Instantiate (DropdownPrefab) as GameObject;
			SoundPlayer.Play ("UI/Notification");
			(dropdown.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = "Friend request from: " + name;
			(dropdown.transform.Find ("Background/ButtonImageFriendReq").GetComponent<CanvasGroup> ()).alpha = 1;
			(dropdown.transform.Find ("Background").GetComponent<Button> ()).onClick.AddListener (delegate {
					ShowFriendMenu(dropdown);
			});
			dropdown.transform.SetParent (canvasTransform, false);
		}
	}

	/// <summary>
	/// Inside an active game, a yes-only confirmation is shown; on confirm, the game server is
	/// disconnected, the friend game address and session id are stored in ApplicationConfig, and
	/// the main menu scene is loaded. Otherwise any friend lobby is left, an open connection is
	/// closed, the same config values are written, and the main menu controller is asked to act on
	/// them.
	/// </summary>
	void JoinGame(string serveradress, int gameId, GameObject dropdownGameObject) {
		if (Application.loadedLevel == ApplicationConfig.INGAME_SCENE && GameSession.CurrentlyInGame) {
			CustomOverlay.ShowWithTextAndActionAndNoChoice("LEAVE THIS GAME?", "LEAVING A GAME WILL RESULT IN LOSS OFF RATING", GameObject.Find("Canvas UI").transform, delegate {
				GameServerModule gameServerModule = GameObject.Find ("Shared Modules/Game Server Module").GetComponent<GameServerModule> ();
				gameServerModule.Disconnect ();
				
				ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad = true;
				ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = false;
				ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = false;
				
				ApplicationConfig.Singleton().FriendGameServerAdress = serveradress;
				ApplicationConfig.Singleton().FriendGameSessionId = gameId;
				
				Application.LoadLevel(ApplicationConfig.MAIN_MENU_SCENE);
			});
		}
		else {
			GameObject friendLobbyUIGameObject = GameObject.Find ("Canvas UI/FriendLobby UI");
			if (friendLobbyUIGameObject != null) {
				 FriendLobbyController friendLobbyController = friendLobbyUIGameObject.GetComponent<FriendLobbyController>();
				if (friendLobbyController != null) {
					friendLobbyController.RemoveAllPreviewShips();
					if (friendLobbyController.isInFriendLobby()) {
						friendLobbyController.ExitFriendGame();
					}
				}
			}
			
			GameServerModule gameModule = GameObject.Find ("Shared Modules/Game Server Module").GetComponent<GameServerModule> ();
			if (gameModule.IsConnected ()) {
				gameModule.Disconnect ();
			}
	
			ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad = true;
			ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = false;
			ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = false;
	
	
			ApplicationConfig.Singleton().FriendGameServerAdress = serveradress;
			ApplicationConfig.Singleton().FriendGameSessionId = gameId;
			
			GameObject mainMenuControllerGameObject = GameObject.FindGameObjectWithTag ("Main Menu Controller");
			if( mainMenuControllerGameObject != null){
				MainMenuController mainMenuController = mainMenuControllerGameObject.GetComponent<MainMenuController>();
				if( mainMenuController != null){
					Debug.Log ("Rejoining");
					mainMenuController.HandleMessagesAndAutoChangeSceneLogic();
				}
			}
		}
		
		// Runs on both paths, so with the confirmation overlay open the dropdown is already gone
		// and the counter already reduced before the user answers.
		ReduceFriendNotifications ();
		GameObject.Destroy(dropdownGameObject);
	}


	/// <summary>
	/// Unlike the other two dropdowns, this one is shown in any scene. On click the invite is
	/// removed from the social data by playerId before the join starts.
	/// </summary>
	public void ShowGameInvite(string name, Transform canvasTransform, string serveradress, int gameId, string  playerId) {

		GameObject dropdown = GameObject.Instantiate (DropdownPrefab) as GameObject;
		SoundPlayer.Play ("UI/Notification");
		(dropdown.transform.Find ("Background/InfoText").GetComponent<Text>()).text = "Game invite from: " + name;
		(dropdown.transform.Find("Background/ButtonImagePlay").GetComponent<CanvasGroup>()).alpha = 1;
		(dropdown.transform.Find ("Background").GetComponent<Button> ()).onClick.AddListener (delegate {
			SocialServerInterface.Singleton().Data().RemoveGameInvite(playerId);
			JoinGame(serveradress, gameId, dropdown);
		});
		dropdown.transform.SetParent (canvasTransform, false);
	}

	/// <summary>
	/// A count of zero or less, or any scene other than the main menu, shows nothing. For example,
	/// 3 gives "3 friends Online". This click does not touch the unread counter.
	/// </summary>
	public void ShowFriendsOnline(int numberOfFriendsOnline, Transform canvasTransform){
		if (numberOfFriendsOnline <= 0 || Application.loadedLevel != ApplicationConfig.MAIN_MENU_SCENE) {
				return;
		}

		GameObject dropdown = GameObject.Instantiate (DropdownPrefab) as GameObject;
		SoundPlayer.Play ("UI/Notification");
		string infoText;
		if (numberOfFriendsOnline == 1) {
			infoText = "1 friend Online";
		} else {
			infoText = numberOfFriendsOnline + " friends Online";
		}
		(dropdown.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = infoText;
		(dropdown.transform.Find ("Background/ButtonImagePlay").GetComponent<CanvasGroup> ()).alpha = 1;
		(dropdown.transform.Find ("Background").GetComponent<Button> ()).onClick.AddListener (delegate {
			GameObject mainMenu = GameObject.Find ("Main Menu Controller");
			if (mainMenu) {
					MainMenuController mainMenuController = mainMenu.GetComponent<MainMenuController> ();
					if (mainMenuController) {
							mainMenuController.ShowFriendsMenu ();
					}
			}
			GameObject.Destroy (dropdown);
		});
		dropdown.transform.SetParent (canvasTransform, false);
	}
}
}
