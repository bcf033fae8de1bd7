// Stand-in for a tag seen by the A312 RFID reader device: one line of the tag-population file and
// its simulated memory banks (reserved, EPC, TID, user).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace A312Reader
{
    internal class SimulatedTag
    {
        #region CONSTANT DECLARATION::

        // Result codes of tag access, as the driver's RfidResult numbers them.
        public const byte SUCCESS = 0;
        public const byte NO_TAG_REPLY = 3;
        public const byte INVALID_PASSWORD = 4;
        public const byte ZERO_KILL_PASSWORD = 5;
        public const byte COMMAND_FORMAT_ERROR = 7;
        public const byte INVALID_MEMORY = 11;
        public const byte MEMORY_LOCKED = 12;

        // Lock actions and blocks, as the driver's LockAction and LockBlock number them.
        private const int PERMANENCE_WRITABLE = 1;
        private const int SECURITY_LOCK = 2;
        private const int PERMANENCE_UNWRITABLE = 3;
        private const int BLOCK_KILL = 0;
        private const int BLOCK_ACCESS = 1;

        #endregion

        #region MEMBER DECLARATION::

        private byte[][] m_Banks = new byte[4][];
        private int[] m_Locks = new int[5];

        #endregion

        #region PROPERTY IMPLEMENTATION::

        public int Antenna { get; private set; }

        public double Rssi { get; private set; }

        public bool Killed { get; private set; }

        #endregion

        #region CONSTRUCTOR::

        /// <summary>
        /// The EPC bank holds the CRC word (zero: the driver does not check it), the PC (whose top
        /// five bits give the EPC length in words) and the EPC; the reserved bank holds kill and
        /// access passwords, both zero.
        /// </summary>
        public SimulatedTag(string epc, int antenna, double rssi, string tid, string user)
        {
            byte[] epcBytes = GetBytes(epc);
            m_Banks[0] = new byte[8];
            m_Banks[1] = new byte[4 + epcBytes.Length];
            int pc = (epcBytes.Length / 2) << 11;
            m_Banks[1][2] = (byte)(pc >> 8);
            m_Banks[1][3] = (byte)pc;
            Buffer.BlockCopy(epcBytes, 0, m_Banks[1], 4, epcBytes.Length);
            m_Banks[2] = GetBytes(tid);
            m_Banks[3] = GetBytes(user);
            Antenna = antenna;
            Rssi = rssi;
        }

        /// <summary>
        /// Reads "EPC antenna RSSI [TID [user words...]]" lines; blank lines and lines starting
        /// with # are skipped. No file: no tags.
        /// </summary>
        public static List<SimulatedTag> Load(string fileName)
        {
            List<SimulatedTag> tags = new List<SimulatedTag>();
            if (string.IsNullOrEmpty(fileName))
                return tags;

            foreach (string line in File.ReadAllLines(fileName))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                    continue;

                string[] words = text.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                tags.Add(new SimulatedTag(words[0], int.Parse(words[1]), double.Parse(words[2], CultureInfo.InvariantCulture),
                    words.Length > 3 ? words[3] : string.Empty,
                    words.Length > 4 ? string.Join(string.Empty, words, 4, words.Length - 4) : string.Empty));
            }
            return tags;
        }

        #endregion

        #region PUBLIC METHODS::

        /// <summary>
        /// PC and EPC as the tag backscatters them, the EPC cut to the length its PC gives.
        /// </summary>
        public byte[] GetPcEpc()
        {
            int len = Math.Min(2 + ((m_Banks[1][2] >> 3) * 2), m_Banks[1].Length - 2);
            byte[] data = new byte[len];
            Buffer.BlockCopy(m_Banks[1], 2, data, 0, len);
            return data;
        }

        public byte[] GetCrc()
        {
            return new byte[] { m_Banks[1][0], m_Banks[1][1] };
        }

        /// <summary>
        /// Word count 0 reads to the end of the bank; null when the words lie outside the bank.
        /// </summary>
        public byte[] ReadWords(int bank, int offset, int count)
        {
            byte[] memory = m_Banks[bank & 0x03];
            if (count == 0)
                count = memory.Length / 2 - offset;
            if (offset < 0 || count <= 0 || (offset + count) * 2 > memory.Length)
                return null;

            byte[] data = new byte[count * 2];
            Buffer.BlockCopy(memory, offset * 2, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Whether the length bits of the bank from bit offset on equal the first length bits of
        /// mask from byte start on.
        /// </summary>
        public bool Matches(int bank, int offset, int length, byte[] mask, int start)
        {
            byte[] memory = m_Banks[bank & 0x03];
            if (offset < 0 || offset + length > memory.Length * 8 || length > (mask.Length - start) * 8)
                return false;

            for (int i = 0; i < length; i++)
            {
                int bit = offset + i;
                if (((memory[bit / 8] >> (7 - bit % 8)) & 1) != ((mask[start + i / 8] >> (7 - i % 8)) & 1))
                    return false;
            }
            return true;
        }

        public byte Read(int bank, int offset, int count, uint password, out byte[] data)
        {
            data = null;
            byte result = CheckAccess(password);
            if (result != SUCCESS)
                return result;

            data = ReadWords(bank, offset, count);
            return data == null ? INVALID_MEMORY : SUCCESS;
        }

        /// <summary>
        /// Writes count words from data; null data erases them.
        /// </summary>
        public byte Write(int bank, int offset, int count, uint password, byte[] data)
        {
            byte result = CheckAccess(password);
            if (result != SUCCESS)
                return result;

            bank &= 0x03;
            if (data != null && data.Length < count * 2)
                return COMMAND_FORMAT_ERROR;
            if (offset < 0 || count <= 0 || (offset + count) * 2 > m_Banks[bank].Length)
                return INVALID_MEMORY;

            // A bank (or password) locked against writing refuses the write.
            int block = bank == 0 ? (offset < 2 ? BLOCK_KILL : BLOCK_ACCESS) : bank + 1;
            if (m_Locks[block] == SECURITY_LOCK || m_Locks[block] == PERMANENCE_UNWRITABLE)
                return MEMORY_LOCKED;

            for (int i = 0; i < count * 2; i++)
                m_Banks[bank][offset * 2 + i] = data == null ? (byte)0 : data[i];
            return SUCCESS;
        }

        /// <summary>
        /// A permanent lock can not be changed afterwards.
        /// </summary>
        public byte Lock(int action, int block, uint password)
        {
            byte result = CheckAccess(password);
            if (result != SUCCESS)
                return result;
            if (block < 0 || block >= m_Locks.Length)
                return COMMAND_FORMAT_ERROR;
            if ((m_Locks[block] == PERMANENCE_WRITABLE || m_Locks[block] == PERMANENCE_UNWRITABLE) && m_Locks[block] != action)
                return MEMORY_LOCKED;

            m_Locks[block] = action;
            return SUCCESS;
        }

        public byte Kill(uint password)
        {
            if (Killed)
                return NO_TAG_REPLY;
            uint killPassword = ToUInt32(m_Banks[0], 0);
            if (killPassword == 0)
                return ZERO_KILL_PASSWORD;
            if (password != killPassword)
                return INVALID_PASSWORD;

            Killed = true;
            return SUCCESS;
        }

        public static byte[] GetBytes(string hex)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return data;
        }

        public static uint ToUInt32(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        #endregion

        #region PRIVATE METHODS::

        /// <summary>
        /// A tag with a non-zero access password answers only to that password.
        /// </summary>
        private byte CheckAccess(uint password)
        {
            if (Killed)
                return NO_TAG_REPLY;
            uint accessPassword = ToUInt32(m_Banks[0], 4);
            return accessPassword != 0 && password != accessPassword ? INVALID_PASSWORD : SUCCESS;
        }

        #endregion
    }
}
