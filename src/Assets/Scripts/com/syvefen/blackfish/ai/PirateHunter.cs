/*
 * Steers an AI ship toward a target each frame and reports its turns and shots through callbacks.
 * Update calls HandleTurnLogic, which first runs RadarSearch to raycast eight directions relative
 * to the ship. That scan fires at the target when it lies ahead and sets flags that block unsafe
 * turns. HandleTurnLogic then picks a turn from the scan result, the distance from the origin or
 * the bearing to the target. The callbacks are invoked directly, so both setters need to run
 * before TargetTransform is assigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.player;

namespace Assets.Scripts.com.syvefen.blackfish.ai
{
    public class PirateHunter : MonoBehaviour
    {
        public const int PIRATEHUNTER_STARTING_HEARTS = 5;

        private Ship _ship;
        private Vector3 _startPos;
        private int _rayLength = 15;
        private List<Vector3> _dirList;
        private float _lastTurn;
        private float _turnDelay = 1f;
        private float _minTurnDelay = 0.5f;
        private float _lastDistanceFromEdgeOfTheWorld;

        private bool _badTurnLeft;
        private bool _badTurnRight;

        public int PirateHunterId;
        public Transform TargetTransform;

        private Action<int, Vector3, float, int> UpdateCallback;
        private Action<int[], Vector3, Vector3> ShootCallback;

        public void Awake()
        {
            _ship = GetComponent<Ship>();
            _ship.Hearts = PIRATEHUNTER_STARTING_HEARTS;

            // The order matters: RadarSearch treats index 0 as straight ahead and indices 1 and 2
            // as the forward-right and forward-left diagonals.
            _dirList = new List<Vector3>();
            _dirList.Add (Vector3.forward);
            _dirList.Add (new Vector3 (1, 0, 1));
            _dirList.Add (new Vector3 (-1, 0, 1));
            _dirList.Add (Vector3.right);
            _dirList.Add (Vector3.left);
            _dirList.Add (new Vector3 (-1, 0, -1));
            _dirList.Add (new Vector3 (1, 0, -1));
            _dirList.Add (Vector3.back);
        }

        public void Start()
        {
            print ("PIRATEHUNTER IS COMING");
        }

        private void ShootTowardsPlayer(Vector3 baseDir)
        {
            // Integer Random.Range excludes its upper bound, so the spread is -20 to 19 degrees.
            int angle = UnityEngine.Random.Range (-20, 20);
            baseDir = Quaternion.AngleAxis (angle, Vector3.up) * baseDir;
            // The cannon number runs from 1 to ExtraCannons + 2, e.g. 1 or 2 with no extra
            // cannons.
            int cannonNumber = UnityEngine.Random.Range (1, 2 + _ship.ExtraCannons+1);
            int randomSeed = UnityEngine.Random.Range (0, 10000);
            bool success = _ship.Shoot (cannonNumber, randomSeed, transform.position, baseDir, 0, 0, true);
            if (success) {
                // The callback gets the same cannon number and seed that were passed to Shoot,
                // with the direction normalized.
                int[] pirateData = new int[]{ PirateHunterId, cannonNumber, randomSeed, 0 };
                ShootCallback.Invoke (pirateData, transform.position, baseDir.normalized);
            }
        }

        private Vector3 RadarSearch()
        {
            _startPos = transform.position;

            float yRot = transform.rotation.eulerAngles.y;
            RaycastHit hit;
            bool startSqueeze = false;
            _badTurnLeft = false;
            _badTurnRight = false;

            for (int i = 0; i < _dirList.Count; i++) {
                Vector3 searchDir = _dirList[i];
                // Only the ship's yaw is applied, so the rays stay horizontal whatever its pitch
                // or roll.
                Vector3 searchDirWorld = (Quaternion.Euler(0.0f, yRot, 0.0f) * searchDir).normalized;
                Debug.DrawRay (_startPos, searchDirWorld * _rayLength, new Color(1f, 1.0f - (i / 8.0f), 1f));
                if (Physics.Raycast (_startPos, searchDirWorld, out hit, _rayLength)) {

                    int layerHit = hit.collider.gameObject.layer;
                    // Hitting the target ends the scan, returning zero under 6 units and otherwise
                    // the local direction toward it.
                    if (hit.collider.gameObject.Equals (TargetTransform.gameObject)) {
                        Debug.DrawRay (_startPos, searchDirWorld * _rayLength, Color.green);
                        if (searchDir.z > 0) {
                            ShootTowardsPlayer(searchDirWorld);
                        }

                        if (hit.distance < 6) {
                            return Vector3.zero;
                        }
                        return searchDir;
                    }

                    // Because of this order, a diagonal hit under 1 unit sets startSqueeze, and
                    // only hits from 1 to 5 units mark that side's turn as bad.
                    if (layerHit == 8 && i == 0 && hit.distance < 4) {
                        Debug.DrawRay (_startPos, searchDirWorld * _rayLength, Color.red);
                        startSqueeze = true;
                    }
                    else if(layerHit == 8 && (i == 1 || i == 2) && hit.distance < 1){
                        Debug.DrawRay (_startPos, searchDirWorld * _rayLength, Color.red);
                        startSqueeze = true;
                    }
                    else if(layerHit == 8 && i==1 && hit.distance < 5){
                        Debug.DrawRay (_startPos, searchDirWorld * _rayLength, Color.yellow);
                        _badTurnRight = true;
                    }
                    else if(layerHit == 8 && i==2 && hit.distance < 5){
                        Debug.DrawRay (_startPos, searchDirWorld * _rayLength, Color.yellow);
                        _badTurnLeft = true;
                    }

                } else if (startSqueeze) {
                    // Once a close obstacle is seen, the first later ray that hits nothing gives
                    // the escape direction, e.g. right (index 3) when both diagonals are blocked.
                    return searchDir;
                }
            }

            return Vector3.zero;
        }

        private bool TurnOnEdgeOfTheWorld()
        {
            float dist = Vector3.Distance (_ship.transform.position, Vector3.zero);

            // True only within 3 units of EDGE_OF_THE_WORLD while farther from the origin than at
            // the previous check, i.e. still heading outward.
            if (dist > (Ship.EDGE_OF_THE_WORLD - 3) && dist > _lastDistanceFromEdgeOfTheWorld) {
                _lastDistanceFromEdgeOfTheWorld = dist;
                return true;
            }
            _lastDistanceFromEdgeOfTheWorld = dist;
            return false;
        }

        public void SetUpdateCallback(Action<int, Vector3, float, int> UpdateCallback)
        {
            this.UpdateCallback = UpdateCallback;
        }

        public void SetShootCallback(Action<int[], Vector3, Vector3> ShootCallback)
        {
            this.ShootCallback = ShootCallback;
        }

        private void HandleTurnLogic(){

            // The scan runs before the cooldown check, so shooting is not held back by the turn
            // delay.
            Vector3 searchDir = RadarSearch();

            if (_minTurnDelay + _lastTurn > Time.time) {
                return;
            }

            bool success = false;
            // Casting x to int sends every direction with x of 1 to a right turn and -1 to a left
            // turn; straight back turns left, and zero or forward fall through.
            if ((int) searchDir.x == 1) {
                success = _ship.TurnRight ();
            } else if ((int) searchDir.x == -1) {
                success = _ship.TurnLeft ();
            } else if (searchDir == Vector3.back) {
                success = _ship.TurnLeft ();
            } else if (TurnOnEdgeOfTheWorld ()) {
                success = _ship.TurnLeft ();
            } else if (searchDir != Vector3.forward && Time.time > _lastTurn + _turnDelay && UnityEngine.Random.Range(0f,1f) > .6f ) {
                // try to find player
                Quaternion posrot = Quaternion.AngleAxis (-transform.rotation.eulerAngles.y, Vector3.up);
                Quaternion lookrot = Quaternion.LookRotation (TargetTransform.position - transform.position, Vector3.up);
                Quaternion offset = posrot * lookrot;
                // yAlign is the target's bearing from the ship's heading, 0 to 360: 90 turns
                // right, 270 turns left, and within 50 degrees of ahead nothing turns.
                float yAlign = offset.eulerAngles.y;
                if (yAlign > 50 && yAlign < 180 && !_badTurnRight) {
                    success = _ship.TurnRight ();
                } else if (yAlign < 310 && yAlign > 180 && !_badTurnLeft) {
                    success = _ship.TurnLeft ();
                }
            }

            // only callback when motion input is valid
            if (success) {
                UpdateCallback.Invoke (PirateHunterId, transform.position, transform.rotation.eulerAngles.y, _ship.GetTurnCounter());
                // _lastTurn gates both the 0.5 second minimum and the 1 second delay before a
                // pursuit turn.
                _lastTurn = Time.time;
            }
        }

        public void Update()
        {
            if (TargetTransform != null) {
                HandleTurnLogic ();
            }
        }
    }
}
