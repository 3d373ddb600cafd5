/*
 * Runs one ship in the scene, whether it belongs to the player, a bot or a remote client. Each
 * frame, Update advances whichever timed bounce is active, checked in the order bullet hit, then
 * land collision, then barrel roll. Otherwise it moves the ship forward at base, aiming or top
 * speed and runs the damage blink and the sink-and-respawn wait. A scripted onboarding sequence
 * can override all normal movement. Timed effects are stored as UTC start times measured against
 * fixed durations: starting an effect means writing a start time, and the Set...State methods turn
 * elapsed time into positions and active flags. Locally controlled ships decide damage, deaths,
 * bounces, pickups and shots themselves and report them through the public Action callbacks, while
 * the Network... methods replay those events on other copies, shifting start times by a deltaTime.
 */
using UnityEngine;
using Fabric;
using System;
using Assets.Scripts.com.syvefen.blackfish.ai;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace Assets.Scripts.com.syvefen.blackfish.player
{
	public class Ship : MonoBehaviour
	{
		/// <summary>
		/// Length of one play session in seconds; 130 is two minutes and ten seconds.
		/// </summary>
		public const int ONE_SESSION_PLAY_TIME_SECONDS = 130;

		/// <summary>
		/// Units per second used by MoveForward when the ship is neither aiming nor at top speed.
		/// </summary>
		public static float SHIP_BASE_SPEED = 4f;
		/// <summary>
		/// Top speed; SetShipMeshBasedOnSpeed compares against this exact value to switch animation
		/// and engine sound.
		/// </summary>
		public static float SHIP_TOP_SPEED = 6f;
		/// <summary>
		/// Milliseconds that must pass since _lastActionThatDelayTopSpeed before MoveForward uses
		/// SHIP_TOP_SPEED. Turns, shots, aim changes and bounces all reset that timestamp.
		/// </summary>
		public static float SHIP_TOP_SPEED_WAIT_MS = 2500f;
		public static int SHIP_AIM_CHARGE_TIME_MS = 500;
		public static int SHIP_AIM_EXTRA_CHARGE_TIME_PER_CANNON_MS = 100;
        /// <summary>
        /// Speed used while _isAiming is set; it overrides both base and top speed.
        /// </summary>
        public const float SHIP_AIM_SPEED = 1.5f;
        public const int SHIP_AIM_MAX_ANGLES = 75;
		/// <summary>
		/// Once a turn window closes, HardSetCameraPosition waits this long after _endedTurn before
		/// it returns true again.
		/// </summary>
		public const float SHIP_TURN_COOLDOWN_SECONDS = 0.25f;
		/// <summary>
		/// A turn counts as in progress for 0.75 s after _startedTurn. AlignCamera uses 0.75 - 0.25
		/// = 0.5 s of that window.
		/// </summary>
		public const float SHIP_TURN_TOTAL_SECONDS = 0.75f;

		/// <summary>
		/// A land bounce moves the ship 1.5 units in 0.25 s, which is 6 units per second.
		/// </summary>
		public const float SHIP_LAND_BOUNCE_TOTAL_SECONDS = 0.25f;
        public const float SHIP_LAND_BOUNCE_DISTANCE = 1.5f;

        /// <summary>
        /// A bullet bounce moves the ship 4 units in 0.75 s.
        /// </summary>
        public const float SHIP_BULLET_BOUNCE_TOTAL_SECONDS = 0.75f;
        public const float SHIP_BULLET_BOUNCE_DISTANCE = 4f;

        /// <summary>
        /// A barrel roll slides the ship 5 units sideways in 0.4 s.
        /// </summary>
        public const float SHIP_BARRELROLL_BOUNCE_TOTAL_SECONDS = 0.4f;
        public const float SHIP_BARRELROLL_BOUNCE_DISTANCE = 5f;
        /// <summary>
        /// The cooldown is measured from the start of the previous roll, so after the 400 ms roll a
        /// further 300 ms must pass.
        /// </summary>
        public const float SHIP_BARRELROLL_BOUNCE_COOLDOWN_MS = 700; // make sure it had atleast enough time to gather momentum before doing another one
        /// <summary>
        /// Length of the damage blink, which is also the window in which Damage ignores further
        /// hits.
        /// </summary>
        public const int SHIP_DAMAGE_ANIMATION_TIME_MS = 1000;
		/// <summary>
		/// One blink phase lasts 125 ms, giving 8 phases in 1000 ms. Shoot also uses this value as
		/// the cooldown cut per cannon left unused.
		/// </summary>
		public const int SHIP_DAMAGE_ANIMATION_BLINK_TIME_MS = 125;
		/// <summary>
		/// Hearts at spawn, and the cap that Heal clamps to.
		/// </summary>
		public const int SHIP_STARTING_HEARTS = 3;
		public const int HEART_REGEN_COUNT = 1;
		/// <summary>
		/// Every ship has 2 cannons; AddOneCannon can raise the total to at most 2 + 8 = 10.
		/// </summary>
		public const int SHIP_STARTING_CANNONS = 2;
		public const int SHIP_MAX_EXTRA_CANNONS = 8;
		public const int CAMERA_SNAP_BACK_AFTER_SHOT_MS = 175;

		/// <summary>
		/// Respawning() stays true for this long after _sunkTime.
		/// </summary>
		public const int SHIP_RESPAWN_TIME_MS = 4000; //4 seconds

		/// <summary>
		/// Killer and damager ids for non-ship causes. Only ID_END_OF_THE_WORLD gets special
		/// handling in PlayDeathAnimation; any other id plays the explosion.
		/// </summary>
		public const int ID_END_OF_THE_WORLD = 0;
		public const int ID_MAELSTROM = -1;
		public const int ID_KRAKEN = -2;
		public const int ID_STORM_CLOUD = -4;
		public const int ID_GHOST_SHIP = -5;

		public const int PIRATE_HUNTER_SPAWN_SKULLS_REQUIRED = 10;

		public const int SKULLS_GAINED_REGULAR_PLAY = 1; // Skulls are gained during regular play in the same amount each timei
		public const int SKULLS_GAIN_SECOND_INTERVAL_REGULAR_PLAY = 10; // Seconds that needs to pass before next amount of skulls can be gained

		public const int SKULLS_GAINED_OVERTIME = 1; // Skulls are gained during overtime in the same amount each time
		public const int SKULLS_GAIN_SECOND_INTERVAL_OVERTIME = 5; // Seconds that needs to pass before next amount of skulls can be gained during overtime

		/// <summary>
		/// Auto-shoot only considers targets within this many units.
		/// </summary>
		public const float ShipAutoShootMaxDistance = 15f;
		/// <summary>
		/// Auto-shoot waits this long after both the last manual shot and the last auto shot.
		/// </summary>
		public const int ShipAutoShootCooldownMs = 1900;

		/// <summary>
		/// Distance from the world origin past which DieOnWorldsEnd sinks a locally controlled
		/// ship.
		/// </summary>
		public static int EDGE_OF_THE_WORLD = 54;

		/// <summary>
		/// Compared against the layer index of the colliding object in OnTriggerEnter and
		/// RadarSearch.
		/// </summary>
		private const int TERRAIN_LAYER = 8;
		private const int PICKUP_LAYER = 14;

		/// <summary>
		/// While false, Update only stops ripples and returns.
		/// </summary>
		public bool GameIsStated = false;
		/// <summary>
		/// 0 means no onboarding. States 1 to 11 are scripted in Update, 12 and 13 run normal
		/// movement, and auto-shoot stays off until 14.
		/// </summary>
		public int OnboardingState = 0;
		/// <summary>
		/// Invoked with the new state by MoveToNextOnboaringPhase. When set, it also keeps Update
		/// running while Time.timeScale is zero.
		/// </summary>
		public Action<int> OnNewOnboardingState = null;

		/// <summary>
		/// Time of the last onboarding state change; MoveToPointOverTime measures its progress from
		/// it.
		/// </summary>
		private DateTime _onboardingStateTime = DateTime.MinValue;
		/// <summary>
		/// Every renderer under the ship, switched off and on together by the blink, death and
		/// respawn code.
		/// </summary>
		private MeshRenderer[] _meshRenderers = null;
		public ParticleSystem damageParticleEmitter;
        private ParticleSystem ripplesParticleEmitter;
		private Animator shipAnimator;
		[HideInInspector]
		public bool LocallyControlled = false;
		/// <summary>
		/// Selects SHIP_AIM_SPEED in MoveForward and suppresses auto-shooting.
		/// </summary>
		private bool _isAiming = false;

		/// <summary>
		/// Only changed locally by Damage, Heal and Respawn. Other ships read it to skip dead
		/// targets.
		/// </summary>
		public int Hearts = 3;

		public int ShipTier = 0; // The tier which we get cannons from based on gameplay.
		public int ShipPrestige = 0; // The tier which we select ammo from
		public int ShipAmmoType = (int)PlayerAmmo.Type.BULLET; // Bullet/rocket/torpedo atm

		/// <summary>
		/// Start of the damage blink. Damage, Heal and both respawn paths write it, so each of them
		/// also starts 1000 ms of immunity to Damage.
		/// </summary>
		private DateTime _takenDamageStart = DateTime.MinValue;
		/// <summary>
		/// Set by PlayDeathAnimation. Update calls Respawn once Respawning() turns false while this
		/// is still set.
		/// </summary>
		private bool _respawning = false;
		/// <summary>
		/// Time of sinking. DateTime.MinValue makes Respawning() false, since far more than 4000 ms
		/// have passed.
		/// </summary>
		private DateTime _sunkTime = DateTime.MinValue;

		/// <summary>
		/// Moved into the future or past by NetworkTurn's deltaTime, so remote turns line up with
		/// the sender's clock.
		/// </summary>
		private DateTime _startedTurn = DateTime.MinValue;
		private DateTime _endedTurn = DateTime.MinValue;

		// Turn 0 = Not turning, 1 = One turn, 2 = Bounce turn
		private int _turnCounter = 0;

		private Vector3 _landBounceStopPosition;
		private Vector3 _landBounceStartPosition;
		private DateTime _startedLandBounce = DateTime.MinValue;
		private bool _landBounceActive = false;
		/// <summary>
		/// Set by RadarSearch or NetworkBounce: 1 rotates the ship -45 degrees on the bounce, -1
		/// rotates it +45 degrees, and 0 keeps the heading.
		/// </summary>
		private int _landTurnState = 0;

		private Vector3 _bulletBounceStopPosition;
		private Vector3 _bulletBounceStartPosition;
		private DateTime _startedBulletBounce = DateTime.MinValue;
		private bool _bulletBounceActive = false;

		private Vector3 _barrelRollBounceStopPosition;
		private Vector3 _barrelRollBounceStartPosition;
		private DateTime _startedBarrelRollBounce = DateTime.MinValue;
		private bool _barrelRollBounceActive = false;

		/// <summary>
		/// Shared by all three bounce kinds so each bounce spawns its splash once. Every bounce
		/// start resets it, except the start written by Damage.
		/// </summary>
		private bool _shipSplashEffectPlayed = false;

		/// <summary>
		/// Added to SHIP_STARTING_CANNONS to cap how many cannons a local ship may fire. Cleared on
		/// reset and on sinking.
		/// </summary>
		public int ExtraCannons = 0;

		private DateTime _cooldownStart = DateTime.MinValue;
		/// <summary>
		/// Cooldown before the next manual shot. It is 500 until the first shot, after which Shoot
		/// recomputes it from _baseCooldownDuration.
		/// </summary>
		private int _cooldownDuration = 500;
		private int _baseCooldownDuration = 1000;

		private string _shootSingleSound;
		private string _shootMultipleSound;

		/// <summary>
		/// Per-ship counter; the first projectile gets 1.
		/// </summary>
		private int _projectileId = 0;

		/// <summary>
		/// One array shared by every ship and reused on each OnTakeDamage and OnKilled call.
		/// Listeners see its contents only during the call.
		/// </summary>
		private static int[] _damageParameters = new int[5];

        /// <summary>
        /// Written with DateTime.MinValue by Reset and both respawns, so top speed applies at once
        /// afterwards.
        /// </summary>
        private DateTime _lastActionThatDelayTopSpeed = DateTime.UtcNow;
        /// <summary>
        /// Default value is DateTime.MinValue, so the first auto-shot cooldown check always passes.
        /// </summary>
        private DateTime _lastAutoShot;
		/// <summary>
		/// Autoscripted ship shoots, int[] = {ClientId, NumberOfCannons, RandomSeed, LifeId}
		/// </summary>
		public Action<int[], Vector3, Vector3> OnAutoShoot = null;

		/// <summary>
		/// Ship is heading to resoawn somewhere
		/// GameObject -- The ship that respawns.
		/// </summary>
		public Action<GameObject> RespawnMe = null;

		/// <summary>
		/// Ship takes a hit with damage (so can miss, but wont deal damage).
		/// int[] = {ShipId, RemainingHearts, DamagerId, DamagerLifeId, ProjectileId}
		/// Vector3 -- bounceTargetPosition, Vector3.zero if no wanted bounce sent
		/// </summary>
		public Action<int[], Vector3> OnTakeDamage = null;

        /// <summary>
        /// Ship is bouncing off something solid
        /// int -- ShipId
        /// Vector3 -- position
        /// int -- land turn state (keep track of this server-side so we can track the server-side sunk ship better
        /// </summary>
        public Action<int, Vector3, int> OnBounce = null;

        ///<summary>
        /// Called when ship is healed
        /// int -- Hearts after healing
        ///</summary>
        public Action<int> OnHeal = null;

        /// <summary>
        /// Called when ship sunk and ready to respawn
        /// int[] = {ShipId, killerId, DamagerLifeId, ProjectileId}
        /// Vector3 -- The position where it killed the player
        /// </summary>
        public Action<int[], Vector3> OnKilled = null;

        /// <summary>
        /// Called when ship respawned after /being killed
        /// int -- shipId
        /// Vector3 -- position
        /// float -- rotation in Y axis
        /// </summary>
        public Action<int, Vector3, float> OnRespawn = null;

        /// <summary>
        /// Called when ship gets a heart pickup
        /// int -- shipId
        /// int -- index of pickup heart
        /// </summary>
        public Action<int, int> OnHeartPickup = null;

        /// <summary>
        /// Called when ship gets a coin pickup
        /// int -- shipId
        /// int -- index of pickup coin
        /// </summary>
        public Action<int, int> OnCoinPickup = null;

        /// <summary>
        /// Called when ship barrelrolls
        /// There is no starting position, it differs per ship and between servers
        /// But since this is a turn, you can just send the turn value and destination
        /// int -- shipId
        /// Vector3 -- targetPoint
        /// int -- isRight, 0 is left, 1 is right
        /// </summary>
        public Action<int, Vector3, int> OnBarrelRoll = null;

		private Player _player;
		private Bot _bot;
		private PirateHunter _pirateHunter;

        /// <summary>
        /// Provides the Id and LifeId stamped on projectiles and passed to every event.
        /// </summary>
        public Client ShipClient;

        /// <summary>
        /// Start point for the scripted onboarding moves; each move lerps from here.
        /// </summary>
        private Vector3 _fromPosition;

        /// <summary>
        /// Tracks whether the high-speed animation and sound are playing, so
        /// SetShipMeshBasedOnSpeed only switches them on a change.
        /// </summary>
        private bool _isRunningAtTopSpeed = false;

        /// <summary>
        /// This is used for the sunk animation (to get gravity on the ship)
        /// </summary>
        private Rigidbody fallOffTheWorldBody = null;

        private GameObject _rippleEmitterGameObject;
        private GameObject _flameEmitterGameObject;

        // Only used for ray directions during land collisions so no garbage is generated 
        private static List<Vector3> _dirList = null;

        /// <summary>
        /// Caches child components. The indices used below depend on the child hierarchy order that
        /// GetComponentsInChildren returns.
        /// </summary>
        public void Awake()
		{
			// our own mesh
			if (_meshRenderers == null)
			{
				// Kept if already filled, so calling Awake again does not re-query.
				_meshRenderers = GetComponentsInChildren<MeshRenderer>();
			}

			// The first Rigidbody in the children; it is only given gravity when the ship falls
			// off the world.
			fallOffTheWorldBody = gameObject.GetComponentInChildren<Rigidbody>();

			// damage
			ParticleSystem[] particlesystems = GetComponentsInChildren<ParticleSystem>(true);
			// Inactive systems are included, so index 0 is the flame/damage effect and index 2 the
			// ripples, counted over all children in hierarchy order.
			damageParticleEmitter = particlesystems[0];
            ripplesParticleEmitter = particlesystems[2];
            _rippleEmitterGameObject = ripplesParticleEmitter.gameObject;
            _flameEmitterGameObject = damageParticleEmitter.gameObject;

            // control
            _player = gameObject.GetComponent<Player>();
			// animator
			shipAnimator = gameObject.GetComponentsInChildren<Animator>()[0];

			// control
			_bot = gameObject.GetComponent<Bot>();
			// Any of _player, _bot or _pirateHunter being present makes the ship locally
			// controlled in Start.
			_pirateHunter = gameObject.GetComponent<PirateHunter>();

            // Path generation during boat collisions
            if (_dirList == null)
            {
                // The ray directions are forward-right and forward-left at 45 degrees in local
                // space. RadarSearch rotates them by the ship's yaw, and index 0 must stay the
                // right-hand ray.
                _dirList = new List<Vector3>();
                _dirList.Add(new Vector3(1f, 0f, 1f));
                _dirList.Add(new Vector3(-1f, 0f, 1f));
            }
		}

		/// <summary>
		/// Restores a ship to its spawn state: full hearts, no bounces, turns, cannons or cooldown,
		/// and top speed allowed at once. Unity also calls a method of this name on components in
		/// the editor.
		/// </summary>
		public void Reset()
		{
			Hearts = (SHIP_STARTING_HEARTS);

			_isAiming = false;

			_takenDamageStart = DateTime.MinValue;
			_respawning = false;
			_sunkTime = DateTime.MinValue;

            _startedTurn = DateTime.MinValue;
			_endedTurn = DateTime.MinValue;
			_turnCounter = 0;
			
			_startedLandBounce = DateTime.MinValue;
			_landBounceActive = false;
            _landTurnState = 0;

            _startedBulletBounce = DateTime.MinValue;
            _bulletBounceActive = false;

            _startedBarrelRollBounce = DateTime.MinValue;
            _barrelRollBounceActive = false;

            ExtraCannons = 0;
			_cooldownStart = DateTime.MinValue;

			_lastActionThatDelayTopSpeed = DateTime.MinValue;
		}

		/// <summary>
		/// Toggling aim in either direction restarts the 2500 ms wait before top speed.
		/// </summary>
		public void setIsAiming(bool aiming)
		{
			_isAiming = aiming;
            _lastActionThatDelayTopSpeed = DateTime.UtcNow;
		}

		/// <summary>
		/// use this for early init
		/// </summary>
		public void Start()
		{
			// Remote copies have none of these components and so stay LocallyControlled = false.
			if (_player != null || _bot != null || _pirateHunter != null)
			{
				LocallyControlled = true;
			}

            // Seeds the onboarding start point from the spawn position.
            _fromPosition = transform.position;
        }
        
		/// <summary>
		/// Drops top speed now. MoveForward returns to top speed 2500 ms from this call.
		/// </summary>
		public void StartCountdownToTopSpeed()
		{
			_isRunningAtTopSpeed = false;
			_lastActionThatDelayTopSpeed = DateTime.UtcNow;
		}

		/// <summary>
		/// Shifts the timestamp by the network deltaTime. With deltaTime -0.3 the wait appears to
		/// have begun 0.3 s ago, leaving 2.2 s.
		/// </summary>
		private void StartCountdownToTopSpeed(float deltaTime)
		{
			_isRunningAtTopSpeed = false;
			// This doesnt matter much, the enemy ship will get set back by the real turn after a second from this turn
			_lastActionThatDelayTopSpeed = DateTime.UtcNow.AddSeconds(deltaTime);
		}

		/// <summary>
		/// Advances onboarding by one state, records its start time for MoveToPointOverTime and
		/// notifies the listener.
		/// </summary>
		public void MoveToNextOnboaringPhase()
		{
            // When leaving state 7, _fromPosition keeps the barrel-roll stop position that
            // StartBarrelRoll wrote, not the ship's current position.
            if (OnboardingState != 7) _fromPosition = transform.position;
            OnboardingState++;
            _onboardingStateTime = DateTime.UtcNow;
			if (OnNewOnboardingState != null) OnNewOnboardingState(OnboardingState);
        }

        /// <summary>
        /// Jumps to any state without notifying OnNewOnboardingState and without moving
        /// _fromPosition.
        /// </summary>
        public void SetOnboardingStage(int newStage)
        {
            OnboardingState = newStage;
            _onboardingStateTime = DateTime.UtcNow;
        }

		/// <summary>
		/// Moves linearly from _fromPosition to newPosition over timeToUse seconds, measured from
		/// the current state's start time. For example, state 1 uses 1.5 s, so at 0.75 s alpha is
		/// 0.5 and the ship is 3 units along z. Past the end it snaps to the target and advances
		/// the state, which makes that target the next _fromPosition.
		/// </summary>
		private void MoveToPointOverTime(Vector3 newPosition, double timeToUse) {
            TimeSpan timeSinceStart = DateTime.UtcNow - _onboardingStateTime;
            if (timeSinceStart.TotalSeconds <= timeToUse) {
                float alpha = (float)(timeSinceStart.TotalSeconds / timeToUse);
                transform.position = Vector3.Lerp(_fromPosition, newPosition, alpha);
            }
            else {
                transform.position = newPosition;
                MoveToNextOnboaringPhase();
            }
        }

		/// <summary>
		/// The per-frame order matters. Turn expiry and bounce positions are applied before forward
		/// movement, and the onboarding override returns before normal speed, blink and world-edge
		/// handling.
		/// </summary>
		public void Update()
		{
            // While the game is paused, frames are skipped unless an onboarding listener is
            // attached.
            if (Time.timeScale <= 0f && OnNewOnboardingState == null) { return; }

            if (GameIsStated == false)
            {
                StopRipplesIfPlaying();

                return;
            }

            // Read once so all branches below act on the same answer for this frame.
            bool isRespawning = Respawning();

            // Middle for physics reset values
            if (fallOffTheWorldBody != null && fallOffTheWorldBody.useGravity == false && fallOffTheWorldBody.velocity != Vector3.zero) {
                // While gravity is off, leftover physics velocity is cleared so it cannot drift
                // the model.
                fallOffTheWorldBody.velocity = Vector3.zero;
                fallOffTheWorldBody.angularVelocity = Vector3.zero;
            }

            // Must run before the bounce checks, because a land bounce that starts this frame sets
            // _turnCounter to 2.
            TryResetTurnCounter();

            // Detect currently enacting state

            //Bullet bounce is checked first so it takes priority over the other bounces.
            bool modelCenterChanged = SetBounceBulletState();
            // Only one bounce is advanced per frame. A later kind is evaluated only when the
            // earlier one reports inactive, so its flag keeps its last value meanwhile.
            if (modelCenterChanged)
            {
                StopRipplesIfPlaying();
            }
            else
            {
                modelCenterChanged = SetBounceLandState();
                if (modelCenterChanged)
                {
                    StopRipplesIfPlaying();
                }
                else
                {
                    modelCenterChanged = SetBounceBarrelRollState();
                    if (modelCenterChanged)
                    {
                        StopRipplesIfPlaying();
                    }
                }
            }

            if (ripplesParticleEmitter != null) {
                // Aligns the ripple particles with the hull: a yaw of 90 degrees gives a start
                // rotation of 0 radians.
                ripplesParticleEmitter.startRotation = (transform.rotation.eulerAngles.y - 90f) * Mathf.Deg2Rad;
            }

            // --- This lines overrides ship movement and turns for the tutorial
            if (OnboardingState > 0 && _player != null)
            {
                // In onboarding, the odd states are timed scripted moves and the even ones mostly
                // wait on the player's turn checks.
                if (OnboardingState == 1) // Move straight x6 (Needed due to quickbar not displaying correct values if moving to next state instantly)
                {
                    MoveToPointOverTime(_fromPosition + new Vector3(0f, 0f, 6f), 1.5);
                }
                else if (OnboardingState == 2) // Turn left
                {
                    // The tutorial waits here until the player's own turn handling advances the
                    // state.
                    _player.CheckIfShipShouldTurn();
                    StopRipplesIfPlaying();
                }
                else if (OnboardingState == 3) // Move diagonal to x6, z6
                {
                    MoveToPointOverTime(_fromPosition + new Vector3(-6f, 0f, 6f), 1.5);
                    StartRipplesIfStopped();
                }
                else if (OnboardingState == 4 || OnboardingState == 5) // Move straight to x12, z12
                {
                    _player.CheckIfShipShouldTurn();
                    StopRipplesIfPlaying();
                }
                else if (OnboardingState == 6) // Move diagonal to x15, z15
                {
                    MoveToPointOverTime(_fromPosition + new Vector3(3f, 0f, 3f), 0.75);
                    StartRipplesIfStopped();
                }
                else if (OnboardingState == 7) // Activate barrel roll
                {
                    _player.CheckIfShipShouldTurn();
                    StopRipplesIfPlaying();
                }
                else if (OnboardingState == 8) // Move straight x21, z12
                {
                    // Wait for the barrel roll to end

                    StopRipplesIfPlaying();
                    // Advances as soon as the left barrel-roll animation is no longer the current
                    // state on layer 0.
                    if (!shipAnimator.GetCurrentAnimatorStateInfo(0).IsName("BarrelRollLeft")) {
                        MoveToNextOnboaringPhase();
                    }
                }
                else if (OnboardingState == 9) // Move diagonal to x27, z15
                {
                    MoveToPointOverTime(_fromPosition + new Vector3(4f, 0f, 4f), 1.0);
                    StartRipplesIfStopped();
                }
                else if (OnboardingState == 10) // Wait for bullet/rocket(dependant on ammo type) to hit ship
                {
                    _player.CheckIfShipShouldTurn();
                    StopRipplesIfPlaying();
                }
                else if (OnboardingState == 11) // Bump on barriers
                {
                    StopRipplesIfPlaying();
                }

                // Until state 12, normal movement, the blink and the world-edge check are skipped.
                // States 12 and above fall through to regular play.
                if (OnboardingState < 12)
                {
                    StartRipplesIfStopped();

                    return;
                }
            }
            // ---

            //Ships only go top speed if there has been no turn and they haven't reenacted a turn within the last second
            if ((CurrentlyInTurn() && _turnCounter > 1) || Hearts <= 0 || isRespawning == true) {
                // Double or bounce turns, being dead and respawning all keep restarting the
                // top-speed wait, so the ship cannot reach top speed during them.
                StartCountdownToTopSpeed();
            }

            // Remote ships also move forward every frame here; the network calls only correct
            // turns, bounces and positions.
            if (!isRespawning) {
                MoveForward();
                StartRipplesIfStopped();
            }

            
			DateTime currentTime = DateTime.UtcNow;

            // During the 4 s wait the model stays hidden, unless gravity is on and it is falling
            // off the world.
            if (isRespawning == true) {
                if (fallOffTheWorldBody != null && fallOffTheWorldBody.useGravity == false) {
                    for (int i = 0; i < _meshRenderers.Length; i ++) {
                        _meshRenderers[i].enabled = false;
                    }
                }

                StopRipplesIfPlaying();
            }
			else if (_respawning == true)
			{
				// Reached on the first frame after the 4 s wait has ended.
				Respawn();
				StopRipplesIfPlaying();
			}
			else if ((currentTime - _takenDamageStart).TotalMilliseconds <= SHIP_DAMAGE_ANIMATION_TIME_MS)
			{
				// Blink example: at 300 ms the phase is 300 / 125 = 2, which is even, so the ship
				// is hidden; at 400 ms the phase is 3, so it is visible.
				int msSinceDamage = (int)(currentTime - _takenDamageStart).TotalMilliseconds;

				bool visible = ((msSinceDamage / SHIP_DAMAGE_ANIMATION_BLINK_TIME_MS) % 2) == 1;

				for (int i = 0; i < _meshRenderers.Length; i ++)
				{
					_meshRenderers[i].enabled = visible;
				}
			}
			else
			{
				//If the player has durings it's damage animation, reenable the renderer so other animations .enabled = false will still be drawn.
				if (_meshRenderers[0].enabled == false)
				{
					// Only the first renderer is checked, since the blink always switches all of
					// them together.
					for (int i = 0; i < _meshRenderers.Length; i ++)
					{
						_meshRenderers[i].enabled = true;
					}
				}
			}

            // Runs after movement, so the distance check sees this frame's position.
            DieOnWorldsEnd();

            if (_player != null)
            {
                // Lets the player's input turn the ship after this frame's movement.
                _player.CheckIfShipShouldTurn();
            }
		}

        private void StopRipplesIfPlaying()
        {
            if (ripplesParticleEmitter != null && ripplesParticleEmitter.isPlaying == true)
            {
                ripplesParticleEmitter.Stop(true);
            }
        }

        public void StartRipplesIfStopped()
        {
            if (ripplesParticleEmitter != null && ripplesParticleEmitter.isPlaying == false)
            {
                ripplesParticleEmitter.Play(true);
            }
        }

		/// <summary>
		/// True for 4000 ms after _sunkTime. A future _sunkTime set through SetTimeUntilAliveAgain
		/// extends it.
		/// </summary>
		public bool Respawning()
		{
			return (DateTime.UtcNow - _sunkTime).TotalMilliseconds < SHIP_RESPAWN_TIME_MS;
		}

		public void SetTimeUntilAliveAgain(DateTime newSunkTime)
		{
			_sunkTime = newSunkTime;
		}

		/// <summary>
		/// Returns the whole seconds elapsed since _sunkTime, truncated. For example, 2500 ms gives
		/// 2.
		/// </summary>
		public int GetTimeUntilAliveAgain()
		{
            return (int)((DateTime.UtcNow - _sunkTime).TotalMilliseconds / 1000);
		}

		public double MillisecondsSinceLastShot()
		{
			return (DateTime.UtcNow - _cooldownStart).TotalMilliseconds;
		}

		/// <summary>
		/// Remote ships always accept shots, because their shot timing comes from the sender.
		/// </summary>
		public bool CanShoot()
		{
			if (LocallyControlled == false)
			{
				return true;
			}

			if (Respawning() == true)
			{
				return false;
			}
			
			// Strictly greater, so a shot exactly at the cooldown boundary is refused.
			return (MillisecondsSinceLastShot() > _cooldownDuration);
		}

		/// <summary>
		/// Increments before returning, so ids start at 1 and rise by one for each projectile fired
		/// by this ship.
		/// </summary>
		public int GetNextProjectileId()
		{
            _projectileId = _projectileId + 1;

			return _projectileId;
		}

		/// <summary>
		/// Fires a volley that can be reproduced from the seed and cannon count. It checks the
		/// cooldown, seeds the generator, spawns pooled projectiles with spread, shifts them
		/// forward by any lag, then sets the next cooldown, the top-speed wait, the animation and
		/// the sound. Returns false when the shot is refused.
		/// </summary>
		public bool Shoot(int numberOfCannons, int randomSeed, Vector3 startPosition, Vector3 direction, float deltaTime, int lifeId, bool enemyProjectile)
		{
			// This shoot function is synced with randoms

			if (CanShoot() == false)
			{
				return false;
			}
			
			// Remote ships skip this cap, since their cannon count comes from the sender.
			int maxNumberOfCannons = SHIP_STARTING_CANNONS + ExtraCannons;

			// Needed because our server has to control this
			if (LocallyControlled == true && numberOfCannons > maxNumberOfCannons)
			{
				Debug.LogError("Trying to shoot with too many guns");
				return false;
			}

			// Cannons left unused; each one shortens the next cooldown by 125 ms.
			int missingCannons = maxNumberOfCannons - numberOfCannons;
			
			// Seeding Unity's global generator makes the Random.Range spreads below match on every
			// client given the same seed.
			Random.seed = randomSeed;
            
			// Each projectile deviates up to plus or minus (n - 1) * 5 degrees. For example, 3
			// cannons give a spread of up to 10 degrees either side, and 1 cannon gives 0.
			float spreadWithin = (numberOfCannons - 1f) * 5f;
			int ammoType = SocialServerInterface.Singleton().Data().GetAmmoTypeFromShipPrestige(ShipPrestige);

			ProjectileSalvo projectileSalvo = null;
			if (_player) {
				projectileSalvo = new ProjectileSalvo();
				// Shot direction relative to the hull, wrapped into 0 to 360. For example, an aim
				// yaw of 30 with a ship yaw of 90 gives -60, which becomes 300. One salvo object
				// is shared by every projectile of the volley.
				projectileSalvo.ShootingDirection = Quaternion.LookRotation(direction).eulerAngles.y - transform.rotation.eulerAngles.y;
				if (projectileSalvo.ShootingDirection < 0) { projectileSalvo.ShootingDirection += 360; }
			}

			for (int i = 0; i < numberOfCannons; i ++)
			{
				float singleSpread = Random.Range(-spreadWithin, spreadWithin);

				// Projectiles come from a pool and are reset below, because reused objects keep
				// their old position, rotation and velocity.
				GameObject projectilePrefab = (enemyProjectile ? PoolObject.Singleton().GetEnemyProjectilePrefabAndActivate() : PoolObject.Singleton().GetMyProjectilePrefabAndActivate());
				projectilePrefab.transform.position = startPosition;
                projectilePrefab.transform.rotation = Quaternion.identity;

                // Flattens the aim to the water plane before it is normalized for each projectile.
                direction.y = 0f;

				Rigidbody projectileRigidBody = projectilePrefab.GetComponent<Rigidbody>();
				projectileRigidBody.useGravity = false;
				projectileRigidBody.velocity = Vector3.zero;
                projectileRigidBody.angularVelocity = UnityEngine.Vector3.zero;

				Projectile projectile = projectilePrefab.GetComponent<Projectile>();
				// A negative deltaTime means the shot happened in the past. SecondsLived then
				// starts positive, and the projectile is advanced by that many seconds just below.
				projectile.SecondsLived = -deltaTime;
				projectile.TargetingDirection = Quaternion.AngleAxis(singleSpread, Vector3.up) * direction.normalized;
				projectile.SetMeshRotation();
				projectile.OwnerIdentity = ShipClient.Id;
				projectile.OwnerLifeId = lifeId;
				projectile.SetAmmoType(ShipAmmoType); // We set this only for network data passing about what ship shot what and at what
				// Each projectile takes a fresh id, so a volley of 3 uses three consecutive ids.
				projectile.ProjectileId = GetNextProjectileId();
				projectile.AddTrailAndSetProjectileMesh(ammoType);

				if (_player && projectileSalvo != null) {
					_player.SetPlayerSalvo(projectile.ProjectileId, projectileSalvo);
				}

				if (deltaTime < 0)
				{
					// Move x forwards in regards to usual delta time (lag) forward and magnify that by the speed (direction is normalized)
					projectile.MoveForward(-deltaTime);
				}
			}
			
			// Next cooldown example: with 2 extra cannons the maximum is 4, so firing 2 leaves 2
			// unused and the cooldown is 1000 - 125 * 2 = 750 ms. Firing all 4 gives 1000 ms.
			_cooldownStart = DateTime.UtcNow;
			_cooldownDuration = _baseCooldownDuration - SHIP_DAMAGE_ANIMATION_BLINK_TIME_MS * missingCannons;

			// Firing drops the ship out of top speed and restarts the 2500 ms wait.
			StartCountdownToTopSpeed();

			// animations
			shipAnimator.Play("ShipShoot", 0, 0);

		    if (_player)
            {
                // More than 2 cannons plays the multiple-shot sound. Ships other than the player
                // use the event with "Enemy" appended, played at this ship's position.
                if (numberOfCannons > 2)
                {
                    SoundPlayer.Play(_shootMultipleSound);
                }
                else
                {
                    SoundPlayer.Play(_shootSingleSound);
                }
            }
            else
            {
                if (numberOfCannons > 2)
                {
                    SoundPlayer.Play(_shootMultipleSound + "Enemy", gameObject);
                }
                else
                {
                    SoundPlayer.Play(_shootSingleSound + "Enemy", gameObject);
                }
            }
			

			return true;
		}

		/// <summary>
		/// Single-volley counterpart of Shoot used by UpdateAutoCannons. It has no CanShoot check,
		/// no cannon cap and no lag shift, and it does not touch _cooldownStart or the top-speed
		/// wait, so manual shots are not delayed by it.
		/// </summary>
		public void AutoShoot(int numberOfCannons, int randomSeed, Vector3 startPosition, Vector3 direction, int lifeId, bool enemyProjectile)
		{
			Random.seed = randomSeed;
            
			float spreadWithin = (numberOfCannons - 1f) * 5f;
			int ammoType = SocialServerInterface.Singleton().Data().GetAmmoTypeFromShipPrestige(ShipPrestige);

            ProjectileSalvo projectileSalvo = null;
            if (_player) {
                projectileSalvo = new ProjectileSalvo();
                projectileSalvo.ShootingDirection = Quaternion.LookRotation(direction).eulerAngles.y - transform.rotation.eulerAngles.y;
                if (projectileSalvo.ShootingDirection < 0) { projectileSalvo.ShootingDirection += 360; }
            }

            for (int i = 0; i < numberOfCannons; i++)
			{
				float singleSpread = Random.Range(-spreadWithin, spreadWithin);

				GameObject projectilePrefab = (enemyProjectile ? PoolObject.Singleton().GetEnemyProjectilePrefabAndActivate() : PoolObject.Singleton().GetMyProjectilePrefabAndActivate());
				projectilePrefab.transform.position = startPosition;
                projectilePrefab.transform.rotation = Quaternion.identity;

                direction.y = 0f;

				Rigidbody projectileRigidBody = projectilePrefab.GetComponent<Rigidbody>();
				projectileRigidBody.useGravity = false;
				projectileRigidBody.velocity = Vector3.zero;
                projectileRigidBody.angularVelocity = UnityEngine.Vector3.zero;

				Projectile projectile = projectilePrefab.GetComponent<Projectile>();
				// Auto shots carry no lag compensation, so projectiles start fresh at the muzzle.
				projectile.SecondsLived = 0;
				projectile.TargetingDirection = Quaternion.AngleAxis(singleSpread, Vector3.up) * direction.normalized;
				projectile.SetMeshRotation();
				projectile.OwnerIdentity = ShipClient.Id;
				projectile.OwnerLifeId = lifeId;
				projectile.SetAmmoType(ShipAmmoType); // We set this only for network data passing about what ship shot what and at what
				projectile.ProjectileId = GetNextProjectileId();
				projectile.AddTrailAndSetProjectileMesh(ammoType);

                if (_player && projectileSalvo != null) {
                    _player.SetPlayerSalvo(projectile.ProjectileId, projectileSalvo);
                }
            }

			// animations
			shipAnimator.Play("ShipShoot", 0, 0);

            if (_player)
            {
                SoundPlayer.Play(_shootSingleSound);
            }
            else
            {
                SoundPlayer.Play(_shootSingleSound + "Enemy", gameObject);
            }
        }

		/// <summary>
		/// A ship with 8 extra cannons is at the cap; AddOneCannon then does nothing.
		/// </summary>
		public bool CanAddOneExtraCannon()
		{
			return (ExtraCannons < SHIP_MAX_EXTRA_CANNONS);
		}

		public void AddOneCannon()
		{
			if (CanAddOneExtraCannon())
			{
				ExtraCannons ++;
			}
		}

		/// <summary>
		/// Picks the sound event names for Shoot and AutoShoot. An unrecognised ammo type leaves
		/// the previous names in place.
		/// </summary>
		public void SetShipShootSounds(int ammoType)
		{
			if (ammoType == (int)PlayerAmmo.Type.BULLET)
			{
				_shootSingleSound = "Sfx/Shoot";
				_shootMultipleSound = "Sfx/ShootMultiple";
			}
			else if (ammoType == (int)PlayerAmmo.Type.ROCKET)
			{
				_shootSingleSound = "Sfx/ShootRocket";
				_shootMultipleSound = "Sfx/ShootMultipleRocket";
			}
			else if (ammoType == (int)PlayerAmmo.Type.TORPEDO)
			{
				_shootSingleSound = "Sfx/ShootTorpedo";
				_shootMultipleSound = "Sfx/ShootMultipleTorpedo";
            }
			else if (ammoType == (int)PlayerAmmo.Type.PULSE_LASER) 
			{
				_shootSingleSound = "Sfx/ShootLaser";
				_shootMultipleSound = "Sfx/ShootMultipleLaser";
            }
		}

		/// <summary>
		/// Shows a hit reported from elsewhere without changing Hearts: it plays the explosion,
		/// restarts the blink and optionally starts a bullet bounce toward the given point.
		/// </summary>
		public void SetTakenDamageNow(Vector3 bounceTargetPosition, int remainingHearts)
		{
            Projectile.PlayExposionAnimation(transform.position);
            _takenDamageStart = DateTime.UtcNow;

            // Vector3.zero is the agreed marker for "no bounce", matching what Damage sends.
            if (bounceTargetPosition != Vector3.zero)
            {
                _bulletBounceStartPosition = transform.position;
                _bulletBounceStopPosition = bounceTargetPosition;
                _startedBulletBounce = DateTime.UtcNow;
                _shipSplashEffectPlayed = false;
            }

            // At 1 remaining heart the damage flames start, as in Damage.
            if (remainingHearts == 1)
            {
                damageParticleEmitter.Play(true);
            }
		}

		/// <summary>
		/// Returns false for non-positive amounts and for dead ships. Remote ships only stop the
		/// flames and return true, so the caller treats the heal as accepted.
		/// </summary>
		public bool Heal(int healPoints)
		{
			if (healPoints <= 0)
			{
				Debug.LogError("Trying to heal negative/zero healpoints " + healPoints);
				return false;
			}

			if (Hearts <= 0)
			{
				return false;
			}

			// Any successful heal puts out the flames, since Hearts can no longer be 1 afterwards
			// when the cap is 3 and at least 1 is added.
			damageParticleEmitter.Stop(true);

			if (LocallyControlled == false)
			{
				return true;
			}

			// Healing starts the blink, which also blocks Damage for the next 1000 ms.
			_takenDamageStart = DateTime.UtcNow;

			Hearts += healPoints;
			// For example, 3 hearts plus 1 clamps back to 3. OnHeal still fires and true is still
			// returned.
			if (Hearts > SHIP_STARTING_HEARTS)
			{
				Hearts = SHIP_STARTING_HEARTS;
			}

            if (OnHeal != null)
            {
                OnHeal(Hearts);
            }

			return true;
		}

		/// <summary>
		/// Applies a hit on a locally controlled ship. It rejects non-positive damage, dead ships
		/// and hits during the 1000 ms blink, subtracts hearts, and then either sinks the ship and
		/// raises OnKilled or starts a knock-back and raises OnTakeDamage. Returns true when the
		/// hit counted.
		/// </summary>
		public bool Damage(int damage, int damagerId, Vector3 bulletDirection, int damagerLifeId, int projectileId)
		{
			if (damage <= 0)
			{
				Debug.LogError("Trying to damage negative/zero damage " + damage);
				return false;
			}

			if (Hearts <= 0)
			{
				return false;
			}

			DateTime currentTime = DateTime.UtcNow;

			// Immunity window: any damage, heal or respawn within the last 1000 ms makes this hit
			// miss.
			if ((currentTime - _takenDamageStart).TotalMilliseconds <= SHIP_DAMAGE_ANIMATION_TIME_MS)
			{
				return false;
			}

			// For a remote ship the hit counts, but its hearts are managed by its owner.
			if (LocallyControlled == false)
			{
				return true;
			}

			_takenDamageStart = DateTime.UtcNow;

			// For example, 3 hearts minus 2 gives 1, which starts the flames. The world edge deals
			// 3, taking the ship to 0 and sinking it.
			Hearts -= damage;

			// Checked before the clamp, so only landing exactly on 1 starts the flames.
			if (Hearts == 1)
            {
                damageParticleEmitter.Play(true);
            }

			if (Hearts < 0)
			{
				Hearts = 0;
			}

			// On death no bounce is started; OnKilled gets the first four entries of the shared
			// array.
			if (Hearts <= 0)
			{
				SinkShip(damagerId);

				if (OnKilled != null)
				{
                    // These values are overwritten on the next call by any ship.
                    _damageParameters[0] = ShipClient.Id;
					_damageParameters[1] = damagerId;
					_damageParameters[2] = damagerLifeId;
					_damageParameters[3] = projectileId;

					// Reports the position at the moment of sinking.
					OnKilled(_damageParameters, transform.position);
				}

                if (OnboardingState == 10)
                {
                    MoveToNextOnboaringPhase();
                }
			}
			else
			{
				// bulletDirection scaled by 4 gives the knock-back target. A unit direction
				// (1,0,0) from (10,0,5) targets (14,0,5).
				if (bulletDirection != Vector3.zero) {
					_bulletBounceStartPosition = transform.position;
					_bulletBounceStopPosition = bulletDirection * SHIP_BULLET_BOUNCE_DISTANCE + transform.position;
					_startedBulletBounce = DateTime.UtcNow;
				}
				else {
					// With no direction, no bounce starts here; the zero stop position tells
					// OnTakeDamage listeners to skip the bounce.
					_bulletBounceStopPosition = Vector3.zero;
				}

				if (OnTakeDamage != null)
				{
					_damageParameters[0] = ShipClient.Id;
					_damageParameters[1] = Hearts;
					_damageParameters[2] = damagerId;
					_damageParameters[3] = damagerLifeId;
					_damageParameters[4] = projectileId;

					OnTakeDamage(_damageParameters, _bulletBounceStopPosition);
				}
			}

			return true;
		}

		/// <summary>
		/// Starts the 4 s death wait. The end-of-world killer makes the model tumble off with
		/// physics; any other killer hides the model behind the pooled explosion.
		/// </summary>
		public void PlayDeathAnimation(Vector3 position, int killerId)
		{
			if (killerId == Ship.ID_END_OF_THE_WORLD)
			{
				fallOffTheWorldBody.useGravity = true;
				// Random spin of -1 to 1 rad/s on each axis.
				fallOffTheWorldBody.angularVelocity = new Vector3(Random.value * 2f - 1f, Random.value * 2f - 1f, Random.value * 2f - 1f);
				// The ship is thrown outward from the world origin at 6 units/s plus 2 units/s
				// upward, so it falls beyond the edge. The camera stops following so the fall is
				// visible.
				fallOffTheWorldBody.velocity = (position.normalized * 6f) + (Vector3.up * 2f);
				if (_player != null && _player.PlayerCamera != null)
				{
					_player.PlayerCamera.SetFollowObject(null, null);
				}
			}
			else
			{
				damageParticleEmitter.Stop(true);

				// The pooled effect may be unavailable, in which case only the model is hidden.
				GameObject deathPrefab = PoolObject.Singleton().GetDeathPrefabAndActivate();
				if (deathPrefab)
				{
					deathPrefab.transform.position = position;
				}
				
				for (int i = 0; i < _meshRenderers.Length; i ++)
				{
					_meshRenderers[i].enabled = false;
				}
			}

			// Both branches start the wait. Update calls Respawn once Respawning() turns false
			// with _respawning still set.
			_sunkTime = DateTime.UtcNow;
			_respawning = true;
		}

        /// <summary>
        /// Spawns one pooled skull per reward point, scattered up to 1.5 units around the position
        /// and 1 unit above it.
        /// </summary>
        public void PlaySkullAnimation(Vector3 position, int skullReward)
        {
            for (int i = 0; i < skullReward; i++)
            {
                GameObject skullPrefab = PoolObject.Singleton().GetSkullPrefabAndActivate();
                if (skullPrefab)
                {
                    skullPrefab.transform.position = position + new Vector3(Random.Range(-1.5f, 1.5f), 1f, Random.Range(-1.5f, 1.5f));
                }
            }
        }

        /// <summary>
        /// Same scatter pattern as the skulls, but tighter (0.5 units) and around the ship.
        /// </summary>
        public void PlayHeartAnimation() {
            GameObject heartPrefab = PoolObject.Singleton().GetHeartPrefabAndActivate();
            if (heartPrefab) {
                heartPrefab.transform.position = transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 1f, Random.Range(-0.5f, 0.5f));
            }
        }

        public void PlayCoinAnimation() {
            GameObject coinPrefab = PoolObject.Singleton().GetCoinPrefabAndActivate();
            if (coinPrefab) {
                coinPrefab.transform.position = transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 1f, Random.Range(-0.5f, 0.5f));
            }
        }

        /// <summary>
        /// The death effect runs on every copy. Cannon loss and the life change apply only on the
        /// controlling side.
        /// </summary>
        public void SinkShip(int killerId)
		{
			PlayDeathAnimation(transform.position, killerId);

			if (LocallyControlled == true)
			{
                ExtraCannons = 0;

				// The new LifeId is stamped on later projectiles and callbacks, so they are
				// distinguished from those of the previous life.
				ShipClient.LifeId = ShipClient.LifeId + 1;
			}
		}

		/// <summary>
		/// Revives a locally handled ship after the death wait: it restarts the blink as spawn
		/// protection, allows top speed at once, clears the flames, asks RespawnMe to place the
		/// ship, undoes the fall physics, refills hearts and reports the new position.
		/// </summary>
		public void Respawn()
		{
            // Gives 1000 ms of blinking and immunity to Damage after respawn.
            _takenDamageStart = DateTime.UtcNow;

			_lastActionThatDelayTopSpeed = DateTime.MinValue;

			_respawning = false;

			damageParticleEmitter.Stop(true);

			// Called before OnRespawn, so the position and yaw reported below are wherever this
			// listener left the ship.
			if (RespawnMe != null)
			{
				RespawnMe(gameObject);
			}

			if (fallOffTheWorldBody != null) {
				fallOffTheWorldBody.useGravity = false;
				fallOffTheWorldBody.velocity = Vector3.zero;
                fallOffTheWorldBody.angularVelocity = Vector3.zero;

				if (_player != null && _player.PlayerCamera != null)
				{
					// Reattaches the camera to the player and its second child transform.
					_player.PlayerCamera.SetFollowObject(_player.gameObject, _player.gameObject.transform.GetChild(1).gameObject);
				}
			}

			Hearts = SHIP_STARTING_HEARTS;

			if (OnRespawn != null)
			{
				OnRespawn(ShipClient.Id, transform.position, transform.rotation.eulerAngles.y);
			}

			if (_player != null)
			{
				SoundPlayer.Play("UI/Respawn");
			}
		}

		/// <summary>
		/// Remote counterpart of Respawn. The position parameter is not read here, and neither
		/// hearts nor callbacks are touched.
		/// </summary>
		public void NetworkRespawn(Vector3 position)
		{
			if (fallOffTheWorldBody != null) {
				fallOffTheWorldBody.useGravity = false;
				fallOffTheWorldBody.velocity = Vector3.zero;
                fallOffTheWorldBody.angularVelocity = Vector3.zero;
            }


			NetworkResetAllBouncingAndBarrelRolling ();
			_lastActionThatDelayTopSpeed = DateTime.MinValue;
			_takenDamageStart = DateTime.UtcNow;
			_respawning = false;

			for (int i = 0; i < _meshRenderers.Length; i ++)
			{
				_meshRenderers[i].enabled = true;
			}

			damageParticleEmitter.Stop(true);
		}

		/// <summary>
		/// Replays a turn from the network, clearing all bounces first so the turn is not
		/// overridden by one.
		/// </summary>
		public void NetworkTurn(int turnCounter, float deltaTime)
		{
            NetworkResetAllBouncingAndBarrelRolling();
			_turnCounter = turnCounter;

			// A negative deltaTime backdates the turn. At -0.2 the 0.75 s window has 0.55 s left.
			_startedTurn = DateTime.UtcNow.AddSeconds(deltaTime);
			
			// A count above 1 marks a double or bounce turn, which also restarts the top-speed
			// wait, as in Update.
			if (_turnCounter > 1)
			{
				StartCountdownToTopSpeed(deltaTime);
			}

			shipAnimator.Play("BounceShip", 0, 0);
		}

		/// <summary>
		/// Only the start times and flags are reset; the start and stop positions keep their old
		/// values until the next bounce writes them.
		/// </summary>
		private void NetworkResetAllBouncingAndBarrelRolling() {
			_startedBulletBounce = DateTime.MinValue;
			_bulletBounceActive = false;

			_startedBarrelRollBounce = DateTime.MinValue;
			_barrelRollBounceActive = false;

			_startedLandBounce = DateTime.MinValue;
			_landBounceActive = false;
		}

        /// <summary>
        /// Moves the ship along an active barrel roll and reports whether it is active. Progress is
        /// linear over 0.4 s, so at 0.2 s the ship is halfway. A splash plays once at 75 %, which
        /// is 0.3 s.
        /// </summary>
        public bool SetBounceBarrelRollState()
        {
            TimeSpan timeSinceStart = DateTime.UtcNow - _startedBarrelRollBounce;

            if (timeSinceStart.TotalSeconds <= SHIP_BARRELROLL_BOUNCE_TOTAL_SECONDS)
            {
                _barrelRollBounceActive = true;

                float alpha = (float)(timeSinceStart.TotalSeconds / SHIP_BARRELROLL_BOUNCE_TOTAL_SECONDS);
                transform.position = Vector3.Lerp(_barrelRollBounceStartPosition, _barrelRollBounceStopPosition, alpha);

                // Only the player's own ship plays the splash sound, but any ship can spawn the
                // splash effect.
                if (_shipSplashEffectPlayed == false && timeSinceStart.TotalSeconds >= SHIP_BARRELROLL_BOUNCE_TOTAL_SECONDS * 0.75)
                {
                    _shipSplashEffectPlayed = true;

                    if (_player != null)
                    {
                        SoundPlayer.Play("Sfx/Watersplash", gameObject);
                    }

                    // The splash is spawned only when the target point projects inside the main
                    // camera's screen rectangle.
                    Vector3 worldPos = Camera.main.WorldToScreenPoint(_barrelRollBounceStopPosition);
		            bool isOnscreen = worldPos.x >= 0 && worldPos.x <= Screen.width && worldPos.y >= 0 && worldPos.y <= Screen.height;
		            if (isOnscreen == true)
		            {
		                GameObject shipSplashPrefab = PoolObject.Singleton().GetShipSplashPrefabAndActivate();
		                if (shipSplashPrefab)
		                {
		                    shipSplashPrefab.transform.position = _barrelRollBounceStopPosition + transform.forward;
		                }
		            }
                }
            }
            else
            {
                _barrelRollBounceActive = false;
            }

            return _barrelRollBounceActive;
        }
        /// <summary>
        /// Starts a barrel roll 5 units to the side. A locally controlled ship refuses while the
        /// roll cooldown runs or a land or bullet bounce is active. The sideways slide itself runs
        /// in SetBounceBarrelRollState on the next frames.
        /// </summary>
        public void StartBarrelRoll(bool isRight)
        {
            if (LocallyControlled)
            {
                // For example, a roll started 500 ms ago is still under the 700 ms cooldown, so
                // the call returns without rolling.
                if ((DateTime.UtcNow - _startedBarrelRollBounce).TotalMilliseconds < SHIP_BARRELROLL_BOUNCE_COOLDOWN_MS
                    || _landBounceActive == true
                    || _bulletBounceActive == true)
                {
                    return;
                }
            }

            if (isRight == true)
            {
                shipAnimator.Play("BarrelRollRight", 0, 0);
                // The stop point is computed from the current heading, so a roll started mid-turn
                // goes along the hull's current right axis.
                _barrelRollBounceStopPosition = transform.position + transform.right
                    * SHIP_BARRELROLL_BOUNCE_DISTANCE;
            }
            else
            {
                shipAnimator.Play("BarrelRollLeft", 0, 0);
                _barrelRollBounceStopPosition = transform.position + transform.right * -1
                    * SHIP_BARRELROLL_BOUNCE_DISTANCE;
            }

            if (_player)
            {
                SoundPlayer.Play("Sfx/Barrel");
            }

            _shipSplashEffectPlayed = false;
            _barrelRollBounceStartPosition = transform.position;
            _startedBarrelRollBounce = DateTime.UtcNow;

            // During onboarding state 7 the next scripted move must start where the roll ends.
            if (OnboardingState == 7)
            {
                _fromPosition = _barrelRollBounceStopPosition;
            }

            // The start position is not sent: each copy slides from wherever it is toward the same
            // target.
            if (LocallyControlled == true && OnBarrelRoll != null)
            {
                OnBarrelRoll(ShipClient.Id, _barrelRollBounceStopPosition, isRight == true ? 1 : 0);
            }
        }

        /// <summary>
        /// Replays a barrel roll from the network without the cooldown or bounce checks. A negative
        /// deltaTime backdates the start so the roll finishes on time.
        /// </summary>
        public void NetworkStartBarrelRoll(bool isRight, Vector3 targetPosition, float deltaTime)
        {
            if (isRight == true)
            {
                shipAnimator.Play("BarrelRollRight", 0, 0);
            }
            else
            {
                shipAnimator.Play("BarrelRollLeft", 0, 0);
            }

            _barrelRollBounceStopPosition = targetPosition;
            _barrelRollBounceStartPosition = transform.position;
            _startedBarrelRollBounce = DateTime.UtcNow.AddSeconds(deltaTime);
        }

        /// <summary>
        /// Moves the ship along an active land bounce and reports whether it is active. On the
        /// bounce's first frame it also registers a turn, plays the hit animation and applies the
        /// 45-degree turn chosen by _landTurnState.
        /// </summary>
        public bool SetBounceLandState()
        {
            TimeSpan timeSinceStart = DateTime.UtcNow - _startedLandBounce;

            if (timeSinceStart.TotalSeconds <= SHIP_LAND_BOUNCE_TOTAL_SECONDS)
            {
                float alpha = (float)(timeSinceStart.TotalSeconds / SHIP_LAND_BOUNCE_TOTAL_SECONDS);

                // This block runs once per bounce, because the flag stays true until the 0.25 s
                // have passed.
                if (_landBounceActive == false)
                {
                    _landBounceActive = true;

                    UpdateTurnState();
                    // Forcing 2 marks a bounce turn. Update then keeps the top-speed wait
                    // restarting until TryResetTurnCounter clears it 0.75 s later.
                    _turnCounter = 2; // Set it to 2 so it wont auto adjust later

                    shipAnimator.Play("HitBounceShip", 0, 0);

                    // State 1 means land was found on the right ray, so the ship turns 45 degrees
                    // left; -1 turns it right.
                    if (_landTurnState == 1) {
                        transform.Rotate(Vector3.up, -45f);
                    } else if (_landTurnState == -1) {
                        transform.Rotate(Vector3.up, 45f);
                    }
                }

                // The splash fires once past 85 % of the bounce, which is about 0.21 s.
                if (_shipSplashEffectPlayed == false && timeSinceStart.TotalSeconds >= SHIP_LAND_BOUNCE_TOTAL_SECONDS * 0.85)
                {
                    _shipSplashEffectPlayed = true;

                    Vector3 worldPos = Camera.main.WorldToScreenPoint(_landBounceStopPosition);
                    bool isOnscreen = worldPos.x >= 0 && worldPos.x <= Screen.width && worldPos.y >= 0 && worldPos.y <= Screen.height;
                    if (isOnscreen == true)
                    {
                        GameObject shipSplashPrefab = PoolObject.Singleton().GetShipSplashPrefabAndActivate();
                        if (shipSplashPrefab)
                        {
							shipSplashPrefab.transform.position = _landBounceStopPosition + transform.forward;
                        }
                    }
                }

                // Linear progress: halfway through, at 0.125 s, the ship has moved 0.75 of the 1.5
                // units.
                transform.position = Vector3.Lerp(_landBounceStartPosition, _landBounceStopPosition, alpha);
            }
            else
            {
                _landBounceActive = false;
            }

            return _landBounceActive;
        }

        /// <summary>
        /// Moves the ship along an active bullet knock-back and reports whether it is active.
        /// Progress is linear over 0.75 s, and the splash fires once past 85 %, at about 0.64 s.
        /// </summary>
        public bool SetBounceBulletState()
		{
			TimeSpan timeSinceStart = DateTime.UtcNow - _startedBulletBounce;
			
			if (timeSinceStart.TotalSeconds <= SHIP_BULLET_BOUNCE_TOTAL_SECONDS)
			{
				float alpha = (float)(timeSinceStart.TotalSeconds / SHIP_BULLET_BOUNCE_TOTAL_SECONDS);

				if (_bulletBounceActive == false)
				{
					_bulletBounceActive = true;

					// The hit animation starts at the same normalized point as the movement, so a
					// bounce joined late, for example through a backdated start, stays in step.
					shipAnimator.Play("HitBounceShip", 0, alpha);
				}

				transform.position = Vector3.Lerp(_bulletBounceStartPosition, _bulletBounceStopPosition, alpha);

				if (_shipSplashEffectPlayed == false && timeSinceStart.TotalSeconds >= SHIP_BULLET_BOUNCE_TOTAL_SECONDS * 0.85)
				{
					_shipSplashEffectPlayed = true;

					Vector3 worldPos = Camera.main.WorldToScreenPoint(_bulletBounceStopPosition);
					bool isOnscreen = worldPos.x >= 0 && worldPos.x <= Screen.width && worldPos.y >= 0 && worldPos.y <= Screen.height;
					if (isOnscreen == true)
					{
						GameObject shipSplashPrefab = PoolObject.Singleton().GetShipSplashPrefabAndActivate();
						if (shipSplashPrefab)
						{
							shipSplashPrefab.transform.position = _bulletBounceStopPosition + transform.forward;
						}
					}
				}
			}
			else
			{
				_bulletBounceActive = false;
			}

			return _bulletBounceActive;
		}

		/// <summary>
		/// Used in PlayerCamera to check if the position should be hard set or continued the old position
		/// </summary>
		public bool HardSetCameraPosition()
		{
			// True only when no turn is running and more than 0.25 s have passed since the last
			// turn window closed.
			if (_turnCounter == 0 && (DateTime.UtcNow - _endedTurn).TotalSeconds > SHIP_TURN_COOLDOWN_SECONDS)
            {
                return true;
            }

            return false;
		}
		/// <summary>
		/// Used in PlayerCamera to check if the camera rotation should be kept as static as possible
		/// </summary>
		public bool FollowCameraWithoutRotation()
		{
			// True while within 0.75 s of the last turn start, including backdated network turns.
			if ((DateTime.UtcNow - _startedTurn).TotalSeconds <= SHIP_TURN_TOTAL_SECONDS)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Used in PlayerCamera to check if the camera rotation should be straight and fast
		/// </summary>
		public bool AlignCamera()
		{
			// True for the first 0.5 s of a turn.
			if ((DateTime.UtcNow - _startedTurn).TotalSeconds <= SHIP_TURN_TOTAL_SECONDS - SHIP_TURN_COOLDOWN_SECONDS)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Used in PlayerCamera to get a floating point number where 0 = ship has just started turning, 1 = ship has finished turning
		/// </summary>
		public double AlignCameraFactor()
		{
			// Elapsed time over 0.5 s: 0.25 s into a turn gives 0.5. It is not clamped, so after
			// 0.5 s it exceeds 1, and before any turn it is very large.
			return (DateTime.UtcNow - _startedTurn).TotalSeconds / (SHIP_TURN_TOTAL_SECONDS - SHIP_TURN_COOLDOWN_SECONDS);
		}

        /// <summary>
        /// Ends a turn once its 0.75 s window has passed, recording the end time used by
        /// HardSetCameraPosition.
        /// </summary>
        private void TryResetTurnCounter()
		{
			if (_turnCounter == 0)
			{
				return;
			}

            // The splash sound plays only for the player's ship when a turn ends.
            if ((DateTime.UtcNow - _startedTurn).TotalSeconds > SHIP_TURN_TOTAL_SECONDS)
            {
                _turnCounter = 0;
                _endedTurn = DateTime.UtcNow;
                if (_player != null) {
                    SoundPlayer.Play("Sfx/Watersplash", gameObject);
                }
            }
		}

		/// <summary>
		/// Unlike TryResetTurnCounter, this ignores _turnCounter and looks only at the time since
		/// the last turn start.
		/// </summary>
		private bool CurrentlyInTurn()
		{
			return ((DateTime.UtcNow - _startedTurn).TotalSeconds <= SHIP_TURN_TOTAL_SECONDS);
		}

		/// <summary>
		/// Turning is blocked while dead or respawning and while any bounce or barrel roll is
		/// moving the ship.
		/// </summary>
		public bool CanTurn()
		{
			if (Respawning() || _bulletBounceActive || _landBounceActive || _barrelRollBounceActive)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Restarts the turn window and counts the turn. A second turn inside the same 0.75 s
		/// window makes the count 2, which Update treats as a double turn.
		/// </summary>
		private void UpdateTurnState()
		{
            _startedTurn = DateTime.UtcNow;
			shipAnimator.Play("BounceShip", 0, 0);
			
			_turnCounter ++;

			// Only the first turn of a window leaves top speed and stops the player's engine
			// sound.
			if (_turnCounter == 1)
			{
				_isRunningAtTopSpeed = false;

                if (_player != null) {
                    SoundPlayer.Play("Amb/Ship", EventAction.StopSound, gameObject);
                }
			}
        }

		public int GetTurnCounter()
		{
			return _turnCounter;
		}

		/// <summary>
		/// Both turns rotate in 45-degree steps around the world up axis and share UpdateTurnState.
		/// They return false when CanTurn refuses.
		/// </summary>
		public bool TurnLeft()
		{
            if (!CanTurn())
            {
                return false;
            }
			UpdateTurnState();
			transform.Rotate(Vector3.up  , -45);
           return true;
		}

		public bool TurnRight()
		{
            if (!CanTurn())
            {
                return false;
            }
			UpdateTurnState();
			transform.Rotate(Vector3.up, 45);

			return true;
		}

		/// <summary>
		/// Only switch the state of the ship if necessary aka if the ship speeds up past the top speed or from hitting the top speed back to the speed it had.
		/// </summary>
		/// <param name="speed"></param>
		private void SetShipMeshBasedOnSpeed(float speed)
		{
			// Enters high speed only at exactly top speed and with no turn running. The flag
			// prevents replaying the start animation every frame.
			if (Mathf.Approximately(speed, SHIP_TOP_SPEED) && _turnCounter < 1 && !_isRunningAtTopSpeed )
			{
				// enter leon state
				shipAnimator.Play("ShipHighSpeedStart", 0, 0);

				_isRunningAtTopSpeed = true;

                if (_player != null)
                {
                    SoundPlayer.Play("Amb/Ship", EventAction.PlaySound, gameObject);
                }
			} 
            else if (speed < SHIP_TOP_SPEED && _isRunningAtTopSpeed == true)
			{
				// revert to normal speed
				shipAnimator.Play("NormalShipState", 0, 0);
				_isRunningAtTopSpeed = false;

                if (_player != null)
                {
                    SoundPlayer.Play("Amb/Ship", EventAction.StopSound, gameObject);
                }
			}
		}

		/// <summary>
		/// Picks this frame's speed and moves along the hull's forward axis. Bounces and barrel
		/// rolls stop this movement and keep restarting the top-speed wait.
		/// </summary>
		private void MoveForward()
		{
			// Move backwards/forwards if we are doing an event'
			if (_bulletBounceActive == true || _landBounceActive == true ||_barrelRollBounceActive == true)
			{
				StartCountdownToTopSpeed();
				return;
			}

			float speed = SHIP_BASE_SPEED;

			// At onboarding state 14, ships other than the player are forced to aim speed.
			if (_player == null && OnboardingState == 14) {
				_isAiming = true;
			}

			if (_isAiming == true)
			{
                speed = SHIP_AIM_SPEED;
			}
			else if ((DateTime.UtcNow - _lastActionThatDelayTopSpeed).TotalMilliseconds > SHIP_TOP_SPEED_WAIT_MS)
			{
				// Reached only when not aiming and more than 2500 ms have passed since the last
				// delaying action.
				speed = SHIP_TOP_SPEED;
			}

			SetShipMeshBasedOnSpeed(speed);

			// Frame-rate independent: at 60 fps and base speed, each frame moves 4 / 60, about
			// 0.067 units.
			transform.Translate(UnityEngine.Vector3.forward * UnityEngine.Time.deltaTime * speed);
		}

        /// <summary>
        /// Moves by an explicit time step instead of this frame's deltaTime, for corrections
        /// received over the network.
        /// </summary>
        public void NetworkMoveForward(float deltaTime, float speed)
        {
            transform.Translate(UnityEngine.Vector3.forward * deltaTime * speed);
        }

		/// <summary>
		/// Only the controlling side checks the edge. Remote copies learn of the death through the
		/// usual network events.
		/// </summary>
		private void DieOnWorldsEnd()
		{
			if (LocallyControlled == true)
			{
				float distance = Vector3.Distance(transform.position, Vector3.zero);
				if (distance > EDGE_OF_THE_WORLD)
				{
					// Deals the full starting hearts with the end-of-world killer id, so the
					// ship falls off instead of exploding.
					Damage(SHIP_STARTING_HEARTS, ID_END_OF_THE_WORLD, UnityEngine.Vector3.zero, 0, 0);
				}
			}
		}

		/// <summary>
		/// Replays a land bounce from the network. It cancels bullet and barrel-roll bounces and
		/// stores the target and turn state, which SetBounceLandState applies from the next frame.
		/// </summary>
		public void NetworkBounce(Vector3 targetBounce, int landTurnState, float deltaTime)
		{
			_startedBulletBounce = DateTime.MinValue;
			_startedBarrelRollBounce = DateTime.MinValue;
			
			// A negative deltaTime backdates the 0.25 s bounce, so it finishes sooner.
			_startedLandBounce = DateTime.UtcNow.AddSeconds(deltaTime);
			_landBounceStartPosition = transform.position;
			_landBounceStopPosition = targetBounce;
			_landTurnState = landTurnState;

			_shipSplashEffectPlayed = false;
        }

        /// <summary>
        /// Figures out what turn state to take
        /// </summary>
        private void RadarSearch() {
            UnityEngine.Vector3 pos = transform.position;
            float yRot = transform.rotation.eulerAngles.y;
            RaycastHit hit;
            int rayLength = 1;
            for (int i = 0; i < _dirList.Count; i++) {
                UnityEngine.Vector3 dir = _dirList[i];
                // Rotating by yaw turns the local diagonals into world rays. At yaw 0 the first
                // ray points toward +x and +z.
                UnityEngine.Vector3 normalizedRotatedDir = (Quaternion.Euler(0, yRot, 0) * dir).normalized;
                if (Physics.Raycast(pos, normalizedRotatedDir, out hit, rayLength)) {
                    int layer = hit.collider.gameObject.layer;
                    // The right ray is tested first, so when both rays hit land within 1 unit the
                    // result is 1.
                    if (layer == TERRAIN_LAYER && i == 0 && hit.distance < 1) {
                        _landTurnState = 1;
                        return;
                    } else if (layer == TERRAIN_LAYER && i == 1 && hit.distance < 1) {
                        _landTurnState = -1;
                        return;
                    }
                }
            }

            _landTurnState = 0;
            return;
        }

		/// <summary>
		/// Handled only on the controlling side. Terrain starts a 1.5-unit land bounce away from
		/// the obstacle and reports it; pickups are collected only when a listener for their kind
		/// is attached.
		/// </summary>
		public void OnTriggerEnter(Collider other)
		{
			if (LocallyControlled == true)
			{
				if (other.gameObject.layer == TERRAIN_LAYER)
				{
					// The bounce direction runs from this point on the other collider's bounds to
					// the ship, flattened to the water plane.
					Vector3 closestRockPoint = other.ClosestPointOnBounds(other.gameObject.transform.position);
					Vector3 direction = transform.position - closestRockPoint;
					direction.y = 0;
                    direction = direction.normalized;

					// Landing on rock cancels any bullet bounce or barrel roll; their flags drop
					// on the next state check.
					_startedBulletBounce = DateTime.MinValue;
					_startedBarrelRollBounce = DateTime.MinValue;
                    
                    RadarSearch();

                    _startedLandBounce = DateTime.UtcNow;
					_landBounceStartPosition = transform.position;
					// The ship is pushed 1.5 units along that direction. Turning for the bounce
					// waits until SetBounceLandState's first frame.
					_landBounceStopPosition = (direction * SHIP_LAND_BOUNCE_DISTANCE) + transform.position;
					_shipSplashEffectPlayed = false;

					if (OnBounce != null)
					{
						OnBounce(ShipClient.Id, _landBounceStopPosition, _landTurnState);
					}
				}
				else if (other.gameObject.layer == PICKUP_LAYER)
				{
					MapPickup pickup = other.gameObject.GetComponent<MapPickup>();

					// Pickupable() guards against collecting the same pickup twice before it is
					// removed.
					if (pickup != null && pickup.Pickupable()) {
						if (OnHeartPickup != null && other.gameObject.tag == "HeartPickup") {
							pickup.Pickup();
                            // At full hearts the heal is clamped but still returns true and raises
                            // OnHeal.
                            Heal(1);
                            PlayHeartAnimation();
                            OnHeartPickup(ShipClient.Id, pickup.IndexId);
						}
						else if (OnCoinPickup != null && other.gameObject.tag == "CoinPickup") {
							pickup.Pickup();
                            PlayCoinAnimation();
                            OnCoinPickup(ShipClient.Id, pickup.IndexId);
						}
					}
				}
			}
		}
        
		private bool InAutoShootView(Vector3 position)
		{
			float ownAngle = transform.rotation.eulerAngles.y;
			// Target yaw as seen from this ship; the difference below is wrapped into -180 to 180.
			float angleToPosition = Quaternion.LookRotation(position - transform.position).eulerAngles.y;
			float angleDifference = (ownAngle - angleToPosition + 540f) % 360f - 180f;
			
			// Target must lie within 55 degrees either side of the bow. The difference is wrapped
			// to -180..180, so a heading of 350 and a target at 10 gives -20 and is in view.
			return (Mathf.Abs(angleDifference) < 90f - 35f);
		}
        
		/// <summary>
		/// Fires a single auto shot at the nearest living ship in range and in view, for local
		/// non-bot ships. It is skipped while aiming, respawning, during onboarding states 1 to 13,
		/// or within 1900 ms of the last manual or auto shot. Needs at least two ships in the
		/// array.
		/// </summary>
		public void UpdateAutoCannons(Ship[] allShips)
		{
			if (allShips == null || allShips.Length <= 1)
			{
                return;
			}

			if (LocallyControlled == false)
			{
				return;
			}

			// Dont autoshoot when attempting to aim with a ship local to the game client
			if (_isAiming)
			{
				return;
			}

			if (Respawning() == true)
			{
				return;
			}

			// Dont allow autoshooting during onboarding
			if (OnboardingState > 0 && OnboardingState < 14)
			{
				return;
			}

			DateTime currentTime = DateTime.UtcNow;

			// Bots never auto-shoot, although they are locally controlled.
			if (_bot != null)
			{
				return;
			}

			// Manual shots hold off auto-fire for 1900 ms as well.
			double millisecondsSinceLastShot = (currentTime - _cooldownStart).TotalMilliseconds;
			if (millisecondsSinceLastShot < ShipAutoShootCooldownMs)
			{
				return;
			}

			double millisecondsSinceLastAutoShot = (currentTime - _lastAutoShot).TotalMilliseconds;
			if (millisecondsSinceLastAutoShot < ShipAutoShootCooldownMs)
			{
				return;
			}

			float shortestDistance = float.MaxValue;
			Ship closestTarget = null;

			// Walks the array backwards. On equal distances the strict comparison keeps the ship
			// with the higher index.
			for (int i = allShips.Length - 1; i >= 0; i--)
            {
				Ship otherShip = allShips[i];
                
				// The object casts compare references directly, skipping Unity's overloaded
				// equality operator.
				if ((object)this == (object)otherShip)
				{
					continue;
				}

                if (otherShip.Hearts <= 0)
                {
                    continue;
                }

				float distance = (transform.position - otherShip.transform.position).magnitude;

                // A target 20 units away is ignored even when it is the only one; at 15 units or
                // less it qualifies if within 55 degrees of the bow.
                if (distance <= ShipAutoShootMaxDistance && distance < shortestDistance) {
                    if (InAutoShootView(otherShip.transform.position)) {
                        shortestDistance = distance;
                        closestTarget = otherShip;
                    }
                }
            }

			if (closestTarget != null)
            {
				// The integer range excludes the upper bound, so the aim error is -10 to 9
				// degrees.
				int randomAngle = UnityEngine.Random.Range(-10, 10);
				Vector3 newDirection = (Quaternion.AngleAxis(randomAngle, UnityEngine.Vector3.up) * (closestTarget.transform.position - transform.position));
                newDirection = newDirection.normalized;

                // Seed 0 and one cannon match the data sent below, so remote copies can reproduce
                // the volley. Projectiles count as enemy ones unless this ship belongs to the
                // player.
                AutoShoot(1, 0, transform.position, newDirection, ShipClient.LifeId, _player == null);

				if (OnAutoShoot != null)
				{
					// Layout: {ClientId, NumberOfCannons, RandomSeed, LifeId}, matching the
					// OnAutoShoot description.
					int[] autoShotData = {ShipClient.Id, 1, 0, ShipClient.LifeId};
                    OnAutoShoot(autoShotData, transform.position, newDirection);
				}

				// Recorded only when a shot was fired, so the search is repeated every frame until
				// a target appears.
				_lastAutoShot = currentTime; 
            }
		}
	}
}
