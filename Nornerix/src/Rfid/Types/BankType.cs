namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Bank type
    /// </summary>
    public enum BankType
    {
        /// <summary>
        /// Reserved
        /// </summary>
        Reserved,

        /// <summary>
        /// EPC
        /// </summary>
        EPC,

        /// <summary>
        /// TID
        /// </summary>
        TID,

        /// <summary>
        /// User
        /// </summary>
        User
    }
}
