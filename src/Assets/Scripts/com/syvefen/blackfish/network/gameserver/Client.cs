/*
 * Holds one client's game-server state and derives a skull reward from its LifeSkulls count.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver
{
	public class Client
	{
		public int Id;

		public string Username;

		public string PlayerId;

		public int ShipType;

		public int ShipPrestige;

		public int LifeSkulls;

		public int SessionsSkulls;

		public int LifeId = 1;

		public int League = 5;

		public int HatId;

		public int OfflineKills;

		public int OfflineDeaths;

		public int OfflineSuicides;

		public Client()
		{
		}

		/// <summary>
		/// Integer division truncates, so 10 LifeSkulls gives 2 + 10/4 = 4, and 0 gives the base of
		/// 2.
		/// </summary>
		public int GetSkullRewardForThisShip()
		{
			return 2 + this.LifeSkulls / 4;
		}
	}
}
