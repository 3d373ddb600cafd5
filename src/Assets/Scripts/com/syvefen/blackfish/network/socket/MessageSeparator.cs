/*
 * Four separator choices valued 0 to 3; a default field holds ByteHeader.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.socket
{
	public enum MessageSeparator
	{
		ByteHeader,
		NewLine,
		JsonBrackets,
		SquareBrackets
	}
}
