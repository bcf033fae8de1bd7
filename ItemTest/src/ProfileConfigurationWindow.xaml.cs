/*
 * Edits one reader's profile in a WPF dialog with WAM, location, direction and utilities tabs. The
 * constructor copies readerConfiguration.ProfileConfiguration into the controls through the
 * Load*Settings and SetupComboBox* helpers. VerifyAndSetAllSettings parses the controls back into
 * those same configuration objects and stops at the first bad value, and SaveSettingsToProfile
 * then writes them to a profile file. Child dialogs for antenna selection and per-antenna transmit
 * power share view models with this window through the Unity container. The window also talks to
 * the reader directly: it reads GPO state over LLRP, writes GPO pins through the Octane SDK, and
 * starts RDD/FDD captures.
 */
using Captastic;
using ItemTest.source.regulatory;
using ItemTest.source.settings;
using Unity;
using Unity.Resolution;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.Impinj;
using ItemTest.source.viewmodel;
using ItemTest.source.windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Impinj.OctaneSdk;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for ProfileConfigurationWindow.xaml
    /// </summary>
    public partial class ProfileConfigurationWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Name the profile is saved under when OK is clicked; setting it raises PropertyChanged,
        /// which InitializeEventHandlers routes to UpdateTitle so the title bar follows a Save
        /// Profile rename.
        /// </summary>
        private string ProfileName
        {
            get => _profileNameValue;
            set
            {
                _profileNameValue = value;
                NotifyPropertyChanged("ProfileName");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when someone has subscribed; during construction nobody has
        /// yet, so the first ProfileName assignment changes no title and the constructor calls
        /// UpdateTitle itself.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Its only subscriber in this class is OnPropertyChanged, added at the end of
        /// InitializeEventHandlers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Carries a tuple of the row index passed to the constructor and the current profile name;
        /// it is raised from OnOKClick and again from OnProfileConfigWindowClosing, so an OK click
        /// reaches subscribers twice.
        /// </summary>
        public event EventHandler<ApplySettingsEventArgs<Tuple<int, string>>> Apply;

        /// <summary>
        /// Holds the reduced-power channel entries shown by comboBoxReducedPower;
        /// SetupComboBoxReducedPower refills it and the Enabled/Disabled text and the ten-channel
        /// limit are both derived from how many entries have IsSelected true.
        /// </summary>
        public ObservableCollection<ReducedPowerConfiguration> ReducedPowerFrequencies { get; set; } = new ObservableCollection<ReducedPowerConfiguration>();

        /// <summary>
        /// Display labels for comboBoxTarget in item order; SetupComboBoxInventory and
        /// VerifyAndSetWAMSettings map positions in this array to
        /// ProfileConfiguration.ACTUAL_TARGET_STRING, so both arrays must keep the same order and
        /// length.
        /// </summary>
        private readonly string[] TARGETS = { SINGLE_TARGET, DUAL_TARGET, SINGLE_TARGET_SUPPRESSION, SINGLE_TARGET_RESET, DualTargetSelectBtoA };
        private readonly string[] MEMORYBANKS = { "Epc", "Tid", "User", "Reserved" };

        private const string SINGLE_TARGET = "Single Target Inventory";
        private const string DUAL_TARGET = "Dual Target";
        private const string SINGLE_TARGET_SUPPRESSION = "Single Target w/ Suppression (Tag Focus)";
        private const string SINGLE_TARGET_RESET = "Single Target Reset";
        private const string DualTargetSelectBtoA = "Dual Target Select B->A";

        /// <summary>
        /// Supplies the shared view models (antenna selection, advanced transmit power) that child
        /// dialogs edit and this window reads back after they close.
        /// </summary>
        private IUnityContainer _unityContainer;

        /// <summary>
        /// Number of Gen2 sessions offered; sessions run from the start offset up to SESSION_NUM -
        /// 1, so the WAM box lists 0 to 3 and the location box 2 to 3.
        /// </summary>
        private const int SESSION_NUM = 4;

        /// <summary>
        /// The eight sector check boxes for sectors 2 to 9, in order; position i pairs with
        /// DirectionConfiguration.ActiveSectors[i] on load and save.
        /// </summary>
        private List<CheckBox> directionSectors = new List<CheckBox>();
        /// <summary>
        /// Shared with the caller: every VerifyAndSet method writes straight into its
        /// ProfileConfiguration, and the RDD/FDD capture engines are parked here so they outlive
        /// the window.
        /// </summary>
        public ReaderConfiguration readerConfiguration;
        private string readerName;
        /// <summary>
        /// A power index, not a dBm value; it caps every stored power on load and bounds the
        /// location and direction power checks.
        /// </summary>
        private uint readerMaxPower;
        /// <summary>
        /// Stays null for xArray and xSpan readers, where the GPO group is not shown; otherwise
        /// holds the four toggles in port order, index = port number - 1.
        /// </summary>
        private ToggleSwitch.HorizontalToggleSwitch[] gpoToggles;
        private string _profileNameValue;
        private ReaderModel readerType;
        private IRegulatoryRegion readerRegion;
        private bool antennaHubEnabled;

        /// <summary>
        /// Step order matters: InitializeComponent creates the controls; readerMaxPower is set
        /// before LoadWAMSettings clamps stored powers against it; visibility and loading come
        /// before InitializeEventHandlers, so values written into toggles and boxes during loading
        /// fire none of the handlers attached there.
        /// </summary>
        public ProfileConfigurationWindow(IUnityContainer unityContainer, string readerName, string profileName,
                                          ReaderModel readerType, IRegulatoryRegion readerRegion, ReaderConfiguration readerConfiguration, int index, bool locationOnly, bool antennaHubEnabled)
        {
            InitializeComponent();
            // GPO toggles are wired up and read from the reader only for models other than xArray
            // and xSpan, matching InitializeComponentVisibility, which shows the GPO group only
            // for those models.
            if (!readerConfiguration.IsXArray() && !readerConfiguration.IsXSpan())
            {
                gpoToggles = new ToggleSwitch.HorizontalToggleSwitch[4];
                gpoToggles[0] = toggleGPOControl1;
                gpoToggles[1] = toggleGPOControl2;
                gpoToggles[2] = toggleGPOControl3;
                gpoToggles[3] = toggleGPOControl4;
                // Called before InitializeEventHandlers attaches the Checked/Unchecked handlers,
                // so copying the reader's current GPO states into the toggles does not send those
                // states back through SetGpoPin.
                InitializeGpoState(readerName);
            }
            _unityContainer = unityContainer;
            this.readerName = readerName;
            ProfileName = profileName;
            this.readerConfiguration = readerConfiguration;
            this.readerType = readerType;
            this.readerRegion = readerRegion;
            this.antennaHubEnabled = antennaHubEnabled;
            _index = index;
            // Every power clamp and power validation below compares against this index, so it must
            // be set before the Load*Settings calls.
            readerMaxPower = readerConfiguration.MaxPowerIndex;

            // Runs before loading, so the stock-profile check can hide OK and disable the tab
            // grids before any values are shown.
            InitializeComponentVisibility(readerType, locationOnly, antennaHubEnabled, readerRegion, profileName);

            LoadWAMSettings();

            LoadLocationSettings();

            LoadDirectionSettings();

            LoadUtilitySettings();

            // Attached last so that the control writes made while loading raise no handler; the
            // GPO handlers in particular would otherwise connect to the reader once per toggle.
            InitializeEventHandlers();
            // Reopens the tab that was selected when the profile was last verified;
            // VerifyAndSetAllSettings stores tabControl1.SelectedIndex in SelectedTab.
            tabControl1.SelectedIndex = this.readerConfiguration.ProfileConfiguration.SelectedTab;

            UpdateTitle();
        }

        /// <summary>
        /// Opens a short-lived LLRP connection (5000 ms timeout), asks for the reader configuration
        /// and copies each reported GPO write state into the matching toggle. If the connection
        /// attempt does not succeed, the toggles keep their XAML defaults and no error is shown.
        /// </summary>
        private void InitializeGpoState(string readerName)
        {
            LLRPClient client = new LLRPClient();
            ENUM_ConnectionAttemptStatusType status;
            client.Open(readerName, 5000, out status);
            MSG_GET_READER_CONFIG request = new MSG_GET_READER_CONFIG();
            if (status == ENUM_ConnectionAttemptStatusType.Success)
            {
                MSG_ERROR_MESSAGE errorMessage;
                MSG_GET_READER_CONFIG_RESPONSE response = client.GET_READER_CONFIG(request, out errorMessage, 5000);
                client.Close();
                // GPOWriteData may be null when the reader reports no GPO entries; then no toggle
                // is changed.
                if (response.GPOWriteData != null)
                {
                    foreach (PARAM_GPOWriteData gpoState in response.GPOWriteData)
                    {
                        // Port numbers are 1-based: port 3 sets gpoToggles[2]. A port outside 1 to
                        // 4 would index past the four-element array.
                        gpoToggles[gpoState.GPOPortNumber - 1].IsChecked = gpoState.GPOData;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the WAM settings into the WAM tab. Stored values are shown as they are, except
        /// the memory bank, which falls back to Epc when its text does not parse, and a universal
        /// power above readerMaxPower, which is first lowered to readerMaxPower in the
        /// configuration itself.
        /// </summary>
        private void LoadWAMSettings()
        {
            WAMConfiguration wamConfiguration = readerConfiguration.ProfileConfiguration.WAMConfiguration;
            textBoxAID.Text = wamConfiguration.AntennaIDs;
            textBoxPopulation.Text = Convert.ToString(wamConfiguration.Population);
            checkBoxFastID.IsChecked = wamConfiguration.FastIDEnabled;
            checkBoxSelectedFrequencyWAM.IsChecked = wamConfiguration.SelectedETSIFrequencyEnabled;
            checkBoxJapanSelectedFrequencyWAM.IsChecked = wamConfiguration.SelectedJapanFrequencyEnabled;
            checkBoxEU2SelectedFrequencyWAM.IsChecked = wamConfiguration.SelectedEU2FrequencyEnabled;
            // The shared WAMConfiguration channel tables pick the dictionary key for each box;
            // ETSIFrequenciesEnabled, JapanFrequenciesEnabled and EU2FrequenciesEnabled must
            // contain those keys, both here and in the location copy below.
            checkBoxFrequencyWAM4.IsChecked = wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[0]];
            checkBoxFrequencyWAM7.IsChecked = wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[1]];
            checkBoxFrequencyWAM10.IsChecked = wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[2]];
            checkBoxFrequencyWAM13.IsChecked = wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[3]];
            checkBoxFrequencyWAM6.IsChecked = wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[0]];
            checkBoxFrequencyWAM12.IsChecked = wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[1]];
            checkBoxFrequencyWAM18.IsChecked = wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[2]];
            checkBoxFrequencyWAM24.IsChecked = wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[3]];
            checkBoxFrequencyWAM1.IsChecked = wamConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[0]];
            checkBoxFrequencyWAM2.IsChecked = wamConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[1]];
            checkBoxFrequencyWAM3.IsChecked = wamConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[2]];

            SetupComboBoxReducedPower(wamConfiguration.ReducedPowerFrequencies);
            // The filter text is written before the mask length (set a few lines below), so the
            // stored MaskLength replaces any length that OnWAMFilterTextChanged derives from the
            // filter text.
            textBoxWAMFilter.Text = wamConfiguration.Filter;
            MemoryBank memoryBank;
            // An unknown or empty memory bank string leaves isValidMemoryBank false, and the combo
            // box then shows Epc instead of having no selection.
            var isValidMemoryBank = Enum.TryParse(wamConfiguration.MemoryBank, out memoryBank);
            SetupComboBoxMemoryBank(comboBoxMemoryBank, isValidMemoryBank ? memoryBank : MemoryBank.Epc);
            textBoxBitPointer.Text = wamConfiguration.BitPointer.ToString();
            textBoxLength.Text = wamConfiguration.MaskLength.ToString();
            // For universal power the stored index is clamped before display; for example, a
            // stored index 91 with readerMaxPower 81 is saved back as 81 and the combo box selects
            // the value keyed by 81. Per-antenna power shows the "Custom" entry instead.
            if (wamConfiguration.TxPowerConfigType == TxPowerConfigurationType.Universal)
            {
                wamConfiguration.TrySetPower(Math.Min(wamConfiguration.Power, readerMaxPower), readerMaxPower);
                SetupComboBoxPower(comboBoxPower, wamConfiguration.Power);
            }
            else
            {
                // The string overload appends "Custom" after the power list and selects it;
                // VerifyAndSetWAMSettings treats a non-numeric selection as per-antenna power.
                SetupComboBoxPower(comboBoxPower, "Custom");
            }

            checkBoxMaxSensitivity.IsChecked = wamConfiguration.MaxSensitivity;
            // With MaxSensitivity set, the stored RxSensitivity is ignored for display and the box
            // is locked on READER_MAX_SENSITIVITY.
            SetupComboBoxRxSensitivity(comboBoxRxSensitivity, wamConfiguration.RxSensitivity, wamConfiguration.MaxSensitivity);
            checkBoxLowDutyCycle.IsChecked = wamConfiguration.LowDutyCycleEnabled;
            textBoxEmptyFieldTimeout.Text = wamConfiguration.EmptyFieldTimeoutMs.ToString();
            textBoxFieldPingInterval.Text = wamConfiguration.FieldPingIntervalMs.ToString();
            SetupComboBoxSession(comboBoxSession, wamConfiguration.Session);
            SetupComboBoxInventory(comboBoxTarget, wamConfiguration.InventoryMode);
            // For the two reader models named here, the listed region mode keys are left out of
            // the mode box; if the stored mode is one of them, SetupComboBoxMode falls back to the
            // first mode it does list.
            if (readerType == ReaderModel.SpeedwayR120 || readerType == ReaderModel.SpeedwayR220)
            {
                uint[] excludedModes = new uint[] { 0, 1, 4, 1002, 1003, 1004, 1005 };
                SetupComboBoxMode(comboBoxMode, wamConfiguration.ModeIndex, readerRegion, excludedModes);
            }
            else
            {
                SetupComboBoxMode(comboBoxMode, wamConfiguration.ModeIndex, readerRegion);
            }
        }

        /// <summary>
        /// Refills the bound ReducedPowerFrequencies collection from the stored list, then sets the
        /// summary text: "Enabled" when at least one entry is selected, otherwise "Disabled", the
        /// same rule OnComboBoxReducedPowerDropdownClosed applies later.
        /// </summary>
        private void SetupComboBoxReducedPower(List<ReducedPowerConfiguration> reducedPowerConfigurations)
        {
            ReducedPowerFrequencies.Clear();
            foreach (ReducedPowerConfiguration reducedPowerConfiguration in reducedPowerConfigurations)
            {
                ReducedPowerFrequencies.Add(reducedPowerConfiguration);
            }

            if (ReducedPowerFrequencies.Any(rpf => rpf.IsSelected == true))
            {
                comboBoxReducedPower.Text = "Enabled";
            }
            else
            {
                comboBoxReducedPower.Text = "Disabled";
            }
        }

        /// <summary>
        /// Copies the location settings into the location tab, even when that tab is collapsed for
        /// non-xArray readers, because VerifyAndSetLocationSettings still parses these boxes on
        /// every save.
        /// </summary>
        private void LoadLocationSettings()
        {
            LocationConfiguration locationConfiguration = readerConfiguration.ProfileConfiguration.LocationConfiguration;
            textBoxHeight.Text = Convert.ToString(locationConfiguration.Height);
            textBoxX.Text = Convert.ToString(locationConfiguration.XLocation);
            textBoxY.Text = Convert.ToString(locationConfiguration.YLocation);
            textBoxOrientation.Text = Convert.ToString(locationConfiguration.Orientation);
            textBoxComputeWindow.Text = Convert.ToString(locationConfiguration.ComputeWindow);
            textBoxTagAgeInterval.Text = Convert.ToString(locationConfiguration.TagAgeInterval);
            textBoxUpdateInterval.Text = Convert.ToString(locationConfiguration.UpdateInterval);
            textBoxFilter.Text = Convert.ToString(locationConfiguration.Filter);
            MemoryBank memoryBank;
            bool isValidMemoryBank = Enum.TryParse(locationConfiguration.MemoryBank, out memoryBank);
            SetupComboBoxMemoryBank(comboBoxMemoryBankLoc, isValidMemoryBank ? memoryBank : MemoryBank.Epc);
            textBoxBitPointerLoc.Text = locationConfiguration.BitPointer.ToString();
            // As on the WAM tab, the mask length is written after the filter so that the stored
            // value is what the box finally shows.
            textBoxLengthLoc.Text = locationConfiguration.MaskLength.ToString();

            checkBoxEnableLocationUpdateReport.IsChecked = locationConfiguration.EnableLocationUpdateReport;
            checkBoxEnableLocationExitReport.IsChecked = locationConfiguration.EnableLocationExitReport;
            checkBoxEnableLocationEntryReport.IsChecked = locationConfiguration.EnableLocationEntryReport;

            // Location sessions start at 2, so the box lists Session 2 and Session 3; a stored
            // session 3 selects index 1, and VerifyAndSetLocationSettings adds 2 back on save.
            SetupComboBoxSession(comboBoxSessionLocation, locationConfiguration.Session, 2);
            SetupComboBoxMode(comboBoxModeLocation, locationConfiguration.ModeIndex, readerRegion);
            // Clamps the stored location power index to the reader maximum before
            // SetupComboBoxPower looks it up, so that the lookup does not ask for a power index
            // the reader does not offer.
            locationConfiguration.Power = Math.Min(locationConfiguration.Power, readerMaxPower);
            SetupComboBoxPower(comboBoxLocationPower, locationConfiguration.Power);
            // The Remove Beams check box is ticked only for a non-empty disabled-antenna list, and
            // the list is shown comma-separated.
            SetupDisabledAntennaTextbox(textBoxRemoveBeams, locationConfiguration.DisabledAntennas);
            // Whether the algorithm-control group appears is an application setting; when it is
            // off, the box is emptied, and saving then stores an empty list because the empty text
            // parses to no values.
            SetupLocationAlgoConfigTextBox(LocationAlgorithmControlTextBox, locationConfiguration.LocationAlgorithmControl);

            checkBoxSelectedFrequencyLocation.IsChecked = locationConfiguration.SelectedETSIFrequencyEnabled;
            checkBoxJapanSelectedFrequencyLocation.IsChecked = locationConfiguration.SelectedJapanFrequencyEnabled;
            checkBoxEU2SelectedFrequencyLocation.IsChecked = locationConfiguration.SelectedEU2FrequencyEnabled;
            checkBoxFrequencyLocation4.IsChecked = locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[0]];
            checkBoxFrequencyLocation7.IsChecked = locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[1]];
            checkBoxFrequencyLocation10.IsChecked = locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[2]];
            checkBoxFrequencyLocation13.IsChecked = locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[3]];
            checkBoxFrequencyLocation6.IsChecked = locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[0]];
            checkBoxFrequencyLocation12.IsChecked = locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[1]];
            checkBoxFrequencyLocation18.IsChecked = locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[2]];
            checkBoxFrequencyLocation24.IsChecked = locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[3]];
            checkBoxFrequencyLocation1.IsChecked = locationConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[0]];
            checkBoxFrequencyLocation2.IsChecked = locationConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[1]];
            checkBoxFrequencyLocation3.IsChecked = locationConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[2]];
        }

        /// <summary>
        /// Sets checkBoxRemoveBeams from whether the list has entries (an empty list leaves it
        /// unchecked and the text empty), then fills the text box with the list joined by commas,
        /// e.g. [3, 7, 12] becomes "3,7,12".
        /// </summary>
        private void SetupDisabledAntennaTextbox(TextBox textBoxRemoveBeams, List<ushort> list)
        {
            checkBoxRemoveBeams.IsChecked = list.Count == 0 ? false : true;
            textBoxRemoveBeams.Text = "";
            if (checkBoxRemoveBeams.IsChecked.Value) textBoxRemoveBeams.Text = ProfileConfiguration.GetSeparatedListString(',', list);
        }

        /// <summary>
        /// Shows and fills the location algorithm control box from the list when the
        /// LocationAlgorithmConfigEnabled setting is on; otherwise hides the group and clears the
        /// text.
        /// </summary>
        private void SetupLocationAlgoConfigTextBox(TextBox locationAlgorithmControlTextBox, List<uint> list)
        {
            if (ItemTest.Properties.Settings.Default.LocationAlgorithmConfigEnabled)
            {
                LocationAlgorithmConfigGroupBox.Visibility = System.Windows.Visibility.Visible;
                locationAlgorithmControlTextBox.Text = ProfileConfiguration.GetSeparatedListString(',',list);
            }
            else
            {
                LocationAlgorithmConfigGroupBox.Visibility = System.Windows.Visibility.Collapsed;
                locationAlgorithmControlTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Registers the eight sector check boxes, then copies the direction settings into the
        /// direction tab; the memory bank falls back to Epc and the power is clamped the same way
        /// as on the other tabs.
        /// </summary>
        private void LoadDirectionSettings()
        {
            DirectionConfiguration directionConfiguration = readerConfiguration.ProfileConfiguration.DirectionConfiguration;

            // The order of these Add calls defines which ActiveSectors element each box maps to,
            // so checkBoxSector2 pairs with index 0.
            directionSectors.Add(checkBoxSector2);
            directionSectors.Add(checkBoxSector3);
            directionSectors.Add(checkBoxSector4);
            directionSectors.Add(checkBoxSector5);
            directionSectors.Add(checkBoxSector6);
            directionSectors.Add(checkBoxSector7);
            directionSectors.Add(checkBoxSector8);
            directionSectors.Add(checkBoxSector9);

            // Requires ActiveSectors to have at least eight elements, because SetupCheckBoxes
            // indexes it once per check box.
            SetupCheckBoxes(directionSectors, directionConfiguration.ActiveSectors);
            textBoxDirectionFilter.Text = directionConfiguration.Filter;
            MemoryBank memoryBank;
            bool isValidMemoryBank = Enum.TryParse(directionConfiguration.MemoryBank, out memoryBank);
            SetupComboBoxMemoryBank(comboBoxDirectionMemoryBank, isValidMemoryBank ? memoryBank : MemoryBank.Epc);
            textBoxDirectionBitPointer.Text = Convert.ToString(directionConfiguration.BitPointer);
            textBoxDirectionLength.Text = Convert.ToString(directionConfiguration.MaskLength);
            // The clamped power is stored back into the direction configuration before it is
            // displayed.
            directionConfiguration.Power = Math.Min(directionConfiguration.Power, readerMaxPower);
            SetupComboBoxPower(comboBoxDirectionPower, directionConfiguration.Power);

            SetupDirectionModes(directionConfiguration);

            SetupComboBoxFieldOfView(comboBoxFieldOfView, directionConfiguration.FieldOfView);
            textBoxAgeInterval.Text = Convert.ToString(directionConfiguration.AgeInterval);
            textBoxDirectionUpdateInterval.Text = Convert.ToString(directionConfiguration.UpdateInterval);
            checkBoxEnableSendUpdates.IsChecked = directionConfiguration.EnableSendUpdates;

            textBoxDirectionTagPopulation.Text = Convert.ToString(directionConfiguration.TagPopulationLimit);
        }

        /// <summary>
        /// Fills the direction mode box with a reduced set of region modes and renames those
        /// entries to DirectionConfiguration's labels. If the region has mode key 4, that key stays
        /// and key 1 is left out; otherwise key 4 is left out and key 1 stays. Key 0 is in neither
        /// exclusion list.
        /// </summary>
        private void SetupDirectionModes(DirectionConfiguration dirConfig)
        {
            //Get mode lists
            uint[] excludedModesWithHybrid = { 1, 2, 3, 5, 1000, 1002, 1003, 1004, 1005 };
            uint[] excludedModes = { 2, 3, 4, 5, 1000, 1002, 1003, 1004, 1005 };

            // Picks the exclusion list from whether the region defines key 4, so the box never
            // offers both key 1 and key 4 together.
            if(readerRegion.Modes.ContainsKey(4))
            {
                SetupComboBoxMode(comboBoxDirectionMode, dirConfig.ModeIndex, readerRegion, excludedModesWithHybrid);
            }
            else
            {
                SetupComboBoxMode(comboBoxDirectionMode, dirConfig.ModeIndex, readerRegion, excludedModes);
            }
            // Replaces the region's display text with the direction labels, matching on the
            // region's own names; a name missing from the box is skipped. The reverse mapping on
            // save is in VerifyAndSetDirectionSettings.
            ChangeComboBoxText(comboBoxDirectionMode, DirectionConfiguration.HIGH_PERFORMANCE_MODE, "Mode 0 : Max Throughput");
            ChangeComboBoxText(comboBoxDirectionMode, DirectionConfiguration.HIGH_SENSITIVITY_MODE, "Mode 1 : Hybrid Mode (High throughput (M=2))");
            ChangeComboBoxText(comboBoxDirectionMode, DirectionConfiguration.HIGH_SENSITIVITY_MODE, "Mode 4 : Max Miller (High throughput (M=4))");
        }

        /// <summary>
        /// While an RDD capture is running, the filename, the capture window and Start are disabled
        /// and Stop is enabled; with no capture running, the reverse.
        /// </summary>
        private void LoadUtilitySettings()
        {
            UtilitiesConfiguration utilitiesConfiguration = readerConfiguration.ProfileConfiguration.UtilitiesConfiguration;
            textBoxRDDFilename.Text = utilitiesConfiguration.RDDFilename;
            textBoxRDDFilename.IsEnabled = !readerConfiguration.RDDActive;
            textBoxCaptureWindow.Text = Convert.ToString(utilitiesConfiguration.CaptureWindow);
            textBoxCaptureWindow.IsEnabled = !readerConfiguration.RDDActive;
            buttonStartRDD.IsEnabled = !readerConfiguration.RDDActive;
            buttonStopRDD.IsEnabled = readerConfiguration.RDDActive;
        }

        /// <summary>
        /// Hides or shows tabs and groups by reader model, location-only mode, antenna hub and
        /// regulatory region. For a stock profile it also hides OK and disables the four tab grids,
        /// which leaves Save Profile as the way to keep changes under a new name.
        /// </summary>
        private void InitializeComponentVisibility(ReaderModel readerType, bool locationOnly, bool antennaHubEnabled, IRegulatoryRegion region, string profileName)
        {
            // The location tab appears only for xArray readers.
            if (readerType != ReaderModel.XArray)
            {
                tabItemLocation.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Readers that are neither xArray nor xSpan lose the direction tab and the two antenna
            // helper buttons but gain the GPO group, which matches where the constructor sets up
            // gpoToggles.
            if (readerType != ReaderModel.XArray && readerType != ReaderModel.XSpan)
            {
                tabItemTagDirection.Visibility = System.Windows.Visibility.Collapsed;
                buttonSelectAntenna.Visibility = System.Windows.Visibility.Collapsed;
                buttonOptimizedAntenna.Visibility = System.Windows.Visibility.Collapsed;
                groupBoxGPOControl.Visibility = System.Windows.Visibility.Visible;
            }

            // xSpan readers hide the sector check boxes; VerifyAndSetDirectionSettings skips the
            // sector check for them and forces a fixed sector pattern.
            if (readerType == ReaderModel.XSpan)
            {
                groupBoxSectors.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!antennaHubEnabled)
            {
                labelAntennaHubEnabled.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Location-only mode leaves the location tab as the only visible tab.
            if (locationOnly)
            {
                tabItemWAM.Visibility = System.Windows.Visibility.Collapsed;
                tabItemTagDirection.Visibility = System.Windows.Visibility.Collapsed;
                tabItemUtilities.Visibility = System.Windows.Visibility.Collapsed;
            }

            // One frequency group is made visible per matching region family (Japan, the three
            // ETSI variants, the 915-921 MHz ETSI band, FCC); any other region shows none of them,
            // and FCC shows its reduced-power group on the WAM tab alone.
            if (region.EImpinjRegulatoryRegion == ENUM_ImpinjRegulatoryRegion.Japan_916_921_MHz_Without_LBT)
            {
                groupBoxJapanFrequencySettingsWAM.Visibility = System.Windows.Visibility.Visible;
                groupBoxJapanFrequencySettingsLocation.Visibility = System.Windows.Visibility.Visible;
            }
            else if (region.EImpinjRegulatoryRegion == ENUM_ImpinjRegulatoryRegion.ETSI_EN_302_208_v1_2_1 ||
                     region.EImpinjRegulatoryRegion == ENUM_ImpinjRegulatoryRegion.ETSI_EN_300_220 ||
                     region.EImpinjRegulatoryRegion == ENUM_ImpinjRegulatoryRegion.ETSI_EN_302_208_With_LBT)
            {
                groupBoxFrequencySettingsWAM.Visibility = System.Windows.Visibility.Visible;
                groupBoxFrequencySettingsLocation.Visibility = System.Windows.Visibility.Visible;
            }
            else if (region.EImpinjRegulatoryRegion == ENUM_ImpinjRegulatoryRegion.ETSI_915_921_MHz)
            {
                groupBoxEU2FrequencySettingsWAM.Visibility = System.Windows.Visibility.Visible;
                groupBoxEU2FrequencySettingsLocation.Visibility = System.Windows.Visibility.Visible;
            }
            else if (region.EImpinjRegulatoryRegion == ENUM_ImpinjRegulatoryRegion.FCC_Part_15_247)
            {
                groupBoxReducedFrequencySettingsWAM.Visibility = System.Windows.Visibility.Visible;
            }
            // Profiles whose names are in FileSystem.STOCK_PROFILES are opened read-only here.
            if (IsStockProfile(profileName))
            {
                okButton.Visibility = System.Windows.Visibility.Hidden;
                DisableFields();
            }
        }

        /// <summary>
        /// Enables or disables all four tab grids together.
        /// </summary>
        private void SetFields(bool value)
        {
            gridWAM.IsEnabled = value;
            gridLocation.IsEnabled = value;
            gridDirection.IsEnabled = value;
            gridUtilities.IsEnabled = value;
        }

        private void DisableFields()
        {
            SetFields(false);
        }

        private void EnableFields()
        {
            SetFields(true);
        }

        /// <summary>
        /// A name counts as stock when FileSystem.STOCK_PROFILES contains it exactly;
        /// OnSaveProfileClick uses the same test to refuse such names.
        /// </summary>
        private bool IsStockProfile(string profileName)
        {
            return FileSystem.STOCK_PROFILES.Contains(profileName);
        }

        /// <summary>
        /// Wires the button, toggle and closing handlers and finally PropertyChanged. GPO handlers
        /// are attached to both Checked and Unchecked, so either direction of a flip writes the new
        /// state to the reader.
        /// </summary>
        private void InitializeEventHandlers()
        {
            cancelButton.Click += OnCancelClick;
            okButton.Click += OnOKClick;
            buttonSaveProfile.Click += OnSaveProfileClick;
            buttonSelectAntenna.Click += OnClickSelectAntenna;
            buttonSelectDisabledBeam.Click += OnClickDisableBeams;
            buttonOptimizedAntenna.Click += OnClickOptimizedAntenna;
            buttonAllAntenna.Click += OnClickAllAntenna;
            buttonClearAntenna.Click += OnClickClearAntenna;
            buttonStartRDD.Click += OnClickRDDCaptureStart;
            buttonStopRDD.Click += OnClickRDDCaptureStop;
            buttonAdvancedTxPowerConfiguration.Click += OnClickAdvancedTxPowerConfiguration;
            toggleGPOControl1.Checked += OnCheckedChangedGPOControl1;
            toggleGPOControl1.Unchecked += OnCheckedChangedGPOControl1;
            toggleGPOControl2.Checked += OnCheckedChangedGPOControl2;
            toggleGPOControl2.Unchecked += OnCheckedChangedGPOControl2;
            toggleGPOControl3.Checked += OnCheckedChangedGPOControl3;
            toggleGPOControl3.Unchecked += OnCheckedChangedGPOControl3;
            toggleGPOControl4.Checked += OnCheckedChangedGPOControl4;
            toggleGPOControl4.Unchecked += OnCheckedChangedGPOControl4;
            // The closing handler raises Apply however the window closes, including Cancel and the
            // title-bar close button.
            this.Closing += OnProfileConfigWindowClosing;
            buttonStartRDD.IsEnabled = !readerConfiguration.RDDActive;
            buttonStopRDD.IsEnabled = readerConfiguration.RDDActive;
            // Subscribed last; from here on, changing ProfileName rebuilds the title.
            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateTitle();
        }

        /// <summary>
        /// Builds the title from the reader name, the current profile name and the region name.
        /// </summary>
        private void UpdateTitle()
        {
            Title = $"Configure {readerName}        Profile: {ProfileName}        Region: {readerRegion.Name}";
        }

        /// <summary>
        /// Copies active[i] into check box i for as many boxes as the list holds; the array may be
        /// longer, but a shorter array throws an index exception.
        /// </summary>
        private void SetupCheckBoxes(List<CheckBox> checkBoxes, bool[] active)
        {
            for (int i = 0; i < checkBoxes.Count; i++)
            {
                checkBoxes[i].IsChecked = active[i];
            }
        }

        /// <summary>
        /// Lists sector numbers 2 to 9 and selects the given sector, at index sector - 2; for
        /// example, sector 5 selects index 3.
        /// </summary>
        private void SetupComboBoxSectors(ComboBox sectorComboBox, uint sector)
        {
            for (int sectorOption = 2; sectorOption <= 9; sectorOption++)
            {
                sectorComboBox.Items.Add(sectorOption);
            }
            sectorComboBox.SelectedIndex = (int)sector - 2;
        }

        /// <summary>
        /// Lists all sessions starting at 0.
        /// </summary>
        private void SetupComboBoxSession(ComboBox sessionComboBox, uint session)
        {
            SetupComboBoxSession(sessionComboBox, session, 0);
        }

        /// <summary>
        /// Rebuilds the session list from startLoc to SESSION_NUM - 1 and selects the stored
        /// session at index session - startLoc; a session below startLoc leaves index 0 selected.
        /// For example, startLoc 2 and session 3 give items "Session 2", "Session 3" and select
        /// index 1.
        /// </summary>
        private void SetupComboBoxSession(ComboBox sessionComboBox, uint session, int startLoc)
        {
            sessionComboBox.Items.Clear();
            for (int i = startLoc; i < SESSION_NUM; i++)
            {
                sessionComboBox.Items.Add("Session " + i);
            }
            // Preselects the first entry, so that a session below startLoc still leaves a
            // selection.
            sessionComboBox.SelectedIndex = 0;
            if (session >= startLoc)
            {
                sessionComboBox.SelectedIndex = Convert.ToInt32(session - startLoc);
            }
        }

        /// <summary>
        /// Lists the transmit powers in reversed enumeration order, then appends the given label
        /// and selects it; with an empty TransmitPowers table the box is left untouched.
        /// </summary>
        private void SetupComboBoxPower(ComboBox powerComboBox, string customStr)
        {
            if (readerConfiguration.TransmitPowers.Count != 0)
            {
                // The reversed order matters: later code converts a selected position back to a
                // power index with Items.Count - SelectedIndex, which assumes the first entry
                // belongs to the highest index.
                foreach (KeyValuePair<ushort, double> index in readerConfiguration.TransmitPowers.Reverse())
                {
                    powerComboBox.Items.Add(index.Value);
                }
                powerComboBox.Items.Add(customStr);
                powerComboBox.SelectedValue = customStr;
            }
        }

        /// <summary>
        /// Fills the box with every integer from READER_MAX_SENSITIVITY up to
        /// READER_MIN_SENSITIVITY, so the max constant must not be numerically greater than the min
        /// constant, or the box stays empty.
        /// </summary>
        private void SetupComboBoxRxSensitivity(ComboBox rxSensitivityComboBox, int rxSensitivity, bool maxSensitivity)
        {
            for (int i = ReaderConfiguration.READER_MAX_SENSITIVITY; i <= ReaderConfiguration.READER_MIN_SENSITIVITY; i++)
            {
                rxSensitivityComboBox.Items.Add(i);
            }
            // Max sensitivity pins and locks the selection; checkBoxMaxRxSensitivity_Checked
            // applies the same rule when the user ticks the box later.
            if (maxSensitivity)
            {
                rxSensitivityComboBox.SelectedItem = ReaderConfiguration.READER_MAX_SENSITIVITY;
                rxSensitivityComboBox.IsEnabled = false;
            }
            else
            {
                rxSensitivityComboBox.SelectedItem = rxSensitivity;
                rxSensitivityComboBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lists every MemoryBank enum value and selects the given one; callers have already
        /// replaced unparseable stored text with Epc.
        /// </summary>
        private void SetupComboBoxMemoryBank(ComboBox mbComboBox, MemoryBank memoryBank)
        {
            foreach (MemoryBank mb in Enum.GetValues(typeof(MemoryBank)).Cast<MemoryBank>())
            {
                mbComboBox.Items.Add(mb);
            }

            mbComboBox.SelectedItem = memoryBank;
        }

        /// <summary>
        /// Lists the transmit powers highest index first and selects the value for powerIndex;
        /// powerIndex must be a key of TransmitPowers, which is why callers clamp to readerMaxPower
        /// first.
        /// </summary>
        private void SetupComboBoxPower(ComboBox powerComboBox, uint powerIndex)
        {
            if (readerConfiguration.TransmitPowers.Count != 0)
            {
                foreach (KeyValuePair<ushort, double> index in readerConfiguration.TransmitPowers.Reverse())
                {
                    powerComboBox.Items.Add(index.Value);
                }
                // Selection is by value; if two indexes map to the same power value, the first
                // matching item in the list is the one selected.
                powerComboBox.SelectedItem = readerConfiguration.TransmitPowers[(ushort)powerIndex];
            }
        }

        /// <summary>
        /// Replaces the item whose text equals the third argument with the second argument; despite
        /// the parameter names, the third argument is the text looked for and the second is the
        /// replacement. Nothing changes when the text is absent.
        /// </summary>
        private void ChangeComboBoxText(ComboBox modeComboBox, string changeTo, string changeFrom)
        {
            int changeIndex = modeComboBox.Items.IndexOf(changeFrom);
            if (changeIndex >= 0)
            {
                // The selected index is re-applied after the replacement so that the displayed
                // choice stays on the same row.
                int selIndex = modeComboBox.SelectedIndex;
                modeComboBox.Items[changeIndex] = changeTo;
                modeComboBox.SelectedIndex = selIndex;
            }
        }

        /// <summary>
        /// Adds the region's mode names in dictionary order, skipping excluded keys, and selects
        /// the stored mode if present; otherwise the first added mode stays selected. Example: keys
        /// {0,1,2,3}, excluded {0,1}, stored mode 1 gives items for 2 and 3 with 2 selected.
        /// </summary>
        private void SetupComboBoxMode(ComboBox modeComboBox, uint mode, IRegulatoryRegion region, params uint[] modesExcluded)
        {
            var regionModesDictionary = region.Modes;
            HashSet<uint> excludedModesHashSet = new HashSet<uint>(modesExcluded);
            foreach (var regionMode in regionModesDictionary)
            {
                if(!excludedModesHashSet.Contains(regionMode.Key))
                {
                    modeComboBox.Items.Add(regionMode.Value);
                    // The null test selects the first non-excluded entry as a fallback, and a
                    // later exact key match overrides it.
                    if ((mode == regionMode.Key) || (modeComboBox.SelectedItem is null))
                    {
                        modeComboBox.SelectedItem = regionMode.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Offers three fixed field-of-view strings; a stored value that matches none of them
        /// leaves the box without a selection.
        /// </summary>
        private void SetupComboBoxFieldOfView(ComboBox comboBox, string fieldOfView)
        {
            comboBox.Items.Add("Wide");
            comboBox.Items.Add("Narrow");
            comboBox.Items.Add("Reader Default");
            comboBox.SelectedItem = fieldOfView;
        }

        /// <summary>
        /// Shows the TARGETS labels and selects the position of the stored mode string within
        /// ACTUAL_TARGET_STRING; an unknown mode gives index -1, meaning no selection, which makes
        /// WAM verification fail until a mode is picked.
        /// </summary>
        private void SetupComboBoxInventory(ComboBox inventoryComboBox, string inventoryMode)
        {
            for (int i = 0; i < TARGETS.Length; i++)
                inventoryComboBox.Items.Add(TARGETS[i]);

            inventoryComboBox.SelectedIndex = Array.FindIndex(ProfileConfiguration.ACTUAL_TARGET_STRING, s => s.Equals(inventoryMode));
        }

        private void OnClickClearAntenna(object sender, EventArgs e)
        {
            textBoxAID.Text = String.Empty;
        }

        /// <summary>
        /// Prepares the antenna picker for the reader model. For xSpan it resolves
        /// AntennaSelectionViewModel with readerType overridden, enables the antennas from the
        /// current text and begins an edit before the window opens; other models get an xArray
        /// picker seeded with the antenna text.
        /// </summary>
        private Window NewAntennaSelectionWindow()
        {
            Window antennaSelectionWindow = null;
            switch (readerType)
            {
                case ReaderModel.XSpan:
                    var antennaSelectionViewModel = _unityContainer.Resolve<AntennaSelectionViewModel>(
                            new ParameterOverride("readerType", ReaderModel.XSpan));

                    antennaSelectionViewModel.EnableAntennas(textBoxAID.Text);
                    antennaSelectionViewModel.BeginEdit();

                    antennaSelectionWindow = new XSpanAntennaSelectionWindow(_unityContainer);
                    break;
                default:
                    antennaSelectionWindow = new XArrayAntennaSelectionWindow(textBoxAID.Text);
                    break;
            }

            return antennaSelectionWindow;
        }

        /// <summary>
        /// Prepares the shared AdvancedTxPowerConfigurationViewModel before the dialog opens. A
        /// numeric power selection seeds every antenna with that power; "Custom" loads the stored
        /// per-antenna powers, but only when the view model does not already hold this reader's
        /// name; otherwise only the enabled antennas are updated and earlier in-memory edits are
        /// kept.
        /// </summary>
        private Window NewAdvancedTxPowerConfigurationWindow(uint maxAntennas, double maxPower)
        {
            //Populate the AdvancedTxPowerConfigurationWindow
            AdvancedTxPowerConfigurationViewModel advancedTxPowerConfigurationVM = _unityContainer.Resolve<AdvancedTxPowerConfigurationViewModel>();

            double comboPowerSelectedValueAsDouble;
            // A numeric selection means universal power, so each enabled antenna starts from that
            // single value.
            if (Double.TryParse(comboBoxPower.SelectedValue.ToString(), out comboPowerSelectedValueAsDouble))
            {
                advancedTxPowerConfigurationVM.InitializeAntennaConfigurations(textBoxAID.Text, maxAntennas, comboPowerSelectedValueAsDouble, maxPower, readerName);
            }
            else if (comboBoxPower.SelectedValue.ToString().Equals("Custom") && !string.Equals(advancedTxPowerConfigurationVM.ReaderName, readerConfiguration.Name))
            {
                // OnCancelClick clears the view model's ReaderName, so after a cancel this branch
                // reloads the saved per-antenna powers instead of keeping unsaved edits.
                var wamConfiguration = readerConfiguration.ProfileConfiguration.WAMConfiguration;
                advancedTxPowerConfigurationVM.LoadAntennaConfigurations(textBoxAID.Text, maxAntennas, wamConfiguration.IndividualTxPowers, maxPower, readerName);
            }
            else
            {
                advancedTxPowerConfigurationVM.UpdateEnabledAntennas(textBoxAID.Text);
            }

            // An edit is begun before the window is created; the window resolves the same view
            // model type from the container.
            advancedTxPowerConfigurationVM.BeginEdit();

            return new AdvancedTxPowerConfigurationWindow(_unityContainer);
        }

        /// <summary>
        /// Reads the antenna choice back once the picker has closed: for xSpan from the container's
        /// AntennaSelectionViewModel, so it needs the container to return the instance set up in
        /// NewAntennaSelectionWindow; otherwise from the xArray window's Antennas property, joining
        /// values with commas.
        /// </summary>
        private void SetAntennaTextBoxText(Window antennaSelectionWindow)
        {
            switch (readerType)
            {
                case ReaderModel.XSpan:
                    var antennaSelectionViewModel = _unityContainer.Resolve<AntennaSelectionViewModel>();
                    var enabledAntennas = antennaSelectionViewModel.EnabledAntennas;
                    textBoxAID.Text = string.Join(",", enabledAntennas);
                    break;
                default:
                    textBoxAID.Text = ((XArrayAntennaSelectionWindow)antennaSelectionWindow).Antennas;
                    break;
            }
        }

        /// <summary>
        /// Sets the disabled-beam text and ticks Remove Beams only when the text is non-empty.
        /// </summary>
        public void SetDisabledBeams(string antennas)
        {
            textBoxRemoveBeams.Text = antennas;
            checkBoxRemoveBeams.IsChecked = !string.IsNullOrEmpty(antennas);
        }

        /// <summary>
        /// Fills the antenna box with every antenna from 1 to the model maximum, times
        /// ANTENNA_HUB_MULTIPLIER when a hub is enabled; for example, a maximum of 4 gives
        /// "1,2,3,4". The string always starts with "1", even when the maximum is below 1.
        /// </summary>
        private void OnClickAllAntenna(object sender, EventArgs e)
        {
            uint maxAntenna = ReaderUtilities.GetMaxAntenna(readerType);
            if (antennaHubEnabled)
            {
                maxAntenna *= ProfileConfiguration.ANTENNA_HUB_MULTIPLIER;
            }
            string antennaAID = "1";
            for (int i = 2; i <= maxAntenna; i++)
            {
                antennaAID += "," + i;
            }
            textBoxAID.Text = antennaAID;

        }

        /// <summary>
        /// Clearing ReaderName on the shared transmit-power view model makes the next advanced
        /// dialog reload per-antenna powers from the saved configuration; the settings already
        /// loaded in readerConfiguration are not touched.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            AdvancedTxPowerConfigurationViewModel advancedTxPowerConfigurationVM = _unityContainer.Resolve<AdvancedTxPowerConfigurationViewModel>();
            advancedTxPowerConfigurationVM.ReaderName = null;

            Close();
        }

        /// <summary>
        /// Recomputes the same hub-adjusted maximum as the callers, for the message text.
        /// </summary>
        private void ShowAntennaConfigurationError()
        {
            uint max = ReaderUtilities.GetMaxAntenna(readerType);
            if (antennaHubEnabled)
            {
                max *= ProfileConfiguration.ANTENNA_HUB_MULTIPLIER;
            }
            MessageBox.Show(string.Format("Invalid antenna set. Must be comma separated integers between {0} and {1}.", 1, max), "Error");
        }

        /// <summary>
        /// Validates the typed antenna list first, so that the picker never starts from unparseable
        /// text, then opens the picker modally and copies its result back.
        /// </summary>
        private void OnClickSelectAntenna(object sender, EventArgs e)
        {
            string antenna = textBoxAID.Text;
            uint max = ReaderUtilities.GetMaxAntenna(readerType);
            if (antennaHubEnabled)
            {
                max *= ProfileConfiguration.ANTENNA_HUB_MULTIPLIER;
            }
            if (!WAMConfiguration.IsValidAntennaSet(antenna, max))
            {
                ShowAntennaConfigurationError();
                return;
            }

            Window antennaSelectionWindow = NewAntennaSelectionWindow();
            antennaSelectionWindow.Owner = this;
            // Reads Owner.Icon, so this window must have been given an Owner before any of these
            // dialogs is opened.
            antennaSelectionWindow.Icon = Owner.Icon;
            antennaSelectionWindow.ShowDialog();

            //Set antenna selection textbox after window closes
            SetAntennaTextBoxText(antennaSelectionWindow);
        }

        /// <summary>
        /// Validates the antenna list, opens the per-antenna transmit power dialog with the
        /// hub-adjusted antenna count and the reader's highest power converted from an index to dB,
        /// then copies the enabled antennas and the power mode back from the shared view model.
        /// </summary>
        private void OnClickAdvancedTxPowerConfiguration(object sender, RoutedEventArgs e)
        {
            string antennaString = textBoxAID.Text;

            uint maxAntenna = ReaderUtilities.GetMaxAntenna(readerType);
            if (antennaHubEnabled)
            {
                maxAntenna *= ProfileConfiguration.ANTENNA_HUB_MULTIPLIER;
            }

            if (!WAMConfiguration.IsValidAntennaSet(antennaString, maxAntenna))
            {
                ShowAntennaConfigurationError();
                return;
            }

            Window atpcWindow = NewAdvancedTxPowerConfigurationWindow(maxAntenna, ReaderUtilities.PowerIndexTodB(readerMaxPower) /* The maximum possible power */);
            atpcWindow.Owner = this;
            atpcWindow.Icon = Owner.Icon;
            atpcWindow.ShowDialog();

            // The antenna box is replaced by the view model's enabled antennas even if the dialog
            // was dismissed without changes.
            UpdateAntennaTextBoxText();

            UpdateTxPowerComboBox();
        }

        /// <summary>
        /// When the view model reports per-antenna powers, ensures the power box has a "Custom"
        /// entry and selects it, so that VerifyAndSetWAMSettings takes the per-antenna branch.
        /// </summary>
        private void UpdateTxPowerComboBox()
        {
            if (_unityContainer.Resolve<AdvancedTxPowerConfigurationViewModel>().IsIndividualAntennaConfiguration)
            {
                if (!comboBoxPower.Items.Contains("Custom"))
                    comboBoxPower.Items.Add("Custom");

                comboBoxPower.SelectedValue = "Custom";
            }
        }

        /// <summary>
        /// Joins the view model's enabled antenna numbers with commas into the antenna box.
        /// </summary>
        private void UpdateAntennaTextBoxText()
        {
            List<ushort> enabledAntennas = _unityContainer.Resolve<AdvancedTxPowerConfigurationViewModel>().EnabledAntennas;
            textBoxAID.Text = string.Join(",", enabledAntennas);
        }

        /// <summary>
        /// Opens the beam picker seeded with the current disabled-beam text and writes its result
        /// back through SetDisabledBeams; other reader models do nothing here.
        /// </summary>
        private void OnClickDisableBeams(object sender, EventArgs e)
        {
            if (readerType == ReaderModel.XArray)
            {
                XArrayAntennaSelectionWindow beamsWindow = new XArrayAntennaSelectionWindow(textBoxRemoveBeams.Text);
                beamsWindow.Owner = this;
                beamsWindow.Icon = Owner.Icon;
                beamsWindow.ShowDialog();
                SetDisabledBeams(beamsWindow.Antennas);
            }
        }

        /// <summary>
        /// Uses the model's optimized antenna list when there is one; an empty list means the model
        /// has none and produces an error message instead.
        /// </summary>
        private void OnClickOptimizedAntenna(object sender, RoutedEventArgs e)
        {
            ICollection<ushort> optimizedAntennaList = AntennaUtilities.GetOptimizedAntennaList(readerType);
            if (optimizedAntennaList.Count > 0)
            {
                textBoxAID.Text = string.Join(",", optimizedAntennaList);
            }
            else
            {
                MessageBox.Show("Optimized Antenna List only available with xArray or xSpan!", "Error");
            }
        }

        /// <summary>
        /// Locks the placement, Gen2, location and reporting groups while the import option is
        /// ticked; the Unchecked handler unlocks them.
        /// </summary>
        private void OnImportLocationChecked(object sender, EventArgs e)
        {
            groupBoxPlacementConfig.IsEnabled = false;
            groupBoxGen2.IsEnabled = false;
            groupBoxLocationConfig.IsEnabled = false;
            groupBoxLocationReporting.IsEnabled = false;
        }

        private void OnImportLocationUnchecked(object sender, EventArgs e)
        {
            groupBoxPlacementConfig.IsEnabled = true;
            groupBoxGen2.IsEnabled = true;
            groupBoxLocationConfig.IsEnabled = true;
            groupBoxLocationReporting.IsEnabled = true;
        }

        /// <summary>
        /// On OK, everything is validated and written into readerConfiguration, saved under the
        /// current profile name, and reported through Apply; then the main window's location plot
        /// is redrawn and the dialog closes. A failed check leaves the dialog open on the tab of
        /// the bad field.
        /// </summary>
        private void OnOKClick(object sender, EventArgs e)
        {
            if (VerifyAndSetAllSettings())
            {
                SaveSettingsToProfile(ProfileName);
                // The redraw that follows casts Application.Current.MainWindow to MainWindow, so
                // it assumes the application's main window is of that type.
                if (Apply != null)
                {
                    Apply(this, new ApplySettingsEventArgs<Tuple<int, string>>
                    {
                        Result = new Tuple<int, string>(_index, ProfileName)
                    });
                }
                (System.Windows.Application.Current.MainWindow as MainWindow).DrawLocationPlot();
                Close();
            }
        }

        /// <summary>
        /// Checks the WAM tab in a fixed order, switching to the WAM tab and returning false at the
        /// first failure. Bit pointer, mask length, empty-field timeout and ping interval are
        /// written as soon as they parse, so a later failure leaves those already changed; the rest
        /// is written only after every check passes.
        /// </summary>
        private bool VerifyAndSetWAMSettings()
        {
            WAMConfiguration wamConfiguration = readerConfiguration.ProfileConfiguration.WAMConfiguration;

            // The antenna maximum is multiplied by ANTENNA_HUB_MULTIPLIER when an antenna hub is
            // enabled, the same rule used by the antenna buttons.
            uint max = ReaderUtilities.GetMaxAntenna(readerType);
            if (antennaHubEnabled)
            {
                max *= ProfileConfiguration.ANTENNA_HUB_MULTIPLIER;
            }
            string antennaIDs = textBoxAID.Text;

            // An empty antenna list is rejected here even though the other antenna checks only
            // validate the text's format.
            if (string.IsNullOrEmpty(antennaIDs) || !WAMConfiguration.IsValidAntennaSet(antennaIDs, max))
            {
                ShowAntennaConfigurationError();
                return false;
            }

            // The mode is found by matching the selected display text against the region's mode
            // names; no selection or no match gives 0, which IsValidModeIndex then judges.
            uint modeIndex = GetModeIndex(comboBoxMode, readerRegion);
            if (!wamConfiguration.IsValidModeIndex(modeIndex, readerRegion))
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM mode index.", "Error");
                return false;
            }

            ushort population;
            // The population must parse as a ushort and pass the configuration's own check; the
            // message quotes 0 to 65535 as the range.
            if (!ushort.TryParse(textBoxPopulation.Text, out population) || !wamConfiguration.IsValidPopulation(population))
            {
                tabItemWAM.IsSelected = true;
                DisplayErrorMessage("WAM initial population", 0.ToString(), UInt16.MaxValue.ToString(), "tags");
                return false;
            }

            ushort session;
            // The session is the combo box position, because the WAM list starts at Session 0; no
            // selection (-1) fails the ushort parse.
            if (!ushort.TryParse(Convert.ToString(comboBoxSession.SelectedIndex), out session) || !wamConfiguration.IsValidSession(session))
            {
                tabItemWAM.IsSelected = true;
                DisplayErrorMessage("WAM session", ProfileConfiguration.SESSION_MIN.ToString(), ProfileConfiguration.SESSION_MAX.ToString());
                return false;
            }

            // Reverses the mapping in SetupComboBoxInventory: the selected position picks the
            // stored string. No selection (-1) gives null, which fails the check below.
            string inventoryMode = comboBoxTarget.SelectedIndex < 0 ? null : ProfileConfiguration.ACTUAL_TARGET_STRING[comboBoxTarget.SelectedIndex];
            if (!wamConfiguration.IsValidInventoryMode(inventoryMode))
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM inventory mode.");
                return false;
            }

            //This will only be used if the user did NOT configure individual antenna tx powers.
            uint powerIndex = 0;
            double powerIndexAsDouble;
            // A numeric selection means universal power: Count - SelectedIndex turns the position
            // back into a power index. For example, with 81 powers listed highest first, index 0
            // gives 81 and the last entry (index 80) gives 1. A "Custom" selection fails the parse
            // and leaves powerIndex at 0.
            if (Double.TryParse(comboBoxPower.SelectedValue.ToString(), out powerIndexAsDouble))
            {
                // gets the class position from the combo box selection, using this with the power not the power index as the numbers decrease while mdBm value
                // is increasing
                powerIndex = Convert.ToUInt32(comboBoxPower.Items.Count - comboBoxPower.SelectedIndex);
                if (!wamConfiguration.IsValidPowerIndex(powerIndex, readerMaxPower))
                {
                    tabItemWAM.IsSelected = true;
                    DisplayErrorMessage("WAM Power", WAMConfiguration.POWER_MIN_INDEX.ToString(), WAMConfiguration.DEFAULT_POWER_MAX_INDEX.ToString());
                    return false;
                }
            }

            bool success;
            // The filter text is only checked here; HandleBinaryFilter shows its own message, and
            // the raw hex text, not the binary string, is what gets stored later.
            string filter = HandleBinaryFilter(textBoxWAMFilter.Text, tabItemWAM, "WAM->Filter", out success);
            if (!string.IsNullOrEmpty(textBoxWAMFilter.Text) && !success)
            {
                return false;
            }

            uint bitPointer;
            if (UInt32.TryParse(textBoxBitPointer.Text, out bitPointer))
            {
                wamConfiguration.BitPointer = bitPointer;
            }
            else
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM->BitPointer Value! It must be a positive 32-bit value.");
                return false;
            }

            uint length;
            if (UInt32.TryParse(textBoxLength.Text, out length))
            {
                wamConfiguration.MaskLength = length;
            }
            else
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM->Mask Length Value! It must be a positive 32-bit value.");
                return false;
            }

            // The binary filter must cover at least MaskLength bits; for example, filter "AB"
            // gives 8 bits, so a mask length of 16 is rejected.
            if (!string.IsNullOrEmpty(filter) && filter.Length < wamConfiguration.MaskLength)
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM->Filter Value! The Filter must have more bits than the Bit Pointer and Mask Length.");
                return false;
            }

            // Converts the selected item directly; a missing selection converts to 0, which
            // IsValidRxSensitivity then has to reject.
            int rxSensitivity = Convert.ToInt32(comboBoxRxSensitivity.SelectedValue);
            if (!wamConfiguration.IsValidRxSensitivity(rxSensitivity))
            {
                tabItemWAM.IsSelected = true;
                DisplayErrorMessage("WAM Rx Sensitivity", ReaderConfiguration.READER_MAX_SENSITIVITY.ToString(), ReaderConfiguration.READER_MIN_SENSITIVITY.ToString());
                return false;
            }

            ushort emptyFieldTimeoutMs;
            if (UInt16.TryParse(textBoxEmptyFieldTimeout.Text, out emptyFieldTimeoutMs))
            {
                wamConfiguration.EmptyFieldTimeoutMs = emptyFieldTimeoutMs;
            }
            else
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM->EmptyFieldTimeout Value! It must be a positive 16-bit value.");
                return false;
            }

            ushort fieldPingIntervalMs;
            if (UInt16.TryParse(textBoxFieldPingInterval.Text, out fieldPingIntervalMs))
            {
                wamConfiguration.FieldPingIntervalMs = fieldPingIntervalMs;
            }
            else
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid WAM->FieldPingInterval Value! It must be a positive 16-bit value.");
                return false;
            }

            // At most ten reduced-power channels may be selected at once.
            var numberOfReducedPowerFrequencies = ReducedPowerFrequencies.Count(rpc => rpc.IsSelected == true);
            if (numberOfReducedPowerFrequencies > 10)
            {
                tabItemWAM.IsSelected = true;
                MessageBox.Show("Invalid reduced power frequencies! Only 10 frequency channels can have power reduced at once.");
                return false;
            }

            // All checks have passed, so the remaining values go into the configuration; the
            // TrySet calls take the values validated above.
            wamConfiguration.TrySetAntennaIDs(antennaIDs, max);
            wamConfiguration.TrySetModeIndex(modeIndex, readerRegion);
            wamConfiguration.TrySetInventoryMode(inventoryMode);
            wamConfiguration.TrySetPopulation(population);
            wamConfiguration.TrySetSession(session);
            wamConfiguration.TrySetInventoryMode(inventoryMode);

            // powerIndex 0 marks a "Custom" selection; the per-antenna powers are then taken from
            // the shared view model as edited in the advanced dialog.
            if (powerIndex != 0)
                wamConfiguration.TrySetPower(powerIndex, readerMaxPower);
            else
            {
                AdvancedTxPowerConfigurationViewModel advancedTxPowerConfigurationVM = _unityContainer.Resolve<AdvancedTxPowerConfigurationViewModel>();
                wamConfiguration.TrySetIndividualAntennaPowers(advancedTxPowerConfigurationVM.AntennaConfigurations, readerMaxPower);
            }

            wamConfiguration.TrySetRxSensitivity(rxSensitivity);
            wamConfiguration.FastIDEnabled = checkBoxFastID.IsChecked.Value;
            wamConfiguration.MaxSensitivity = checkBoxMaxSensitivity.IsChecked.Value;
            wamConfiguration.LowDutyCycleEnabled = checkBoxLowDutyCycle.IsChecked.Value;
            wamConfiguration.AntennaHubEnabled = antennaHubEnabled;
            wamConfiguration.SelectedETSIFrequencyEnabled = checkBoxSelectedFrequencyWAM.IsChecked.Value;
            wamConfiguration.SelectedJapanFrequencyEnabled = checkBoxJapanSelectedFrequencyWAM.IsChecked.Value;
            wamConfiguration.SelectedEU2FrequencyEnabled = checkBoxEU2SelectedFrequencyWAM.IsChecked.Value;
            wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[0]] =
                checkBoxFrequencyWAM4.IsChecked.Value;
            wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[1]] =
                checkBoxFrequencyWAM7.IsChecked.Value;
            wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[2]] =
                checkBoxFrequencyWAM10.IsChecked.Value;
            wamConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[3]] =
                checkBoxFrequencyWAM13.IsChecked.Value;
            wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[0]] =
                checkBoxFrequencyWAM6.IsChecked.Value;
            wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[1]] =
                checkBoxFrequencyWAM12.IsChecked.Value;
            wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[2]] =
                checkBoxFrequencyWAM18.IsChecked.Value;
            wamConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[3]] =
                checkBoxFrequencyWAM24.IsChecked.Value;
            wamConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[0]] =
                checkBoxFrequencyWAM1.IsChecked.Value;
            wamConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[1]] =
                checkBoxFrequencyWAM2.IsChecked.Value;
            wamConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[2]] =
                checkBoxFrequencyWAM3.IsChecked.Value;
            // The filter is stored as typed, hex text included; the binary form is only used for
            // validation.
            wamConfiguration.Filter = textBoxWAMFilter.Text;
            // The memory bank is stored only when something is selected; otherwise the previous
            // value is kept.
            if (comboBoxMemoryBank.SelectedValue != null)
            {
                wamConfiguration.MemoryBank = comboBoxMemoryBank.SelectedValue.ToString();
            }
            return true;
        }

        /// <summary>
        /// Checks the location tab in order and stops at the first failure with the location tab
        /// selected. Mask length and bit pointer are written as soon as they parse; the other
        /// values are written only after every check, including the disabled-beam checks, has
        /// passed.
        /// </summary>
        private bool VerifyAndSetLocationSettings()
        {
            LocationConfiguration locationConfiguration = readerConfiguration.ProfileConfiguration.LocationConfiguration;

            ushort heightCM;
            // Each numeric box must first parse into its target type (for example, orientation as
            // a short) and then pass the configuration's range check; the messages quote the
            // matching constants.
            if (!ushort.TryParse(textBoxHeight.Text, out heightCM) || !locationConfiguration.IsValidHeight(heightCM))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("location height",
                    LocationConfiguration.HEIGHT_MIN.ToString(), LocationConfiguration.HEIGHT_MAX.ToString(), "cm");
                return false;
            }

            int x;
            if (!int.TryParse(textBoxX.Text, out x) || !locationConfiguration.IsValidXLocation(x))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("x location",
                    int.MinValue.ToString(), int.MaxValue.ToString());
                return false;
            }

            int y;
            if (!int.TryParse(textBoxY.Text, out y) || !locationConfiguration.IsValidYLocation(y))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("y location",
                    int.MinValue.ToString(), int.MaxValue.ToString());
                return false;
            }

            short orientation;
            if (!short.TryParse(textBoxOrientation.Text, out orientation) || !locationConfiguration.IsValidOrientation(orientation))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("location orientation",
                    LocationConfiguration.ORIENTATION_MIN.ToString(), LocationConfiguration.ORIENTATION_MAX.ToString(), "degrees");
                return false;
            }

            ushort computeWindow;
            if (!ushort.TryParse(textBoxComputeWindow.Text, out computeWindow) || !locationConfiguration.IsValidComputeWindow(computeWindow))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("compute window",
                    LocationConfiguration.COMPUTE_WINDOW_MIN.ToString(), LocationConfiguration.COMPUTE_WINDOW_MAX.ToString(), "seconds");
                return false;
            }

            ushort tagAgeInterval;
            if (!ushort.TryParse(textBoxTagAgeInterval.Text, out tagAgeInterval) || !locationConfiguration.IsValidTagAgeInterval(tagAgeInterval))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("tag age interval",
                    LocationConfiguration.TAG_AGE_INTERVAL_MIN.ToString(), LocationConfiguration.TAG_AGE_INTERVAL_MAX.ToString());
                return false;
            }

            ushort updateInterval;
            if (!ushort.TryParse(textBoxUpdateInterval.Text, out updateInterval) || !locationConfiguration.IsValidUpdateInterval(updateInterval))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("update interval",
                    LocationConfiguration.UPDATE_INTERVAL_MIN.ToString(), LocationConfiguration.UPDATE_INTERVAL_MAX.ToString(), "seconds");
                return false;
            }

            uint mask;
            if (UInt32.TryParse(textBoxLengthLoc.Text, out mask))
            {
                locationConfiguration.MaskLength = mask;
            }
            else
            {
                tabItemLocation.IsSelected = true;
                MessageBox.Show("Invalid Location->Mask Length Value! It must be a positive 32-bit value.");
                return false;
            }

            uint bitPointer;
            if (UInt32.TryParse(textBoxBitPointerLoc.Text, out bitPointer))
            {
                locationConfiguration.BitPointer = bitPointer;
            }
            else
            {
                tabItemLocation.IsSelected = true;
                MessageBox.Show("Invalid Location->BitPointer Value! It must be a positive 32-bit value.");
                return false;
            }

            bool success;
            // Same filter rules as on the WAM tab: valid hex with a whole number of bytes, and no
            // shorter than the mask length.
            string filter = HandleBinaryFilter(textBoxFilter.Text, tabItemLocation, "Location->Filter", out success);
            if (!string.IsNullOrEmpty(textBoxFilter.Text) && !success)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(filter) && filter.Length < locationConfiguration.MaskLength)
            {
                tabItemLocation.IsSelected = true;
                MessageBox.Show("Invalid Location->Filter Value! The Filter must have more bits than the Bit Pointer and Mask Length.");
                return false;
            }

            uint session = 0;
            // No selection gives "-1", which does not parse as uint and is reported as an invalid
            // session; otherwise this is the offset from Session 2.
            if (!uint.TryParse(comboBoxSessionLocation.SelectedIndex.ToString(), out session))
            {
                tabItemLocation.IsSelected = true;
                DisplayErrorMessage("location session",
                    LocationConfiguration.LOCATION_SESSION_MIN.ToString(), LocationConfiguration.LOCATION_SESSION_MAX.ToString());
                return false;
            }

            // The position maps back to a power index exactly as in the WAM check; for example,
            // index 0 of 81 entries gives 81, and no selection (-1) gives Count + 1, which is
            // above readerMaxPower and rejected.
            uint power = Convert.ToUInt32(comboBoxLocationPower.Items.Count - comboBoxLocationPower.SelectedIndex);
            if (power < 1 || power > readerMaxPower)
            {
                tabItemLocation.IsSelected = true;
                MessageBox.Show("Invalid Location->Power Value!");
                return false;
            }

            // When Remove Beams is unticked, an empty list is saved whatever the text box holds.
            List<ushort> disabledBeamList = new List<ushort>();
            if (checkBoxRemoveBeams.IsChecked == true)
            {
                disabledBeamList = ToDisabledAntennaList(textBoxRemoveBeams.Text);
            }
            // A null list means ToDisabledAntennaList hit an entry that is not a ushort.
            if (disabledBeamList == null)
            {
                tabItemLocation.IsSelected = true;
                MessageBox.Show("Invalid Disabled Beam List! All values must be numbers between 1 and 52.");
                return false;
            }

            // Beams are checked first for count (MAX_DISABLED_ANTENNAS) and then for range
            // (MIN_ANTENNA_NUMBER to MAX_ANTENNA_NUMBER); the messages quote the figures 24, 1 and
            // 52.
            if (disabledBeamList.Count > LocationConfiguration.MAX_DISABLED_ANTENNAS)
            {
                tabItemLocation.IsSelected = true;
                MessageBox.Show("Invalid Disabled Beam List! Cannot disable more than 24 beams at once.");
                return false;
            }

            foreach (ushort disabledBeam in disabledBeamList)
            {
                if (disabledBeam < LocationConfiguration.MIN_ANTENNA_NUMBER || disabledBeam > LocationConfiguration.MAX_ANTENNA_NUMBER)
                {
                    tabItemLocation.IsSelected = true;
                    MessageBox.Show("Invalid Disabled Beam List! All values must be between 1 and 52.");
                    return false;
                }
            }

            // Entries that are not unsigned integers are skipped without a message; for example,
            // "5,x,9" stores [5, 9], and an empty box stores an empty list.
            List<uint> locationAlgoConfigList = new List<uint>();

            foreach (var stringRep in LocationAlgorithmControlTextBox.Text.Split(','))
            {
                uint configValue;
                if (uint.TryParse(stringRep, out configValue))
                {
                    locationAlgoConfigList.Add(configValue);
                }
            }

            locationConfiguration.ModeIndex = GetModeIndex(comboBoxModeLocation, readerRegion);
            locationConfiguration.Filter = textBoxFilter.Text;
            // Stores the combo box text, which is the enum name of the selected memory bank.
            locationConfiguration.MemoryBank = comboBoxMemoryBankLoc.Text;
            locationConfiguration.TrySetComputeWindow(computeWindow);
            locationConfiguration.TrySetTagAgeInterval(tagAgeInterval);
            locationConfiguration.TrySetUpdateInterval(updateInterval);
            locationConfiguration.TrySetHeight(heightCM);
            locationConfiguration.TrySetXLocation(x);
            locationConfiguration.TrySetYLocation(y);
            locationConfiguration.TrySetOrientation(orientation);
            // Adds back the offset of 2 used when the session list was built, so index 0 is stored
            // as session 2.
            locationConfiguration.Session = session + 2;
            locationConfiguration.Power = power;
            locationConfiguration.EnableLocationUpdateReport = checkBoxEnableLocationUpdateReport.IsChecked.Value;
            locationConfiguration.EnableLocationEntryReport = checkBoxEnableLocationEntryReport.IsChecked.Value;
            locationConfiguration.EnableLocationExitReport = checkBoxEnableLocationExitReport.IsChecked.Value;
            locationConfiguration.SelectedETSIFrequencyEnabled = checkBoxSelectedFrequencyLocation.IsChecked.Value;
            locationConfiguration.SelectedJapanFrequencyEnabled = checkBoxJapanSelectedFrequencyLocation.IsChecked.Value;
            locationConfiguration.SelectedEU2FrequencyEnabled = checkBoxEU2SelectedFrequencyLocation.IsChecked.Value;
            locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[0]] = checkBoxFrequencyLocation4.IsChecked.Value;
            locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[1]] = checkBoxFrequencyLocation7.IsChecked.Value;
            locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[2]] = checkBoxFrequencyLocation10.IsChecked.Value;
            locationConfiguration.ETSIFrequenciesEnabled[WAMConfiguration.ETSI_FREQUENCY_CHANNELS[3]] = checkBoxFrequencyLocation13.IsChecked.Value;
            locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[0]] = checkBoxFrequencyLocation6.IsChecked.Value;
            locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[1]] = checkBoxFrequencyLocation12.IsChecked.Value;
            locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[2]] = checkBoxFrequencyLocation18.IsChecked.Value;
            locationConfiguration.JapanFrequenciesEnabled[WAMConfiguration.JAPAN_FREQUENCY_CHANNELS[3]] = checkBoxFrequencyLocation24.IsChecked.Value;
            locationConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[0]] = checkBoxFrequencyLocation1.IsChecked.Value;
            locationConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[1]] = checkBoxFrequencyLocation2.IsChecked.Value;
            locationConfiguration.EU2FrequenciesEnabled[WAMConfiguration.EU2_FREQUENCY_CHANNELS[2]] = checkBoxFrequencyLocation3.IsChecked.Value;
            locationConfiguration.DisabledAntennas = disabledBeamList;
            locationConfiguration.LocationAlgorithmControl = locationAlgoConfigList;
            return true;
        }

        /// <summary>
        /// Splits on commas, dropping empty pieces, and parses each piece as a ushort; for example,
        /// "3,,7" gives [3, 7], "" gives an empty list, and "3,a" gives null. Range checks are left
        /// to the caller.
        /// </summary>
        private List<ushort> ToDisabledAntennaList(string stringRep)
        {
            List<ushort> disabledAntennaList = new List<ushort>();
            foreach (var disabledAntennaString in stringRep.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ushort value;
                if (!ushort.TryParse(disabledAntennaString, out value))
                {
                    return null;
                }
                disabledAntennaList.Add(value);
            }
            return disabledAntennaList;
        }

        /// <summary>
        /// Checks the direction tab: sectors (except on xSpan), age interval, update interval,
        /// population limit, power, bit pointer, mask length and filter. Nothing is written to the
        /// configuration until all of them pass.
        /// </summary>
        private bool VerifyAndSetDirectionSettings()
        {
            DirectionConfiguration directionConfiguration = readerConfiguration.ProfileConfiguration.DirectionConfiguration;

            // Reads the sector boxes in the order LoadDirectionSettings registered them.
            List<bool> activeSectors = new List<bool>();
            for (int i = 0; i < directionSectors.Count; i++)
            {
                activeSectors.Add(directionSectors[i].IsChecked.Value);
            }

            // The sector rules are checked only for non-xSpan readers; xSpan sectors are
            // overwritten with a fixed pattern below.
            if (readerType != ReaderModel.XSpan)
            {
                string verifySectorErrorMsg = string.Empty;
                if (!DirectionConfiguration.VerifySectors(activeSectors, out verifySectorErrorMsg))
                {
                    tabItemTagDirection.IsSelected = true;
                    MessageBox.Show(verifySectorErrorMsg);
                    return false;
                }
            }

            ushort age;
            if (!ushort.TryParse(textBoxAgeInterval.Text, out age) || !directionConfiguration.IsValidTagAgeInterval(age))
            {
                tabItemTagDirection.IsSelected = true;
                DisplayErrorMessage("age interval",
                    DirectionConfiguration.TAG_AGE_INTERVAL_MIN.ToString(), DirectionConfiguration.TAG_AGE_INTERVAL_MAX.ToString());
                return false;
            }

            ushort updateInterval;
            if (!ushort.TryParse(textBoxDirectionUpdateInterval.Text, out updateInterval) || !directionConfiguration.IsValidUpdateInterval(updateInterval))
            {
                tabItemTagDirection.IsSelected = true;
                DisplayErrorMessage("update interval",
                    DirectionConfiguration.UPDATE_INTERVAL_MIN.ToString(), DirectionConfiguration.UPDATE_INTERVAL_MAX.ToString());
                return false;
            }

            ushort tagPopulationLimit;
            if (!ushort.TryParse(textBoxDirectionTagPopulation.Text, out tagPopulationLimit) || !directionConfiguration.IsValidTagPopulationLimit(tagPopulationLimit))
            {
                tabItemTagDirection.IsSelected = true;
                DisplayErrorMessage("tag population limit",
                    DirectionConfiguration.TAG_POPULATION_LIMIT_MIN.ToString(), DirectionConfiguration.TAG_POPULATION_LIMIT_MAX.ToString());
                return false;
            }

            // Same position-to-power-index conversion and bounds as the location power check.
            uint power = Convert.ToUInt32(comboBoxDirectionPower.Items.Count - comboBoxDirectionPower.SelectedIndex);
            if (power < 1 || power > readerMaxPower)
            {
                tabItemTagDirection.IsSelected = true;
                MessageBox.Show("Invalid Direction->Power Value!");
                return false;
            }

            uint mask;
            // The bit pointer parse only validates; the value is converted again when it is stored
            // below.
            if (UInt32.TryParse(textBoxDirectionBitPointer.Text, out mask))
            {
            }
            else
            {
                tabItemTagDirection.IsSelected = true;
                MessageBox.Show("Invalid Direction->Bit Pointer Value! It must be a positive 32-bit value.");
                return false;
            }

            // mask is reused: after this parse it holds the mask length, which the filter-length
            // check below compares against.
            if (UInt32.TryParse(textBoxDirectionLength.Text, out mask))
            {
            }
            else
            {
                tabItemTagDirection.IsSelected = true;
                MessageBox.Show("Invalid Direction->Mask Length Value! It must be a positive 32-bit value.");
                return false;
            }

            bool success;
            string filter = HandleBinaryFilter(textBoxDirectionFilter.Text, tabItemTagDirection, "Direction->Filter", out success);
            if (!string.IsNullOrEmpty(textBoxDirectionFilter.Text) && !success)
            {
                return false;
            }

            // The binary filter must be at least the mask length in bits; for example, filter "E2"
            // (8 bits) with mask length 16 is rejected.
            if (!string.IsNullOrEmpty(filter) && filter.Length < mask)
            {
                tabItemTagDirection.IsSelected = true;
                MessageBox.Show("Invalid Direction->Filter Value! The Filter must have more bits than the Bit Pointer and Mask Length.");
                return false;
            }

            // Overwrites the stored sectors with a copy of the check box states.
            directionConfiguration.ActiveSectors = activeSectors.ToArray();
            // For xSpan the first two sectors are forced on and the rest off, whatever the hidden
            // check boxes say.
            if (readerConfiguration.IsXSpan())
            {
                directionConfiguration.ActiveSectors[0] = true;
                directionConfiguration.ActiveSectors[1] = true;
                for (int i = 2; i < directionConfiguration.ActiveSectors.Length; i++)
                {
                    directionConfiguration.ActiveSectors[i] = false;
                }
            }

            // Each lookup returns a mode key only when the selected label equals its direction
            // label and the named region mode exists, and returns 0 otherwise. Taking the maximum
            // keeps the single non-zero result; two lookups share the high-sensitivity label, so
            // with that label selected the larger of the keys found wins.
            directionConfiguration.ModeIndex = Math.Max(
                GetModeIndex(comboBoxDirectionMode, DirectionConfiguration.HIGH_PERFORMANCE_MODE, "Mode 0 : Max Throughput"),
                Math.Max(
                    GetModeIndex(comboBoxDirectionMode, DirectionConfiguration.HIGH_SENSITIVITY_MODE, "Mode 4 : Max Miller (High throughput (M=4))"),
                    GetModeIndex(comboBoxDirectionMode, DirectionConfiguration.HIGH_SENSITIVITY_MODE, "Mode 1 : Hybrid Mode (High throughput (M=2))")));

            directionConfiguration.Power = power;
            directionConfiguration.Filter = textBoxDirectionFilter.Text;
            directionConfiguration.MemoryBank = Convert.ToString(comboBoxDirectionMemoryBank.SelectedItem);
            // These conversions reuse text that already parsed above, so they cannot fail here.
            directionConfiguration.BitPointer = Convert.ToUInt32(textBoxDirectionBitPointer.Text);
            directionConfiguration.MaskLength = Convert.ToUInt32(textBoxDirectionLength.Text);
            directionConfiguration.FieldOfView = Convert.ToString(comboBoxFieldOfView.SelectedItem);
            directionConfiguration.AgeInterval = age;
            directionConfiguration.UpdateInterval = updateInterval;
            directionConfiguration.EnableSendUpdates = checkBoxEnableSendUpdates.IsChecked.Value;
            directionConfiguration.TagPopulationLimit = Convert.ToUInt16(textBoxDirectionTagPopulation.Text);

            return true;
        }

        /// <summary>
        /// Requires a non-empty RDD filename that LogFileEngine and FileInfo can build a path from
        /// without throwing, and a capture window that parses as a non-negative int; only then are
        /// both values stored.
        /// </summary>
        private bool VerifyAndSetUtilitiesSettings()
        {
            UtilitiesConfiguration utilitiesConfiguration = readerConfiguration.ProfileConfiguration.UtilitiesConfiguration;

            if (textBoxRDDFilename.Text == string.Empty)
            {
                tabItemUtilities.IsSelected = true;
                MessageBox.Show("Invalid RDD filename.", "Error");
                return false;
            }

            // Any exception raised while building the log file name or its FileInfo counts as an
            // invalid filename, and its message is shown.
            try
            {
                LogFileEngine engine = new LogFileEngine(readerName, textBoxRDDFilename.Text, ".rdd");
                string filename = engine.GetLogFileName();

                var name = Path.GetFileName(filename);
                FileInfo f = new FileInfo(filename);
            }
            catch (Exception ex)
            {
                tabItemUtilities.IsSelected = true;
                MessageBox.Show("Invalid RDD filename: " + ex.Message, "Error");
                return false;
            }

            int captureWindow;
            if (!int.TryParse(textBoxCaptureWindow.Text, out captureWindow) || captureWindow < 0)
            {
                tabItemUtilities.IsSelected = true;
                MessageBox.Show("Invalid capture window. Value must be a Positive 31-bit value", "Error");
                return false;
            }

            utilitiesConfiguration.RDDFilename = textBoxRDDFilename.Text;
            utilitiesConfiguration.CaptureWindow = captureWindow;

            return true;
        }

        /// <summary>
        /// Always returns true and writes nothing.
        /// </summary>
        private bool VerifyAndSetRegulatoryTestSettings()
        {
            return true;
        }

        /// <summary>
        /// Runs the tab checks in order (WAM, location, direction, utilities) and stops at the
        /// first that fails; earlier tabs have already written their values into
        /// readerConfiguration by then. Hidden tabs are still checked against the values loaded
        /// into them.
        /// </summary>
        private bool VerifyAndSetAllSettings()
        {
            if (!VerifyAndSetWAMSettings() ||
                !VerifyAndSetLocationSettings() ||
                !VerifyAndSetDirectionSettings() ||
                !VerifyAndSetUtilitiesSettings())
            {
                return false;
            }
            // Remembers the selected tab so the next window opens on it.
            readerConfiguration.ProfileConfiguration.SelectedTab = tabControl1.SelectedIndex;
            return true;
        }

        /// <summary>
        /// Writes the profile to profiles/&lt;sanitized reader
        /// name&gt;/&lt;profileName&gt;.profile, relative to the process's working directory,
        /// creating the folder if needed; an existing file with that name is passed straight to
        /// SaveSettingsFile.
        /// </summary>
        private void SaveSettingsToProfile(string profileName)
        {
            string sanitizedReaderName = FileSystem.GetSanitizedDirectoryName(readerName);
            string profileDirectory = Path.Combine("profiles", sanitizedReaderName);
            Directory.CreateDirectory(profileDirectory);

            ProfileSettingsXML.SaveSettingsFile(
                Path.Combine(profileDirectory,
                    profileName + ".profile"),
                readerConfiguration.ProfileConfiguration);
        }

        /// <summary>
        /// Asks for a new profile name and, once it passes the checks, saves under it and makes
        /// this window editable again. This is how changes to a read-only stock profile are kept.
        /// </summary>
        private void OnSaveProfileClick(object sender, EventArgs e)
        {
            PromptWindow promptWindow = new PromptWindow("profile name", "Input profile name")
            {
                Icon = Owner.Icon,
                Owner = this
            };

            promptWindow.ShowDialog();

            if (promptWindow.OK)
            {
                string profileName = promptWindow.Result.Trim();
                // The trimmed name must be non-empty and free of characters that file names cannot
                // contain. All settings are then verified and written into readerConfiguration
                // before the stock-name check, so a reserved name is refused only after the
                // configuration has been updated.
                if (string.IsNullOrEmpty(profileName) || HasInvalidCharacter(profileName, Path.GetInvalidFileNameChars()))
                {
                    MessageBox.Show("Invalid profile filename.", "Error");
                    return;
                }
                else if (!VerifyAndSetAllSettings())
                {
                    return;
                }
                else if (IsStockProfile(profileName))
                {
                    MessageBox.Show(string.Format("{0} is a reserved profile name. Please enter a different name.", profileName), "Error");
                    return;
                }

                // After saving under a non-stock name, OK is shown and the grids are re-enabled,
                // since a stock profile opened read-only.
                SaveSettingsToProfile(profileName);
                okButton.Visibility = System.Windows.Visibility.Visible;
                EnableFields();
                // Renaming here also updates the title through PropertyChanged, and later OK
                // clicks save under this name.
                ProfileName = profileName;
            }
        }

        /// <summary>
        /// Connects two capture engines to the reader, one for RDD and one for FDD data. Only when
        /// both connect does it start their log files and record them on readerConfiguration, then
        /// lock the utility fields and run each engine's Start on its own thread.
        /// </summary>
        private void OnClickRDDCaptureStart(object sender, EventArgs e)
        {
            RddCaptureEngine RDDcaptureEngine = new RddCaptureEngine(readerName, "root", "<reader-password>");
            RddCaptureEngine FDDcaptureEngine = new RddCaptureEngine(readerName, "root", "<reader-password>");
            RDDcaptureEngine.SetStreamUrl("http://" + readerName + "/cgi-bin/rdd-stream");
            FDDcaptureEngine.SetStreamUrl("http://" + readerName + "/cgi-bin/fpga-debug");
            UtilitiesConfiguration utilitiesConfiguration = readerConfiguration.ProfileConfiguration.UtilitiesConfiguration;

            string message;
            // A failed connection shows a message and leaves the UI and readerConfiguration
            // unchanged.
            if (!RDDcaptureEngine.TryToConnect(out message))
            {
                MessageBox.Show("Error! Unable to connect RDD for host '" + readerName + "': " + message);
            }
            else if (!FDDcaptureEngine.TryToConnect(out message))
            {
                MessageBox.Show("Error! Unable to connect FDD for host '" + readerName + "': " + message);
            }
            else
            {
                // The log files take the filename straight from the text box, with .rdd and .fdd
                // extensions, but the capture window from the saved UtilitiesConfiguration, so an
                // edited window value applies only after a successful save.
                readerConfiguration.RDDLogFileEngine.Initialize(readerName, textBoxRDDFilename.Text, ".rdd");
                readerConfiguration.RDDLogFileEngine.Start(utilitiesConfiguration.CaptureWindow);
                readerConfiguration.FDDLogFileEngine.Initialize(readerName, textBoxRDDFilename.Text, ".fdd");
                readerConfiguration.FDDLogFileEngine.Start(utilitiesConfiguration.CaptureWindow);

                // Stored on readerConfiguration so the captures and their log engines keep running
                // after this window closes; LoadUtilitySettings reads RDDActive to restore the
                // button states on the next open.
                readerConfiguration.RDDCapture = RDDcaptureEngine;
                readerConfiguration.FDDCapture = FDDcaptureEngine;
                readerConfiguration.RDDCapture.OnDataCapture += OnRddCapture;
                readerConfiguration.FDDCapture.OnDataCapture += OnFddCapture;
                readerConfiguration.RDDActive = true;
                buttonStartRDD.IsEnabled = false;
                buttonStopRDD.IsEnabled = true;
                textBoxRDDFilename.IsEnabled = false;
                textBoxCaptureWindow.IsEnabled = false;
                // Capture events come from these background threads, so OnRddCapture and
                // OnFddCapture write to the log engines off the UI thread.
                System.Threading.Thread RDDcapture = new System.Threading.Thread(readerConfiguration.RDDCapture.Start);
                RDDcapture.Start();
                System.Threading.Thread FDDCapture = new System.Threading.Thread(readerConfiguration.FDDCapture.Start);
                FDDCapture.Start();

            }
        }

        /// <summary>
        /// Stops the captures through readerConfiguration and unlocks the utility fields and the
        /// Start button.
        /// </summary>
        private void OnClickRDDCaptureStop(object sender, EventArgs e)
        {
            readerConfiguration.StopRDDCapture();
            buttonStartRDD.IsEnabled = true;
            buttonStopRDD.IsEnabled = false;
            textBoxRDDFilename.IsEnabled = true;
            textBoxCaptureWindow.IsEnabled = true;
        }

        /// <summary>
        /// Writes toggle 1's new state to GPO port 1. If the Octane SDK throws, the toggle is
        /// flipped back with its handlers detached, so the revert does not start a second write,
        /// and the error is shown.
        /// </summary>
        private void OnCheckedChangedGPOControl1(object sender, RoutedEventArgs e)
        {
            try
            {
                SetGpoPin(1, gpoToggles[0].IsChecked);
            }
            catch (OctaneSdkException ex)
            {
                // This means that the reader is already busy.
                gpoToggles[0].Checked -= OnCheckedChangedGPOControl1;
                gpoToggles[0].Unchecked -= OnCheckedChangedGPOControl1;
                gpoToggles[0].IsChecked = !gpoToggles[0].IsChecked;
                gpoToggles[0].Checked += OnCheckedChangedGPOControl1;
                gpoToggles[0].Unchecked += OnCheckedChangedGPOControl1;
                MessageBox.Show(string.Format("Unable to connect to reader {0}: {1}", readerName, ex.Message), "Error");
            }

        }
        /// <summary>
        /// Same as port 1, for toggle 2 and GPO port 2.
        /// </summary>
        private void OnCheckedChangedGPOControl2(object sender, RoutedEventArgs e)
        {
            try
            {
                SetGpoPin(2, gpoToggles[1].IsChecked);
            }
            catch (OctaneSdkException ex)
            {
                // This means that the reader is already busy.
                gpoToggles[1].Checked -= OnCheckedChangedGPOControl2;
                gpoToggles[1].Unchecked -= OnCheckedChangedGPOControl2;
                gpoToggles[1].IsChecked = !gpoToggles[1].IsChecked;
                gpoToggles[1].Checked += OnCheckedChangedGPOControl2;
                gpoToggles[1].Unchecked += OnCheckedChangedGPOControl2;
                MessageBox.Show(string.Format("Unable to connect to reader {0}: {1}", readerName, ex.Message), "Error");
            }

        }

        /// <summary>
        /// Same as port 1, for toggle 3 and GPO port 3.
        /// </summary>
        private void OnCheckedChangedGPOControl3(object sender, RoutedEventArgs e)
        {
            try
            {
                SetGpoPin(3, gpoToggles[2].IsChecked);
            }
            catch (OctaneSdkException ex)
            {
                // This means that the reader is already busy.
                gpoToggles[2].Checked -= OnCheckedChangedGPOControl3;
                gpoToggles[2].Unchecked -= OnCheckedChangedGPOControl3;
                gpoToggles[2].IsChecked = !gpoToggles[2].IsChecked;
                gpoToggles[2].Checked += OnCheckedChangedGPOControl3;
                gpoToggles[2].Unchecked += OnCheckedChangedGPOControl3;
                MessageBox.Show(string.Format("Unable to connect to reader {0}: {1}", readerName, ex.Message), "Error");
            }

        }

        /// <summary>
        /// Same as port 1, for toggle 4 and GPO port 4.
        /// </summary>
        private void OnCheckedChangedGPOControl4(object sender, RoutedEventArgs e)
        {
            try
            {
                SetGpoPin(4, gpoToggles[3].IsChecked);
            }
            catch (OctaneSdkException ex)
            {
                // This means that the reader is already busy.
                gpoToggles[3].Checked -= OnCheckedChangedGPOControl4;
                gpoToggles[3].Unchecked -= OnCheckedChangedGPOControl4;
                gpoToggles[3].IsChecked = !gpoToggles[3].IsChecked;
                gpoToggles[3].Checked += OnCheckedChangedGPOControl4;
                gpoToggles[3].Unchecked += OnCheckedChangedGPOControl4;
                MessageBox.Show(string.Format("Unable to connect to reader {0}: {1}", readerName, ex.Message), "Error");
            }

        }

        /// <summary>
        /// Opens a new Octane SDK connection for each write, sets one GPO port, and always
        /// disconnects. A failure from Connect or SetGpo propagates to the toggle handler.
        /// </summary>
        private void SetGpoPin(ushort portNumber, bool portValue)
        {
            ImpinjReader reader = new ImpinjReader();
            try
            {
                reader.Connect(readerName);
                reader.SetGpo(portNumber, portValue);
            }
            finally
            {
                // Exceptions from Disconnect are swallowed so that they cannot replace an
                // exception already thrown by Connect or SetGpo.
                try
                {
                    reader.Disconnect();
                }
                catch (OctaneSdkException)
                {
                }
            }
        }

        /// <summary>
        /// Appends each RDD data buffer, up to capture.size bytes, to the RDD log file.
        /// </summary>
        private void OnRddCapture(object sender, BinaryDataCapture capture)
        {
            readerConfiguration.RDDLogFileEngine.WriteToLog(capture.buffer, capture.size);
        }

        /// <summary>
        /// Appends each FDD data buffer, up to capture.size bytes, to the FDD log file.
        /// </summary>
        private void OnFddCapture(object sender, BinaryDataCapture capture)
        {
            readerConfiguration.FDDLogFileEngine.WriteToLog(capture.buffer, capture.size);
        }

        /// <summary>
        /// Returns true as soon as any of the given characters occurs in the text.
        /// </summary>
        private bool HasInvalidCharacter(string test, char[] chars)
        {
            for (int i = 0; i < chars.Length; i++)
            {
                if (test.Contains(chars[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns a hex filter into a bit string for validation. Empty or whitespace-only input
        /// returns "" and reports success. Any non-hex character, or an odd number of hex digits,
        /// selects the tab, shows a message and reports failure. Example: "E2" gives "11100010";
        /// "ABC" gives 12 bits, which is not a whole byte, and is rejected.
        /// </summary>
        private string HandleBinaryFilter(string textBoxFilterValue, TabItem tabItem, string id, out bool isSuccessful)
        {
            isSuccessful = true;
            string binaryFilter = String.Empty;
            // Surrounding spaces are trimmed, so " AB " validates like "AB"; callers still store
            // the untrimmed text.
            string filter = (textBoxFilterValue ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(filter))
            {
                binaryFilter = Hex2binary(filter);
                if (string.IsNullOrEmpty(binaryFilter))
                {
                    tabItem.IsSelected = true;
                    isSuccessful = false;
                    MessageBox.Show(string.Format("Invalid {0} Value! It must be a hexadecimal value.", id));
                }
                else if (binaryFilter.Length % 8 != 0)
                {
                    tabItem.IsSelected = true;
                    isSuccessful = false;
                    MessageBox.Show(string.Format("Invalid {0} Value! It must have an even number of hexadecimal characters.", id));
                }
            }
            // On failure the (possibly non-empty) bit string is still returned, so callers must
            // test the success flag and not only the string.
            return binaryFilter;
        }

        /// <summary>
        /// Lowercase hex digit to four bits; Hex2binary lowercases its input before looking digits
        /// up.
        /// </summary>
        private static readonly Dictionary<char, String> hexCharacterToBinary = new Dictionary<char, string>
        {
            {'0', "0000"}, {'1', "0001"}, {'2', "0010"}, {'3', "0011"},
            {'4', "0100"}, {'5', "0101"}, {'6', "0110"}, {'7', "0111"},
            {'8', "1000"}, {'9', "1001"}, {'a', "1010"}, {'b', "1011"},
            {'c', "1100"}, {'d', "1101"}, {'e', "1110"}, {'f', "1111"}
        };

        /// <summary>
        /// Expands each hex digit to four bits, so "1F" gives "00011111"; a single character
        /// outside 0-9 and a-f, such as the x in "0x1F", makes the whole result "".
        /// </summary>
        public string Hex2binary(string hexValue)
        {
            StringBuilder binaryValueSB = new StringBuilder();
            string hexVal = hexValue.ToLower();
            for (int i = 0; i < hexVal.Length; i++)
            {
                char c = hexVal[i];
                if (hexCharacterToBinary.ContainsKey(c))
                {
                    binaryValueSB.Append(hexCharacterToBinary[char.ToLower(c)]);
                }
                else
                {
                    // Discarding what was built means any invalid character yields an empty
                    // string, which HandleBinaryFilter reports as not hexadecimal.
                    binaryValueSB = new StringBuilder();
                    break;
                }
            }
            return binaryValueSB.ToString();
        }

        /// <summary>
        /// Returns the key of the region mode whose name equals modeName, but only while the combo
        /// box shows the label currentName; otherwise, or when no region mode has that name, it
        /// returns 0.
        /// </summary>
        private UInt32 GetModeIndex(ComboBox combo, string currentName, string modeName)
        {
            UInt32 mode = 0;
            if (combo.SelectedItem != null &&
                String.Compare((string)combo.SelectedItem, currentName) == 0)
            {
                foreach (KeyValuePair<UInt32, string> index in readerRegion.Modes)
                {
                    if (String.Compare(modeName, index.Value) == 0)
                    {
                        mode = index.Key;
                        break;
                    }
                }
            }
            return mode;
        }

        /// <summary>
        /// Returns the key of the region mode whose display name equals the selected text; no
        /// selection or no match returns 0, which cannot be told apart from a real mode 0.
        /// </summary>
        private UInt32 GetModeIndex(ComboBox combo, IRegulatoryRegion readerRegion)
        {
            UInt32 modeIndex = 0;
            if (combo.SelectedItem != null)
            {
                foreach (KeyValuePair<UInt32, string> mode in readerRegion.Modes)
                {
                    if (String.Compare((string)combo.SelectedItem, mode.Value) == 0)
                    {
                        modeIndex = mode.Key;
                        break;
                    }
                }
            }

            return modeIndex;
        }

        /// <summary>
        /// Shows "Invalid X. Value must be between min and max unit." using the given texts.
        /// </summary>
        private void DisplayErrorMessage(string propertyName, string min, string max, string unit = "")
        {
            System.Windows.MessageBox.Show(string.Format("Invalid {0}. Value must be between {1} and {2} {3}.", propertyName, min, max, unit));
        }

        /// <summary>
        /// Whenever the inventory target changes, the session box is re-enabled; choosing the
        /// suppression target rebuilds the session list, selects Session 1 and locks it. Switching
        /// away later unlocks the box but keeps Session 1 selected.
        /// </summary>
        private void comboBoxTarget_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Enabling 'Session' selection combobox.
            comboBoxSession.IsEnabled = true;

            // If 'Single Target w/ Suppression (Tag Focus)' is selected,
            // Session is set to S1, and the combo box value cannot be changed.
            if (((System.Windows.Controls.ComboBox)sender).SelectedItem != null &&
                ((System.Windows.Controls.ComboBox)sender).SelectedItem.ToString() == SINGLE_TARGET_SUPPRESSION)
            {
                SetupComboBoxSession(comboBoxSession, 1);
                comboBoxSession.IsEnabled = false;
            }
        }

        private void buttonApplyEngPasscode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void buttonStartRegulatoryTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void buttonStopRegulatoryTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        private int _index;
        
        /// <summary>
        /// Raises Apply on every close path with the current row index and profile name, so the
        /// owner is told about a Save Profile rename even when OK is never clicked.
        /// </summary>
        private void OnProfileConfigWindowClosing(object sender, CancelEventArgs cae)
        {
            if (Apply != null)
            {
                Apply(this, new ApplySettingsEventArgs<Tuple<int, string>>
                {
                    Result = new Tuple<int, string>(_index, ProfileName)
                });
            }
        }

        /// <summary>
        /// Enables all eleven WAM channel boxes for the ETSI, Japan and EU2 groups; only the group
        /// matching the region is visible.
        /// </summary>
        private void checkBoxSelectedFrequencyWAM_Checked(object sender, RoutedEventArgs e)
        {
            checkBoxFrequencyWAM4.IsEnabled = true;
            checkBoxFrequencyWAM7.IsEnabled = true;
            checkBoxFrequencyWAM10.IsEnabled = true;
            checkBoxFrequencyWAM13.IsEnabled = true;
            checkBoxFrequencyWAM6.IsEnabled = true;
            checkBoxFrequencyWAM12.IsEnabled = true;
            checkBoxFrequencyWAM18.IsEnabled = true;
            checkBoxFrequencyWAM24.IsEnabled = true;
            checkBoxFrequencyWAM1.IsEnabled = true;
            checkBoxFrequencyWAM2.IsEnabled = true;
            checkBoxFrequencyWAM3.IsEnabled = true;
        }

        /// <summary>
        /// Disables the same eleven WAM channel boxes; their ticks are kept and still saved.
        /// </summary>
        private void checkBoxSelectedFrequencyWAM_Unchecked(object sender, RoutedEventArgs e)
        {
            checkBoxFrequencyWAM4.IsEnabled = false;
            checkBoxFrequencyWAM7.IsEnabled = false;
            checkBoxFrequencyWAM10.IsEnabled = false;
            checkBoxFrequencyWAM13.IsEnabled = false;
            checkBoxFrequencyWAM6.IsEnabled = false;
            checkBoxFrequencyWAM12.IsEnabled = false;
            checkBoxFrequencyWAM18.IsEnabled = false;
            checkBoxFrequencyWAM24.IsEnabled = false;
            checkBoxFrequencyWAM1.IsEnabled = false;
            checkBoxFrequencyWAM2.IsEnabled = false;
            checkBoxFrequencyWAM3.IsEnabled = false;
        }

        /// <summary>
        /// Location-tab counterpart of the WAM handler: enables all eleven channel boxes.
        /// </summary>
        private void checkBoxSelectedFrequencyLocation_Checked(object sender, RoutedEventArgs e)
        {
            checkBoxFrequencyLocation4.IsEnabled = true;
            checkBoxFrequencyLocation7.IsEnabled = true;
            checkBoxFrequencyLocation10.IsEnabled = true;
            checkBoxFrequencyLocation13.IsEnabled = true;
            checkBoxFrequencyLocation6.IsEnabled = true;
            checkBoxFrequencyLocation12.IsEnabled = true;
            checkBoxFrequencyLocation18.IsEnabled = true;
            checkBoxFrequencyLocation24.IsEnabled = true;
            checkBoxFrequencyLocation1.IsEnabled = true;
            checkBoxFrequencyLocation2.IsEnabled = true;
            checkBoxFrequencyLocation3.IsEnabled = true;
        }

        /// <summary>
        /// Location-tab counterpart: disables the eleven channel boxes, leaving their ticks to be
        /// saved.
        /// </summary>
        private void checkBoxSelectedFrequencyLocation_Unchecked(object sender, RoutedEventArgs e)
        {
            checkBoxFrequencyLocation4.IsEnabled = false;
            checkBoxFrequencyLocation7.IsEnabled = false;
            checkBoxFrequencyLocation10.IsEnabled = false;
            checkBoxFrequencyLocation13.IsEnabled = false;
            checkBoxFrequencyLocation6.IsEnabled = false;
            checkBoxFrequencyLocation12.IsEnabled = false;
            checkBoxFrequencyLocation18.IsEnabled = false;
            checkBoxFrequencyLocation24.IsEnabled = false;
            checkBoxFrequencyLocation1.IsEnabled = false;
            checkBoxFrequencyLocation2.IsEnabled = false;
            checkBoxFrequencyLocation3.IsEnabled = false;
        }

        /// <summary>
        /// Makes the disabled-beam text editable; VerifyAndSetLocationSettings reads it only while
        /// this box is ticked.
        /// </summary>
        private void checkBoxRemoveBeams_Checked(object sender, RoutedEventArgs e)
        {
            textBoxRemoveBeams.IsEnabled = true;
        }

        private void checkBoxRemoveBeams_Unchecked(object sender, RoutedEventArgs e)
        {
            textBoxRemoveBeams.IsEnabled = false;
        }

        private void TextBoxEngineeringPasscode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBoxRShellUsername_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBoxRshellPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Ticking max sensitivity forces the combo box to READER_MAX_SENSITIVITY and locks it.
        /// </summary>
        private void checkBoxMaxRxSensitivity_Checked(object sender, RoutedEventArgs e)
        {
            comboBoxRxSensitivity.SelectedItem = ReaderConfiguration.READER_MAX_SENSITIVITY;
            comboBoxRxSensitivity.IsEnabled = false;
        }

        /// <summary>
        /// Unticking only unlocks the box; the selection stays at the max value until changed.
        /// </summary>
        private void checkBoxMaxRxSensitivity_Unchecked(object sender, RoutedEventArgs e)
        {
            comboBoxRxSensitivity.IsEnabled = true;
        }

        /// <summary>
        /// Removes "Custom" from the power list once a numeric power is chosen, so Items.Count
        /// again equals the number of powers and Count - SelectedIndex gives the right power index.
        /// </summary>
        private void ComboBoxPower_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!e.AddedItems.Contains("Custom"))
            {
                comboBoxPower.Items.Remove("Custom");
            }
        }

        /// <summary>
        /// Keeps the WAM mask length in step with the filter at four bits per character; for
        /// example, "E280" gives 16 and an empty filter gives 0. This replaces any length typed by
        /// hand.
        /// </summary>
        private void OnWAMFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var filterTextbox = sender as TextBox;
            var filterText = filterTextbox.Text;
            textBoxLength.Text = (filterText.Trim().Length * 4).ToString();
        }

        /// <summary>
        /// Same four-bits-per-character rule for the location mask length.
        /// </summary>
        private void OnLocationFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var filterTextbox = sender as TextBox;
            var filterText = filterTextbox.Text;
            textBoxLengthLoc.Text = (filterText.Trim().Length * 4).ToString();
        }

        /// <summary>
        /// Same four-bits-per-character rule for the direction mask length.
        /// </summary>
        private void OnDirectionFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var filterTextbox = sender as TextBox;
            var filterText = filterTextbox.Text;
            textBoxDirectionLength.Text = (filterText.Trim().Length * 4).ToString();
        }

        /// <summary>
        /// Refreshes the summary text after the user changes channel selections in the drop-down:
        /// "Enabled" when any channel is selected, otherwise "Disabled".
        /// </summary>
        private void OnComboBoxReducedPowerDropdownClosed(object sender, EventArgs e)
        {
            if (ReducedPowerFrequencies.Any(rpf => rpf.IsSelected == true))
            {
                comboBoxReducedPower.Text = "Enabled";
            }
            else
            {
                comboBoxReducedPower.Text = "Disabled";
            }
        }
    }
}
