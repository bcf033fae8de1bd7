/*
 * Looks up regulatory regions by Impinj region enum, by numeric ID or by name. A private static
 * dictionary is filled on first use with one RegulatoryRegion per supported enum value. Each
 * region is built from one of the three mode arrays, given its ID, name, channel index, hop table
 * and fixed-frequency flag, and then tagged with its own enum key. A lookup that finds nothing
 * returns the single shared Unknown region. A hit returns the stored region object itself, not a
 * copy, so every caller sees the same instances.
 */
using System.Collections.Generic;

using Org.LLRP.LTK.LLRPV1.Impinj;

namespace ItemTest.source.regulatory
{
    // Factory Pattern
    public class RegulatoryRegionFactory
    {
        /// <summary>
        /// Read only through regionMaps, which fills it on first use.
        /// </summary>
        private static Dictionary<ENUM_ImpinjRegulatoryRegion, IRegulatoryRegion> _regionMaps = new Dictionary<ENUM_ImpinjRegulatoryRegion, IRegulatoryRegion>();

        private static Dictionary<ENUM_ImpinjRegulatoryRegion, IRegulatoryRegion> regionMaps
        {
            get
            {
                // Filled only while empty, with 24 regions. Each enum key may appear once, since
                // Add throws on a repeat.
                if (_regionMaps.Count == 0)
                {
                    // Hopping regions use channel index 0, hop table 1 and no fixed frequency,
                    // while fixed-frequency regions use channel index 1 and hop table 0. The mode
                    // list does not decide this: Korea and South Africa take the ETSI modes but
                    // hop, and Philippines takes the FCC modes but is fixed.
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Australia_920_926_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 3, Name = "Australia", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Bangladesh_925_927_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 23, Name = "Bangladesh", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Brazil_902_907_and_915_928_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 4, Name = "Brazil", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.China_920_925_MHz, new RegulatoryRegion(RegulatoryRegion.ETSI_LLRP_GEN2_MODES) { ID = 6, Name = "China", ChannelIndex = 1, HopTableID = 0, UseFixedFrequency = true });
                    // The only region that uses the EU2 mode list.
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.ETSI_915_921_MHz, new RegulatoryRegion(RegulatoryRegion.EU2_LLRP_GEN2_MODES) { ID = 29, Name = "ETSI 915-921 MHz", ChannelIndex = 1, HopTableID = 0, UseFixedFrequency = true });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.ETSI_EN_302_208_v1_2_1, new RegulatoryRegion(RegulatoryRegion.ETSI_LLRP_GEN2_MODES) { ID = 1, Name = "ETSI", ChannelIndex = 1, HopTableID = 0, UseFixedFrequency = true });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.FCC_Part_15_247, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 0, Name = "FCC", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Hong_Kong_920_925_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 7, Name = "Hong Kong", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.India_865_867_MHz, new RegulatoryRegion(RegulatoryRegion.ETSI_LLRP_GEN2_MODES) { ID = 8, Name = "India", ChannelIndex = 1, HopTableID = 0, UseFixedFrequency = true });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Indonesia_923_925_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 9, Name = "Indonesia", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Israel_915_917_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 10, Name = "Israel", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Japan_916_921_MHz_Without_LBT, new RegulatoryRegion(RegulatoryRegion.ETSI_LLRP_GEN2_MODES) { ID = 2, Name = "Japan", ChannelIndex = 1, HopTableID = 0, UseFixedFrequency = true });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Korea_910_914_MHz, new RegulatoryRegion(RegulatoryRegion.ETSI_LLRP_GEN2_MODES) { ID = 11, Name = "Korea", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Latin_America_902_928_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 12, Name = "Latin America", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Malaysia_919_923_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 13, Name = "Malaysia", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.New_Zealand_921p5_928_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 14, Name = "New Zealand", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Peru_916_928_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 15, Name = "Peru", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Philippines_918_920_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 16, Name = "Philippines", ChannelIndex = 1, HopTableID = 0, UseFixedFrequency = true });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Singapore_920_925_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 17, Name = "Singapore", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.South_Africa_915_919_MHz, new RegulatoryRegion(RegulatoryRegion.ETSI_LLRP_GEN2_MODES) { ID = 18, Name = "South Africa", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Taiwan_922_928_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 19, Name = "Taiwan", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Thailand_920_925_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 20, Name = "Thailand", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Uruguay_916_928_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 21, Name = "Uruguay", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });
                    _regionMaps.Add(ENUM_ImpinjRegulatoryRegion.Vietnam_918_923_MHz, new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES) { ID = 22, Name = "Vietnam", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false });

                    // Runs after all the adds, so each region records its own enum key. The cast
                    // relies on every stored value being a RegulatoryRegion, which holds for the
                    // entries above.
                    foreach (var pairRegionMaps in _regionMaps)
                    {
                        ((RegulatoryRegion)pairRegionMaps.Value).EImpinjRegulatoryRegion = pairRegionMaps.Key;
                    }
                }
                return _regionMaps;
            }
        }

        /// <summary>
        /// Built once when the class is initialized. No ID is set, so it keeps -1, and its enum
        /// value stays null. Because it uses the FCC mode list, an unknown region still offers the
        /// FCC modes.
        /// </summary>
        private static IRegulatoryRegion _REGION_UNKNOWN = new RegulatoryRegion(RegulatoryRegion.FCC_LLRP_GEN2_MODES)
            { Name = "Unknown", ChannelIndex = 0, HopTableID = 1, UseFixedFrequency = false };

        /// <summary>
        /// Returns the same instance on every read, so callers can compare a result against it by
        /// reference.
        /// </summary>
        public static IRegulatoryRegion REGION_UNKNOWN
        {
            get
            {
                return _REGION_UNKNOWN;
            }
        }

        /// <summary>
        /// A direct dictionary lookup; any enum value not added above returns REGION_UNKNOWN.
        /// </summary>
        public static IRegulatoryRegion get(ENUM_ImpinjRegulatoryRegion impinjRegulatoryRegion)
        {
            IRegulatoryRegion result;

            if (!regionMaps.TryGetValue(impinjRegulatoryRegion, out result))
                result = REGION_UNKNOWN;

            return result;
        }

        /// <summary>
        /// Scans every region without stopping at a match, so if two shared an ID, the one
        /// enumerated last would win; the IDs above are all distinct. An unmapped number such as 5,
        /// 24 or -1 returns REGION_UNKNOWN.
        /// </summary>
        public static IRegulatoryRegion get(int id)
        {
            IRegulatoryRegion result = REGION_UNKNOWN;

            foreach (var pairMap in regionMaps)
            {
                if (pairMap.Value.ID == id)
                {
                    result = pairMap.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches the trimmed argument without regard to case, so "  hong kong " finds Hong Kong;
        /// the stored names are not trimmed. A null name throws NullReferenceException from Trim.
        /// Any name with no match, including "Unknown", returns REGION_UNKNOWN.
        /// </summary>
        public static IRegulatoryRegion get(string name)
        {
            IRegulatoryRegion result = REGION_UNKNOWN;

            foreach (var pairMap in regionMaps)
            {
                // string.Compare with ignoreCase true uses the current culture's case rules, and 0
                // means equal.
                if (string.Compare(pairMap.Value.Name, name.Trim(), true) == 0)
                {
                    result = pairMap.Value;
                }
            }

            return result;
        }
    }
}
