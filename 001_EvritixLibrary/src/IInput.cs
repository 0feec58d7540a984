using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Evritix.Library.Protocol;

namespace Evritix.Library
{
	/// <summary>
    /// The interface implemented by all input devices.	
	/// </summary>
	[ContractClass(typeof(InputContract))]
	public interface IInput
	{
		/// <summary>
		/// Communications object for enabling passing of information to a mobile device.
		/// </summary>
		/// <param name="communications">Communications object.</param>
		void SetCommunications(MobileDeviceCommunications communications);

		/// <summary>
		/// Gets the identifier matching this input to its output.
		/// </summary>
		String Identifier { get; }
        
		/// <summary>
		/// Gets the mobile device this input belongs to.
		/// </summary>
		MobileDevice MobileDevice { get; }

	}

    /// <summary>
    /// Contract class for IInput; the bodies only carry the rules for implementations.
    /// </summary>
    [ContractClassFor(typeof(IInput))]
    internal abstract class InputContract : IInput
    {
        
        public void SetCommunications(MobileDeviceCommunications communications)
        {
            Contract.Requires(communications != null);
            // An input that is also a dictionary consumer must have its Consume delegate set once
            // communications are given, so incoming data has somewhere to go.
            Contract.Ensures(!(this is IConsumer<IDictionary<string, Object>>) || (this as IConsumer<IDictionary<string, Object>>).Consume != null);
        }

        public string Identifier
        {
            get 
            {
                // Identifier must never be null, since it is the key that pairs this input with
                // its output in the device's tables.
                Contract.Ensures(Contract.Result<string>() != null);
                return default(string);
            }
        }

        public MobileDevice MobileDevice
        {
            get 
            {
                // Every input must report the device it belongs to.
                Contract.Ensures(Contract.Result<MobileDevice>() != null);
                return default(MobileDevice);
            }
        }
    }
}
