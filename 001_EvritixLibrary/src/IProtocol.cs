using System;
using System.Collections.Generic;
using Evritix.Library.Messages;

namespace Evritix.Library
{
	/// <summary>
	/// The interface implemented by all protocols spoken over an IConnection.
	/// </summary>
	public interface IProtocol
	{
		/// <summary>
		/// Reads what has arrived and writes what is queued.
		/// </summary>
		void ProcessData();

		/// <summary>
		/// Closes the underlying connection.
		/// </summary>
		void Shutdown();

		/// <summary>
		/// Queues a control message for the mobile device.
		/// </summary>
		/// <param name="message">The message to be sent.</param>
		void SendMessage(ProtocolMessage message);

		/// <summary>
		/// Queues output data for the mobile device.
		/// </summary>
		/// <param name="data">The data to be sent.</param>
		void SendData(IDictionary<string, Object> data);

		/// <summary>
		/// Returns and clears the control messages received.
		/// </summary>
		IEnumerable<ProtocolMessage> GetProtocolMessages();

		/// <summary>
		/// Returns and clears the input data received.
		/// </summary>
		IEnumerable<IDictionary<string, Object>> GetInputData();

		/// <summary>
		/// Returns and clears the sensor data received.
		/// </summary>
		IEnumerable<IDictionary<string, Object>> GetSensorData();
	}
}
