/*
 * Loads the store catalogue of ships and hats from the JSON text asset Config/storeConfig on the
 * first Singleton() call, then fills private lookup tables of meshes and league badge sprites from
 * Resources. After deserialization, Singleton() copies each product's dictionary key into its id
 * and loads the matching mesh. The highest ammoType seen among ships decides how many projectile
 * meshes are loaded. The getters read these tables and fall back to a fixed entry, a zero vector,
 * a default value or null when an id is missing, so every accessor depends on Singleton() having
 * run first.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.config
{
	class StoreConfig
	{
		/// <summary>
		/// Null until the first Singleton() call; later calls return the same instance without
		/// reloading any assets.
		/// </summary>
		private static StoreConfig singletonInstance;

		[JsonProperty(PropertyName = "ships")]
		public Dictionary<int, ShipProduct> ships;
		[JsonProperty(PropertyName = "shipMeshes")]
		private Dictionary<int, Mesh> shipMeshes;
		[JsonProperty(PropertyName = "projectileMeshes")]
		private Dictionary<int, Mesh> projectileMeshes;

		[JsonProperty(PropertyName = "hats")]
		public Dictionary<int, HatProduct> Hats;

		private Dictionary<int, Mesh> HatMeshes = null;
		private Dictionary<int, Sprite> _leagueBadgeSprites = null;

		public static StoreConfig Singleton()
		{
			if (singletonInstance == null) {
				TextAsset textAsset = Resources.Load<TextAsset>("Config/storeConfig");
				// Newtonsoft fills ships, Hats and the two [JsonProperty] mesh maps, but both mesh
				// maps are replaced just below, so any JSON value for them is discarded.
				StoreConfig.singletonInstance = JsonConvert.DeserializeObject<StoreConfig>(textAsset.text);

				singletonInstance.shipMeshes = new Dictionary<int, Mesh>();
				// Tracks the largest ammoType among ships; for example, ships with ammoType 1, 3
				// and 2 leave 3, so bullet_1 to bullet_3 are loaded below.
				int maxAmmoType = 0;
				foreach (int shipNum in singletonInstance.ships.Keys)
				{
					ShipProduct shipProduct = singletonInstance.ships[shipNum];

					// In the JSON the id exists only as the dictionary key, so it is copied onto
					// the product here.
					shipProduct.id = shipNum;

					// A ship with an empty mesh name gets no entry in shipMeshes, so
					// GetMeshForShipId returns the fallback mesh for it.
					if (!string.IsNullOrEmpty(shipProduct.mesh)) {
						singletonInstance.shipMeshes[shipNum] = Resources.Load<Mesh>("Mesh/Ships/" + shipProduct.mesh);
					} else {
						Debug.LogError("Ship has no mesh: "+shipProduct.title + " " + shipNum);
					}

					if(shipProduct.ammoType > maxAmmoType)
					{
						maxAmmoType = shipProduct.ammoType;
					}
				}

				singletonInstance.projectileMeshes = new Dictionary<int, Mesh>();
				// Projectile types are 1-based; if no ship has an ammoType above 0, no projectile
				// meshes are loaded.
				for (int projectileType = 1; projectileType < maxAmmoType + 1; projectileType++)
				{
					singletonInstance.projectileMeshes[projectileType] = Resources.Load<Mesh>("Mesh/Ships/bullet_" + projectileType);
				}


                singletonInstance.HatMeshes = new Dictionary<int, Mesh>();
                foreach (int hatNum in singletonInstance.Hats.Keys)
                {
                    HatProduct hatProduct = singletonInstance.Hats[hatNum];

                    hatProduct.id = hatNum;

                    if (!string.IsNullOrEmpty(hatProduct.mesh))
                    {
                        singletonInstance.HatMeshes[hatNum] = Resources.Load<Mesh>("Mesh/Hats/" + hatProduct.mesh);
                    }
                    else
                    {
                        Debug.LogError("Ship has no mesh: " + hatProduct.title + " " + hatNum);
                    }
                }

				singletonInstance._leagueBadgeSprites = new Dictionary<int, Sprite>();
				// Badges 0 to 5 are loaded; GetLeagueBadgeSprite maps any other league number to
				// badge 5.
				for (int i = 0; i < 6; i++) {
					singletonInstance._leagueBadgeSprites[i] = Resources.Load<Sprite>("Images/UI/League/icn_league_emblem_"+i);
				}
			}
			return StoreConfig.singletonInstance;
		}

		/// <summary>
		/// Unknown ids, and ships whose mesh name was empty, get the mesh stored under id 1009;
		/// that lookup throws if 1009 has no entry.
		/// </summary>
		public Mesh GetMeshForShipId(int shipId)
		{
			if (shipMeshes.ContainsKey(shipId))
			{
				return shipMeshes[shipId];
			}
            else
            {
                return shipMeshes[1009];
            }
		}
        /// <summary>
        /// Unlike the ship lookup, this returns null instead of a fallback mesh when the hat has no
        /// loaded mesh.
        /// </summary>
        public Mesh GetMeshForHatId(int hatId)
        {
            if (HatMeshes.ContainsKey(hatId))
            {
                return HatMeshes[hatId];
            }
            else
            {
                return null;
            }
        }
   
        /// <summary>
        /// Ships are checked before hats, so an id present in both uses the ship's flag; id 0
        /// counts as pre-owned only when it is in neither map.
        /// </summary>
        public bool IsPreOwnedProduct(int itemId)
        {
            if (ships.ContainsKey(itemId))
            {
                return ships[itemId].preOwned;
            }
            else if (Hats.ContainsKey(itemId))
            {
                return Hats[itemId].preOwned;
            }
            else if (itemId == 0)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Unknown projectile types use bullet_1, which is loaded only if some ship has an ammoType
		/// of 1 or higher.
		/// </summary>
		public Mesh GetMeshForProjectileId(int projectileId)
		{
			if (projectileMeshes.ContainsKey(projectileId))
			{
				return projectileMeshes[projectileId];
			}

			return projectileMeshes[1];
		}

		/// <summary>
		/// Both position getters return Vector3.zero for unknown ship ids.
		/// </summary>
		public Vector3 GetShipCameraOffset(int shipId)
		{
			if (ships.ContainsKey(shipId))
			{
				return ships[shipId].cameraOffset;
			}

			return Vector3.zero;
		}

		public Vector3 GetShipHatPosition(int shipId)
		{
			if (ships.ContainsKey(shipId))
			{
				return ships[shipId].hatPosition;
			}
			return Vector3.zero;
		}
		public Sprite GetLeagueBadgeSprite(int league)
		{
			if (_leagueBadgeSprites.ContainsKey(league)) {
				return _leagueBadgeSprites[league];
			} else {
				return _leagueBadgeSprites[5];
			}
		}
		public int GetNumberOfShips() {
			return ships.Count;
		}
        public int GetNumberOfHats()
        {
            return Hats.Count;
        }

        public bool ProductIsAShip(int productId)
        {
            return ships.ContainsKey(productId);
        }

        /// <summary>
        /// The ammo, tier and title getters log a warning and return a default (1, 1, "Ship", or
        /// "Hat" for hats) for unknown ids instead of throwing.
        /// </summary>
        public int GetShipAmmoType(int shipId) {
			ShipProduct shipProduct;
			ships.TryGetValue(shipId, out shipProduct);

			if (shipProduct != null) {
				return shipProduct.ammoType;
			}
			Debug.LogWarning("Tried to get ammo type for unknown shipId " + shipId);
			return 1;
		}

		public int GetShipTier(int shipId) {
			ShipProduct shipProduct;
			ships.TryGetValue(shipId, out shipProduct);

			if (shipProduct != null) {
				return shipProduct.tier;
			}
			Debug.LogWarning("Tried to get tier for unknown shipId " + shipId);
			return 1;
		}
        /// <summary>
        /// True only for a known ship whose weeklyPrice flag is set.
        /// </summary>
        public bool IsWeeklyPrize(int shipId)
        {
            ShipProduct shipProduct;
            ships.TryGetValue(shipId, out shipProduct);

            if (shipProduct != null && shipProduct.weeklyPrice)
            {
                return shipProduct.weeklyPrice;
            }
            return false;
        }
        public string GetShipTitle(int shipId) {
			ShipProduct shipProduct;
			ships.TryGetValue(shipId, out shipProduct);

			if (shipProduct != null) {
				return shipProduct.title;
			}
			Debug.LogWarning("Tried to get title for unknown shipId " + shipId);
			return "Ship";
		}
        public string GetHatTitle(int hatId)
        {
            HatProduct hatProduct;
            Hats.TryGetValue(hatId, out hatProduct);

            if (hatProduct != null)
            {
                return hatProduct.title;
            }
            Debug.LogWarning("Tried to get title for unknown hatId " + hatId);
            return "Hat";
        }


        /// <summary>
        /// A ship is available when its minBuild is no higher than ApplicationConfig's
        /// GetMinBuild(); unknown ids count as unavailable.
        /// </summary>
        public bool IsInVersion(int shipId) {
			ShipProduct shipProduct;
			ships.TryGetValue(shipId, out shipProduct);

			if (shipProduct != null) {
				return shipProduct.minBuild <= ApplicationConfig.Singleton().GetMinBuild();
			}
			Debug.LogWarning("Tried to get minbuild for unknown shipId " + shipId);
			return false;
		}
	}
}
