/*
 * Maps a System.Type to the JsonContract that describes how to handle it.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
	public interface IContractResolver
	{
		JsonContract ResolveContract(System.Type type);
	}
}
