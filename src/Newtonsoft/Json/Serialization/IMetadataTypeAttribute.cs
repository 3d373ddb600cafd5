/*
 * Exposes the metadata class Type linked to an attribute.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
	internal interface IMetadataTypeAttribute
	{
		System.Type MetadataClassType
		{
			get;
		}
	}
}
