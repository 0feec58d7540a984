/*
 * Newtonsoft converter that turns JSON objects into Dictionary<string, object>, so parsed
 * fragments have the IDictionary shape that the message ParseFragment methods check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritix.Library.Utility;
using Newtonsoft.Json.Converters;
using Evritix.Library.Messages;

namespace Evritix.Library.Protocol
{
	internal class DictDeserialiser : CustomCreationConverter<IDictionary<string, object>>
	{
		public override IDictionary<string, object> Create(Type objectType)
		{
			return new Dictionary<string, object>();
		}

		public override bool CanConvert(Type objectType)
		{
			// in addition to handling IDictionary, also support
			// interfaces that inherit from IDictionary
			return objectType == typeof(object) ||
				   base.CanConvert(objectType);
		}

		// Deserialise objects into dictionaries
		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType,
									object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			// Objects and null go to the base converter, which returns null for a null token and
			// otherwise fills the dictionary made by Create. Because CanConvert accepts object,
			// nested object values are also routed through here. Other tokens are left to the
			// serializer.
			return reader.TokenType == Newtonsoft.Json.JsonToken.StartObject
				   || reader.TokenType == Newtonsoft.Json.JsonToken.Null
					? base.ReadJson(reader, objectType, existingValue, serializer)
					: serializer.Deserialize(reader);
		}
	}
}
