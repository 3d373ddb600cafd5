/*
 * Describes purchasable items: shared fields for title, tier, minimum build and ownership,
 * extended by ship entries with mesh, ammo type and camera and hat offsets, and hat entries with a
 * mesh.
 */
using Assets.Scripts.com.syvefen.blackfish;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.config
{
    public class Product
    {
        public string title;
        public int tier;
        public int minBuild;
        public int id;
        public bool weeklyPrice;
        public bool preOwned;
    }

    public class ShipProduct : Product
    {
        public string mesh;
        public int ammoType;
        public UnityEngine.Vector3 cameraOffset;
        public UnityEngine.Vector3 hatPosition;
    }

    public class HatProduct : Product
    {
        public string mesh;
    }
}
