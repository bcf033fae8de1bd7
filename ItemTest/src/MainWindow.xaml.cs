/*
 * Runs three kinds of reader sessions over the active readers and shows their results: inventory
 * counts on the WAM tab, sector moves on the direction tab, and plotted positions on the location
 * tab. The constructor resolves its services from the container and subscribes to SDK events,
 * which arrive on reader threads and are passed to the Dispatcher with BeginInvoke before any
 * control or collection is touched. It then loads settings and builds the grids. Start picks a run
 * by the selected tab, and SetRunning records that tab in runningTab, which StopRun later reads to
 * decide which SDK to stop. captureInformation is shared by all three tabs: it supplies
 * tags-of-interest counts for WAM, square colours for direction and point colours for location.
 * ResetWAMView must come before a WAM or location run, because the reader rows and file positions
 * it builds are what AddTagRead and CountNewTag index into.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Impinj.Location.Algorithms;
using ItemTest.source.controls;
using ItemTest.source.other;
using ItemTest.source.readermodes;
using ItemTest.source.viewmodel;
using ItemTest.source.windows;
using Unity;

namespace ItemTest
{
    /// <summary>
    /// MainWindow.xaml interaction logic
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Member Variables
        /// <summary>
        /// Kept so the dialogs opened from the buttons can be resolved from the same container
        /// later.
        /// </summary>
        private IUnityContainer _unityContainer;
        /// <summary>
        /// Resolved in the constructor, while the direction and location SDK objects below are
        /// created here directly.
        /// </summary>
        private TagInventorySDK tagInventory;
        private TagDirectionSDK tagDirection = new TagDirectionSDK();
        private TagLocationSDK tagLocation = new TagLocationSDK();
        private ReaderErrorViewModel readerErrors;

        /// <summary>
        /// Replaced as a whole when ReaderSetupWindow applies, so code reads this field each time
        /// rather than holding on to the old instance.
        /// </summary>
        private AllReaders allReaders = new AllReaders();
        private VisualizationConfiguration visualizationConfiguration = new VisualizationConfiguration();
        /// <summary>
        /// Its list positions are the configuration indexes that toiFileIndexes stores and that
        /// captureInformation is asked about.
        /// </summary>
        private List<TagOfInterestConfiguration> toiConfigurations = new List<TagOfInterestConfiguration>();
        /// <summary>
        /// Holds per-tag run data: which tags-of-interest files a tag belongs to, its colour, and
        /// which readers and antennas found it; reloaded from toiConfigurations in ResetWAMView.
        /// </summary>
        private CaptureInformation captureInformation = new CaptureInformation();

        /// <summary>
        /// The tab whose run is going, or null when nothing runs.
        /// </summary>
        private TabItem runningTab;

        // WAM tab
        private ObservableCollection<TagRow> tagRows = new ObservableCollection<TagRow>();
        /// <summary>
        /// Keyed by the EPC hex string, so each tag gets exactly one row; cleared together with
        /// tagRows.
        /// </summary>
        private Dictionary<string, TagRow> epcToTagRow = new Dictionary<string, TagRow>();
        private ObservableCollection<ReaderRow> readerRows = new ObservableCollection<ReaderRow>();
        /// <summary>
        /// Keyed by the reader's Name, not its nickname, and looked up with the report's
        /// ReaderAddress; a report whose address matches no key updates only the tag row.
        /// </summary>
        private Dictionary<string, ReaderRow> nameToReaderRow = new Dictionary<string, ReaderRow>();
        /// <summary>
        /// Rebuilt on every reset and always counted into, but only listed in readerRows when
        /// ShowTotals is set.
        /// </summary>
        private ReaderRow totalsRow;
        /// <summary>
        /// One entry per loaded tags-of-interest file followed by the stray entry; bound to both
        /// the WAM and the location list boxes.
        /// </summary>
        private ObservableCollection<TOIFileInfo> toiFiles = new ObservableCollection<TOIFileInfo>();
        /// <summary>
        /// Configuration index of each tags-of-interest file, in the order of the reader columns.
        /// </summary>
        private List<int> toiFileIndexes = new List<int>();
        /// <summary>
        /// Restarted by StartWAM; its elapsed milliseconds feed LastSeen, Delta and the unique-tag
        /// plot.
        /// </summary>
        private Stopwatch runStopwatch = new Stopwatch();
        /// <summary>
        /// Stopped by SetRunning whenever the running tab is not WAM.
        /// </summary>
        private DispatcherTimer lastSeenTimer = new DispatcherTimer();
        /// <summary>
        /// Null unless the plot is enabled for the run; AddTagRead also checks IsDisposed because
        /// the plot window can be closed during a run.
        /// </summary>
        private UniqueTagPlot uniqueTagPlot;

        // Direction tab
        private Dictionary<ushort, DirectionVisualizationPanel> sectorPanels = new Dictionary<ushort, DirectionVisualizationPanel>();
        /// <summary>
        /// Together with epcToSector, tracks the square shown for each tag and the sector it was
        /// last moved to; MoveTagSquare needs the previous sector to tell an exit from an entry.
        /// </summary>
        private Dictionary<string, Border> epcToSquare = new Dictionary<string, Border>();
        private Dictionary<string, ushort> epcToSector = new Dictionary<string, ushort>();

        // Location tab
        private Canvas locationPointLayer = new Canvas();
        /// <summary>
        /// Average points are keyed by EPC alone, while read points below are keyed by
        /// "EPC,address", so each reader keeps its own point for a tag.
        /// </summary>
        private Dictionary<string, PlotPointInfo> averagePoints = new Dictionary<string, PlotPointInfo>();
        private Dictionary<string, PlotPointInfo> readPoints = new Dictionary<string, PlotPointInfo>();
        /// <summary>
        /// Bounded by HeatMapPersistence; the oldest points are dropped first.
        /// </summary>
        private Queue<PlotPointInfo> heatMapPoints = new Queue<PlotPointInfo>();
        /// <summary>
        /// Reloaded on every DrawLocationPlot, and empty when keep-out areas are off or the file is
        /// not valid.
        /// </summary>
        private List<GraphicsRegion> keepOutRegions = new List<GraphicsRegion>();
        /// <summary>
        /// Pixels per centimetre, set by DrawLocationPlot and used by ToCanvas; stays 1 until the
        /// canvas has a size.
        /// </summary>
        private double locationScale = 1;
        #endregion Member Variables

        /// <summary>
        /// The run plan shared with TagInventorySDK; MainWindowSettingsXML loads and saves it.
        /// </summary>
        public InventoryRunConfigurationViewModel InventoryRunConfigurationData { get; private set; }

        /// <summary>
        /// The container passed in is the source of the inventory SDK, the run plan and the error
        /// list, so these are whatever the registered modules provide.
        /// </summary>
        public MainWindow(IUnityContainer unityContainer)
        {
            // Must come first, since the rest of the constructor uses the named controls it
            // creates.
            InitializeComponent();
            // Closing the main window ends the application even if other windows are still open.
            this.Closed += OnMainWindowClosed;

            _unityContainer = unityContainer;
            // The status bar binds to this object and its events are subscribed below.
            tagInventory = unityContainer.Resolve<TagInventorySDK>();
            InventoryRunConfigurationData = unityContainer.Resolve<InventoryRunConfigurationViewModel>();
            readerErrors = unityContainer.Resolve<ReaderErrorViewModel>();

            // Reports arrive on reader threads; each handler passes them on to the Dispatcher.
            tagInventory.TagReport += OnTagReport;
            // Inventory and location errors share one handler, which adds them to the error list
            // and the status line.
            tagInventory.ReaderErrorEvent += OnReaderError;
            tagInventory.PropertyChanged += OnTagInventoryPropertyChanged;
            // Each lambda below wraps its UI work in BeginInvoke, because the SDK raises these
            // events off the UI thread.
            tagInventory.GpiChangedEvent += (sender, e) => Dispatcher.BeginInvoke(new Action(() => textBlockStatus.Text = string.Format("GPI {0}: {1}", e.PortNumber, e.State ? "high" : "low")));
            tagDirection.TagMoved += (sender, e) => Dispatcher.BeginInvoke(new Action(() => MoveTagSquare(e)));
            tagDirection.TagPopulationChanged += (sender, e) => Dispatcher.BeginInvoke(new Action(() => labelDirectionStatus.Content = "Tag population: " + e.TagStatus));
            // The connection-lost handler dispatches its own work, so it is subscribed without a
            // wrapper.
            tagDirection.ReaderConnectionLost += OnReaderConnectionLost;
            // Each location result goes to UpdateLocationPoint on the UI thread, which redraws
            // every point.
            tagLocation.TagLocated += (reader, report, position) => Dispatcher.BeginInvoke(new Action(() => UpdateLocationPoint(reader, report, position)));
            tagLocation.ReaderErrorEvent += OnReaderError;

            // The status bar takes its values from the inventory SDK's properties.
            statusBar.DataContext = tagInventory;
            textBlockRunDescription.DataContext = InventoryRunConfigurationData;
            // The grids and lists are bound once; later code clears and refills these collections
            // rather than replacing them, so the bindings stay valid.
            dataGridTags.ItemsSource = tagRows;
            dataGridReaders.ItemsSource = readerRows;
            listBoxTOIFiles.ItemsSource = toiFiles;
            listBoxLocationTOIFiles.ItemsSource = toiFiles;
            // The tick handler recomputes every row's Delta while a WAM run goes.
            lastSeenTimer.Tick += OnLastSeenTimerTick;

            // Must run before SetupTagColumns and ResetWAMView, because both read the
            // configurations, readers and tags-of-interest lists that it loads.
            LoadSettings();
            SetupTagColumns();
            ResetWAMView();
        }

        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            // Shutdown also closes any open dialogs and plot windows.
            Application.Current.Shutdown();
        }

        #region Settings
        /// <summary>
        /// The settings files are relative to the working directory; missing files leave the
        /// defaults.
        /// </summary>
        private void LoadSettings()
        {
            // Fills allReaders in place, before the profiles of its readers are read below.
            ReaderSettingsXML.ParseSettingsFile(ReaderSetupWindow.READER_SETTINGS_FILE, allReaders);
            // Each reader runs with its saved profile from the start.
            foreach (ReaderConfiguration reader in allReaders)
            {
                // The path is the profile location, then a folder named by the sanitized reader
                // name, then the profile name plus the profile extension.
                string profileFile = System.IO.Path.Combine(FileSystem.PROFILES_FILE_LOCATION, FileSystem.GetSanitizedDirectoryName(reader.Name), reader.Profile + FileSystem.PROFILE_FILE_EXTENSION);
                if (File.Exists(profileFile))
                {
                    // The reader's model, region and maximum power index are passed in alongside
                    // the file, and the parsed values go into the reader's ProfileConfiguration.
                    ProfileSettingsXML.ParseSettingsXML(profileFile, reader.ProfileConfiguration, reader.ReaderModel, reader.Region, reader.MaxPowerIndex);
                }
            }
            // The WAM, location and direction display options all come from this one
            // configuration.
            VisualizationSettingsXML.ParseSettingsFile(VisualizationConfiguration.GUI_SETTINGS_FILE, visualizationConfiguration);
            // ResetWAMView loads the tags-of-interest lists into captureInformation.
            TOISettingsXML.ParseTOISettingsXML(TOISettingsXML.TOI_SETTINGS_FILE, toiConfigurations);
            // Reads window-level settings into this window, including the run plan.
            MainWindowSettingsXML.ParseSettingsXML(MainWindowSettingsXML.MAIN_SETTINGS_FILE, this);
            // Runs after both the readers and the run plan are loaded, because it takes the active
            // readers.
            InventoryRunConfigurationData.SetMaxPowerIndex(allReaders.ActiveReaders);
        }

        /// <summary>
        /// Stops any run first, so no SDK is left reading after the window is gone, and only then
        /// saves the window settings.
        /// </summary>
        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            StopRun();
            MainWindowSettingsXML.SaveSettingsFile(MainWindowSettingsXML.MAIN_SETTINGS_FILE, this);
        }
        #endregion Settings

        #region Buttons
        private void OnReaderSetupClick(object sender, RoutedEventArgs e)
        {
            // The setup window gets the current reader list and may hand back a different one
            // through Apply.
            ReaderSetupWindow window = new ReaderSetupWindow(_unityContainer, allReaders);
            // The setup window reads Owner.Icon for the windows it opens.
            window.Owner = this;
            // On Apply the new list replaces allReaders, and everything built from the old list is
            // rebuilt: power limit, WAM rows and location plot.
            window.Apply += (s, args) =>
            {
                allReaders = args.Result;
                InventoryRunConfigurationData.SetMaxPowerIndex(allReaders.ActiveReaders);
                ResetWAMView();
                DrawLocationPlot();
            };
            // Cancel keeps the reader list this window already holds.
            window.Cancel += (s, args) => { };
            // Modal, and the Start and Reader Setup buttons are disabled while a run goes, so the
            // readers never change under a run.
            window.ShowDialog();
        }

        private void OnVisualizationSettingsClick(object sender, RoutedEventArgs e)
        {
            // The second argument tells the window whether a run is going.
            VisualizationConfigurationWindow window = new VisualizationConfigurationWindow(visualizationConfiguration, runningTab != null);
            window.Owner = this;
            // ShowDialog returns a nullable bool; only true applies the changes.
            if (window.ShowDialog() == true)
            {
                // The tags-of-interest selection is locked while running, so it is reloaded only
                // between runs.
                if (runningTab == null)
                {
                    TOISettingsXML.ParseTOISettingsXML(TOISettingsXML.TOI_SETTINGS_FILE, toiConfigurations);
                    ResetWAMView();
                }
                // Columns and the plot only rebind or redraw, so they are rebuilt even while a run
                // goes.
                SetupTagColumns();
                DrawLocationPlot();
            }
        }

        private void OnRunConfigurationClick(object sender, RoutedEventArgs e)
        {
            // Resolved on each click and shown modally; its button is disabled while running.
            Window window = _unityContainer.Resolve<InventoryRunConfigurationView>();
            window.Owner = this;
            window.ShowDialog();
        }

        private void OnReaderErrorsClick(object sender, RoutedEventArgs e)
        {
            // Modeless, so it can stay open while errors keep arriving.
            Window window = _unityContainer.Resolve<ReaderErrorWindow>();
            window.Owner = this;
            window.Show();
        }

        /// <summary>
        /// The selected tab decides what runs.
        /// </summary>
        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            // Every run kind needs at least one active reader.
            if (!allReaders.AreThereAnyActiveReaders())
            {
                MessageBox.Show("No reader is active. Activate a reader in Reader Setup first.");
                return;
            }

            // IsChecked is nullable; anything but true counts as off.
            bool uniqueTagLogEnabled = checkBoxUniqueTagLog.IsChecked == true;
            // WAM is marked running without checking a result, because its start runs on a
            // background task.
            if (tabItemWAM.IsSelected)
            {
                StartWAM(uniqueTagLogEnabled);
                SetRunning(tabItemWAM);
            }
            else if (tabItemDirection.IsSelected)
            {
                // Direction needs all enabled readers to support it and a single active reader
                // from TryGetActiveReader.
                ReaderConfiguration activeReader;
                if (!allReaders.DoEnabledReadersSupportDirection() || !allReaders.TryGetActiveReader(out activeReader))
                {
                    MessageBox.Show("Direction runs on exactly one active reader that supports it.");
                    return;
                }
                // Panels are built before the run starts, so the first TagMoved event already
                // finds its sector panel.
                BuildDirectionPanels(activeReader.ProfileConfiguration.DirectionConfiguration);
                // The tab is marked running only when the SDK reports a successful start.
                if (tagDirection.StartTagDirection(activeReader, textBoxLogFile.Text, uniqueTagLogEnabled, visualizationConfiguration))
                {
                    SetRunning(tabItemDirection);
                }
            }
            else if (tabItemLocation.IsSelected)
            {
                // Location runs on all active readers at once, so every one must support it.
                if (!allReaders.DoEnabledReadersSupportLocation())
                {
                    MessageBox.Show("Every active reader must support location.");
                    return;
                }
                // Points from the previous location run are dropped before the new one starts.
                averagePoints.Clear();
                readPoints.Clear();
                heatMapPoints.Clear();
                // The tags-of-interest summary counts the located tags from zero.
                ResetWAMView();
                // Redrawn here, so the cleared points and the current readers show before any
                // report arrives.
                DrawLocationPlot();
                // As with direction, the tab is marked running only on a successful start.
                if (tagLocation.StartTagLocation(allReaders.ActiveReaders, textBoxLogFile.Text, uniqueTagLogEnabled))
                {
                    SetRunning(tabItemLocation);
                    // Maximizing changes the canvas size, and the size-changed handler then
                    // redraws the plot at the new scale.
                    if (visualizationConfiguration.LocationConfiguration.MaximizeWindowSize)
                    {
                        WindowState = WindowState.Maximized;
                    }
                }
            }
        }

        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            StopRun();
        }

        /// <summary>
        /// runningTab decides which SDK is stopped; with nothing running only the buttons are
        /// reset.
        /// </summary>
        private void StopRun()
        {
            if (runningTab == tabItemWAM)
            {
                tagInventory.Stop();
            }
            else if (runningTab == tabItemDirection)
            {
                tagDirection.StopDirection();
            }
            else if (runningTab == tabItemLocation)
            {
                tagLocation.StopLocation();
            }
            // Clearing runningTab also stops the last-seen timer and re-enables the setup buttons.
            SetRunning(null);
        }

        /// <summary>
        /// Setup and run-configuration buttons are locked while any tab runs; a null tab means
        /// idle.
        /// </summary>
        private void SetRunning(TabItem tab)
        {
            runningTab = tab;
            buttonStart.IsEnabled = tab == null;
            buttonStop.IsEnabled = tab != null;
            buttonReaderSetup.IsEnabled = tab == null;
            buttonRunConfiguration.IsEnabled = tab == null;
            // StartWAM starts the timer before the tab is set to WAM, so it keeps running then and
            // stops for stop or any other run kind.
            if (tab != tabItemWAM)
            {
                lastSeenTimer.Stop();
            }
        }

        /// <summary>
        /// Called from reader threads and from OnReaderConnectionLost; all list and UI updates
        /// happen inside the dispatched action.
        /// </summary>
        private void OnReaderError(object sender, ReaderErrorEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The error list is only changed on the UI thread.
                readerErrors.DetailsList.Add(e);
                textBlockStatus.Text = string.Format("{0}: {1}", e.Hostname, e.Description);
            }));
        }
        #endregion Buttons

        #region WAM
        /// <summary>
        /// The run scenario picks the start; the starts block while they wait, so they run off the
        /// UI thread.
        /// </summary>
        private void StartWAM(bool uniqueTagLogEnabled)
        {
            // Rows are rebuilt before any report can arrive, so AddTagRead always finds the
            // current reader rows.
            ResetWAMView();
            // Setup is done on the UI thread, before one of the blocking starts below is handed to
            // a task.
            tagInventory.SetupTagInventory(allReaders.ActiveReaders, textBoxLogFile.Text, uniqueTagLogEnabled);

            runStopwatch.Restart();
            // Floored at 10 ms: an UpdateInterval of 0 ticks every 10 ms, and 250 ticks every 250
            // ms.
            lastSeenTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(visualizationConfiguration.WAMConfiguration.UpdateInterval, 10));
            lastSeenTimer.Start();
            // A new plot window is opened for each run; with the plot off the field is cleared so
            // AddTagRead skips it.
            if (visualizationConfiguration.WAMConfiguration.ShowUniqueTagPlot)
            {
                uniqueTagPlot = new UniqueTagPlot();
                uniqueTagPlot.Show();
            }
            else
            {
                uniqueTagPlot = null;
            }

            // Timed and margin-test runs share the advanced start; any scenario not named here
            // uses the plain start.
            switch (InventoryRunConfigurationData.RunScenario)
            {
                case EInventoryRunScenario.Timed:
                case EInventoryRunScenario.MarginTest:
                    // Task.Run puts the blocking start on a thread-pool thread, so the UI stays
                    // responsive while it waits.
                    Task.Run(() => tagInventory.StartAdvancedTagInventory());
                    break;
                case EInventoryRunScenario.GPITriggered:
                    Task.Run(() => tagInventory.StartGPITriggeredTagInventory());
                    break;
                default:
                    Task.Run(() => tagInventory.StartTagInventory());
                    break;
            }
        }

        /// <summary>
        /// A timed run ends by itself in Idle.
        /// </summary>
        private void OnTagInventoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of CurrentState to Idle matters; this event can arrive off the UI
            // thread.
            if (e.PropertyName == "CurrentState" && tagInventory.CurrentState == ETagInventoryState.Idle)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Checked on the UI thread, so an Idle that comes after a user stop or during
                    // a different run kind changes nothing.
                    if (runningTab == tabItemWAM)
                    {
                        SetRunning(null);
                    }
                }));
            }
        }

        /// <summary>
        /// Each report is queued to the UI thread in arrival order.
        /// </summary>
        private void OnTagReport(object sender, TagReportEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => AddTagRead(e)));
        }

        /// <summary>
        /// Empties the rows and builds one reader row per active reader, with one count per
        /// tags-of-interest file.
        /// </summary>
        private void ResetWAMView()
        {
            // Must come before the loop below, because TryGetFileInfo answers from the reloaded
            // information.
            captureInformation.ReloadTagOfInterestInformation(toiConfigurations);
            // The keyed lookups are cleared together with the collections they point into.
            tagRows.Clear();
            epcToTagRow.Clear();
            readerRows.Clear();
            nameToReaderRow.Clear();
            toiFiles.Clear();
            toiFileIndexes.Clear();

            // Files without info are skipped, so a file's position in toiFiles can differ from its
            // configuration index; with three configurations and index 1 skipped, toiFiles is file
            // 0, file 2, stray and toiFileIndexes is 0, 2.
            for (int i = 0; i < toiConfigurations.Count; i++)
            {
                TOIFileInfo fileInfo;
                if (captureInformation.TryGetFileInfo(i, out fileInfo))
                {
                    toiFiles.Add(fileInfo);
                    toiFileIndexes.Add(i);
                }
            }
            // The stray entry is always last, past the toiFileIndexes.Count file positions, so
            // position-based code reaches only real files.
            toiFiles.Add(captureInformation.StrayTagFileInfo);

            // Rows show the nickname when set, but are looked up by Name.
            foreach (ReaderConfiguration reader in allReaders.ActiveReaders)
            {
                ReaderRow readerRow = NewReaderRow(string.IsNullOrEmpty(reader.Nickname) ? reader.Name : reader.Nickname);
                readerRows.Add(readerRow);
                nameToReaderRow[reader.Name] = readerRow;
            }
            // The totals row is built and counted into even when hidden, because CountNewTag
            // updates the files' own counts through it.
            totalsRow = NewReaderRow("Total");
            totalsRow.IsTotalsRow = true;
            if (visualizationConfiguration.WAMConfiguration.ShowTotals)
            {
                readerRows.Add(totalsRow);
            }
            // Column count follows the number of files loaded, so the columns are rebuilt with the
            // rows.
            SetupReaderColumns();
        }

        /// <summary>
        /// Gives the row one zero count and one zero percent per file position, in toiFileIndexes
        /// order, so the column and count indexes line up.
        /// </summary>
        private ReaderRow NewReaderRow(string name)
        {
            ReaderRow readerRow = new ReaderRow() { ReaderName = name };
            foreach (int fileIndex in toiFileIndexes)
            {
                readerRow.AddFileCount(0);
                readerRow.AddPercent(0);
            }
            return readerRow;
        }

        /// <summary>
        /// The row number, EPC, TID and read count are always shown; the other columns follow the
        /// WAM flags.
        /// </summary>
        private void SetupTagColumns()
        {
            WAMGUIConfiguration wam = visualizationConfiguration.WAMConfiguration;
            dataGridTags.Columns.Clear();
            AddColumn(dataGridTags, "#", "RowNumber", null);
            AddColumn(dataGridTags, "EPC", "EPC", null);
            AddColumn(dataGridTags, "TID", "TID", null);
            AddColumn(dataGridTags, "Reads", "TotalReadCount", null);
            if (wam.AverageRSSI) AddColumn(dataGridTags, "Average RSSI", "AverageRSSI", null);
            if (wam.MaxRSSI) AddColumn(dataGridTags, "Max RSSI", "MaxRSSI", null);
            if (wam.MinRSSI) AddColumn(dataGridTags, "Min RSSI", "MinRSSI", null);
            if (wam.FirstTimestamp) AddColumn(dataGridTags, "First Timestamp", "FirstTimestamp", null);
            if (wam.LastTimestamp) AddColumn(dataGridTags, "Last Timestamp", "LastTimestamp", null);
            // FindResource looks up the converter in the window's resources and throws if it is
            // missing.
            if (wam.Delta) AddColumn(dataGridTags, "Since Last Seen (s)", "Delta", (IValueConverter)FindResource("timerValueConverter"));
            if (wam.Antenna) AddColumn(dataGridTags, "Antenna", "Antenna", null);
            if (wam.Power) AddColumn(dataGridTags, "Power", "Power", null);
        }

        /// <summary>
        /// One column per file position, then the strays column; the stray file entry gets no
        /// column of its own.
        /// </summary>
        private void SetupReaderColumns()
        {
            dataGridReaders.Columns.Clear();
            AddColumn(dataGridReaders, "Reader", "ReaderName", null);
            for (int i = 0; i < toiFileIndexes.Count; i++)
            {
                // Binds to the i-th entry of the row's combined count-and-percent list; file
                // positions come first in toiFiles, so the header matches.
                AddColumn(dataGridReaders, toiFiles[i].Nickname, "FileCountAndPercent[" + i + "]", null);
            }
            AddColumn(dataGridReaders, "Strays", "Strays", null);
        }

        /// <summary>
        /// A null converter binds the raw value.
        /// </summary>
        private static void AddColumn(DataGrid dataGrid, string header, string path, IValueConverter converter)
        {
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = header, Binding = new Binding(path) { Converter = converter } });
        }

        /// <summary>
        /// Updates the tag's row and, on the first read of the tag or by a reader, the counts of
        /// its tags-of-interest files.
        /// </summary>
        private void AddTagRead(TagReportEventArgs e)
        {
            // The hex EPC is the key for every lookup in the tag, capture and point dictionaries.
            string epc = e.Epc.ToHexString();
            // Reader timestamps are in microseconds.
            double timestamp = e.Timestamp.Utc / 1000000.0;
            // Stays null for a report from an address that matches no active reader's name.
            ReaderRow readerRow;
            nameToReaderRow.TryGetValue(e.ReaderAddress, out readerRow);

            TagRow row;
            // First read of this EPC: RowNumber is count + 1, so rows number from 1, and min and
            // max RSSI start at this read's value.
            if (!epcToTagRow.TryGetValue(epc, out row))
            {
                row = new TagRow() { RowNumber = (uint)tagRows.Count + 1, EPC = epc, MinRSSI = e.Rssi, MaxRSSI = e.Rssi, FirstTimestamp = timestamp };
                row.TID = e.Tid != null ? e.Tid.ToHexString() : string.Empty;
                // One per-reader count per reader row, including the totals row when it is shown,
                // so reader positions match readerRows.
                foreach (ReaderRow reader in readerRows)
                {
                    row.AddReaderCount(0);
                }
                epcToTagRow.Add(epc, row);
                tagRows.Add(row);
                // Counts the tag once into the totals, on its first read by any reader.
                CountNewTag(epc, totalsRow);
                if (uniqueTagPlot != null && !uniqueTagPlot.IsDisposed)
                {
                    // Each point pairs the number of unique tags so far with the run's elapsed
                    // milliseconds.
                    uniqueTagPlot.Add(tagRows.Count, runStopwatch.ElapsedMilliseconds);
                }
            }

            // The average comes from the running sum: reads at -60 and -70 give sum -130, count 2,
            // average -65.
            row.TotalReadCount++;
            row.RSSISum += e.Rssi;
            row.AverageRSSI = row.RSSISum / row.TotalReadCount;
            row.MaxRSSI = Math.Max(row.MaxRSSI, e.Rssi);
            row.MinRSSI = Math.Min(row.MinRSSI, e.Rssi);
            row.LastTimestamp = timestamp;
            // Delta is reset here and grown by the timer from LastSeen.
            row.LastSeen = runStopwatch.ElapsedMilliseconds;
            row.Delta = 0;
            row.Antenna = e.Antenna;
            // Power is recorded only in margin tests, where the run plan steps the power.
            if (InventoryRunConfigurationData.RunScenario == EInventoryRunScenario.MarginTest)
            {
                row.Power = InventoryRunConfigurationData.CurrentPower;
            }

            // Per-reader counts and tags-of-interest counts need a known reader row.
            if (readerRow != null)
            {
                // The reader's position in readerRows is the same as its per-reader count index,
                // since both are built in that order.
                row.LastReaderIndex = readerRows.IndexOf(readerRow);
                row.IncrementReaderCount(row.LastReaderIndex);

                TagInfo tagInfo;
                // A tag that captureInformation does not know yet gets a new entry here.
                if (!captureInformation.TryGetTagInfo(epc, out tagInfo))
                {
                    tagInfo = new TagInfo(epc);
                    captureInformation.AddTagInfo(epc, tagInfo);
                }
                // The first time this reader finds the tag, it is counted for that reader's row.
                if (!tagInfo.WasFoundBy(readerRow))
                {
                    tagInfo.Antennas.Add(readerRow, new List<int>());
                    CountNewTag(epc, readerRow);
                }
                // Each antenna is stored once per reader, however often it reads the tag.
                if (!tagInfo.Antennas[readerRow].Contains(e.Antenna))
                {
                    tagInfo.Antennas[readerRow].Add(e.Antenna);
                }
            }
        }

        /// <summary>
        /// The totals row counts each tag once, and also updates the files' own counts.
        /// </summary>
        private void CountNewTag(string epc, ReaderRow readerRow)
        {
            // A tags-of-interest tag counts toward each of its files that has a column; for
            // example, the 3rd tag found out of a file of 12 sets that file's percent to 3 / 12 =
            // 0.25; any other tag counts as a stray.
            TagInfo tagInfo;
            if (captureInformation.TryGetTagInfo(epc, out tagInfo) && tagInfo.IsTOITag())
            {
                foreach (int fileIndex in tagInfo.Files)
                {
                    int position = toiFileIndexes.IndexOf(fileIndex);
                    // Files skipped in ResetWAMView have no position and are left out.
                    if (position >= 0)
                    {
                        readerRow.IncrementFileCount(position);
                        readerRow.SetPercentAtIndex(position, (double)readerRow.FileCount[position] / captureInformation.GetFileEPCCount(fileIndex));
                        // Only the totals row updates the file's own count, so each tag adds to it
                        // once however many readers find it.
                        if (readerRow == totalsRow)
                        {
                            toiFiles[position].ReadCount++;
                        }
                    }
                }
            }
            else
            {
                readerRow.Strays++;
                if (readerRow == totalsRow)
                {
                    // The stray file entry collects the EPCs only through the totals row, so each
                    // stray EPC is added once.
                    captureInformation.StrayTagFileInfo.EPCs.Add(epc);
                    captureInformation.StrayTagFileInfo.ReadCount++;
                }
            }
        }

        /// <summary>
        /// Delta is seconds since the last read: now 5300 ms and LastSeen 2000 ms give 3.3.
        /// </summary>
        private void OnLastSeenTimerTick(object sender, EventArgs e)
        {
            long now = runStopwatch.ElapsedMilliseconds;
            foreach (TagRow row in tagRows)
            {
                row.Delta = (now - row.LastSeen) / 1000.0;
            }
        }

        /// <summary>
        /// Opens tag access for the selected row, but only between runs.
        /// </summary>
        private void OnTagRowDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TagRow row = dataGridTags.SelectedItem as TagRow;
            if (row == null)
            {
                return;
            }
            if (runningTab != null)
            {
                MessageBox.Show("Stop the run before accessing a tag.");
                return;
            }
            TagAccessWindow window = new TagAccessWindow(row, allReaders);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Shows the tags of the chosen file as seen by the selected reader, or by the first.
        /// </summary>
        private void OnTOIFileDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TOIFileInfo fileInfo = listBoxTOIFiles.SelectedItem as TOIFileInfo;
            // Without a selected reader the first reader row is used; with no rows nothing opens.
            ReaderRow readerRow = (dataGridReaders.SelectedItem as ReaderRow) ?? readerRows.FirstOrDefault();
            if (fileInfo == null || readerRow == null)
            {
                return;
            }
            // The stray list depends on the reader; a file's list is taken by its FileIndex alone.
            List<TagInfo> tagInfos = (fileInfo == captureInformation.StrayTagFileInfo)
                ? captureInformation.GetStrayTagInfoList(readerRow)
                : captureInformation.GetFileTagInfoList(fileInfo.FileIndex);
            TagListWindow window = new TagListWindow(fileInfo.Filename, tagInfos, readerRow);
            window.Owner = this;
            window.Show();
        }
        #endregion WAM

        #region Direction
        /// <summary>
        /// One panel for the transition zone and one per sector; sectors the profile leaves off
        /// are shown inactive.
        /// </summary>
        private void BuildDirectionPanels(DirectionConfiguration directionConfiguration)
        {
            // Squares and sector tracking from the previous direction run are dropped.
            gridDirectionSectors.Children.Clear();
            sectorPanels.Clear();
            epcToSquare.Clear();
            epcToSector.Clear();
            labelDirectionStatus.Content = string.Empty;

            // One panel per sector value from the transition zone through sector 9, in that order.
            for (ushort sector = (ushort)TagDirectionSDK.Sectors.TransitionZone; sector <= (ushort)TagDirectionSDK.Sectors.Sector9; sector++)
            {
                DirectionVisualizationPanel panel = new DirectionVisualizationPanel(sector == (ushort)TagDirectionSDK.Sectors.TransitionZone ? "Transition zone" : "Sector " + sector);
                // Sectors before START_SECTOR keep the panel's default IsActive; others take their
                // ActiveSectors entry, and sectors past the array end are inactive.
                int activeIndex = sector - (int)DirectionConfiguration.START_SECTOR;
                if (activeIndex >= 0)
                {
                    panel.IsActive = activeIndex < directionConfiguration.ActiveSectors.Length && directionConfiguration.ActiveSectors[activeIndex];
                }
                sectorPanels.Add(sector, panel);
                gridDirectionSectors.Children.Add(panel);
            }
        }

        /// <summary>
        /// A tag enters into its sector's entry area; a tag that comes out of the transition zone
        /// is leaving and goes to the exit area; Remove takes the square away.
        /// </summary>
        private void MoveTagSquare(TagMoveEventArgs e)
        {
            Border square;
            // A shown square is taken out of its current area before it is placed again.
            bool shown = epcToSquare.TryGetValue(e.EpcToMove, out square);
            if (shown)
            {
                ((Panel)square.Parent).Children.Remove(square);
            }

            DirectionVisualizationPanel panel;
            // A destination with no panel drops the tag from both maps, so a later move draws a
            // new square.
            if (!sectorPanels.TryGetValue(e.DestinationSector, out panel))
            {
                epcToSquare.Remove(e.EpcToMove);
                epcToSector.Remove(e.EpcToMove);
                return;
            }

            // A new square takes the tag's colour from captureInformation.
            if (!shown)
            {
                Color color;
                captureInformation.TryGetTagColor(e.EpcToMove, out color);
                square = new Border() { Width = 14, Height = 14, Margin = new Thickness(1), Background = new SolidColorBrush(color), BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), ToolTip = e.EpcToMove };
            }

            // Leaving only when the square was shown in the transition zone and now goes to
            // another sector; any other move goes to the entry area.
            bool leaving = shown && epcToSector[e.EpcToMove] == (ushort)TagDirectionSDK.Sectors.TransitionZone && e.DestinationSector != (ushort)TagDirectionSDK.Sectors.TransitionZone;
            (leaving ? panel.ExitReportPanel : panel.EntryReportPanel).Children.Add(square);
            // The maps record where the tag is now, for its next move.
            epcToSquare[e.EpcToMove] = square;
            epcToSector[e.EpcToMove] = e.DestinationSector;
        }

        private void OnReaderConnectionLost(object sender, ReaderConnectionLostEventArgs e)
        {
            // OnReaderError dispatches itself, so it can be called straight from the reader
            // thread.
            OnReaderError(sender, new ReaderErrorEventArgs() { Time = DateTime.Now, Hostname = e.Reader.Address, Description = "Connection lost" });
            Dispatcher.BeginInvoke(new Action(() => labelDirectionStatus.Content = "Connection to " + e.Reader.Address + " lost"));
        }
        #endregion Direction

        #region Location
        /// <summary>
        /// Draws the location tab from the location settings in force: background, floor plan,
        /// grid lines, readers, then the points. ProfileConfigurationWindow calls it after a
        /// profile is saved.
        /// </summary>
        public void DrawLocationPlot()
        {
            // The foreground is the opposite of the background, so grid axes, reader outlines and
            // names stay visible.
            LocationGUIConfiguration gui = visualizationConfiguration.LocationConfiguration;
            Brush foreground = gui.LocationBlackBackground ? Brushes.White : Brushes.Black;

            // Clears everything, including the point layer, which is added again at the end.
            canvasLocation.Children.Clear();
            canvasLocation.Background = gui.LocationBlackBackground ? Brushes.Black : Brushes.White;
            listBoxLocationTOIFiles.Visibility = gui.TagOfInterestSummaryEnabled ? Visibility.Visible : Visibility.Collapsed;
            // Keep-out areas load only when enabled and the file is valid.
            keepOutRegions = (gui.KeepOutAreaEnabled && KeepOutAreas.IsValidKeepOutAreaFile(gui.KeepOutAreaFilename))
                ? KeepOutAreas.LoadKeepOutAreas(gui.KeepOutAreaFilename)
                : new List<GraphicsRegion>();

            // Without user-defined bounds the plot grows to take in every reader.
            double distance = gui.EnableUserDefinedCanvasBounds && gui.Distance > 0 ? gui.Distance : LocationGUIConfiguration.DEFAULT_DISTANCE;
            // A reader at (350, -420) cm makes the distance at least 420 + 100 = 520 cm.
            if (!gui.EnableUserDefinedCanvasBounds)
            {
                foreach (ReaderConfiguration reader in allReaders.ActiveReaders)
                {
                    LocationConfiguration placement = reader.ProfileConfiguration.LocationConfiguration;
                    distance = Math.Max(distance, Math.Max(Math.Abs(placement.XLocation), Math.Abs(placement.YLocation)) + 100);
                }
            }
            // For an 800 x 600 canvas and 520 cm the scale is 600 / 1040, about 0.58 pixels per
            // cm; before layout the size is 0 and the scale stays 1.
            double size = Math.Min(canvasLocation.ActualWidth, canvasLocation.ActualHeight);
            locationScale = size > 0 ? size / (2 * distance) : 1;

            // The floor plan is drawn only when enabled, set, an image and present on disk.
            if (gui.FloorPlanEnabled && !string.IsNullOrEmpty(gui.FloorPlanFilename) && gui.IsFloorPlanAnImage() && File.Exists(gui.FloorPlanFilename))
            {
                // The floor plan's X/Y is its top left corner in centimetres.
                Image floorPlan = new Image()
                {
                    Source = new BitmapImage(new Uri(System.IO.Path.GetFullPath(gui.FloorPlanFilename))),
                    Width = gui.FloorPlanWidth * locationScale,
                    Height = gui.FloorPlanHeight * locationScale,
                    Stretch = Stretch.Fill,
                    RenderTransform = new RotateTransform(gui.FloorPlanRotation)
                };
                // Offset 0 puts the image's top-left corner at the converted point.
                PlaceOnCanvas(canvasLocation, floorPlan, ToCanvas(new Point(gui.FloorPlanX, gui.FloorPlanY)), 0);
            }

            // Lines start at the metre at or inside -distance; 520 cm gives lines at -500, -400 …
            // 500, with the one at 0 in the foreground colour.
            if (gui.GridLinesVisible)
            {
                // One line a metre; the axes are drawn stronger.
                for (double cm = -Math.Floor(distance / 100) * 100; cm <= distance; cm += 100)
                {
                    Brush stroke = cm == 0 ? foreground : Brushes.Gray;
                    AddLine(ToCanvas(new Point(cm, -distance)), ToCanvas(new Point(cm, distance)), stroke);
                    AddLine(ToCanvas(new Point(-distance, cm)), ToCanvas(new Point(distance, cm)), stroke);
                }
            }

            // Each reader is a 20-pixel square centred on its location and rotated around its
            // centre by its orientation, with its name just below and to the right.
            if (gui.ReadersVisible)
            {
                foreach (ReaderConfiguration reader in allReaders.ActiveReaders)
                {
                    LocationConfiguration placement = reader.ProfileConfiguration.LocationConfiguration;
                    Point center = ToCanvas(new Point(placement.XLocation, placement.YLocation));
                    Rectangle readerMark = new Rectangle() { Width = 20, Height = 20, Fill = Brushes.Gray, Stroke = foreground, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new RotateTransform(placement.Orientation) };
                    PlaceOnCanvas(canvasLocation, readerMark, center, 10);
                    TextBlock readerName = new TextBlock() { Text = string.IsNullOrEmpty(reader.Nickname) ? reader.Name : reader.Nickname, Foreground = foreground };
                    PlaceOnCanvas(canvasLocation, readerName, new Point(center.X + 12, center.Y + 12), 0);
                }
            }

            // Added last so the points sit above the floor plan, grid and readers; the earlier
            // Clear freed it to be added again.
            canvasLocation.Children.Add(locationPointLayer);
            DrawLocationPoints();
        }

        /// <summary>
        /// Draws the points by location mode, leaving out points in keep-out areas.
        /// </summary>
        private void DrawLocationPoints()
        {
            // The point layer is redrawn on its own, so a location report does not rebuild the
            // whole plot.
            LocationGUIConfiguration gui = visualizationConfiguration.LocationConfiguration;
            locationPointLayer.Children.Clear();

            // Heat map mode draws only the heat points and skips read and average points.
            if (gui.LocationMode == LocationModes.ShowHeatMap)
            {
                // The radius is at least 1 pixel, however small the scale.
                double radius = Math.Max(gui.HeatMapRadius * locationScale, 1);
                foreach (PlotPointInfo point in heatMapPoints.Where(p => !IsInKeepOutArea(p)))
                {
                    Color hot = Color.FromArgb(gui.HeatMapIntensity, 255, 0, 0);
                    Ellipse spot = new Ellipse() { Width = 2 * radius, Height = 2 * radius, Fill = new RadialGradientBrush(hot, Colors.Transparent) };
                    PlaceOnCanvas(locationPointLayer, spot, ToCanvas(point.Coordinates), radius);
                }
                return;
            }

            // Read points are small and half transparent; average points are drawn after them,
            // larger and opaque, so they stay on top.
            if (gui.LocationMode != LocationModes.OnlyShowAverage)
            {
                foreach (PlotPointInfo point in readPoints.Values.Where(p => !IsInKeepOutArea(p)))
                {
                    DrawPoint(point, 3, 0.5);
                }
            }
            if (gui.LocationMode != LocationModes.OnlyShowReadPoints)
            {
                foreach (PlotPointInfo point in averagePoints.Values.Where(p => !IsInKeepOutArea(p)))
                {
                    DrawPoint(point, 5, 1);
                }
            }
        }

        /// <summary>
        /// A point that still slides is drawn where it is on its way and goes on for the rest of
        /// the transition time.
        /// </summary>
        private void DrawPoint(PlotPointInfo point, double radius, double opacity)
        {
            // The dot starts where the point is shown now, which may be partway along its slide.
            Ellipse dot = new Ellipse() { Width = 2 * radius, Height = 2 * radius, Fill = new SolidColorBrush(point.PointColor), Opacity = opacity, ToolTip = point.Epc };
            Point shown = GetShownCoordinates(point);
            PlaceOnCanvas(locationPointLayer, dot, ToCanvas(shown), radius);
            // The time left in the slide: MovedAt plus the transition time, minus now.
            TimeSpan remaining = point.MovedAt.AddSeconds(GetTagTransitionTime()) - DateTime.Now;
            if (shown != point.Coordinates && remaining > TimeSpan.Zero)
            {
                Point to = ToCanvas(point.Coordinates);
                dot.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(to.X - radius, remaining));
                dot.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(to.Y - radius, remaining));
            }
            // The drawn dot is stored on the point.
            point.RenderedPoint = dot;
        }

        /// <summary>
        /// Returns the transition time in seconds: the configured one when smooth movement is on,
        /// else the no-transition value.
        /// </summary>
        private int GetTagTransitionTime()
        {
            LocationGUIConfiguration gui = visualizationConfiguration.LocationConfiguration;
            return gui.SmoothMovementEnabled ? gui.TagTransitionTime : gui.NO_TAG_TRANSITION_TIME;
        }

        /// <summary>
        /// Where the point is shown now: on its way from MovedFrom while the transition time since
        /// its last move runs, else at its coordinates. With no transition time it jumps.
        /// </summary>
        private Point GetShownCoordinates(PlotPointInfo point)
        {
            // A point moved 0.5 s ago with a 2 s transition has fraction 0.25, so going from (0,
            // 0) to (100, 40) it shows at (25, 10); a point never moved has MovedAt at
            // DateTime.MinValue and shows at its coordinates.
            double fraction = (DateTime.Now - point.MovedAt).TotalSeconds / GetTagTransitionTime();
            return fraction < 1 ? point.MovedFrom + (point.Coordinates - point.MovedFrom) * fraction : point.Coordinates;
        }

        /// <summary>
        /// Takes one location report: the reader's read point, and the weighted average when it
        /// passes the confidence threshold and has moved past the movement threshold.
        /// </summary>
        private void UpdateLocationPoint(IReader reader, Impinj.Location.Algorithms.LocationReport report, CalculatedPosition position)
        {
            LocationGUIConfiguration gui = visualizationConfiguration.LocationConfiguration;
            // Read points are kept per tag and reader.
            string readKey = report.Epc + "," + reader.Address;
            // A report with no calculated position removes only this reader's read point for the
            // tag.
            if (position == null)
            {
                readPoints.Remove(readKey);
            }
            else
            {
                bool created;
                // Every report with a position moves the read point and adds a heat point, with no
                // threshold.
                PlotPointInfo readPoint = GetPlotPoint(readPoints, readKey, report.Epc, out created);
                readPoint.Reader = reader;
                readPoint.Coordinates = report.Coordinates.ToPoint();
                heatMapPoints.Enqueue(new PlotPointInfo() { Epc = report.Epc, Reader = reader, Coordinates = readPoint.Coordinates, PointColor = readPoint.PointColor });
                // With HeatMapPersistence 50 the last 50 heat points stay; 0 or less keeps 1.
                while (heatMapPoints.Count > Math.Max(gui.HeatMapPersistence, 1))
                {
                    heatMapPoints.Dequeue();
                }

                Point average = position.Position.ToPoint();
                // Confidence is scaled to percent: 0.82 becomes 82, which passes a threshold of
                // 80.
                bool confident = !gui.ConfidenceThresholdEnabled || position.Confidence * 100 >= gui.ConfidenceThreshold;
                if (confident && !double.IsNaN(average.X) && !double.IsNaN(average.Y))
                {
                    // A NaN coordinate or a low-confidence result never creates or moves the
                    // average point.
                    PlotPointInfo averagePoint = GetPlotPoint(averagePoints, report.Epc, report.Epc, out created);
                    if (created)
                    {
                        // The first average point for a tag counts it once in the totals and its
                        // files, so the location tags-of-interest summary fills in; it appears
                        // without sliding.
                        CountNewTag(report.Epc, totalsRow);
                        averagePoint.Coordinates = average;
                    }
                    else if (!gui.MovementThresholdEnabled || (average - averagePoint.Coordinates).Length >= gui.MovementThreshold)
                    {
                        // The tag slides on from where it is shown now.
                        averagePoint.MovedFrom = GetShownCoordinates(averagePoint);
                        // With a threshold of 60, a move from (100, 100) to (130, 140) is 50 long
                        // and the point stays put.
                        averagePoint.MovedAt = DateTime.Now;
                        averagePoint.Coordinates = average;
                    }
                }
            }
            // All points are redrawn on every report.
            DrawLocationPoints();
        }

        /// <summary>
        /// Returns the point under the key, creating it with the tag's colour on first use; created
        /// tells the caller which happened.
        /// </summary>
        private PlotPointInfo GetPlotPoint(Dictionary<string, PlotPointInfo> points, string key, string epc, out bool created)
        {
            PlotPointInfo point;
            created = !points.TryGetValue(key, out point);
            if (created)
            {
                Color color;
                captureInformation.TryGetTagColor(epc, out color);
                point = new PlotPointInfo() { Epc = epc, PointColor = color };
                points.Add(key, point);
            }
            return point;
        }

        private bool IsInKeepOutArea(PlotPointInfo point)
        {
            // A point inside any region is left out.
            return keepOutRegions.Any(region => region.IsWithinRegion(point.Coordinates));
        }

        /// <summary>
        /// Centimetres to canvas pixels: the origin in the middle, Y up.
        /// </summary>
        private Point ToCanvas(Point cm)
        {
            // With an 800 x 600 canvas and scale 0.5, (100, 200) cm maps to (450, 200) pixels.
            return new Point(canvasLocation.ActualWidth / 2 + cm.X * locationScale, canvasLocation.ActualHeight / 2 - cm.Y * locationScale);
        }

        /// <summary>
        /// The offset centres an element that is 2 × offset wide on the point; an offset of 0 puts
        /// its top-left corner there.
        /// </summary>
        private static void PlaceOnCanvas(Canvas canvas, UIElement element, Point point, double offset)
        {
            Canvas.SetLeft(element, point.X - offset);
            Canvas.SetTop(element, point.Y - offset);
            canvas.Children.Add(element);
        }

        private void AddLine(Point from, Point to, Brush stroke)
        {
            // Lines are added to the plot canvas, below the point layer added later.
            canvasLocation.Children.Add(new Line() { X1 = from.X, Y1 = from.Y, X2 = to.X, Y2 = to.Y, Stroke = stroke, StrokeThickness = 0.5 });
        }

        /// <summary>
        /// The scale depends on the canvas size, so any resize redraws the whole plot.
        /// </summary>
        private void OnLocationCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawLocationPlot();
        }
        #endregion Location
    }
}
