/*
 * Abstract base for a transport link to a device. Subclasses implement connecting, disconnecting,
 * writing and reading. The base holds the shared timeouts, address, port and connection type, and
 * raises state changes. Subclasses report transitions through SetState, which stores the new state
 * and fires ChangeConnectState only when the state actually changes.
 */
using System;

using Nornerix.Util.Diagnostics;
using Nornerix.Connectors.Type;
using Nornerix.Connectors.Type.Events;

namespace Nornerix.Connectors
{
    public abstract class Connector
    {
        protected readonly string TAG;
        private const bool E = true;
        private const bool I = true;

        /// <summary>
        /// The constructor applies these defaults to ConnectTimeout, SendTimeout and
        /// ReceiveTimeout; callers may override them before connecting.
        /// </summary>
        private const int DEFAULT_CONNECT_TIMEOUT = 2000;
        private const int DEFAULT_SEND_TIMEOUT = 2000;
        private const int DEFAULT_RECV_TIMEOUT = 2000;
        protected const int MAX_RECEIVE_BUFFER_SIZE = 4096;

        /// <summary>
        /// Backing field for State; subclasses should change it through SetState so that listeners
        /// are notified.
        /// </summary>
        protected ConnectState m_State;
        public abstract ConnectState State { get; }
        public int ConnectTimeout { get; set; }
        public int SendTimeout { get; set; }
        public int ReceiveTimeout { get; set; }
        public string Address { get; protected set; }
        public int Port { get; protected set; }
        public ConnectType Type { get; private set; }

        public Connector(string tag, ConnectType type)
        {
            TAG = tag;
            ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
            SendTimeout = DEFAULT_SEND_TIMEOUT;
            ReceiveTimeout = DEFAULT_RECV_TIMEOUT;
            Address = string.Empty;
            Port = 0;
            Type = type;
            m_State = ConnectState.Disconnect;
        }
        public abstract bool Connect();
        /// <summary>
        /// Shorthand that requests an asynchronous disconnect and passes result through unchanged.
        /// </summary>
        public void Disconnect(int result)
        {
            Disconnect(true, result);
        }
        public abstract void Disconnect(bool isAsync, int result);
        public bool Write(byte[] data, int size)
        {
            return Write(data, 0, size);
        }
        /// <summary>
        /// A null array is passed on as size 0 rather than dereferenced here; the abstract overload
        /// decides how to handle it.
        /// </summary>
        public bool Write(byte[] data)
        {
            return Write(data, 0, data != null ? data.Length : 0);
        }
        public abstract bool Write(byte[] data, int offset, int size);
        public abstract byte[] Read();

        public event EventHandler<ConnectStateEventArgs> ChangeConnectState;
        protected void SetState(ConnectState state)
        {
            SetState(state, 0);
        }
        protected void SetState(ConnectState state, int result)
        {
            // Setting the current state again does nothing, so listeners see each transition once.
            if (m_State == state)
                return;

            m_State = state;
            if (ChangeConnectState == null)
                return;

            try
            {
                // The handler list runs through BeginInvoke, so SetState returns without waiting
                // for listeners. The delegate is passed as the async state so the callback can
                // call EndInvoke and log any exception a handler threw.
                ChangeConnectState.BeginInvoke(this, new ConnectStateEventArgs(state, result), delegate (IAsyncResult ar)
                {
                    try
                    {
                        ((EventHandler <ConnectStateEventArgs> ) ar.AsyncState).EndInvoke(ar);
                    }
                    catch (Exception e)
                    {
                        ATrace.e(TAG, E, e, "ERROR. SetState({0}, {1}) - Failed to process change connect state event [{2}]", state, result, e.Message);
                    }
                }, ChangeConnectState);
            }
            catch(Exception e)
            {
                ATrace.e(TAG, E, e, "ERROR. SetState({0}, {1}) - Failed to occure change connect state event [{2}]", state, result, e.Message);
            }
        }
    }
}
