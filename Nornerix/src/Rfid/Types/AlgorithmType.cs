namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Algorithm type
    /// </summary>
    public enum AlgorithmType : byte
    {
        /// <summary>
        /// Static
        /// </summary>
        Static,

        /// <summary>
        /// Dynamic
        /// </summary>
        Dynamic
    }
}
