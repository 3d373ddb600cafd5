/*
 * Chooses whether JSON members with no matching target are ignored or raise errors.
 */
namespace Newtonsoft.Json
{
	public enum MissingMemberHandling
	{
		Ignore,
		Error
	}
}
