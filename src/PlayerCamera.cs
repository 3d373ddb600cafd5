/*
 * Places a follow camera every LateUpdate at a fixed offset around a base object, turned by a yaw
 * that depends on aiming, charge and time since the last shot, and then adds a decaying random
 * shake. SetFollowObject supplies the base and caches its Ship and Player components; until all
 * four references are set, only the shake runs. The shake methods store a start time, duration and
 * magnitude, and LateUpdate reads them each frame.
 */
using System;
using Assets.Scripts.com.syvefen.blackfish.player;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerCamera : MonoBehaviour
{
    public GameObject baseTransform;
    public GameObject cameraTransform;

    private Assets.Scripts.com.syvefen.blackfish.player.Player playerObject;
    private Ship shipObject;

    private Vector3 deltaPosition;

    private bool firstAlignSet;
    private Vector3 startAlignPosition;

    /// <summary>
    /// Before rotation the camera sits 10 units up and 7.5 back; the chosen yaw turns this around
    /// the base.
    /// </summary>
    public static readonly Vector3 offset = new Vector3(0, 10f, -7.5f);
    /// <summary>
    /// The camera looks at a point 2.75 units above the base instead of at its pivot.
    /// </summary>
    public static readonly Vector3 lookAtOffset = Vector3.up * 2.75f;

    // Screen shake
    private DateTime _startedScreenShake = DateTime.MinValue;
    private float duration = 2f;
    private float magnitude = 0.2f;

    private void Start()
    {
        
    }

    private void LateUpdate()
    {
        if (cameraTransform != null && baseTransform != null && shipObject != null && playerObject != null)
        {
            var cameraYaw = playerObject.GetCameraYRotation();

            Vector3 cameraLocation;
            if (playerObject.IsAiming())
            {
                var chargePercent = playerObject.GetAimChargePercent();

                // Handle screen shake onto the next target (which is the current active facing, because camera is still spinning)
                var msec = playerObject.MillisecondsSinceLastTriedShot();
                // Inside the snap-back window the camera blends from the angle of the last shot
                // toward the charged angle as the time since that shot grows.
                if (msec < Ship.CAMERA_SNAP_BACK_AFTER_SHOT_MS)
                {
                    var shakePercent = msec / Ship.CAMERA_SNAP_BACK_AFTER_SHOT_MS;

                    var chargeAngle = Quaternion.Lerp(baseTransform.transform.rotation, Quaternion.AngleAxis(cameraYaw, Vector3.up), chargePercent);
                    
                    var snapLocation = Quaternion.Lerp(Quaternion.AngleAxis(playerObject.shootAngleToSnapBackFrom, Vector3.up), baseTransform.transform.rotation, shakePercent);

                    cameraLocation = baseTransform.transform.position + Quaternion.Lerp(snapLocation, chargeAngle, shakePercent) * offset;
                } 
                else if (chargePercent >= 0.35f)
                {
                    // Rescales charge 0.35..1 to 0..1, so for example 0.675 becomes 0.5.
                    chargePercent = (chargePercent - 0.35f) / 0.65f;
                    cameraLocation = baseTransform.transform.position + Quaternion.Lerp(baseTransform.transform.rotation, Quaternion.AngleAxis(cameraYaw, Vector3.up), chargePercent) * offset;
                }
                else
                {
                    // Below 0.35 charge the camera follows the player's body yaw instead of the
                    // camera yaw.
                    cameraYaw = playerObject.transform.rotation.eulerAngles.y;
                    cameraLocation = baseTransform.transform.position + Quaternion.AngleAxis(cameraYaw, Vector3.up) * offset;
                }
            }
            else
            {
                double msec = playerObject.MillisecondsSinceLastTriedShot();
                var doPanning = msec <= Ship.CAMERA_SNAP_BACK_AFTER_SHOT_MS;
                if (doPanning)
                {
                    // Progress drops from 1 to 0 across the window: at 0 ms the camera sits fully
                    // at cameraYaw, and halfway through it is midway between that and the base
                    // rotation.
                    var progress = 1f - (float)(msec / Ship.CAMERA_SNAP_BACK_AFTER_SHOT_MS);
                    cameraLocation = baseTransform.transform.position + Quaternion.Lerp(baseTransform.transform.rotation, Quaternion.AngleAxis(cameraYaw, Vector3.up), progress) * offset;
                }
                else
                {
                    cameraLocation = baseTransform.transform.position + Quaternion.AngleAxis(cameraYaw, Vector3.up) * offset;
                }
            }

            if (shipObject.FollowCameraWithoutRotation())
            {
                if (!firstAlignSet)
                {
                    // The position at the start of alignment is kept so the Slerp runs from there;
                    // clearing firstAlignSet in the other branch lets the next alignment capture a
                    // new start.
                    startAlignPosition = transform.position;
                    firstAlignSet = true;
                }

                var factor = shipObject.AlignCameraFactor();
                // Vector3.Slerp clamps the factor to 0..1.
                transform.position = Vector3.Slerp(startAlignPosition, cameraLocation, (float)factor);
            }
            else
            {
                firstAlignSet = false;
                transform.position = cameraLocation;
            }
            // The rotation is set before the shake, so the shake moves only the position and the
            // view direction does not follow it.
            transform.rotation = Quaternion.LookRotation((baseTransform.transform.position + lookAtOffset - transform.position), Vector3.up);
        }

        // Handle screen shake (based on the current location)
        var secondsSinceStart = (DateTime.UtcNow - _startedScreenShake).TotalSeconds;
        if (secondsSinceStart < duration)
        {
            var percentComplete = (float)secondsSinceStart / duration;
            // The damper stays 1 for the first 75% of the duration and then falls linearly to 0;
            // at 87.5%, 4·0.875 − 3 = 0.5, so the damper is 0.5.
            var damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
            
            // Each axis gets an independent value in −1..1, scaled by magnitude times damper.
            var newX = Random.value * 2.0f - 1.0f;
            var newY = Random.value * 2.0f - 1.0f;
            var newZ = Random.value * 2.0f - 1.0f;
            newX *= magnitude * damper;
            newY *= magnitude * damper;
            newZ *= magnitude * damper;

            var lastPos = transform.position;
            transform.position = lastPos + new Vector3(newX, newY, newZ);
        }
    }

    public void SetFollowObject(GameObject baseTransform, GameObject cameraTransform)
    {
        this.baseTransform = baseTransform;
        this.cameraTransform = cameraTransform;
        // A null base clears the cached components, and that stops the follow block in LateUpdate.
        if (baseTransform == null)
        {
            shipObject = null;
            playerObject = null;
            return;
        }

        shipObject = baseTransform.GetComponent<Ship>();
        playerObject = baseTransform.GetComponent<Assets.Scripts.com.syvefen.blackfish.player.Player>();
    }

    /// <summary>
    /// Each preset restarts the shake from now and replaces any shake in progress along with its
    /// duration and magnitude.
    /// </summary>
    public void TinyShake()
    {
        _startedScreenShake = DateTime.UtcNow;
        duration = 0.15f;
        magnitude = 0.05f;
    }

    public void SmallShake()
    {
        _startedScreenShake = DateTime.UtcNow;
        duration = 0.25f;
        magnitude = 0.1f;
    }

    public void LargeShake()
    {
        _startedScreenShake = DateTime.UtcNow;
        duration = 0.5f;
        magnitude = 0.2f;
    }

    /// <summary>
    /// The strongest preset: 0.75 s at up to 0.25 units per axis.
    /// </summary>
    public void EnormShake()
    {
        _startedScreenShake = DateTime.UtcNow;
        duration = 0.75f;
        magnitude = 0.25f;
    }
}
