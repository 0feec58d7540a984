/*
 * Builds an outgoing-only stopSensor request that lists the Identifier of each given sensor under
 * "names".
 */
using System.Collections.Generic;
using System.Linq;

namespace Evritix.Library.Messages
{
	class StopSensorMessage : ProtocolMessage
	{
		private readonly List<string> sensorIdentifiers = new List<string>();

		internal StopSensorMessage(ISensor sensor)
			: base("stopSensor", false, true)
		{
			sensorIdentifiers.Add(sensor.Identifier);
		}

		internal StopSensorMessage(IEnumerable<ISensor> sensors)
			: base("stopSensor", false, true)
		{
			// The identifiers are copied into the list here, so later changes to the source
			// sequence do not affect the message. An empty sequence sends an empty list.
			sensorIdentifiers.AddRange(sensors.Select(sensor => sensor.Identifier));
		}

		public override IDictionary<string, object> PackageMessage()
		{
			return new Dictionary<string, object>()
			{
				{"message", "stopSensor"},
				{"names", sensorIdentifiers },
			};
		}
	}
}
