/*
 * Holds one set of reader inventory settings: antennas, mode, session, population, transmit power,
 * receive sensitivity, regional channel choices, reduced-power frequencies and a tag filter.
 * Callers change the guarded values through TrySet methods, which check a rule and keep the old
 * value on failure. The settings leave the object in three ways: GetCommaSeparatedList builds a
 * one-line summary, ToXElement saves everything to XML, and FromXElement loads it back in place
 * through small text encoders and parsers for the list-valued settings. FromXElement reads
 * ReaderType and AntennaHubEnabled before it checks the antenna IDs. Clone copies values but
 * shares every collection with its source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Impinj.OctaneSdk;
using Org.LLRP.LTK.LLRPV1.Impinj;
using ItemTest.source.regulatory;
using ItemTest.source.settings;
using ItemTest.source.viewmodel;

namespace ItemTest
{
    /// <summary>
    /// Properties with private setters change only through the TrySet methods, the constructor,
    /// Clone or FromXElement. Of these, Clone and FromXElement write several of them directly,
    /// without the TrySet checks.
    /// </summary>
    public class WAMConfiguration : IReaderModeConfiguration, ICloneable
    {
        /// <summary>
        /// Element names used by both ToXElement and FromXElement, and as labels in
        /// GetCommaSeparatedList. Renaming one breaks loading of files saved under the old name.
        /// </summary>
        public const string ANTENNA_IDS_NAME = "AntennaIDs";
        public const string POPULATION_NAME = "Population";
        /// <summary>
        /// Start of the generated reduced-power list. Fifty steps of 0.5 MHz from here end at
        /// 902.75 + 49 × 0.5 = 927.25, which is the value of MAX_FCC_FREQUENCY.
        /// </summary>
        private const double MIN_FCC_FREQUENCY = 902.75;
        private const double MAX_FCC_FREQUENCY = 927.25;

        /// <summary>
        /// Highest antenna ID for each reader model. MIN_ANTENNA is the lowest ID that
        /// IsValidAntennaSet accepts.
        /// </summary>
        public const uint XARRAY_MAX_ANTENNA = 52;
        public const uint XSPAN_MAX_ANTENNA = 13;
        public const uint SPEEDWAYR_2_MAX_ANTENNA = 2;
        public const uint SPEEDWAYR_4_MAX_ANTENNA = 4;
        public const uint XPORTAL_MAX_ANTENNA = 4;
        public const uint UNKNOWN_MAX_ANTENNA = 1;
        public const uint MIN_ANTENNA = 1;

        public const string ANTENNA_IDS_DEFAULT = "1";
        /// <summary>
        /// Also the fallback that FromXElement uses when the stored mode cannot be parsed. The
        /// constructor assigns it directly, without IsValidModeIndex.
        /// </summary>
        public const uint MODE_INDEX_DEFAULT = 1000;
        public const ushort SESSION_DEFAULT = 0;
        public const ushort POPULATION_DEFAULT = 32;
        public const ushort POPULATION_MIN = 0;
        /// <summary>
        /// UInt16.MaxValue is 65535, the top of the ushort range. Together with POPULATION_MIN of
        /// 0, this covers every value a ushort Population can hold.
        /// </summary>
        public const UInt32 POPULATION_MAX = UInt16.MaxValue;
        /// <summary>
        /// The constructor assigns this directly, without IsValidInventoryMode. TrySetInventoryMode
        /// accepts it again only if ProfileConfiguration lists it.
        /// </summary>
        public const string INVENTORY_DEFAULT = "Single_Target";

        /// <summary>
        /// TrySetPower accepts indexes from POWER_MIN_INDEX up to a caller-supplied maximum.
        /// POWER_MIN_DBM is instead the lower bound, in dBm, for each antenna in
        /// TrySetIndividualAntennaPowers.
        /// </summary>
        public const uint POWER_MIN_INDEX = 1;
        public const double POWER_MIN_DBM = 10;
        public const uint BRICK_POWER_MAX_INDEX = 93;
        /// <summary>
        /// Starting Power index, and the fallback FromXElement uses when the stored index cannot be
        /// parsed.
        /// </summary>
        public const uint DEFAULT_POWER_MAX_INDEX = 81;
        public const double DEFAULT_POWER_MAX_DBM = 30;

        /// <summary>
        /// Millisecond defaults used only by the constructor. FromXElement does not pass them as
        /// fallbacks.
        /// </summary>
        public const UInt16 EMPTY_FIELD_TIMEOUT_DEFAULT = 2000;
        public const UInt16 FIELD_PING_INTERVAL_DEFAULT = 250;

        /// <summary>
        /// Channel numbers used as dictionary keys. ToXElement and FromXElement reach these arrays
        /// by fixed positions, so adding or removing a channel also means changing those methods.
        /// </summary>
        public static readonly int[] ETSI_FREQUENCY_CHANNELS = { 4, 7, 10, 13 };
        public static readonly int[] JAPAN_FREQUENCY_CHANNELS = { 6, 12, 18, 24 };
        public static readonly int[] EU2_FREQUENCY_CHANNELS = { 1, 2, 3 };
        
        /// <summary>
        /// Builds a fresh set of collections for each instance. Clone later replaces them with the
        /// source's collections. ReaderType is not assigned, so it keeps its enum default until a
        /// caller sets it.
        /// </summary>
        public WAMConfiguration()
        {
            AntennaIDs = ANTENNA_IDS_DEFAULT;
            ModeIndex = MODE_INDEX_DEFAULT;
            Session = SESSION_DEFAULT;
            Population = POPULATION_DEFAULT;
            InventoryMode = INVENTORY_DEFAULT;
            Power = DEFAULT_POWER_MAX_INDEX;
            TxPowerConfigType = TxPowerConfigurationType.Universal;
            IndividualTxPowers = new List<IndividualAntennaConfiguration>();
            ReducedPowerFrequencies = new List<ReducedPowerConfiguration>();
            Filter = ProfileConfiguration.FILTER_DEFAULT;
            MaskLength = ProfileConfiguration.MASKLENGTH_DEFAULT;
            MemoryBank = Impinj.OctaneSdk.MemoryBank.Epc.ToString();
            BitPointer = ProfileConfiguration.BITPOINTER_DEFAULT;
            FastIDEnabled = false;
            AntennaHubEnabled = false;
            MaxSensitivity = true;
            RxSensitivity = ReaderConfiguration.READER_MAX_SENSITIVITY;
            LowDutyCycleEnabled = false;
            EmptyFieldTimeoutMs = EMPTY_FIELD_TIMEOUT_DEFAULT;
            FieldPingIntervalMs = FIELD_PING_INTERVAL_DEFAULT;
            SelectedETSIFrequencyEnabled = false;
            SelectedJapanFrequencyEnabled = false;
            SelectedEU2FrequencyEnabled = false;
            ETSIFrequenciesEnabled = new Dictionary<int, bool>();
            JapanFrequenciesEnabled = new Dictionary<int, bool>();
            EU2FrequenciesEnabled = new Dictionary<int, bool>();
            // Every listed channel gets a key here. ToXElement and FromXElement index these
            // dictionaries directly and would throw on a missing key.
            foreach (var etsi_channel in ETSI_FREQUENCY_CHANNELS)
            {
                ETSIFrequenciesEnabled.Add(etsi_channel, false);
            }

            foreach (var japan_channel in JAPAN_FREQUENCY_CHANNELS)
            {
                JapanFrequenciesEnabled.Add(japan_channel, false);
            }

            foreach (var eu2_channel in EU2_FREQUENCY_CHANNELS)
            {
                EU2FrequenciesEnabled.Add(eu2_channel, false);
            }
            
            //generate the reduced power frequency array 
            double currentFrequency = MIN_FCC_FREQUENCY;
            // Produces channels 1 to 50: i=1 gives 902.75, i=2 gives 903.25, and i=50 gives
            // 927.25, all unselected. The repeated addition of 0.5 to a quarter-MHz value is exact
            // in binary floating point, so no rounding drift builds up.
            for (uint i = 1; i <= 50; i++)
            {
                ReducedPowerFrequencies.Add(new ReducedPowerConfiguration(i, currentFrequency, false));
                currentFrequency += 0.5;
            }
            // Starts empty. ToXElement then writes an empty string, and FromXElement leaves the
            // map unchanged when it reads an empty string back.
            TransmitFrequencies = new Dictionary<uint, double>();

            
        }


        /// <summary>
        /// Stored exactly as accepted, so "1,,3" or "1, 2" keep their empty tokens and spaces.
        /// </summary>
        public string AntennaIDs { get; private set; }

        /// <summary>
        /// On failure AntennaIDs keeps its previous value. Null is treated as empty and rejected.
        /// </summary>
        public bool TrySetAntennaIDs(string antennas, uint maxAntenna)
        {
            antennas = antennas ?? string.Empty;
            // The explicit emptiness test is needed because IsValidAntennaSet returns true for an
            // empty string.
            var success = !string.IsNullOrEmpty(antennas) && IsValidAntennaSet(antennas, maxAntenna);
            if (success)
                AntennaIDs = antennas;

            return success;
        }


        /// <summary>
        /// Accepts comma-separated IDs from MIN_ANTENNA to maxAntenna with no repeats. Empty tokens
        /// are skipped, so "1,,3" passes. An empty or null string returns true here, and only
        /// TrySetAntennaIDs rejects it.
        /// </summary>
        public static bool IsValidAntennaSet(string antennas, uint maxAntenna)
        {
            bool success = true;

            var ids = new HashSet<int>();
            if (!string.IsNullOrEmpty(antennas))
            {
                // For example, with maxAntenna 4, "2,5" fails on 5 and "4,1" passes. Order is not
                // checked.
                var tokens = antennas.Split(',');
                foreach (var t in tokens)
                {
                    // A trailing comma, as in "1,2,", yields an empty last token that is skipped,
                    // so the set passes. int.TryParse allows surrounding white space, so "1, 2"
                    // also passes.
                    if (!string.IsNullOrEmpty(t))
                    {
                        int id;
                        // A duplicate ID fails the whole set. For example, "1,2,1" is invalid.
                        if (int.TryParse(t, out id) && id >= MIN_ANTENNA && id <= maxAntenna && !ids.Contains(id))
                        {
                            ids.Add(id);
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }

                // A string made only of commas, such as ",,", has several tokens but no IDs, and
                // is rejected.
                if (tokens.Length > 1 && ids.Count == 0)
                    success = false;
            }

            return success;
        }


        public bool AntennaHubEnabled { get; set; }


        /// <summary>
        /// Read by FromXElement through ReaderUtilities.GetMaxAntenna to get the base antenna
        /// limit.
        /// </summary>
        public ReaderModel ReaderType { get; set; }


        /// <summary>
        /// Changed through TrySetModeIndex, but FromXElement and the constructor write it directly
        /// without the region check.
        /// </summary>
        public uint ModeIndex { get; private set; }

        /// <summary>
        /// Without a region, the mode is checked against the FCC Part 15.247 mode table.
        /// </summary>
        public bool TrySetModeIndex(uint mode)
        {
            // Without a region argument, the FCC table is used, so a mode valid only in another
            // region is rejected here.
            return TrySetModeIndex(mode, RegulatoryRegionFactory.get(ENUM_ImpinjRegulatoryRegion.FCC_Part_15_247));
        }

        public bool TrySetModeIndex(uint mode, ItemTest.source.regulatory.IRegulatoryRegion readerRegionInfo)
        {
            var success = IsValidModeIndex(mode, readerRegionInfo);
            if (success)
                ModeIndex = mode;
            return success;
        }

        public bool IsValidModeIndex(uint mode)
        {
            return IsValidModeIndex(mode, RegulatoryRegionFactory.get(ENUM_ImpinjRegulatoryRegion.FCC_Part_15_247));
        }

        public bool IsValidModeIndex(uint mode, ItemTest.source.regulatory.IRegulatoryRegion readerRegionInfo)
        {
            // Only the presence of the key in the region's Modes table matters. The same index can
            // pass for one region and fail for another.
            return readerRegionInfo.Modes.ContainsKey(mode);
        }

        public ushort Session { get; private set; }

        public bool TrySetSession(ushort session)
        {
            var success = IsValidSession(session);
            if (success)
                Session = session;
            return success;
        }

        /// <summary>
        /// TrySetSession passes a ushort, which widens to uint. Because the type is unsigned, the
        /// only real bound is the inclusive upper limit SESSION_MAX.
        /// </summary>
        public bool IsValidSession(uint session)
        {
            return session <= ProfileConfiguration.SESSION_MAX;
        }

        public ushort Population { get; private set; }


        /// <summary>
        /// IsValidPopulation accepts every value, so this always assigns and returns true.
        /// </summary>
        public bool TrySetPopulation(ushort population)
        {
            var success = IsValidPopulation(population);
            if (success)
                Population = population;
            return success;
        }

        /// <summary>
        /// Every ushort value is accepted, so TrySetPopulation never fails.
        /// </summary>
        public bool IsValidPopulation(ushort population)
        {
            return true;
        }

        public string InventoryMode { get; private set; }

        public bool TrySetInventoryMode(string inventory)
        {
            // Null becomes the empty string before the check, which then fails unless
            // ProfileConfiguration.ACTUAL_TARGET_STRING contains the empty string.
            inventory = inventory ?? string.Empty;
            var success = IsValidInventoryMode(inventory);
            if (success)
                InventoryMode = inventory;
            return success;
        }

        public bool IsValidInventoryMode(string inventory)
        {
            // Repeated here because this method is public and can be called on its own with null.
            inventory = inventory ?? string.Empty;
            // The mode must be one of the ACTUAL_TARGET_STRING entries, whole; null or empty is
            // refused.
            return ProfileConfiguration.ACTUAL_TARGET_STRING.Contains(inventory);
        }

        /// <summary>
        /// Stored separately from RxSensitivity. Setting one does not change the other. The
        /// constructor pairs true with READER_MAX_SENSITIVITY.
        /// </summary>
        public bool MaxSensitivity { get; set; }
        /// <summary>
        /// Only TrySetRxSensitivity checks the range. FromXElement assigns the stored number
        /// directly.
        /// </summary>
        public int RxSensitivity { get; private set; }
        /// <summary>
        /// The MAX constant is the lower numeric bound and MIN the upper, so the range runs from
        /// READER_MAX_SENSITIVITY to READER_MIN_SENSITIVITY.
        /// </summary>
        public bool IsValidRxSensitivity(int rxSensitivity)
        {
            return rxSensitivity >= ReaderConfiguration.READER_MAX_SENSITIVITY && rxSensitivity <= ReaderConfiguration.READER_MIN_SENSITIVITY;
        }

        public bool TrySetRxSensitivity(int rxSensitivity)
        {
            var success = IsValidRxSensitivity(rxSensitivity);
            if (success)
                RxSensitivity = rxSensitivity;
            return success;
        }

        /// <summary>
        /// These three settings have no validation. They are saved and loaded by the XML methods
        /// but do not appear in GetCommaSeparatedList.
        /// </summary>
        public bool LowDutyCycleEnabled { get; set; }
        public UInt16 EmptyFieldTimeoutMs { get; set; }
        public UInt16 FieldPingIntervalMs { get; set; }

        public uint Power { get; private set; }

        /// <summary>
        /// The upper bound comes from the caller. For example, with powerMax 81, index 0 or 82
        /// fails, while 1 or 81 is stored.
        /// </summary>
        public bool TrySetPower(uint power, uint powerMax)
        {
            var success = power >= POWER_MIN_INDEX && power <= powerMax;
            if (success)
            {
                // On failure the method returns early, so TxPowerConfigType is left as it was.
                Power = power;
            } else return false;

            // Setting a shared index switches the mode back to Universal, so a later summary or
            // save reports Power rather than per-antenna values.
            TxPowerConfigType = TxPowerConfigurationType.Universal;
            return success;
        }

        /// <summary>
        /// Applies the same inclusive range as TrySetPower, without storing the value or changing
        /// TxPowerConfigType.
        /// </summary>
        public bool IsValidPowerIndex(uint power, uint powerMax)
        {
            return power >= POWER_MIN_INDEX && power <= powerMax;
        }

        /// <summary>
        /// Decides which power GetCommaSeparatedList reports. It has a public setter, so callers
        /// can switch it without going through either power setter.
        /// </summary>
        public TxPowerConfigurationType TxPowerConfigType { get; set; }

        /// <summary>
        /// The setter is private, but the list object itself is exposed and shared with clones, so
        /// changes made through the getter affect every copy.
        /// </summary>
        public List<IndividualAntennaConfiguration> IndividualTxPowers { get; private set;}

        /// <summary>
        /// The list is cleared before checking, so a rejected entry leaves only the entries that
        /// preceded it, and the config type stays unchanged. An empty input clears the list, keeps
        /// the config type and returns false. Each TxPower must lie between POWER_MIN_DBM and the
        /// dBm of readerMaxPower.
        /// </summary>
        public bool TrySetIndividualAntennaPowers(List<IndividualAntennaConfiguration> viewModelAntennaConfigurations, uint readerMaxPower)
        {
            // Starts false, so a loop that never runs leaves the result false.
            var success = false;
            IndividualTxPowers.Clear();
            foreach (var config in viewModelAntennaConfigurations)
            {
                // readerMaxPower is an index. PowerIndexTodB turns it into dBm before the
                // inclusive comparison, and both bounds apply to every entry.
                success = (config.TxPower >= POWER_MIN_DBM && config.TxPower <= ReaderUtilities.PowerIndexTodB(readerMaxPower));
                if (success)
                {
                    IndividualTxPowers.Add(config);
                } else
                {
                    return false;
                }

            }
            // Reached when every entry passed, or the list was empty. Accepting per-antenna powers
            // switches the mode away from the shared Power value.
            if (success)
                TxPowerConfigType = TxPowerConfigurationType.Individual;
            return success;
        }

        public bool FastIDEnabled { get; set; }

        /// <summary>
        /// When true, each flag is added to the summary string. All three are always written to
        /// XML.
        /// </summary>
        public bool SelectedETSIFrequencyEnabled { get; set; }

        public bool SelectedJapanFrequencyEnabled { get; set; }

        public bool SelectedEU2FrequencyEnabled { get; set; }

        /// <summary>
        /// Maps each channel number in the matching array to whether that channel is enabled. A
        /// replacement dictionary must contain every listed key, or ToXElement throws on the
        /// lookup.
        /// </summary>
        public Dictionary<int, bool> ETSIFrequenciesEnabled { get; set; }

        public Dictionary<int, bool> JapanFrequenciesEnabled { get; set; }

        public Dictionary<int, bool> EU2FrequenciesEnabled { get; set; }

        /// <summary>
        /// Maps a channel number to a frequency in MHz. In this class it is filled only by
        /// FromXElement, and it is written to XML in the format of TxFreqToString.
        /// </summary>
        public Dictionary<uint, double> TransmitFrequencies { get; set; }

        /// <summary>
        /// A null or empty filter hides the filter fields in GetCommaSeparatedList. ToXElement
        /// writes the filter fields in every case.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Kept as text. The constructor uses the name of the Epc member of the memory-bank enum.
        /// FromXElement stores whatever string it reads.
        /// </summary>
        public string MemoryBank { get; set; }

        public uint BitPointer { get; set; }

        public uint MaskLength { get; set; }

        /// <summary>
        /// Holds one entry per channel with its frequency and selection flag. The list is replaced
        /// only when FromXElement parses a stored list without a FormatException.
        /// </summary>
        public List<ReducedPowerConfiguration> ReducedPowerFrequencies { get; private set; }

        /// <summary>
        /// Lists and dictionaries are assigned by reference, so the copy and the source share them.
        /// ReaderType is not assigned and takes the constructor default.
        /// </summary>
        public object Clone()
        {
            // The object initializer runs after the parameterless constructor. The collections and
            // reduced-power entries that constructor builds are therefore created and then dropped
            // in favour of the source's references.
            return new WAMConfiguration
            {
                AntennaIDs = AntennaIDs,
                Filter = Filter,
                MemoryBank = MemoryBank,
                MaskLength = MaskLength,
                BitPointer = BitPointer,
                InventoryMode = InventoryMode,
                ModeIndex = ModeIndex,
                Population = Population,
                Power = Power,
                TxPowerConfigType = TxPowerConfigType,
                IndividualTxPowers = IndividualTxPowers,
                MaxSensitivity = MaxSensitivity,
                RxSensitivity = RxSensitivity,
                LowDutyCycleEnabled = LowDutyCycleEnabled,
                EmptyFieldTimeoutMs = EmptyFieldTimeoutMs,
                FieldPingIntervalMs = FieldPingIntervalMs,
                Session = Session,
                FastIDEnabled = FastIDEnabled,
                AntennaHubEnabled = AntennaHubEnabled,
                SelectedETSIFrequencyEnabled = SelectedETSIFrequencyEnabled,
                SelectedJapanFrequencyEnabled = SelectedJapanFrequencyEnabled,
                SelectedEU2FrequencyEnabled = SelectedEU2FrequencyEnabled,
                ETSIFrequenciesEnabled = ETSIFrequenciesEnabled,
                JapanFrequenciesEnabled = JapanFrequenciesEnabled,
                EU2FrequenciesEnabled = EU2FrequenciesEnabled,
                TransmitFrequencies = TransmitFrequencies,
                ReducedPowerFrequencies = ReducedPowerFrequencies
            };
        }
        /// <summary>
        /// Builds "Name=value, " pairs, always ending in a trailing ", ". In Universal mode a given
        /// dBm value overrides Power and is written as its index. Otherwise only the config type is
        /// written, not the per-antenna powers.
        /// </summary>
        public string GetCommaSeparatedList(double? marginTestCurrentPower = null)
        {
            // For a default object, the result starts "AntennaIDs=1, ", followed by the inventory
            // mode Single_Target, mode 1000, "Population=32, " and power index 81, and ends with
            // session 0.
            string profileString = String.Empty;

            profileString += String.Format("{0}={1}, ", ANTENNA_IDS_NAME, AntennaIDs);
            profileString += String.Format("{0}={1}, ", ProfileConfiguration.INVENTORY_MODE_NAME, InventoryMode);
            profileString += String.Format("{0}={1}, ", ProfileConfiguration.MODE_INDEX_NAME, ModeIndex);
            profileString += String.Format("{0}={1}, ", POPULATION_NAME, Population);

            // Any TxPowerConfigType other than Universal takes the else branch and writes only the
            // type name.
            if (TxPowerConfigType.Equals(TxPowerConfigurationType.Universal))
            {
                if (marginTestCurrentPower.HasValue)
                {
                    // The dBm value is turned into an index for display only. Power itself is not
                    // changed.
                    uint powerIndex = ReaderUtilities.PowerdBToIndex(marginTestCurrentPower.Value);
                    profileString += String.Format("{0}={1}, ", ProfileConfiguration.POWER_INDEX_NAME, powerIndex);
                } else
                    profileString += String.Format("{0}={1}, ", ProfileConfiguration.POWER_INDEX_NAME, Power);
            } else
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.TX_POWER_CONFIGURATION_TYPE_NAME, TxPowerConfigType);

            if(SelectedETSIFrequencyEnabled)
            {
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.SELECTED_ETSI_FREQUENCY_NAME, SelectedETSIFrequencyEnabled);
            }

            if (SelectedJapanFrequencyEnabled)
            {
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.SELECTED_JAPAN_FREQUENCY_NAME, SelectedJapanFrequencyEnabled);
            }

            if(SelectedEU2FrequencyEnabled)
            {
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.SELECTED_EU2_FREQUENCY_NAME, SelectedEU2FrequencyEnabled);
            }
            // Memory bank, mask length and bit pointer appear only when a filter is set.
            if (!string.IsNullOrEmpty(Filter))
            {
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.FILTER_NAME, Filter);
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.MEMORY_BANK_NAME, MemoryBank);
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.MASK_LENGTH_NAME, MaskLength);
                profileString += String.Format("{0}={1}, ", ProfileConfiguration.BIT_POINTER_NAME, BitPointer);
            }

            // Session is always the last pair, so the string always ends with the session value
            // and ", ".
            profileString += String.Format("{0}={1}, ", ProfileConfiguration.SESSION_NAME, Session);
            return profileString;

        }

        /// <summary>
        /// The per-channel elements index positions 0 to 3 (ETSI and Japan) and 0 to 2 (EU2). The
        /// channel arrays and the matching name arrays in ProfileConfiguration must keep these
        /// lengths.
        /// </summary>
        public XElement ToXElement()
        {
            // Every setting is written whatever TxPowerConfigType is, so both Power and the
            // per-antenna list survive a save. ReaderType is not saved. FromXElement finds each
            // element by name, so the element order here carries no meaning.
            return new XElement(ProfileConfiguration.WAM_SETTINGS_NAME,

                                  XMLHandler.GetNewXElement(ANTENNA_IDS_NAME, AntennaIDs),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.MODE_INDEX_NAME, ModeIndex),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.SESSION_NAME, Session),
                                  XMLHandler.GetNewXElement(POPULATION_NAME, Population),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.INVENTORY_MODE_NAME, InventoryMode),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.POWER_INDEX_NAME, Power),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.TX_POWER_CONFIGURATION_TYPE_NAME, TxPowerConfigType),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.INDIVIDUAL_TX_POWERS_NAME, IndividualTxPowerConfigurationToString(IndividualTxPowers)),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.FASTID_NAME, FastIDEnabled),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.MAX_SENSITIVITY_NAME, MaxSensitivity),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.RX_SENSITIVITY_NAME, RxSensitivity),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.LOW_DUTY_CYCLE_ENABLED_NAME, LowDutyCycleEnabled),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.EMPTY_FIELD_TIMEOUT_NAME, EmptyFieldTimeoutMs),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.FIELD_PING_INTERVAL_NAME, FieldPingIntervalMs),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.ANTENNA_HUB_ENABLED_NAME, AntennaHubEnabled),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.SELECTED_ETSI_FREQUENCY_NAME, SelectedETSIFrequencyEnabled),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.SELECTED_JAPAN_FREQUENCY_NAME, SelectedJapanFrequencyEnabled),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.SELECTED_EU2_FREQUENCY_NAME, SelectedEU2FrequencyEnabled),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[0], ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[0]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[1], ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[1]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[2], ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[2]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[3], ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[3]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[0], JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[0]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[1], JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[1]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[2], JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[2]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[3], JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[3]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[0], EU2FrequenciesEnabled[EU2_FREQUENCY_CHANNELS[0]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[1], EU2FrequenciesEnabled[EU2_FREQUENCY_CHANNELS[1]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[2], EU2FrequenciesEnabled[EU2_FREQUENCY_CHANNELS[2]]),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.FREQUENCIES_ALLOWED_NAME, TxFreqToString(TransmitFrequencies)),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.REDUCED_POWER_FREQUENCIES_NAME, ReducedPowerFreqToString(ReducedPowerFrequencies)),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.FILTER_NAME, Filter),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.MEMORY_BANK_NAME, MemoryBank),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.MASK_LENGTH_NAME, MaskLength),
                                  XMLHandler.GetNewXElement(ProfileConfiguration.BIT_POINTER_NAME, BitPointer));

        }

        /// <summary>
        /// Writes "channel,frequency,selected;" per entry with invariant culture. For example, the
        /// first default entry becomes "1,902.75,False;".
        /// </summary>
        private string ReducedPowerFreqToString(List<ReducedPowerConfiguration> reducedPowerFrequencies)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ReducedPowerConfiguration reduced_power_frequency in reducedPowerFrequencies)
            {
                // Invariant culture keeps the decimal point as '.', so 902.75 is never written as
                // "902,75", which would split into an extra field at the ',' separator. Booleans
                // become "True" or "False", which Convert.ToBoolean reads back.
                sb.AppendFormat("{0},{1},{2};", reduced_power_frequency.Channel.ToString(NumberFormatInfo.InvariantInfo), 
                                                reduced_power_frequency.Frequency.ToString(NumberFormatInfo.InvariantInfo), 
                                                reduced_power_frequency.IsSelected.ToString(NumberFormatInfo.InvariantInfo));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes "antenna,enabled,txPower,maxLevel;" per entry. The max of SelectableTxPowerLevels
        /// needs at least one level. Reading passes max before txPower to the constructor, so the
        /// field order here must stay as is.
        /// </summary>
        private string IndividualTxPowerConfigurationToString(List<IndividualAntennaConfiguration> individualAntennaConfigurations)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IndividualAntennaConfiguration config in individualAntennaConfigurations)
            {
                // Only the largest selectable level is stored, so the full SelectableTxPowerLevels
                // list is not kept. After loading it comes from the maxTxPower constructor
                // argument.
                sb.AppendFormat("{0},{1},{2},{3};", config.AntennaNumber.ToString(NumberFormatInfo.InvariantInfo), config.IsEnabled.ToString(NumberFormatInfo.InvariantInfo), config.TxPower.ToString(NumberFormatInfo.InvariantInfo), config.SelectableTxPowerLevels.Max().ToString(NumberFormatInfo.InvariantInfo));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes "channel=frequencyMHz;" pairs, for example "1=902.75;", in dictionary enumeration
        /// order.
        /// </summary>
        private string TxFreqToString(Dictionary<uint, double> freq_dictionary)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<uint, double> kvp in freq_dictionary)
            {
                // Uses invariant culture for the same reason as the other encoders, so the output
                // reads back through StringToTxFreq on any machine culture.
                sb.AppendFormat("{0}={1};", kvp.Key.ToString(NumberFormatInfo.InvariantInfo), kvp.Value.ToString(NumberFormatInfo.InvariantInfo));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty segments, such as the one after the trailing ';', are skipped by the empty-key
        /// check.
        /// </summary>
        private Dictionary<uint, double> StringToTxFreq(string freq_string)
        {
            Dictionary<uint, double> freq_dictionary = new Dictionary<uint, double>();
            // For example, "1=902.75;2=903.25;" splits into "1=902.75", "2=903.25" and a final
            // empty segment. The first two become the entries 1 → 902.75 and 2 → 903.25.
            string[] key_freq_pairs = freq_string.Split(';');
            foreach (string key_freq in key_freq_pairs)
            {
                var tokens = key_freq.Split('=');
                if (!string.IsNullOrEmpty(tokens[0]))
                {
                    // Dictionary.Add throws on a repeated key. The whole map is therefore built
                    // before any assignment, and the caller keeps its old map only if it catches
                    // the exception.
                    freq_dictionary.Add(Convert.ToUInt32(tokens[0], NumberFormatInfo.InvariantInfo), Convert.ToDouble(tokens[1], NumberFormatInfo.InvariantInfo));
                }

            }
            return freq_dictionary;
        }

        /// <summary>
        /// Reverses IndividualTxPowerConfigurationToString. For example, "1,True,30,32.5;" becomes
        /// antenna 1, enabled, txPower 30 and maximum 32.5.
        /// </summary>
        private List<IndividualAntennaConfiguration> StringToIndividualTxPowers(string individualTxPowers)
        {
            var individualAntennaConfigurations = new List<IndividualAntennaConfiguration>();
            foreach (string stringConfig in individualTxPowers.Split(';'))
            {
                var tokens = stringConfig.Split(',');
                // Any empty token skips the entry, which also drops the empty segment after the
                // final ';'.
                if (tokens.All((s) => !string.IsNullOrEmpty(s)))
                {
                    ushort antennaNumber = Convert.ToUInt16(tokens[0], NumberFormatInfo.InvariantInfo);
                    bool isEnabled = Convert.ToBoolean(tokens[1], NumberFormatInfo.InvariantInfo);
                    double txPower = Convert.ToDouble(tokens[2], NumberFormatInfo.InvariantInfo);
                    double maxTxPower = Convert.ToDouble(tokens[3], NumberFormatInfo.InvariantInfo);
                    // Tokens after the fourth are ignored, so an entry with extra fields still
                    // loads its first four values.
                    individualAntennaConfigurations.Add(new IndividualAntennaConfiguration(antennaNumber, isEnabled, maxTxPower, txPower));
                }
            }
            return individualAntennaConfigurations;
        }

        /// <summary>
        /// Reverses ReducedPowerFreqToString. For example, "1,902.75,False;" becomes channel 1 at
        /// 902.75, not selected. Tokens after the third are ignored.
        /// </summary>
        private List<ReducedPowerConfiguration> StringToReducedPowerFreqs(string reducedPowerFrequencies)
        {
            List<ReducedPowerConfiguration> reducedPowerConfigs = new List<ReducedPowerConfiguration>();
            foreach (string stringConfig in reducedPowerFrequencies.Split(';'))
            {
                var tokens = stringConfig.Split(',');
                // Entries with an empty field are skipped rather than rejected.
                if (tokens.All((s) => !string.IsNullOrEmpty(s)))
                {
                    uint channel = Convert.ToUInt32(tokens[0], NumberFormatInfo.InvariantInfo);
                    double freq = Convert.ToDouble(tokens[1], NumberFormatInfo.InvariantInfo);
                    bool isSelected = Convert.ToBoolean(tokens[2], NumberFormatInfo.InvariantInfo);
                    reducedPowerConfigs.Add(new ReducedPowerConfiguration(channel, freq, isSelected));
                }
            }
            return reducedPowerConfigs;
        }

        /// <summary>
        /// Loads settings in place from the WAM settings child of root. If root or that child is
        /// absent, nothing changes. Values that fail a TrySet check keep their previous value,
        /// while most other fields fall back to the default given to GetValue.
        /// </summary>
        public void FromXElement(XElement root)
        {
            // Runs in place on this object. Values not found in the XML keep or reset according to
            // each line's rule, so this is not a full reset to defaults.
            if (root != null)
            {
                var settingsElement = root.Element(ProfileConfiguration.WAM_SETTINGS_NAME);
                if (settingsElement != null)
                {
                    // ReaderType must be set before this call, because the antenna limit used to
                    // validate AntennaIDs comes from it.
                    uint maxAntenna = ReaderUtilities.GetMaxAntenna(ReaderType);

                    // The hub flag has to be read before the antenna IDs, since it multiplies the
                    // antenna limit they are checked against.
                    AntennaHubEnabled = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.ANTENNA_HUB_ENABLED_NAME),
                        bool.TryParse);
                    // For example, if GetMaxAntenna returns 4 and the hub flag is stored as true,
                    // the antenna IDs are checked against 4 × ANTENNA_HUB_MULTIPLIER instead of 4.
                    if (AntennaHubEnabled)
                        maxAntenna *= ProfileConfiguration.ANTENNA_HUB_MULTIPLIER;


                    // If the stored set is empty or fails validation, the previous AntennaIDs stay
                    // in place rather than a default.
                    TrySetAntennaIDs(XMLHandler.GetValue<string>(settingsElement.Element(ANTENNA_IDS_NAME)), maxAntenna);
                    // Assigned without IsValidModeIndex, so a parsed mode missing from the region
                    // table is kept as is.
                    ModeIndex = XMLHandler.GetValue<uint>(settingsElement.Element(ProfileConfiguration.MODE_INDEX_NAME), uint.TryParse, MODE_INDEX_DEFAULT);
                    // Assigned directly, so a stored session above SESSION_MAX is kept.
                    // TrySetSession would refuse it.
                    Session = XMLHandler.GetValue<ushort>(settingsElement.Element(ProfileConfiguration.SESSION_NAME), ushort.TryParse, SESSION_DEFAULT);
                    Population = XMLHandler.GetValue<ushort>(settingsElement.Element(POPULATION_NAME), ushort.TryParse, POPULATION_DEFAULT);
                    // A missing or unlisted inventory mode leaves the previous InventoryMode in
                    // place rather than INVENTORY_DEFAULT.
                    TrySetInventoryMode(XMLHandler.GetValue<string>(settingsElement.Element(ProfileConfiguration.INVENTORY_MODE_NAME)));
                    Power = XMLHandler.GetValue<uint>(settingsElement.Element(ProfileConfiguration.POWER_INDEX_NAME), uint.TryParse, DEFAULT_POWER_MAX_INDEX);
                    // Power index 0 is lifted to POWER_MIN_INDEX. No upper bound is applied here,
                    // unlike TrySetPower.
                    Power = Math.Max(POWER_MIN_INDEX, Power);
                    // Falls back to Universal when the stored text does not parse as a
                    // TxPowerConfigurationType.
                    TxPowerConfigType = XMLHandler.GetValue<TxPowerConfigurationType>(settingsElement.Element(ProfileConfiguration.TX_POWER_CONFIGURATION_TYPE_NAME), Enum.TryParse, TxPowerConfigurationType.Universal);
                    FastIDEnabled = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.FASTID_NAME), bool.TryParse);

                    // Files without the sensitivity element leave both MaxSensitivity and
                    // RxSensitivity at their current values.
                    if(settingsElement.Element(ProfileConfiguration.MAX_SENSITIVITY_NAME) != null)
                    {
                        MaxSensitivity = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.MAX_SENSITIVITY_NAME), bool.TryParse);
                        RxSensitivity = XMLHandler.GetValue<int>(settingsElement.Element(ProfileConfiguration.RX_SENSITIVITY_NAME), int.TryParse);
                    }
                    LowDutyCycleEnabled = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.LOW_DUTY_CYCLE_ENABLED_NAME), bool.TryParse);
                    EmptyFieldTimeoutMs = XMLHandler.GetValue<UInt16>(settingsElement.Element(ProfileConfiguration.EMPTY_FIELD_TIMEOUT_NAME), ushort.TryParse);
                    FieldPingIntervalMs = XMLHandler.GetValue<UInt16>(settingsElement.Element(ProfileConfiguration.FIELD_PING_INTERVAL_NAME), ushort.TryParse);
                    SelectedETSIFrequencyEnabled = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.SELECTED_ETSI_FREQUENCY_NAME), bool.TryParse);
                    SelectedJapanFrequencyEnabled = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.SELECTED_JAPAN_FREQUENCY_NAME), bool.TryParse);
                    SelectedEU2FrequencyEnabled = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.SELECTED_EU2_FREQUENCY_NAME), bool.TryParse);
                    // These assignments write through the indexer into the existing dictionaries.
                    // A clone that shares them sees the loaded values too. The lists and the
                    // frequency map below are replaced instead, which ends that sharing for them.
                    ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[0]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[0]), bool.TryParse);
                    ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[1]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[1]), bool.TryParse);
                    ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[2]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[2]), bool.TryParse);
                    ETSIFrequenciesEnabled[ETSI_FREQUENCY_CHANNELS[3]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.ETSI_FREQUENCY_CHANNEL_NAMES[3]), bool.TryParse);
                    JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[0]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[0]), bool.TryParse);
                    JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[1]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[1]), bool.TryParse);
                    JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[2]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[2]), bool.TryParse);
                    JapanFrequenciesEnabled[JAPAN_FREQUENCY_CHANNELS[3]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.JAPAN_FREQUENCY_CHANNEL_NAMES[3]), bool.TryParse);
                    EU2FrequenciesEnabled[EU2_FREQUENCY_CHANNELS[0]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[0]), bool.TryParse);
                    EU2FrequenciesEnabled[EU2_FREQUENCY_CHANNELS[1]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[1]), bool.TryParse);
                    EU2FrequenciesEnabled[EU2_FREQUENCY_CHANNELS[2]] = XMLHandler.GetValue<bool>(settingsElement.Element(ProfileConfiguration.EU2_FREQUENCY_CHANNEL_NAMES[2]), bool.TryParse);
                    string txFrequenciesString = XMLHandler.GetValue<string>(settingsElement.Element(ProfileConfiguration.FREQUENCIES_ALLOWED_NAME));
                    // An absent or empty list keeps the current TransmitFrequencies. A pair
                    // without '=' or a repeated channel key throws out of this method.
                    if (!String.IsNullOrEmpty(txFrequenciesString))
                    {
                        // Assigns a new dictionary, so any clone that shared the old
                        // TransmitFrequencies no longer sees this object's map.
                        TransmitFrequencies = StringToTxFreq(txFrequenciesString);
                    }

                    var individualTxString = XMLHandler.GetValue<string>(settingsElement.Element(ProfileConfiguration.INDIVIDUAL_TX_POWERS_NAME));
                    if (!String.IsNullOrEmpty(individualTxString))
                    {
                        // Only FormatException is swallowed, and the old list is then kept because
                        // assignment happens after a full parse. Overflow or a short entry still
                        // propagates.
                        try
                        {
                            // Entries are not checked against POWER_MIN_DBM or a reader maximum
                            // here, unlike TrySetIndividualAntennaPowers. TxPowerConfigType is
                            // left as loaded.
                            IndividualTxPowers = StringToIndividualTxPowers(individualTxString);
                        }
                        catch (FormatException)
                        {

                        }
                    }

                    var reducedPowerFreqString = XMLHandler.GetValue<string>(settingsElement.Element(ProfileConfiguration.REDUCED_POWER_FREQUENCIES_NAME));
                    if (!String.IsNullOrEmpty(reducedPowerFreqString))
                    {
                        // Same rule as above: a malformed entry keeps the previously held list,
                        // including the fifty generated defaults.
                        try
                        {
                            ReducedPowerFrequencies = StringToReducedPowerFreqs(reducedPowerFreqString);
                        }
                        catch (FormatException)
                        {

                        }
                    }

                    // No fallback is passed, so Filter takes whatever GetValue returns for a
                    // missing element. This differs from BitPointer and MaskLength, which fall
                    // back to the ProfileConfiguration defaults.
                    Filter = XMLHandler.GetValue<string>(settingsElement.Element(ProfileConfiguration.FILTER_NAME));
                    BitPointer = XMLHandler.GetValue<uint>(settingsElement.Element(ProfileConfiguration.BIT_POINTER_NAME), uint.TryParse, ProfileConfiguration.BITPOINTER_DEFAULT);
                    MaskLength = XMLHandler.GetValue<uint>(settingsElement.Element(ProfileConfiguration.MASK_LENGTH_NAME), uint.TryParse, ProfileConfiguration.MASKLENGTH_DEFAULT);
                    // Unlike the constructor, there is no Epc fallback here, so MemoryBank takes
                    // GetValue's result as is.
                    MemoryBank = XMLHandler.GetValue<string>(settingsElement.Element(ProfileConfiguration.MEMORY_BANK_NAME));
                }
            }
        }

    }
}
