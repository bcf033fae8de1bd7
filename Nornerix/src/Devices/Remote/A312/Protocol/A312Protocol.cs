/*
 * Runs the request/response protocol with an A312 device over a Connector. Start launches a chain
 * of background tasks that read from the connector, feed the bytes to A312PacketAssembly and
 * dispatch each complete packet. A reply matching the command that a SendPacket call is waiting
 * for goes to DataReceiver; other packets are raised through ReceivePacket. PostPacket only frames
 * and writes a packet, while SendPacket also blocks until the matching reply arrives or Timeout
 * expires. Replies can arrive only after Start, and Stop or Dispose ends the read loop at its next
 * check of m_isAlive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Nornerix.Connectors;

using Nornerix.Util.Diagnostics;

using Nornerix.Devices.Remote.A312.Types;
using Nornerix.Devices.Remote.A312.Protocol.Types;
using Nornerix.Devices.Remote.A312.Protocol.Packets;

namespace Nornerix.Devices.Remote.A312.Protocol
{
    internal class A312Protocol : IDisposable
    {
        private static readonly string TAG = typeof(A312Protocol).Name;

        private const bool E = true;
        private const bool I = true;
        /// <summary>
        /// These flags, passed to ATrace, switch individual log categories on or off; with SEND and
        /// RECV false, per-packet traces stay quiet.
        /// </summary>
        private const bool D = false;
        private const bool IO = true;
        private const bool INV = false;
        private const bool SEND = false;
        private const bool RECV = false;

        /// <summary>
        /// Wait for a reply, in milliseconds, used by SendPacket through the Timeout property.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 3000; // msec
        /// <summary>
        /// The sequence number travels in a single byte, so the counter wraps after 255.
        /// </summary>
        private const int MAX_SEQ = 256;
        /// <summary>
        /// Signature of the ReceivePacket event: the packet's command byte and its payload, which
        /// may be empty.
        /// </summary>
        public delegate void ReceivePacketHandler(A312Command cmd, byte[] data);

        Connector m_Conn = null;
        A312PacketAssembly m_PackAssembly = null;
        DataReceiver m_Receiver = null;
        /// <summary>
        /// Read by the background receive loop and by ProcessData; clearing it stops the loop once
        /// its current read returns.
        /// </summary>
        bool m_isAlive = false;
        string m_strName;
        public event ReceivePacketHandler ReceivePacket;
        A312Command m_LastCmd = A312Command.CMD_UNKNOWN;
        /// <summary>
        /// Next sequence number to send; Start resets it to 0.
        /// </summary>
        int m_nSeq = 0;
        public int Timeout { get; set; } = DEFAULT_TIMEOUT;

        // ------------------------------------------------------------------------
        // public methods
        // ------------------------------------------------------------------------
        internal A312Protocol(string name, Connector connector)
        {
            m_strName = name;
            m_Conn = connector;
            m_PackAssembly = new A312PacketAssembly();
            m_Receiver = new DataReceiver();
            m_isAlive = false;
            m_LastCmd = A312Command.CMD_UNKNOWN;
            m_nSeq = 0;
            ATrace.i(TAG, IO, "INFO. $A312Procotol([{0}], [{1}])", name, connector);
        }
        internal A312Protocol(Connector connector)
        {
            m_strName = string.Empty;
            m_Conn = connector;
            m_PackAssembly = new A312PacketAssembly();
            m_Receiver = new DataReceiver();
            m_isAlive = false;
            m_LastCmd = A312Command.CMD_UNKNOWN;
            m_nSeq = 0;
            ATrace.i(TAG, IO, "INFO. $A312Procotol([{0}])", connector);
        }
        public void Dispose()
        {
            // Already disposed, so a second call does nothing.
            if (m_PackAssembly == null && m_Receiver == null && m_Conn == null)
                return;

            m_isAlive = false;
            if (m_PackAssembly != null)
            {
                m_PackAssembly.Dispose();
                m_PackAssembly = null;
            }
            if (m_Receiver != null)
            {
                m_Receiver.Dispose();
                m_Receiver = null;
            }
            // Only the reference is dropped; the connector is not disconnected here.
            if (m_Conn != null)
            {
                m_Conn = null;
            }
            ATrace.i(TAG, IO, "INFO. Dispose()");
        }
        /// <summary>
        /// Resets the sequence counter and starts the background read loop; it always returns true.
        /// </summary>
        public bool Start()
        {
            m_isAlive = true;
            m_LastCmd = A312Command.CMD_UNKNOWN;
            m_nSeq = 0;
            ReceiveData();

            ATrace.i(TAG, IO, "INFO. Start()");
            return true;
        }
        /// <summary>
        /// Only clears the flag. A Read already blocked on the connector has to return before the
        /// loop notices and exits.
        /// </summary>
        public void Stop()
        {
            m_isAlive = false;
            ATrace.i(TAG, IO, "INFO. Stop()");
        }
        public uint PostPacket(A312Command cmd)
        {
            return PostPacket(cmd, null);
        }
        public uint PostPacket(A312Command cmd, byte[] data)
        {
            // The payload length comes from data, so a null payload gives a zero-length packet.
            A312PacketBlock block = new A312PacketBlock(cmd, m_nSeq, data != null ? data.Length : 0, data);
            // Advance and wrap the sequence number: after 255, the next packet uses 0.
            m_nSeq = (m_nSeq + 1) % MAX_SEQ;
            m_LastCmd = cmd;
            byte[] packet = m_PackAssembly.BuildPacket(block);
            ATrace.i(TAG, SEND, "SEND. [{0}]", block);
            // A write failure is reported as WRITE_FAIL, and the sequence number has already been
            // used up.
            if (m_Conn.Write(packet) == false)
            {
                ATrace.e(TAG, true, "ERROR. PostPacket({0}, [{1}]) - Failed to write packet [{2}]", cmd, ATrace.Dump(data, " "), ATrace.Dump(packet, " "));
                return A312Result.WRITE_FAIL;
            }

            return A312Result.RETURN_OK;
        }
        public uint SendPacket(A312Command cmd, out byte[] recvData)
        {
            return SendPacket(cmd, null, out recvData);
        }
        /// <summary>
        /// Sends cmd and returns the raw reply payload in recvData without inspecting it. recvData
        /// stays null on any failure, and can also be null when the reply had no data.
        /// </summary>
        public uint SendPacket(A312Command cmd, byte[] sendData, out byte[] recvData)
        {
            uint nResult = A312Result.RETURN_OK;
            recvData = null;

            // The receiver is armed before the write, so a reply that arrives before WaitRecv
            // starts is still caught.
            m_Receiver.Prepare(cmd);
            nResult = PostPacket(cmd, sendData);
            if (nResult != A312Result.RETURN_OK)
            {
                ATrace.e(TAG, true, "ERROR. SendPacket({0}, [{1}]) - Failed to post packet [{2}]", cmd, ATrace.Dump(sendData, " "), A312Result.ToString(nResult));
                return nResult;
            }

            try
            {
                // WaitRecv throws on timeout, and that case is reported as WRITE_TIMEOUT.
                recvData = m_Receiver.WaitRecv(Timeout);
            }
            catch (Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. SendPacket({0}, [{1}]) - Failed to timeout receive data [{2}]"
                    , cmd, ATrace.Dump(sendData, " "), e.Message);
                return A312Result.WRITE_TIMEOUT;
            }

            ATrace.i(TAG, true, "INFO. SendPacket({0}, [{1}]) - [{2}]"
                , cmd, ATrace.Dump(sendData, " "), ATrace.Dump(recvData, " "));
            return A312Result.RETURN_OK;
        }
        public uint SendPacket(A312Command cmd)
        {
            return SendPacket(cmd, null);
        }
        /// <summary>
        /// Sends cmd and treats the first byte of the reply payload as the device's result code,
        /// returning it when it is not RETURN_OK. The rest of the payload is discarded.
        /// </summary>
        public uint SendPacket(A312Command cmd, byte[] sendData)
        {
            uint nResult = A312Result.RETURN_OK;
            byte[] recvData = null;

            m_Receiver.Prepare(cmd);
            nResult = PostPacket(cmd, sendData);
            if (nResult != A312Result.RETURN_OK)
            {
                ATrace.e(TAG, true, "ERROR. SendPacket({0}, [{1}]) - Failed to post packet [{2}]"
                    , cmd, ATrace.Dump(sendData, " "), A312Result.ToString(nResult));
                return nResult;
            }

            try
            {
                recvData = m_Receiver.WaitRecv(Timeout);
            }
            catch (Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. SendPacket({0}, [{1}]) - Failed to timeout receive data [{2}]"
                    , cmd, ATrace.Dump(sendData, " "), e.Message);
                return A312Result.WRITE_TIMEOUT;
            }

            ANetworkLib.Utils.PacketParser parser = new ANetworkLib.Utils.PacketParser(recvData);
            // For example, a reply payload starting with 0x80 returns RETURN_FAIL to the caller.
            nResult = parser.ReadByte();
            if (nResult != A312Result.RETURN_OK)
            {
                ATrace.e(TAG, true, "ERROR. SendPacket({0}, [{1}]) - Failed to invalid response [{2}]"
                    , cmd, ATrace.Dump(sendData, " "), A312Result.ToString(nResult));
                return nResult;
            }

            ATrace.i(TAG, true, "INFO. SendPacket({0}, [{1}]) - [{2}]"
                , cmd, ATrace.Dump(sendData, " "), ATrace.Dump(recvData, " "));
            return A312Result.RETURN_OK;
        }

        // ------------------------------------------------------------------------
        // private methods
        // ------------------------------------------------------------------------
        private void ReceiveData()
        {
            // Each task performs one read and then schedules the next by calling this method
            // again. The loop keeps one read outstanding until m_isAlive is cleared, Read throws,
            // or Read returns null.
            if (m_isAlive == false)
                return;

            Task.Run(() =>
            {
                byte[] buffer = null;
                try
                {
                    buffer = m_Conn.Read();
                }
                catch (Exception e)
                {
                    ATrace.e(TAG, true, e, "ERROR. ReceiveData() - Failed to receive data [{0}]", e.Message);
                    return;
                }

                // Data read after Stop is dropped rather than parsed.
                if (m_isAlive == false)
                    return;

                if (buffer == null)
                {
                    ATrace.e(TAG, true, "ERROR. ReceiveData() - Failed to receive data");
                    return;
                }

                m_PackAssembly.Enqueue(buffer);
                // Parsing runs here, before the next read, so packets are handled one at a time
                // and in the order they arrived.
                ProcessData();

                ReceiveData();
            });
        }
        private void ProcessData()
        {
            A312PacketBlock block = null;
            // Drains every complete packet now buffered, stopping early if the protocol has been
            // stopped.
            while ((block = m_PackAssembly.ReadPacket()) != null && m_isAlive)
            {
                ATrace.i(TAG, RECV, "RECV. [{0}]", block);
                // Yields the rest of the time slice to other ready threads between packets.
                Thread.Sleep(0);
                switch (block.Cmd)
                {
                    // These commands are always raised as events and never offered to a waiting
                    // SendPacket, even if one is waiting for the same command.
                    case A312Command.CMD_TCP_LINK:
                    case A312Command.CMD_PC_BLOCK_WRITE:
                    case A312Command.CMD_PC_BLOCK_ERASE:
                    case A312Command.CMD_PC_INVENTORY_ONCE:
                    case A312Command.CMD_PC_READ_TAG:
                    case A312Command.CMD_PC_WRITE_TAG:
                    case A312Command.CMD_PC_CMD_STATE:
                    case A312Command.CMD_PC_START_INVENTORY:
                    case A312Command.CMD_PC_STOP_INVENTORY:
                    case A312Command.CMD_PC_LOCK_TAG:
                    case A312Command.CMD_PC_KILL_TAG:
                    case A312Command.CMD_PC_START_SELECT_AUTO_READ:
                    case A312Command.CMD_PC_STOP_SELECT_AUTO_READ:
                    case A312Command.CMD_PC_RESPONE_DEVICE_INF:
                        // Exceptions thrown by subscribers are logged here so that they cannot end
                        // the receive loop.
                        if(ReceivePacket != null)
                        {
                            try
                            {
                                ReceivePacket(block.Cmd, block.Data);
                            }
                            catch(Exception e)
                            {
                                ATrace.e(TAG, true, e, "ERROR. ProcessData() - Failed to process receive action packet event [{0}] [{1}]", e.Message, block);
                            }
                        }
                        break;
                    default:
                        // Other commands go first to the pending SendPacket; only packets it does
                        // not claim reach ReceivePacket.
                        if(m_Receiver.Receive(block.Cmd, block.Data) == false)
                        {
                            if(ReceivePacket != null)
                            {
                                try
                                {
                                    ReceivePacket(block.Cmd, block.Data);
                                }
                                catch(Exception e)
                                {
                                    ATrace.e(TAG, true, e, "ERROR. ProcessData() - Failed to process receive etc packet event [{0}] [{1}]", e.Message, block);
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
