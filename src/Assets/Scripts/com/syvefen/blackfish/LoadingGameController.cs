/*
 * Runs the lobby loading screen while a game is being assembled. On the first frame that the
 * loading canvas group is interactable, it shows the player ship container and starts a camera
 * glide toward a fixed pose. After that, each frame moves the camera along the glide and checks a
 * timeout. If nothing has refreshed _lastPacketGotAt within ApplicationConfig.SERVER_TIMEOUT
 * seconds, it disconnects the game server module and loads the main menu. Joins and leaves
 * activate or deactivate the child previews of "PlayerShips", which act as a fixed pool, and each
 * join or leave also refreshes the timeout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.ads;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;

namespace Assets.Scripts.com.syvefen.blackfish
{
	public class LoadingGameController : MonoBehaviour
	{
		//Defines for the start lerp of the main camera
		private const int _mainCameraStartLerpTimeInMS = 2000;

		//Main camera
		private Transform _mainCamera;
		/// <summary>
		/// The glide ends at this fixed pose, and SetCamera records wherever the camera happens to
		/// be as the starting pose.
		/// </summary>
		private Vector3 _mainCameraTargetPosition = new Vector3(1.28f, 2.13f, 1.28f);
		private Vector3 _mainCameraStartPosition;

		//Main camera rotation
		private Quaternion _mainCameraTargetRotation = Quaternion.Euler(28.58f, -37.55f, 0f);
		private Quaternion _mainCameraStartRotation;
		private DateTime _mainCameraStartTime;

		//flag that saves if the scene was generated or not
		bool _sceneGenerated = false;
		/// <summary>
		/// Reference time for the timeout. It is reset by GoToScene, by the first loading frame,
		/// and by every add or remove call.
		/// </summary>
		private DateTime _lastPacketGotAt = DateTime.UtcNow;

		private GameObject _playerShipList = null;

		private CanvasGroup _loadingUI = null;
		private Text _infoText = null;

		private IdleWaveSpawner _idleWaveSpawner = null;

		/******************************************************
		 * Basic functions
		 * ***************************************************/

		private void SetCamera()
		{
			//Save the camera properties
			_mainCameraStartPosition = _mainCamera.position;
			_mainCameraStartRotation = _mainCamera.rotation;
			_mainCameraStartTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Restarts the camera glide from the camera's current pose, restarts the timeout clock and
		/// shows the searching message.
		/// </summary>
		public void GoToScene()
		{
			AdInterface.GetInstance().IsRewardedVideoReady();
			SetCamera();
			_lastPacketGotAt = DateTime.UtcNow;
			_infoText.text = "FINDING PLAYERS...";
		}

		/// <summary>
		/// Loading state comes only from the canvas group's interactable flag, and Update does
		/// nothing while it is false.
		/// </summary>
		public bool IsInLoading()
		{
			return _loadingUI.interactable;
		}
        
		// Use this for initialization
		public void Awake()
		{
			// These lookups go by tag and hierarchy path, so the scene must contain these exact
			// names or GetComponent is called on a null object.
			_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
			_playerShipList = GameObject.Find("PlayerShips");
			_loadingUI = GameObject.Find("Canvas UI/Loading UI").GetComponent<CanvasGroup>();
			_infoText = GameObject.Find("Canvas UI/Loading UI/InfoBackground/Text").GetComponent<Text>();
		}

		/// <summary>
		/// Hides every preview so that all of them count as free slots for
		/// AddShipPreviewToMainMenu. The container itself stays hidden until the first loading
		/// frame.
		/// </summary>
		private void setUpPlayerShips()
		{
			for (int i = 0; i < _playerShipList.transform.childCount; i++)
			{
					_playerShipList.transform.GetChild(i).gameObject.SetActive(false);
			}
			_playerShipList.SetActive(false);
		}

		// Use this for initialization
		public void Start()
		{
			setUpPlayerShips();
			GameObject idleWaveSpawner = GameObject.Find("Idle Wave Spawner");
			// The spawner is optional, so later calls check _idleWaveSpawner before using it.
			if (idleWaveSpawner)
			{
				_idleWaveSpawner = idleWaveSpawner.GetComponent<IdleWaveSpawner>();
			}
		}

		private void LerpCameraToFinalPosition()
		{
			//check camera lerp
			double elapsedMs = (DateTime.UtcNow - _mainCameraStartTime).TotalMilliseconds;
			// lerpProgress is the elapsed fraction of the 2000 ms glide. For example, 500 ms gives
			// 0.25, a quarter of the way from the start pose to the target.
			if (elapsedMs <= _mainCameraStartLerpTimeInMS)
			{
				float lerpProgress = (float)(elapsedMs / _mainCameraStartLerpTimeInMS);

				//Move & Rotate to target position & rotation
				Camera.main.transform.position = Vector3.Lerp(_mainCameraStartPosition, _mainCameraTargetPosition, lerpProgress);
				Camera.main.transform.rotation = Quaternion.Lerp(_mainCameraStartRotation, _mainCameraTargetRotation, lerpProgress);
			}
			else if (Camera.main.transform.position != _mainCameraTargetPosition)
			{
				//Set final position exactly to be sure
				Camera.main.transform.position = _mainCameraTargetPosition;
				Camera.main.transform.rotation = _mainCameraTargetRotation;
			}
		}

		// Update is called once per frame
		public void Update()
		{
			if (IsInLoading())
			{
				// One-time setup on the first loading frame: it starts the glide and the timeout
				// from this moment and reveals the ship previews.
				if (!_sceneGenerated)
				{
					SetCamera();
					_lastPacketGotAt = DateTime.UtcNow;
					_playerShipList.SetActive(true);
					_sceneGenerated = true;
				}

				//Update Camera position & rotation
				LerpCameraToFinalPosition();

				//disconnect after 8 seconds if we do not get any update the game server
				if (DateTime.UtcNow > _lastPacketGotAt.AddSeconds(ApplicationConfig.SERVER_TIMEOUT))
				{
					var gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();
					gameServerModule.Disconnect();
					ApplicationConfig.Singleton().displayDisconnectedMessage = true;
					Application.LoadLevel(ApplicationConfig.MAIN_MENU_SCENE);
				}
			}
		}

		/******************************************************
		 * Main menu ship functions
		 * ***************************************************/
		private bool IsPlayerAlreadyAdded(string playerId)
		{
			// Only active children are checked, because inactive ones are free slots whose
			// PlayerId may still hold a previous player.
			for (int i = 0; i < _playerShipList.transform.childCount; i++)
			{
				if ((_playerShipList.transform.GetChild(i).gameObject.activeSelf)
						&& (_playerShipList.transform.GetChild(i).gameObject.GetComponent<ShipPreviewData>().PlayerId.Equals(playerId)))
				{
					Debug.Log("found duplicate " + playerId);
					return true;
				}
			}
			return false;
		}

		public void AddShipPreviewToMainMenu(string playerId, int shipId, string username, int shipPrestige, int hatId)
		{
			_lastPacketGotAt = DateTime.UtcNow;
			// A repeated join for a player already shown does nothing except refresh the timeout.
			if (IsPlayerAlreadyAdded(playerId))
			{
				return;
			}

			if (_playerShipList == null)
			{
				return; 
			}
			//Take the first inactive ship preview
			GameObject shipPreview = null;
			// The first inactive child becomes the slot. If every child is active, shipPreview
			// stays null and the join is dropped; for example, with 4 previews all in use, a fifth
			// player is not shown.
			for (int i = 0; i < _playerShipList.transform.childCount; i++)
			{
					if (!_playerShipList.transform.GetChild(i).gameObject.activeSelf)
					{
						shipPreview = _playerShipList.transform.GetChild(i).gameObject;
						break;
					}
			}

			if (shipPreview) {
				shipPreview.SetActive(true);

				MeshFilter ownShipMesh = shipPreview.GetComponentInChildren<MeshFilter>();

				if (ownShipMesh != null)
				{
					ownShipMesh.mesh = StoreConfig.Singleton().GetMeshForShipId(shipId);
				}

				MeshFilter ownHatMesh = shipPreview.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
				if (ownHatMesh != null) 
				{
					// A hatId of 0 or less clears the hat mesh. Otherwise the hat is placed at the
					// offset for the given ship id.
					if(hatId > 0)
					{
							ownHatMesh.mesh = StoreConfig.Singleton().GetMeshForHatId(hatId);
							ownHatMesh.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(shipId);
					}
					else
					{
						ownHatMesh.mesh = null;
					}
				} 
				else
				{
					UnityEngine.Debug.LogWarning("Failed to find own hat in loading game controller");
				}

				ShipPreviewData shipPreviewData = shipPreview.GetComponent<ShipPreviewData>();
				if (shipPreviewData != null)
				{
					shipPreviewData.PlayerId = playerId;
				}

				Animator animator = shipPreview.GetComponentInChildren<Animator>();
				if (animator != null)
				{
					// Plays the join animation on layer 0 from its start, even if the slot was
					// last used mid-animation.
					animator.Play("PlayerJoin", 0, 0.0f);
				}

				SoundPlayer.Play("Sfx/Watersplash", shipPreview);

				GameObject splash = PoolObject.Singleton().GetShipSplashPrefabAndActivate(); 
				if (splash)
				{
					splash.transform.position = shipPreview.transform.position;
				}

				if (_idleWaveSpawner)
				{
					_idleWaveSpawner.AddBoatToIdleWave(shipPreview);
				}

			}
		}

		public void RemoveShipPreviewFromMainMenu(string playerId)
		{
			_lastPacketGotAt = DateTime.UtcNow;

			// The loop has no break, so every active preview carrying this player id is removed.
			for (int i = 0; i < _playerShipList.transform.childCount; i++)
			{
					if ((_playerShipList.transform.GetChild(i).gameObject.activeSelf)
							&& (_playerShipList.transform.GetChild(i).gameObject.GetComponent<ShipPreviewData>().PlayerId.Equals(playerId)))
					{
						GameObject explosion = PoolObject.Singleton().GetExplosionPrefabAndActivate();
						if (explosion)
						{
							explosion.transform.position = _playerShipList.transform.GetChild(i).position;
							SoundPlayer.Play("Sfx/Explosion", explosion);
						}

						if (_idleWaveSpawner)
						{
							_idleWaveSpawner.RemoveBoatToIdleWave(_playerShipList.transform.GetChild(i).gameObject);
						}

						// Deactivating the child returns it to the pool of free slots.
						_playerShipList.transform.GetChild(i).gameObject.SetActive(false);
					}

			}
		}
	}
}
