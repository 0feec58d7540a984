using System;
using System.Collections.Generic;
using Evritix.Library.Utility;
using Evritix.Library.Messages;

namespace Evritix.Library.Protocol
{
	/// <summary>
	/// Handles incoming and outgoing messages on behalf of a Evritix.Library.MobileDevice.
	/// </summary>
	public class MobileDeviceCommunications
	{
		private readonly MobileDevice mobileDevice;

		public MobileDevice MobileDevice { get { return mobileDevice; } }

		public bool Enabled { get; private set; }

		/// <summary>
		/// Throws once Disable has run, so sensors holding this object cannot keep talking to a
		/// disconnected device.
		/// </summary>
		public void SendMessage(ProtocolMessage message)
		{
			if (!Enabled)
			{
				throw new InvalidOperationException("Component has been disconnected.");
			}

			MobileDevice.SendMessage(message);
		}

		/// <summary>
		/// Same disconnected check as SendMessage.
		/// </summary>
		public void SendOutput(string identifier, IDictionary<string, object> outputData)
		{
			if (!Enabled)
			{
				throw new InvalidOperationException("Component has been disconnected.");
			}

			MobileDevice.SendOutput(identifier, outputData);
		}

		/// <summary>
		/// Delivers input received at MobileDevice to subscribers.
		/// </summary>
		/// <param name="inputData"></param>
		protected internal void ReceiveInput(IDictionary<string, object> inputData)
		{
			// Copying the delegate first keeps the invoke safe if the last subscriber detaches
			// between the null check and the call.
			var handler = OnDataReceived;
			if (handler != null)
			{
				// The sender is the MobileDevice, not this object, and delivery is not gated by
				// Enabled.
				handler(MobileDevice, new DataEventArgs(inputData));
			}
		}

		public event EventHandler<DataEventArgs> OnDataReceived;

		#region Internal Constructors
		protected internal MobileDeviceCommunications(MobileDevice mobileDevice)
		{
			this.mobileDevice = mobileDevice;
			Enabled = true;
		}
		#endregion

		/// <summary>
		/// Disables the use of all public methods of this class and 
		/// associated (sensor) objects.
		/// </summary>
		protected internal void Disable()
		{
			// Only the send methods check this flag; event subscriptions stay attached.
			Enabled = false;
		}
	}
}
