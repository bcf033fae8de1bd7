/*
 * Saves and restores main-window state and inventory run settings as one XML file.
 * ParseSettingsXML reads the MainWindowSetting child of the root and pushes each value straight
 * into the window's controls and its InventoryRunConfigurationData. CreateSettingsFile builds the
 * same layout from those objects, and SaveSettingsFile writes it out after creating the folder.
 * Both directions use the same element-name constants, so a value round trips only while it is
 * written and read under the same constant. Failures in either direction are written to the
 * console rather than thrown.
 */
using ItemTest.source.viewmodel;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace ItemTest
{
    class MainWindowSettingsXML : XMLHandler
    {
        /// <summary>
        /// Relative path, so it resolves against the process working directory; Path.Combine
        /// inserts the platform separator.
        /// </summary>
        public static string MAIN_SETTINGS_FILE = Path.Combine("app", "MainSettings.xml");

        /// <summary>
        /// Name of the root element written by CreateSettingsFile; ParseSettingsXML does not check
        /// it and only looks for the MainWindowSetting child.
        /// </summary>
        private const string MAIN_WINDOW_SETTINGS = "MainWindowSettings";
        private const string MAIN_WINDOW_SETTING = "MainWindowSetting";
        private const string LOG_FILE_NAME = "LogFileName";
        private const string WAM_WINDOW_ENABLED = "WAMWindowEnabled";
        private const string LOCATION_WINDOW_ENABLED = "LocationWindowEnabled";
        private const string DIRECTION_WINDOW_ENABLED = "DirectionWindowEnabled";
        private const string BEEP_ON_START = "BeepOnStart";
        private const string OFF_TIME = "OffTime";
        private const string ON_TIME = "OnTime";
        private const string POWER_STEP = "PowerStep";
        private const string START_DELAY = "StartDelay";
        private const string START_POWER = "StartPower";
        private const string END_POWER = "EndPower";
        private const string TOTAL_RUNS = "TotalRuns";
        private const string RUN_SCENARIO = "RunScenario";

        /// <summary>
        /// Each of the four arrays is indexed by GPI number minus one. Both the read loop in
        /// ParseSettingsXML and the fixed entries in CreateSettingsFile assume exactly four names,
        /// matching GpiConfigs[0] to GpiConfigs[3].
        /// </summary>
        private static readonly string[] GPI_ACTIVE = new string[] { "GPI1Active", "GPI2Active", "GPI3Active", "GPI4Active" };
        private static readonly string[] GPI_START_TRIGGER = new string[] { "GPI1StartTrigger", "GPI2StartTrigger", "GPI3StartTrigger", "GPI4StartTrigger" };
        private static readonly string[] GPI_STOP_TRIGGER = new string[] { "GPI1StopTrigger", "GPI2StopTrigger", "GPI3StopTrigger", "GPI4StopTrigger" };
        private static readonly string[] GPI_DEBOUNCE_MS = new string[] { "GPI1DebounceMs", "GPI2DebounceMs", "GPI3DebounceMs", "GPI4DebounceMs" };

        /// <summary>
        /// A missing file changes nothing. Values are assigned in document order, so an exception
        /// part way through leaves the earlier fields set and the rest unchanged before it is
        /// logged. For example, if MainWindowSetting is absent, mainWindowElement is null, the
        /// first Element call throws, and nothing is set.
        /// </summary>
        public static void ParseSettingsXML(string filepath, MainWindow mainWindow)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    XDocument profileDocument = XDocument.Load(filepath);
                    XElement mainWindowElement = profileDocument.Root.Element(MAIN_WINDOW_SETTING);

                    mainWindow.textBoxLogFile.Text = GetValue<string>(mainWindowElement.Element(LOG_FILE_NAME));
                    mainWindow.tabItemWAM.IsSelected = GetValue<bool>(mainWindowElement.Element(WAM_WINDOW_ENABLED), bool.TryParse);
                    mainWindow.tabItemLocation.IsSelected = GetValue<bool>(mainWindowElement.Element(LOCATION_WINDOW_ENABLED), bool.TryParse);
                    mainWindow.tabItemDirection.IsSelected = GetValue<bool>(mainWindowElement.Element(DIRECTION_WINDOW_ENABLED), bool.TryParse);

                    // Enum and unsigned values are parsed with the type's own TryParse, matching
                    // the values CreateSettingsFile writes for the same properties.
                    mainWindow.InventoryRunConfigurationData.RunScenario = GetValue<EInventoryRunScenario>(mainWindowElement.Element(RUN_SCENARIO), System.Enum.TryParse<EInventoryRunScenario>);
                    mainWindow.InventoryRunConfigurationData.StartDelay = GetValue<uint>(mainWindowElement.Element(START_DELAY), uint.TryParse);
                    mainWindow.InventoryRunConfigurationData.OnTime = GetValue<uint>(mainWindowElement.Element(ON_TIME), uint.TryParse);
                    mainWindow.InventoryRunConfigurationData.OffTime = GetValue<uint>(mainWindowElement.Element(OFF_TIME), uint.TryParse);
                    mainWindow.InventoryRunConfigurationData.TotalRuns = GetValue<uint>(mainWindowElement.Element(TOTAL_RUNS), uint.TryParse);
                    mainWindow.InventoryRunConfigurationData.BeepOnStart = GetValue<bool>(mainWindowElement.Element(BEEP_ON_START), bool.TryParse);

                    // The power values are parsed here with the invariant culture instead of
                    // through GetValue, so they match the invariant strings CreateSettingsFile
                    // writes: "0.5" reads back as 0.5 even where the current culture uses a comma.
                    // If parsing fails, the property keeps its current value.
                    double _powerStep;
                    if (double.TryParse(GetValue<string>(mainWindowElement.Element(POWER_STEP)), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out _powerStep))
                    {
                        mainWindow.InventoryRunConfigurationData.PowerStep = _powerStep;
                    }
                    double _startPower;
                    if (double.TryParse(GetValue<string>(mainWindowElement.Element(START_POWER)), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out _startPower))
                    {
                        mainWindow.InventoryRunConfigurationData.StartPower = _startPower;
                    }
                    double _endPower;
                    if (double.TryParse(GetValue<string>(mainWindowElement.Element(END_POWER)), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out _endPower))
                    {
                        mainWindow.InventoryRunConfigurationData.EndPower = _endPower;
                    }
                    // Four GPIs, matching the length of the GPI_* name arrays; GpiConfigs must
                    // hold at least four entries, or indexing throws and the remaining GPI
                    // settings are skipped.
                    for (int i = 0; i < 4; ++i)
                    {
                        mainWindow.InventoryRunConfigurationData.GpiConfigs[i].GpiActive = GetValue<bool>(mainWindowElement.Element(GPI_ACTIVE[i]), bool.TryParse);
                        mainWindow.InventoryRunConfigurationData.GpiConfigs[i].GpiStartTrigger = GetValue<GpiTriggerOption>(mainWindowElement.Element(GPI_START_TRIGGER[i]), System.Enum.TryParse<GpiTriggerOption>);
                        mainWindow.InventoryRunConfigurationData.GpiConfigs[i].GpiStopTrigger = GetValue<GpiTriggerOption>(mainWindowElement.Element(GPI_STOP_TRIGGER[i]), System.Enum.TryParse<GpiTriggerOption>);
                        mainWindow.InventoryRunConfigurationData.GpiConfigs[i].DebounceMs = GetValue<uint>(mainWindowElement.Element(GPI_DEBOUNCE_MS[i]), uint.TryParse);
                    }
                }
                catch (System.Exception error)
                {
                    System.Console.WriteLine("Unable to load profile: " + filepath + ": " + error.Message);
                }
            }
        }

        /// <summary>
        /// Creates the target folder first, so the save works when the app folder does not exist
        /// yet. Any error from building or writing the document is logged to the console and not
        /// rethrown, so callers get no failure signal.
        /// </summary>
        public static void SaveSettingsFile(string filename, MainWindow mainWindow)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filename));
                CreateSettingsFile(mainWindow).Save(filename);
            }
            catch(System.Exception error)
            {
                System.Console.WriteLine("Error Saving Settings File: " + filename + ": " + error.Message);
            }
        }

        /// <summary>
        /// Power values are formatted with the invariant culture to match the invariant parsing in
        /// ParseSettingsXML. The GPI entries are spelled out for indices 0 to 3 in the same name
        /// order that the read loop uses, so a fifth GPI would need both a new array entry here and
        /// a larger loop bound there.
        /// </summary>
        public static XDocument CreateSettingsFile(MainWindow mainWindow)
        {
            return new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(MAIN_WINDOW_SETTINGS,
                    new XElement(MAIN_WINDOW_SETTING,
                        GetNewXElement(LOG_FILE_NAME, mainWindow.textBoxLogFile.Text),
                        GetNewXElement(WAM_WINDOW_ENABLED, mainWindow.tabItemWAM.IsSelected),
                        GetNewXElement(LOCATION_WINDOW_ENABLED, mainWindow.tabItemLocation.IsSelected),
                        GetNewXElement(DIRECTION_WINDOW_ENABLED, mainWindow.tabItemDirection.IsSelected),
                        GetNewXElement(RUN_SCENARIO, mainWindow.InventoryRunConfigurationData.RunScenario),
                        GetNewXElement(START_DELAY, mainWindow.InventoryRunConfigurationData.StartDelay),
                        GetNewXElement(ON_TIME, mainWindow.InventoryRunConfigurationData.OnTime),
                        GetNewXElement(OFF_TIME, mainWindow.InventoryRunConfigurationData.OffTime),
                        GetNewXElement(TOTAL_RUNS, mainWindow.InventoryRunConfigurationData.TotalRuns),
                        GetNewXElement(BEEP_ON_START, mainWindow.InventoryRunConfigurationData.BeepOnStart),
                        GetNewXElement(POWER_STEP, mainWindow.InventoryRunConfigurationData.PowerStep.ToString(NumberFormatInfo.InvariantInfo)),
                        GetNewXElement(START_POWER, mainWindow.InventoryRunConfigurationData.StartPower.ToString(NumberFormatInfo.InvariantInfo)),
                        GetNewXElement(END_POWER, mainWindow.InventoryRunConfigurationData.EndPower.ToString(NumberFormatInfo.InvariantInfo)),
                        GetNewXElement(GPI_ACTIVE[0], mainWindow.InventoryRunConfigurationData.GpiConfigs[0].GpiActive),
                        GetNewXElement(GPI_START_TRIGGER[0], mainWindow.InventoryRunConfigurationData.GpiConfigs[0].GpiStartTrigger),
                        GetNewXElement(GPI_STOP_TRIGGER[0], mainWindow.InventoryRunConfigurationData.GpiConfigs[0].GpiStopTrigger),
                        GetNewXElement(GPI_DEBOUNCE_MS[0], mainWindow.InventoryRunConfigurationData.GpiConfigs[0].DebounceMs),
                        GetNewXElement(GPI_ACTIVE[1], mainWindow.InventoryRunConfigurationData.GpiConfigs[1].GpiActive),
                        GetNewXElement(GPI_START_TRIGGER[1], mainWindow.InventoryRunConfigurationData.GpiConfigs[1].GpiStartTrigger),
                        GetNewXElement(GPI_STOP_TRIGGER[1], mainWindow.InventoryRunConfigurationData.GpiConfigs[1].GpiStopTrigger),
                        GetNewXElement(GPI_DEBOUNCE_MS[1], mainWindow.InventoryRunConfigurationData.GpiConfigs[1].DebounceMs),
                        GetNewXElement(GPI_ACTIVE[2], mainWindow.InventoryRunConfigurationData.GpiConfigs[2].GpiActive),
                        GetNewXElement(GPI_START_TRIGGER[2], mainWindow.InventoryRunConfigurationData.GpiConfigs[2].GpiStartTrigger),
                        GetNewXElement(GPI_STOP_TRIGGER[2], mainWindow.InventoryRunConfigurationData.GpiConfigs[2].GpiStopTrigger),
                        GetNewXElement(GPI_DEBOUNCE_MS[2], mainWindow.InventoryRunConfigurationData.GpiConfigs[2].DebounceMs),
                        GetNewXElement(GPI_ACTIVE[3], mainWindow.InventoryRunConfigurationData.GpiConfigs[3].GpiActive),
                        GetNewXElement(GPI_START_TRIGGER[3], mainWindow.InventoryRunConfigurationData.GpiConfigs[3].GpiStartTrigger),
                        GetNewXElement(GPI_STOP_TRIGGER[3], mainWindow.InventoryRunConfigurationData.GpiConfigs[3].GpiStopTrigger),
                        GetNewXElement(GPI_DEBOUNCE_MS[3], mainWindow.InventoryRunConfigurationData.GpiConfigs[3].DebounceMs)
                    )
                )
            );
        }
    }
}
