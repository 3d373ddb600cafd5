namespace Assets.Scripts.com.syvefen.blackfish.player
{
    /// <summary>
    /// How a projectile flies, chosen by its ammo type: cannonballs skip over the water, rockets
    /// spin, torpedoes run just under the surface. 5 is the ghost ship's ammo (MoveOnPath.Shoot).
    /// </summary>
    public enum ProjectileType
    {
        TypeBounce = (int)PlayerAmmo.Type.BULLET,
        TypeCounterclockwise = (int)PlayerAmmo.Type.ROCKET,
        TypeSpacific = (int)PlayerAmmo.Type.TORPEDO,
        TypeHomingBounce = 5
    }
}
