/*
 * Keeps a storm cloud hovering just above layer-8 ground and strikes ships that enter its trigger.
 * Each frame Update adjusts the height by 0.05: up when a downward ray finds layer 8 closer than 1
 * unit, down toward y = 0 when no layer-8 hit lies within 1.5 units. Awake must run before any
 * strike, since it loads the lightning prefab that FlashLightning instantiates. On contact with a
 * Ship it spawns lightning above the ship and deals 1 damage tagged with the storm-cloud id.
 */
using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish;

namespace Assets.Scripts.com.syvefen.blackfish.player
{
    public class StormCloud : MonoBehaviour
    {
        private GameObject LightningPrefab;

        public void Awake()
        {
            LightningPrefab = Resources.Load<GameObject>("Prefabs/Ingame/Actors/Lightning");
        }

        /// <summary>
        /// Changes the cloud height, to always be aboove the terrain.
        /// </summary>
        private void FindDistanceOverGround()
        {
            RaycastHit hit;
            float maxDistance = 1.5f;
            bool found = false;
            // Only the first hit counts: a hit on another layer is treated as no ground, and a
            // layer-8 hit between 1 and 1.5 units leaves the height unchanged, so the cloud
            // settles in that band.
            if (Physics.Raycast(transform.position, Vector3.down, out hit, maxDistance))
            {
                int layer = hit.collider.gameObject.layer;
                if (layer == 8)
                {
                    if (hit.distance < 1f)
                    {
                        transform.position = transform.position + new Vector3(0, 0.05f, 0);
                        found = true;
                    }
                    else found = true;
                }
            }

            if (!found)
            {
                // Sinking stops at zero: a position below 0 snaps up to 0 and exactly 0 stays, so
                // a height of 0.03 drops to -0.02 for one frame and then snaps back to 0.
                if (!transform.position.y.Equals(0f))
                {
                    if (transform.position.y < 0)
                        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                    else
                        transform.position = transform.position - new Vector3(0, 0.05f, 0);
                }
            }
        }

        public void Update()
        {
            FindDistanceOverGround();
        }

        public void FlashLightning(Vector3 position)
        {
            // The strike point is raised 1.35 units above the ship's position.
            position += new Vector3(0, 1.35f, 0);
            GameObject lightning = Instantiate(LightningPrefab, position, Quaternion.identity) as GameObject;
            Camera cam = Camera.main;
            // Points the lightning along the camera's forward axis with the camera's up, so it
            // always faces the same way as the view.
            lightning.transform.LookAt(lightning.transform.position + cam.transform.rotation * Vector3.forward, cam.transform.rotation * Vector3.up);
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.GetComponent<Ship>() != null)
            {
                Ship ship = other.gameObject.GetComponent<Ship>();
                FlashLightning(ship.transform.position);
                ship.Damage(1, Ship.ID_STORM_CLOUD, Vector3.zero, 0, 0);
            }
        }
    }

}
