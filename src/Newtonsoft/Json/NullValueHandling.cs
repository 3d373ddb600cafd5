/*
 * Chooses whether null values are written out or skipped during serialization.
 */
namespace Newtonsoft.Json
{
	public enum NullValueHandling
	{
		Include,
		Ignore
	}
}
