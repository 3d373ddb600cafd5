/*
 * Moves a pooled object along a looping chain of waypoint transforms at a fixed speed. Each frame
 * its position comes from the wall-clock time since spawnedAt rather than from frame deltas, so
 * instances given the same start node, direction and spawn time sit at the same spot. Init must
 * run before anything moves; until then only the scene and lifetime checks in Update apply.
 * Kraken-arm movers also damage ships they touch and keep their child particle foam turned to
 * their heading.
 */
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.utils;
using System;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.player {

	public class MoveOnPath : MonoBehaviour {

		public float ForwardSpeedPerSecond = 3;

		public int LifeTime;

		public string PlayerWhoSummoned = string.Empty;

		public bool _spawnKrakenArm;

		/// <summary>
		/// Base particle start rotations in degrees, one per child particle system. The array is
		/// shared by all instances and overwritten in Awake from a kraken arm's own particle
		/// systems.
		/// </summary>
		private static float[] _krakenFoamRotations = new float[]{ 3.117f, 69.98366f, 133.4115f, -152.2195f, -97.63739f, -57.62878f };

		private Transform[] _pointsToMoveBetween;

		private int _startNode;

		private int _direction;

		private bool _started;

		private Quaternion _lastRotation;

		private ParticleSystem[] _krakenFoam;

		private DateTime _spawnedAt;

		public void Awake() {
			if (_spawnKrakenArm) {
				_krakenFoam = GetComponentsInChildren<ParticleSystem>();
				if (_krakenFoam != null && _krakenFoam.Length>0) {
					for (int i = 0; i<_krakenFoam.Length; i++) {
						// startRotation is in radians, so the stored base is converted to degrees
						// to match the yaw added later in ResetParticleSystemRotations.
						_krakenFoamRotations[i] = _krakenFoam[i].startRotation * Mathf.Rad2Deg;
					}
				}
			}
		}

		/// <summary>
		/// Lifetime is in milliseconds and is measured from spawnedAt, which is also the zero point
		/// for the distance along the path.
		/// </summary>
		public void Init(int startNode, int direction, int lifetime, DateTime spawnedAt, Transform[] pointsToMoveBetween) {
			_startNode = startNode;
			_direction = direction;
			_spawnedAt = spawnedAt;
			_started = true;
			LifeTime = lifetime;
			_pointsToMoveBetween = pointsToMoveBetween;
		}

		private void ResetParticleSystemRotations() {
			if (_krakenFoam != null && _krakenFoam.Length>0) {
				for (int i = 0; i<_krakenFoam.Length; i++) {
					// Adds the object's current yaw to the base angle and converts back to
					// radians; a base of 90 with a yaw of 30 gives 120 degrees, about 2.094
					// radians.
					_krakenFoam[i].startRotation = (_krakenFoamRotations[i] + transform.rotation.eulerAngles.y)*Mathf.Deg2Rad;
				}
			}
		}

		public void Update() {
			if (Application.loadedLevel != ApplicationConfig.INGAME_SCENE) {
				gameObject.SetActive(false);
				PlayerWhoSummoned = string.Empty;
				return;
			}

			if ((DateTime.UtcNow - _spawnedAt).TotalMilliseconds > LifeTime) {
				Camera[] cameras = GetComponentsInChildren<Camera>(true);
				for (int i = 0; i < cameras.Length; i++) {
					// Child cameras are unparented first so they are not deactivated along with
					// this object.
					cameras[i].transform.SetParent(null);
				}

				gameObject.SetActive(false);
				PlayerWhoSummoned = string.Empty;
			}

			if (!_started) {
				return;
			}

			float timePassed = (float)(DateTime.UtcNow - _spawnedAt).TotalSeconds;
			// Distance is recomputed from the total elapsed time every frame; a speed of 3 for 2
			// seconds gives 6 units from the start node.
			float distanceTravelled = timePassed * ForwardSpeedPerSecond;
			getNodePosition(_startNode, distanceTravelled);
		}

		public void OnTriggerEnter(Collider other) {
			// Only kraken-arm movers react to ships. A pooled arm is placed 1.6 units below the
			// ship and its attack animation is restarted, and the ship takes 3 damage tagged as a
			// kraken hit even when the pool returns nothing.
			if (other.gameObject.GetComponent<Ship>() != null && _spawnKrakenArm) {
				Ship ship = other.gameObject.GetComponent<Ship>();
				GameObject prefab
					= PoolObject.Singleton().GetKrakenArmPrefabAndActivate();
				if (prefab) {
					prefab.GetComponent<Animator>().Play("ArmAttack", 0, 0.0f);
					prefab.transform.position 
						= other.gameObject.transform.position + new Vector3(0, -1.6f, 0);
				}

				ship.Damage(3, Ship.ID_KRAKEN, Vector3.zero, 0, 0);
			}
		}

		public void Shoot(int randomSeed, Vector3 startPosition, Vector3 direction) {
			int numberOfCannons = 3;
			UnityEngine.Random.seed = randomSeed;
			// Reseeding Unity's global generator makes the same seed yield the same three angles,
			// each within (3 - 1) * 5 = ±10 degrees of the flattened direction.
			float yawRange = (numberOfCannons - 1) * 5f;
			for (int i = 0; i < numberOfCannons; i++) {
				float spreadAngle = UnityEngine.Random.Range(-yawRange, yawRange);

				GameObject projectileObject = PoolObject.Singleton().GetEnemyProjectilePrefabAndActivate();
				projectileObject.transform.position = startPosition;
				projectileObject.transform.rotation = Quaternion.identity;
				Projectile projectile = projectileObject.GetComponent<Projectile>();
				Rigidbody rigidBody = projectile.GetComponent<Rigidbody>();
				rigidBody.useGravity = false;
				rigidBody.velocity = Vector3.zero;
				rigidBody.angularVelocity = Vector3.zero;

				direction.y = 0;
				projectile.TargetingDirection = Quaternion.AngleAxis(spreadAngle, Vector3.up) * direction.normalized;
				projectile.SetMeshRotation();
				projectile.OwnerIdentity = Ship.ID_GHOST_SHIP;
				projectile.OwnerLifeId = 0;

				projectile.SetAmmoType((int)ProjectileType.TypeHomingBounce);
				projectile.AddTrailAndSetProjectileMesh(6);
				projectile.SecondsLived = 0;
			}
		}

		/// <summary>
		/// Walks the segments from startNode in _direction, summing their lengths until the total
		/// reaches distanceTravelled, then interpolates inside that segment and turns the object
		/// toward the new point. The total starts at -1. For example, with 4-unit segments and a
		/// distance of 6, the first segment ends at 3, so the walk advances; the second ends at 7,
		/// so t = (7 - 3 - (6 - 3)) / 4 = 0.25, and the position becomes 0.25 of from plus 0.75 of
		/// to.
		/// </summary>
		public void getNodePosition(int startNode, float distanceTravelled) {
			if (_pointsToMoveBetween == null || startNode < 0 || startNode >= _pointsToMoveBetween.Length) {
				return;
			}
			float distFromStart = -1.0f;
			float distFromDestination = 0.0f;
			float dist = 0;
			int wentPassDestinationCount = 0;
			Transform from = null;
			Transform to = null;

			while (distFromStart < distanceTravelled) {
				from = _pointsToMoveBetween[startNode];
				to = getNextNode(startNode);
				if (from == null || to == null) {
					return;
				}
				dist = distance(from.position.x, from.position.y, from.position.z,
						to.position.x, to.position.y, to.position.z);

				if (distFromStart + dist >= distanceTravelled) {
					distFromDestination = distFromStart;
					wentPassDestinationCount++;
				} else {
					// Wrapping skips index 0: moving forward past the end returns to 1, and moving
					// backward below 1 jumps to the last index, so node 0 is used only as a
					// starting point.
					startNode = startNode + _direction;
					if (_direction > 0) {
						if (startNode >= _pointsToMoveBetween.Length) {
							startNode = 1;
						}
					} else {
						if (startNode < 1) {
							startNode = _pointsToMoveBetween.Length-1;
						}
					}
				}
				distFromStart = distFromStart + dist;
			}

			if (dist <= 0) {
				return;
			}
			float t = 0.0f;
			if (wentPassDestinationCount <= 0) {
				t = distanceTravelled / dist;
			} else {
				t = ( distFromStart - distFromDestination - (distanceTravelled-distFromDestination) ) / dist;
			}

			float newX = t * from.position.x + (1.0f - t) * to.position.x;
			float newY = t * from.position.y + (1.0f - t) * to.position.y;
			float newZ = t * from.position.z + (1.0f - t) * to.position.z;

			Vector3 newPosition = new Vector3(newX, newY, newZ);
			Quaternion newRotation = Quaternion.LookRotation(newPosition - transform.position);
			if (!transform.rotation.Equals(newRotation)) {
				transform.rotation = newRotation;
				if (_spawnKrakenArm) {
					ResetParticleSystemRotations();
				}
			}

			transform.position = newPosition;
		}

		/// <summary>
		/// Uses the same wrap rules as the walk in getNodePosition: index 1 follows the last index,
		/// and the last index comes before index 1.
		/// </summary>
		private Transform getNextNode(int nodeIndex) {
			if (_direction > 0) {
				if ((nodeIndex + 1) >= _pointsToMoveBetween.Length) {
					return _pointsToMoveBetween[1];
				}	else {
					return _pointsToMoveBetween[nodeIndex + 1];
				}
			} else {
				if ((nodeIndex - 1) < 1) {
					return _pointsToMoveBetween[_pointsToMoveBetween.Length-1];
				} else {
					return _pointsToMoveBetween[nodeIndex - 1];	
				}
			}
		}

		public int getRandomStartNode(int levelId) {
			return UnityEngine.Random.Range(0, _pointsToMoveBetween.Length);
		}
	
		private static float distance(float x1, float y1, float z1, float x2, float y2, float z2) {
			float dx = x1 - x2;
			float dy = y1 - y2;
			float dz = z1 - z2;
			return Mathf.Sqrt(dx*dx + dy*dy + dz*dz);
		}
	}
}
