/*
 * Lists the leagues from Elite at 0 down to Wood at 5, with None at -1 outside that range. Each
 * member's JsonProperty name is the string of its own value.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	public enum League
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "0")]
		Elite = 0,
		[Newtonsoft.Json.JsonProperty(PropertyName = "1")]
		Diamond = 1,
		[Newtonsoft.Json.JsonProperty(PropertyName = "2")]
		Gold = 2,
		[Newtonsoft.Json.JsonProperty(PropertyName = "3")]
		Silver = 3,
		[Newtonsoft.Json.JsonProperty(PropertyName = "4")]
		Bronze = 4,
		[Newtonsoft.Json.JsonProperty(PropertyName = "5")]
		Wood = 5,
		[Newtonsoft.Json.JsonProperty(PropertyName = "-1")]
		None = -1
	}
}
