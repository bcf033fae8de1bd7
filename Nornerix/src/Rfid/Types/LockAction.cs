namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Lock action
    /// </summary>
    public enum LockAction
    {
        /// <summary>
        /// Unlock
        /// </summary>
        Unlock,

        /// <summary>
        /// Permanence writable
        /// </summary>
        PermanenceWriable,

        /// <summary>
        /// Security lock
        /// </summary>
        SecurityLock,

        /// <summary>
        /// Permanence unwritable
        /// </summary>
        PermanenceUnwriable
    }
}
