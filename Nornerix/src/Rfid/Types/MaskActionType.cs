namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Mask action type
    /// </summary>
    public enum MaskActionType
    {
        /// <summary>
        /// Match assert / non-match deassert
        /// </summary>
        MatchAssert_NonMatchDeassert,

        /// <summary>
        /// Match assert / non-match nothing
        /// </summary>
        MatchAssert_NonMatchNothing,

        /// <summary>
        /// Match nothing / non-match deassert
        /// </summary>
        MatchNothing_NonMatchDeassert,

        /// <summary>
        /// Match negate / non-match nothing
        /// </summary>
        MatchNegate_NonMatchNothing,

        /// <summary>
        /// Match deassert / non-match assert
        /// </summary>
        MatchDeassert_NonMatchAssert,

        /// <summary>
        /// Match deassert / non-match nothing
        /// </summary>
        MatchDeassert_NonMatchNothing,

        /// <summary>
        /// Match nothing / non-match assert
        /// </summary>
        MatchNothing_NonMatchAssert,

        /// <summary>
        /// Match nothing / non-match negate
        /// </summary>
        MatchNothing_NonMatchNegate
    }
}
