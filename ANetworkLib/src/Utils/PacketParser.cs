/*
 * Reads typed values one after another from a byte buffer held in a MemoryStream, and each read
 * advances the stream position. Fixed-width numbers are reordered when IsLittleEndian differs from
 * the host's byte order, so one parser can decode either big- or little-endian data. Each plain
 * read first compares the remaining byte count with its width and throws
 * InsufficientMemoryException when too few bytes are left. The Ex variants first read a one-byte
 * length prefix, which for fixed-width values must equal the expected width, and then read through
 * ReadByte, ReadBytes, ReadString, ReadIPAddress or ReadMacAddress. Failures are traced through
 * ATrace and rethrown, and Dispose closes the stream, so it must be the last call.
 */
using System;
using System.IO;
using System.Text;

using Nornerix.Util.Diagnostics;

using ANetworkLib.Types;

namespace ANetworkLib.Utils
{
    public class PacketParser : IDisposable
    {
        /// <summary>
        /// Trace tag: either the class name alone or the class name followed by the constructor's
        /// name argument in brackets, e.g. "PacketParser[rx]".
        /// </summary>
        private readonly string TAG;

        private const bool E = true;
        private const bool I = false;

        private const int MAX_ADDR_LEN = 6;

        // Private variables
        private MemoryStream m_Stream;
        
        // Propertes
        public bool IsLittleEndian { get; set; }
        /// <summary>
        /// Bytes still unread, computed as the total stream length minus the current position.
        /// Every read compares its width against this value before touching the stream.
        /// </summary>
        public Int64 Length { get { return m_Stream.Length - m_Stream.Position; } }

        // Constructors
        public PacketParser()
        {
            TAG = typeof(PacketParser).Name;
            m_Stream = new MemoryStream();
            // Defaults to big-endian reading. With no byte array given, the stream starts empty,
            // so Length is 0 and every read throws.
            IsLittleEndian = false;

            ATrace.i(TAG, I, "$PacketParser()");
        }
        /// <summary>
        /// Passing true reads multi-byte values as little-endian whatever the host's order.
        /// </summary>
        public PacketParser(bool endian)
        {
            TAG = typeof(PacketParser).Name;
            m_Stream = new MemoryStream();
            IsLittleEndian = endian;

            ATrace.i(TAG, I, "$PacketParser({0})", endian);
        }
        public PacketParser(bool endian, byte[] bytes)
        {
            TAG = typeof(PacketParser).Name;
            // Reading starts at offset 0 of the given array, and the array's length bounds every
            // later read.
            m_Stream = new MemoryStream(bytes);
            IsLittleEndian = endian;

            // Passes the whole input buffer to ATrace.Dump when the parser is constructed.
            ATrace.i(TAG, I, "$PacketParser({0}, [{1}])", endian, ATrace.Dump(bytes, " "));
        }
        public PacketParser(byte[] bytes)
        {
            TAG = typeof(PacketParser).Name;
            m_Stream = new MemoryStream(bytes);
            IsLittleEndian = false;

            ATrace.i(TAG, I, "$PacketParser([{0}])", ATrace.Dump(bytes, " "));
        }
        public PacketParser(string name)
        {
            // The name only changes the trace tag. It has no effect on how bytes are read.
            TAG = string.Format("{0}[{1}]", typeof(PacketParser).Name, name);
            m_Stream = new MemoryStream();
            IsLittleEndian = false;

            ATrace.i(TAG, I, "$PacketParser()");
        }
        public PacketParser(string name, bool endian)
        {
            TAG = string.Format("{0}[{1}]", typeof(PacketParser).Name, name);
            m_Stream = new MemoryStream();
            IsLittleEndian = endian;

            ATrace.i(TAG, I, "$PacketParser({0})", endian);
        }
        public PacketParser(string name, bool endian, byte[] bytes)
        {
            TAG = string.Format("{0}[{1}]", typeof(PacketParser).Name, name);
            m_Stream = new MemoryStream(bytes);
            IsLittleEndian = endian;

            ATrace.i(TAG, I, "$PacketParser({0}, [{1}])", endian, ATrace.Dump(bytes, " "));
        }
        public PacketParser(string name, byte[] bytes)
        {
            TAG = string.Format("{0}[{1}]", typeof(PacketParser).Name, name);
            m_Stream = new MemoryStream(bytes);
            IsLittleEndian = false;

            ATrace.i(TAG, I, "$PacketParser([{0}])", ATrace.Dump(bytes, " "));
        }

        public void Dispose()
        {
            // Returns early on a second call, so Dispose may be called more than once.
            if (m_Stream == null)   return;

            m_Stream.Close();
            // After this, Length and every read dereference a null stream and throw
            // NullReferenceException, so no read may follow Dispose.
            m_Stream = null;

            ATrace.i(TAG, I, "Dispose()");
        }

        // Public Methods
        public bool ReadBool()
        {
            bool value = false;

            // Checked first because MemoryStream.ReadByte returns -1 at end of stream rather than
            // throwing.
            if (Length < 1)
            {
                ATrace.e(TAG, E, "ReadBool() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            try
            {
                // Any non-zero byte counts as true, e.g. 0x02 reads as true.
                value = m_Stream.ReadByte() > 0;
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadBool() - Failed to read boolean [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadBool() - [{0}]", value);

            return value;
        }
        public byte ReadByte()
        {
            byte value = 0;

            // Without this check, a read at end of stream would get -1 from ReadByte, and the cast
            // below would turn it into 0xFF.
            if (Length < 1)
            {
                ATrace.e(TAG, E, "ReadByte() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            try
            {
                value = (byte)m_Stream.ReadByte();
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadByte() - Failed to read byte [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadByte() - [{0:X2}]", value);

            return value;
        }
        public char ReadChar()
        {
            char value = default(char);

            // A char takes two bytes, decoded as one UTF-16 code unit.
            if (Length < 2)
            {
                ATrace.e(TAG, E, "ReadChar() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[2];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                // Reverses only when the wanted order differs from the host's. For example, with
                // IsLittleEndian false on a little-endian host, bytes 01 02 become 02 01 and
                // ToChar yields U+0102.
                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);
                
                value = BitConverter.ToChar(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadChar() - Failed to read charactor [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadChar() - [{0}]", value);

            return value;
        }
        public Int16 ReadInt16()
        {
            Int16 value = 0;

            if (Length < 2)
            {
                ATrace.e(TAG, E, "ReadInt16() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[2];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                // Same reordering as ReadChar: big-endian bytes FF FE decode to -2 on either kind
                // of host.
                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToInt16(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadInt16() - Failed to read signed 16bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadInt16() - [{0}]", value);

            return value;
        }
        public Int32 ReadInt32()
        {
            Int32 value = 0;

            // Needs four bytes. With two left, it throws before the position moves.
            if (Length < 4)
            {
                ATrace.e(TAG, E, "ReadInt32() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[4];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                // Big-endian 00 00 01 00 decodes to 256.
                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToInt32(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadInt32() - Failed to read signed 32bit integer [{0}]", ex.Message);
                throw ex;
            }
            
            ATrace.i(TAG, I, "ReadInt32() - [{0}]", value);

            return value;
        }
        public Int64 ReadInt64()
        {
            Int64 value = 0;

            if (Length < 8)
            {
                ATrace.e(TAG, E, "ReadInt64() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[8];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                // All eight bytes are reversed as a block when the orders differ, so big-endian 00
                // 00 00 00 00 00 00 01 gives 1.
                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToInt64(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadInt64() - Failed to read signed 64bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadInt64() - [{0}]", value);

            return value;
        }
        public UInt16 ReadUInt16()
        {
            UInt16 value = 0;

            if (Length < 2)
            {
                ATrace.e(TAG, E, "ReadUInt16() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[2];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                // Big-endian FF FE gives 65534 here, where ReadInt16 gives -2 for the same bytes.
                value = BitConverter.ToUInt16(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadUInt16() - Failed to read unsigned 16bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadUInt16() - [{0}]", value);

            return value;
        }
        public UInt32 ReadUInt32()
        {
            UInt32 value = 0;

            if (Length < 4)
            {
                ATrace.e(TAG, E, "ReadUInt32() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[4];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                // Big-endian FF FF FF FF gives 4294967295.
                value = BitConverter.ToUInt32(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadUInt32() - Failed to read unsigned 322bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadUInt32() - [{0}]", value);

            return value;
        }
        public UInt64 ReadUInt64()
        {
            UInt64 value = 0;

            // Same eight-byte width and reordering as ReadInt64; only the sign interpretation of
            // the result differs.
            if (Length < 8)
            {
                ATrace.e(TAG, E, "ReadUInt64() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[8];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToUInt64(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadUInt64() - Failed to read unsigned 642bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadUInt64() - [{0}]", value);

            return value;
        }
        public float ReadSingle()
        {
            float value = 0;

            if (Length < 4)
            {
                ATrace.e(TAG, E, "ReadSingle() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[4];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                // Floats are reordered like integers, so the big-endian IEEE 754 single 3F 80 00
                // 00 decodes to 1.0.
                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToSingle(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadSingle() - Failed to read single [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadSingle() - [{0}]", value);

            return value;
        }
        public double ReadDouble()
        {
            double value = 0;

            if (Length < 8)
            {
                ATrace.e(TAG, E, "ReadDouble() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[8];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);

                // Big-endian 3F F0 00 00 00 00 00 00 decodes to 1.0.
                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToDouble(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadDouble() - Failed to read double [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadDouble() - [{0}]", value);

            return value;
        }
        public byte[] ReadBytes(int size)
        {
            byte[] bytes = null;

            // ReadBytes(0) returns an empty array. A negative size passes this check but throws
            // when the array is allocated inside the try.
            if (Length < size)
            {
                ATrace.e(TAG, E, "ReadBytes({0}) - Failed to not enough byte array data", size);
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            try
            {
                bytes = new byte[size];
                // Raw bytes come back in stream order; IsLittleEndian does not apply here.
                m_Stream.Read(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadBytes({0}) - Failed to read string [{1}]", size, ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadBytes({0}) - [{1}]", size, ATrace.Dump(bytes, " "));

            return bytes;
        }
        public string ReadString(int size)
        {
            string value = string.Empty;

            // A size larger than the remaining byte count throws with nothing consumed.
            if (Length < size)
            {
                ATrace.e(TAG, E, "ReadString() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[size];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);
                
                // Exactly size bytes are consumed and decoded as ASCII. Bytes above 0x7F become
                // '?', and zero bytes stay in the string as NUL characters rather than ending it.
                value = Encoding.ASCII.GetString(bytes);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadString() - Failed to read string [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadString() - [{0}]", value);

            return value;
        }
        public System.Net.IPAddress ReadIPAddress()
        {
            System.Net.IPAddress value = System.Net.IPAddress.None;

            // IPAddress.None is an IPv4 address, so this width is 4 and only IPv4 addresses are
            // read.
            if (Length < System.Net.IPAddress.None.GetAddressBytes().Length)
            {
                ATrace.e(TAG, E, "ReadIPAddress() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[System.Net.IPAddress.None.GetAddressBytes().Length];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);
                // The four bytes are used in the order read; IsLittleEndian does not apply, so the
                // first byte read becomes the first octet.
                value = new System.Net.IPAddress(bytes);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadIPAddress() - Failed to read IP address [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadIPAddress() - [{0}]", value);

            return value;
        }
        public MacAddress ReadMacAddress()
        {
            MacAddress value = MacAddress.None;

            // MacAddress.None.Bytes.Length equals MacAddress.MAX_LENGTH, six bytes.
            if (Length < MacAddress.None.Bytes.Length)
            {
                ATrace.e(TAG, E, "ReadMacAddress() - Failed to not enough byte array data");
                throw new InsufficientMemoryException("Failed to not enough byte array data");
            }

            byte[] bytes = new byte[MacAddress.None.Bytes.Length];

            try
            {
                m_Stream.Read(bytes, 0, bytes.Length);
                // The new MacAddress copies the six bytes into its own array, with no byte
                // reordering.
                value = new MacAddress(bytes);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadMacAddress() - Failed to read MAC address [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadMacAddress() - [{0}]", value);

            return value;
        }

        /// <summary>
        /// Expects a prefix byte of 1 followed by the value byte, e.g. 01 05 reads as true. Any
        /// other prefix throws after that byte has been consumed, and the position is not restored.
        /// </summary>
        public bool ReadBoolEx()
        {
            bool value = default(bool);

            try
            {
                if (Length < 1)
                {
                    ATrace.e(TAG, E, "ReadBoolEx() - Failed to not enough byte array data");
                    throw new InsufficientMemoryException("Failed to not enough byte array data");
                }

                if (ReadByte() != 1)
                {
                    ATrace.e(TAG, E, "ReadBoolEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                // As in ReadBool, any non-zero value byte is true.
                value = ReadByte() > 0;
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadBoolEx() - Failed to read boolean [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadBoolEx() - [{0}]", value);

            return value;
        }
        public byte ReadByteEx()
        {
            byte value = default(byte);

            try
            {
                // The prefix is read through ReadByte, which throws on its own when no data is
                // left, so this method needs no separate length check.
                if (ReadByte() != 1)
                {
                    ATrace.e(TAG, E, "ReadByteEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }

                value = ReadByte();
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadByteEx() - Failed to read byte [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadByteEx() - [{0:X2}]", value);

            return value;
        }
        public char ReadCharEx()
        {
            char value = default(char);

            try
            {
                int length = default(int);

                // The prefix must be 2. With little-endian order, 02 41 00 reads as 'A' on either
                // kind of host.
                if ((length = ReadByte()) != 2)
                {
                    ATrace.e(TAG, E, "ReadCharEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                // ReadBytes checks that both value bytes remain and throws if not. The prefix byte
                // stays consumed either way.
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);
                
                value = BitConverter.ToChar(bytes, 0);
            }
            catch (Exception ex)
            {
                // Failures inside ReadByte or ReadBytes are already traced there; they are traced
                // again here under this method's name and then rethrown.
                ATrace.e(TAG, E, ex, "ReadCharEx() - Failed to read charactor [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadCharEx() - [{0}]", value);

            return value;
        }
        public Int16 ReadInt16Ex()
        {
            Int16 value = 0;

            try
            {
                int length = default(int);

                // The value is read only when the prefix equals 2: big-endian 02 FF FE gives -2,
                // while 04 00 00 00 01 throws after consuming the 04.
                if ((length = ReadByte()) != 2)
                {
                    ATrace.e(TAG, E, "ReadInt16Ex() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToInt16(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadInt16Ex() - Failed to read signed 16bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadInt16Ex() - [{0}]", value);

            return value;
        }
        public Int32 ReadInt32Ex()
        {
            Int32 value = 0;

            try
            {
                int length = default(int);

                // Prefix 4, then four value bytes, so five bytes are consumed on success.
                if ((length = ReadByte()) != 4)
                {
                    ATrace.e(TAG, E, "ReadInt32Ex() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToInt32(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadInt32Ex() - Failed to read signed 32bit integer [{0}]", ex.Message);
                throw ex;
            }
            
            ATrace.i(TAG, I, "ReadInt32Ex() - [{0}]", value);

            return value;
        }
        public Int64 ReadInt64Ex()
        {
            Int64 value = 0;

            try
            {
                int length = default(int);

                // Prefix 8, then eight value bytes, so nine bytes are consumed on success.
                if ((length = ReadByte()) != 8)
                {
                    ATrace.e(TAG, E, "ReadInt64Ex() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToInt64(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadInt64Ex() - Failed to read signed 64bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadInt64() - [{0}]", value);

            return value;
        }
        public UInt16 ReadUInt16Ex()
        {
            UInt16 value = 0;

            try
            {
                int length = default(int);

                // Same layout as ReadInt16Ex, but big-endian 02 FF FE gives 65534.
                if ((length = ReadByte()) != 2)
                {
                    ATrace.e(TAG, E, "ReadUInt16Ex() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToUInt16(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadUInt16Ex() - Failed to read unsigned 16bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadUInt16Ex() - [{0}]", value);

            return value;
        }
        public UInt32 ReadUInt32Ex()
        {
            UInt32 value = 0;

            try
            {
                int length = default(int);

                // The prefix must be 4, matching the four bytes ToUInt32 reads.
                if ((length = ReadByte()) != 4)
                {
                    ATrace.e(TAG, E, "ReadUInt32Ex() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToUInt32(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadUInt32Ex() - Failed to read unsigned 322bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadUInt32Ex() - [{0}]", value);

            return value;
        }
        public UInt64 ReadUInt64Ex()
        {
            UInt64 value = 0;

            try
            {
                int length = default(int);

                // The prefix must be 8; any other value leaves the stream one byte further on and
                // throws.
                if ((length = ReadByte()) != 8)
                {
                    ATrace.e(TAG, E, "ReadUInt64Ex() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToUInt64(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadUInt64Ex() - Failed to read unsigned 642bit integer [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadUInt64Ex() - [{0}]", value);

            return value;
        }
        public float ReadSingleEx()
        {
            float value = 0;

            try
            {
                int length = default(int);

                // Big-endian 04 3F 80 00 00 gives 1.0.
                if ((length = ReadByte()) != 4)
                {
                    ATrace.e(TAG, E, "ReadSingleEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToSingle(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadSingleEx() - Failed to read single [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadSingleEx() - [{0}]", value);

            return value;
        }
        public double ReadDoubleEx()
        {
            double value = 0;

            try
            {
                int length = default(int);

                // Prefix 8, followed by the eight bytes of an IEEE 754 double in the parser's byte
                // order.
                if ((length = ReadByte()) != 8)
                {
                    ATrace.e(TAG, E, "ReadDoubleEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }
                
                byte[] bytes = ReadBytes(length);

                if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);

                value = BitConverter.ToDouble(bytes, 0);
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReaReadDoubleExdDouble() - Failed to read double [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadDoubleEx() - [{0}]", value);

            return value;
        }
        public string ReadStringEx()
        {
            string value = string.Empty;

            try
            {
                // Here the prefix is the string's byte count rather than a fixed width, so strings
                // are at most 255 bytes. 03 41 42 43 reads "ABC", and a prefix of 0 returns an
                // empty string without reading further.
                int length = ReadByte();

                value = length > 0 ? ReadString(length) : string.Empty;
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadStringEx() - Failed to read string [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadStringEx() - [{0}]", value);

            return value;
        }
        public System.Net.IPAddress ReadIPAddressEx()
        {
            System.Net.IPAddress value = System.Net.IPAddress.None;

            try
            {
                // The prefix must be 4, the IPv4 width. ReadIPAddress then checks again that four
                // bytes remain before reading them.
                if (ReadByte() != System.Net.IPAddress.None.GetAddressBytes().Length)
                {
                    ATrace.e(TAG, E, "ReadIPAddressEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }

                value = ReadIPAddress();
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadIPAddressEx() - Failed to read IP address [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadIPAddressEx() - [{0}]", value);

            return value;
        }
        public MacAddress ReadMacAddressEx()
        {
            MacAddress value = MacAddress.None;

            try
            {
                // The prefix must be 6. ReadMacAddress then reads the six address bytes, so seven
                // bytes are consumed on success.
                if (ReadByte() != MacAddress.None.Bytes.Length)
                {
                    ATrace.e(TAG, E, "ReadMacAddressEx() - Failed to invalid data length");
                    throw new InsufficientMemoryException("Failed to invalid data length");
                }

                value = ReadMacAddress();
            }
            catch (Exception ex)
            {
                ATrace.e(TAG, E, ex, "ReadMacAddressEx() - Failed to read MAC address [{0}]", ex.Message);
                throw ex;
            }

            ATrace.i(TAG, I, "ReadMacAddressEx() - [{0}]", value);

            return value;
        }
    }
}
