/*
 * Describes one select-mask entry. It adds an enable flag, target, action and Trunk flag to the
 * bank, offset, length and mask, and its offset is unsigned. An entry is built either from all
 * eight values or in its cleared state, and ToString renders it as one comma-separated line.
 */
namespace Nornerix.Rfid.Types
{
    public class RfidSelectMaskItem
    {
        public bool Enabled { get; set; }
        public MaskTargetType Target { get; set; }
        public MaskActionType Action { get; set; }
        public BankType Bank { get; set; }
        public uint Offset { get; set; }
        public int Length { get; set; }
        public string Mask { get; set; }
        public bool Trunk { get; set; }

        public RfidSelectMaskItem()
        {
            Clear();
        }

        /// <summary>
        /// Assigns every argument as given, with no checks, so a null mask passed here stays null,
        /// unlike after Clear.
        /// </summary>
        public RfidSelectMaskItem(bool enabled, MaskTargetType target, MaskActionType action, BankType bank, uint offset, int length, string mask, bool trunk)
        {
            Enabled = enabled;
            Target = target;
            Action = action;
            Bank = bank;
            Offset = offset;
            Length = length;
            Mask = mask;
            Trunk = trunk;
        }

        public void Clear()
        {
            // Resets to a disabled entry: target S0, bank Reserved, zero offset and length, an
            // empty mask, and Trunk off.
            Enabled = false;
            Target = MaskTargetType.S0;
            Action = MaskActionType.MatchAssert_NonMatchDeassert;
            Bank = BankType.Reserved;
            Offset = 0;
            Length = 0;
            Mask = string.Empty;
            Trunk = false;
        }

        public override string ToString()
        {
            // Target, action, bank and mask are bracketed; for example, a cleared entry prints
            // "False, [S0], [MatchAssert_NonMatchDeassert], [Reserved], 0, 0, [], False".
            return string.Format("{0}, [{1}], [{2}], [{3}], {4}, {5}, [{6}], {7}",
                                       Enabled,
                                       Target,
                                       Action,
                                       Bank,
                                       Offset,
                                       Length,
                                       Mask,
                                       Trunk);
        }
    }
}
