namespace ItemTest
{
    /// <summary>
    /// One tag read received over LLRP, as raised by LLRPReaderAccess.DataReport.
    /// </summary>
    public class ReaderReport
    {
        public string EPC { get; set; }
        public string TID { get; set; }
        /// <summary>
        /// First-seen time in microseconds, as text.
        /// </summary>
        public string Timestamp { get; set; }
        public double RSSI { get; set; }
        public int ReaderIndex { get; set; }
        public int Antenna { get; set; }
        public uint Power { get; set; }
    }
}
