/*
 * Drives a set of RFID readers through inventory runs and turns their tag reports into log lines
 * and events. SetupTagInventory stores the reader configurations and log name. Each start method
 * then opens a log, builds and applies reader settings in SetupReaders, and starts the readers,
 * moving CurrentState through setup, inventory and idle states. Three run styles share this path:
 * a single run, a timed series of runs with stepped transmit power, and a run whose start and stop
 * follow reader GPI inputs. Stop, or a failed setup, ends the run by stopping and disconnecting
 * the readers and closing the log.
 */
using Impinj.OctaneSdk;
using ItemTest.source.interfaces;
using ItemTest.source.readermodes;
using ItemTest.source.viewmodel;
using Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ItemTest
{
    /// <summary>
    /// TagInventory provides a way to access the rfid readers and run tag inventories.
    /// </summary>
    public class TagInventorySDK : source.viewmodel.ViewModel
    {
        private ETagInventoryState _currentState;

        public ETagInventoryState CurrentState
        {
            get { return _currentState; }

            private set { SetWithNotify(ref _currentState, value, "CurrentState"); }
        }

        /// <summary>
        /// Run numbers are 1-based: StartTagInventory and StartGPITriggeredTagInventory reset this
        /// to 1, while the advanced loop sets it to i + 1 for each run.
        /// </summary>
        private uint _runNumber = 1;

        public uint RunNumber
        {
            get { return _runNumber; }

            private set { SetWithNotify(ref _runNumber, value, "RunNumber"); }
        }

        private LogFile LogFile = new LogFile();

        /// <summary>
        /// When empty, SetupLog opens no log file, though LogTag and Pause still call into LogFile.
        /// </summary>
        private string LogFileNameWithoutExtensions = string.Empty;

        /// <summary>
        /// Stop sets this event to end the timed waits in StartAdvancedTagInventory early. Because
        /// it resets automatically, a Set made while nobody waits stays pending until the next
        /// WaitOne consumes it.
        /// </summary>
        private AutoResetEvent tagInventoryWaiter = new AutoResetEvent(false);
        /// <summary>
        /// Must be assigned by SetupTagInventory before any start method, since SetupReaders and
        /// StartInventoryLogFile both enumerate it.
        /// </summary>
        private IEnumerable<ReaderConfiguration> ActiveReaderConfigurations;

        /// <summary>
        /// Holds only readers whose setup finished without an OctaneSdkException; SetupReaders
        /// clears it, while Pause leaves it in place.
        /// </summary>
        private List<IReader> _activeReaders;

        public List<IReader> ActiveReaders
        {
            get { return _activeReaders; }            
        }

        private IUnityContainer _unityContainer;

        private bool UniqueTagLogEnabled;

        public event EventHandler<TagReportEventArgs> TagReport;

        public event EventHandler<ReaderErrorEventArgs> ReaderErrorEvent;

        public event EventHandler<GpiEvent> GpiChangedEvent;

        public TagInventorySDK(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            _activeReaders = new List<IReader>();
           
        }

        /// <summary>
        /// Starts a single run that keeps inventorying until Stop is called; unlike the advanced
        /// run it has no on-time wait.
        /// </summary>
        internal void StartTagInventory()
        {
            RunNumber = 1;
            SetupLog();
            SetupReaders();
                      
            // SetupReaders leaves SetupComplete only when every configured reader was set up
            // without an OctaneSdkException.
            if (CurrentState == ETagInventoryState.SetupComplete)
            {
                Start();
            }
            else
            {
                // The readers that were set up are disconnected again and the log is closed.
                Pause();
                CurrentState = ETagInventoryState.Idle;
            }
        }

        /// <summary>
        /// Runs TotalRuns cycles of wait, set up, inventory for OnTime seconds, and pause; the
        /// first wait uses StartDelay and later waits use OffTime. It blocks the calling thread for
        /// the whole series. With TotalRuns 0 the loop is skipped and the readers are paused and
        /// set Idle at once.
        /// </summary>
        internal void StartAdvancedTagInventory()
        {
            InventoryRunConfigurationViewModel advancedViewModel = _unityContainer.Resolve<InventoryRunConfigurationViewModel>();
            
            TimeSpan startDelay = TimeSpan.FromSeconds(advancedViewModel.StartDelay);
            TimeSpan onTime = TimeSpan.FromSeconds(advancedViewModel.OnTime);
            TimeSpan offTime = TimeSpan.FromSeconds(advancedViewModel.OffTime);
            UInt32 repeats = advancedViewModel.TotalRuns;
            TimeSpan sleepTime = startDelay;
            ETagInventoryState state = ETagInventoryState.Delaying;
            ETagInventoryState completeState = ETagInventoryState.DelayingComplete;

            // Clears any Set left from an earlier Stop so it does not end the first wait
            // immediately.
            tagInventoryWaiter.Reset();
            
            //Start
            for (uint i = 0; i < repeats; i++)
            {
                CurrentState = state;

                // WaitOne returns true when Stop signalled the event before the timeout, and false
                // when the full delay passed.
                bool stop = tagInventoryWaiter.WaitOne(sleepTime);

                CurrentState = completeState;
                                                
                if (stop)
                {
                    // Returning here skips the closing Pause, since Stop has already paused the
                    // readers and closed the log.
                    return;
                }

                RunNumber = i + 1; //Run Numbers are 1-based
                // From the second cycle on, the wait before setup is the off time and the state
                // shown is Paused instead of Delaying.
                sleepTime = offTime;
                state = ETagInventoryState.Paused;
                completeState = ETagInventoryState.PausedComplete;
                                
                double start = advancedViewModel.StartPower;
                double end = advancedViewModel.EndPower;
                // Power moves by PowerStep per run away from StartPower, downward when StartPower
                // is above EndPower. For example, start 20, end 30 and step 2 give 20, 22, 24 for
                // i = 0, 1, 2. EndPower only picks the direction; the value itself depends on i.
                double step = i * advancedViewModel.PowerStep;

                //Set new power range
                if(start > end)
                { 
                    advancedViewModel.CurrentPower = start - step;
                }
                else
                {
                    advancedViewModel.CurrentPower = start + step;
                }

                // Each run opens a fresh log tagged with its power. When RunScenario is
                // MarginTest, SetupReaderSettings then applies CurrentPower to every antenna.
                SetupLog(advancedViewModel.CurrentPower);
                SetupReaders();

                //Continue
                if (CurrentState == ETagInventoryState.SetupComplete)
                {
                    if (advancedViewModel.BeepOnStart)
                    {
                        _unityContainer.Resolve<IBeep>().Play();
                    }

                    Start();
                }
                else
                {
                    Pause();
                    CurrentState = ETagInventoryState.Idle;
                    return;
                }

                // A Stop during the on time wakes this wait and ends the series. This includes the
                // Stop that Start makes after a reader fails to start.
                bool stopPeriod = tagInventoryWaiter.WaitOne(onTime);

                CurrentState = ETagInventoryState.InventoryingComplete;

                if(stopPeriod)
                {
                    return;
                }

                // Between runs the readers are stopped but stay connected with their handlers
                // attached. Pause still closes the current log before the next run opens one.
                Pause(false);
            }
                   
            Pause(); 
            
            CurrentState = ETagInventoryState.Idle;
        }

        /// <summary>
        /// Sets up readers for a GPI-triggered run and does not block. When a start trigger is
        /// configured, the readers' AutoStart settings begin inventory on the GPI edge instead of a
        /// call to Start.
        /// </summary>
        public void StartGPITriggeredTagInventory()
        {
            RunNumber = 1;
            SetupLog();
            SetupReaders();

            
            if (CurrentState == ETagInventoryState.SetupComplete)
            {
                InventoryRunConfigurationViewModel advancedViewModel = _unityContainer.Resolve<InventoryRunConfigurationViewModel>();

                // Only the first active GPI of the four is checked: without a start trigger the
                // run starts at once, otherwise the reader waits for its input. With no active GPI
                // nothing is started and the state stays SetupComplete. GpiConfigs must hold at
                // least four entries.
                for (int i = 0; i < 4; i++)
                {
                    if (advancedViewModel.GpiConfigs[i].GpiActive)
                    {
                        if (advancedViewModel.GpiConfigs[i].GpiStartTrigger == GpiTriggerOption.None)
                        {
                            Start();
                        }
                        break;
                    }
                }

            }
            else
            {
                Pause();
                CurrentState = ETagInventoryState.Idle;
            }
        }

        /// <summary>
        /// Stores what every later start uses and connects nothing; the stored enumerable is
        /// enumerated again on each setup and log start.
        /// </summary>
        internal void SetupTagInventory(IEnumerable<ReaderConfiguration> activeReaders, string logFilenameWithoutExtensions, bool uniqueTagLogEnabled)
        {
            ActiveReaderConfigurations = activeReaders;
            LogFileNameWithoutExtensions = logFilenameWithoutExtensions;
            UniqueTagLogEnabled = uniqueTagLogEnabled;
        }

        /// <summary>
        /// The optional power is passed through to the log file only by the advanced run; other
        /// callers leave it null.
        /// </summary>
        internal void SetupLog(double? marginTestCurrentPower = null)
        {
            if (!string.IsNullOrEmpty(LogFileNameWithoutExtensions))
            {
                StartInventoryLogFile(LogFileNameWithoutExtensions, UniqueTagLogEnabled, marginTestCurrentPower);
            }
        }

        /// <summary>
        /// Builds, configures and applies settings on each configured reader in turn. A failing
        /// reader raises ReaderErrorEvent and marks the whole setup SetupFailed, but later readers
        /// are still tried. Only OctaneSdkException is caught, so any other exception leaves the
        /// method before CurrentState is set.
        /// </summary>
        internal void SetupReaders()
        {
            ETagInventoryState state = ETagInventoryState.SetupComplete;
            _activeReaders.Clear();

            foreach (ReaderConfiguration reader in ActiveReaderConfigurations)
            {
                try
                {
                    IReader impinjReader = ConcreteImpinjFactory.Instance.CreateImpinjReader(reader.Name, reader.Nickname);

                    InventoryRunConfigurationViewModel advancedViewModel = _unityContainer.Resolve<InventoryRunConfigurationViewModel>();
                    // Handlers are attached only when this call makes the connection. If the
                    // factory returns a reader that is still connected, as after Pause(false), it
                    // is not subscribed a second time.
                    if (impinjReader.IsConnected == false)
                    {
                        impinjReader.Connect();
                        impinjReader.TagsReported += OnTagsReported;

                        if(advancedViewModel.RunScenario == EInventoryRunScenario.GPITriggered)
                        {
                            impinjReader.GpiChanged += OnGpiChangedEvent;
                        }
                    }

                    // Starts from the reader's default settings, so anything SetupReaderSettings
                    // does not set keeps its default value.
                    Settings settings = impinjReader.QueryDefaultSettings();

                    SetupReaderSettings(reader, settings);

                    //MSG_ADD_ROSPEC messages are used to add ROSpecs to a Reader
                    Org.LLRP.LTK.LLRPV1.MSG_ADD_ROSPEC addROSpecMessage = impinjReader.BuildAddROSpecMessage(settings);

                    //Creates a message at the LLRP layer to set the configuration of the Reader
                    Org.LLRP.LTK.LLRPV1.MSG_SET_READER_CONFIG setReaderConfigMessage = impinjReader.BuildSetReaderConfigMessage(settings);
                    impinjReader.ApplySettings(setReaderConfigMessage, addROSpecMessage);

                    // The reader joins the active list only after its settings were applied, so a
                    // reader that failed setup is never started or paused.
                    _activeReaders.Add(impinjReader);                    
                }
                catch (OctaneSdkException e)
                {
                    //Send an error to the client
                    if (ReaderErrorEvent != null)
                    {
                        ReaderErrorEvent(this, new ReaderErrorEventArgs() { Time = DateTime.Now, Hostname = reader.Name, Description = e.Message });
                    }

                    state = ETagInventoryState.SetupFailed;
                }
            }

            CurrentState = state;            
        }

        /// <summary>
        /// Fills the default Settings from the reader's WAM configuration and the run view model.
        /// Each listed antenna takes its transmit power from, in order of priority, the margin
        /// test's current power, the universal power index, or the antenna's own entry.
        /// </summary>
        private void SetupReaderSettings(ReaderConfiguration config, Settings settings)
        {
            WAMConfiguration wamConfig = config.ProfileConfiguration.WAMConfiguration;
           
            if(config.IsXArray() == true || config.IsXSpan() == true)
            {
                settings.SpatialConfig.Mode = SpatialMode.Inventory;
            }


            // Individual reports with these fields supply what OnTagsReported and LogTag read:
            // first-seen time, antenna, peak RSSI and channel, plus the TID when FastID is
            // enabled.
            settings.Report.Mode = ReportMode.Individual;
            settings.Report.IncludeFirstSeenTime = true;
            settings.Report.IncludeAntennaPortNumber = true;
            settings.Report.IncludePeakRssi = true;
            settings.Report.IncludeChannel = true;
            settings.Report.IncludeFastId = wamConfig.FastIDEnabled;

            // Clearing first means only the antennas listed in AntennaIDs are configured.
            settings.Antennas.AntennaConfigs.Clear();
            List<ushort> antennaIds = ReaderUtilities.StringToIntList(wamConfig.AntennaIDs);
            
            InventoryRunConfigurationViewModel advancedViewModel = _unityContainer.Resolve<InventoryRunConfigurationViewModel>();
            foreach (ushort antenna in antennaIds)
            {
                AntennaConfig antennaConfig = new AntennaConfig(antenna);
                antennaConfig.IsEnabled = true;

                if (advancedViewModel.RunScenario == EInventoryRunScenario.MarginTest)
                {
                    antennaConfig.TxPowerInDbm = advancedViewModel.CurrentPower;
                }
                else if(wamConfig.TxPowerConfigType == source.settings.TxPowerConfigurationType.Universal)
                { 
                    antennaConfig.TxPowerInDbm = ReaderUtilities.PowerIndexTodB(wamConfig.Power);
                }
                else
                {
                    // Port numbers are 1-based, so port 1 reads IndividualTxPowers[0]; the list
                    // must reach the highest listed port.
                    antennaConfig.TxPowerInDbm = wamConfig.IndividualTxPowers[antennaConfig.PortNumber - 1].TxPower;
                }

                antennaConfig.MaxRxSensitivity = true;                   

                settings.Antennas.AntennaConfigs.Add(antennaConfig);
            }

            // Only one region's channels are used, in the priority ETSI, then Japan, then EU2.
            // Each enabled channel key is mapped to its MHz value through that region's
            // dictionary, which must contain the key. With no region selected, the frequency list
            // is left unchanged.
            if (wamConfig.SelectedETSIFrequencyEnabled)
            {
                foreach (KeyValuePair<int, bool> pair in wamConfig.ETSIFrequenciesEnabled)
                {
                    if (pair.Value)
                    {
                        settings.TxFrequenciesInMhz.Add(ItemTest.source.regulatory.RegulatoryRegion.ETSI_CHANNEL_DICTIONARY[pair.Key]);
                    }
                }
            }
            else if (wamConfig.SelectedJapanFrequencyEnabled)
            {
                foreach (KeyValuePair<int, bool> pair in wamConfig.JapanFrequenciesEnabled)
                {
                    if (pair.Value)
                    {
                        settings.TxFrequenciesInMhz.Add(ItemTest.source.regulatory.RegulatoryRegion.JAPAN_CHANNEL_DICTIONARY[pair.Key]);
                    }
                }
            }
            else if (wamConfig.SelectedEU2FrequencyEnabled)
            {
                foreach (KeyValuePair<int, bool> pair in wamConfig.EU2FrequenciesEnabled)
                {
                    if (pair.Value)
                    {
                        settings.TxFrequenciesInMhz.Add(ItemTest.source.regulatory.RegulatoryRegion.EU2_CHANNEL_DICTIONARY[pair.Key]);
                    }
                }
            }
                        
            settings.ReaderMode = GetInventoryMode(wamConfig.ModeIndex);
            settings.TagPopulationEstimate = wamConfig.Population;
            settings.Session = wamConfig.Session;
            settings.SearchMode = GetSearchMode(wamConfig);

            // When MaxSensitivity is set, the fixed dBm sensitivity is not applied.
            if (wamConfig.MaxSensitivity)
            {
                settings.Antennas.RxSensitivityMax = wamConfig.MaxSensitivity;
            }
            else
            {
                settings.Antennas.RxSensitivityInDbm = wamConfig.RxSensitivity;
            }

            // Only reduced-power frequencies marked as selected are passed to the reader.
            settings.ReducedPowerFrequenciesInMhz.AddRange(
                wamConfig.ReducedPowerFrequencies.Where(rpf => rpf.IsSelected).Select(rpf => rpf.Frequency));

            if (wamConfig.LowDutyCycleEnabled)
            {
                settings.LowDutyCycle.EmptyFieldTimeoutInMs = wamConfig.EmptyFieldTimeoutMs;
                settings.LowDutyCycle.FieldPingIntervalInMs = wamConfig.FieldPingIntervalMs;
                settings.LowDutyCycle.IsEnabled = true;
            }

            // A tag filter is set only when a mask is given. Enum.Parse needs MemoryBank to match
            // a MemoryBank name or number and throws ArgumentException otherwise.
            if(!String.IsNullOrEmpty(wamConfig.Filter))
            {
                settings.Filters.TagFilter1.MemoryBank = (MemoryBank)Enum.Parse(typeof(MemoryBank), wamConfig.MemoryBank);
                settings.Filters.TagFilter1.BitPointer = (ushort)wamConfig.BitPointer;
                settings.Filters.TagFilter1.TagMask = wamConfig.Filter;
                settings.Filters.TagFilter1.BitCount = (int)wamConfig.MaskLength;

                settings.Filters.Mode = TagFilterMode.OnlyFilter1;
            }

            // GPI index i maps to reader port i + 1. If several active GPIs set start or stop
            // triggers, the one processed last overwrites AutoStart or AutoStop. An option with no
            // case here leaves that setting unchanged.
            if(advancedViewModel.RunScenario == EInventoryRunScenario.GPITriggered)
            {
                for(int i=0; i<4; i++)
                {
                    if(advancedViewModel.GpiConfigs[i].GpiActive)
                    {
                        settings.Gpis.GetGpi((ushort)(i + 1)).IsEnabled = advancedViewModel.GpiConfigs[i].GpiActive;
                        settings.Gpis.GetGpi((ushort)(i + 1)).DebounceInMs = advancedViewModel.GpiConfigs[i].DebounceMs;

                        switch (advancedViewModel.GpiConfigs[i].GpiStartTrigger)
                        {
                            case GpiTriggerOption.Rising:
                                settings.AutoStart.Mode = AutoStartMode.GpiTrigger; 
                                settings.AutoStart.GpiPortNumber = (ushort)(i+1);
                                settings.AutoStart.GpiLevel = true; 
                                break;
                            case GpiTriggerOption.Falling:
                                settings.AutoStart.Mode = AutoStartMode.GpiTrigger;
                                settings.AutoStart.GpiPortNumber = (ushort)(i+1);
                                settings.AutoStart.GpiLevel = false;
                                break;
                        }

                        switch (advancedViewModel.GpiConfigs[i].GpiStopTrigger)
                        {
                            case GpiTriggerOption.Rising:
                                settings.AutoStop.Mode = AutoStopMode.GpiTrigger;
                                settings.AutoStop.GpiPortNumber = (ushort)(i + 1); 
                                settings.AutoStop.GpiLevel = true; 
                                break;
                            case GpiTriggerOption.Falling:
                                settings.AutoStop.Mode = AutoStopMode.GpiTrigger;
                                settings.AutoStop.GpiPortNumber = (ushort)(i + 1); 
                                settings.AutoStop.GpiLevel = false; 
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the stored search mode name to the SDK enum. The string "6" is converted by its
        /// number, and any unmatched string falls back to SingleTarget.
        /// </summary>
        private SearchMode GetSearchMode(WAMConfiguration wamConfig)
        {
            SearchMode mode = SearchMode.SingleTarget;
            switch(wamConfig.InventoryMode)
            {
                case "Single_Target":
                    mode = SearchMode.SingleTarget;
                    break;
                case "Dual_Target":
                    mode = SearchMode.DualTarget;
                    break;
                case "Single_Target_With_Suppression":
                    mode = SearchMode.SingleTargetWithSuppression;
                    break;
                case "Single_Target_Reset":
                    mode = SearchMode.SingleTargetReset;
                    break;
                case "6":
                    //Catch when it's an int value
                    mode = (SearchMode)Int32.Parse(wamConfig.InventoryMode);
                    break;
            }

            return mode;
        }

        /// <summary>
        /// Maps stored mode indexes to reader modes; any index not listed, 1001 included, falls
        /// back to MaxThroughput.
        /// </summary>
        internal static ReaderMode GetInventoryMode(uint modeIndex)
        {
            ReaderMode mode;
            
            switch (modeIndex)
            {
                case 0:
                    mode = ReaderMode.MaxThroughput;
                    break;
                case 1:
                    mode = ReaderMode.Hybrid;
                    break;
                case 2:
                    mode = ReaderMode.DenseReaderM4;
                    break;
                case 3:
                    mode = ReaderMode.DenseReaderM8;
                    break;
                case 4:
                    mode = ReaderMode.MaxMiller;
                    break;
                case 5:
                    mode = ReaderMode.DenseReaderM4Two;
                    break;
                case 1000:
                    mode = ReaderMode.AutoSetDenseReader;
                    break;
                case 1002:
                    mode = ReaderMode.AutoSetDenseReaderDeepScan;
                    break;
                case 1003:
                    mode = ReaderMode.AutoSetStaticFast;
                    break;
                case 1004:
                    mode = ReaderMode.AutoSetStaticDRM;
                    break;
                case 1005:
                    mode = ReaderMode.AutoSetCustom;
                    break;
                default:
                    mode = ReaderMode.MaxThroughput;
                    break;
            }

            return mode;
        }

        /// <summary>
        /// Starts readers in list order. On the first failure, Stop halts and disconnects every
        /// reader, and the state is then set to SetupFailed, replacing the Idle that Stop set.
        /// Because Stop also signals the waiter, an advanced run in progress ends at its next wait.
        /// </summary>
        private void Start()
        {
            ETagInventoryState state = ETagInventoryState.Inventorying;
            
            //start all active readers
            foreach (IReader reader in _activeReaders)
            {
                try
                {
                    reader.Start();
                }
                catch (Impinj.OctaneSdk.OctaneSdkException e)
                {
                    //Send an error to the client
                    if (ReaderErrorEvent != null)
                    {
                        ReaderErrorEvent(this, new ReaderErrorEventArgs() { Time = DateTime.Now, Hostname = reader.Address, Description = e.Message });
                    }

                    state = ETagInventoryState.SetupFailed;
                    Stop(); //stop all readers
                    break;
                }
            }

            CurrentState = state;
        }

        /// <summary>
        /// Each tag is written to the log before TagReport is raised. TagReport is raised without a
        /// null check, so a handler must be attached before readers report tags.
        /// </summary>
        private void OnTagsReported(IReader reader, TagReport report)
        {
            foreach (Tag tagRead in report)
            {
                LogTag(reader, tagRead);
                TagReport(this, new TagReportEventArgs()
                {
                    Epc = tagRead.Epc,
                    Tid = tagRead.Tid,
                    Rssi = tagRead.PeakRssiInDbm,
                    ReaderAddress = reader.Address,
                    Timestamp = tagRead.FirstSeenTime,
                    Antenna = tagRead.AntennaPortNumber,
                    Channel = tagRead.ChannelInMhz,
                   

                });
            }
        }

        private void OnGpiChangedEvent(IReader reader, GpiEvent e)
        {
            InventoryRunConfigurationViewModel advancedViewModel = _unityContainer.Resolve<InventoryRunConfigurationViewModel>();
            // The reader's 1-based port number selects GpiConfigs entry PortNumber - 1. Changes on
            // inactive GPIs are dropped, and forwarding requires a GpiChangedEvent handler.
            if (advancedViewModel.GpiConfigs[e.PortNumber-1].GpiActive)
            {
                GpiChangedEvent(this, new GpiEvent() { PortNumber = e.PortNumber, State = e.State });

            }
           
        }

        /// <summary>
        /// Writes one CSV row in the column order of the header from StartInventoryLogFile.
        /// Invariant formatting keeps '.' as the decimal separator in any culture, so the commas
        /// stay unambiguous. It then passes the EPC hex string to TryAddUniqueEPC.
        /// </summary>
        private void LogTag(IReader reader, Tag tagRead)
        {                                    
            LogFile.WriteLine(string.Format("{0},{1},{2},{3},{4},{5}",
                tagRead.FirstSeenTime.Utc,
                tagRead.Epc.ToHexString(),
                tagRead.AntennaPortNumber,
                tagRead.PeakRssiInDbm.ToString(NumberFormatInfo.InvariantInfo),
                tagRead.ChannelInMhz.ToString(NumberFormatInfo.InvariantInfo),
                reader.Address));
            LogFile.TryAddUniqueEPC(tagRead.Epc.ToHexString());
        }

        /// <summary>
        /// Keys each reader's WAM configuration by reader Name; Dictionary.Add throws
        /// ArgumentException if two configurations share a name.
        /// </summary>
        private void StartInventoryLogFile(string logFilenameWithoutExtensions, bool uniqueTagLogEnabled, double? marginTestCurrentPower = null)
        {
            //Convert our reader list to our interface list IReaderModeConfiguration
            Dictionary<string, IReaderModeConfiguration> readerConfigs = new Dictionary<string, IReaderModeConfiguration>();
            foreach (ReaderConfiguration reader in ActiveReaderConfigurations)
            {
                readerConfigs.Add(reader.Name, reader.ProfileConfiguration.WAMConfiguration);
            }            

            LogFile.StartLogFile(logFilenameWithoutExtensions, readerConfigs, uniqueTagLogEnabled, marginTestCurrentPower);
            LogFile.WriteLine("// Timestamp, EPC, Antenna, RSSI, Channel, Address");
        }

        /// <summary>
        ///  Stop the interface from Inventorying.  Persistent sessions will persist.
        /// </summary>
        internal void Stop()
        {
            //Stop Inventory
            tagInventoryWaiter.Set();
                        
            // The waiter is set before pausing, so a blocked advanced run wakes and returns
            // instead of starting another cycle.
            Pause();

            CurrentState = ETagInventoryState.Idle;
        }

        /// <summary>
        /// FindAll works on a copy holding only connected readers. With disconnect true, each one
        /// is stopped, unhooked and disconnected; with false it is only stopped, ready for the next
        /// run. A failure on one reader is reported and the rest are still handled.
        /// </summary>
        private void Pause(bool disconnect = true)
        {
            //stop all active readers
            foreach (IReader reader in ActiveReaders.FindAll(r => r.IsConnected))
            {
                try
                {
                    reader.Stop();
                  
                    if (disconnect)
                    {
                        reader.TagsReported -= OnTagsReported;

                        reader.GpiChanged -= OnGpiChangedEvent;
                        reader.Disconnect();
                    }
                }
                catch (Impinj.OctaneSdk.OctaneSdkException e)
                {
                    //Send an error to the client
                    if (ReaderErrorEvent != null)
                    {
                        ReaderErrorEvent(this, new ReaderErrorEventArgs() { Time = DateTime.Now, Hostname = reader.Address, Description = e.Message });
                    }
                }
            }

            // The log is closed on every call, whether or not the readers were disconnected.
            LogFile.Close();
        }
        
    }
}
