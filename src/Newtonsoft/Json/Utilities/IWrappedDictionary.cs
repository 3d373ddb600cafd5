/*
 * Non-generic dictionary view exposing the underlying dictionary it wraps.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
	internal interface IWrappedDictionary : IEnumerable, ICollection, IDictionary
	{
		object UnderlyingDictionary
		{
			get;
		}
	}
}
