using System;
using System.Text;

namespace Nornerix.Util
{
    /// <summary>
    /// Hex text to bytes and back, two characters per byte with no separators.
    /// </summary>
    public static class HexUtil
    {
        /// <summary>
        /// Parses pairs of hex digits; whitespace is skipped and an odd last digit is ignored.
        /// Example: "AABB" gives {0xAA, 0xBB}. Throws FormatException on a non-hex character.
        /// </summary>
        public static byte[] GetBytes(string hex)
        {
            string text = hex.Replace(" ", string.Empty);
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Always exactly length bytes: shorter input is padded with zeros at the end, longer input
        /// is cut. Example: "1234" with length 4 gives 12 34 00 00.
        /// </summary>
        public static byte[] GetBytes(string hex, int length)
        {
            byte[] bytes = GetBytes(hex);
            Array.Resize(ref bytes, length);
            return bytes;
        }

        public static string GetHex(byte[] data)
        {
            return GetHex(data, 0, data.Length);
        }

        /// <summary>
        /// Upper-case hex of data[offset .. offset+length-1]. Example: {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string GetHex(byte[] data, int offset, int length)
        {
            StringBuilder sb = new StringBuilder(length * 2);
            for (int i = offset; i < offset + length; i++)
            {
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
