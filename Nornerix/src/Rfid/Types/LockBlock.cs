namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Lock block
    /// </summary>
    public enum LockBlock
    {
        /// <summary>
        /// Kill block
        /// </summary>
        Kill,

        /// <summary>
        /// Access block
        /// </summary>
        Access,

        /// <summary>
        /// EPC block
        /// </summary>
        EPC,

        /// <summary>
        /// TID block
        /// </summary>
        TID,

        /// <summary>
        /// User block
        /// </summary>
        User
    }
}
