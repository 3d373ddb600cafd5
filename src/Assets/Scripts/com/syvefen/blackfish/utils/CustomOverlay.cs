/*
 * Creates and replaces a single modal overlay from prefabs loaded through Resources. Each Show
 * method fills in upper-cased title and body texts, wires button callbacks and parents the overlay
 * to the given canvas. The static _activeOverlay is shared by all Show methods, and each destroys
 * the previous overlay before creating the next, so a new overlay replaces the old one instead of
 * stacking on it. The league promotion overlay and the prize overlay form a chain: while the
 * social data reports more promotion prizes, each confirm click opens the next prize overlay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.ui;

namespace Assets.Scripts.com.syvefen.blackfish.utils {
public class CustomOverlay {

			/// <summary>
			/// Overlay currently on screen, or null. Every Show path that instantiates a prefab
			/// stores the new object here so the next call or DeleteActiveOverlay can remove it.
			/// </summary>
			private static GameObject _activeOverlay;

			/// <summary>
			/// Prefabs are loaded once, by the static field initializers, when the class is first
			/// used; they are only instantiated later.
			/// </summary>
			private static GameObject CustomOverlayPrefab = Resources.Load<GameObject> ("Prefabs/UI/Shared/CustomOverlay");

			private static GameObject OnboardingOverlayPrefab = Resources.Load<GameObject> ("Prefabs/UI/Shared/OnboardingOverlay");

			private static GameObject PrizeOverlayPrefab = Resources.Load<GameObject> ("Prefabs/UI/Shared/PrizeOverlay");

			private static GameObject LeaguePromotionOverlayPrefab = Resources.Load<GameObject> ("Prefabs/UI/Shared/LeaguePromotionOverlay");

			/// <summary>
			/// Unity's overloaded == treats an already destroyed object as null, so an overlay
			/// destroyed some other way is skipped. Nulling the field stops a second Destroy call
			/// on the same object.
			/// </summary>
			public static void DeleteActiveOverlay ()
			{
					if (_activeOverlay != null) {
							UnityEngine.Object.Destroy (_activeOverlay);
							_activeOverlay = null;
					}
			}

			/// <summary>
			/// Sets only the two texts and adds no click listener.
			/// </summary>
			public static void ShowWithText (string title, string infoText, Transform canvasTransform)
			{
					DeleteActiveOverlay ();
					_activeOverlay = UnityEngine.Object.Instantiate (CustomOverlayPrefab) as GameObject;
					(_activeOverlay.transform.Find ("Background/Header/Title").GetComponent<Text> ()).text = title.ToUpper ();
					(_activeOverlay.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = infoText.ToUpper ();
					// worldPositionStays is false, so the overlay keeps its prefab's local layout
					// under the canvas. This is done after the texts are filled.
					_activeOverlay.transform.SetParent (canvasTransform, false);
			}


			/// <summary>
			/// The listener calls OnClickAction at click time. This code adds no removal of the
			/// overlay on click, so the action or a later Show or DeleteActiveOverlay call has to
			/// do that.
			/// </summary>
			public static void ShowWithTextAndAction (string title, string infoText, Transform canvasTransform, Action OnClickAction)
			{
					DeleteActiveOverlay ();
					_activeOverlay = UnityEngine.Object.Instantiate (CustomOverlayPrefab) as GameObject;
					(_activeOverlay.transform.Find ("Background/Header/Title").GetComponent<Text> ()).text = title.ToUpper ();
					(_activeOverlay.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = infoText.ToUpper ();

					(_activeOverlay.transform.Find ("Background/Confirm Button").GetComponent<Button> ()).onClick.AddListener (delegate {
							OnClickAction ();
					});
					_activeOverlay.transform.SetParent (canvasTransform, false);
			}

			/// <summary>
			/// The onboarding prefab carries its own texts, so only the confirm button is wired.
			/// </summary>
			public static void ShowOnboardingDialog (Transform canvasTransform, Action OnClickAction)
			{
				DeleteActiveOverlay ();
				_activeOverlay = UnityEngine.Object.Instantiate (OnboardingOverlayPrefab) as GameObject;
				(_activeOverlay.transform.Find ("Background/Confirm Button").GetComponent<Button> ()).onClick.AddListener (delegate {
					OnClickAction ();
				});
				_activeOverlay.transform.SetParent (canvasTransform, false);
			}
			

			/// <summary>
			/// The four-argument overload must run first: it replaces _activeOverlay, and the No
			/// listener is then attached to the new overlay, not to the old one.
			/// </summary>
			public static void ShowWithTextAndActionAndNoChoice (string title, string infoText, Transform canvasTransform, Action OnClickActionYes, Action OnClickActionNo)
			{
					ShowWithTextAndActionAndNoChoice (title, infoText, canvasTransform, OnClickActionYes);
					(_activeOverlay.transform.Find ("Background/MultipleChoice/No Button").GetComponent<Button> ()).onClick.AddListener (delegate {
							OnClickActionNo ();
					});
			}

			/// <summary>
			/// Hides the single confirm button's CanvasGroup and shows the MultipleChoice group,
			/// then wires only that group's confirm button. The No button gets a listener only
			/// through the five-argument overload.
			/// </summary>
			public static void ShowWithTextAndActionAndNoChoice (string title, string infoText, Transform canvasTransform, Action OnClickAction)
			{
					DeleteActiveOverlay ();
					_activeOverlay = UnityEngine.Object.Instantiate (CustomOverlayPrefab) as GameObject;
					(_activeOverlay.transform.Find ("Background/Header/Title").GetComponent<Text> ()).text = title.ToUpper ();
					(_activeOverlay.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = infoText.ToUpper ();
					CanvasGroupUtils.HideCanvasGroup (_activeOverlay.transform.Find ("Background/Confirm Button").GetComponent<CanvasGroup> ());
					CanvasGroupUtils.ShowCanvasGroup (_activeOverlay.transform.Find ("Background/MultipleChoice").GetComponent<CanvasGroup> ());
					(_activeOverlay.transform.Find ("Background/MultipleChoice/Confirm Button").GetComponent<Button> ()).onClick.AddListener (delegate {
							OnClickAction ();
					});
					_activeOverlay.transform.SetParent (canvasTransform, false);
			}

			/// <summary>
			/// Builds the same plain overlay as ShowWithText, with no button listener.
			/// </summary>
			public static void ShowLeagueEventText (string title, string infoText, Transform canvasTransform)
			{
					DeleteActiveOverlay ();
					_activeOverlay = UnityEngine.Object.Instantiate (CustomOverlayPrefab) as GameObject;
					(_activeOverlay.transform.Find ("Background/Header/Title").GetComponent<Text> ()).text = title.ToUpper ();
					(_activeOverlay.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = infoText.ToUpper ();
					_activeOverlay.transform.SetParent (canvasTransform, false);
			}

			/// <summary>
			/// Returns without touching the current overlay when no social data is loaded. The
			/// league's integer value picks both sprites; for example, a value of 3 loads the
			/// header sprite "Images/UI/League/msc_league_promo_3".
			/// </summary>
			public static void ShowLeaguePromotionEventText (League promotedTo, string title, string infoText, Transform canvasTransform)
			{
				if (SocialServerInterface.Singleton().Data() == null) {
					return;
				}
		
				SocialServerData data = SocialServerInterface.Singleton().Data();
		
				// Read once, before any click. The flag and this data reference are captured by
				// the confirm listener, so later changes to the data do not alter this button's
				// behaviour.
				bool hasMorePrizesToShow = data.HasLeaguePromotionPrizeToShow();
		
				DeleteActiveOverlay ();
				_activeOverlay = UnityEngine.Object.Instantiate (LeaguePromotionOverlayPrefab) as GameObject;
				(_activeOverlay.transform.Find ("Background/Header/Title").GetComponent<Text> ()).text = title.ToUpper ();
				(_activeOverlay.transform.Find ("Background/InfoText").GetComponent<Text> ()).text = infoText.ToUpper ();
				
				Image badgeImage = (_activeOverlay.transform.Find ("Background/League Badge").GetComponent<Image> ());
				badgeImage.sprite = StoreConfig.Singleton().GetLeagueBadgeSprite((int) promotedTo);
				
				Image headerImage = (_activeOverlay.transform.Find ("Background/Header").GetComponent<Image> ());
				headerImage.sprite = Resources.Load<Sprite> ("Images/UI/League/msc_league_promo_" + ((int) promotedTo));
					
				_activeOverlay.transform.SetParent (canvasTransform, false);
		
				Button rankingButton = (_activeOverlay.transform.Find ("Background/Ranking Button").GetComponent<Button> ());

				// The controller is found by object name on each click; if it is absent the click
				// does nothing.
				rankingButton.onClick.AddListener (delegate {
					GameObject mainMenuController = GameObject.Find("Main Menu Controller");
					if (mainMenuController != null) {
							MainMenuController menuController = mainMenuController.GetComponent<MainMenuController>();
							menuController.PressRankingButton();
					}
				});

				Button confirmButton = (_activeOverlay.transform.Find ("Background/Confirm Button").GetComponent<Button> ());
				// The forward-arrow icon marks that a prize follows. Without more prizes the
				// confirm listener below does nothing.
				if (hasMorePrizesToShow)
				{
					Image confirmImage = confirmButton.transform.Find ("Image").GetComponent<Image> ();
					confirmImage.sprite = Resources.Load<Sprite> ("Images/UI/Postgame/icn_forward");
				}
		
				confirmButton.onClick.AddListener (delegate {
						if (hasMorePrizesToShow) {
							// Each click asks the data for the next prize and opens its overlay,
							// which replaces this one.
							LeaguePrize prize = data.GetNextLeaguePromotionPrize();
							ShowLeaguePromotionPrizeText(prize, canvasTransform);
						}
				});
				
				SoundPlayer.Play("UI/SunkenTreasureFanfare");
			}

			/// <summary>
			/// Applies the prize to the local social data before showing it. ITEM calls
			/// SetShipOwnedStatus with the item id, and SOFT_CURRENCY adds Amount. Any other type
			/// changes no data but is displayed as a ship, because wonCoins is false.
			/// </summary>
			public static void ShowLeaguePromotionPrizeText (LeaguePrize leaguePrize, Transform canvasTransform)
			{
		Debug.Log ("Creating custom overlay");
		
		if (SocialServerInterface.Singleton().Data() == null) {
			return;
		}
		
		SocialServerData data = SocialServerInterface.Singleton().Data();
		
		if (leaguePrize.Type == "ITEM") {
			data.SetShipOwnedStatus(leaguePrize.ItemId, 0);
		} 
		else if (leaguePrize.Type == "SOFT_CURRENCY") {
			data.AddSoftCurrency(leaguePrize.Amount);
		}
		
		// Checked after the prize is applied, so it reflects what remains after this one.
		bool hasMorePrizesToShow = data.HasLeaguePromotionPrizeToShow();
		
		DeleteActiveOverlay ();
		_activeOverlay = UnityEngine.Object.Instantiate (PrizeOverlayPrefab) as GameObject;
		
		//Set Title
		Transform titleTransform = _activeOverlay.transform.Find("Background/Header/Title");
		// Unity's implicit bool on objects is false for missing or destroyed ones, so the fixed
		// title is set only when both lookups succeed.
		if (titleTransform) {
			Text titleText = titleTransform.GetComponent<Text>();
			if (titleText) {
				titleText.text = ("PROMOTION PRIZE");
			}
		}
		
		
		Transform prizePlate = _activeOverlay.transform.Find ("Background/Prize Plate");
		Text prizeText = prizePlate.Find ("Prize Text").GetComponent<Text> ();
		 
		Image coinIcon = prizePlate.Find ("Coin Icon").GetComponent<Image> ();
		
		bool wonCoins = leaguePrize.Type.Equals("SOFT_CURRENCY");
		int prize = leaguePrize.Amount;
		int shipId = leaguePrize.ItemId;
		coinIcon.enabled = wonCoins;
		
		GameObject previewMeshObject;
		// The loaded scene decides which preview mesh object is looked up. In any other scene the
		// method stops here.
		if (Application.loadedLevel == ApplicationConfig.MAIN_MENU_SCENE) {
			//IN MENU
			previewMeshObject = GameObject.Find ("LeagueShipPreview/PreviewMesh");
		} else if (Application.loadedLevel == ApplicationConfig.INGAME_SCENE) {
			//IN GAMELOBBY
			previewMeshObject = GameObject.Find ("PostLobby/ShipPreview/Mesh");
		} else {
			return;
		}
		
		MeshFilter meshFilter = null;
		if (previewMeshObject != null) {
			meshFilter = previewMeshObject.GetComponent<MeshFilter> ();
		}		
		
		// Only ship prizes get a per-ship camera offset. A coin prize uses zero, which leaves the
		// camera at the base menu position.
		Vector3 shipCameraOffset = Vector3.zero;
		if (!wonCoins) {
			shipCameraOffset = StoreConfig.Singleton().GetShipCameraOffset(shipId);
		}
		
		GameObject previewCameraObject;
		if (Application.loadedLevel == ApplicationConfig.MAIN_MENU_SCENE) {
			//IN MENU
			previewCameraObject = GameObject.Find ("LeagueShipPreview/PreviewCamera");
		} else if (Application.loadedLevel == ApplicationConfig.INGAME_SCENE) {
			//IN GAMELOBBY
			previewCameraObject = GameObject.Find ("PostLobby/ShipPreview Camera");
		} else {
			return;
		}
		
		if (previewCameraObject != null) {
			Camera previewCamera = previewCameraObject.GetComponent<Camera>();
			if (previewCamera != null) {
				// Only the main menu scene moves the camera; the in-game branch leaves it where it
				// is.
				if (Application.loadedLevel == ApplicationConfig.MAIN_MENU_SCENE) {
					//IN MENU
					previewCamera.transform.localPosition = ApplicationConfig.MainMenuPreviewCameraPosition + shipCameraOffset;
				} else if (Application.loadedLevel == ApplicationConfig.INGAME_SCENE) {
					//IN GAMELOBBY
				}
			}
		}
		
		// For a coin prize the amount is shown as text (for example 250 gives "250") together with
		// the chest mesh. For a ship prize the StoreConfig title and mesh are used. In both cases
		// the renderer is switched on.
		if (wonCoins) {
			prizeText.text = string.Empty + prize;
			if (meshFilter != null) {
				meshFilter.GetComponent<MeshRenderer>().enabled = true;
				meshFilter.mesh = Resources.Load<Mesh> ("Mesh/MapEvents/prp_chest");
			}
		} else {
			StoreConfig config = StoreConfig.Singleton ();
			prizeText.text = config.GetShipTitle (shipId);
			if (meshFilter != null) {
				meshFilter.GetComponent<MeshRenderer>().enabled = true;
				meshFilter.mesh = config.GetMeshForShipId (shipId);
			}
		}
		

		_activeOverlay.transform.SetParent (canvasTransform, false);
		
		Button confirmButton = (_activeOverlay.transform.Find ("Background/Confirm Button").GetComponent<Button> ());
		if (hasMorePrizesToShow)
		{
			Image confirmImage = confirmButton.transform.Find ("Image").GetComponent<Image> ();
			confirmImage.sprite = Resources.Load<Sprite> ("Images/UI/Postgame/icn_forward");
		}
		
		// The chain advances one prize per click, not all at once; each new overlay captures its
		// own flag.
		confirmButton.onClick.AddListener (delegate {
			if (hasMorePrizesToShow) {
				LeaguePrize nextPrize = data.GetNextLeaguePromotionPrize();
				ShowLeaguePromotionPrizeText(nextPrize, canvasTransform);	
			}
		});
		
		SoundPlayer.Play("UI/SunkenTreasureFanfare");
			}



			/// <summary>
			/// Shows a reward message using only its first prize. An empty Prizes list keeps the
			/// defaults: a coin prize of 1 with the chest mesh. Only the main menu preview objects
			/// are looked up, and no social data is changed here.
			/// </summary>
			public static void ShowLeaguePrizeText (LeagueRewardMessage leaguePrizeMessage, Transform canvasTransform)
			{
		Debug.Log ("Creating custom overlay");
		DeleteActiveOverlay ();
		_activeOverlay = UnityEngine.Object.Instantiate (PrizeOverlayPrefab) as GameObject;
				
		
		
		Transform prizePlate = _activeOverlay.transform.Find ("Background/Prize Plate");
		Text prizeText = prizePlate.Find ("Prize Text").GetComponent<Text> ();
				 
		Image coinIcon = prizePlate.Find ("Coin Icon").GetComponent<Image> ();
		
		bool wonCoins = true; 
		int prize = 1;
		int shipId = -1;
		
		
		if (leaguePrizeMessage.Prizes.Count > 0) {
			LeaguePrize rewardItem = leaguePrizeMessage.Prizes[0];
			
			Debug.Log ("Won " + rewardItem.Type);
			
			wonCoins = rewardItem.Type.Equals("SOFT_CURRENCY");
			prize = rewardItem.Amount;
			shipId = rewardItem.ItemId;
		}
		
		coinIcon.enabled = wonCoins;
		
		GameObject previewMeshObject = GameObject.Find ("LeagueShipPreview/PreviewMesh");
		MeshFilter meshFilter = null;
		if (previewMeshObject != null) {
			meshFilter = previewMeshObject.GetComponent<MeshFilter> ();
		}		
		
		Vector3 shipCameraOffset = Vector3.zero;
		if (!wonCoins) {
			shipCameraOffset = StoreConfig.Singleton().GetShipCameraOffset(shipId);
		}
		
		GameObject previewCameraObject = GameObject.Find ("LeagueShipPreview/PreviewCamera");
		if (previewCameraObject != null) {
			Camera previewCamera = previewCameraObject.GetComponent<Camera>();
			if (previewCamera != null)
			{
				previewCamera.transform.localPosition = ApplicationConfig.MainMenuPreviewCameraPosition + shipCameraOffset;
			}
		}
		
		
		if (wonCoins) {
			prizeText.text = string.Empty + prize;
			if (meshFilter != null) {
				meshFilter.GetComponent<MeshRenderer>().enabled = true;
				meshFilter.mesh = Resources.Load<Mesh> ("Mesh/MapEvents/prp_chest");
			}
		} else {
			StoreConfig config = StoreConfig.Singleton ();
			prizeText.text = config.GetShipTitle (shipId);
			if (meshFilter != null) {
				meshFilter.GetComponent<MeshRenderer>().enabled = true;
				meshFilter.mesh = config.GetMeshForShipId (shipId);
			}
		}
		
		
		_activeOverlay.transform.SetParent (canvasTransform, false);
		
		Button confirmButton = (_activeOverlay.transform.Find ("Background/Confirm Button").GetComponent<Button> ());
		// The click routes by prize kind: a ship opens the shop, coins open the lottery. It does
		// nothing if the main menu controller is not found.
		confirmButton.onClick.AddListener (delegate {
			GameObject mainMenuController = GameObject.Find("Main Menu Controller");
			if (mainMenuController != null) {
					MainMenuController menuController = mainMenuController.GetComponent<MainMenuController>();
					if(!wonCoins) {
						menuController.PressShopButton();
					}
					else {
						menuController.ShowLotteryAfterGottenLeaguePrize();
					}
			}
			
		});
		
		SoundPlayer.Play("UI/SunkenTreasureFanfare");
			}
}
}
