using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Ninject;
using System.Diagnostics.Contracts;
using Ninject.Parameters;
using Ninject.Modules;

namespace Evritix.Library
{
    // How to document attached events:
    // http://msdn.microsoft.com/en-us/library/aa363824(v=vs.85).aspx
	/// <summary>
	/// Provides a singleton factory class for connecting to mobile devices
	/// </summary>
    public sealed class MobileDeviceConnectionManager
    {
		/// <summary>
		/// Shared with handler code, so all changes are made under a lock on this list.
		/// </summary>
		private readonly List<MobileDevice> mobileDevices; // This is a list of MobileDevice objects
        private IConnectionListener connectionListener;
        private bool keepListening;
		private Thread listeningthread;

        /// <summary>
        /// Dependency injection bindings.
        /// </summary>
		private IKernel Kernel { get; set; }

		public event EventHandler<MobileDeviceEventArgs> NewMobileDeviceConnection;

        /// <summary>
        /// Gets a value indicating whether the manager is starting any new connections.
        /// </summary>
        public bool Listening { get; private set; }

        /// <summary>
        /// Initialises an instance of the <see cref="MobileDeviceConnectionManager"/> class.
        /// </summary>
        public MobileDeviceConnectionManager()
		{
			mobileDevices = new List<MobileDevice>();

			Kernel = new StandardKernel(Bindings.GetSingletonInstance());

			Logger.InitialiseLogger(Kernel);

			Listening = false;
		}

        /// <summary>
        /// Begin listening for new connections
        /// </summary>
        /// <remarks>
        /// This function will return immediately, and start a background thread polling for connections until StopListening
        /// is called. It is preferable to have the thread complete on its own so no aborts are required.
        /// </remarks>
        public void BeginListening()
        {
            // A second call while listening is ignored, so no second listener thread starts.
            if (keepListening)
                return;

			Logger.LogInfo("Started listening for new mobile device connections.");
			// Called from a handler on the listening thread after StopListening, that thread's loop
			// simply goes on; any other caller waits for a stopped thread to deactivate its listener.
			if (listeningthread == Thread.CurrentThread)
			{
				keepListening = true;
				return;
			}
			if (listeningthread != null)
			{
				listeningthread.Join();
			}
			keepListening = true;
			// Listening is set before the thread starts and cleared by the thread itself, so it can
			// lag behind StopListening.
			Listening = true;
            listeningthread = new Thread(ListenThread);
            listeningthread.Start();
        }

        /// <summary>
        /// Immediately stop listening for new device connections.
        /// </summary>
        /// <remarks>
        /// This function will return immediately, and the listening thread will stop on its next loop iteration. 
        /// </remarks>
        public void StopListening()
        {
			Logger.LogInfo("Stopped listening for new mobile device connections.");
            // Only sets the flag; the listener thread sees it in its spin wait and deactivates the
            // listener on its way out.
            keepListening = false;
        }

		// The listening thread has only one function - to wait for connections to arrive and create a
		// connection object for each connection that arrives. Because each connection object will start its own
		// thread to handle itself, we don't need to do anything else.
        // To allow creation of these threads and gracefully closing the connections, the threads only stop when the connection
        // listener term.
		private void ListenThread()
		{
			Logger.LogTrace("ListenThread started");
			// The listener is resolved on this thread, so a failure to resolve it stops this
			// thread rather than the caller.
			connectionListener = Kernel.Get<IConnectionListener>();
			Logger.LogTrace("IConnectionListener is a " + connectionListener.GetType());
			connectionListener.Activate();
			while (true)
			{
				// Wakes either for a new connection or for a stop request, whichever comes first.
				SpinWait.SpinUntil(() => !keepListening || connectionListener.ConnectionAvailable);
				if (!keepListening)
				{
					break;
				}
				// The accepted connection is passed to the device constructor by the parameter
				// name "connection", so renaming that parameter breaks resolution.
				MobileDevice connection;
				try
				{
					connection = Kernel.Get<MobileDevice>(new ConstructorArgument("connection",connectionListener.AcceptConnection()));
				}
				catch (Exception e)
				{
					// A connection that cannot be accepted or given a device is logged and dropped,
					// and listening goes on.
					Logger.LogError("Accepting a mobile device connection failed: " + e.Message);
					continue;
				}
				lock(mobileDevices) { mobileDevices.Add(connection); }
				Logger.LogInfo("New mobile device connected.");
				// The handler is copied so that a subscriber removed between the null check and
				// the call cannot cause a null call.
				var handler = NewMobileDeviceConnection;
				if (handler != null)
				{
					handler(this, new MobileDeviceEventArgs(connection));
				}
			}
			connectionListener.Deactivate();
			Listening = false;
		}
    }
}
