namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Selection type
    /// </summary>
    public enum SelectionType
    {
        /// <summary>
        /// All
        /// </summary>
        All = 1,

        /// <summary>
        /// Not SL
        /// </summary>
        NotSL = 2,

        /// <summary>
        /// SL
        /// </summary>
        SL = 3,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0
    }
}
