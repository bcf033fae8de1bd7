/*
 * Holds a six-byte hardware address that can be built from raw bytes, from another address or from
 * separated hex text, and that compares, hashes and clones by those bytes. Each instance owns its
 * own six-byte array, and byte input reaches that array through Copy.
 */
using Nornerix.Util.Diagnostics;

using System;

namespace ANetworkLib.Types
{
    public class MacAddress : ICloneable, IEquatable<MacAddress>
    {
        // Constants
        public const int MAX_LENGTH = 6;

        // Globals
        public static readonly MacAddress None = new MacAddress();

        // Privates
        private byte[] m_Mac;

        // Constructor
        public MacAddress() { m_Mac = new byte[MAX_LENGTH]; }
        public MacAddress(byte[] mac)   { m_Mac = new byte[MAX_LENGTH]; Copy(mac); }
        public MacAddress(MacAddress addr) { m_Mac = new byte[MAX_LENGTH]; Copy(addr); }
        public MacAddress(string addr) : this(addr, ':') { }
        /// <summary>
        /// Splits on the separator and parses at most six parts as hex. A part that fails to parse
        /// becomes 0x00, missing parts stay zero and extra parts are ignored, so "00:1A:2b" gives
        /// 00 1A 2B 00 00 00.
        /// </summary>
        public MacAddress(string addr, char split)
        {
            m_Mac = new byte[MAX_LENGTH];

            string[] address = addr.Split(split);

            int length = address.Length > MAX_LENGTH ? MAX_LENGTH : address.Length;
            for (int i = 0; i < length; ++i)
            {
                try
                {
                    m_Mac[i] = byte.Parse(address[i], System.Globalization.NumberStyles.HexNumber);
                }
                catch (Exception)
                {
                    m_Mac[i] = 0x00;
                }
            }
        }

        // Methods
        public byte[] Bytes
        {
            get { return m_Mac; }
            set { Copy(value); }
        }
        /// <summary>
        /// Copies at most six bytes starting at index 0. A shorter array overwrites only its own
        /// length and leaves the remaining bytes unchanged.
        /// </summary>
        public void Copy(byte[] mac) { Array.Copy(mac, m_Mac, mac.Length > MAX_LENGTH ? MAX_LENGTH : mac.Length); }
        public void Copy(MacAddress addr) { Copy(addr.Bytes); }
        public bool Equals(MacAddress other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (other.Bytes.Length != m_Mac.Length)
            {
                return false;
            }

            for (int i = 0; i < m_Mac.Length; i++)
            {
                if (other.Bytes[i] != m_Mac[i])
                {
                    return false;
                }
            }

            return true;
        }

        //
        // Overides
        //
        public override bool Equals(object obj) { return Equals(obj as MacAddress); }
        public override int GetHashCode()
        {
            // Depends only on the six bytes, each folded in with its own multiplier, so equal
            // addresses give equal hashes.
            return (((((unchecked(6143 * 2011) +
                m_Mac[0].GetHashCode()) * 1787 +
                m_Mac[1].GetHashCode()) * 2293 +
                m_Mac[2].GetHashCode()) * 4093 +
                m_Mac[3].GetHashCode()) * 8219 +
                m_Mac[4].GetHashCode()) * 9551 +
                m_Mac[5].GetHashCode();
        }
        public override string ToString() { return ATrace.Dump(m_Mac, ":"); }

        //
        // ICloneable
        //
        public object Clone() { return new MacAddress(this); }

        //
        // Operators
        //
        public static bool operator ==(MacAddress addr1, MacAddress addr2) { return (object)addr1 == null ? (object)addr2 == null : addr1.Equals(addr2); }
        public static bool operator !=(MacAddress addr1, MacAddress addr2) { return !(addr1 == addr2); }
    }
}
