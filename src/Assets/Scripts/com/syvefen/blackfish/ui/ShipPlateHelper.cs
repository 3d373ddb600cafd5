using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    /// <summary>
    /// Name plate and prestige star sprites. The ship's tier (1 to 4) picks the colour; a prestige
    /// above 1 picks the prestige variant, so passing 1 (as for hats) gives the tier-only plate.
    /// Sprites are loaded once and kept.
    /// </summary>
    public class ShipPlateHelper
    {
        private const int MaxTier = 4;

        private static ShipPlateHelper singletonInstance;

        private Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public static ShipPlateHelper Singleton()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new ShipPlateHelper();
            }
            return singletonInstance;
        }

        public Sprite GetPlateSpriteBasedOnTierAndPrestige(int tier, int prestige)
        {
            return LoadSprite("Images/UI/Common/wdw_nameplate_tier_", tier, prestige);
        }

        public Sprite GetStarSpriteBasedOnTierAndPrestige(int tier, int prestige)
        {
            return LoadSprite("Images/UI/Common/icn_star_tier_", tier, prestige);
        }

        private Sprite LoadSprite(string pathStart, int tier, int prestige)
        {
            string path = pathStart + Mathf.Clamp(tier, 1, MaxTier) + (prestige > 1 ? "_prestige" : string.Empty);
            Sprite sprite;
            if (!_sprites.TryGetValue(path, out sprite))
            {
                sprite = Resources.Load<Sprite>(path);
                _sprites[path] = sprite;
            }
            return sprite;
        }
    }
}
