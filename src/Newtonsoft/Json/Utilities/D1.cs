/*
 * Parameterless delegate that returns a value typed as object.
 */
namespace Newtonsoft.Json.Utilities
{
	public delegate object D1();
}
