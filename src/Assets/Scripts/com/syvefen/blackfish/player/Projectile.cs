/*
 * Moves a pooled projectile in a straight line each frame, gives it the mesh, trail and vertical
 * motion of its ammo type, and retires it when it times out or hits something. Awake fills a
 * static table of trail prefabs once for all instances and caches the first child as the mesh
 * container that every visual change acts on. SetAmmoType has to run before
 * AddTrailAndSetProjectileMesh, because the mesh lookup and the SpinTrail choice both read
 * _ammoType. Update turns SecondsLived into milliseconds to choose between expiry, bounce and
 * forward motion. Retiring deactivates the object and parks it far below the scene instead of
 * destroying it.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.player
{
    public class Projectile : MonoBehaviour
    {
        /// <summary>
        /// Units per second; MoveForward scales this by the frame time.
        /// </summary>
        public const float ProjectileSpeed = 12f;
        /// <summary>
        /// In milliseconds, compared with lifetimeInMs in Update; past the world edge Update uses
        /// 3600 instead.
        /// </summary>
        public const int ProjectileLifetime = 1800;
        /// <summary>
        /// Length of one bounce arc in milliseconds, used as the modulus in Update.
        /// </summary>
        private const int BounceTime = 450;

        /// <summary>
        /// Set before the loads so only the first Awake of any projectile fills the shared table.
        /// </summary>
        private static bool _loadedTrailPrefabs = false;
        /// <summary>
        /// Keyed 1 to 10 by trail type; AddTrailAndSetProjectileMesh indexes it directly, so any
        /// other key throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, GameObject> _ammoTrails;

        // Owning player
        public int OwnerIdentity;
        /// <summary>
        /// Passed with OwnerIdentity and ProjectileId to Ship.Damage when a ship is hit.
        /// </summary>
        public int OwnerLifeId;
        public int ProjectileId;

        // What we find, based on this
        private int _ammoType;

        // For rotation
        public Vector3 TargetingDirection = Vector3.forward;
        /// <summary>
        /// Accumulated from Time.deltaTime in Update.
        /// </summary>
        public float SecondsLived = 0f;
        private GameObject _meshContainer;
        /// <summary>
        /// Only used to switch gravity on once the projectile is past the world edge.
        /// </summary>
        private Rigidbody _fallOffTheWorldBody;

        // For matching up mesh to ammo color
        private MeshFilter _meshFilter;

        public void Awake()
        {
            if (!_loadedTrailPrefabs)
            {
                _loadedTrailPrefabs = true;
                _ammoTrails = new Dictionary<int, GameObject>
                {
                    { 1, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 1") as GameObject },
                    { 2, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 2") as GameObject },
                    { 3, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 3") as GameObject },
                    { 4, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 4") as GameObject },
                    { 5, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 5") as GameObject },
                    { 6, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 6") as GameObject },
                    { 7, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 7") as GameObject },
                    { 8, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 8") as GameObject },
                    { 9, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 9") as GameObject },
                    { 10, Resources.Load("Prefabs/Ingame/Actors/Trails/Trail 10") as GameObject },
                };
            }
            
            _fallOffTheWorldBody = gameObject.GetComponent<Rigidbody>();

            // The mesh sits on the first child so that rotation, mesh swaps and the bounce offset
            // change only the visuals, while the root's transform keeps the movement.
            _meshContainer = transform.GetChild(0).gameObject;
            _meshFilter = _meshContainer.GetComponent<MeshFilter>();
            if (_meshFilter == null)
            {
                Debug.Log("Could not find ammo mesh filter, while loading ship mesh: " + _ammoType);
            }
        }

        /// <summary>
        /// Only the mesh child is turned; the root is left as it is, so MoveForward's local-space
        /// translation is not changed by this.
        /// </summary>
        public void SetMeshRotation()
        {
            var meshContainerForwardVector = TargetingDirection;
            _meshContainer.transform.rotation = Quaternion.LookRotation(meshContainerForwardVector);
        }

        public void SetAmmoType(int ammoType)
        {
            _ammoType = ammoType;
        }

        /// <summary>
        /// The trail is created at the origin and then parented under the child named "Sphere" with
        /// zero local position and unit scale, so it follows the projectile from the first frame.
        /// </summary>
        public void AddTrailAndSetProjectileMesh(int trailType)
        {
            // Find mesh in catalog
            _meshFilter.mesh = StoreConfig.Singleton().GetMeshForProjectileId(_ammoType);

            // Find trail in catalog
            var trail = Instantiate(_ammoTrails[trailType], Vector3.zero, _meshContainer.transform.rotation) as GameObject;
            if (trail == null)
            {
                Debug.LogError("Could not instantiate trail type " + trailType);
                return;
            }

            // Move trail to projectile
            trail.transform.SetParent(transform.Find("Sphere"));
            trail.transform.localPosition = Vector3.zero;
            trail.transform.localScale = Vector3.one;
            // The world rotation is copied again after parenting so the trail faces the same way
            // as the mesh.
            trail.transform.rotation = _meshContainer.transform.rotation;

            // A missing SpinTrail is added; an existing one from an earlier use of this pooled
            // object is given this ammo's mode too.
            if (_ammoType == (int)ProjectileType.TypeCounterclockwise)
            {
                var spinTrail = _meshContainer.GetComponent<SpinTrail>();
                if (spinTrail == null)
                {
                    spinTrail = _meshContainer.AddComponent<SpinTrail>();
                }
                spinTrail.Mode = 1;
            }
            else if (_ammoType == (int)ProjectileType.TypeSpacific)
            {
                var spinTrail = _meshContainer.GetComponent<SpinTrail>();
                if (spinTrail == null)
                {
                    spinTrail = _meshContainer.AddComponent<SpinTrail>();
                }
                spinTrail.Mode = 2;
            }
            else
            {
                // Ammo types without a spin lose any SpinTrail left on the mesh container.
                var spinTrail = _meshContainer.GetComponent<SpinTrail>();
                if (spinTrail != null)
                {
                    Destroy(spinTrail);
                }
            }
        }

        private bool OutsideTheEdgeOfTheWorld()
        {
            // The world is treated as a sphere of radius Ship.EDGE_OF_THE_WORLD around the origin.
            return Vector3.Distance(transform.position, Vector3.zero) > Ship.EDGE_OF_THE_WORLD;
        }

        private void PlayTimeoutAnimation()
        {
            // No splash is shown once the projectile has left the world.
            if (OutsideTheEdgeOfTheWorld())
            {
                return;
            }

            var splash = PoolObject.Singleton().GetSplashPrefabAndActivate();
            // Unity's object truth test is false for null or destroyed objects, so nothing is
            // placed when the pool hands back none.
            if (splash)
            {
                splash.transform.position = transform.position;
                SoundPlayer.Play("Sfx/Watersplash", splash);
            }
        }

        /// <summary>
        /// Static so any caller can play an explosion at a world position; nothing is spawned when
        /// that point projects outside the screen rectangle.
        /// </summary>
        public static void PlayExposionAnimation(Vector3 position)
        {
            var pointOnScreen = Camera.main.WorldToScreenPoint(position);
            if (pointOnScreen.x < 0 || pointOnScreen.x > Screen.width || pointOnScreen.y < 0 || pointOnScreen.y > Screen.height)
            {
                return;
            }

            var explosion = PoolObject.Singleton().GetExplosionPrefabAndActivate();
            if (explosion)
            {
                explosion.transform.position = position;

                // Play explosion sound
                SoundPlayer.Play("Sfx/Explosion", explosion);
            }
        }
    
        public void Update()
        {
            SecondsLived += Time.deltaTime;

            // For example, 0.95 seconds gives 950 ms.
            var lifetimeInMs = (int)(SecondsLived * 1000);
            var edgeOfTheWorld = OutsideTheEdgeOfTheWorld();
            // Past the edge the limit doubles to 3600 ms, so gravity has longer to pull the
            // projectile down before it is retired.
            var maxLifetime = edgeOfTheWorld ? 3600 : ProjectileLifetime;

            // A strict comparison, so at exactly 1800 ms the projectile still lives for that
            // frame.
            if (lifetimeInMs > maxLifetime)
            {
                PlayTimeoutAnimation();
                DetachTailAndDestroy();
                return;
            }
            
            if (edgeOfTheWorld)
            {
                _fallOffTheWorldBody.useGravity = true;
            }
            else if (_ammoType == (int)ProjectileType.TypeBounce || _ammoType == (int)ProjectileType.TypeHomingBounce)
            {
                // The height goes from 0 up to 1 and back every 450 ms; at 1000 ms, 1000 % 450 =
                // 100, 100 / 450 ≈ 0.222, and sin(0.222π) ≈ 0.64.
                var percent = lifetimeInMs % BounceTime / (float)BounceTime;

                var projectilePosition = _meshContainer.transform.localPosition;
                projectilePosition.y = Mathf.Sin(percent * Mathf.PI);
                _meshContainer.transform.localPosition = projectilePosition;
            }
            else if (_ammoType == (int)ProjectileType.TypeSpacific)
            {
                var projectilePosition = _meshContainer.transform.localPosition;
                // Holds the mesh at a fixed small drop instead of bouncing.
                projectilePosition.y = -0.04f;
                _meshContainer.transform.localPosition = projectilePosition;
            }
            // Runs on every frame that did not expire, including past the edge, where gravity acts
            // on the rigidbody as well.
            MoveForward(Time.deltaTime);
        }

        public void MoveForward(float deltaTime)
        {
            // Transform.Translate works in local space by default, so TargetingDirection is taken
            // relative to the projectile's own rotation.
            transform.Translate(TargetingDirection * deltaTime * ProjectileSpeed);
        }

        /// <summary>
        /// When a ship is hit, it takes 1 damage, but the projectile is removed only if that ship
        /// died and is locally controlled; a hit on any other collider explodes and removes it.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.GetComponent<Ship>() != null)
            {
                var ship = other.gameObject.GetComponent<Ship>();
                // The owner's own ship lets its shots pass through.
                if (OwnerIdentity == ship.ShipClient.Id)
                {
                    return;
                }

                // The flag returned by Damage decides whether the projectile ends here.
                var shipHasDied = ship.Damage(1, OwnerIdentity, TargetingDirection.normalized, OwnerLifeId, ProjectileId);
                if (shipHasDied && ship.LocallyControlled)
                {
                    PlayExposionAnimation(transform.position);
                    DetachTailAndDestroy();
                    return;
                }

                if (ship.Respawning())
                {
                    return;
                }
            }
            else
            {
                PlayExposionAnimation(transform.position);
                DetachTailAndDestroy();
            }
        }

        public void DetachTailAndDestroy()
        {
            // The trail is unparented first so it is not hidden together with the deactivated
            // projectile.
            var trailRenderer = GetComponentInChildren<TrailRenderer>();
            if (trailRenderer != null)
            {
                trailRenderer.transform.SetParent(null);
            }

            // The object is deactivated rather than destroyed so the pool can hand it out again.
            gameObject.SetActive(false);

            // Move it outside the visible width/height of the screen
            transform.position = new Vector3(0f, -1000f, 0f);
        }
    }
}
