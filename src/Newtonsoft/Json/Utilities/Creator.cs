/*
 * Parameterless factory delegate that returns a new T value.
 */
namespace Newtonsoft.Json.Utilities
{
	internal delegate T Creator<T>();
}
