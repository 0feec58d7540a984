/*
 * Wraps one accepted TCP client and one UDP client as an IConnection. Text goes both ways over the
 * TCP stream. UDP datagrams are drained on request into a list of raw packets. Both sockets belong
 * to this object, and Close or Dispose releases them together.
 */
namespace Evritix.Library
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    #endregion

    internal class DefaultConnection : IConnection, IDisposable
    {
        #region Fields

        private readonly TcpClient tcp;

        private readonly UdpClient udp;

        /// <summary>
        /// Receive fills this in with the sender of the most recent datagram.
        /// </summary>
        private IPEndPoint remoteHost;

        #endregion

        #region Constructors and Destructors

        internal DefaultConnection(TcpClient tcp, UdpClient udp)
        {
            // Code Contracts /////////////////////////////////////////////////
            Contract.Requires<ArgumentNullException>(tcp != null);
            Contract.Requires<ArgumentNullException>(udp != null);
            ///////////////////////////////////////////////////////////////////

            this.tcp = tcp;
            this.udp = udp;

            Logger.LogTrace("New DefaultConnection to " + ((IPEndPoint)this.tcp.Client.RemoteEndPoint).Address);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Both stream properties return the same NetworkStream of the TCP client, so reads and
        /// writes share one socket.
        /// </summary>
        public Stream IncomingStream
        {
            get { return this.tcp.GetStream(); }
        }

        public Stream OutgoingStream
        {
            get { return this.tcp.GetStream(); }
        }

        public IEnumerable<byte[]> Packets
        {
            get
            {
                var list = new List<byte[]>();
                // Only datagrams already queued are read, so the getter does not wait for new
                // ones. If nothing arrived since the last call, it returns an empty list.
                while (this.udp.Available > 0)
                {
                    list.Add(this.udp.Receive(ref this.remoteHost));
                }

                return list.AsReadOnly();
            }
        }

        public bool StreamDataAvailable
        {
            get
            {
                return this.tcp.GetStream().DataAvailable;
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Close()
        {
            this.udp.Close();
            this.tcp.Close();
        }

        public void Dispose()
        {
            ((IDisposable)this.tcp).Dispose();
            ((IDisposable)this.udp).Dispose();
        }

        #endregion
    }
}
