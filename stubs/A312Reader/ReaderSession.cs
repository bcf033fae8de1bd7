// Stand-in for the A312 RFID reader device: one TCP link. Cuts the driver's frames
// ('C' 'M' cmd seq length(2, little-endian) data xor-of-data) and answers them from the
// ReaderServer's held values, registers and tags.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace A312Reader
{
    internal class ReaderSession
    {
        #region CONSTANT DECLARATION::

        private const int ROUND_INTERVAL = 200;    // msec between inventory rounds
        private const byte END_OF_INVENTORY = 0xFF;

        #endregion

        #region MEMBER DECLARATION::

        private ReaderServer m_Server;
        private Socket m_Socket;
        private object m_lockWrite = new object();
        private Thread m_Rounds = null;
        private volatile bool m_isRunning = false;

        #endregion

        #region CONSTRUCTOR::

        public ReaderSession(ReaderServer server, Socket socket)
        {
            m_Server = server;
            m_Socket = socket;
        }

        #endregion

        #region PUBLIC METHODS::

        public void Start()
        {
            Thread thread = new Thread(ReceiveLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            StopRounds();
            m_Socket.Close();
        }

        public void Send(byte cmd, int seq, byte[] data)
        {
            byte[] frame = new byte[data.Length + 7];
            frame[0] = (byte)'C';
            frame[1] = (byte)'M';
            frame[2] = cmd;
            frame[3] = (byte)seq;
            frame[4] = (byte)data.Length;
            frame[5] = (byte)(data.Length >> 8);
            Buffer.BlockCopy(data, 0, frame, 6, data.Length);
            foreach (byte b in data)
                frame[frame.Length - 1] ^= b;

            lock (m_lockWrite)
            {
                try
                {
                    m_Socket.Send(frame);
                }
                catch (Exception)
                {
                    // The host has gone; the receive loop ends the session.
                }
            }
        }

        #endregion

        #region PRIVATE METHODS::

        private void ReceiveLoop()
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = m_Socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < count; i++)
                        pending.Add(buffer[i]);
                    byte[] frame;
                    while ((frame = TakeFrame(pending)) != null)
                        Process(frame[2], frame[3], Data(frame));
                }
            }
            catch (Exception)
            {
                // Closed by Stop or by the host.
            }
            StopRounds();
            m_Server.RemoveSession(this);
            m_Socket.Close();
        }

        private static byte[] Data(byte[] frame)
        {
            byte[] data = new byte[frame.Length - 7];
            Buffer.BlockCopy(frame, 6, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Takes the next whole frame off the front of the pending bytes, skipping junk before
        /// 'C' 'M'; a frame whose check byte is wrong is dropped.
        /// </summary>
        private static byte[] TakeFrame(List<byte> pending)
        {
            while (true)
            {
                int start = 0;
                while (start + 1 < pending.Count && (pending[start] != 'C' || pending[start + 1] != 'M'))
                    start++;
                pending.RemoveRange(0, start);
                if (pending.Count < 7)
                    return null;

                int length = pending[4] + pending[5] * 256;
                if (pending.Count < length + 7)
                    return null;

                byte[] frame = pending.GetRange(0, length + 7).ToArray();
                pending.RemoveRange(0, length + 7);
                byte bcc = 0;
                for (int i = 6; i < 6 + length; i++)
                    bcc ^= frame[i];
                if (bcc == frame[6 + length])
                    return frame;
            }
        }

        /// <summary>
        /// Gets answer the held value, sets change it and answer [0]; tag access acts on the first
        /// tag the query takes in and answers [result] (a read answers its data); inventory and
        /// multi-bank read answer with notifications on the same command.
        /// </summary>
        private void Process(byte cmd, byte seq, byte[] data)
        {
            byte[] value;
            byte get;
            if (m_Server.Values.TryGetValue(cmd, out value))
            {
                Send(cmd, seq, value);
                return;
            }
            if (ReaderServer.SET_TO_GET.TryGetValue(cmd, out get))
            {
                m_Server.Values[get] = data;
                Send(cmd, seq, new byte[] { 0 });
                return;
            }

            switch (cmd)
            {
                case 0xF4:      // read OEM: [addr u32 BE] -> [addr u32 BE][value u32 BE]
                    {
                        uint address = SimulatedTag.ToUInt32(data, 0);
                        uint register;
                        m_Server.OemRegisters.TryGetValue(address, out register);
                        value = new byte[8];
                        Buffer.BlockCopy(data, 0, value, 0, 4);
                        for (int i = 0; i < 4; i++)
                            value[4 + i] = (byte)(register >> (24 - i * 8));
                        Send(cmd, seq, value);
                        break;
                    }
                case 0xF2:      // read MAC: [addr u32 BE] -> [0 0][addr u16 LE][value u32 LE]
                    {
                        uint address = SimulatedTag.ToUInt32(data, 0);
                        uint register;
                        m_Server.MacRegisters.TryGetValue(m_Server.MacKey(address), out register);
                        value = new byte[8];
                        BitConverter.GetBytes((ushort)address).CopyTo(value, 2);
                        BitConverter.GetBytes(register).CopyTo(value, 4);
                        Send(cmd, seq, value);
                        break;
                    }
                case 0xF9:      // write OEM, write OEM with reset: [addr u32 BE][value u32 BE]
                case 0xF5:
                    m_Server.OemRegisters[SimulatedTag.ToUInt32(data, 0)] = SimulatedTag.ToUInt32(data, 4);
                    Send(cmd, seq, new byte[] { 0 });
                    break;
                case 0xF3:      // write MAC
                    m_Server.MacRegisters[m_Server.MacKey(SimulatedTag.ToUInt32(data, 0))] = SimulatedTag.ToUInt32(data, 4);
                    Send(cmd, seq, new byte[] { 0 });
                    break;
                case 0x39:      // digital output, box output
                case 0x82:
                case 0x50:      // carrier wave, hopping channel, single channel, test antenna power
                case 0x51:
                case 0x52:
                case 0x53:
                    Send(cmd, seq, new byte[] { 0 });
                    break;
                case 0x60:      // select mask, clear select mask
                case 0x61:
                    m_Server.SelectMask = cmd == 0x60 ? data : null;
                    Send(cmd, seq, new byte[] { 0 });
                    break;
                case 0x2A:      // inventory: rounds until stopped
                    StartRounds(() => InventoryRound(cmd));
                    break;
                case 0x25:      // inventory once: one round, then the end of inventory
                    StopRounds();
                    InventoryRound(cmd);
                    Send(cmd, 0, new byte[] { END_OF_INVENTORY });
                    break;
                case 0x63:      // multi-bank read: rounds until stopped
                    StartRounds(() => MultiReadRound(cmd, data));
                    break;
                case 0x2B:      // stop inventory, stop multi-bank read
                case 0x64:
                    StopRounds();
                    Send(cmd, seq, new byte[] { 0 });
                    break;
                case 0xFA:      // module reset, reader reset: posted, no answer
                case 0xFB:
                    StopRounds();
                    break;
                case 0x26:      // read: [bank][off u16 LE][count][pwd 4]
                case 0x27:      // write, block write: ... [data]
                case 0x1E:
                case 0x1F:      // block erase
                case 0x2D:      // lock: [action][block][pwd 4]
                case 0x2E:      // kill: [pwd 4]
                    Send(cmd, seq, Access(cmd, data));
                    break;
            }
        }

        private byte[] Access(byte cmd, byte[] data)
        {
            SimulatedTag tag = m_Server.Tags.Find(m_Server.IsSelected);
            if (tag == null)
                return new byte[] { SimulatedTag.NO_TAG_REPLY };

            int bank = data[0];
            int offset = data.Length > 2 ? data[1] + data[2] * 256 : 0;
            int count = data.Length > 3 ? data[3] : 0;
            lock (tag)
            {
                switch (cmd)
                {
                    case 0x26:
                        {
                            byte[] words;
                            byte result = tag.Read(bank, offset, count, SimulatedTag.ToUInt32(data, 4), out words);
                            return result == SimulatedTag.SUCCESS ? words : new byte[] { result };
                        }
                    case 0x27:
                    case 0x1E:
                        {
                            byte[] words = new byte[data.Length - 8];
                            Buffer.BlockCopy(data, 8, words, 0, words.Length);
                            return new byte[] { tag.Write(bank, offset, count, SimulatedTag.ToUInt32(data, 4), words) };
                        }
                    case 0x1F:
                        return new byte[] { tag.Write(bank, offset, count, SimulatedTag.ToUInt32(data, 4), null) };
                    case 0x2D:
                        return new byte[] { tag.Lock(data[0], data[1], SimulatedTag.ToUInt32(data, 2)) };
                    default:
                        return new byte[] { tag.Kill(SimulatedTag.ToUInt32(data, 0)) };
                }
            }
        }

        /// <summary>
        /// One notification a tag seen: [PC 2][EPC][CRC 2][antenna][RSSI i16 LE, tenths of dBm].
        /// </summary>
        private void InventoryRound(byte cmd)
        {
            foreach (SimulatedTag tag in m_Server.Tags)
            {
                if (!IsSeen(tag))
                    continue;
                List<byte> data = new List<byte>();
                lock (tag)
                {
                    data.AddRange(tag.GetPcEpc());
                    data.AddRange(tag.GetCrc());
                }
                data.Add((byte)tag.Antenna);
                data.AddRange(BitConverter.GetBytes((short)Math.Round(tag.Rssi * 10)));
                Send(cmd, 0, data.ToArray());
            }
        }

        /// <summary>
        /// The request is [option][res off][res len][0][0][TID off][TID len][user off][user len]
        /// [pwd 4], option bits 0x01 reserved, 0x04 TID, 0x08 user, offsets and lengths in words.
        /// One notification a tag seen and bank:
        /// [2 + EPC + 2][PC 2][EPC][CRC 2][bank][data length][data][antenna].
        /// </summary>
        private void MultiReadRound(byte cmd, byte[] request)
        {
            int[] banks = new int[] { 0, 2, 3 };
            int[] options = new int[] { 0x01, 0x04, 0x08 };
            int[] offsets = new int[] { 1, 5, 7 };
            foreach (SimulatedTag tag in m_Server.Tags)
            {
                if (!IsSeen(tag))
                    continue;
                for (int i = 0; i < banks.Length; i++)
                {
                    if ((request[0] & options[i]) == 0)
                        continue;

                    List<byte> data = new List<byte>();
                    lock (tag)
                    {
                        byte[] words = tag.ReadWords(banks[i], request[offsets[i]], request[offsets[i] + 1]);
                        if (words == null)
                            continue;
                        byte[] pcEpc = tag.GetPcEpc();
                        data.Add((byte)(pcEpc.Length + 2));
                        data.AddRange(pcEpc);
                        data.AddRange(tag.GetCrc());
                        data.Add((byte)banks[i]);
                        data.Add((byte)words.Length);
                        data.AddRange(words);
                    }
                    data.Add((byte)tag.Antenna);
                    Send(cmd, 0, data.ToArray());
                }
            }
        }

        /// <summary>
        /// A round sees the live tags on used antennas that the query takes in.
        /// </summary>
        private bool IsSeen(SimulatedTag tag)
        {
            return !tag.Killed && m_Server.IsAntennaUsed(tag.Antenna) && m_Server.IsSelected(tag);
        }

        private void StartRounds(Action round)
        {
            StopRounds();
            m_isRunning = true;
            m_Rounds = new Thread(() =>
            {
                while (m_isRunning)
                {
                    round();
                    Thread.Sleep(ROUND_INTERVAL);
                }
            });
            m_Rounds.IsBackground = true;
            m_Rounds.Start();
        }

        /// <summary>
        /// Returns once the running round has ended, so nothing is notified after the stop's
        /// answer.
        /// </summary>
        private void StopRounds()
        {
            m_isRunning = false;
            Thread rounds = m_Rounds;
            if (rounds != null && rounds != Thread.CurrentThread)
                rounds.Join();
            m_Rounds = null;
        }

        #endregion
    }
}
