/*
 * Player presence states numbered from 1, so a default 0 matches no member.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	public enum PlayerState
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "1")]
		Online = 1,
		[Newtonsoft.Json.JsonProperty(PropertyName = "2")]
		Playing = 2,
		[Newtonsoft.Json.JsonProperty(PropertyName = "3")]
		Offline = 3
	}
}
