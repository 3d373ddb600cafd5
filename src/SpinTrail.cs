using UnityEngine;

/// <summary>
/// Moves this object in a small local circle (Mode 1) or side to side (Mode 2); any other Mode
/// leaves it still.
/// </summary>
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
            // Timer is one full cycle per unit, so at speed 3 the trail circles three times a
            // second.
            timer += Time.deltaTime * _spinSpeed;
            if (timer > 1f)
            {
                timer -= 1f;
            }

            // Maps the 0..1 timer to 0..2π, e.g. timer 0.25 gives a quarter turn.
            float angle = timer * (float)Mathf.PI * 2;

            float y1 = Mathf.Sin(angle);
            float x1 = Mathf.Cos(angle);

            Vector3 posi = transform.localPosition;
            posi.x = y1 * _spinRadiusScale;
            posi.z = 0;
            posi.y = x1 * _spinRadiusScale;

            // Turns the offset by the object's world yaw so the circle stays upright relative to
            // its heading.
            transform.localPosition = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * posi;
        }
        else if (Mode == 2)
        {
            timer += Time.deltaTime * _upDownSpeed;
            if (timer > 1f)
            {
                timer -= 1f;
            }

            // Only the sine is used, so the offset swings along x between -0.2 and 0.2.
            float angle = timer * (float)Mathf.PI * 2;

            float y1 = Mathf.Sin(angle);

            Vector3 posi = transform.localPosition;
            posi.x = y1 * _spinRadiusScale;
            posi.z = 0;
            posi.y = 0;

            transform.localPosition = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * posi;
        }
	}


}
