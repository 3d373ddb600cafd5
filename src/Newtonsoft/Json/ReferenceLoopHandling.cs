/*
 * Chooses whether a reference loop raises an error, is skipped, or is serialized.
 */
namespace Newtonsoft.Json
{
	public enum ReferenceLoopHandling
	{
		Error,
		Ignore,
		Serialize
	}
}
