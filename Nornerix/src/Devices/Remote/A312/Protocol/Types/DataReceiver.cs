using System;
using System.Threading;

using Nornerix.Util.Diagnostics;

namespace Nornerix.Devices.Remote.A312.Protocol.Types
{
    /// <summary>
    /// Single-slot rendezvous between one waiting request and the packet that answers it. Only one
    /// command can be pending at a time; a new Prepare replaces the previous one, and the end of
    /// WaitRecv clears it, so later packets of that command are raised as events.
    /// </summary>
    internal class DataReceiver : IDisposable
    {
        private static readonly string TAG = typeof(DataReceiver).Name;

        private const bool E = true;
        private const bool I = false;

        A312Command m_Cmd;
        ManualResetEvent m_Event;
        byte[] m_Data;

        public DataReceiver()
        {
            m_Cmd = A312Command.CMD_UNKNOWN;
            m_Event = new ManualResetEvent(false);
            m_Data = null;

            ATrace.i(TAG, I, "INFO. $DataReceiver()");
        }
        public void Dispose()
        {
            if (m_Event == null && m_Data == null)
                return;

            m_Cmd = A312Command.CMD_UNKNOWN;
            if (m_Event != null)
            {
                m_Event.Close();
                m_Event.Dispose();
                m_Event = null;
            }
            if (m_Data != null)
            {
                m_Data = null;
            }

            ATrace.i(TAG, I, "INFO. Dispose()");
        }
        public void Prepare(A312Command cmd)
        {
            m_Cmd = cmd;
            m_Event.Reset();
            m_Data = null;

            ATrace.i(TAG, I, "INFO. Prepare({0})", cmd);
        }
        /// <summary>
        /// Throws TimeoutException when no matching packet arrives in time. On success it can still
        /// return null if the matching packet carried no data. Either way the command is no longer
        /// pending.
        /// </summary>
        public byte[] WaitRecv(int timeout)
        {
            bool isReceived = m_Event.WaitOne(timeout);
            m_Cmd = A312Command.CMD_UNKNOWN;
            if (isReceived == false)
            {
                m_Data = null;
                throw new TimeoutException();
            }

            byte[] data = null;
            if (m_Data != null)
            {
                data = m_Data;
                m_Data = null;
            }

            ATrace.i(TAG, I, "INFO. WaitRecv({0}) - [{1}]", timeout, ATrace.Dump(data, " "));
            return data;
        }
        /// <summary>
        /// Matches on command code only, not sequence number, so a late reply to an earlier request
        /// of the same command would satisfy the current wait.
        /// </summary>
        public bool Receive(A312Command cmd, byte[] data)
        {
            if (m_Cmd != cmd)
                return false;

            m_Data = data;
            ATrace.i(TAG, I, "INFO. Receive({0}, [{1}])", cmd, ATrace.Dump(data, " "));
            m_Event.Set();
            return true;
        }
    }
}
