/*
 * App-rating states valued 0 to 3. None is 0, so a default-initialized field starts as None, and
 * each JsonProperty name repeats the value.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	public enum RateAppState
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "0")]
		None = 0,
		[Newtonsoft.Json.JsonProperty(PropertyName = "1")]
		Rated = 1,
		[Newtonsoft.Json.JsonProperty(PropertyName = "2")]
		Never = 2,
		[Newtonsoft.Json.JsonProperty(PropertyName = "3")]
		Manually = 3
	}
}
