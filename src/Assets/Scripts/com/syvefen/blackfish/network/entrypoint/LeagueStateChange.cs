/*
 * Three league transitions valued 0 to 2, each with a JsonProperty name equal to its number.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	public enum LeagueStateChange
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "0")]
		Promotion = 0,
		[Newtonsoft.Json.JsonProperty(PropertyName = "1")]
		Demotion = 1,
		[Newtonsoft.Json.JsonProperty(PropertyName = "2")]
		Placement = 2
	}
}
