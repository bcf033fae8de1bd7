/*
 * Holds the location-mode settings of a reader profile: the constructor fills every property with
 * a default, and the TrySet/IsValid pairs guard later changes. ToXElement writes the settings to
 * XML and GetCommaSeparatedList writes them as a log entry. FromXElement reads them back from a
 * location-settings child under a given root, handing each numeric field's default to
 * XMLHandler.GetValue. Disabled antennas and algorithm-control values are stored as
 * space-separated strings and parsed into lists on load. The per-channel frequency dictionaries
 * must keep the keys the constructor seeds from WAMConfiguration, because both XML methods index
 * them by those channel values.
 */
using ItemTest.source.regulatory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ItemTest
{
    /// <summary>
    /// Clone returns object because of ICloneable, so callers cast the result back to
    /// LocationConfiguration.
    /// </summary>
    public class LocationConfiguration : IReaderModeConfiguration, ICloneable
    {
        // Location AntennaConfiguration XML names residing in file to be loaded
        public const string HEIGHT_NAME = "Height";
        public const string X_LOCATION_NAME = "XLocation";
        public const string Y_LOCATION_NAME = "YLocation";
        public const string ORIENTATION_NAME = "Orientation";

        /// <summary>
        /// These names serve as both the XML element names in ToXElement and FromXElement and the
        /// labels in GetCommaSeparatedList. Renaming one changes the saved format and the log
        /// together, and a file written under the old name would no longer supply that value on
        /// load.
        /// </summary>
        public const string COMPUTE_WINDOW_NAME = "ComputeWindow";
        public const string TAG_AGE_INTERVAL_NAME = "TagAgeInterval";
        public const string UPDATE_INTERVAL_NAME = "UpdateInterval";

        public const string ENABLE_LOCATION_UPDATE_REPORT_NAME = "EnableLocationUpdateReport";
        public const string ENABLE_LOCATION_EXIT_REPORT_NAME = "EnableLocationExitReport";
        public const string ENABLE_LOCATION_ENTRY_REPORT_NAME = "EnableLocationEntryReport";

        public const string DISABLED_ANTENNAS_NAME = "DisabledAntennas";
        public const string LOCATION_ALGORITHM_CONFIG = "LocationAlgorithmConfig";

        /// <summary>
        /// Height bounds are inclusive, so 100 and 1000 pass and 99 and 1001 fail. HEIGHT_MIN is a
        /// short and the height a ushort, but both widen to int for the comparison.
        /// </summary>
        public const ushort HEIGHT_DEFAULT = 400;
        public const short HEIGHT_MIN = 100;
        public const ushort HEIGHT_MAX = 1000;

        public const int X_LOCATION_DEFAULT = 0;
        public const int X_MIN = int.MinValue;
        public const int X_MAX = int.MaxValue;

        public const int Y_LOCATION_DEFAULT = 0;
        public const int Y_MIN = int.MinValue;
        public const int Y_MAX = int.MaxValue;

        public const short ORIENTATION_DEFAULT = 0;
        /// <summary>
        /// Orientation is accepted from -180 through 180 inclusive, so a caller holding 270 must
        /// turn it into -90 before TrySetOrientation will take it.
        /// </summary>
        public const short ORIENTATION_MIN = -180;
        public const short ORIENTATION_MAX = 180;

        /// <summary>
        /// Every default falls inside its own range, so the constructor's direct assignments match
        /// what the TrySet methods would accept.
        /// </summary>
        public const ushort COMPUTE_WINDOW_DEFAULT = 10;
        public const ushort COMPUTE_WINDOW_MIN = 1;
        public const ushort COMPUTE_WINDOW_MAX = ushort.MaxValue;

        public const ushort TAG_AGE_INTERVAL_DEFAULT = 20;
        public const ushort TAG_AGE_INTERVAL_MIN = 1;
        public const ushort TAG_AGE_INTERVAL_MAX = ushort.MaxValue;

        public const ushort UPDATE_INTERVAL_DEFAULT = 5;
        public const ushort UPDATE_INTERVAL_MIN = 0;
        public const ushort UPDATE_INTERVAL_MAX = ushort.MaxValue;

        /// <summary>
        /// ModeIndex is a position in RegulatoryRegion.AllPossibleModes rather than a mode value,
        /// and Session starts at 2.
        /// </summary>
        public const uint LOCATION_MODE_INDEX_DEFAULT = 0;
        public const uint SESSION_DEFAULT = 2;

        public const uint LOCATION_SESSION_MIN = 2;
        public const uint LOCATION_SESSION_MAX = 3;

        public const bool ENABLE_LOCATION_UPDATE_REPORT_DEFAULT = true;
        public const bool ENABLE_LOCATION_EXIT_REPORT_DEFAULT = true;
        public const bool ENABLE_LOCATION_ENTRY_REPORT_DEFAULT = true;
        public const bool ENABLE_FREQUENCY_SELECTION_DEFAULT = false;

        /// <summary>
        /// Disabled antenna numbers must lie between MIN_ANTENNA_NUMBER and the bound passed to
        /// IsValidAntennaSet. FromXElement passes MAX_ANTENNA_NUMBER, so 1 through 52 are allowed.
        /// </summary>
        public const int MIN_ANTENNA_NUMBER = 1;
        public const int MAX_ANTENNA_NUMBER = 52;
        public const int MAX_DISABLED_ANTENNAS = 24;


        /// <summary>
        /// Maps each channel value from the matching WAMConfiguration channel array to whether that
        /// channel is enabled. The setter is public, but a replacement dictionary must still hold
        /// those channel keys, or the reads in ToXElement throw KeyNotFoundException.
        /// </summary>
        public Dictionary<int, bool> ETSIFrequenciesEnabled { get; set; }
        public Dictionary<int, bool> JapanFrequenciesEnabled { get; set; }
        public Dictionary<int, bool> EU2FrequenciesEnabled { get; set; }

        /// <summary>
        /// Every property gets a value here, so FromXElement can leave all of them untouched when
        /// the XML has no location-settings element.
        /// </summary>
        public LocationConfiguration() : base()
        {
            Height = HEIGHT_DEFAULT;
            XLocation = X_LOCATION_DEFAULT;
            YLocation = Y_LOCATION_DEFAULT;
            Orientation = ORIENTATION_DEFAULT;

            ComputeWindow = COMPUTE_WINDOW_DEFAULT;
            TagAgeInterval = TAG_AGE_INTERVAL_DEFAULT;
            UpdateInterval = UPDATE_INTERVAL_DEFAULT;

            ModeIndex = LOCATION_MODE_INDEX_DEFAULT;
            Session = SESSION_DEFAULT;

            // Filter, mask length, bit pointer and power defaults come from ProfileConfiguration.
            // FromXElement uses the same constants as fallbacks for the bit pointer, mask length
            // and power.
            Filter = ProfileConfiguration.FILTER_DEFAULT;
            MaskLength = ProfileConfiguration.MASKLENGTH_DEFAULT;
            // The memory bank is kept as the Octane SDK enum member's name string. ToXElement
            // writes it as text and FromXElement reads it back as a string.
            MemoryBank = Impinj.OctaneSdk.MemoryBank.Epc.ToString();
            BitPointer = ProfileConfiguration.BITPOINTER_DEFAULT;
            Power = ProfileConfiguration.POWER_DEFAULT;

            // Both lists start empty, so GetCommaSeparatedList and ToXElement have lists to join
            // before any XML has been loaded.
            DisabledAntennas = new List<ushort>();
            LocationAlgorithmControl = new List<uint>();

            EnableLocationUpdateReport = ENABLE_LOCATION_UPDATE_REPORT_DEFAULT;
            EnableLocationExitReport = ENABLE_LOCATION_EXIT_REPORT_DEFAULT;
            EnableLocationEntryReport = ENABLE_LOCATION_ENTRY_REPORT_DEFAULT;
            SelectedETSIFrequencyEnabled = ENABLE_FREQUENCY_SELECTION_DEFAULT;
            SelectedJapanFrequencyEnabled = ENABLE_FREQUENCY_SELECTION_DEFAULT;
            SelectedEU2FrequencyEnabled = ENABLE_FREQUENCY_SELECTION_DEFAULT;

            ETSIFrequenciesEnabled = new Dictionary<int, bool>();
            JapanFrequenciesEnabled = new Dictionary<int, bool>();
            EU2FrequenciesEnabled = new Dictionary<int, bool>();
            // Each channel starts disabled. Dictionary.Add throws ArgumentException on a repeated
            // key, so each WAMConfiguration channel array must hold distinct values.
            foreach (int frequencyChannel in WAMConfiguration.ETSI_FREQUENCY_CHANNELS)
            {
                ETSIFrequenciesEnabled.Add(frequencyChannel, false);
            }
            foreach (int frequencyChannel in WAMConfiguration.JAPAN_FREQUENCY_CHANNELS)
            {
                JapanFrequenciesEnabled.Add(frequencyChannel, false);
            }
            foreach (int frequencyChannel in WAMConfiguration.EU2_FREQUENCY_CHANNELS)
            {
                EU2FrequenciesEnabled.Add(frequencyChannel, false);
            }
        }

        public ushort Height { get; private set; }
        /// <summary>
        /// Each TrySet method follows the same pattern: it checks the value with the matching
        /// IsValid method, assigns only on success and returns the check result. A rejected value
        /// therefore leaves the previous one in place; for example, TrySetHeight(50) returns false
        /// and a fresh instance keeps 400.
        /// </summary>
        public bool TrySetHeight(ushort height)
        {
            bool isValidHeight = IsValidHeight(height);
            if (isValidHeight)
            {
                Height = height;
            }
            return isValidHeight;
        }
        public bool IsValidHeight(ushort height)
        {
            return (height >= HEIGHT_MIN) && (height <= HEIGHT_MAX);
        }

        public int XLocation { get; private set; }
        public bool TrySetXLocation(int xLocation)
        {
            bool isValidXLocation = IsValidXLocation(xLocation);
            if (isValidXLocation)
            {
                XLocation = xLocation;
            }
            return isValidXLocation;
        }
        /// <summary>
        /// Any int is accepted, so TrySetXLocation always assigns and returns true. YLocation
        /// behaves the same way.
        /// </summary>
        public bool IsValidXLocation(int xLocation)
        {
            return true;
        }

        public int YLocation { get; private set; }
        public bool TrySetYLocation(int yLocation)
        {
            bool isValidYLocation = IsValidYLocation(yLocation);
            if (isValidYLocation)
            {
                YLocation = yLocation;
            }
            return isValidYLocation;
        }
        public bool IsValidYLocation(int yLocation)
        {
            return true;
        }

        public int Orientation { get; private set; }
        public bool TrySetOrientation(int orientation)
        {
            bool isValidOrientation = IsValidOrientation(orientation);
            if (isValidOrientation)
            {
                Orientation = orientation;
            }
            return isValidOrientation;
        }
        public bool IsValidOrientation(int orientation)
        {
            return (orientation >= ORIENTATION_MIN) && (orientation <= ORIENTATION_MAX);
        }

        public ushort ComputeWindow { get; private set; }
        public bool TrySetComputeWindow(ushort computeWindow)
        {
            bool isValidComputeWindow = IsValidComputeWindow(computeWindow);
            if (isValidComputeWindow)
            {
                ComputeWindow = computeWindow;
            }
            return isValidComputeWindow;
        }
        /// <summary>
        /// Only 0 is rejected, because every ushort is at most ushort.MaxValue.
        /// TrySetComputeWindow(0) returns false and keeps the current window.
        /// </summary>
        public bool IsValidComputeWindow(ushort computeWindow)
        {
            return (computeWindow >= COMPUTE_WINDOW_MIN) && (computeWindow <= COMPUTE_WINDOW_MAX);
        }

        public ushort TagAgeInterval { get; private set; }
        public bool TrySetTagAgeInterval(ushort tagAgeInterval)
        {
            bool isValidTagAgeInterval = IsValidTagAgeInterval(tagAgeInterval);
            if (isValidTagAgeInterval)
            {
                TagAgeInterval = tagAgeInterval;
            }
            return isValidTagAgeInterval;
        }
        /// <summary>
        /// As with the compute window, 0 is the only ushort this rejects.
        /// </summary>
        public bool IsValidTagAgeInterval(ushort tagAgeInterval)
        {
            return (tagAgeInterval >= TAG_AGE_INTERVAL_MIN) && (tagAgeInterval <= TAG_AGE_INTERVAL_MAX);
        }

        public ushort UpdateInterval { get; private set; }
        public bool TrySetUpdateInterval(ushort updateInterval)
        {
            bool isValidUpdateInterval = IsValidUpdateInterval(updateInterval);
            if (isValidUpdateInterval)
            {
                UpdateInterval = updateInterval;
            }
            return isValidUpdateInterval;
        }
        /// <summary>
        /// With a minimum of 0 and a maximum of ushort.MaxValue, every ushort passes, so
        /// TrySetUpdateInterval always assigns and returns true.
        /// </summary>
        public bool IsValidUpdateInterval(ushort updateInterval)
        {
            return (updateInterval >= UPDATE_INTERVAL_MIN) && (updateInterval <= UPDATE_INTERVAL_MAX);
        }

        /// <summary>
        /// GetCommaSeparatedList uses this as an index into RegulatoryRegion.AllPossibleModes,
        /// while ToXElement writes the raw index.
        /// </summary>
        public uint ModeIndex { get; set; }

        public uint Session { get; set; }

        public string Filter { get; set; }
        public string MemoryBank { get; set; }
        public uint BitPointer { get; set; }
        public uint MaskLength { get; set; }
        /// <summary>
        /// Power is a power index rather than a dB figure. The setter accepts 0, but FromXElement
        /// raises a loaded 0 to 1, so after a load it is at least 1.
        /// </summary>
        public uint Power { get; set; }

        // Additional location profile settings
        public List<ushort> DisabledAntennas { get; set; }

        public bool EnableLocationUpdateReport { get; set; }
        public bool EnableLocationExitReport { get; set; }
        public bool EnableLocationEntryReport { get; set; }
        public bool SelectedETSIFrequencyEnabled { get; set; }
        public bool SelectedJapanFrequencyEnabled { get; set; }
        public bool SelectedEU2FrequencyEnabled { get; set; }
        /// <summary>
        /// Holds the unsigned values parsed from the space-separated algorithm config string, in
        /// the order they were read.
        /// </summary>
        public List<uint> LocationAlgorithmControl { get; set; }

        /// <summary>
        /// The constructor runs first and builds fresh dictionaries and lists, then the initializer
        /// overwrites them with this instance's references. The clone therefore shares the three
        /// frequency dictionaries, DisabledAntennas and LocationAlgorithmControl with its source.
        /// Changing an entry through one shows in the other, and FromXElement's dictionary writes
        /// on the clone also change the source. FromXElement's reassignment of the two lists
        /// affects only the instance loaded. The private setters are reachable because the
        /// initializer runs inside the class.
        /// </summary>
        public object Clone()
        {
            return new LocationConfiguration()
            {
                EnableLocationEntryReport = this.EnableLocationEntryReport,
                EnableLocationExitReport = this.EnableLocationExitReport,
                EnableLocationUpdateReport = this.EnableLocationUpdateReport,
                Filter = this.Filter,
                MemoryBank = this.MemoryBank,
                MaskLength = this.MaskLength,
                BitPointer = this.BitPointer,
                Power = this.Power,
                Height = this.Height,
                ModeIndex = this.ModeIndex,
                ComputeWindow = this.ComputeWindow,
                Orientation = this.Orientation,
                UpdateInterval = this.UpdateInterval,
                Session = this.Session,
                TagAgeInterval = this.TagAgeInterval,
                XLocation = this.XLocation,
                YLocation = this.YLocation,
                SelectedETSIFrequencyEnabled = this.SelectedETSIFrequencyEnabled,
                SelectedJapanFrequencyEnabled = this.SelectedJapanFrequencyEnabled,
                SelectedEU2FrequencyEnabled = this.SelectedEU2FrequencyEnabled,
                ETSIFrequenciesEnabled = this.ETSIFrequenciesEnabled,
                JapanFrequenciesEnabled = this.JapanFrequenciesEnabled,
                EU2FrequenciesEnabled = this.EU2FrequenciesEnabled,
                DisabledAntennas = this.DisabledAntennas,
                LocationAlgorithmControl = this.LocationAlgorithmControl
            };
        }

        /// <summary>
        /// Builds the log entry by appending one name/value pair per setting through
        /// ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT. The per-channel frequency flags and the
        /// three frequency selections are not part of it.
        /// </summary>
        public string GetCommaSeparatedList(double? marginTestCurrentPower = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ENABLE_LOCATION_ENTRY_REPORT_NAME, EnableLocationEntryReport);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ENABLE_LOCATION_EXIT_REPORT_NAME, EnableLocationExitReport);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ENABLE_LOCATION_UPDATE_REPORT_NAME, EnableLocationUpdateReport);
            // The filter-related fields are logged only when a filter is set. With a null or empty
            // Filter, the memory bank, mask length and bit pointer are left out of the entry.
            if (!string.IsNullOrEmpty(Filter))
            {
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.FILTER_NAME, Filter);
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.MEMORY_BANK_NAME, MemoryBank);
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.MASK_LENGTH_NAME, MaskLength);
                sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.BIT_POINTER_NAME, BitPointer);
            }

            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, HEIGHT_NAME, Height);
            // The mode is looked up by ModeIndex, so the log shows the mode itself rather than its
            // index.
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.MODE_NAME, RegulatoryRegion.AllPossibleModes[ModeIndex]);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, COMPUTE_WINDOW_NAME, ComputeWindow);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ORIENTATION_NAME, Orientation);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, UPDATE_INTERVAL_NAME, UpdateInterval);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.SESSION_NAME, Session);
            // Only the log gets the dB figure from ReaderUtilities.PowerIndexTodB. The XML keeps
            // the raw index so FromXElement can read it back as a uint.
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, ProfileConfiguration.POWER_NAME, ReaderUtilities.PowerIndexTodB(Power));
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, TAG_AGE_INTERVAL_NAME, TagAgeInterval);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, X_LOCATION_NAME, XLocation);
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, Y_LOCATION_NAME, YLocation);
            // Both lists are joined with single spaces, the form that IsValidAntennaSet and
            // FromLocationAlgorithmConfigString parse on load.
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, DISABLED_ANTENNAS_NAME, ProfileConfiguration.GetSeparatedListString(' ', DisabledAntennas));
            sb.AppendFormat(ProfileConfiguration.LOG_FILE_PROPERTY_FORMAT, LOCATION_ALGORITHM_CONFIG, ProfileConfiguration.GetSeparatedListString(' ', LocationAlgorithmControl));

            return sb.ToString();
        }

        /// <summary>
        /// Builds one element named ProfileConfiguration.LOCATION_SETTINGS_NAME whose children use
        /// the names FromXElement looks up, so the result loads back only after being placed under
        /// a parent element. Frequency flags are written by position: the first four ETSI and Japan
        /// entries and the first three EU2 entries. Each is looked up by the WAMConfiguration
        /// channel value at that position.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement(ProfileConfiguration.LOCATION_SETTINGS_NAME,
                                          XMLHandler.GetNewXElement(HEIGHT_NAME, Height),
                                          XMLHandler.GetNewXElement(X_LOCATION_NAME, XLocation),
                                          XMLHandler.GetNewXElement(Y_LOCATION_NAME, YLocation),
                                          XMLHandler.GetNewXElement(ORIENTATION_NAME, Orientation),
                                          XMLHandler.GetNewXElement(COMPUTE_WINDOW_NAME, ComputeWindow),
                                          XMLHandler.GetNewXElement(TAG_AGE_INTERVAL_NAME, TagAgeInterval),
                                          XMLHandler.GetNewXElement(UPDATE_INTERVAL_NAME, UpdateInterval),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.MODE_INDEX_NAME, ModeIndex),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.SESSION_NAME, Session),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.POWER_INDEX_NAME, Power),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.FILTER_NAME, Filter),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.MEMORY_BANK_NAME, MemoryBank),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.MASK_LENGTH_NAME, MaskLength),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.BIT_POINTER_NAME, BitPointer),
                                          XMLHandler.GetNewXElement(ENABLE_LOCATION_UPDATE_REPORT_NAME, EnableLocationUpdateReport),
                                          XMLHandler.GetNewXElement(ENABLE_LOCATION_EXIT_REPORT_NAME, EnableLocationExitReport),
                                          XMLHandler.GetNewXElement(ENABLE_LOCATION_ENTRY_REPORT_NAME, EnableLocationEntryReport),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.SELECTED_ETSI_FREQUENCY_NAME, SelectedETSIFrequencyEnabled),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.SELECTED_JAPAN_FREQUENCY_NAME, SelectedJapanFrequencyEnabled),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.SELECTED_EU2_FREQUENCY_NAME, SelectedEU2FrequencyEnabled),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[0], ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[0]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[1], ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[1]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[2], ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[2]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[3], ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[3]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[0], JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[0]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[1], JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[1]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[2], JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[2]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[3], JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[3]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[0], EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[0]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[1], EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[1]]),
                                          XMLHandler.GetNewXElement(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[2], EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[2]]),
                                          XMLHandler.GetNewXElement(DISABLED_ANTENNAS_NAME, ProfileConfiguration.GetSeparatedListString(' ', DisabledAntennas)),
                                          XMLHandler.GetNewXElement(LOCATION_ALGORITHM_CONFIG, ProfileConfiguration.GetSeparatedListString(' ', LocationAlgorithmControl))
            );
        }

        /// <summary>
        /// Expects the parent of the location-settings element. Passing ToXElement's result
        /// directly finds no child of that name and changes nothing, as does a null root.
        /// </summary>
        public void FromXElement(XElement root)
        {
            if (root != null)
            {
                XElement locationRoot = root.Element(ProfileConfiguration.LOCATION_SETTINGS_NAME);
                if (locationRoot != null)
                {
                    // Parsed numbers are assigned straight to the properties, without calling
                    // IsValidHeight or the other IsValid methods, so the TrySet range rules do not
                    // run on this path.
                    Height = XMLHandler.GetValue<ushort>(locationRoot.Element(HEIGHT_NAME), ushort.TryParse, HEIGHT_DEFAULT);
                    XLocation = XMLHandler.GetValue<int>(locationRoot.Element(X_LOCATION_NAME), int.TryParse, X_LOCATION_DEFAULT);
                    YLocation = XMLHandler.GetValue<int>(locationRoot.Element(Y_LOCATION_NAME), int.TryParse, Y_LOCATION_DEFAULT);
                    // Orientation is parsed as an int, and its short default widens to int for the
                    // default argument.
                    Orientation = XMLHandler.GetValue<int>(locationRoot.Element(ORIENTATION_NAME), int.TryParse, ORIENTATION_DEFAULT);
                    ComputeWindow = XMLHandler.GetValue<ushort>(locationRoot.Element(COMPUTE_WINDOW_NAME), ushort.TryParse, COMPUTE_WINDOW_DEFAULT);
                    TagAgeInterval = XMLHandler.GetValue<ushort>(locationRoot.Element(TAG_AGE_INTERVAL_NAME), ushort.TryParse, TAG_AGE_INTERVAL_DEFAULT);
                    UpdateInterval = XMLHandler.GetValue<ushort>(locationRoot.Element(UPDATE_INTERVAL_NAME), ushort.TryParse, UPDATE_INTERVAL_DEFAULT);
                    ModeIndex = XMLHandler.GetValue<uint>(locationRoot.Element(ProfileConfiguration.MODE_INDEX_NAME), uint.TryParse, LOCATION_MODE_INDEX_DEFAULT);
                    Session = XMLHandler.GetValue<uint>(locationRoot.Element(ProfileConfiguration.SESSION_NAME), uint.TryParse, SESSION_DEFAULT);
                    // A missing or unparsable power index falls back to
                    // ProfileConfiguration.POWER_DEFAULT, which the constructor uses too.
                    Power = XMLHandler.GetValue<uint>(locationRoot.Element(ProfileConfiguration.POWER_INDEX_NAME), uint.TryParse, ProfileConfiguration.POWER_DEFAULT);
                    // For example, a stored index of 0 becomes 1 and 15 stays 15. The clamp runs
                    // after the fallback, so it would also lift a default of 0.
                    Power = Math.Max(1u, Power); // 0% Power is always bad, so minimum power must be 1%
                    // Filter and MemoryBank are read without a default argument. With a null or
                    // empty Filter, GetCommaSeparatedList leaves the filter-related fields out of
                    // the log.
                    Filter = XMLHandler.GetValue<string>(locationRoot.Element(ProfileConfiguration.FILTER_NAME));
                    BitPointer = XMLHandler.GetValue<uint>(locationRoot.Element(ProfileConfiguration.BIT_POINTER_NAME), uint.TryParse, ProfileConfiguration.BITPOINTER_DEFAULT);
                    MaskLength = XMLHandler.GetValue<uint>(locationRoot.Element(ProfileConfiguration.MASK_LENGTH_NAME), uint.TryParse, ProfileConfiguration.MASKLENGTH_DEFAULT);
                    MemoryBank = XMLHandler.GetValue<string>(locationRoot.Element(ProfileConfiguration.MEMORY_BANK_NAME));
                    // The frequency selections, channel flags and report flags get no default
                    // argument. The value for an absent element comes from XMLHandler.GetValue,
                    // not from the ENABLE_..._DEFAULT constants.
                    SelectedETSIFrequencyEnabled = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.SELECTED_ETSI_FREQUENCY_NAME), bool.TryParse);
                    SelectedJapanFrequencyEnabled = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.SELECTED_JAPAN_FREQUENCY_NAME), bool.TryParse);
                    SelectedEU2FrequencyEnabled = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.SELECTED_EU2_FREQUENCY_NAME), bool.TryParse);
                    // The indexer replaces the entry for that channel, or adds it if the key is
                    // missing, so loading never throws on an unseeded channel.
                    ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[0]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[0]), bool.TryParse);
                    ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[1]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[1]), bool.TryParse);
                    ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[2]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[2]), bool.TryParse);
                    ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[3]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[3]), bool.TryParse);
                    JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[0]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[0]), bool.TryParse);
                    JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[1]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[1]), bool.TryParse);
                    JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[2]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[2]), bool.TryParse);
                    JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[3]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[3]), bool.TryParse);
                    EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[0]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[0]), bool.TryParse);
                    EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[1]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[1]), bool.TryParse);
                    EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[2]] = XMLHandler.GetValue<bool>(locationRoot.Element(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[2]), bool.TryParse);
                    EnableLocationUpdateReport = XMLHandler.GetValue<bool>(locationRoot.Element(ENABLE_LOCATION_UPDATE_REPORT_NAME), bool.TryParse);
                    EnableLocationExitReport = XMLHandler.GetValue<bool>(locationRoot.Element(ENABLE_LOCATION_EXIT_REPORT_NAME), bool.TryParse);
                    EnableLocationEntryReport = XMLHandler.GetValue<bool>(locationRoot.Element(ENABLE_LOCATION_ENTRY_REPORT_NAME), bool.TryParse);
                    // An invalid or empty string clears DisabledAntennas rather than keeping the
                    // old list, and the false result is not checked here.
                    TrySetDisabledAntennas(XMLHandler.GetValue<string>(locationRoot.Element(DISABLED_ANTENNAS_NAME)), MAX_ANTENNA_NUMBER);
                    // This runs last, so a non-numeric token throws only after every other
                    // property, including DisabledAntennas, has already been replaced.
                    TrySetLocationAlgorithmConfiguration(XMLHandler.GetValue<string>(locationRoot.Element(LOCATION_ALGORITHM_CONFIG)));
                }
            }
        }

        /// <summary>
        /// Null is treated as empty, which parses to an empty list. The method returns true
        /// whenever FromLocationAlgorithmConfigString returns, since that method either succeeds or
        /// throws.
        /// </summary>
        private bool TrySetLocationAlgorithmConfiguration(string locAlgoConfig)
        {
            locAlgoConfig = locAlgoConfig ?? string.Empty;
            LocationAlgorithmControl = FromLocationAlgorithmConfigString(locAlgoConfig);
            return true;
        }
        /// <summary>
        /// The list is replaced with an empty one before the validity result is used, so a rejected
        /// string never leaves the old list. For example, "3 7 12" gives [3, 7, 12] and returns
        /// true, while "3 7 99" with a bound of 52 gives an empty list and returns false.
        /// </summary>
        private bool TrySetDisabledAntennas(string antennas, int max_antenna)
        {
            antennas = antennas ?? string.Empty;
            bool isValid = IsValidAntennaSet(antennas, max_antenna);
            DisabledAntennas = new List<ushort>();

            if (isValid)
            {
                DisabledAntennas = FromDisabledAntennaString(antennas);
            }
            return isValid;
        }
        /// <summary>
        /// The whole string is rejected on the first bad token: an empty string, a non-int, a
        /// number below MIN_ANTENNA_NUMBER or above max_antenna, or a repeat. Split(' ') keeps
        /// empty entries, so "3  7" or a trailing space yields an empty token that fails
        /// int.TryParse. The HashSet catches repeats, so "4 4" fails on the second 4.
        /// </summary>
        private bool IsValidAntennaSet(string antennas, int max_antenna)
        {
            bool isValid = !string.IsNullOrEmpty(antennas);
            HashSet<int> uniqueAntennaNumbers = new HashSet<int>();
            if (isValid)
            {
                string[] antennaParts = antennas.Split(' ');

                // Test for a valid list of numbers
                foreach (string antenna in antennaParts)
                {
                    int antennaInt = 0;
                    if (!int.TryParse(antenna, out antennaInt) || antennaInt < MIN_ANTENNA_NUMBER || antennaInt > max_antenna || uniqueAntennaNumbers.Contains(antennaInt))
                    {
                        isValid = false;
                        break;
                    }
                    // Antenna number is valid and unique
                    uniqueAntennaNumbers.Add(antennaInt);
                }
            }
            return isValid;
        }

        private List<ushort> FromDisabledAntennaString(string stringRep)
        {
            List<ushort> antennaNumbers = new List<ushort>();

            // RemoveEmptyEntries drops blanks, though strings reaching here have passed
            // IsValidAntennaSet. Every token is then an int between 1 and the bound, which
            // ushort.Parse accepts while the bound stays at or below 65535.
            string[] parts = stringRep.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 0)
            {
                antennaNumbers.AddRange(parts.Select(part => ushort.Parse(part)));
            }

            return antennaNumbers;
        }

        /// <summary>
        /// No validation runs before parsing. Empty entries are dropped, so "1  20 3" gives [1, 20,
        /// 3] and an empty string gives an empty list. A token such as "x" or "-1" makes uint.Parse
        /// throw FormatException or OverflowException out to the caller.
        /// </summary>
        private List<uint> FromLocationAlgorithmConfigString(string stringRep)
        {
            List<uint> locAlgoConfig = new List<uint>();

            string[] parts = stringRep.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 0)
            {
                locAlgoConfig.AddRange(parts.Select(part => uint.Parse(part)));
            }

            return locAlgoConfig;
        }
    }
}
