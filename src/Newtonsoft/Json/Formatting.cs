/*
 * Chooses compact JSON output (None) or indented output (Indented).
 */
namespace Newtonsoft.Json
{
	public enum Formatting
	{
		None,
		Indented
	}
}
