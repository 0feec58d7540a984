/*
 * Builds an outgoing-only startSensor request that carries the Identifier of one or more sensors
 * under "names".
 */
using System.Collections.Generic;
using System.Linq;

namespace Evritix.Library.Messages
{
	class StartSensorMessage : ProtocolMessage
	{
		private readonly List<string> sensorIdentifiers = new List<string>();

		internal StartSensorMessage(ISensor sensor)
			: base("startSensor", false, true)
		{
			sensorIdentifiers.Add(sensor.Identifier);
		}

		internal StartSensorMessage(IEnumerable<ISensor> sensors)
			: base("startSensor", false, true)
		{
			// AddRange runs the Select during construction, so the names are fixed at that point.
			// An empty sequence yields an empty names list.
			sensorIdentifiers.AddRange(sensors.Select(sensor => sensor.Identifier));
		}

		public override IDictionary<string, object> PackageMessage()
		{
			return new Dictionary<string, object>()
			{
				{"message", "startSensor"},
				{"names", sensorIdentifiers },
			};
		}
	}
}
