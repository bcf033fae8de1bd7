/*
 * Connects a TCP stream socket to a remote endpoint, or wraps a socket it is given, and exposes it
 * through the Connector contract. The endpoint is kept in m_epRemote and copied into Address and
 * Port. Connect starts a pool task that runs BeginConnect, waits up to ConnectTimeout and reports
 * the result with SetState. State combines the stored m_State with Socket.Connected, so a link the
 * peer has dropped reads Disconnect without any call here. Disconnect, Write and Read use m_Sock
 * directly, and Disconnect and CloseSocket are the only methods that set it to null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Nornerix.Connectors.Type;
using Nornerix.Util.Diagnostics;
using Nornerix.Util.System.Net;

namespace Nornerix.Connectors.Tcp
{
    public class TcpConnector : Connector
    {
        private const bool E = true;
        private const bool I = true;
        private const bool D = true;

        private const bool SEND = false;
        private const bool RECV = false;

        /// <summary>
        /// Replaced by each connect attempt and set to null on close. The Disconnect callback
        /// compares against it to tell a stale socket from the current one.
        /// </summary>
        private Socket m_Sock;
        private IPEndPoint m_epRemote;

        /// <summary>
        /// Leaves no endpoint set, so call Connect(host, port) or Connect(IPEndPoint) before
        /// Connect().
        /// </summary>
        public TcpConnector() : base(typeof(TcpConnector).Name, ConnectType.TcpClient)
        {
            m_Sock = null;
            m_epRemote = null;
            Address = string.Empty;
            Port = 0;

            ATrace.i(TAG, I, "INFO. $TcpConnector()");
        }

        /// <summary>
        /// Here NetUtil.GetIPAddress gets only the host name, while the Connect(string, int)
        /// overload also passes IPAddress.Any.
        /// </summary>
        public TcpConnector(string hostName, int port)
            : this (new IPEndPoint(NetUtil.GetIPAddress(hostName), port))
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, so both info lines are emitted, and the fields
        /// set there are then overwritten with this endpoint.
        /// </summary>
        public TcpConnector(IPEndPoint remoteEP) : this()
        {
            m_Sock = null;
            m_epRemote = remoteEP;
            Address = m_epRemote.Address.ToString();
            Port = m_epRemote.Port;

            ATrace.i(TAG, I, "INFO. $TcpConnector([{0}])", remoteEP);
        }

        /// <summary>
        /// Takes over an existing socket. Its RemoteEndPoint must be a non-null IPEndPoint, because
        /// otherwise the cast or the Address access throws.
        /// </summary>
        public TcpConnector(Socket socket) : base(typeof(TcpConnector).Name, ConnectType.TcpClient)
        {
            m_Sock = socket;
            m_epRemote = (IPEndPoint)socket.RemoteEndPoint;
            Address = m_epRemote.Address.ToString();
            Port = m_epRemote.Port;

            ATrace.i(TAG, I, "INFO. $TcpConnector()");
        }

        /// <summary>
        /// Connecting is checked first because m_Sock is null or still connecting during an
        /// attempt. Connected also needs Socket.Connected, which turns false after a send or
        /// receive fails on a dropped link.
        /// </summary>
        public override ConnectState State
        {
            get
            {
                if (m_State == ConnectState.Connecting)
                    return m_State;

                if (m_Sock == null)
                    return ConnectState.Disconnect;

                if ((m_State == ConnectState.Connected) && m_Sock.Connected)
                    return m_State;

                return ConnectState.Disconnect;
            }
        }

        public bool Connect(string hostName, int port)
        {
            return Connect(new IPEndPoint(NetUtil.GetIPAddress(hostName, IPAddress.Any), port));
        }

        public bool Connect(IPEndPoint remoteEP)
        {
            ATrace.d(TAG, D, "DEBUG. Connect([{0}])", remoteEP);

            // The endpoint, Address and Port change before Connect() checks the state, so they
            // update even when that call returns false.
            m_epRemote = remoteEP;
            Address = m_epRemote.Address.ToString();
            Port = m_epRemote.Port;

            return Connect();
        }

        /// <summary>
        /// Returning true only means the attempt has started; State reads Connecting from here on,
        /// and the socket of a dropped link is closed first. Every failure ends in
        /// SetState(Disconnect, -1999), and a Disconnect while connecting closes the new socket.
        /// </summary>
        public override bool Connect()
        {
            if (State != ConnectState.Disconnect)
            {
                ATrace.e(TAG, E, "ERROR. Connect() - Failed to already connected TCP client");
                return false;
            }

            CloseSocket();
            SetState(ConnectState.Connecting);
            Task.Run(() =>
            {
            try
            {
                // A new socket is made for each attempt, because a closed Socket cannot be
                // connected again.
                m_Sock = new Socket(SocketType.Stream, ProtocolType.Tcp);

                IAsyncResult ar = m_Sock.BeginConnect(m_epRemote, null, null);
                // Waits at most ConnectTimeout milliseconds for the connect to finish, whether it
                // succeeds or fails. EndConnect then raises any connect error, such as a refused
                // connection.
                if (ar.AsyncWaitHandle.WaitOne(ConnectTimeout, true))
                {
                    try
                    {
                        m_Sock.EndConnect(ar);
                    }
                    catch (Exception error)
                    {
                        ATrace.e(TAG, E, error, "ERROR. Connect() - Failed to connect socket [{0}]", error.Message);

                        CloseSocket();

                        SetState(ConnectState.Disconnect, ConnResult.FailConnect);

                        return;
                    }

                    if (m_State != ConnectState.Connecting)
                    {
                        CloseSocket();
                        return;
                    }

                    SetState(ConnectState.Connected);
                }
                else
                {
                    ATrace.e(TAG, E, "ERROR. Connect() - Failed to connect socket [timeout]");

                    // Closing the socket ends the pending BeginConnect, so nothing keeps
                    // connecting after the timeout.
                    CloseSocket();

                    SetState(ConnectState.Disconnect, ConnResult.FailConnect);
                }
            }
            catch (Exception error)
            {
                // Catches errors from creating the socket or from BeginConnect, which can throw
                // before any wait starts.
                ATrace.e(TAG, E, error, "ERROR. Connect() - Failed to connecting socket [{0}]", error.Message);

                CloseSocket();

                SetState(ConnectState.Disconnect, ConnResult.FailConnect);
            }
            });

            ATrace.i(TAG, I, "INFO. Connect()");

            return true;
        }

        public override void Disconnect(bool isAsync, int result)
        {
            // With no socket, only the state is reported, on the calling thread.
            if (m_Sock == null)
            {
                SetState(ConnectState.Disconnect, result);
                return;
            }

            try
            {
                // Shutdown runs on both paths. On a socket that is not connected it throws, and
                // that error is only recorded.
                m_Sock.Shutdown(SocketShutdown.Both);
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. Disconnect({0}, {1}) - Faield to shutdown socket [{2}]", isAsync, result, error.Message);
            }

            // With isAsync true, the socket is closed and Disconnect reported on this thread.
            // Otherwise BeginDisconnect completes on a callback thread and this method returns
            // first.
            if (isAsync)
            {
                try
                {
                    m_Sock.Close();
                }
                catch (Exception error)
                {
                    ATrace.e(TAG, E, error, "ERROR. Disconnect({0}, {1}) - Faield to close socket [{2}]", isAsync, result, error.Message);
                }

                m_Sock = null;
                m_epRemote = null;

                SetState(ConnectState.Disconnect, result);
            }
            else
            {
                // The socket is passed as the state object so the callback ends the disconnect on
                // it and disposes it, even if m_Sock has changed by then; a link connected again
                // meanwhile is left alone.
                m_Sock.BeginDisconnect(false, (ar) =>
                {
                    Socket sock = (Socket)ar.AsyncState;
                    try
                    {
                        sock.EndDisconnect(ar);
                    }
                    catch (Exception error)
                    {
                        ATrace.e(TAG, E, error, "ERROR. Disconnect({0}, {1}) - Faield to disconnect socket [{2}]", isAsync, result, error.Message);
                    }

                    sock.Dispose();
                    if (m_Sock != sock)
                        return;

                    m_Sock = null;
                    m_epRemote = null;

                    SetState(ConnectState.Disconnect, result);
                }, m_Sock);
            }

            ATrace.i(TAG, I, "INFO. Disconnect({0}, {1})", isAsync, result);
        }

        public override bool Write(byte[] data, int offset, int size)
        {
            if (m_Sock == null)
            {
                ATrace.e(TAG, E, "ERROR. Write([{0}], {1}, {2}) - Failed to invalid socket", ATrace.Dump(data, offset, size), offset, size);
                return false;
            }

            try
            {
                // Send can take fewer bytes than asked, so the loop advances by what was sent. For
                // example, size 100 may go out as 60 and then 40, with the second call at offset +
                // 60.
                for (int total = 0; total < size; )
                {
                    int curOffset = offset + total;
                    int toWrite = size - total;
                    int curWrite;

                    // A return of zero or less ends the loop as a failure instead of repeating the
                    // same call.
                    if ((curWrite = m_Sock.Send(data, curOffset, toWrite, SocketFlags.None)) <= 0)
                    {
                        ATrace.e(TAG, E, "ERROR. Write([{0}], {1}, {2}) - Failed to write data", ATrace.Dump(data, offset, size), offset, size);
                        return false;
                    }

                    total += curWrite;
                }
            }
            catch (ObjectDisposedException)
            {
                ATrace.i(TAG, I, "INFO. Write([{0}], {1}, {2}) - Closed socket", ATrace.Dump(data, offset, size), offset, size);
                return false;
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. Write([{0}], {1}, {2}) - Failed to write data [{3}]", ATrace.Dump(data, offset, size), offset, size, error.Message);
                return false;
            }

            ATrace.i(TAG, SEND, "SEND. [{0}]", ATrace.Dump(data, offset, size));

            return true;
        }

        public override byte[] Read()
        {
            if (m_Sock == null)
            {
                ATrace.e(TAG, E, "ERROR. Read() - Failed to invalid socket");
                return null;
            }

            byte[] buffer;
            int recvLen = 0;

            try
            {
                buffer = new byte[MAX_RECEIVE_BUFFER_SIZE];
                // Receive blocks until data arrives. A result of zero means the peer closed its
                // side, so null is returned, just as for errors.
                if ((recvLen = m_Sock.Receive(buffer, 0, buffer.Length, SocketFlags.None)) <= 0)
                {
                    ATrace.e(TAG, E, "ERROR. Read() - Failed to read data");
                    return null;
                }

                // Trimmed to recvLen: 300 bytes received into the MAX_RECEIVE_BUFFER_SIZE array
                // give a 300-element result.
                Array.Resize(ref buffer, recvLen);
            }
            catch (ObjectDisposedException)
            {
                // Disposed by Disconnect while Receive was blocked, which is treated as a normal
                // close.
                ATrace.i(TAG, I, "INFO. Read() - Closed socket");
                return null;
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. Read() - Failed to read data [{0}]", error.Message);
                return null;
            }

            ATrace.i(TAG, RECV, "RECV. [{0}]", ATrace.Dump(buffer));

            return buffer;
        }

        public override string ToString()
        {
            if (m_epRemote != null)
                return m_epRemote.ToString();

            // Shown when no endpoint is set, for example after Disconnect has set it to null.
            return "0.0.0.0:0";
        }

        /// <summary>
        /// Returns at once if there is no socket, and leaves m_Sock null even when Close throws;
        /// m_epRemote and m_State are left to the caller.
        /// </summary>
        private void CloseSocket()
        {
            if (m_Sock == null)
                return;

            try
            {
                m_Sock.Close();
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. CloseSocket() - Faied to close socket [{0}]", error.Message);

                m_Sock = null;
                return;
            }

            m_Sock = null;

            ATrace.i(TAG, I, "INFO. CloseSocket()");
        }
    }
}
