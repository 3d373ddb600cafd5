/*
 * Steers and fires a computer-controlled ship. Update runs HandleTurnLogic while the game is
 * started, and that method runs at most once per radar delay. Each run casts rays in eight
 * ship-relative directions through RadarSearch. The result picks a turn toward a target, away from
 * an obstacle, back from the world edge, or at random toward the origin. Turns and shots are
 * reported through callbacks that the owner must supply before the ship turns or fires, because
 * they are invoked without a null check.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.player;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.ai
{
    public class Bot : MonoBehaviour
    {
        public Client BotClient;

        private Ship _ship;

        /// <summary>
        /// Maximum raycast distance used by RadarSearch.
        /// </summary>
        private int _rayLength = 15;

        /// <summary>
        /// Minimum number of seconds between a recorded turn and the next random turn toward the
        /// origin.
        /// </summary>
        private float _turnDelay = 3f;

        /// <summary>
        /// Seconds between radar sweeps, so HandleTurnLogic acts at most five times per second.
        /// </summary>
        private float _radarDelay = 0.2f;

        private Vector3 _startPos;

        private float _lastTurn;

        private float _lastRadarSearch;

        private float _lastDistanceFromEdgeOfTheWorld;

        /// <summary>
        /// Set by RadarSearch when a layer-8 hit on the forward-left probe is closer than 5; it
        /// blocks random left turns. Both flags are reset on every sweep.
        /// </summary>
        private bool _badTurnLeft;

        private bool _badTurnRight;

        private bool _willDoBarrelRoll;

        private Action<int, Vector3, float, int> UpdateCallback;

        private Action<int[], Vector3, Vector3> ShootCallback;

        public Bot()
        {
        }

        public void Awake()
        {
            // The direction list is static and shared by every bot, so it is filled only once. Its
            // order matters, because RadarSearch treats indices 0 (forward), 1 (forward-right) and
            // 2 (forward-left) specially.
            this._ship = base.GetComponent<Ship>();
            if (Bot._dirList == null)
            {
                Bot._dirList = new List<Vector3>();
                Bot._dirList.Add(Vector3.forward);
                Bot._dirList.Add(new Vector3(1f, 0f, 1f));
                Bot._dirList.Add(new Vector3(-1f, 0f, 1f));
                Bot._dirList.Add(Vector3.right);
                Bot._dirList.Add(Vector3.left);
                Bot._dirList.Add(new Vector3(-1f, 0f, -1f));
                Bot._dirList.Add(new Vector3(1f, 0f, -1f));
                Bot._dirList.Add(Vector3.back);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
        }

        /// <summary>
        /// Returns true only when the ship is within 3 of EDGE_OF_THE_WORLD and farther from the
        /// origin than at the previous check. It records the distance on every call. Because this
        /// is the fourth branch of HandleTurnLogic's chain, the distance is updated only on sweeps
        /// that reach it.
        /// </summary>
        private bool TurnOnEdgeOfTheWorld()
        {
            float distanceFromCenter = Vector3.Distance(this._ship.transform.position, Vector3.zero);
            if (distanceFromCenter > Ship.EDGE_OF_THE_WORLD - 3 && distanceFromCenter > this._lastDistanceFromEdgeOfTheWorld)
            {
                this._lastDistanceFromEdgeOfTheWorld = distanceFromCenter;
                return true;
            }
            this._lastDistanceFromEdgeOfTheWorld = distanceFromCenter;
            return false;
        }

        private void HandleTurnLogic()
        {
            if (this._radarDelay + this._lastRadarSearch > Time.time)
            {
                return;
            }
            Vector3 radarResult = this.RadarSearch();
            this._lastRadarSearch = Time.time;
            bool turned = false;
            // A lateral result turns toward it: right-side probes have x of 1, left-side probes
            // have x of -1, and a target straight behind also turns left. Vector3.zero and forward
            // fall through to the edge check.
            if ((int)radarResult.x == 1)
            {
                turned = this._ship.TurnRight();
            }
            else if ((int)radarResult.x == -1)
            {
                turned = this._ship.TurnLeft();
            }
            else if (radarResult == Vector3.back)
            {
                turned = this._ship.TurnLeft();
            }
            else if (this.TurnOnEdgeOfTheWorld())
            {
                turned = this._ship.TurnLeft();
            }
            else if (radarResult != Vector3.forward && Time.time > this._lastTurn + this._turnDelay && UnityEngine.Random.Range(0f, 1f) > 0.6f)
            {
                Quaternion toShipSpace = Quaternion.AngleAxis(-base.transform.rotation.eulerAngles.y, Vector3.up);
                Quaternion lookAtOrigin = Quaternion.LookRotation(-base.transform.position, Vector3.up);
                // Removing the ship's yaw from the rotation that faces the world origin leaves the
                // origin's bearing relative to the ship. For example, a bearing of 90 means the
                // origin lies to the right.
                Quaternion headingToOrigin = toShipSpace * lookAtOrigin;
                float originBearing = headingToOrigin.eulerAngles.y;
                // Bearings within 50 degrees of straight ahead cause no turn. A bearing of 50 to
                // 180 turns right and 180 to 310 turns left, unless the radar marked that side as
                // bad.
                if (originBearing > 50f && originBearing < 180f && !this._badTurnRight)
                {
                    // A bot that rolls swaps the turn for a barrel roll about 40% of the time. A
                    // roll does not set turned, so no update is sent for it.
                    if (this._willDoBarrelRoll && UnityEngine.Random.Range(0f, 1f) > 0.6f)
                    {
                        this._ship.StartBarrelRoll(true);
                    }
                    else
                    {
                        turned = this._ship.TurnRight();
                    }
                }
                else if (originBearing < 310f && originBearing > 180f && !this._badTurnLeft)
                {
                    if (this._willDoBarrelRoll && UnityEngine.Random.Range(0f, 1f) > 0.6f)
                    {
                        this._ship.StartBarrelRoll(false);
                    }
                    else
                    {
                        turned = this._ship.TurnLeft();
                    }
                }
            }
            if (turned)
            {
                // The update carries the bot id, its position, its yaw and the ship's turn
                // counter, so the receiver can place the new heading.
                this.UpdateCallback(this.BotClient.Id, base.transform.position, base.transform.rotation.eulerAngles.y, this._ship.GetTurnCounter());
                this._lastTurn = Time.time;
            }
        }

        public void SetShootCallback(Action<int[], Vector3, Vector3> ShootCallback)
        {
            this.ShootCallback = ShootCallback;
            // Also assigns the callback to the ship's auto-shoot hook, so Awake must have run
            // first to set _ship.
            this._ship.OnAutoShoot = ShootCallback;
        }

        public void SetUpdateCallback(Action<int, Vector3, float, int> UpdateCallback)
        {
            this.UpdateCallback = UpdateCallback;
        }

        private void ShootTowardsPlayer(Vector3 baseDir)
        {
            // The integer overload of Random.Range gives a whole-degree spread from -30 to 29. It
            // widens to -60 to 59 while the local player has fewer than 4 games played.
            float spreadAngle = UnityEngine.Random.Range(-30, 30);
            if (SocialServerInterface.Singleton().Data().GetNumberOfGamesPlayed() < 4)
            {
                spreadAngle = UnityEngine.Random.Range(-60, 60);
            }
            baseDir = Quaternion.AngleAxis(spreadAngle, Vector3.up) * baseDir;
            // The upper bound is exclusive. With ExtraCannons of 0 this yields 1 or 2 cannons;
            // with 2 it yields 1 to 4.
            int cannonCount = UnityEngine.Random.Range(1, 2 + this._ship.ExtraCannons + 1);
            int randomSeed = UnityEngine.Random.Range(0, 10000);
            // The callback fires only when Shoot accepts the shot. The sent array holds the id,
            // cannon count, seed and life id, so a receiver can reproduce the volley from the same
            // seed.
            if (this._ship.Shoot(cannonCount, randomSeed, base.transform.position, baseDir, 0f, this.BotClient.LifeId, true))
            {
                this.ShootCallback(new int[] { this.BotClient.Id, cannonCount, randomSeed, this.BotClient.LifeId }, base.transform.position, baseDir.normalized);
                // Values 8 or 9 give a 20% roll chance. The roll's side follows the spread sign: a
                // positive spread passes true, and zero or negative passes false.
                if (this._willDoBarrelRoll && UnityEngine.Random.Range(0, 10) > 7)
                {
                    if (spreadAngle > 0f)
                    {
                        this._ship.StartBarrelRoll(true);
                        return;
                    }
                    this._ship.StartBarrelRoll(false);
                }
            }
        }

        /// <summary>
        /// Probes the eight directions in list order, rotated by the ship's yaw. A hit on layer 11,
        /// 12 or 13 ends the sweep: it returns zero if the hit is closer than 6 and the probe's
        /// local direction otherwise. After a close layer-8 hit ahead marks the path blocked, the
        /// first later probe with no hit is returned. For example, a layer-8 hit at distance 3
        /// forward followed by a clear forward-right probe returns (1,0,1), and the caller turns
        /// right.
        /// </summary>
        private Vector3 RadarSearch()
        {
            this._startPos = base.transform.position;
            float heading = base.transform.rotation.eulerAngles.y;
            RaycastHit raycastHit;
            bool pathBlocked = false;
            this._badTurnLeft = false;
            this._badTurnRight = false;
            for (int i = 0; i < Bot._dirList.Count; i++)
            {
                Vector3 probeDirection = Bot._dirList[i];
                Vector3 worldDirection = (Quaternion.Euler(0f, heading, 0f) * probeDirection).normalized;
                if (Physics.Raycast(this._startPos, worldDirection, out raycastHit, this._rayLength))
                {
                    int layer = raycastHit.collider.gameObject.layer;
                    if (layer == 11 || layer == 12 || layer == 13)
                    {
                        // Only the three forward-facing probes fire. Onboarding state 14 limits
                        // firing to Player targets whose ship has more than one heart.
                        if (probeDirection.z > 0f)
                        {
                            if (this._ship.OnboardingState <= 0 || this._ship.OnboardingState != 14)
                            {
                                this.ShootTowardsPlayer(worldDirection);
                            }
                            else if (raycastHit.collider.gameObject.GetComponent<Player>() != null && raycastHit.collider.gameObject.GetComponent<Ship>().Hearts > 1)
                            {
                                this.ShootTowardsPlayer(worldDirection);
                            }
                        }
                        if (raycastHit.distance < 6f)
                        {
                            return Vector3.zero;
                        }
                        return probeDirection;
                    }
                    else if (layer == 8 && i == 0 && raycastHit.distance < 4f)
                    {
                        pathBlocked = true;
                    }
                    else if (layer != 8 || (i != 1 && i != 2) || raycastHit.distance >= 1f)
                    {
                        if (layer != 8 || i != 1 || raycastHit.distance >= 5f)
                        {
                            if (layer == 8 && i == 2 && raycastHit.distance < 5f)
                            {
                                this._badTurnLeft = true;
                            }
                        }
                        else
                        {
                            this._badTurnRight = true;
                        }
                    }
                    else
                    {
                        pathBlocked = true;
                    }
                }
                else if (pathBlocked)
                {
                    return probeDirection;
                }
            }
            // Returned when nothing relevant was hit, or when the path was blocked and no later
            // probe was clear.
            return Vector3.zero;
        }

        public void Start()
        {
            // Values 6 to 9 out of 0 to 9, so about 40% of bots ever barrel-roll.
            if (UnityEngine.Random.Range(0, 10) > 5)
            {
                this._willDoBarrelRoll = true;
            }
        }

        public void Update()
        {
            if (this._ship.GameIsStated)
            {
                this.HandleTurnLogic();
            }
        }

        /// <summary>
        /// Shared by all Bot instances and excluded from serialization; Awake fills it on first
        /// use.
        /// </summary>
        [NonSerialized]
        private static List<Vector3> _dirList;
    }
}
