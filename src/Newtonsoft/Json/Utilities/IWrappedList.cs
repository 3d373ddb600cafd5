/*
 * Non-generic list view exposing the underlying list it wraps.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
	internal interface IWrappedList : IEnumerable, IList, ICollection
	{
		object UnderlyingList
		{
			get;
		}
	}
}
