/*
 * Models both sides of the disconnect handshake as one message type, flagged SYN or ACK. It can be
 * sent and received, and ParseFragment reads back exactly what PackageMessage writes.
 */
using System;
using System.Collections.Generic;

namespace Evritix.Library.Messages
{
	class DisconnectMessage : ProtocolMessage
	{
		private readonly bool isSyn;

		internal bool IsSyn { get { return isSyn; } }

		/// <summary>
		/// The parameterless form produces the SYN side of the handshake.
		/// </summary>
		internal DisconnectMessage()
			: this(true)
		{
		}

		internal DisconnectMessage(bool isSyn)
			: base("disconnect", true, true)
		{
			this.isSyn = isSyn;
		}

		public override IDictionary<string, object> PackageMessage()
		{
			return new Dictionary<string, object>()
			{
				{"message", "disconnect"},
				{"type", this.isSyn ? "SYN" : "ACK"},
			};
		}

		internal static DisconnectMessage ParseFragment(IDictionary<string, object> fragment)
		{
			if (!fragment.ContainsKey("type") || !(fragment["type"] is string))
			{
				throw new ArgumentException("Malformed Disconnect message.");
			}

			// Matching is case-sensitive: "SYN" gives isSyn true and "ACK" gives false. Any other
			// string, such as "syn", throws the same exception as a missing type.
			switch (fragment["type"] as string)
			{
				case "SYN":
					return new DisconnectMessage();
				case "ACK":
					return new DisconnectMessage(false);
				default:
					throw new ArgumentException("Malformed Disconnect message.");
			}
		}
	}
}
