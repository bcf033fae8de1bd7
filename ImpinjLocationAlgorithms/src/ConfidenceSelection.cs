namespace Impinj.Location.Algorithms
{
    /// <summary>
    /// Select which calculation method to use
    /// </summary>
    public enum ConfidenceSelection
    {
        /// <summary>
        /// Unset makes the first AddRead for a reader pick a mode.
        /// </summary>
        Unset = 0,
        RawConfidence,
        ReaderConfidence
    }
}
