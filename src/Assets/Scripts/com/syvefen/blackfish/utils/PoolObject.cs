/*
 * Groups the children of a root object into lists by name, then hands out objects by kind. Init
 * fills the shared singleton's _pools and must run first, or every getter logs an error and
 * returns null. GetAndActivate serves all the named getters: it prunes destroyed entries, reuses
 * the first inactive object, and otherwise clones one and keeps the clone. GetProjectileForId only
 * reads the two projectile pools and never changes them.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.player;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    /// <summary>
    /// Reusable effects, projectiles and world events. Init takes the instantiated PooledObjects
    /// root: each child is one pooled object, and its name is its kind ("MyProjectile",
    /// "Explosion", ...). A getter activates an inactive object of that kind; when all are in use
    /// it copies one of them under the root. Users give an object back by deactivating it.
    /// </summary>
    public class PoolObject
    {
        private static PoolObject singletonInstance;

        private Transform _root;
        /// <summary>
        /// Holds every object of a kind, whether in use or free. Destroyed objects stay listed
        /// until the next GetAndActivate for that kind prunes them.
        /// </summary>
        private Dictionary<string, List<GameObject>> _pools = new Dictionary<string, List<GameObject>>();

        public static PoolObject Singleton()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new PoolObject();
            }
            return singletonInstance;
        }

        public void Init(GameObject pooledObjectsRoot)
        {
            _root = pooledObjectsRoot.transform;
            // Clearing lets a second Init, for example with the root of another scene, forget the
            // objects of the previous root instead of mixing them in.
            _pools.Clear();
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in _root)
            {
                children.Add(child.gameObject);
            }
            // Children with the same name share one list, so three children named "Explosion" make
            // a pool of three.
            foreach (GameObject child in children)
            {
                List<GameObject> pool;
                if (!_pools.TryGetValue(child.name, out pool))
                {
                    pool = new List<GameObject>();
                    _pools[child.name] = pool;
                }
                // Being inactive is what marks an object as free, so all of them start available.
                child.SetActive(false);
                pool.Add(child);
            }
        }

        public GameObject GetMyProjectilePrefabAndActivate() { return GetAndActivate("MyProjectile"); }
        public GameObject GetEnemyProjectilePrefabAndActivate() { return GetAndActivate("EnemyProjectile"); }
        public GameObject GetSplashPrefabAndActivate() { return GetAndActivate("Splash"); }
        public GameObject GetShipSplashPrefabAndActivate() { return GetAndActivate("ShipSplash"); }
        public GameObject GetExplosionPrefabAndActivate() { return GetAndActivate("Explosion"); }
        public GameObject GetDeathPrefabAndActivate() { return GetAndActivate("Death"); }
        public GameObject GetSkullPrefabAndActivate() { return GetAndActivate("Skull"); }
        public GameObject GetHeartPrefabAndActivate() { return GetAndActivate("Heart"); }
        public GameObject GetCoinPrefabAndActivate() { return GetAndActivate("Coin"); }
        public GameObject GetPlusCannonPrefabAndActivate() { return GetAndActivate("PlusCannon"); }
        public GameObject GetKrakenArmPrefabAndActivate() { return GetAndActivate("KrakenArm"); }
        public GameObject GetGhostShipPrefabAndActivate() { return GetAndActivate("GhostShip"); }
        public GameObject GetKrakenPrefabAndActivate() { return GetAndActivate("Kraken"); }
        public GameObject GetMaelstromPrefabAndActivate() { return GetAndActivate("Maelstrom"); }
        public GameObject GetStormPrefabAndActivate() { return GetAndActivate("Storm"); }

        /// <summary>
        /// A projectile in flight (active) with this id, mine or an enemy's, or null.
        /// </summary>
        public Projectile GetProjectileForId(int projectileId)
        {
            // A kind that is missing from the pools is skipped rather than reported. When both
            // pools hold the id, the MyProjectile pool is searched first and wins.
            foreach (string kind in new string[] { "MyProjectile", "EnemyProjectile" })
            {
                List<GameObject> pool;
                if (!_pools.TryGetValue(kind, out pool))
                {
                    continue;
                }
                foreach (GameObject pooled in pool)
                {
                    // An inactive projectile has been given back and may still carry an old id, so
                    // only active ones can match. The null check covers destroyed objects that are
                    // not yet pruned.
                    if (pooled != null && pooled.activeSelf)
                    {
                        Projectile projectile = pooled.GetComponent<Projectile>();
                        if (projectile != null && projectile.ProjectileId == projectileId)
                        {
                            return projectile;
                        }
                    }
                }
            }
            return null;
        }

        private GameObject GetAndActivate(string kind)
        {
            List<GameObject> pool;
            if (!_pools.TryGetValue(kind, out pool))
            {
                Debug.LogError("No pooled objects of kind " + kind);
                return null;
            }

            // Objects destroyed elsewhere (for example with a scene they were moved into) are
            // dropped from the pool.
            pool.RemoveAll(pooled => pooled == null);
            foreach (GameObject pooled in pool)
            {
                if (!pooled.activeSelf)
                {
                    pooled.SetActive(true);
                    return pooled;
                }
            }
            // This happens when every object of the kind has been destroyed, leaving nothing to
            // copy.
            if (pool.Count == 0)
            {
                Debug.LogError("No pooled object left to copy for kind " + kind);
                return null;
            }

            // The copy is made from the first entry, which may be in use, so it starts with that
            // object's current state.
            GameObject created = Object.Instantiate(pool[0]);
            // Instantiate gives the copy a changed name, and resetting it keeps the kind, so a
            // later Init on this root sorts the copy into the right pool.
            created.name = kind;
            created.transform.SetParent(_root, false);
            created.SetActive(true);
            // The pool grows for good: with two objects of a kind both in use, a third call leaves
            // three.
            pool.Add(created);
            return created;
        }
    }
}
