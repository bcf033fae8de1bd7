/*
 * Holds one select mask: bank, offset, length and mask text. Its defaults come from Clear, which
 * the constructor calls.
 */
namespace Nornerix.Rfid.Types
{
    public class RfidSelectMask
    {
        public BankType Bank { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public string Mask { get; set; }

        public RfidSelectMask()
        {
            Clear();
        }

        public void Clear()
        {
            Bank = BankType.EPC;
            // Clear resets to the EPC bank at offset 2, with length zero and an empty mask rather
            // than null.
            Offset = 2;
            Length = 0;
            Mask = string.Empty;
        }

        public override string ToString()
        {
            // For example, a freshly built mask prints "EPC, 2, 0, []".
            return string.Format("{0}, {1}, {2}, [{3}]", Bank, Offset, Length, Mask);
        }
    }
}
