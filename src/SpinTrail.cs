/*
 * Moves its object around its parent's origin in a loop driven by a phase timer that runs from 0
 * to 1. Mode 1 traces a circle of radius 0.2 in the local x–y plane at 3 turns per second, and
 * mode 2 swings along x only at 1.5 cycles per second. Before it is applied, the offset is turned
 * about the up axis by the object's yaw. Any other mode value leaves the object where it is.
 */
using UnityEngine;

public class SpinTrail : MonoBehaviour {
    public int Mode = 1;
    private float timer;

    private static float _spinSpeed = 3f;
    private static float _spinRadiusScale = 0.2f;

    private static float _upDownSpeed = 1.5f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (Mode == 1)
        {
            // Subtracting 1 keeps the phase continuous across the wrap; at 60 fps mode 1 adds 0.05
            // per frame, one full turn every 20 frames.
            timer += Time.deltaTime * _spinSpeed;
            if (timer > 1f)
            {
                timer -= 1f;
            }

            float angle = timer * Mathf.PI * 2;

            float sine = Mathf.Sin(angle);
            float cosine = Mathf.Cos(angle);

            Vector3 localOffset = transform.localPosition;
            localOffset.x = sine * _spinRadiusScale;
            localOffset.z = 0;
            localOffset.y = cosine * _spinRadiusScale;

            // The yaw comes from the world rotation, but the result is set as local position, so
            // the plane of the loop turns with the object's heading.
            transform.localPosition = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * localOffset;
        }
        else if (Mode == 2)
        {
            timer += Time.deltaTime * _upDownSpeed;
            if (timer > 1f)
            {
                timer -= 1f;
            }

            float angle = timer * Mathf.PI * 2;

            float sine = Mathf.Sin(angle);

            Vector3 localOffset = transform.localPosition;
            localOffset.x = sine * _spinRadiusScale;
            localOffset.z = 0;
            localOffset.y = 0;

            transform.localPosition = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * localOffset;
        }
	}


}
