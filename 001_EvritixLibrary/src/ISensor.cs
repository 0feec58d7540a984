using System;
using Evritix.Library.Protocol;

namespace Evritix.Library
{
	/// <summary>
	/// The interface implemented by all sensors.
	/// </summary>
	public interface ISensor
	{
		/// <summary>
		/// Communications object for enabling passing of information to a mobile device.
		/// </summary>
		/// <param name="communications">Communications object.</param>
		void SetCommunications(MobileDeviceCommunications communications);

		/// <summary>
		/// Gets the identifier of this sensor on the mobile device.
		/// </summary>
		String Identifier { get; }

		/// <summary>
		/// Gets the mobile device this sensor belongs to.
		/// </summary>
		MobileDevice MobileDevice { get; }

		/// <summary>
		/// Gets a value indicating whether the mobile device is sending this sensor's data.
		/// </summary>
		bool Active { get; }

		/// <summary>
		/// Asks the mobile device to start sending this sensor's data.
		/// </summary>
		void Activate();

		/// <summary>
		/// Asks the mobile device to stop sending this sensor's data.
		/// </summary>
		void Deactivate();
	}
}
