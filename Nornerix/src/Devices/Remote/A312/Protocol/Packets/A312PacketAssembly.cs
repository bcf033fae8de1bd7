/*
 * Frames and unframes A312 packets. Enqueue appends incoming bytes to a growable buffer.
 * ReadPacket finds the next "CM" start marker, checks the length and the XOR checksum, and removes
 * the consumed bytes, returning one A312PacketBlock per call. BuildPacket writes outgoing blocks
 * in the same layout: 'C', 'M', command, sequence, payload length low byte then high byte,
 * payload, and an XOR checksum of the payload.
 */
using System;

using Nornerix.Util.Diagnostics;

using Nornerix.Devices.Remote.A312.Protocol.Types;
using Nornerix.Devices.Remote.A312.Types;

namespace Nornerix.Devices.Remote.A312.Protocol.Packets
{
    internal class A312PacketAssembly: IDisposable
    {
        private static readonly string TAG = typeof(A312PacketAssembly).Name;

        private const bool E = true;
        private const bool I = false;
        private const bool IN = false;
        private const bool OUT = false;

        #region fields
        /// <summary>
        /// Received bytes not yet parsed. They always start at index 0, because Dequeue shifts
        /// consumed bytes out.
        /// </summary>
        byte[] m_Buffer = null;
        int m_nSize = 0;                    // 버퍼가 저장하고 있는 바이트 수
        /// <summary>
        /// Read cursor used only within ReadPacket, which resets it to 0 at the start of each call.
        /// </summary>
        int m_nPos = 0;
        /// <summary>
        /// Guards buffer changes made by Enqueue, Clear, Resize and Dequeue.
        /// </summary>
        object m_lockIO = null;
        #endregion

        #region properties
        public int Size
        {
            get
            {
                return m_nSize;
            }
        }
        #endregion

        #region public methods
        public A312PacketAssembly()
        {
            m_Buffer = new byte[A312Const.DEFAULT_BUFFER_SIZE];
            m_nSize = 0;
            m_nPos = 0;
            m_lockIO = new object();

            ATrace.i(TAG, I, "INFO. $A312PacketAssembly()");
        }
        public void Dispose()
        {
            if (m_Buffer == null && m_lockIO == null)
                return;

            m_nPos = 0;
            m_nSize = 0;
            if (m_Buffer != null)
            {
                m_Buffer = null;
            }
            if (m_lockIO != null)
            {
                m_lockIO = null;
            }

            ATrace.i(TAG, I, "INFO. Dispose()");
        }
        public void Clear()
        {
            lock (m_lockIO)
            {
                m_nPos = 0;
                m_nSize = 0;
            }

            ATrace.i(TAG, I, "INFO. Clear()");
        }

        public void Enqueue(byte[] data)
        {
            lock (m_lockIO)
            {
                // Grow only when the free space after m_nSize cannot hold the new chunk.
                if (m_Buffer.Length - m_nSize < data.Length)
                    Resize(data.Length);

                Buffer.BlockCopy(data, 0, m_Buffer, m_nSize, data.Length);
                m_nSize += data.Length;
                ATrace.d(TAG, IN, "INTER [{0}]", ATrace.Dump(data, " "));
            }
        }

        public A312PacketBlock ReadPacket()
        {
            // Fewer bytes than the smallest possible packet cannot hold a frame yet, so wait for
            // more data.
            if (m_nSize < A312Const.MIN_PACKET_LEN)
                return null;

            m_nPos = 0;
            // Skip bytes until a 'C' followed by an 'M'. If fewer than a minimum packet remain
            // after the current position, the skipped bytes are discarded and the rest kept, since
            // they may start a frame whose tail has not yet arrived.
            while (m_Buffer[m_nPos] != 'C' || m_Buffer[m_nPos + 1] != 'M')
            {
                if (m_nSize - (m_nPos + 1) < A312Const.MIN_PACKET_LEN)
                {
                    Dequeue(m_nPos);
                    return null;
                }
                m_nPos++;
            }

            // Drop the junk before the marker, so the frame starts at index 0 and the offsets
            // below are relative to it.
            if (m_nPos > 0)
            {
                Dequeue(m_nPos);
                m_nPos = 0;
            }

            if (m_nSize < A312Const.MIN_PACKET_LEN)
                return null;

            m_nPos += 2;
            A312Command nCmd = (A312Command)m_Buffer[m_nPos++];
            int nSeq = m_Buffer[m_nPos++];
            // The length is little-endian: bytes 0x02, 0x01 give 2 + 1 * 256 = 258 payload bytes.
            int nLength = m_Buffer[m_nPos++] + m_Buffer[m_nPos++] * 256;
            // The frame is incomplete, so it stays buffered untouched until the next Enqueue.
            if (m_nSize < (nLength + A312Const.MIN_PACKET_LEN))
            {
                return null;
            }

            // The checksum byte follows the payload directly.
            byte bcc = m_Buffer[m_nPos + nLength];
            if (GetBCC(m_Buffer, m_nPos, nLength) != bcc)
            {
                ATrace.e(TAG, true, "ERROR. ReadPacket() - Failed to invalid packet block [{0}, {1}, {2}, [{3}], [{4:X02}]"
                    , nCmd, nSeq, nLength, ATrace.Dump(m_Buffer, m_nPos, nLength, " "), bcc);
                // A frame with a bad checksum is dropped whole, from marker to checksum, so the
                // next call resyncs on the bytes that follow.
                Dequeue(m_nPos + nLength + 1);
                return null;
            }
            byte[] data = new byte[nLength];
            Buffer.BlockCopy(m_Buffer, m_nPos, data, 0, nLength);

            A312PacketBlock block = new A312PacketBlock(nCmd, nSeq, nLength, data);
            // Step past the payload and the checksum, so that Dequeue removes exactly this frame.
            m_nPos += nLength + 1;

            ATrace.d(TAG, OUT, "OUTER [{0}]", ATrace.Dump(m_Buffer, 0, m_nPos, " "));
            Dequeue(m_nPos);
            return block;
        }

        public byte[] BuildPacket(A312PacketBlock block)
        {
            byte[] data = null;
            int nPos = 0;
            // The size and the payload copy below both use block.Length, not the length of
            // block.Data.
            data = new byte[block.Length + A312Const.MIN_PACKET_LEN];  // STX(2) + CMD(1) + SEQ(1) + LENGTH(2) + DATA(n) + BCC(1)

            data[nPos++] = (byte)'C';
            data[nPos++] = (byte)'M';
            data[nPos++] = ((byte)block.Cmd);
            // The sequence is cut to one byte and the length to 16 bits, to fit their fields.
            data[nPos++] = (byte)(block.Seq & 0xFF);
            data[nPos++] = (byte)(block.Length & 0xFF);
            data[nPos++] = (byte)((block.Length & 0xFF00) >> 8);
            if(block.Length > 0)
            {
                Buffer.BlockCopy(block.Data, 0, data, nPos, block.Length);
                nPos += block.Length;
            }
            // The checksum covers only the payload, not the marker, command, sequence or length;
            // an empty payload gives 0.
            data[nPos++] = GetBCC(block.Data, 0, block.Length);

            ATrace.i(TAG, I, "INFO. BuildPacket([{0}]) - [{1}]", ATrace.Dump(block.Data, " "), ATrace.Dump(data, " "));
            return data;
        }

        /// <summary>
        /// XOR of size bytes starting at offset; for example, the bytes 0x12, 0x34 give 0x26. Null
        /// data gives 0.
        /// </summary>
        private byte GetBCC(byte[] data, int offset, int size)
        {
            byte bcc = 0;
            if (data == null)
            {
                ATrace.i(TAG, I, "INFO. GetBCC([{0}], {1}, {2}) - Empty data [{3}]", ATrace.Dump(data, offset, size, " "), offset, size, bcc);
                return 0;
            }

            for (int i = offset; i < offset + size; i++)
                bcc = (Byte)(bcc ^ data[i]);

            ATrace.i(TAG, I, "INFO. GetBCC([{0}], {1}, {2}) - [{3:X02}]", ATrace.Dump(data, offset, size, " "), offset, size, bcc);
            return bcc;
        }
        #endregion

        #region private methods
        private void Resize(int size)
        {
            lock (m_lockIO)
            {
                // Adds the requested size rounded up past the next multiple of 1024: a size of
                // 1500 adds (1 + 1) * 1024 = 2048 bytes to the current length, so the new free
                // space always exceeds size.
                int nSize = (((size / 1024) + 1) * 1024) + m_Buffer.Length;
                byte[] buffer = new byte[nSize];

                Buffer.BlockCopy(m_Buffer, 0, buffer, 0, m_nSize);
                m_Buffer = buffer;

                ATrace.i(TAG, I, "INFO. Resize({0})", size);
            }
        }

        private void Dequeue(int size)
        {
            lock (m_lockIO)
            {
                // Removes size bytes from the front by shifting the rest down; removing as many
                // bytes as are held, or more, empties the buffer.
                int nBufferSize = m_nSize - size;
                if (nBufferSize > 0)
                {
                    Buffer.BlockCopy(m_Buffer, size, m_Buffer, 0, nBufferSize);
                    m_nSize = nBufferSize;
                }
                else
                    m_nSize = 0;
            }
        }
        #endregion
    }
}
