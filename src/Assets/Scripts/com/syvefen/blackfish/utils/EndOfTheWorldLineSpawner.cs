/*
 * Emits single particles from a shared particle system at random vertices of this object's mesh,
 * but only at vertices the main camera can see. Each particle is oriented from the direction of
 * its vertex as seen from the world origin. Awake caches the vertex positions in world space,
 * finds the particle system by name and scales the spawn rate to the graphics setting. Update
 * throttles emission with a millisecond delay and tries a few random vertices each time it is
 * allowed to emit.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    public class EndOfTheWorldLineSpawner : MonoBehaviour
    {
        /// <summary>
        /// Static, so every spawner instance shares the one particle system found by name; Update
        /// looks it up again whenever it is null.
        /// </summary>
        private static ParticleSystem _shoreLineSpawner;
        private Vector3[] _meshVertices;
        /// <summary>
        /// Time since level load of the last successful emit; it starts at 0.
        /// </summary>
        private float _lastSpawn;

        [Range(10, 5000)]
        public int MillisecondDelayBetweenEachParticleSpawned = 500;
        [Range(0, 5)]
        public int TimesToTrySeeIfVertexInCameraView = 1;

        private Mesh _meshToSpawnFrom;
        private static Quaternion yRotation = Quaternion.AngleAxis(-90, Vector3.up);



        public void Awake()
        {
            _meshToSpawnFrom = GetComponent<MeshFilter> ( ).mesh;
            _meshVertices = _meshToSpawnFrom.vertices;
            for (int i = 0; i < _meshVertices.Length; i++ )
            {
                // Converted to world space once, so the later camera tests use these cached
                // positions and do not follow the object if it moves afterwards.
                _meshVertices[i] = transform.TransformPoint( _meshVertices[i] );
            }
            TryReloadingShoreLineSpawnerGameObject( );
            var currentGraphicConfig = config.ApplicationConfig.Singleton( ).GraphicSettings;
            if ( currentGraphicConfig == config.GraphicsSetting.Low )
            {
                // On low quality the component is disabled so Update never runs, and the particle
                // object is hidden.
                TimesToTrySeeIfVertexInCameraView = 0;
                MillisecondDelayBetweenEachParticleSpawned = 5000;
                enabled = false;
                //make sure that the game object is disabled
                if ( _shoreLineSpawner != null )
                {
                    _shoreLineSpawner.gameObject.SetActive( false );
                }
            }
            else if ( currentGraphicConfig == config.GraphicsSetting.Medium )
            {
                // Example: 5 tries become 2 and 4 tries become 2.
                TimesToTrySeeIfVertexInCameraView = TimesToTrySeeIfVertexInCameraView / 2; //Divide by two rounds down
                if ( TimesToTrySeeIfVertexInCameraView < 0 ) //Make values that would round down to less than 0 secure
                {
                    TimesToTrySeeIfVertexInCameraView = 0;
                }
                // Example: 500 ms doubles to 1000; 3000 would double to 6000 and is capped at
                // 5000.
                MillisecondDelayBetweenEachParticleSpawned = MillisecondDelayBetweenEachParticleSpawned * 2;
                if ( MillisecondDelayBetweenEachParticleSpawned > 5000 ) //Avoid the particles spawning too slowly on medium
                {
                    MillisecondDelayBetweenEachParticleSpawned = 5000;
                }
            }
        }

        public void Start()
        {
        }

        private void TryReloadingShoreLineSpawnerGameObject()
        {
            GameObject spawnerObject = GameObject.Find("EndOfTheWorldLineSpawner");
            if (spawnerObject != null)
            {
                _shoreLineSpawner = spawnerObject.GetComponent<ParticleSystem>( );
            }
        }

        // Update is called once per frame
        public void Update()
        {
            float currentTime = Time.timeSinceLevelLoad;
            // Example: with a delay of 500, a last spawn at 2.0 s and now 2.6 s, 600 > 500, so an
            // emit is tried. _lastSpawn moves only on success, so a frame with no visible vertex
            // tries again on the next frame.
            if ( ( currentTime - _lastSpawn ) * 1000 > MillisecondDelayBetweenEachParticleSpawned )//time in milliseconds
            {
                //Reload the shore line spawner if we can't find it
                if ( _shoreLineSpawner == null )
                {
                    TryReloadingShoreLineSpawnerGameObject();
                }
                //log error message if reload has failed
                if ( _shoreLineSpawner == null )
                {
                    Debug.LogWarning( "Could not find shore line spawner game object" );
                    return;
                }

                int upperLimit = _meshVertices.Length;
                for ( int i = 0 ; i < TimesToTrySeeIfVertexInCameraView ; i++ )
                {
                    // The integer Range excludes its upper bound, so the index stays inside the
                    // array; the same vertex can be picked on more than one try.
                    int randomIndex = UnityEngine.Random.Range( 0, upperLimit );
                    Vector3 position = _meshVertices[randomIndex];
                    Vector3 vertexOnScreen = Camera.main.WorldToScreenPoint( position );
                    // The point must fall inside the screen rectangle and have positive depth.
                    // Points behind the camera can also project into the rectangle, and z > 0
                    // rules them out.
                    if ( vertexOnScreen.x >= 0 && vertexOnScreen.x <= Screen.width && vertexOnScreen.y >= 0 &&
                         vertexOnScreen.y <= Screen.height && vertexOnScreen.z > 0 )
                    {
                        _lastSpawn = currentTime;
                        // The heading of the vertex from the world origin, turned -90 degrees
                        // about Y. Only its Y angle is kept, and it is used both for the emitter's
                        // orientation, tilted 90 degrees on X, and in radians for the particle's
                        // start rotation.
                        Quaternion rotation = Quaternion.LookRotation( position ) * yRotation;
                        float rotationY = rotation.eulerAngles.y;
                        _shoreLineSpawner.transform.position = position;
                        _shoreLineSpawner.transform.localRotation = Quaternion.Euler( new Vector3( 90, rotationY + 90, 0 ) );
                        _shoreLineSpawner.startRotation = rotationY * Mathf.Deg2Rad;
                        _shoreLineSpawner.Emit(1);
                        // At most one particle is emitted per delay window.
                        break;
                    }
                }
            }
        }
    }
}
