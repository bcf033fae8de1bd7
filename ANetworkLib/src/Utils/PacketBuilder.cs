/*
 * Accumulates a binary packet in an in-memory stream: typed values are turned into bytes with
 * BitConverter, put into the byte order chosen by IsLittleEndian, and appended in call order, and
 * GetBytes copies out everything written so far. The Write family appends raw bytes, while the
 * WriteEx family puts a one-byte length in front of each field, with a lone 0 standing for a null
 * array. Apart from the single-byte overloads, each typed overload funnels into Write(byte[], int,
 * int) or WriteEx(byte[], int, int), which hold the disposed-builder check and the trace logging.
 * Dispose closes the stream and sets it to null, after which writes, Length and GetBytes fail.
 */
namespace ANetworkLib.Utils {
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using Nornerix.Util.Diagnostics;


    public class PacketBuilder: IDisposable {

        /// <summary>
        /// Prefix for every trace line; the named constructors make it distinguishable per builder,
        /// for example a name of "login" gives "PacketBuilder[login]".
        /// </summary>
        private readonly string TAG;

        /// <summary>
        /// E (true) is passed with every ATrace.e call and I (false) with every ATrace.i call in
        /// this class.
        /// </summary>
        private const bool E = true;
        private const bool I = false;


        /// <summary>
        /// Holds the whole packet built so far; it is null only after Dispose, which is what the
        /// null checks in the write paths test for.
        /// </summary>
        private MemoryStream m_Stream;

        /// <summary>
        /// Byte order for multi-byte values; it is read on each write, so changing it midway
        /// affects only later fields and leaves bytes already written as they are.
        /// </summary>
        public bool IsLittleEndian { get; set; }

        /// <summary>
        /// Counts every byte appended so far, WriteEx length prefixes included; after Dispose the
        /// null stream makes this throw NullReferenceException.
        /// </summary>
        public long Length {
            get { return(m_Stream.Length); }
        }

        /// <summary>
        /// Defaults to big-endian output, which on a little-endian host means every multi-byte
        /// value is reversed before it is appended.
        /// </summary>
        public PacketBuilder() {
            TAG =typeof(PacketBuilder).Name;

            this.m_Stream =new MemoryStream();
            this.IsLittleEndian =false;

            ATrace.i(TAG, I, "INFO. $PacketBuilder()");
        }

        public PacketBuilder(bool endian) {
            TAG =typeof(PacketBuilder).Name;

            this.m_Stream =new MemoryStream();
            this.IsLittleEndian =endian;

            ATrace.i(TAG, I, "INFO. $PacketBuilder({0})", endian);
        }

        public PacketBuilder(string name) {
            // The name only changes the trace tag; byte order still defaults to big-endian.
            TAG =string.Format("{0}[{1}]", typeof(PacketBuilder).Name, name);

            this.m_Stream =new MemoryStream();
            this.IsLittleEndian =false;

            ATrace.i(TAG, I, "INFO. $PacketBuilder()");
        }

        public PacketBuilder(string name, bool endian) {
            TAG =string.Format("{0}[{1}]", typeof(PacketBuilder).Name, name);

            this.m_Stream =new MemoryStream();
            this.IsLittleEndian =endian;

            ATrace.i(TAG, I, "INFO. $PacketBuilder({0})", endian);
        }

        /// <summary>
        /// Safe to call more than once: the null check turns a second call into a no-op.
        /// </summary>
        public void Dispose() {
            if(m_Stream == null) 
                return;

            m_Stream.Close();
            m_Stream =null;

            ATrace.i(TAG, I, "INFO. Dispose()");
        }

        /// <summary>
        /// BitConverter gives a single byte for bool, so the endian reversal never changes it.
        /// </summary>
        public void Write(bool value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// A char is written as its two-byte UTF-16 code unit, not as an ASCII byte, unlike
        /// Write(string).
        /// </summary>
        public void Write(char value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void Write(short value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Example: 0x01020304 with IsLittleEndian false on a little-endian host is reversed and
        /// appended as 01 02 03 04.
        /// </summary>
        public void Write(int value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void Write(long value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void Write(ushort value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void Write(uint value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void Write(ulong value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The four IEEE 754 bytes are reversed as one unit, so a reader must use the same byte
        /// order to rebuild the value.
        /// </summary>
        public void Write(float value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void Write(double value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// A single byte has no byte order, so it goes straight to the stream; this overload keeps
        /// its own disposed check because it bypasses Write(byte[], int, int).
        /// </summary>
        public void Write(byte value) {
            if(m_Stream == null) {
                ATrace.e(TAG, E, "ERROR. Write({0}) - Failed to invalid packet builder", value);
                throw new NullReferenceException("Failed to invalid packet builder");
            }

            try {
                m_Stream.WriteByte(value);
            }
            catch(Exception e) {
                ATrace.e(TAG, E, e, "ERROR. Write({0}) - Failed to write byte [{1}]", value, e.Message);
                throw e;
            }

            ATrace.i(TAG, I, "INFO. Write({0})", value);
        }

        /// <summary>
        /// A null array becomes a length of 0, but the call still reaches the null check in
        /// Write(byte[], int, int) and raises NullReferenceException rather than writing nothing.
        /// </summary>
        public void Write(byte[] value) {
            try {
                Write(value, 0, value !=null ? value.Length : 0);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the first length bytes of value, starting at index 0.
        /// </summary>
        public void Write(byte[] value, int length) {
            try {
                Write(value, 0, length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The disposed check runs before the null-value check, so a disposed builder reports that
        /// error even for a null array; range errors come from MemoryStream.Write and are logged,
        /// then rethrown.
        /// </summary>
        public void Write(byte[] value, int offset, int length) {
            if(m_Stream == null) {
                ATrace.e(TAG, E, "ERROR. Write([{0}], {1}, {2}) - Failed to invalid packet builder", ATrace.Dump(value, offset, length, " "), offset, length);
                throw new NullReferenceException("Failed to invalid packet builder");
            }

            if(value == null) {
                ATrace.e(TAG, E, "ERROR. Write({0}, {1}) - Failed to invalid value", offset, length);
                throw new NullReferenceException("Failed to invalid value");
            }

            try {
                m_Stream.Write(value, offset, length);
            }
            catch(Exception e) {
                ATrace.e(TAG, E, e, "ERROR. Write({0}) - Failed to write bytes [{1}]", value, e.Message);
                throw e;
            }

            ATrace.i(TAG, I, "INFO. Write([{0}], {1}, {2})", ATrace.Dump(value, offset, length, " "), offset, length);
        }

        /// <summary>
        /// Bytes go out with no length prefix and no terminator, so the reader must know the size;
        /// characters outside ASCII become '?', and a null string makes Encoding.GetBytes throw.
        /// </summary>
        public void Write(string value) {
            try {
                byte[] bytes =Encoding.ASCII.GetBytes(value);
                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// GetAddressBytes already yields network order, so no endian reversal is applied; IPv4
        /// adds 4 bytes and IPv6 adds 16.
        /// </summary>
        public void Write(IPAddress value) {
            try {
                byte[] bytes =value.GetAddressBytes();
                Write(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Each WriteEx primitive emits a prefix equal to its size followed by the value, for
        /// example true becomes 01 01.
        /// </summary>
        public void WriteEx(bool value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(char value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(short value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Example: 258 with IsLittleEndian false becomes 04 00 00 01 02, the prefix 4 followed by
        /// the big-endian bytes.
        /// </summary>
        public void WriteEx(int value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(long value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(ushort value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(uint value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(ulong value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(float value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        public void WriteEx(double value) {
            try {
                byte[] bytes =BitConverter.GetBytes(value);
                if(IsLittleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the prefix 1 and then the value directly to the stream, rather than going through
        /// WriteEx(byte[], int, int).
        /// </summary>
        public void WriteEx(byte value) {
            try {
                m_Stream.WriteByte(1);
                m_Stream.WriteByte(value);
            }
            catch(Exception e) {
                ATrace.e(TAG, E, e, "ERROR. WriteEx({0}) - Failed to write byte [{1}]", value, e.Message);
                throw e;
            }

            ATrace.i(TAG, I, "INFO. WriteEx({0})", value);
        }

        /// <summary>
        /// Both a null and an empty array produce the single byte 00, so a reader cannot tell the
        /// two apart.
        /// </summary>
        public void WriteEx(byte[] value) {
            try {
                WriteEx(value, 0, value !=null ? value.Length : 0);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// With a null array the length argument is ignored and only a 0 prefix is written.
        /// </summary>
        public void WriteEx(byte[] value, int length) {
            try {
                WriteEx(value, 0, length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Offset and length are validated only against the one-byte prefix; the stream's Write
        /// raises on a range outside the array, after the prefix byte has already been written.
        /// </summary>
        public void WriteEx(byte[] value, int offset, int length) {
            if(m_Stream == null) {
                ATrace.e(TAG, E, "ERROR. WriteEx([{0}], {1}, {2}) - Failed to invalid packet builder", ATrace.Dump(value, offset, length, " "), offset, length);
                throw new NullReferenceException("Failed to invalid packet builder");
            }

            try {
                // A null array is framed as a zero length with no payload after it.
                if(value == null)
                    m_Stream.WriteByte(0);
                else {
                    // The prefix is one byte, so a field over 255 bytes cannot be framed and is
                    // refused before anything is written.
                    if(length > byte.MaxValue)
                        throw new ArgumentOutOfRangeException("length", "Failed to frame more than 255 bytes");
                    // For lengths 0 through 255 the cast keeps the exact value, so the prefix
                    // matches the number of payload bytes that follow.
                    m_Stream.WriteByte((byte)length);
                    m_Stream.Write(value, offset, length);
                }
            }
            catch(Exception e) {
                ATrace.e(TAG, E, e, "ERROR. WriteEx([{0}], {1}, {2}) - Failed to write bytes [{3}]", ATrace.Dump(value, offset, length, " "), offset, length, e.Message);
                throw e;
            }

            ATrace.i(TAG, I, "INFO. WriteEx([{0}], {1}, {2})", ATrace.Dump(value, offset, length, " "), offset, length);
        }

        /// <summary>
        /// Example: "AB" becomes 02 41 42; a string over 255 characters is refused before any byte
        /// is written.
        /// </summary>
        public void WriteEx(string value) {
            try {
                byte[] bytes =Encoding.ASCII.GetBytes(value);
                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// IPv4 yields 04 followed by four bytes, and IPv6 yields 0x10 followed by sixteen.
        /// </summary>
        public void WriteEx(IPAddress value) {
            try {
                byte[] bytes =value.GetAddressBytes();
                WriteEx(bytes, 0, bytes.Length);
            }
            catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// MemoryStream.ToArray copies the full contents regardless of position, and the stream
        /// keeps them, so a later call returns these bytes again plus anything written since.
        /// </summary>
        public byte[] GetBytes() {
            byte[] packet =null;
            try {
                packet =m_Stream.ToArray();
            }
            catch(Exception e) {
                ATrace.e(TAG, E, e, "ERROR. GetBytes() - Failed to get bytes [{0}]", e.Message);
                throw e;
            }

            ATrace.i(TAG, I, "INFO. GetBytes() - [{0}]", ATrace.Dump(packet, " "));
            return(packet);
        }
    }
}
