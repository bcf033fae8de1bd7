// Stand-in for the reader SDK's reader connection: a plain in-process simulated reader. It reports the tag
// population of the file that READER_STANDIN_TAGS names (see Org.LLRP.LTK.LLRPV1.SimulatedReader in the LLRP
// stand-in) instead of talking to a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Org.LLRP.LTK.LLRPV1;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Between Start and Stop, a report cycle runs every READER_STANDIN_CYCLE_MS milliseconds (default 500).
    /// Each cycle reads every tag that passes the filter on its antenna, or on every enabled antenna when the
    /// tag file names none, where its RSSI, the file's less the antenna's drop below the top power, reaches the
    /// receive sensitivity, then:
    /// - in inventory mode, reports each read through TagsReported;
    /// - runs the optimized read ops on each tag, and each queued op sequence once on the first tag it
    ///   targets, reporting the results through TagOpComplete;
    /// - in direction mode, raises an entry report for a tag's first cycle in an enabled sector and update
    ///   reports after, and an exit report once it is no longer read there;
    /// - in location mode, does the same with location reports at the tag's x/y, on the antennas that location
    ///   does not disable.
    /// While connected, the reader reads its GPI inputs as often (see OnGpiPoll).
    /// </summary>
    public class ImpinjReader
    {
        public delegate void TagsReportedHandler(ImpinjReader reader, TagReport report);
        public delegate void TagOpCompleteHandler(ImpinjReader reader, TagOpReport report);
        public delegate void DirectionReportedHandler(ImpinjReader reader, DirectionReport report);
        public delegate void LocationReportedHandler(ImpinjReader reader, LocationReport report);
        public delegate void GpiChangedHandler(ImpinjReader reader, GpiEvent e);
        public delegate void DiagnosticsReportedHandler(ImpinjReader reader, DiagnosticReport report);
        public delegate void ConnectionLostHandler(ImpinjReader reader);

        public event TagsReportedHandler TagsReported;
        public event TagOpCompleteHandler TagOpComplete;
        public event DirectionReportedHandler DirectionReported;
        public event LocationReportedHandler LocationReported;
        public event GpiChangedHandler GpiChanged;
#pragma warning disable CS0067 // The simulated reader has no diagnostics and never loses its connection.
        public event DiagnosticsReportedHandler DiagnosticsReported;
        public event ConnectionLostHandler ConnectionLost;
#pragma warning restore CS0067

        const int GPO_COUNT = 4;
        const int TX_POWER_COUNT = 81;
        const double MIN_TX_POWER_DBM = 10.0, TX_POWER_STEP_DBM = 0.25;
        const double MAX_TX_POWER_DBM = MIN_TX_POWER_DBM + (TX_POWER_COUNT - 1) * TX_POWER_STEP_DBM;
        /// <summary>
        /// The receive sensitivity of an antenna set to its maximum.
        /// </summary>
        const double MAX_RX_SENSITIVITY_DBM = -80.0;
        const ushort DEFAULT_SECTOR = 2;

        readonly object sync = new object();
        readonly object cycleLock = new object();
        readonly List<TagOpSequence> sequences = new List<TagOpSequence>();
        /// <summary>
        /// First-seen time of each EPC reported in a spatial mode since Start and not exited.
        /// </summary>
        readonly Dictionary<string, ulong> firstSeen = new Dictionary<string, ulong>();
        /// <summary>
        /// The tag of each EPC in firstSeen, as last reported.
        /// </summary>
        readonly Dictionary<string, SimulatedTag> lastReported = new Dictionary<string, SimulatedTag>();
        Settings applied;
        Timer timer;
        Timer gpiTimer;
        bool[] gpiStates;
        int cycle;

        public string Address { get; private set; }
        public bool IsConnected { get; private set; }
        public string Name { get; set; }

        public void Connect(string address)
        {
            if (!SimulatedReader.Resolves(address))
            {
                throw new OctaneSdkException("Unable to connect to reader '" + address + "': the address does not resolve.");
            }
            Address = address;
            IsConnected = true;
            gpiStates = SimulatedReader.GpiStates();
            // Direction and tag access connect a reader that may still be connected: one poll a reader.
            gpiTimer?.Dispose();
            gpiTimer = new Timer(OnCycle, (Action)OnGpiPoll, SimulatedReader.CycleMs, SimulatedReader.CycleMs);
        }

        public void Disconnect()
        {
            lock (sync)
            {
                IsConnected = false;
                gpiTimer?.Dispose();
                sequences.Clear();
            }
            Stop();
        }

        public FeatureSet QueryFeatureSet()
        {
            RequireConnection();
            int model = SimulatedReader.ModelIndex;
            return new FeatureSet()
            {
                ModelName = SimulatedReader.MODEL_NAMES[model],
                AntennaCount = SimulatedReader.ANTENNA_COUNTS[model],
                ReaderModel = (ReaderModel)(model + 1),
                TxPowers = Enumerable.Range(0, TX_POWER_COUNT)
                    .Select(i => new TxPowerTableEntry() { Index = (ushort)(i + 1), Dbm = MIN_TX_POWER_DBM + i * TX_POWER_STEP_DBM }).ToList()
            };
        }

        /// <summary>
        /// Every antenna enabled at full power.
        /// </summary>
        public Settings QueryDefaultSettings()
        {
            RequireConnection();
            Settings settings = new Settings();
            foreach (ushort port in AntennaUtilities.Ports((ReaderModel)(SimulatedReader.ModelIndex + 1)))
            {
                settings.Antennas.AntennaConfigs.Add(new AntennaConfig(port) { IsEnabled = true, TxPowerInDbm = MAX_TX_POWER_DBM, MaxRxSensitivity = true });
            }
            return settings;
        }

        public void ApplySettings(Settings settings)
        {
            RequireConnection();
            TagFilter filter = settings.Filters.TagFilter1;
            RequireHex(filter.TagMask, "tag filter mask");
            lock (sync)
            {
                applied = settings;
            }
        }

        /// <summary>
        /// Applies the settings that the messages were built from; messages built elsewhere carry none, and
        /// give the default settings.
        /// </summary>
        public void ApplySettings(MSG_SET_READER_CONFIG config, MSG_ADD_ROSPEC rospec)
        {
            ApplySettings((rospec?.Settings ?? config?.Settings) as Settings ?? QueryDefaultSettings());
        }

        public void ApplyDefaultSettings()
        {
            ApplySettings(QueryDefaultSettings());
        }

        public MSG_ADD_ROSPEC BuildAddROSpecMessage(Settings settings)
        {
            return new MSG_ADD_ROSPEC() { Settings = settings };
        }

        public MSG_SET_READER_CONFIG BuildSetReaderConfigMessage(Settings settings)
        {
            return new MSG_SET_READER_CONFIG() { Settings = settings };
        }

        public void AddOpSequence(TagOpSequence sequence)
        {
            RequireConnection();
            RequireHex(sequence.TargetTag.Data, "target tag data");
            lock (sync)
            {
                sequences.Add(sequence);
            }
        }

        public void SetGpo(ushort port, bool state)
        {
            RequireConnection();
            if (port < 1 || port > GPO_COUNT)
            {
                throw new OctaneSdkException("Reader '" + Address + "' has no GPO port " + port + ".");
            }
            SimulatedReader.GpoStates(Address)[port - 1] = state;
        }

        /// <summary>
        /// Restarts the cycles when they already run; with a GPI auto-start, they wait for its input. A tag
        /// file that cannot be read is an error here.
        /// </summary>
        public void Start()
        {
            RequireConnection();
            try
            {
                SimulatedReader.Tags();
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException)
            {
                throw new OctaneSdkException("Unable to read the tag population: " + e.Message);
            }
            Stop();
            lock (sync)
            {
                applied = applied ?? QueryDefaultSettings();
            }
            if (applied.AutoStart.Mode != AutoStartMode.GpiTrigger)
            {
                StartCycles();
            }
        }

        /// <summary>
        /// Does nothing when the cycles already run or the reader is not connected.
        /// </summary>
        void StartCycles()
        {
            lock (sync)
            {
                if (timer == null && IsConnected)
                {
                    firstSeen.Clear();
                    lastReported.Clear();
                    timer = new Timer(OnCycle, (Action)RunCycle, 0, SimulatedReader.CycleMs);
                }
            }
        }

        /// <summary>
        /// Does nothing when the cycles do not run.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        void RequireConnection()
        {
            if (!IsConnected)
            {
                throw new OctaneSdkException("The reader is not connected.");
            }
        }

        static void RequireHex(string hex, string what)
        {
            try
            {
                Hex.ToWords(hex);
            }
            catch (FormatException)
            {
                throw new OctaneSdkException("The " + what + " '" + hex + "' is not hex.");
            }
        }

        /// <summary>
        /// Runs the report cycle or GPI poll that is the state; one that is still running when the next of
        /// either is due makes that one skip.
        /// </summary>
        void OnCycle(object state)
        {
            if (!Monitor.TryEnter(cycleLock))
            {
                return;
            }
            try
            {
                ((Action)state)();
            }
            finally
            {
                Monitor.Exit(cycleLock);
            }
        }

        /// <summary>
        /// Raises GpiChanged for each change of an enabled input. A change of the input of a GPI auto-start
        /// or auto-stop to its level starts or stops the cycles.
        /// </summary>
        void OnGpiPoll()
        {
            Settings settings = applied ?? new Settings();
            bool[] states = SimulatedReader.GpiStates();
            for (ushort port = 1; port <= states.Length; port++)
            {
                bool state = states[port - 1];
                if (state == gpiStates[port - 1])
                {
                    continue;
                }
                gpiStates[port - 1] = state;
                if (settings.Gpis.GetGpi(port).IsEnabled)
                {
                    GpiChanged?.Invoke(this, new GpiEvent() { PortNumber = port, State = state });
                }
                if (settings.AutoStart.Mode == AutoStartMode.GpiTrigger && settings.AutoStart.GpiPortNumber == port && settings.AutoStart.GpiLevel == state)
                {
                    StartCycles();
                }
                if (settings.AutoStop.Mode == AutoStopMode.GpiTrigger && settings.AutoStop.GpiPortNumber == port && settings.AutoStop.GpiLevel == state)
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// The file's RSSI less the antenna's drop below the top power.
        /// </summary>
        static double RssiOn(AntennaConfig antenna, SimulatedTag tag)
        {
            return tag.Rssi - (MAX_TX_POWER_DBM - antenna.TxPowerInDbm);
        }

        static double RxSensitivity(Settings settings, AntennaConfig antenna)
        {
            return settings.Antennas.RxSensitivityMax || antenna.MaxRxSensitivity ? MAX_RX_SENSITIVITY_DBM : settings.Antennas.RxSensitivityInDbm;
        }

        /// <summary>
        /// The tag's sector in the file, or the first enabled sector when it names none.
        /// </summary>
        static ushort SectorOf(Settings settings, SimulatedTag tag)
        {
            return tag.Sector != 0 ? tag.Sector : settings.SpatialConfig.Direction.EnabledSectorIDs.DefaultIfEmpty(DEFAULT_SECTOR).First();
        }

        static DirectionReport NewDirectionReport(DirectionReportType type, SimulatedTag tag, ushort sector, ulong now, ulong firstSeenTime)
        {
            return new DirectionReport()
            {
                ReportType = type,
                Epc = new TagData(tag.EpcWords),
                LastReadSector = sector,
                FirstSeenSector = sector,
                LastReadTimestamp = now,
                FirstSeenTimestamp = firstSeenTime,
                TagPopulationStatus = DirectionTagPopulationStatus.Ok
            };
        }

        static LocationReport NewLocationReport(LocationReportType type, SimulatedTag tag, int readCount)
        {
            return new LocationReport()
            {
                ReportType = type,
                Epc = new TagData(tag.EpcWords),
                LocationXCm = tag.XCm,
                LocationYCm = tag.YCm,
                ConfidenceFactors = new LocationConfidenceFactors() { ReadCount = readCount }
            };
        }

        void RunCycle()
        {
            Settings settings = applied;
            ulong now = SimulatedReader.NowMicroseconds;
            double channel = settings.TxFrequenciesInMhz.Count > 0
                ? settings.TxFrequenciesInMhz[cycle % settings.TxFrequenciesInMhz.Count]
                : SimulatedReader.HOP_TABLE_KHZ[cycle % SimulatedReader.HOP_TABLE_KHZ.Length] / 1000.0;
            cycle++;
            List<AntennaConfig> enabled = settings.Antennas.AntennaConfigs.Where(a => a.IsEnabled).ToList();
            TagFilter filter = settings.Filters.TagFilter1;
            SpatialMode mode = settings.SpatialConfig.Mode;

            List<TagReport> tagReports = new List<TagReport>();
            TagOpReport opReport = new TagOpReport();
            List<DirectionReport> directionReports = new List<DirectionReport>();
            List<LocationReport> locationReports = new List<LocationReport>();
            HashSet<string> reported = new HashSet<string>();
            lock (SimulatedReader.Sync)
            {
                foreach (SimulatedTag simulated in SimulatedReader.Tags())
                {
                    List<AntennaConfig> antennas = enabled.Where(a => (simulated.Antenna == 0 || a.PortNumber == simulated.Antenna)
                        && RssiOn(a, simulated) >= RxSensitivity(settings, a)).ToList();
                    if (antennas.Count == 0 || !simulated.Matches((int)filter.MemoryBank, filter.BitPointer, filter.TagMask, filter.BitCount))
                    {
                        continue;
                    }

                    Tag tag = null;
                    foreach (AntennaConfig antenna in antennas)
                    {
                        tag = new Tag()
                        {
                            Epc = new TagData(simulated.EpcWords),
                            Tid = new TagData(settings.Report.IncludeFastId ? simulated.TidWords : new ushort[0]),
                            AntennaPortNumber = antenna.PortNumber,
                            ChannelInMhz = channel,
                            PeakRssiInDbm = RssiOn(antenna, simulated),
                            FirstSeenTime = new ImpinjTimestamp() { Utc = now }
                        };
                        if (mode == SpatialMode.Inventory)
                        {
                            // Individual report mode: one report a tag read.
                            TagReport report = new TagReport();
                            report.Tags.Add(tag);
                            tagReports.Add(report);
                        }
                    }

                    foreach (TagReadOp op in settings.Report.OptimizedReadOps)
                    {
                        opReport.Results.Add(op.Run(simulated, tag));
                    }
                    lock (sync)
                    {
                        foreach (TagOpSequence sequence in sequences.Where(s => s.TargetTag.Matches(simulated)).ToList())
                        {
                            sequences.Remove(sequence);
                            opReport.Results.AddRange(sequence.Ops.Select(op => op.Run(simulated, tag)));
                        }
                    }

                    string epc = tag.Epc.ToHexString();
                    ushort sector = SectorOf(settings, simulated);
                    int readCount = antennas.Count(a => !settings.SpatialConfig.Location.DisabledAntennaList.Contains(a.PortNumber));
                    if (mode == SpatialMode.Inventory
                        || (mode == SpatialMode.Direction ? !settings.SpatialConfig.Direction.EnabledSectorIDs.Contains(sector) : readCount == 0))
                    {
                        continue;
                    }
                    reported.Add(epc);
                    bool entry = !firstSeen.ContainsKey(epc);
                    if (entry)
                    {
                        firstSeen[epc] = now;
                    }
                    lastReported[epc] = simulated;
                    if (mode == SpatialMode.Direction
                        && (entry ? settings.SpatialConfig.Direction.EntryReportEnabled : settings.SpatialConfig.Direction.UpdateReportEnabled))
                    {
                        directionReports.Add(NewDirectionReport(entry ? DirectionReportType.Entry : DirectionReportType.Update, simulated, sector, now, firstSeen[epc]));
                    }
                    if (mode == SpatialMode.Location
                        && (entry ? settings.SpatialConfig.Location.EntryReportEnabled : settings.SpatialConfig.Location.UpdateReportEnabled))
                    {
                        locationReports.Add(NewLocationReport(entry ? LocationReportType.Entry : LocationReportType.Update, simulated, readCount));
                    }
                }

                // A tag seen in a spatial mode that this cycle did not report exits, and is forgotten.
                foreach (string epc in firstSeen.Keys.Where(e => !reported.Contains(e)).ToList())
                {
                    SimulatedTag simulated = lastReported[epc];
                    if (mode == SpatialMode.Direction && settings.SpatialConfig.Direction.ExitReportEnabled)
                    {
                        directionReports.Add(NewDirectionReport(DirectionReportType.Exit, simulated, SectorOf(settings, simulated), now, firstSeen[epc]));
                    }
                    if (mode == SpatialMode.Location && settings.SpatialConfig.Location.ExitReportEnabled)
                    {
                        locationReports.Add(NewLocationReport(LocationReportType.Exit, simulated, 0));
                    }
                    firstSeen.Remove(epc);
                    lastReported.Remove(epc);
                }
            }

            // Reports are raised outside the locks, so a handler may call back into the reader; none is
            // raised once Stop has run.
            foreach (TagReport report in tagReports.Where(r => timer != null))
            {
                TagsReported?.Invoke(this, report);
            }
            if (opReport.Results.Count > 0 && timer != null)
            {
                TagOpComplete?.Invoke(this, opReport);
            }
            foreach (DirectionReport report in directionReports.Where(r => timer != null))
            {
                DirectionReported?.Invoke(this, report);
            }
            foreach (LocationReport report in locationReports.Where(r => timer != null))
            {
                LocationReported?.Invoke(this, report);
            }
        }
    }
}
