/*
 * Wraps a received sensor list. ParseFragment checks that the fragment's "sensors" entry is a list
 * whose items all pass Verify.IsDictionaryOf, then builds the message. The message is receivable
 * but not sendable, so PackageMessage falls back to the base method, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritix.Library.Utility;

namespace Evritix.Library.Messages
{
	internal sealed class AvailableSensorsMessage : ProtocolMessage
	{
		private readonly IEnumerable<IDictionary<string, object>> sensors;

		private AvailableSensorsMessage(IEnumerable<IDictionary<string, object>> sensors)
            : base("availableSensors", true, false)
		{
			this.sensors = sensors;
		}

		internal IEnumerable<IDictionary<string, object>> Sensors { get { return sensors; } }

		internal static AvailableSensorsMessage ParseFragment(IDictionary<string, object> fragment)
		{
			if (!fragment.ContainsKey("sensors")
				|| !Verify.IsListOf<object>(fragment["sensors"])
				|| !(fragment["sensors"] as IEnumerable<object>).All(Verify.IsDictionaryOf<object>))
			{
				throw new ArgumentException("Malformed AvailableSensors message.");
			}

			// Select is deferred, so each enumeration of Sensors recasts the fragment's list and
			// reflects any later change to that list.
			return new AvailableSensorsMessage((fragment["sensors"] as IEnumerable<object>).Select(obj => obj as IDictionary<string, object>));
		}
	}
}
