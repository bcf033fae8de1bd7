// Stand-in for the reader SDK's antenna helpers: answers from the model's antenna count (see
// Org.LLRP.LTK.LLRPV1.SimulatedReader in the LLRP stand-in).
using System.Collections.Generic;
using System.Linq;
using Org.LLRP.LTK.LLRPV1;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Only the antenna arrays (xArray and xSpan) have optimized antennas and sectors 2 to 9; their ports
    /// are split evenly over the sectors, in port order.
    /// </summary>
    public static class AntennaUtilities
    {
        const ushort FIRST_SECTOR = 2, SECTOR_COUNT = 8;

        public static ICollection<ushort> GetOptimizedAntennaList(ReaderModel model)
        {
            return IsArray(model) ? Ports(model).ToList() : new List<ushort>();
        }

        public static IEnumerable<ushort> GetAvailableSectors(ReaderModel model)
        {
            return IsArray(model) ? Enumerable.Range(FIRST_SECTOR, SECTOR_COUNT).Select(s => (ushort)s).ToList() : new List<ushort>();
        }

        public static IEnumerable<ushort> GetAntennaIdsBySector(ushort sectorId, ReaderModel model)
        {
            List<ushort> ports = IsArray(model) ? Ports(model).ToList() : new List<ushort>();
            return ports.Where(p => FIRST_SECTOR + (p - 1) * SECTOR_COUNT / ports.Count == sectorId).ToList();
        }

        static bool IsArray(ReaderModel model)
        {
            return model == ReaderModel.XArray || model == ReaderModel.XArrayWM || model == ReaderModel.XSpan;
        }

        /// <summary>
        /// ReaderModel n (from 1) is SimulatedReader model n - 1.
        /// </summary>
        internal static IEnumerable<ushort> Ports(ReaderModel model)
        {
            int count = model == ReaderModel.Unknown ? 0 : SimulatedReader.ANTENNA_COUNTS[(int)model - 1];
            return Enumerable.Range(1, count).Select(p => (ushort)p);
        }
    }
}
