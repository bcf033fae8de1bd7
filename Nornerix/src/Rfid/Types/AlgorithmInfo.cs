namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Q algorithm settings: fixed or dynamic Q, its start, lower and upper bound, and the
    /// threshold multiplier.
    /// </summary>
    public class AlgorithmInfo
    {
        public AlgorithmType Type { get; private set; }
        public int StartQ { get; private set; }
        public int MinQ { get; private set; }
        public int MaxQ { get; private set; }
        public int ThresholdMultiplier { get; private set; }

        public AlgorithmInfo(AlgorithmType type, int startQ, int minQ, int maxQ, int thresholdMultiplier)
        {
            this.Type = type;
            this.StartQ = startQ;
            this.MinQ = minQ;
            this.MaxQ = maxQ;
            this.ThresholdMultiplier = thresholdMultiplier;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}, {4}", this.Type, this.StartQ, this.MinQ, this.MaxQ, this.ThresholdMultiplier);
        }
    }
}
