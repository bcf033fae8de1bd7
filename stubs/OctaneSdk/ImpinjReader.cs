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
    /// tag file names none, then:
    /// - in inventory mode, reports each read through TagsReported;
    /// - runs the optimized read ops on each tag, and each queued op sequence once on the first tag it
    ///   targets, reporting the results through TagOpComplete;
    /// - in direction mode, raises an entry report for a tag's first cycle and update reports after;
    /// - in location mode, does the same with location reports at the tag's x/y.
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
#pragma warning disable CS0067 // The simulated reader has no inputs, no diagnostics and never loses its connection.
        public event GpiChangedHandler GpiChanged;
        public event DiagnosticsReportedHandler DiagnosticsReported;
        public event ConnectionLostHandler ConnectionLost;
#pragma warning restore CS0067

        const int GPO_COUNT = 4;
        const int TX_POWER_COUNT = 81;
        const double MIN_TX_POWER_DBM = 10.0, TX_POWER_STEP_DBM = 0.25;
        const ushort DEFAULT_SECTOR = 2;

        readonly object sync = new object();
        readonly object cycleLock = new object();
        readonly List<TagOpSequence> sequences = new List<TagOpSequence>();
        /// <summary>
        /// First-seen time of each EPC reported in a spatial mode since Start.
        /// </summary>
        readonly Dictionary<string, ulong> firstSeen = new Dictionary<string, ulong>();
        Settings applied;
        Timer timer;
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
        }

        public void Disconnect()
        {
            Stop();
            lock (sync)
            {
                sequences.Clear();
            }
            IsConnected = false;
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
                settings.Antennas.AntennaConfigs.Add(new AntennaConfig(port) { IsEnabled = true, TxPowerInDbm = MIN_TX_POWER_DBM + (TX_POWER_COUNT - 1) * TX_POWER_STEP_DBM, MaxRxSensitivity = true });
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
        /// Restarts the cycles when they already run. A tag file that cannot be read is an error here.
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
                firstSeen.Clear();
                timer = new Timer(OnCycle, null, 0, SimulatedReader.CycleMs);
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
        /// A cycle that is still running when the next is due makes that one skip.
        /// </summary>
        void OnCycle(object state)
        {
            if (!Monitor.TryEnter(cycleLock))
            {
                return;
            }
            try
            {
                RunCycle();
            }
            finally
            {
                Monitor.Exit(cycleLock);
            }
        }

        void RunCycle()
        {
            Settings settings = applied;
            ulong now = SimulatedReader.NowMicroseconds;
            double channel = settings.TxFrequenciesInMhz.Count > 0
                ? settings.TxFrequenciesInMhz[cycle % settings.TxFrequenciesInMhz.Count]
                : SimulatedReader.HOP_TABLE_KHZ[cycle % SimulatedReader.HOP_TABLE_KHZ.Length] / 1000.0;
            cycle++;
            List<ushort> enabled = settings.Antennas.AntennaConfigs.Where(a => a.IsEnabled).Select(a => a.PortNumber).ToList();
            TagFilter filter = settings.Filters.TagFilter1;
            SpatialMode mode = settings.SpatialConfig.Mode;

            List<TagReport> tagReports = new List<TagReport>();
            TagOpReport opReport = new TagOpReport();
            List<DirectionReport> directionReports = new List<DirectionReport>();
            List<LocationReport> locationReports = new List<LocationReport>();
            lock (SimulatedReader.Sync)
            {
                foreach (SimulatedTag simulated in SimulatedReader.Tags())
                {
                    List<ushort> antennas = enabled.Where(a => simulated.Antenna == 0 || a == simulated.Antenna).ToList();
                    if (antennas.Count == 0 || !simulated.Matches((int)filter.MemoryBank, filter.BitPointer, filter.TagMask, filter.BitCount))
                    {
                        continue;
                    }

                    Tag tag = null;
                    foreach (ushort antenna in antennas)
                    {
                        tag = new Tag()
                        {
                            Epc = new TagData(simulated.EpcWords),
                            Tid = new TagData(settings.Report.IncludeFastId ? simulated.TidWords : new ushort[0]),
                            AntennaPortNumber = antenna,
                            ChannelInMhz = channel,
                            PeakRssiInDbm = simulated.Rssi,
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
                    bool entry = !firstSeen.ContainsKey(epc);
                    if (entry && mode != SpatialMode.Inventory)
                    {
                        firstSeen[epc] = now;
                    }
                    if (mode == SpatialMode.Direction
                        && (entry ? settings.SpatialConfig.Direction.EntryReportEnabled : settings.SpatialConfig.Direction.UpdateReportEnabled))
                    {
                        ushort sector = simulated.Sector != 0 ? simulated.Sector : settings.SpatialConfig.Direction.EnabledSectorIDs.DefaultIfEmpty(DEFAULT_SECTOR).First();
                        directionReports.Add(new DirectionReport()
                        {
                            ReportType = entry ? DirectionReportType.Entry : DirectionReportType.Update,
                            Epc = tag.Epc,
                            LastReadSector = sector,
                            FirstSeenSector = sector,
                            LastReadTimestamp = now,
                            FirstSeenTimestamp = firstSeen[epc],
                            TagPopulationStatus = DirectionTagPopulationStatus.Ok
                        });
                    }
                    int readCount = antennas.Count(a => !settings.SpatialConfig.Location.DisabledAntennaList.Contains(a));
                    if (mode == SpatialMode.Location && readCount > 0
                        && (entry ? settings.SpatialConfig.Location.EntryReportEnabled : settings.SpatialConfig.Location.UpdateReportEnabled))
                    {
                        locationReports.Add(new LocationReport()
                        {
                            ReportType = entry ? LocationReportType.Entry : LocationReportType.Update,
                            Epc = tag.Epc,
                            LocationXCm = simulated.XCm,
                            LocationYCm = simulated.YCm,
                            ConfidenceFactors = new LocationConfidenceFactors() { ReadCount = readCount }
                        });
                    }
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
