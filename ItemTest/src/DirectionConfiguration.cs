/*
 * Moves the Direction settings between three forms: a log string for the log file, an XML element
 * for the profile file, and a deep copy. Sector flags are kept as a bool array but written as
 * sector numbers, so writing and loading both convert between flags and numbers. The IsValid
 * methods and VerifySectors only check values passed to them; the property setters accept any
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ItemTest
{
    /// <summary>
    /// Settings for the Direction reader mode, the direction section of a profile. Instances are
    /// built with defaults, then changed through the public setters or loaded with FromXElement.
    /// </summary>
    public class DirectionConfiguration : IReaderModeConfiguration, ICloneable
    {
        // Direction XML names residing in file to be loaded
        public const string ACTIVE_SECTORS_NAME = "ActiveSectors";
        /// <summary>
        /// These names serve as XML element names and as the keys of the log string.
        /// </summary>
        public const string FIELD_OF_VIEW_NAME = "FieldOfView";
        public const string AGE_INTERVAL_NAME = "AgeInterval";
        public const string UPDATE_INTERVAL_NAME = "UpdateInterval";
        public const string ENABLE_SEND_UPDATES_NAME = "EnableSendUpdates";
        public const string TAG_POPULATION_LIMIT_NAME = "TagPopulationLimit";

        /// <summary>
        /// Sectors run from START_SECTOR to ANTENNA_SECTOR_COUNT, so ActiveSectors holds
        /// ANTENNA_SECTOR_COUNT - 1 flags and flag i is sector i + 2.
        /// </summary>
        public const uint ANTENNA_SECTOR_COUNT = 9;
        /// <summary>
        /// With START_SECTOR 2 and ANTENNA_SECTOR_COUNT 9 there are 8 flags, for sectors 2 to 9.
        /// </summary>
        public const uint START_SECTOR = 2;
        public const uint ANTENNA_RING_COUNT = 4;
        public const uint START_RING = 1;

        public const ushort HORIZONTAL_ANTENNA_OFFSET_DEFAULT = 1000;

        public const string HIGH_PERFORMANCE_MODE = "High Performance";
        public const string HIGH_SENSITIVITY_MODE = "High Sensitivity";

        public const string FIELD_OF_VIEW_DEFAULT = "Wide";
        public const uint DIRECTION_MODE_INDEX_DEFAULT = 0;

        public const ushort TAG_AGE_INTERVAL_DEFAULT = 2;
        public const ushort TAG_AGE_INTERVAL_MIN = 1;
        public const ushort TAG_AGE_INTERVAL_MAX = ushort.MaxValue;

        public const ushort UPDATE_INTERVAL_DEFAULT = 2;
        public const ushort UPDATE_INTERVAL_MIN = 1;
        public const ushort UPDATE_INTERVAL_MAX = ushort.MaxValue;

        public const ushort TAG_POPULATION_LIMIT_DEFAULT = 20;
        public const ushort TAG_POPULATION_LIMIT_MIN = 1;
        public const ushort TAG_POPULATION_LIMIT_MAX = 250;

        public const bool ENABLE_SEND_UPDATES_DEFAULT = false;

        /// <summary>
        /// Bounds, in seconds, of the entry and exit countdowns of the direction display.
        /// </summary>
        public const uint ENTRY_COUNTDOWN_INTERVAL_MIN = 1;
        public const uint ENTRY_COUNTDOWN_INTERVAL_MAX = 60;
        public const uint EXIT_COUNTDOWN_INTERVAL_MIN = 1;
        public const uint EXIT_COUNTDOWN_INTERVAL_MAX = 60;

        public DirectionConfiguration()
        {
            // 9 - 1 = 8 flags, all true, so every sector from 2 to 9 is active by default.
            ActiveSectors = Enumerable.Repeat(true, (int)ANTENNA_SECTOR_COUNT - 1).ToArray();

            Filter = ProfileConfiguration.FILTER_DEFAULT;
            MaskLength = ProfileConfiguration.MASKLENGTH_DEFAULT;
            // Stores the SDK enum name as a string, "Epc".
            MemoryBank = Impinj.OctaneSdk.MemoryBank.Epc.ToString();
            BitPointer = ProfileConfiguration.BITPOINTER_DEFAULT;
            Power = ProfileConfiguration.POWER_DEFAULT;

            ModeIndex = DIRECTION_MODE_INDEX_DEFAULT;
            FieldOfView = FIELD_OF_VIEW_DEFAULT;
            AgeInterval = TAG_AGE_INTERVAL_DEFAULT;
            UpdateInterval = UPDATE_INTERVAL_DEFAULT;
            EnableSendUpdates = ENABLE_SEND_UPDATES_DEFAULT;
            TagPopulationLimit = TAG_POPULATION_LIMIT_DEFAULT;
        }

        /// <summary>
        /// The constructor sets the length to 8; FromXElement writes into this array rather than
        /// replacing it, so its length is kept.
        /// </summary>
        public bool[] ActiveSectors { get; set; }

        public string Filter { get; set; }
        public string MemoryBank { get; set; }
        public uint BitPointer { get; set; }
        public uint MaskLength { get; set; }
        public uint Power { get; set; }

        public uint ModeIndex { get; set; }
        /// <summary>
        /// "Wide", "Narrow" or "Reader Default".
        /// </summary>
        public string FieldOfView { get; set; }
        public ushort AgeInterval { get; set; }
        public ushort UpdateInterval { get; set; }
        public bool EnableSendUpdates { get; set; }
        public ushort TagPopulationLimit { get; set; }

        /// <summary>
        /// One flag per sector from START_SECTOR on; at least one sector must be set.
        /// </summary>
        public static bool VerifySectors(List<bool> activeSectors, out string errorMessage)
        {
            errorMessage = string.Empty;
            // An empty list fails too, since it contains no true flag; the message names sectors 2
            // to 9.
            if (!activeSectors.Contains(true))
            {
                errorMessage = string.Format("Invalid Direction->Sectors! Select at least one of sectors {0} to {1}.", START_SECTOR, ANTENNA_SECTOR_COUNT);
                return false;
            }
            return true;
        }

        public bool IsValidTagAgeInterval(ushort ageInterval)
        {
            // TAG_AGE_INTERVAL_MAX is ushort.MaxValue, so the upper test always holds and only 0
            // is rejected.
            return (ageInterval >= TAG_AGE_INTERVAL_MIN) && (ageInterval <= TAG_AGE_INTERVAL_MAX);
        }

        public bool IsValidUpdateInterval(ushort updateInterval)
        {
            return (updateInterval >= UPDATE_INTERVAL_MIN) && (updateInterval <= UPDATE_INTERVAL_MAX);
        }

        public bool IsValidTagPopulationLimit(ushort tagPopulationLimit)
        {
            // For example 1 and 250 pass, while 0 and 251 fail.
            return (tagPopulationLimit >= TAG_POPULATION_LIMIT_MIN) && (tagPopulationLimit <= TAG_POPULATION_LIMIT_MAX);
        }

        public object Clone()
        {
            // The constructor first fills defaults, which the initializer then overwrites. The
            // sector array is copied so that the clone's flags do not follow changes to this
            // instance's array; strings are shared, as they cannot change.
            return new DirectionConfiguration()
            {
                ActiveSectors = (bool[])this.ActiveSectors.Clone(),
                Filter = this.Filter,
                MemoryBank = this.MemoryBank,
                BitPointer = this.BitPointer,
                MaskLength = this.MaskLength,
                Power = this.Power,
                ModeIndex = this.ModeIndex,
                FieldOfView = this.FieldOfView,
                AgeInterval = this.AgeInterval,
                UpdateInterval = this.UpdateInterval,
                EnableSendUpdates = this.EnableSendUpdates,
                TagPopulationLimit = this.TagPopulationLimit
            };
        }

        /// <summary>
        /// Builds one log string. Filter, memory bank, mask length and bit pointer are written only
        /// when Filter is non-empty.
        /// </summary>
        public string GetCommaSeparatedList(double? marginTestCurrentPower = null)
        {
            StringBuilder sb = new StringBuilder();

            // The flags are turned into the enabled sector numbers and joined with spaces, e.g.
            // flags for sectors 2 and 5 give "2 5".
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ACTIVE_SECTORS_NAME, ProfileConfiguration.GetSeparatedListString(' ', ReaderUtilities.GetSectorIntList(ActiveSectors)));
            if (!string.IsNullOrEmpty(Filter))
            {
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.FILTER_NAME, Filter);
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.MEMORY_BANK_NAME, MemoryBank);
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.MASK_LENGTH_NAME, MaskLength);
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.BIT_POINTER_NAME, BitPointer);
            }
            // The log shows power converted from its index to dB, while ToXElement stores the raw
            // index under a different name.
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.POWER_NAME, ReaderUtilities.PowerIndexTodB(Power));
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.MODE_INDEX_NAME, ModeIndex);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, FIELD_OF_VIEW_NAME, FieldOfView);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, AGE_INTERVAL_NAME, AgeInterval);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, UPDATE_INTERVAL_NAME, UpdateInterval);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ENABLE_SEND_UPDATES_NAME, EnableSendUpdates);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, TAG_POPULATION_LIMIT_NAME, TagPopulationLimit);

            return sb.ToString();
        }

        /// <summary>
        /// The active sectors are written as the space-separated list of enabled sector numbers.
        /// </summary>
        public XElement ToXElement()
        {
            // Unlike the log string, the XML always holds the filter fields, even when Filter is
            // empty.
            return new XElement(ProfileConfiguration.DIRECTION_SETTINGS_NAME,
                                          XMLHandler.GetNewXElement(ACTIVE_SECTORS_NAME, ProfileConfiguration.GetSeparatedListString(' ', ReaderUtilities.GetSectorIntList(ActiveSectors))),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.FILTER_NAME, Filter),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.MEMORY_BANK_NAME, MemoryBank),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.BIT_POINTER_NAME, BitPointer),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.MASK_LENGTH_NAME, MaskLength),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.POWER_INDEX_NAME, Power),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.MODE_INDEX_NAME, ModeIndex),
                                          XMLHandler.GetNewXElement(FIELD_OF_VIEW_NAME, FieldOfView),
                                          XMLHandler.GetNewXElement(AGE_INTERVAL_NAME, AgeInterval),
                                          XMLHandler.GetNewXElement(UPDATE_INTERVAL_NAME, UpdateInterval),
                                          XMLHandler.GetNewXElement(ENABLE_SEND_UPDATES_NAME, EnableSendUpdates),
                                          XMLHandler.GetNewXElement(TAG_POPULATION_LIMIT_NAME, TagPopulationLimit)
            );
        }

        /// <summary>
        /// A null root, or a root without the direction settings element, leaves every current
        /// value unchanged. Missing or unparsable values take their defaults.
        /// </summary>
        public void FromXElement(XElement root)
        {
            if (root != null)
            {
                XElement directionRoot = root.Element(ProfileConfiguration.DIRECTION_SETTINGS_NAME);
                if (directionRoot != null)
                {
                    // Without this element the current flags stay as they are, whereas the other
                    // values below fall back to their defaults.
                    XElement sectorsElement = directionRoot.Element(ACTIVE_SECTORS_NAME);
                    if (sectorsElement != null)
                    {
                        // The stored list is space-separated and is turned into a comma-separated
                        // list before parsing.
                        List<ushort> sectors = ReaderUtilities.StringToIntList(sectorsElement.Value.Replace(' ', ','));
                        for (int i = 0; i < ActiveSectors.Length; i++)
                        {
                            // Flag i is set only when sector i + 2 is listed, e.g. "2 5" sets
                            // flags 0 and 3 and clears the rest; numbers outside 2 to 9 match no
                            // flag and are ignored.
                            ActiveSectors[i] = sectors.Contains((ushort)(START_SECTOR + i));
                        }
                    }
                    Filter = XMLHandler.GetValue<string>(directionRoot.Element(ProfileConfiguration.FILTER_NAME));
                    MemoryBank = XMLHandler.GetValue<string>(directionRoot.Element(ProfileConfiguration.MEMORY_BANK_NAME));
                    // Each number is parsed with its own type's TryParse, with that field's
                    // default as the fallback.
                    BitPointer = XMLHandler.GetValue<uint>(directionRoot.Element(ProfileConfiguration.BIT_POINTER_NAME), uint.TryParse, ProfileConfiguration.BITPOINTER_DEFAULT);
                    MaskLength = XMLHandler.GetValue<uint>(directionRoot.Element(ProfileConfiguration.MASK_LENGTH_NAME), uint.TryParse, ProfileConfiguration.MASKLENGTH_DEFAULT);
                    Power = XMLHandler.GetValue<uint>(directionRoot.Element(ProfileConfiguration.POWER_INDEX_NAME), uint.TryParse, ProfileConfiguration.POWER_DEFAULT);
                    ModeIndex = XMLHandler.GetValue<uint>(directionRoot.Element(ProfileConfiguration.MODE_INDEX_NAME), uint.TryParse, DIRECTION_MODE_INDEX_DEFAULT);
                    FieldOfView = XMLHandler.GetValue<string>(directionRoot.Element(FIELD_OF_VIEW_NAME)) ?? FIELD_OF_VIEW_DEFAULT;
                    // ushort.TryParse rejects values above 65535, such as "70000", so such a value
                    // counts as unparsable here.
                    AgeInterval = XMLHandler.GetValue<ushort>(directionRoot.Element(AGE_INTERVAL_NAME), ushort.TryParse, TAG_AGE_INTERVAL_DEFAULT);
                    UpdateInterval = XMLHandler.GetValue<ushort>(directionRoot.Element(UPDATE_INTERVAL_NAME), ushort.TryParse, UPDATE_INTERVAL_DEFAULT);
                    // bool.TryParse ignores case, so "True" and "true" both load as true.
                    EnableSendUpdates = XMLHandler.GetValue<bool>(directionRoot.Element(ENABLE_SEND_UPDATES_NAME), bool.TryParse, ENABLE_SEND_UPDATES_DEFAULT);
                    // Loaded values do not pass through the IsValid checks; for example 300 parses
                    // as a ushort and is kept, although it is above the limit of 250.
                    TagPopulationLimit = XMLHandler.GetValue<ushort>(directionRoot.Element(TAG_POPULATION_LIMIT_NAME), ushort.TryParse, TAG_POPULATION_LIMIT_DEFAULT);
                }
            }
        }
    }
}
