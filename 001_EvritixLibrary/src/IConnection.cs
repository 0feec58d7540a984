using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;

namespace Evritix.Library
{
    /// <summary>
    /// An interface to be used by under-the-hood libraries for connecting to mobile devices
    /// Contains all members that will normally be required for a connection within a library	
    /// </summary>
    [ContractClass(typeof(IConnectionContract))]
    public interface IConnection
    {
        /// <summary>
        /// The stream that data will be written from
        /// </summary>
        Stream IncomingStream { get; }

		/// <summary>
		/// True if there is information to read off the stream
		/// </summary>
		bool StreamDataAvailable { get; }

        /// <summary>
        /// The stream that data will be read to
        /// </summary>
        Stream OutgoingStream { get; }

		/// <summary>
		/// Retrieves the packets that have been read from the incoming stream
		/// </summary>
		IEnumerable<byte[]> Packets { get;  }

        /// <summary>
        /// Closes the IConnection object
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Contract class for IConnection; its bodies are never run and only carry the pre- and
    /// postconditions checked for every implementation.
    /// </summary>
    [ContractClassFor(typeof(IConnection))]
    internal abstract class IConnectionContract : IConnection
    {
        public System.IO.Stream IncomingStream
        {
			get 
			{
				// Implementations must always return a readable, non-null incoming stream.
				Contract.Ensures(Contract.Result<System.IO.Stream>() != null);
				Contract.Ensures(Contract.Result<System.IO.Stream>().CanRead);
				return default(System.IO.Stream);
			}
        }

		/// <summary>
		/// No contract is placed on this flag, so implementations may report it however they
		/// choose.
		/// </summary>
		public bool StreamDataAvailable
		{
			get
			{
				return default(bool);
			}
		}

        public System.IO.Stream OutgoingStream
        {
			get
			{
				// Implementations must always return a writable, non-null outgoing stream.
				Contract.Ensures(Contract.Result<System.IO.Stream>() != null);
				Contract.Ensures(Contract.Result<System.IO.Stream>().CanWrite);
				return default(System.IO.Stream);
			}
        }

		public System.Collections.Generic.IEnumerable<byte[]> Packets
		{
			get 
			{ 
				// Packets may be empty but never null, so callers can enumerate without a null
				// check.
				Contract.Ensures(Contract.Result<System.Collections.Generic.IEnumerable<byte[]>>() != null);
				return default(System.Collections.Generic.IEnumerable<byte[]>);
			}
		}

        public void Close()
        {
        }

    }
}
