// Stand-in for the A312 RFID reader device: holds the device's settings, registers, select masks and
// tag population, decides which tags the select masks and antenna settings let through, listens on
// a loopback TCP port (or connects out to a host that accepts readers) and hands each link to a
// ReaderSession.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace A312Reader
{
    public class ReaderServer
    {
        #region CONSTANT DECLARATION::

        public const string VERSION = "V2.0.4";
        public const string DEFAULT_NAME = "A312Reader";

        // OEM register HW_OPTIONS0: a low byte other than 0 turns antenna echo detection off.
        private const uint OEM_HW_OPTIONS0 = 0x9F;

        // MAC registers of the 8 select mask slots: HST_TAGMSK_DESC_SEL picks the slot that the
        // registers after it, up to the last mask word, address.
        private const uint HST_TAGMSK_DESC_SEL = 0x800;
        private const uint HST_TAGMSK_DESC_CFG = 0x801;     // bit 0 valid
        private const uint HST_TAGMSK_BANK = 0x802;
        private const uint HST_TAGMSK_PTR = 0x803;          // bit offset
        private const uint HST_TAGMSK_LEN = 0x804;          // bit length
        private const uint HST_TAGMSK_0_3 = 0x805;          // first mask word
        private const uint HST_TAGMSK_28_31 = 0x80C;        // last mask word
        private const int MASK_SLOTS = 8;

        /// <summary>
        /// Each set command and the get command whose held value it changes.
        /// </summary>
        internal static readonly Dictionary<byte, byte> SET_TO_GET = new Dictionary<byte, byte>()
        {
            { 0x71, 0x70 },     // device name
            { 0x33, 0x32 },     // antenna parameters
            { 0x40, 0x3F },     // RFID configuration
            { 0x41, 0x42 },     // algorithm
            { 0x43, 0x44 },     // query configuration
            { 0x47, 0x48 },     // inventory configuration
            { 0x49, 0x4A },     // TX on/off time
            { 0x4B, 0x4C },     // adjust CW
        };

        #endregion

        #region MEMBER DECLARATION::

        private TcpListener m_Listener = null;
        private List<ReaderSession> m_Sessions = new List<ReaderSession>();

        #endregion

        #region CONSTRUCTOR::

        public ReaderServer(string tagFile)
        {
            Tags = SimulatedTag.Load(tagFile);

            // Antenna parameters and RFID configuration: 4 used flags, 4 dwell times in ms, 4
            // powers in tenths of dBm.
            byte[] antennas = new byte[36];
            antennas[0] = 1;
            for (int i = 0; i < 4; i++)
            {
                BitConverter.GetBytes(2000).CopyTo(antennas, 4 + i * 4);
                BitConverter.GetBytes(300).CopyTo(antennas, 20 + i * 4);
            }
            // The RFID configuration starts with every antenna enabled, so that the antenna
            // parameters alone decide which antennas are used until it is set.
            byte[] config = (byte[])antennas.Clone();
            for (int i = 1; i < 4; i++)
                config[i] = 1;

            Values = new Dictionary<byte, byte[]>()
            {
                { 0x31, Encoding.ASCII.GetBytes(VERSION) },
                { 0x70, Encoding.ASCII.GetBytes(DEFAULT_NAME) },
                { 0x32, antennas },
                { 0x3F, config },
                { 0x42, new byte[] { 1, 4, 15, 0, 4 } },    // type, start Q, max Q, min Q, multiplier
                { 0x44, BitConverter.GetBytes(0x180) },     // query configuration: selection SL
                { 0x48, new byte[4] },
                { 0x4A, new byte[] { 1, 50, 0, 150, 0 } },  // enable, on and off time in ms
                { 0x4C, new byte[4] },
                { 0x29, new byte[16] },                     // rev 0, rev 1, ADC 0, ADC 1
                { 0x38, new byte[1] },                      // digital input
                { 0x81, new byte[5] },                      // box inputs
            };
            OemRegisters = new Dictionary<uint, uint>() { { OEM_HW_OPTIONS0, 0x01100010 } };
            MacRegisters = new Dictionary<uint, uint>();
        }

        #endregion

        #region PROPERTY IMPLEMENTATION::

        public int Port { get; private set; }

        public int TagCount { get { return Tags.Count; } }

        internal List<SimulatedTag> Tags { get; private set; }

        /// <summary>
        /// The reply of each get command, by command byte.
        /// </summary>
        internal Dictionary<byte, byte[]> Values { get; private set; }

        internal Dictionary<uint, uint> OemRegisters { get; private set; }

        internal Dictionary<uint, uint> MacRegisters { get; private set; }

        /// <summary>
        /// The select mask as command 0x60 sent it, [bank][bit offset u16][bit length u16][mask],
        /// offset and length big-endian with their nibbles reversed; null when cleared.
        /// </summary>
        internal byte[] SelectMask { get; set; }

        #endregion

        #region PUBLIC METHODS::

        /// <summary>
        /// Listens on 127.0.0.1; port 0 picks a free port, which Port then gives.
        /// </summary>
        public void Start(int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            m_Listener.BeginAcceptSocket(AcceptSocket, m_Listener);
        }

        /// <summary>
        /// Connects to a host that accepts readers as TCP clients, and answers on that link.
        /// </summary>
        public void Connect(string host, int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(host, port);
            AddSession(socket);
        }

        public void Stop()
        {
            if (m_Listener != null)
                m_Listener.Stop();
            lock (m_Sessions)
            {
                foreach (ReaderSession session in m_Sessions)
                    session.Close();
                m_Sessions.Clear();
            }
        }

        /// <summary>
        /// Changes the digital input and notifies every link (command 0x38).
        /// </summary>
        public void ChangeInput(bool on)
        {
            Values[0x38] = new byte[] { (byte)(on ? 1 : 0) };
            Notify(0x38, Values[0x38]);
        }

        /// <summary>
        /// Changes the five box inputs and notifies every link (command 0x81).
        /// </summary>
        public void ChangeExtInput(bool[] inputs)
        {
            Values[0x81] = Array.ConvertAll(inputs, on => (byte)(on ? 1 : 0));
            Notify(0x81, Values[0x81]);
        }

        /// <summary>
        /// The key that MacRegisters holds a MAC register under: the select mask slot registers are
        /// kept for each slot, the one HST_TAGMSK_DESC_SEL picks.
        /// </summary>
        internal uint MacKey(uint address)
        {
            uint slot;
            MacRegisters.TryGetValue(HST_TAGMSK_DESC_SEL, out slot);
            return address > HST_TAGMSK_DESC_SEL && address <= HST_TAGMSK_28_31 ? address | ((slot & 0x07) << 16) : address;
        }

        /// <summary>
        /// Whether both the antenna parameters and the RFID configuration mark the antenna (1 to 4)
        /// used.
        /// </summary>
        internal bool IsAntennaUsed(int antenna)
        {
            return antenna >= 1 && antenna <= 4 && Values[0x32][antenna - 1] != 0 && Values[0x3F][antenna - 1] != 0;
        }

        /// <summary>
        /// Whether the query takes the tag in, by the selection in bits 7-8 of the query
        /// configuration: All (1, or 0) every tag, SL (3) the tags that match every mask in force
        /// (the select mask and each valid slot), NotSL (2) the others. A slot's target, action and
        /// truncate bits are held but not acted on.
        /// </summary>
        internal bool IsSelected(SimulatedTag tag)
        {
            int selection = (BitConverter.ToInt32(Values[0x44], 0) >> 7) & 0x03;
            if (selection < 2)
                return true;

            bool isMatched = true;
            lock (tag)
            {
                byte[] mask = SelectMask;
                if (mask != null)
                    isMatched = tag.Matches(mask[0], ReverseNibbles(mask, 1), ReverseNibbles(mask, 3), mask, 5);
                for (uint slot = 0; slot < MASK_SLOTS && isMatched; slot++)
                {
                    if ((SlotRegister(slot, HST_TAGMSK_DESC_CFG) & 0x01) == 0)
                        continue;

                    // Each mask word holds four mask bytes in host (little-endian) order.
                    int length = (int)(SlotRegister(slot, HST_TAGMSK_LEN) & 0xFFFF);
                    byte[] bytes = new byte[(length + 31) / 32 * 4];
                    for (uint i = 0; i < bytes.Length / 4; i++)
                        BitConverter.GetBytes(SlotRegister(slot, HST_TAGMSK_0_3 + i)).CopyTo(bytes, i * 4);
                    isMatched = tag.Matches((int)SlotRegister(slot, HST_TAGMSK_BANK), (int)SlotRegister(slot, HST_TAGMSK_PTR), length, bytes, 0);
                }
            }
            return isMatched == (selection == 3);
        }

        #endregion

        #region PRIVATE METHODS::

        private uint SlotRegister(uint slot, uint address)
        {
            uint value;
            MacRegisters.TryGetValue(address | (slot << 16), out value);
            return value;
        }

        /// <summary>
        /// A u16, big-endian, with its four nibbles in reverse order: 02 00 is 32.
        /// </summary>
        private static int ReverseNibbles(byte[] data, int offset)
        {
            int value = (data[offset] << 8) | data[offset + 1];
            return ((value & 0x0F) << 12) | ((value & 0xF0) << 4) | ((value >> 4) & 0xF0) | (value >> 12);
        }

        private void AcceptSocket(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            try
            {
                AddSession(listener.EndAcceptSocket(ar));
                listener.BeginAcceptSocket(AcceptSocket, listener);
            }
            catch (Exception)
            {
                // Stop ends the pending accept.
            }
        }

        private void AddSession(Socket socket)
        {
            ReaderSession session = new ReaderSession(this, socket);
            lock (m_Sessions)
            {
                m_Sessions.Add(session);
            }
            session.Start();
        }

        internal void RemoveSession(ReaderSession session)
        {
            lock (m_Sessions)
            {
                m_Sessions.Remove(session);
            }
        }

        private void Notify(byte cmd, byte[] data)
        {
            lock (m_Sessions)
            {
                foreach (ReaderSession session in m_Sessions)
                    session.Send(cmd, 0, data);
            }
        }

        #endregion
    }
}
