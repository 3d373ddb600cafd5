/*
 * League view modes valued 0 to 5; the default value is None.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
	public enum LeagueMode
	{
		None,
		MyLeague,
		EliteLeague,
		FriendLeague,
		HallOfFame,
		Prizes
	}
}
