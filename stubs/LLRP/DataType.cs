// Stand-in for the LLRP toolkit's data types (namespace Org.LLRP.LTK.LLRPV1.DataType): plain data,
// written from the calls that ItemTest makes.
using System.Collections.Generic;

namespace Org.LLRP.LTK.LLRPV1.DataType
{
    /// <summary>
    /// Base of every LLRP message.
    /// </summary>
    public class Message
    {
        public uint MSG_ID { get; set; }

        /// <summary>
        /// The reader SDK stand-in's settings that this message was built from, if any.
        /// </summary>
        internal object Settings { get; set; }
    }

    /// <summary>
    /// A list of 32-bit values, such as frequencies in kHz.
    /// </summary>
    public class UInt32Array
    {
        public List<uint> data = new List<uint>();

        public int Count { get { return data.Count; } }

        public uint this[int i] { get { return data[i]; } }
    }

    /// <summary>
    /// A bit field held as 16-bit words, such as an EPC.
    /// </summary>
    public class LLRPBitArray
    {
        internal ushort[] words;

        public string ToHexString()
        {
            return Hex.FromWords(words);
        }
    }

    /// <summary>
    /// A list of 16-bit words, such as a TID.
    /// </summary>
    public class UInt16Array
    {
        internal ushort[] words;

        public string ToHexString()
        {
            return Hex.FromWords(words);
        }
    }
}
