/*
 * Pairs a tag identifier string with an unsigned 16-bit zone number.
 */
namespace ItemTest
{
    public class TagSquareInfo
    {
        public ushort Zone { get; set; }
        public string Epc { get; set; }
    }
}
