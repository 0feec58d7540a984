using System.Diagnostics.Contracts;

namespace Evritix.Library
{
    /// <summary>
    /// Represents any object which listens for connections.
    /// </summary>
    /// The underlying type of this object must have a default parameterless constructor or be configured
    /// using our service locator
    [ContractClass(typeof(IConnectionListenerContract))]
    public interface IConnectionListener
    {
        /// <summary>
        /// Whether or not a connection is available to be accepted.
        /// </summary>
        bool ConnectionAvailable { get;  }

        /// <summary>
        /// Accepts a connection if one is available, otherwise null.
        /// </summary>
        /// <returns>IConnection object if a connection is available, null otherwise</returns>
        IConnection AcceptConnection();
        
        /// <summary>
        /// Emable the detection of connections.
        /// </summary>
        void Activate();

        /// <summary>
        /// Disable the detection of connections.
        /// </summary>
        void Deactivate();
    }

    /// <summary>
    /// Contract class for IConnectionListener; the members only declare the rules each listener
    /// must follow.
    /// </summary>
    [ContractClassFor(typeof(IConnectionListener))]
    internal abstract class IConnectionListenerContract : IConnectionListener
    {
        public bool ConnectionAvailable
        {
            get
            {
                // This postcondition always holds for a bool, so it constrains nothing.
                Contract.Ensures(Contract.Result<bool>() == true || Contract.Result<bool>() == false);
                return default(bool);
            }
        }

        public IConnection AcceptConnection()
        {
            // Callers must check ConnectionAvailable first; accepting with nothing pending breaks
            // the contract, and a successful call never returns null.
            Contract.Requires(ConnectionAvailable);
            Contract.Ensures(Contract.Result<IConnection>() != null);
            return default(IConnection);
        }

        public void Activate()
        {
            // Activating must not report a pending connection straight away, so listeners start
            // with an empty queue.
            Contract.Ensures(!ConnectionAvailable);
        }

        public void Deactivate()
        {
            // After deactivation no connection may be reported as available.
            Contract.Ensures(!ConnectionAvailable);
        }
    }
}
