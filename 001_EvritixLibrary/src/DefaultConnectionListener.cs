namespace Evritix.Library
{
    #region Using Directives

    using System.Net;
    using System.Net.Sockets;

    #endregion

    /// <summary>
    /// Accepts phone connections on a fixed TCP port on every local interface.
    /// </summary>
    public class DefaultConnectionListener : IConnectionListener
    {
        #region Fields

        /// <summary>
        /// The phone must be configured to connect to this port.
        /// </summary>
        private const int ListenPort = 58008;

        private readonly TcpListener tcpListener = new TcpListener(LocalEndPoint);

        #endregion

        #region Constructors and Destructors

        public DefaultConnectionListener()
        {
            Logger.LogTrace("DefaultConnectionListener.ctor");
        }

        #endregion

        #region Public Properties

        public bool ConnectionAvailable
        {
            get
            {
                // Lets callers poll without blocking; false while the listener is not active.
                return this.tcpListener.Server.IsBound && this.tcpListener.Pending();
            }
        }

        private static IPEndPoint LocalEndPoint
        {
            get
            {
                return new IPEndPoint(IPAddress.Any, ListenPort);
            }
        }

        #endregion

        #region Public Methods and Operators

        public IConnection AcceptConnection()
        {
            Logger.LogTrace("DefaultConnectionListener.AcceptConnection");

            TcpClient tcpClient = this.tcpListener.AcceptTcpClient();
            // UDP binds to the same local address and port number as the accepted TCP socket, so
            // the phone sends sensor packets there. A second accepted client would try to bind the
            // same UDP endpoint; without address reuse, which some runtimes turn on, that fails and
            // its connection is closed.
            var udpClient = new UdpClient(tcpClient.Client.AddressFamily);
            try
            {
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                udpClient.Client.Bind(tcpClient.Client.LocalEndPoint);
            }
            catch (SocketException)
            {
                udpClient.Close();
                tcpClient.Close();
                throw;
            }

            return new DefaultConnection(tcpClient, udpClient);
        }

        /// <summary>
        /// Must be called before ConnectionAvailable or AcceptConnection.
        /// </summary>
        public void Activate()
        {
            Logger.LogTrace("DefaultConnectionListener.Activate");
            this.tcpListener.Start();
        }

        public void Deactivate()
        {
            this.tcpListener.Stop();
        }
        #endregion
    }
}
