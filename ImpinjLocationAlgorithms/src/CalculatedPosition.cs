using System.Numerics;

namespace Impinj.Location.Algorithms
{
    /// <summary>
    /// Position calculated from raw_confidence or Location Reporting confidence
    /// </summary>
    public class CalculatedPosition
    {
        /// <summary>
        /// The coordinates of the calculated position
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// The weight of the calculated position
        /// </summary>
        public double Confidence { get; set; }
    }
}
