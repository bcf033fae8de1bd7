namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Mask target type
    /// </summary>
    public enum MaskTargetType
    {
        /// <summary>
        /// Session 0
        /// </summary>
        S0,

        /// <summary>
        /// Session 1
        /// </summary>
        S1,

        /// <summary>
        /// Session 2
        /// </summary>
        S2,

        /// <summary>
        /// Session 3
        /// </summary>
        S3,

        /// <summary>
        /// SL-flag
        /// </summary>
        SL,
    }
}
