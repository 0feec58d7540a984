using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Evritix.Library.Protocol;

namespace Evritix.Library
{
	/// <summary>
    /// The interface implemented by all output devices.	
	/// </summary>
	[ContractClass(typeof(IOutputContract))]
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IOutput
	{
		/// <summary>
		/// Communications object for enabling passing of information to a mobile device.
		/// </summary>
		/// <param name="communications">Communications object.</param>
		void SetCommunications(MobileDeviceCommunications communications);

		/// <summary>
		/// Gets the identifier matching this output to its input.
		/// </summary>
		String Identifier { get; }

		/// <summary>
		/// Gets the mobile device this output belongs to.
		/// </summary>
		MobileDevice MobileDevice { get; }
	    
	}

    /// <summary>
    /// Contract class for IOutput; only the rules for implementations are meaningful here.
    /// </summary>
    [ContractClassFor(typeof(IOutput))]
    internal abstract class IOutputContract : IOutput
    {
        public void SetCommunications(MobileDeviceCommunications communications)
        {
            // Communications must never be null, because the output uses it to send data to the
            // device.
            Contract.Requires(communications != null);
        }

        public string Identifier
        {
            get 
            {
                // Identifier must never be null, since it is the key shared with the matching
                // input.
                Contract.Ensures(Contract.Result<string>() != null);
                return default(string);
            }
        }

        public MobileDevice MobileDevice
        {
            get 
            {
                // Every output must report the device it belongs to.
                Contract.Ensures(Contract.Result<MobileDevice>() != null);
                return default(MobileDevice);
            }
        }
    }
}
