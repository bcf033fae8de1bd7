/*
 * Describes one regulatory region: its ID, its name, an optional Impinj region enum value, its
 * channel index, hop table and fixed-frequency flag, and the reader modes it allows. A static
 * catalogue maps each known mode number to a display label and is filled on its first read. The
 * constructor accepts only one of three static mode arrays and copies the matching catalogue
 * labels into the instance's own Modes dictionary. Static channel dictionaries map channel numbers
 * to frequencies for three regions, and RegulatoryRegionFactory sets the other properties after
 * construction.
 */
using System.Collections.Generic;

using Org.LLRP.LTK.LLRPV1.Impinj;

namespace ItemTest.source.regulatory
{
    internal class RegulatoryRegion : IRegulatoryRegion
    {
        /// <summary>
        /// Empty until AllPossibleModes is first read, so code that touches the field directly may
        /// see no modes.
        /// </summary>
        private static Dictionary<uint, string> _allPossibleModes = new Dictionary<uint, string>();

        public const uint MODE_0 = 0;
        public const uint MODE_1 = 1;
        public const uint MODE_2 = 2;
        public const uint MODE_3 = 3;
        public const uint MODE_4 = 4;
        public const uint MODE_5 = 5;
        /// <summary>
        /// Numbering jumps from 1000 to 1002, and 1001 has no catalogue entry, so passing it to
        /// addLLRPGen2Modes throws.
        /// </summary>
        public const uint MODE_1000 = 1000;
        public const uint MODE_1002 = 1002;
        public const uint MODE_1003 = 1003;
        public const uint MODE_1004 = 1004;
        public const uint MODE_1005 = 1005;

        public const string MODE_0_MAX_THROUGHPUT = "Mode 0 : Max Throughput";
        public const string MODE_1_HYBRID = "Mode 1 : Hybrid Mode (High throughput (M=2))";
        public const string MODE_2_DENSE_READER = "Mode 2 : Dense Reader (M=4)";
        public const string MODE_3_DENSE_READER = "Mode 3 : Dense Reader (M=8)";
        public const string MODE_4_MAX_MILLER = "Mode 4 : Max Miller (High throughput (M=4))";
        public const string MODE_5_DENSE_READER = "Mode 5 : Dense Reader (M=4) 2";
        public const string MODE_1000_AUTOSET_DENSE_READER = "Mode 1000 : AutoSet Dense Reader";
        public const string MODE_1002_AUTOSET_DENSE_READER_DEEP_SCAN = "Mode 1002 : AutoSet Dense Reader Deep Scan";
        public const string MODE_1003_AUTOSET_STATIC_FAST = "Mode 1003 : AutoSet Static Fast";
        public const string MODE_1004_AUTOSET_STATIC_DENSE_READER = "Mode 1004 : AutoSet Static Dense Reader";
        public const string MODE_1005_AUTOSET_CUSTOM = "Mode 1005 : AutoSet Custom";

        public static Dictionary<uint, string> AllPossibleModes
        {
            get
            {
                // Emptiness is the only fill check: the first read adds all eleven modes, and
                // later reads return the same dictionary.
                if (_allPossibleModes.Count == 0)
                {
                    _allPossibleModes.Add(MODE_0, MODE_0_MAX_THROUGHPUT);
                    _allPossibleModes.Add(MODE_1, MODE_1_HYBRID);
                    _allPossibleModes.Add(MODE_2, MODE_2_DENSE_READER);
                    _allPossibleModes.Add(MODE_3, MODE_3_DENSE_READER);
                    _allPossibleModes.Add(MODE_4, MODE_4_MAX_MILLER);
                    _allPossibleModes.Add(MODE_5, MODE_5_DENSE_READER);
                    _allPossibleModes.Add(MODE_1000, MODE_1000_AUTOSET_DENSE_READER);
                    _allPossibleModes.Add(MODE_1002, MODE_1002_AUTOSET_DENSE_READER_DEEP_SCAN);
                    _allPossibleModes.Add(MODE_1003, MODE_1003_AUTOSET_STATIC_FAST);
                    _allPossibleModes.Add(MODE_1004, MODE_1004_AUTOSET_STATIC_DENSE_READER);
                    _allPossibleModes.Add(MODE_1005, MODE_1005_AUTOSET_CUSTOM);
                }
                return _allPossibleModes;
            }
        }

        /// <summary>
        /// Adds each mode's label to modeValues in place. A mode missing from the catalogue throws
        /// InvalidCastException, and a mode already in modeValues makes Add throw
        /// ArgumentException. Modes before the failing one stay added, so {0, 1001} adds 0 and then
        /// throws.
        /// </summary>
        public static void addLLRPGen2Modes(ref Dictionary<uint, string> modeValues, params uint[] modes)
        {
            foreach (var mode in modes)
                if (AllPossibleModes.ContainsKey(mode))
                {
                    modeValues.Add(mode, AllPossibleModes[mode]);
                }
                else
                {
                    throw new System.InvalidCastException(string.Format("The reader mode ({0}) passed in does not exist!", mode));
                }
        }

        /// <summary>
        /// FCC has mode 4 but not 5, ETSI has 5 but not 4, and EU2 is the FCC list without 1000.
        /// </summary>
        public static readonly uint[] FCC_LLRP_GEN2_MODES = new uint[]{ MODE_0, MODE_1, MODE_2, MODE_3, MODE_4, MODE_1000, MODE_1002, MODE_1003, MODE_1004, MODE_1005 };
        public static readonly uint[] ETSI_LLRP_GEN2_MODES = new uint[] { MODE_0, MODE_1, MODE_2, MODE_3, MODE_5, MODE_1000, MODE_1002, MODE_1003, MODE_1004, MODE_1005 };
        public static readonly uint[] EU2_LLRP_GEN2_MODES = new uint[] { MODE_0, MODE_1, MODE_2, MODE_3, MODE_4, MODE_1002, MODE_1003, MODE_1004, MODE_1005 };

        /// <summary>
        /// Only the listed channels have entries, so indexing any other number, such as 5, throws
        /// KeyNotFoundException. These dictionaries are public, static and mutable.
        /// </summary>
        public static Dictionary<int, double> ETSI_CHANNEL_DICTIONARY = new Dictionary<int, double>()
        {
            {4, 865.7 }, { 7, 866.3 }, { 10, 866.9 }, { 13, 867.5 }
        };

        public static Dictionary<int, double> JAPAN_CHANNEL_DICTIONARY = new Dictionary<int, double>()
        {
            {6, 916.8 }, { 12, 918.0 }, { 18, 919.2 }, { 24, 920.4 }
        };

        public static Dictionary<int, double> EU2_CHANNEL_DICTIONARY = new Dictionary<int, double>()
        {
            { 1, 916.3 }, { 2, 917.5 }, { 3, 918.7 }
        };

        /// <summary>
        /// Filled by the constructor, and Modes returns this same dictionary rather than a copy.
        /// </summary>
        protected Dictionary<uint, string> _availableModes = new Dictionary<uint, string>();

        /// <summary>
        /// Stays -1 unless set; the factory sets it on each mapped region but not on the Unknown
        /// one.
        /// </summary>
        protected int _id = -1;

        public int ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Null until set; the factory gives each mapped region its own dictionary key.
        /// </summary>
        protected ENUM_ImpinjRegulatoryRegion? _eImpinjRegulatoryRegion;

        public ENUM_ImpinjRegulatoryRegion? EImpinjRegulatoryRegion
        {
            get
            {
                return _eImpinjRegulatoryRegion;
            }

            set
            {
                _eImpinjRegulatoryRegion = value;
            }
        }

        protected string _name = string.Empty;

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// The defaults of channel 0, hop table 1 and no fixed frequency match the values the
        /// factory gives to hopping regions.
        /// </summary>
        protected uint _channelIndex = 0;

        public uint ChannelIndex
        {
            get
            {
                return _channelIndex;
            }

            set
            {
                _channelIndex = value;
            }
        }

        protected uint _hopTableID = 1;

        public uint HopTableID
        {
            get
            {
                return _hopTableID;
            }

            set
            {
                _hopTableID = value;
            }
        }

        protected bool _useFixedFrequency = false;

        public bool UseFixedFrequency
        {
            get
            {
                return _useFixedFrequency;
            }

            set
            {
                _useFixedFrequency = value;
            }
        }

        public Dictionary<uint, string> Modes
        {
            get
            {
                return _availableModes;
            }
        }

        public RegulatoryRegion(uint[] llrpGen2Modes)
        {
            // Compares array references, not contents, so only the three static arrays pass. An
            // equal copy such as new uint[] { 0, 1, 2, 3, 4, 1000, 1002, 1003, 1004, 1005 } throws
            // NotSupportedException.
            if (llrpGen2Modes != FCC_LLRP_GEN2_MODES && llrpGen2Modes != ETSI_LLRP_GEN2_MODES && llrpGen2Modes != EU2_LLRP_GEN2_MODES)
                throw new System.NotSupportedException("Only the Regulatory Region FCC, ETSI, and EU2 LLRP Gen2 Modes are supported.");

            // Each accepted array holds only catalogue modes, with no repeats, so this call adds
            // them without throwing.
            addLLRPGen2Modes(ref _availableModes, llrpGen2Modes);
        }
    }
}
