/*
 * Runs the in-menu store for ships and hats. When the store's CanvasGroup becomes interactable,
 * Update builds the product lists from the store config, spawns one preview prefab per item in a
 * horizontally scrolling list, and points the scroller at the player's active ship. When a list
 * comes to rest, OnScrollEnd records the selected id and refreshes the name plate and the buy and
 * activate buttons. Buying goes through the IAP interface while Update times out a loading
 * overlay, and the IAP side can change the overlay text and restart its timer through callbacks
 * set in Awake. Start must set up the scrollers before the first Update, because the list builders
 * use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.iap;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
	public class ShopController : MonoBehaviour
	{

		/// <summary>
		/// With the timeout warning on, the purchase overlay is hidden and a timeout reported once
		/// this many milliseconds pass.
		/// </summary>
		public const float MAX_STORE_WAIT_TIME = 15000; //milliseconds
		/// <summary>
		/// This shorter limit is used instead when the warning is off, so the overlay closes after
		/// 2 seconds.
		/// </summary>
		public const float ERROR_SHOW_TIME = 2000; //milliseconds

		private List<ShipProduct> _availableShips;
		private List<HatProduct> _availableHats;

		private GameObject _previewShipList;
		private GameObject _previewHatList;

		private HorizontalListScrollController _shipListScroller;
		private HorizontalListScrollController _hatListScroller;

		private GameObject _previewShipPrefab;

		/// <summary>
		/// Spacing in world units between previews. It is also passed to both scrollers, so list
		/// index i sits at x = i * 2.
		/// </summary>
		private float _boatDistance = 2;

		/// <summary>
		/// Id of the ship currently at rest in the ship list, not necessarily the one the player
		/// has set active. Hat previews, prestige lookups and buying read it.
		/// </summary>
		private int _activeShipId;
		private int _activeHatId;

		/// <summary>
		/// Set on the first frame the store is open, so the lists and previews are built only once.
		/// </summary>
		private bool _sceneGenerated;
		private Vector3 _mainCameraPosition = new Vector3(0f, 1.24f, 0.2f);
		private Quaternion _mainCameraTargetRotation = Quaternion.Euler(17.5f, 0.74f, 0f);
		
		private Transform _mainCamera;
		private int _cameraLerpTime = 2;

		/// <summary>
		/// MinValue keeps RotateCamera idle until SetCamera stamps a start time, because the
		/// elapsed time is then far above the lerp length.
		/// </summary>
		private DateTime _cameraStartTime = DateTime.MinValue;
		private DateTime _storeTimeOutStart = DateTime.MinValue;

		/// <summary>
		/// Once this much of the wait has passed with the warning on, the overlay text switches to
		/// a no-response note. Being below MAX_STORE_WAIT_TIME, that note shows from 12 to 15
		/// seconds.
		/// </summary>
		private float _timeoutStoreWaitTime = 12000;
		private bool _showTimeoutWarning = true;
		private MainMenuLoadingOverlay _loadingOverlay;

		public Text PlateNameText;
		public Image ShipNameBackgroundImage;
		private Text _maxNumberOfShipText;
		public Text ShipStageText;
		public Text PriceText;
		public CanvasGroup BuyButton;
		public CanvasGroup ActivateButton;
		public CanvasGroup PrestigeGroup;
		private GameObject _infoPlateGameObject;

		private Image ShipStarImage;

		private Image _toggleButtonImage;
		private Sprite _hatsIcon;
		private Sprite _boatIcon;

		private Image _giftIconImage;

		public void Awake() {

			_previewShipPrefab = Resources.Load("Prefabs/UI/Store/ShipPreview") as GameObject;

			_previewHatList = GameObject.Find("HatList");
			_previewShipList = GameObject.FindWithTag("ShipList");
			_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
			
			_loadingOverlay = new MainMenuLoadingOverlay();

			_toggleButtonImage = GameObject.Find("Canvas UI/Store UI/ToggleButton/Icon").GetComponent<Image>();
			_hatsIcon = Resources.Load<Sprite>("Images/UI/Shop/icn_hats");
			_boatIcon = Resources.Load<Sprite>("Images/UI/Shop/icn_boats");

			ShipStarImage = GameObject.Find("Canvas UI/Store UI/Arrow/NanePlate/Star").GetComponent<Image>();
			_giftIconImage = GameObject.Find("Canvas UI/Store UI/Arrow/NanePlate/Gift Icon").GetComponent<Image>();

			_infoPlateGameObject = GameObject.Find("Canvas UI/Store UI/Arrow/InfoPlate");
			PlateNameText = GameObject.Find("Canvas UI/Store UI/Arrow/NanePlate/Ship Name").GetComponent<Text>();
			_maxNumberOfShipText = GameObject.Find("Canvas UI/Store UI/Boat Container/Boat Text").GetComponent<Text>();

			_sceneGenerated = false;

			_activeShipId = 0;

			// Lets the IAP code change the overlay text, and restart or relax the timeout checked
			// in UpdateLoaderOverlay.
			IAPInterface.Singleton().SetTextCallback = _loadingOverlay.SetLoaderText;
			IAPInterface.Singleton().UpdateLoadingOverlayTime = UpdateLoadingOverlayTime;

		}

		/// <summary>
		/// Passing false for showTimeoutWarning switches the limit to ERROR_SHOW_TIME and skips the
		/// no-response text.
		/// </summary>
		private void UpdateLoadingOverlayTime(DateTime newTime, bool showTimeoutWarning)
		{
			_storeTimeOutStart = newTime;
			_showTimeoutWarning = showTimeoutWarning;
		}

		/// <summary>
		/// Unity calls this on both pause and resume. Restarting the clock while a purchase is
		/// loading keeps time spent outside the app from counting toward the timeout.
		/// </summary>
		void OnApplicationPause(bool applicationIsPaused) {
            
			if (isInMarket ())
			{
				if (_showTimeoutWarning && _loadingOverlay.IsLoading ())
				{
					UpdateLoadingOverlayTime (DateTime.UtcNow, showTimeoutWarning: true);
				}
			}
			
		}

		void AddShipsFromList(List<ShipProduct> tierList) {

			for (int i = 0; i < tierList.Count; i++)
			{
				_availableShips.Add(tierList[i]);
			}
			
		}

		void AddHatsFromList(List<HatProduct> tierList) {

			for (int i = 0; i < tierList.Count; i++)
			{
				_availableHats.Add(tierList[i]);
			}
		}

		public void BackToMainMenu() {
			// Clicks that come too fast are dropped.
			if (ApplicationConfig.Singleton().ClickIsToFast())
			{
				return;
			}
			MainMenuController mainMenuController = GameObject.Find ("Main Menu Controller").GetComponent<MainMenuController> ();
			SoundPlayer.Play("UI/Back");

			mainMenuController.LoadMainMenu ();
		}

		/// <summary>
		/// Both scrollers report to OnScrollStart and OnScrollEnd, so one set of handlers serves
		/// ships and hats and branches on _viewingShips.
		/// </summary>
		private void SetHatScrollList()
		{
			_hatListScroller = _previewHatList.GetComponent<HorizontalListScrollController>();
			_hatListScroller.OnSetStopAtPositionState = OnScrollEnd;
			_hatListScroller.OnStartedScroll = OnScrollStart;
			_hatListScroller.SetListElementDistance(_boatDistance);
			_hatListScroller.SetSnapToTime(0.4f);
			_hatListScroller.SetSoundToPlayWhenStopping("UI/ScrollShip");
			_hatListScroller.SetCanvas(transform.parent.gameObject);
		}
		
		private void SetShipScrollList()
		{
			_shipListScroller = _previewShipList.GetComponent<HorizontalListScrollController>();
			_shipListScroller.OnSetStopAtPositionState = OnScrollEnd;
			_shipListScroller.OnStartedScroll = OnScrollStart;
			_shipListScroller.SetListElementDistance(_boatDistance);
			_shipListScroller.SetSnapToTime(0.4f);
			_shipListScroller.SetSoundToPlayWhenStopping("UI/ScrollShip");
			_shipListScroller.SetCanvas(transform.parent.gameObject);
		}

		/// <summary>
		/// Records which list is showing. It decides the scroller that takes input, the id to buy
		/// or activate, and the name plate branch.
		/// </summary>
		private bool _viewingShips = true;

		public void ToggleHatsAndShips()
		{
			// Clicks that come too fast are dropped, the same as in BackToMainMenu.
			if (ApplicationConfig.Singleton().ClickIsToFast())
			{
				return;
			}
			
			// Switching to hats builds the hat list only on the first switch. Later switches reuse
			// its children and just swap the boat mesh and hat offset to match the ship now
			// selected in the ship list.
			if (_viewingShips)
			{
				_previewHatList.SetActive(true);
				_previewShipList.SetActive(false);
				_viewingShips = false;
			
				SetCorrectScrollListInteractable();

				_toggleButtonImage.sprite = _boatIcon;
				
				Transform hatListTransform = _previewHatList.transform;
				if (hatListTransform.childCount > 0)
				{
					for (int i = 0; i < hatListTransform.childCount; i++)
					{
						var hatPreview = hatListTransform.GetChild(i).gameObject;
						if (hatPreview != null)
						{
							SetCorrectHatBoat(hatPreview);

							// Find returns null if the prefab lacks Mesh/Hat, so this line would
							// throw before the null check on hatMeshFilter is reached.
							MeshFilter hatMeshFilter = hatListTransform.GetChild(i).Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();

							if (hatMeshFilter != null)
							{
								SetCorrectHatPosition(hatMeshFilter);
							}
						}
					}
				}
				else
				{
					
					GenerateHats();
				}

				StartAtCorrectHat();
			}
			else
			{
				
				// Switching back refreshes every ship preview so each wears the player's stored
				// active hat, which SetShipActiveButton may have just changed.
				_viewingShips = true;
				_previewShipList.SetActive(true);
				_toggleButtonImage.sprite = _hatsIcon;
				
				for (int i = 0; i < _previewShipList.transform.childCount; i++)
				{
					UpdateShipMeshes(_previewShipList.transform.GetChild(i).gameObject, i);
				}
				
				SetCorrectScrollListInteractable();
				_previewHatList.SetActive(false);
				StartAtCorrectShip(_activeShipId);
			}

			UpdateButtons();

			
		}
		
		/// <summary>
		/// Builds the ordered hat catalogue, starting with a built-in, preowned "No hat" entry with
		/// id 0 and then config hats grouped by tier 1 to 4. Hats whose minBuild is above the app's
		/// build value, or whose tier is outside 1 to 4, are left out. The count sets the scroller
		/// length, so _hatListScroller must already be assigned.
		/// </summary>
		private void GenerateHatList()
		{
			List<HatProduct> freeList = new List<HatProduct>();
			List<HatProduct> tier1List = new List<HatProduct>();
			List<HatProduct> tier2List = new List<HatProduct>();
			List<HatProduct> tier3List = new List<HatProduct>();
			_availableHats = new List<HatProduct>();
			Dictionary<int, HatProduct> productList = StoreConfig.Singleton().Hats;
			
			
			
			HatProduct noHat = new HatProduct();
			noHat.id = 0;
			noHat.mesh = null;
			noHat.title = "No hat";
			noHat.minBuild = 16;
			noHat.preOwned = true;
			
			freeList.Add(noHat);
			
			foreach (HatProduct item in productList.Values)
			{
				if (item.minBuild <= ApplicationConfig.Singleton().GetMinBuild())
				{
					if(item.tier == 1) {
						freeList.Add(item);
					} else if( item.tier == 2) {
						tier1List.Add(item);
					} else if( item.tier == 3) {
						tier2List.Add(item);
					} else if( item.tier == 4) {
						tier3List.Add(item);
					}
				}
			}

			AddHatsFromList(freeList);
			AddHatsFromList(tier1List);
			AddHatsFromList(tier2List);
			AddHatsFromList(tier3List);

			freeList.Clear();
			tier1List.Clear();
			tier2List.Clear();
			tier3List.Clear();

			_hatListScroller.SetTotalNumberOfElements(_availableHats.Count);

		}

		/// <summary>
		/// Uses the same tier grouping as for hats but adds no built-in entry. Within tier 1, id
		/// 1000 is inserted at index 0 and id 1009 at index 1, while other tier-1 ships are
		/// appended.
		/// </summary>
		public void GenerateShipList()
		{
			List<ShipProduct> freeList = new List<ShipProduct>();
			List<ShipProduct> tier1List = new List<ShipProduct>();
			List<ShipProduct> tier2List = new List<ShipProduct>();
			List<ShipProduct> tier3List = new List<ShipProduct>();
			_availableShips = new List<ShipProduct>();
			Dictionary<int, ShipProduct> productList = StoreConfig.Singleton().ships;

			
			
			foreach (ShipProduct item in productList.Values)
			{
				if (item.minBuild <= ApplicationConfig.Singleton().GetMinBuild())
				{
					if(item.tier == 1) {
						if (item.id == 1009)
						{
							freeList.Insert(1, item);
						}
						else if (item.id == 1000)
						{
							freeList.Insert(0, item);
						}
						else
						{
							freeList.Add(item);	
						}
					} else if( item.tier == 2) {
						tier1List.Add(item);
					} else if( item.tier == 3) {
						tier2List.Add(item);
					} else if( item.tier == 4) {
						tier3List.Add(item);
					}
				}
			}

			AddShipsFromList(freeList);
			AddShipsFromList(tier1List);
			AddShipsFromList(tier2List);
			AddShipsFromList(tier3List);

			freeList.Clear();
			tier1List.Clear();
			tier2List.Clear();
			tier3List.Clear();

			_shipListScroller.SetTotalNumberOfElements(_availableShips.Count);

		}
		
		/// <summary>
		/// The store counts as open whenever this object's CanvasGroup is interactable. Update
		/// polls this every frame to detect entering and leaving.
		/// </summary>
		private bool isInMarket()
		{
			return GetComponent<CanvasGroup>().interactable;
		}
		
		/// <summary>
		/// Hat offsets depend on the ship, so hat previews use the offset of the ship selected in
		/// the ship list.
		/// </summary>
		private void SetCorrectHatPosition(MeshFilter hatMeshFilter)
		{
			hatMeshFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(_activeShipId);
		}

		private void SetCorrectHatBoat(GameObject previewShip)
		{
			MeshFilter shipMeshFilter = previewShip.GetComponentInChildren<MeshFilter>();

			if (shipMeshFilter != null)
			{
				shipMeshFilter.mesh = StoreConfig.Singleton().GetMeshForShipId(_activeShipId);
			}
		}

		/// <summary>
		/// Spawns one preview per hat, each showing the selected ship with that hat, spaced the
		/// same way as the ship list so the child index matches the index in _availableHats.
		/// </summary>
		private void GenerateHats()
		{
				
			for (int i = 0; i < _availableHats.Count; i++)
			{
				GameObject previewShip = Object.Instantiate(_previewShipPrefab);
				previewShip.transform.SetParent(_previewHatList.transform);
				previewShip.transform.position += new Vector3(i * _boatDistance, 0, 0);

				SetCorrectHatBoat(previewShip);
				
				MeshFilter hatMeshFilter = previewShip.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
				
				if (hatMeshFilter != null)
				{
					hatMeshFilter.mesh = StoreConfig.Singleton().GetMeshForHatId(_availableHats[i].id);
					SetCorrectHatPosition(hatMeshFilter);
				}
				else
				{
					Debug.LogWarning("Failed to find own hat in mainMenu");
				}
			}
			
		}

		/// <summary>
		/// Shows the ship at shipIndex in _availableShips wearing the player's stored active hat. A
		/// hat id of 0 or less clears the hat mesh instead. shipIndex must match the preview's
		/// position in the list.
		/// </summary>
		private void UpdateShipMeshes(GameObject shipPreview, int shipIndex)
		{
			int ownHatID = SocialServerInterface.Singleton().Data().GetActiveHatId();

			MeshFilter shipMeshFilter = shipPreview.GetComponentInChildren<MeshFilter>();
			if (shipMeshFilter != null)
			{
				string meshFile = _availableShips[shipIndex].mesh;
				shipMeshFilter.mesh = (Mesh) Resources.Load("Mesh/Ships/" + meshFile);
			}

			if (ownHatID > 0)
			{
				
				MeshFilter hatMeshFilter = shipPreview.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
				
				if (hatMeshFilter != null)
				{
					hatMeshFilter.mesh = StoreConfig.Singleton().GetMeshForHatId(ownHatID);
					hatMeshFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(_availableShips[shipIndex].id);
				}
				else
				{
					Debug.LogWarning("Failed to find own hat in mainMenu");
				}
			}
			else
			{
				MeshFilter hatMeshFilter = shipPreview.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();

				if (hatMeshFilter != null)
				{
					hatMeshFilter.mesh = null;
				}
			}
		}

		/// <summary>
		/// Must run after GenerateShipList, since it creates one child per entry of _availableShips
		/// and uses index i to link each child to its product.
		/// </summary>
		public void GenerateShips()
		{

			
			for (int i = 0; i < _availableShips.Count; i++)
			{
				
				GameObject previewShip = Object.Instantiate(_previewShipPrefab);
				previewShip.transform.SetParent(_previewShipList.transform);
				previewShip.transform.position += new Vector3(i * _boatDistance, 0, 0);

				Animator[] animators = previewShip.GetComponentsInChildren<Animator>();

				if (animators != null && animators.Length > 0)
				{
					// Starting the idle clip at a random normalised time keeps the previews from
					// bobbing in step.
					animators[0].Play("ShipIdle", 0, Random.value);
				}

				UpdateShipMeshes(previewShip, i);
				
				
			}
			
		}

		/// <summary>
		/// Start runs before the first Update, so the scrollers exist by the time Update builds the
		/// lists.
		/// </summary>
		public void Start()
		{
			SetShipScrollList();
			SetHatScrollList();
		}

		private void SetNumberOfShipsOwned()
		{
			if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null && _availableShips != null && _maxNumberOfShipText != null)
			{
				// Shows the owned count over one less than the list size. For example, 3 owned
				// with 12 ships listed gives "3/11".
				_maxNumberOfShipText.text = SocialServerInterface.Singleton().Data().GetNumberOfOwnedShips () + "/" + (_availableShips.Count - 1);
			}
		}

		private void SetCamera()
		{
			_cameraStartTime = DateTime.UtcNow;
		}

		private void StartAtCorrectHat()
		{
			// If the stored hat id is not in the list, the scroller and name plate stay as they
			// were.
			_activeHatId = SocialServerInterface.Singleton().Data().GetActiveHatId();

			for (int i = 0; i < _availableHats.Count; i++)
			{
				if (_availableHats[i].id.Equals(_activeHatId))
				{
					_hatListScroller.LookAtShipAtIndex(i);
					UpdateNamePlate(i);
					return;
				}
			}
		}

		/// <summary>
		/// Scrolls to the ship with this id and refreshes its name plate. An id not in the list
		/// changes nothing.
		/// </summary>
		private void StartAtCorrectShip(int shipId)
		{
			for (int i = 0; i < _availableShips.Count; i++)
			{
				if (_availableShips[i].id.Equals(shipId))
				{
					
					
					_shipListScroller.LookAtShipAtIndex(i);
					UpdateNamePlate(i);
					return;
				}
			}
		}

		/// <summary>
		/// Polled each frame while the store is open. With the warning on, the text changes after
		/// 12000 ms, and at 15000 ms the overlay closes, the lists unlock and the IAP side is told
		/// of the timeout. With the warning off, the overlay closes after 2000 ms.
		/// </summary>
		private void UpdateLoaderOverlay() {

			if (_loadingOverlay != null && _loadingOverlay.IsLoading())
			{
				float maxWaitTime = _showTimeoutWarning ? MAX_STORE_WAIT_TIME : ERROR_SHOW_TIME; 
				if ((DateTime.UtcNow - _storeTimeOutStart).TotalMilliseconds > maxWaitTime)
				{
					_loadingOverlay.HideLoadingScreen ();
					SetCorrectScrollListInteractable();
					IAPInterface.Singleton().BuyTimeout();
					
				}
				else
				{
					if (_showTimeoutWarning)
					{
						if ((DateTime.UtcNow - _storeTimeOutStart).TotalMilliseconds > _timeoutStoreWaitTime)
						{
							_loadingOverlay.SetLoaderText ("No response...");
						}
					}
					
				}
			}
		}

		/// <summary>
		/// Only the visible list takes input. Purchases lock both lists, and this restores the
		/// right one afterwards.
		/// </summary>
		private void SetCorrectScrollListInteractable()
		{
			if (_viewingShips)
			{
				_shipListScroller.IsInteractable = true;
				_hatListScroller.IsInteractable = false;
			}
			else
			{
				_shipListScroller.IsInteractable = false;
				_hatListScroller.IsInteractable = true;
			}
		}

		public void Update() {
			
			if (isInMarket())
			{
				// On the first opening, both lists must be built before the previews are spawned
				// and before the scroller is pointed at the active ship.
				if (!_sceneGenerated)
				{
					_sceneGenerated = true;

					IAPInterface.Singleton().LoadProducts();
					
					GenerateShipList ();
					GenerateHatList ();
					GenerateShips ();
					
					_activeShipId = SocialServerInterface.Singleton().Data().GetActiveShipId ();
					StartAtCorrectShip(_activeShipId);
					UpdateButtons();
					SetNumberOfShipsOwned ();
					SetCamera ();
					SetCorrectScrollListInteractable ();
				}
				else
				{

					// Leaving the store parks the ship list at y = 4, so a nonzero y on a later
					// frame means the store was reopened and the view needs resetting.
					if (_previewShipList.transform.position.y != 0)
					{
						
						IAPInterface.Singleton().LoadProducts();
						
						_previewShipList.transform.position = Vector3.zero;
						_previewHatList.transform.position = Vector3.zero;

						_activeShipId = SocialServerInterface.Singleton().Data().GetActiveShipId ();
						StartAtCorrectShip(_activeShipId);
						
						UpdateButtons();
						
						SetCamera();
						SetCorrectScrollListInteractable();
					}

				}
		
				RotateCamera();
				UpdateLoaderOverlay();
			}

			else if (_sceneGenerated)
			{
				// Once the store closes after being built, this returns to the ship view, lifts
				// both lists out of the way and blocks scrolling. It repeats every frame while the
				// store stays closed.
				if (!_viewingShips)
				{
					ToggleHatsAndShips();
				}
				
				_previewShipList.transform.position = Vector3.up * 4;
				_previewHatList.transform.position = Vector3.up * 6;
				
				_shipListScroller.IsInteractable = false;
				_hatListScroller.IsInteractable = false;
			}
			
		}

		/// <summary>
		/// Lerps from the camera's current pose toward the fixed store pose with t = elapsed / 2 s,
		/// so each frame covers a growing share of the remaining gap. At 1 s, t is 0.5 and that
		/// frame closes half the gap; after 2 s the camera is left alone.
		/// </summary>
		private void RotateCamera()
		{
			double lerpElapsedTime = (DateTime.UtcNow - _cameraStartTime).TotalSeconds;
			if (lerpElapsedTime <= _cameraLerpTime)
			{
				float lerp = (float)(lerpElapsedTime / _cameraLerpTime);
				Vector3 position = _mainCamera.transform.position;
				_mainCamera.transform.position = Vector3.Lerp(position, _mainCameraPosition, lerp);
				Camera.main.transform.rotation = Quaternion.Lerp(_mainCamera.transform.rotation, _mainCameraTargetRotation, lerp);
			}
		}

		/// <summary>
		/// For ships, this saves the choice locally, sends it to the server and returns to the main
		/// menu. For hats, it does the same and then goes back to the ship view, so the ship
		/// previews pick up the new hat.
		/// </summary>
		public void SetShipActiveButton() {

			if (_viewingShips)
			{
				SocialServerInterface.Singleton().Data().SetActiveShipId(_activeShipId);
				SocialServerInterface.Singleton().SendSetActiveShipMessage(_activeShipId);
				GameObject.Find ("Main Menu Controller").GetComponent<MainMenuController> ().ShowMainMenu();
				SoundPlayer.Play("UI/ChooseShip");
			}
			else
			{
				SocialServerInterface.Singleton().Data().SetActiveHatId(_activeHatId);
				SocialServerInterface.Singleton().SendSetActiveHatMessage(_activeHatId);
				SoundPlayer.Play("UI/ChooseShip");
				ToggleHatsAndShips();
			}
		}

		/// <summary>
		/// Buys the selected ship or hat. The timer, scroll lock and overlay start only when
		/// BuyItem returns true. RefreshStoreAfterBuyItem or a timeout in UpdateLoaderOverlay
		/// undoes them.
		/// </summary>
		public void BuyShip() {
			
			SocialServerModule.keepSocialConnectionAlive = true;
			
			int itemID;
			if (_viewingShips)
			{
				itemID = _activeShipId;
			}
			else
			{
				itemID = _activeHatId;
			}

			if (IAPInterface.Singleton().BuyItem(itemID))
			{
				_storeTimeOutStart = DateTime.UtcNow;
				_showTimeoutWarning = true;
				_shipListScroller.IsInteractable = false;
				_hatListScroller.IsInteractable = false;
				_loadingOverlay.ShowLoadingScreen();
				_loadingOverlay.SetLoaderText ("Contacting store");	
			}
			
		}

		/// <summary>
		/// Restores the store after a purchase: the owned count, the buttons, the overlay and
		/// scroll input.
		/// </summary>
		public void RefreshStoreAfterBuyItem()
		{
			SetNumberOfShipsOwned ();
			UpdateButtons();
			_loadingOverlay.HideLoadingScreen();
			SetCorrectScrollListInteractable();
		}

		/// <summary>
		/// itemInList indexes the visible list, but ship prestige and the info plate use
		/// _activeShipId, so callers set that id first. Ships without prestige, other than id 1000
		/// and only in tiers 1 to 3, show a gift icon loaded as "icn_gift_" plus the tier. Hats
		/// always use the plate for their tier with prestige 1.
		/// </summary>
		private void UpdateNamePlate(int itemInList)
		{
			if (_viewingShips)
			{
				PlateNameText.text = _availableShips[itemInList].title.ToUpper();
				int prestige = SocialServerInterface.Singleton().Data().GetShipPrestige(_activeShipId);
				ShipNameBackgroundImage.sprite = ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(_availableShips[itemInList].tier, prestige);
				ShipStarImage.sprite = ShipPlateHelper.Singleton().GetStarSpriteBasedOnTierAndPrestige(_availableShips[itemInList].tier,prestige);
				
				if (prestige > 0)
				{
					PrestigeGroup.alpha = 1;
					ShipStageText.text = "" + prestige;
					_giftIconImage.enabled = false;

				}
				else
				{
					PrestigeGroup.alpha = 0;
					if (
						_availableShips[itemInList].id != 1000 &&
						_availableShips[itemInList].tier > 0 &&
						_availableShips[itemInList].tier <= 3
					)
					{
						_giftIconImage.enabled = true;
						_giftIconImage.sprite = Resources.Load<Sprite>("Images/UI/Shop/icn_gift_" + _availableShips[itemInList].tier);
					}
					else
					{
						_giftIconImage.enabled = false;
					}
				}

				// The weekly prize text takes precedence over the text for id 1016. Otherwise the
				// info plate is hidden.
				if (StoreConfig.Singleton().IsWeeklyPrize(_activeShipId))
				{
					_infoPlateGameObject.SetActive(true);
					_infoPlateGameObject.GetComponentInChildren<Text>().text = "league prize".ToUpper();
				}
				else if(_activeShipId == 1016)
				{
					_infoPlateGameObject.SetActive(true);
					_infoPlateGameObject.GetComponentInChildren<Text>().text = "get double coins".ToUpper();
				}
				else if (_infoPlateGameObject.activeSelf)
				{
					_infoPlateGameObject.SetActive(false);
				}
			}
			else
			{
				PrestigeGroup.alpha = 0;
				PlateNameText.text = _availableHats[itemInList].title.ToUpper();
				ShipNameBackgroundImage.sprite =
					ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(_availableHats[itemInList].tier, 1);
			}
		}

		private void EnableButton(CanvasGroup button)
		{
			button.alpha = 1;
			button.blocksRaycasts = true;
			button.interactable = true;
		}
		
		private void DisableButton(CanvasGroup button)
		{
			button.alpha = 0;
			button.blocksRaycasts = false;
			button.interactable = false;
		}

		/// <summary>
		/// Checks run in order. In the hat view, an unowned selected ship hides both buttons. Next,
		/// owning the item shows Activate, and a weekly prize hides both. Otherwise Buy shows with
		/// the IAP price text.
		/// </summary>
		private void UpdateButtons()
		{
			int itemID;
			if (_viewingShips)
			{
				itemID = _activeShipId;
			}
			else
			{
				itemID = _activeHatId;
			}
			
			if (!_viewingShips && !SocialServerInterface.Singleton().Data().OwnsProduct(_activeShipId))
			{
				DisableButton(ActivateButton);
				DisableButton(BuyButton);
			}
			else if (SocialServerInterface.Singleton().Data().OwnsProduct(itemID))
			{
				//player owns item - activate enabled
				EnableButton(ActivateButton);
				DisableButton(BuyButton);
			}
			else if (StoreConfig.Singleton().IsWeeklyPrize(itemID))
			{
				//Only relevant for ships. None can have both prestige and weekly sale. 
				DisableButton(ActivateButton);
				DisableButton(BuyButton);
			}
			else
			{
				//Item not owned - enable buy, disable activate
				EnableButton(BuyButton);
				DisableButton(ActivateButton);
				PriceText.text = IAPInterface.Singleton().getPriceText(itemID);
			}
		}

		/// <summary>
		/// Pauses the idle wave spawner while a list scrolls. OnScrollEnd turns it back on.
		/// </summary>
		public void OnScrollStart()
		{
			GameObject idleWaveSpawner = GameObject.Find("Idle Wave Spawner");
			if (idleWaveSpawner)
			{
				idleWaveSpawner.GetComponent<IdleWaveSpawner>().Enabled = false;
			}
		}

		/// <summary>
		/// stopIndex indexes the list currently shown, so the id is read from ships or hats to
		/// match _viewingShips before the plate and buttons refresh.
		/// </summary>
		public void OnScrollEnd(int stopIndex)
		{
			if (_viewingShips)
			{
				_activeShipId = _availableShips[stopIndex].id;
			}
			else
			{
				_activeHatId = _availableHats[stopIndex].id;
			}
			
			SoundPlayer.Play("UI/ScrollShip");
			UpdateNamePlate(stopIndex);
			UpdateButtons ();

			GameObject idleWaveSpawner = GameObject.Find("Idle Wave Spawner");
			if (idleWaveSpawner)
			{
				idleWaveSpawner.GetComponent<IdleWaveSpawner>().Enabled = true;
			}
			
		}
		
	}
}
