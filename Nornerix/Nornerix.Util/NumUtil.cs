namespace Nornerix.Util
{
    /// <summary>
    /// Bit-level helpers for register fields.
    /// </summary>
    public static class NumUtil
    {
        /// <summary>
        /// Reverses the order of the four nibbles. Example: 0x1234 gives 0x4321, 0x0020 gives 0x0200.
        /// </summary>
        public static ushort ReverseNibble(ushort value)
        {
            return (ushort)(((value & 0x000F) << 12) | ((value & 0x00F0) << 4) | ((value & 0x0F00) >> 4) | ((value & 0xF000) >> 12));
        }
    }
}
