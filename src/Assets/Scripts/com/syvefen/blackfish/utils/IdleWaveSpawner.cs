/*
 * Emits idle wave particles from a list of boats, each on its own timer, by moving one shared
 * particle system to a boat and emitting a single particle there. SetBoatsToIdleWave must run
 * first: it sets up the boat list and the per-transform timestamp dictionary that Add and Remove
 * then keep in step. Update spawns only while that list is non-empty. On low graphics Awake
 * destroys the whole object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    public class IdleWaveSpawner:MonoBehaviour
    {
        /// <summary>
        /// Static, so the last spawner to wake replaces it for all instances.
        /// </summary>
        private static ParticleSystem _shoreLineSpawner;
        private List<GameObject> _transformsToSpawnIdleWavesFrom;
        /// <summary>
        /// Last emit time for each boat transform, in seconds since level load. There is one entry
        /// per transform even when the list holds a boat twice.
        /// </summary>
        private Dictionary<Transform, float> _transformLastSpawned;
        /// <summary>
        /// When false, Update turns emission off every frame and spawns nothing.
        /// </summary>
        public bool Enabled = true;
        [Range(10, 5000)]
        public int MillisecondDelayBetweenEachParticleSpawned = 500;
        [Range(0, 5)]
        public int TimesToTrySeeIfVertexInCameraView = 1;



        public void Awake()
        {
            _shoreLineSpawner = GetComponent<ParticleSystem>();
            var currentGraphicConfig = config.ApplicationConfig.Singleton().GraphicSettings;
            if (currentGraphicConfig == config.GraphicsSetting.Low)
            {
                Destroy(gameObject);
            }
            else if (currentGraphicConfig == config.GraphicsSetting.Medium)
            {
            }
        }

        public void SetBoatsToIdleWave(List<GameObject> boatsToSpawnWavesFrom)
        {
            if (boatsToSpawnWavesFrom == null)
            {
                boatsToSpawnWavesFrom = new List<GameObject>();
            }
            // The caller's list is kept by reference, so changes the caller makes to it later show
            // up here too.
            _transformsToSpawnIdleWavesFrom = boatsToSpawnWavesFrom;
            _transformLastSpawned = new Dictionary<Transform, float>();
            if (_transformsToSpawnIdleWavesFrom != null && _transformsToSpawnIdleWavesFrom.Count > 0)
            {
                for (int i = 0; i < _transformsToSpawnIdleWavesFrom.Count; i++)
                {
                    // A start time of 0 means each boat emits on the first Update after the level
                    // has run longer than the delay.
                    _transformLastSpawned[_transformsToSpawnIdleWavesFrom[i].transform] = 0;
                }
            }
        }

        public void Update()
        {
            if (!Enabled)
            {
                _shoreLineSpawner.enableEmission = false;
                return;
            }

            if (_transformsToSpawnIdleWavesFrom != null && _transformsToSpawnIdleWavesFrom.Count > 0)
            {
                _shoreLineSpawner.enableEmission = true;
                float currentTime = Time.timeSinceLevelLoad;
                for (int i = 0; i < _transformsToSpawnIdleWavesFrom.Count; i++)
                {
                    GameObject objectToSpawnFrom = _transformsToSpawnIdleWavesFrom[i];
                    float lastSpawnTime = _transformLastSpawned[objectToSpawnFrom.transform];
                    // Example: with a delay of 500, boat A last at 1.0 s, boat B at 1.3 s and now
                    // 1.6 s, A gives 600 > 500 and emits, while B gives 300 and waits.
                    if (( currentTime - lastSpawnTime ) * 1000 > MillisecondDelayBetweenEachParticleSpawned)
                    {
                        SpawnParticle(objectToSpawnFrom);
                        _transformLastSpawned[objectToSpawnFrom.transform] = currentTime;
                    }
                }
            }
            else
            {
                _shoreLineSpawner.enableEmission = false;
            }
        }

        public void AddBoatToIdleWave(GameObject toAdd)
        {
            // Before SetBoatsToIdleWave both collections are null, so the boat is not added and no
            // error is raised.
            if (_transformsToSpawnIdleWavesFrom != null)
            {
               _transformsToSpawnIdleWavesFrom.Add(toAdd);
            }
            if (_transformLastSpawned != null && !_transformLastSpawned.ContainsKey(toAdd.transform))
            {
                _transformLastSpawned[toAdd.transform] = 0;
            }
        }

        /// <summary>
        /// Every copy of the boat leaves the list, as its one dictionary entry goes.
        /// </summary>
        public void RemoveBoatToIdleWave(GameObject toRemove)
        {
            if (_transformsToSpawnIdleWavesFrom != null )
            {
                _transformsToSpawnIdleWavesFrom.RemoveAll(boat => boat == toRemove);
            }
            if (_transformLastSpawned != null && _transformLastSpawned.ContainsKey(toRemove.transform))
            {
                _transformLastSpawned.Remove(toRemove.transform);
            }
        }

        private void SpawnParticle(GameObject boat)
        {
            // Moving the shared emitter before each Emit puts that one particle at the boat.
            _shoreLineSpawner.transform.position = boat.transform.position;
            _shoreLineSpawner.Emit(1);
        }

    }
}
