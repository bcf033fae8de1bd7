using System;
using System.Net;
using System.Net.Sockets;

using Nornerix.Connectors.Tcp;
using Nornerix.Rfid.Types.Events;
using Nornerix.Util.Diagnostics;

namespace Nornerix.Devices.Remote.A312
{
    /// <summary>
    /// Accepts readers that connect to this host as TCP clients. Each accepted socket gets its own
    /// TcpConnector and A312Device; once the device's service has started, AcceptClientEvent hands
    /// the device on. A device whose service fails to start is not handed on.
    /// </summary>
    public class A312Server
    {
        #region CONSTANT DECLARATION::

        private static readonly string TAG = typeof(A312Server).Name;

        #endregion

        #region MEMBER DECLARATION::

        private TcpListener m_Listener = null;

        #endregion

        #region EVENT::

        public event EventHandler<AcceptClientEventArgs> AcceptClientEvent;

        #endregion

        #region INTERFACE IMPLEMENTATION::

        /// <summary>
        /// Listens on the port on every local address. Returns false when the port cannot be bound.
        /// </summary>
        public bool Start(int port)
        {
            try
            {
                m_Listener = new TcpListener(IPAddress.Any, port);
                m_Listener.Start();
                m_Listener.BeginAcceptSocket(AcceptSocket, m_Listener);
            }
            catch (Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. Start({0}) - Failed to listen [{1}]", port, e.Message);
                m_Listener = null;
                return false;
            }

            ATrace.i(TAG, true, "INFO. Start({0})", port);
            return true;
        }

        #endregion

        #region PRIVATE METHODS::

        /// <summary>
        /// The next accept is started before this device's service, so readers that connect
        /// meanwhile are not kept waiting.
        /// </summary>
        private void AcceptSocket(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            Socket socket;
            try
            {
                socket = listener.EndAcceptSocket(ar);
            }
            catch (Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. AcceptSocket() - Failed to accept [{0}]", e.Message);
                return;
            }

            try
            {
                listener.BeginAcceptSocket(AcceptSocket, listener);
            }
            catch (Exception e)
            {
                ATrace.i(TAG, true, "INFO. AcceptSocket() - Stopped accepting [{0}]", e.Message);
            }

            A312Device device = new A312Device(new TcpConnector(socket));
            if (!device.StartService())
            {
                ATrace.e(TAG, true, "ERROR. AcceptSocket() - Failed to start service [{0}]", device);
                return;
            }

            ATrace.i(TAG, true, "INFO. AcceptSocket() - [{0}]", device);
            if (AcceptClientEvent != null)
                AcceptClientEvent(this, new AcceptClientEventArgs(device));
        }

        #endregion
    }
}
