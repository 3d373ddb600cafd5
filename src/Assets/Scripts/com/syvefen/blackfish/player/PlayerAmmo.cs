namespace Assets.Scripts.com.syvefen.blackfish.player
{
    /// <summary>
    /// A ship's ammo, as the store config's "ammoType" numbers it. Starts at 1, as the store's
    /// projectile meshes do (bullet_1 upwards).
    /// </summary>
    public class PlayerAmmo
    {
        public enum Type
        {
            BULLET = 1,
            ROCKET = 2,
            TORPEDO = 3,
            PULSE_LASER = 4
        }
    }
}
