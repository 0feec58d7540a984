/*
 * Outgoing-only request for the device's sensor list. The static constructor reserves "getSensors"
 * with no converter, so ParseMessage rejects an incoming message of that name.
 */
using System.Collections.Generic;

namespace Evritix.Library.Messages
{
	class GetSensorsMessage : ProtocolMessage
	{
		static GetSensorsMessage()
		{
			ProtocolMessage.ReserveMessage("getSensors");
		}

		internal GetSensorsMessage()
            : base("getSensors", false, true)
		{
		}

		public override IDictionary<string, object> PackageMessage()
		{
			return new Dictionary<string, object>()
			{
				{ "message", "getSensors" }
			};
		}
	}
}
