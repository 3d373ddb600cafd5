/*
 * Turns the local player's single-touch input into ship turns, barrel rolls and charged cannon
 * salvos, and draws the aiming cone and the cannon charge markers. CheckIfShipShouldTurn runs
 * CheckInput, which moves through tap, drag-to-aim and release states held in fields such as
 * startedAim, aimStartAt and killedWhileAiming. LateUpdate reads the same fields each frame to
 * show the charge. A release fires through ShootPlayerProjectile into Ship.Shoot and the shoot
 * callback. Salvo kills and the kill streak choose announcement texts that go out through
 * SetAnnouncementText.
 */
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Fabric;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Client = Assets.Scripts.com.syvefen.blackfish.network.gameserver.Client;

namespace Assets.Scripts.com.syvefen.blackfish.player {
	/// <summary>
	/// Per-shot record keyed by projectile id in Player: the kills scored by that salvo and the
	/// shooting direction in degrees, which is used to detect blind shots.
	/// </summary>
	public class ProjectileSalvo {
		public int Kills;
		public float ShootingDirection;
	}

	public class Player : MonoBehaviour {
		public Client PlayerClient;

		public static GameObject otherProjectilePrefab = null;

		private static readonly Plane touchPlane = new Plane(Vector3.up, 0);

		/// <summary>
		/// True when the aim comes from dragging anywhere on screen, so the direction is taken from
		/// the drag vector instead of a ground point.
		/// </summary>
		private bool aimingFromAnywhere = false;
	
		public Ship Ship;
		private Vector3 startTouchPosition;
		private Vector3 currentTouchPosition;
		private DateTime aimStartAt = DateTime.MinValue;
		private Camera _aimCamera;

		private Action<Vector3, float, int> UpdateCallback;
		private Action<Vector3, Vector3, int, int> ShootCallback;
		private Action<Vector3> StartedAiming;
		private Action<Vector3> StoppedAiming;
		private Action GameOverCallback;
		public Action<string> SetAnnouncementText;

		private int _killStreak;

		private DateTime _triedToShootAt;

		private Dictionary<int, ProjectileSalvo> _playerSalvoes = new Dictionary<int, ProjectileSalvo>();

		private DateTime _lastTriedShot;

		private bool startedAim = false;
	
		/// <summary>
		/// Set when the ship dies or respawns while a touch is held. Input is then ignored until
		/// that touch is released, so the held finger cannot start a new aim.
		/// </summary>
		public bool killedWhileAiming = false;
	
		private Vector3 worldTouchPosition;

		private Vector3 aimDirection;

		public float shootAngleToSnapBackFrom;

		private SpriteRenderer _firingCone;

		public CanvasGroup AimHelperGroup;

		public Image Dragger;

		public List<Image> CannonUiMarkers;

		public List<DateTime> CannonUiLastTriggered;

		/// <summary>
		/// Ten cone sprites, one per projectile count, shared by all players; index n shows n + 1
		/// projectiles.
		/// </summary>
		private static Sprite[] firingConesReferences = new Sprite[10];
		private int lastFiringConePlayedSoundTick;

		private Sprite _cannonAvailableSprite;
		private Sprite _cannonChargedSprite;

		private LineRenderer aimRenderer;

		private Animator _aimAnimator;

		private static InitialiseParameters _aimTickChargeFabricInitialiser = new InitialiseParameters();

		public PlayerCamera PlayerCamera;

		public void Awake() {
			int maxNumberOfAimingCones = 10;
			CannonUiLastTriggered = new List<DateTime>();
			// The loop runs i = 1 to 10, and the prefix pads single digits, so the sprite names
			// end 01 to 09 and then 10, stored at indices 0 to 9. Each pass also adds one
			// last-triggered time for a cannon marker.
			for (int i = 1; i < maxNumberOfAimingCones + 1; i++) {
				string firingConePath = i < 10 ? "Images/UI/Ingame/ctrl_aim_cone_0" : "Images/UI/Ingame/ctrl_aim_cone_";
				firingConesReferences[i - 1] = Resources.Load<Sprite>(firingConePath + i);
				CannonUiLastTriggered.Add(DateTime.MinValue);
			}

			aimRenderer = gameObject.AddComponent<LineRenderer>();
			aimRenderer.SetVertexCount(2);
			aimRenderer.SetWidth(0.4f, 0.2f);
			aimRenderer.SetColors(Color.red, Color.red);
			
			Ship = GetComponent<Ship>();
			_aimCamera = Camera.main;
			// At this point PlayerCamera still holds the value set on the component; it is
			// replaced with the main camera's PlayerCamera further down.
			_aimCamera.transform.localRotation = Quaternion.LookRotation(transform.position + PlayerCamera.lookAtOffset - _aimCamera.transform.position, Vector3.up);
			// Index 1 takes the second Animator found on this object and its children. The firing
			// cone below likewise takes the second SpriteRenderer.
			_aimAnimator = GetComponentsInChildren<Animator>()[1];

			_firingCone = GetComponentsInChildren<SpriteRenderer>()[1];
			_firingCone.transform.localScale = new Vector3(1.5f, 1.5f);
			_firingCone.sprite = firingConesReferences[0];
			_firingCone.enabled = false;

			PlayerCamera = Camera.main.GetComponent<PlayerCamera>();
			_cannonAvailableSprite = Resources.Load<Sprite>("Images/UI/Ingame/msc_bullet_2");
			_cannonChargedSprite = Resources.Load<Sprite>("Images/UI/Ingame/msc_bullet_1");
		}

		public void Start() {
		}

		public int GetPlayerHearts() {
			return Ship.Hearts;
		}

		public int GetPlayerFinishingPosition() {
			return -1;
		}

		public int GetPlayerCoins() {
			return -1;
		}

		/// <summary>
		/// Milliseconds since the aim started, capped at the full charge time, which grows by a
		/// fixed step for each extra cannon.
		/// </summary>
		private int GetAimChargeTime() {
			int totalAimTime = Assets.Scripts.com.syvefen.blackfish.player.Ship.SHIP_AIM_CHARGE_TIME_MS
				+ Ship.ExtraCannons * Assets.Scripts.com.syvefen.blackfish.player.Ship.SHIP_AIM_EXTRA_CHARGE_TIME_PER_CANNON_MS;
			int chargeTime = (int)(DateTime.UtcNow - aimStartAt).TotalMilliseconds;
			if (chargeTime > totalAimTime) {
				chargeTime = totalAimTime;
			}
			return chargeTime;
		}

		public float GetAimChargePercent() {
			int totalAimTime = Assets.Scripts.com.syvefen.blackfish.player.Ship.SHIP_AIM_CHARGE_TIME_MS
				+ Ship.ExtraCannons * Assets.Scripts.com.syvefen.blackfish.player.Ship.SHIP_AIM_EXTRA_CHARGE_TIME_PER_CANNON_MS;
			int chargeTime = (int)(DateTime.UtcNow - aimStartAt).TotalMilliseconds;
			if (chargeTime > totalAimTime) {
				chargeTime = totalAimTime;
			}
			return (float)chargeTime / (float)totalAimTime;
		}

		public int GetNumberOfCannons() {
			return 2 + Ship.ExtraCannons;
		}

		private void DisableCannonUIMarkers() {
			for (int i = 0; i < CannonUiMarkers.Count; i++) {
				CannonUiMarkers[i].enabled = false;
			}
		}

		/// <summary>
		/// Shows one marker per available cannon and hides the rest, uses the charged sprite for
		/// charged markers, and tints every marker red while the ship cannot shoot. A newly charged
		/// marker pulses for 200 ms with a scale of 2 + sin(pi * dt / 200), peaking at 3 when dt is
		/// 100 ms. justGotNewCharge needs numberCharged to be at least 1, because it writes slot
		/// numberCharged - 1.
		/// </summary>
		private void UpdateCannonUiMarkers(int numberCharged,
			bool justGotNewCharge, bool cooldownReady) {
			int totalNumberCannons = GetNumberOfCannons();
			DateTime now = DateTime.UtcNow;
			if (justGotNewCharge) {
				CannonUiLastTriggered[numberCharged - 1] = now;
			}
			for (int i = 0; i < CannonUiMarkers.Count; i++) {
				bool isHorizontalCannon = i < totalNumberCannons;
				bool isCharged = i < numberCharged;

				CannonUiMarkers[i].enabled = isHorizontalCannon;

				CannonUiMarkers[i].sprite = isCharged ? _cannonChargedSprite : _cannonAvailableSprite;

				CannonUiMarkers[i].color = cooldownReady ? Color.white : Color.red;

				if (isCharged) {
					double dt = (now - CannonUiLastTriggered[i]).TotalMilliseconds;
					if (dt > 200d) {
						CannonUiMarkers[i].transform.localScale = Vector3.one * 2f;
					} else {
						float inPi = Mathf.PI * ((float)dt / 200f);
						float sizeChange = Mathf.Sin(inPi);
						CannonUiMarkers[i].transform.localScale = Vector3.one * 2f + Vector3.one * sizeChange;
					}

				} else {
					CannonUiMarkers[i].transform.localScale = Vector3.one * 2f;
				}
			}
		}

		/// <summary>
		/// Splits the charge window evenly over the cannons and gives one projectile at zero
		/// charge. With 1 extra cannon there are 3 cannons and a 600 ms window, so 200 ms each; a
		/// 450 ms charge gives 450 / 200 + 1 = 3. The result is clamped between 1 and the cannon
		/// count.
		/// </summary>
		private int GetNumberOfProjectilesFromCharge(int chargeTime) {
			int totalNumberCannons = GetNumberOfCannons();
			int totalAimTime = 500 + Ship.ExtraCannons * 100;
			int timePerCannon = totalAimTime / totalNumberCannons;
			int numberOfProjectiles =  chargeTime /timePerCannon  + 1;
			if (numberOfProjectiles <= 0) {
				numberOfProjectiles = 1;
			} else if (numberOfProjectiles > totalNumberCannons) {
				numberOfProjectiles = totalNumberCannons;
			}
			return numberOfProjectiles;
		}

		public void ShootPlayerProjectile(int numberOfCannons, int seed, Vector3 direction) {
			shootAngleToSnapBackFrom = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Vector3.up).eulerAngles.y;
			_lastTriedShot = DateTime.UtcNow;
			bool hasShot = Ship.Shoot(numberOfCannons, seed, transform.position, direction, 0, PlayerClient.LifeId, false);
			if (hasShot) {
				// Shake grows with the salvo size: 1 cannon gives a tiny shake, 2 or 3 a small
				// one, and 4 or more a large one. The shoot callback runs only when Ship.Shoot
				// reports a shot, gets the same seed and count, and must be set before the first
				// shot.
				if (numberOfCannons < 2) {
					PlayerCamera.TinyShake();
				} else if (numberOfCannons < 4) {
					PlayerCamera.SmallShake();
				} else {
					PlayerCamera.LargeShake();
				}
				ShootCallback(transform.position, direction.normalized, numberOfCannons, seed);
			}
		}

		public void SetPlayerSalvo(int projectileId, ProjectileSalvo salvo) {
			if (!_playerSalvoes.ContainsKey(projectileId)) {
				_playerSalvoes[projectileId] = salvo;
			} else {
				Debug.LogWarning("Duplicate projectile salvo " + projectileId + " " + salvo);
			}
		}

		/// <summary>
		/// Counts every kill but announces only at streaks of exactly 3, 5, 10, 15, 20 and 25, and
		/// only when the caller reports that no combo text was shown. Returns true only if a text
		/// was sent.
		/// </summary>
		public bool IncrementKillStreakAndShowAnnouncementText(bool didNotShowComboKillText){
			_killStreak++;
			if(didNotShowComboKillText){
				string killText = null;
				if(_killStreak == 25) killText = "WICKED SICK";
				else if(_killStreak == 20) killText = "GODLIKE";
				else if(_killStreak == 15) killText = "Unstoppable";
				else if(_killStreak == 10) killText = "Dominating";
				else if(_killStreak == 5) killText = "Rampage";
				else if(_killStreak == 3) killText = "Sinking Spree";

				if(SetAnnouncementText != null && killText != null){
					SetAnnouncementText(killText.ToUpper());
					return true;
				}
			}
			return false;
		}

		public void ResetKillStreak(){
			_killStreak = 0;
		}

		/// <summary>
		/// Adds a kill to the salvo and picks its text: Double for 2 kills, Triple for 3 and
		/// Monster for more. A single kill has no text unless the salvo's absolute direction is
		/// between 135 and 225 degrees, which adds the Blind Shot prefix. For example, one kill at
		/// 180 announces BLIND SHOT SINK!, and two kills at 90 announce DOUBLE SINK. Unknown ids
		/// are logged and return false.
		/// </summary>
		public bool AddPlayerSalvoKill(int projectileId) {
			if (_playerSalvoes.ContainsKey(projectileId)) {
				_playerSalvoes[projectileId].Kills++;
				int kills = _playerSalvoes[projectileId].Kills;
				string killText = null;
				if (kills == 2) killText = "Double Sink";
				else if (kills == 3) killText = "Triple Sink";
				else if(kills > 3) killText = "Monster Sink";

				float shootingDirectionInDegrees = Mathf.Abs(_playerSalvoes[projectileId].ShootingDirection);
				bool aimingSouthish = shootingDirectionInDegrees >= 135f && shootingDirectionInDegrees <= 225f;
				if(kills >= 1 && aimingSouthish) {
					if(killText == null){
						killText = "Sink";
					}
					killText = "Blind Shot " + killText + "!";
				}

				if(SetAnnouncementText != null && killText != null){
					SetAnnouncementText(killText.ToUpper());
					return true;
				}
			} else {
				Debug.LogWarning("Registrating kill for non-existing player salvo " + projectileId);
			}
			return false;
		}

		/// <summary>
		/// Drag mode reverses the screen drag so that pulling back aims forward, maps screen y onto
		/// world z and rotates by the ship's yaw. World mode points from the touched ground point
		/// toward the ship. Either way, the result is rebuilt from its yaw alone as a unit vector
		/// in the horizontal plane.
		/// </summary>
		private Vector3 GetClampedFiringDirectionNormalized() {
			Vector3 directionToTouch;
			if (aimingFromAnywhere) {
				directionToTouch = currentTouchPosition - startTouchPosition;
				directionToTouch.z = directionToTouch.y;
				directionToTouch *= -1;
				directionToTouch.y = 0;
				directionToTouch = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * directionToTouch;
			} else {
				directionToTouch = transform.position - worldTouchPosition;
				directionToTouch.y = 0;
			}
			directionToTouch = directionToTouch.normalized;

			float yRotDegrees = Quaternion.LookRotation(directionToTouch).eulerAngles.y;
			Vector3 flatDirection = Quaternion.AngleAxis(yRotDegrees, Vector3.up) * Vector3.forward;
			return flatDirection.normalized;
		}

		public void LateUpdate() {
			if (Time.timeScale <= 0) {
				aimRenderer.enabled = false;
				_firingCone.enabled = false;
				Dragger.enabled = false;
				DisableCannonUIMarkers();
				return;
			}

			aimRenderer.enabled = false;
			_firingCone.enabled = startedAim;
			if (startedAim) {
				// The count is zero-based here so it can serve directly as the cone sprite index
				// from 0 to 9; each further charge raises the tick pitch by 0.2, so the third
				// plays at 1.4.
				int numberOfProjectiles = GetNumberOfProjectilesFromCharge(GetAimChargeTime()) - 1;

				bool justGotNewCharge = numberOfProjectiles + 1 != lastFiringConePlayedSoundTick;
				if (justGotNewCharge) {
					lastFiringConePlayedSoundTick = numberOfProjectiles + 1;
					if (lastFiringConePlayedSoundTick == 1) {
						SoundPlayer.Play("UI/AimStartTick", gameObject);
					} else {
						_aimTickChargeFabricInitialiser._pitch.Value = 1.0f + (lastFiringConePlayedSoundTick - 1) * 0.2f;
						SoundPlayer.Play("UI/AimChargeTick", gameObject, _aimTickChargeFabricInitialiser);
					}
				}
				_firingCone.sprite = firingConesReferences[numberOfProjectiles];

				float yRotDegrees = Quaternion.LookRotation(GetClampedFiringDirectionNormalized()).eulerAngles.y;
				// The cone is a child, so the ship's own yaw is subtracted to leave the world aim
				// yaw; the 90 degree tilt about x lays the sprite flat.
				_firingCone.transform.localRotation = Quaternion.Euler(new Vector3(90, yRotDegrees - transform.rotation.eulerAngles.y));

				bool cooldownReady = Ship.CanShoot();
				_firingCone.color = cooldownReady ? Color.white : Color.red;
				Dragger.enabled = true;
				Dragger.color = cooldownReady ? Color.white : Color.red;

				UpdateCannonUiMarkers(numberOfProjectiles + 1, justGotNewCharge, cooldownReady);
			}
		}

		public void SetUpdateCallback(Action<Vector3, float, int> UpdateCallback) {
			this.UpdateCallback = UpdateCallback;
		}

		public void SetShootCallback(Action<Vector3, Vector3, int, int> ShootCallback) {
			this.ShootCallback = ShootCallback;
		}

		public void SetAimingCallbacks(Action<Vector3> StartedAiming, Action<Vector3> StoppedAiming) {
			this.StartedAiming = StartedAiming;
			this.StoppedAiming = StoppedAiming;
		}

		public void CheckIfShipShouldTurn() {
			bool sendTurnUpdate;
			CheckInput(out sendTurnUpdate);
			if (sendTurnUpdate && UpdateCallback != null) {
				SoundPlayer.Play("Sfx/Turn", gameObject);
				UpdateCallback(transform.position, transform.rotation.eulerAngles.y, Ship.GetTurnCounter());
			}
		}

		/// <summary>
		/// Divides dx by the tangent of 75 degrees carrying the sign of dx, so both signs give the
		/// same positive result: a dx of 1 or -1 gives about 0.268.
		/// </summary>
		public float HighestYWithStartTouchCone(float dx) {
			float dy = dx / Mathf.Tan(Mathf.Sign(dx) * 75 * Mathf.Deg2Rad);

			return dy;
		}

		public float GetCameraYRotation() {
			return transform.rotation.eulerAngles.y;
		}

		public float MillisecondsSinceLastTriedShot() {
			return (float)(DateTime.UtcNow - _lastTriedShot).TotalMilliseconds;
		}

		public bool IsAiming() {
			return startedAim;
		}

		private void SetShipIsAiming(bool isAiming) {
			if (isAiming) {
				if (StartedAiming != null) StartedAiming(transform.position);
			}
			else {
				if (StoppedAiming != null) {
					StoppedAiming(transform.position);
					float animationFactor = 1 - _aimAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
					if (animationFactor < 0) {
						animationFactor = 0;
					}
				}
			}
			Ship.setIsAiming(isAiming);
		}

		public float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up) {
			Vector3 perp = Vector3.Cross(fwd, targetDir);
			float dir = Vector3.Dot(perp, up);

			if (dir > 0.0) {
				return 1.0f;
			} else if (dir < 0.0f) {
				return -1.0f;
			} else {
				return 0.0f;
			}
		}

		/// <summary>
		/// Handles one frame of input. While paused, input passes only if an onboarding callback is
		/// set and the onboarding state is at most 10. A touch start records the start point,
		/// holding and dragging more than 5% of the screen starts drag aiming, and a release either
		/// fires the charged salvo or, for a short tap, turns or barrel-rolls. sendTurnUpdate
		/// becomes true only from a tap turn.
		/// </summary>
		private void CheckInput(out bool sendTurnUpdate) {
			sendTurnUpdate = false;
			if (Time.timeScale <= 0 && Ship.OnNewOnboardingState == null) {
				return;
			}
			if (Time.timeScale <= 0 && Ship.OnboardingState > 10) {
				return;
			}
			if (!SingleTouchInput.hasInput()) {
				return;
			}

			// While the ship respawns, a held touch sets killedWhileAiming, so that touch cannot
			// aim once the ship is back.
			if (Ship.Respawning()) {
				if (SingleTouchInput.hasValidStopInput()) {
					killedWhileAiming = false;
				} else {
					killedWhileAiming = true;
				}
				return;
			}

			if (killedWhileAiming) {
				if (SingleTouchInput.hasValidStopInput()) {
					killedWhileAiming = false;
				}
				return;
			}

			Vector3 touchPosition = SingleTouchInput.getInputPosition();
			currentTouchPosition = touchPosition;
			if (SingleTouchInput.hasValidStartInput()) {
				startTouchPosition = touchPosition;
				aimingFromAnywhere = false;
			} else {
				if (SingleTouchInput.hasValidHoldInput()) {
					if (startedAim) {
						if (aimingFromAnywhere) {
						} else {
							Ray ray = _aimCamera.ScreenPointToRay(touchPosition);
							float distance;
							if (touchPlane.Raycast(ray, out distance)) {
								worldTouchPosition = ray.GetPoint(distance);
							}
						}
					} else {
						// Distance is measured in screen fractions per axis; moving 100 px on a
						// 1000 px wide screen gives 0.1, which is above the 0.05 threshold.
						bool movedLittle = GetDragScreenPercentageDistance(touchPosition) <= 0.05f;
						// Onboarding states 1 to 11, except 10, never start aiming here, however
						// far the touch moves.
						bool isOnboardingAiming = Ship.OnboardingState > 0 && Ship.OnboardingState != 10 && Ship.OnboardingState < 12;
						if (isOnboardingAiming) {
							movedLittle = true;
						} else if (!movedLittle) {
							aimingFromAnywhere = true;
							startedAim = true;
							lastFiringConePlayedSoundTick = 0;
							SetShipIsAiming(true);
							aimStartAt = DateTime.UtcNow;
							AimHelperGroup.alpha = 1f;

							bool cooldownReady = Ship.CanShoot();

							Dragger.transform.position = startTouchPosition;
							Dragger.color = cooldownReady ? Color.white : Color.red;
							UpdateCannonUiMarkers(0, false, cooldownReady);
						}
					}

				} else {
					if (SingleTouchInput.hasValidStopInput()) {
						if (startedAim) {
							int numberOfProjectiles = GetNumberOfProjectilesFromCharge(GetAimChargeTime());
							if (aimingFromAnywhere) {
							} else {
								Ray ray = _aimCamera.ScreenPointToRay(Input.mousePosition);
								float distance;
								if (touchPlane.Raycast(ray, out distance)) {
									worldTouchPosition = ray.GetPoint(distance);
								}
							}
							int seed = UnityEngine.Random.Range(0, 10000);
							ShootPlayerProjectile(numberOfProjectiles, seed, GetClampedFiringDirectionNormalized());
							startedAim = false;
							SetShipIsAiming(false);
							aimingFromAnywhere = false;
							AimHelperGroup.alpha = 0f;
						} else {
							bool movedLittle = GetDragScreenPercentageDistance(touchPosition) <= 0.05f;
							if (movedLittle) {
								// Screen y starts at the bottom, so taps in the lowest 20% of the
								// screen turn, and higher taps barrel-roll.
								float barrelTapY = 0.2f;

								// During onboarding states 1 to 11, only the step's expected
								// gesture counts, and it advances the phase: a low left turn in
								// state 2, a low right turn in state 4 or 5, and a high left
								// barrel roll in state 7.
								if (Ship.OnboardingState > 0
									&& Ship.OnboardingState < 12) {
									if (Ship.OnboardingState == 2 && LeftTapZone(touchPosition)) {
										if (touchPosition.y < Screen.height * barrelTapY) {
											sendTurnUpdate = Ship.TurnLeft();
											SoundPlayer.Play("Sfx/Turn");
											Ship.MoveToNextOnboaringPhase();
										}
									} else if (
											(Ship.OnboardingState == 4 || Ship.OnboardingState == 5) && RightTapZone(touchPosition)) {
										if (touchPosition.y < Screen.height * barrelTapY) {
											sendTurnUpdate = Ship.TurnRight();
											SoundPlayer.Play("Sfx/Turn");
											Ship.MoveToNextOnboaringPhase();
										}
									} else if (Ship.OnboardingState == 7) {
										if (LeftTapZone(touchPosition) && touchPosition.y > Screen.height * barrelTapY) {
											Ship.StartBarrelRoll(false);
											Ship.MoveToNextOnboaringPhase();
										}
									}
								} else if (LeftTapZone(touchPosition)) {
									if (touchPosition.y < Screen.height * barrelTapY) {
										sendTurnUpdate = Ship.TurnLeft();
									} else {
										Ship.StartBarrelRoll(false);
									}
								} else if (RightTapZone(touchPosition)) {
									if (touchPosition.y < Screen.height * barrelTapY) {
										sendTurnUpdate = Ship.TurnRight();
									} else {
										Ship.StartBarrelRoll(true);
									}
								}
							}


						}
					}
				}
			}

		}

		private float GetDragScreenPercentageDistance(Vector3 inputPosition) {
			Vector3 distance = inputPosition - startTouchPosition;
			distance.x /= Screen.width;
			distance.y /= Screen.height;
			return distance.magnitude;
		}

		private float GetScreenPercentageDistance(Vector3 inputPosition) {
			Vector3 distance = inputPosition;
			distance.x /= Screen.width;
			distance.y /= Screen.height;
			return distance.magnitude;
		}

		private double _edgeAimAreaLeft = 0.50;
		private double _edgeAimAreaRight = 0.50;

		private bool LeftTapZone(Vector3 position) {
			// Both zones exclude the top 10% of the screen and split at half the width, so a tap
			// exactly on the middle counts for both and is handled as left.
			return position.y < Screen.height * 0.9 && position.x <= Screen.width * _edgeAimAreaLeft;
		}

		private bool RightTapZone(Vector3 position) {
			return position.y < Screen.height * 0.9 && position.x >= Screen.width * _edgeAimAreaRight;
		}

		private bool CannonZone(Vector3 position) {
			return false;
		}

		/// <summary>
		/// Cancels any aim in progress and sets killedWhileAiming, so the still-held touch cannot
		/// fire or start aiming until it is released.
		/// </summary>
		public void CheckIfAimingWhileKilled() {
			if (startedAim) {
				startedAim = false;
				SetShipIsAiming(false);
				aimingFromAnywhere = false;
				Dragger.enabled = false;
				DisableCannonUIMarkers();
				killedWhileAiming = true;
			}
		}
	}
}
