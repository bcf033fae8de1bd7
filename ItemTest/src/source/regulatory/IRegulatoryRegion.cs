/*
 * Describes a regulatory region: ID, name, channel and hop table settings, fixed-frequency flag,
 * and numbered modes.
 */
using System.Collections.Generic;
using Org.LLRP.LTK.LLRPV1.Impinj;

namespace ItemTest.source.regulatory
{
    public interface IRegulatoryRegion
    {
        int ID { get; }
        /// <summary>
        /// Nullable, so a region can have no Impinj enum value.
        /// </summary>
        ENUM_ImpinjRegulatoryRegion? EImpinjRegulatoryRegion { get; }
        string Name { get; }
        uint ChannelIndex { get; }
        uint HopTableID { get; }
        bool UseFixedFrequency { get; }
        Dictionary<uint, string> Modes { get; }
    }
}
