using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;
using Evritix.Library.Utility;

namespace Evritix.Library.Messages
{
	/// <summary>
	/// Base class for all messages sent/received.
	/// Provides message parsing functionality.
	/// Also acts as a message factory for child classes.
	/// </summary>
	[Pure]
	public abstract class ProtocolMessage
	{
		/// <summary>
		/// A null converter marks a name as reserved: it cannot be registered again, and
		/// ParseMessage rejects it as invalid input.
		/// </summary>
		private static readonly Dictionary<string, Func<IDictionary<string, object>, ProtocolMessage>> Converters = new Dictionary<string, Func<IDictionary<string, object>, ProtocolMessage>>()
		{
			{"sensors", null }, // reserved
			{"availableSensors", AvailableSensorsMessage.ParseFragment },
			{"startSensor", null }, // reserved
			{"stopSensor", null }, // reserved
			{"disconnect", DisconnectMessage.ParseFragment },
		};

		private readonly string message;
		private readonly bool canSend;
		private readonly bool canReceive;

		/// <summary>
		/// Creates a new ProtocolMessages and stores the message name.
		/// </summary>
		/// <param name="message"></param>
		protected ProtocolMessage(string message, bool canReceive, bool canSend)
		{
			// Empty or whitespace names are rejected because the name is the key used to route
			// incoming messages.
			Contract.Requires<ArgumentNullException>(!String.IsNullOrWhiteSpace(message));

			this.message = message;
			this.canReceive = canReceive;
			this.canSend = canSend;
		}

		/// <summary>
		/// Retrieves the message.
		/// </summary>
		public string Message { get { return message; } }

		/// <exception cref="InvalidOperationException">
		/// Message is not sendable.
		/// </exception>
		public virtual IDictionary<string, object> PackageMessage()
		{
			// Receive-only messages keep this default, so sending one fails instead of producing
			// an empty payload.
			throw new InvalidOperationException("Message is not sendable");
		}

		public bool CanReceive { get { return canReceive; } }
		public bool CanSend { get { return canSend; } }

		/// <summary>
		/// Registers a function to convert a message
		/// frameant into a ProtocolMessage.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="converter"></param>
		[SuppressMessage("Microsoft.Design", 
			"CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static void RegisterConverter(string message, Func<IDictionary<string, object>, ProtocolMessage> converter)
		{
			// Names are unique; built-in and reserved names cannot be overridden by a later
			// registration.
			if (Converters.ContainsKey(message))
			{
				throw new ArgumentException("Message already exists.");
			}

			Converters.Add(message, converter);
		}

		/// <summary>
		/// Reseves a specified message to hack into the 
		/// library's type system. 
		/// </summary>
		/// <param name="message"></param>
		public static void ReserveMessage(string message)
		{
			// Same uniqueness rule as RegisterConverter; the name is stored with a null converter
			// so it can never be parsed.
			if (Converters.ContainsKey(message))
			{
				throw new ArgumentException("Message already exists.");
			}

			Converters.Add(message, null);
		}

		/// <summary>
		/// Parses a ProtocolMessage from a dictionary fragment.
		/// </summary>
		/// <param name="fragment"></param>
		/// <returns></returns>
		public static ProtocolMessage ParseMessage(IDictionary<string, object> fragment)
		{
			// Succeeds only when "message" is a string naming a registered, non-null converter; a
			// missing, non-string, unknown or reserved name all throw ArgumentException.
			if (fragment.ContainsKey("message")
				&& fragment["message"] is string
				&& Converters.ContainsKey((string)fragment["message"]) 
				&& Converters[(string)fragment["message"]] != null)
			{
				return Converters[(string)fragment["message"]](fragment);
			}

			throw new ArgumentException("Invalid Message");
		}
	}
}
