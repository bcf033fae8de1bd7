using System.Collections.Generic;
using System.Numerics;

namespace Impinj.Location.Algorithms
{
    /// <summary>
    /// A location report from a tag
    /// </summary>
    public class LocationReport
    {
        /// <summary>
        /// The tag sending the report
        /// </summary>
        public string Epc { get; set; }

        /// <summary>
        /// The tag's custom data field
        /// </summary>
        public List<uint> Data { get; set; }

        /// <summary>
        /// The coordinates of the location report
        /// </summary>
        public Vector2 Coordinates { get; set; }

        /// <summary>
        /// The amount of times the tag was read this cycle
        /// </summary>
        public uint ReadCount { get; set; }
    }
}
