namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Target type
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Target A
        /// </summary>
        A,

        /// <summary>
        /// Target B
        /// </summary>
        B
    }
}
