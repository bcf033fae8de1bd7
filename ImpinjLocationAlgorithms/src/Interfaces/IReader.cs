namespace Impinj.Location.Algorithms.Interfaces
{
    /// <summary>
    /// A reader must hold the following properties for the algorithm to work
    /// </summary>
    public interface IReader
    {
        /// <summary>
        /// The readers unique string identifier, typical its IP Address
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// The status computation window of the reader in seconds.
        /// </summary>
        ushort ComputeWindowSeconds { get; set; }

        /// <summary>
        /// The duration of the reader's last cycle in microseconds.
        /// </summary>
        uint LastCycleDurationMicroSeconds { get; set; }

        /// <summary>
        /// Select whether to use raw_confidence or Location Reporting confidence
        /// </summary>
        ConfidenceSelection ConfidenceSelection { get; set; }
    }
}
