// Stand-in for the reader SDK's settings (namespace Impinj.OctaneSdk): plain data that the simulated reader
// reads when it runs.
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    public class Settings
    {
        public AntennaConfigGroup Antennas { get; } = new AntennaConfigGroup();
        public AutoStartConfig AutoStart { get; } = new AutoStartConfig();
        public AutoStopConfig AutoStop { get; } = new AutoStopConfig();
        public FilterSettings Filters { get; } = new FilterSettings();
        public GpiConfigGroup Gpis { get; } = new GpiConfigGroup();
        public KeepaliveConfig Keepalives { get; } = new KeepaliveConfig();
        public LowDutyCycleSettings LowDutyCycle { get; } = new LowDutyCycleSettings();
        public ReportConfig Report { get; } = new ReportConfig();
        public SpatialConfig SpatialConfig { get; } = new SpatialConfig();
        public List<double> ReducedPowerFrequenciesInMhz { get; } = new List<double>();
        public List<double> TxFrequenciesInMhz { get; } = new List<double>();
        public ReaderMode ReaderMode { get; set; }
        public SearchMode SearchMode { get; set; }
        public ushort Session { get; set; }
        public ushort TagPopulationEstimate { get; set; }
    }

    public class AntennaConfigGroup
    {
        public List<AntennaConfig> AntennaConfigs { get; } = new List<AntennaConfig>();
        public bool RxSensitivityMax { get; set; }
        public double RxSensitivityInDbm { get; set; }
    }

    public class AntennaConfig
    {
        public AntennaConfig(ushort portNumber)
        {
            PortNumber = portNumber;
        }

        public ushort PortNumber { get; }
        public bool IsEnabled { get; set; }
        public double TxPowerInDbm { get; set; }
        public bool MaxRxSensitivity { get; set; }
    }

    public class AutoStartConfig
    {
        public AutoStartMode Mode { get; set; }
        public ushort GpiPortNumber { get; set; }
        public bool GpiLevel { get; set; }
    }

    public class AutoStopConfig
    {
        public AutoStopMode Mode { get; set; }
        public ushort GpiPortNumber { get; set; }
        public bool GpiLevel { get; set; }
    }

    /// <summary>
    /// A filter with no mask lets every tag through.
    /// </summary>
    public class FilterSettings
    {
        public TagFilter TagFilter1 { get; } = new TagFilter();
        public TagFilterMode Mode { get; set; }
    }

    public class TagFilter
    {
        public MemoryBank MemoryBank { get; set; }
        public ushort BitPointer { get; set; }
        /// <summary>
        /// Hex; its first BitCount bits must match.
        /// </summary>
        public string TagMask { get; set; }
        public int BitCount { get; set; }
    }

    public class GpiConfigGroup
    {
        readonly Dictionary<ushort, GpiSettings> gpis = new Dictionary<ushort, GpiSettings>();

        public GpiSettings GetGpi(ushort portNumber)
        {
            if (!gpis.ContainsKey(portNumber))
            {
                gpis[portNumber] = new GpiSettings();
            }
            return gpis[portNumber];
        }
    }

    public class GpiSettings
    {
        public bool IsEnabled { get; set; }
        public uint DebounceInMs { get; set; }
    }

    public class KeepaliveConfig
    {
        public bool Enabled { get; set; }
        public uint PeriodInMs { get; set; }
        public bool EnableLinkMonitorMode { get; set; }
        public uint LinkDownThreshold { get; set; }
    }

    public class LowDutyCycleSettings
    {
        public ushort EmptyFieldTimeoutInMs { get; set; }
        public ushort FieldPingIntervalInMs { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class ReportConfig
    {
        public ReportMode Mode { get; set; }
        public bool IncludeFirstSeenTime { get; set; }
        public bool IncludeAntennaPortNumber { get; set; }
        public bool IncludePeakRssi { get; set; }
        public bool IncludeChannel { get; set; }
        /// <summary>
        /// With FastId, each tag report carries the TID.
        /// </summary>
        public bool IncludeFastId { get; set; }
        /// <summary>
        /// Run on every tag at every read.
        /// </summary>
        public List<TagReadOp> OptimizedReadOps { get; } = new List<TagReadOp>();
    }

    public class SpatialConfig
    {
        public SpatialMode Mode { get; set; }
        public DirectionConfig Direction { get; } = new DirectionConfig();
        public LocationConfig Location { get; } = new LocationConfig();
        public PlacementConfig Placement { get; } = new PlacementConfig();
    }

    public class DirectionConfig
    {
        public DirectionMode Mode { get; set; }
        public List<ushort> EnabledSectorIDs { get; set; } = new List<ushort>();
        public bool EntryReportEnabled { get; set; } = true;
        public bool UpdateReportEnabled { get; set; } = true;
        public bool ExitReportEnabled { get; set; } = true;
        public DirectionFieldOfView FieldOfView { get; set; }
        public ushort UpdateIntervalSeconds { get; set; }
        public ushort TagAgeIntervalSeconds { get; set; }
        public bool MaxTxPower { get; set; }
        public double TxPowerInDbm { get; set; }
        public uint TagPopulationLimit { get; set; }
    }

    public class LocationConfig
    {
        public ushort ComputeWindowSeconds { get; set; }
        public ushort TagAgeIntervalSeconds { get; set; }
        public ushort UpdateIntervalSeconds { get; set; }
        public bool EntryReportEnabled { get; set; } = true;
        public bool UpdateReportEnabled { get; set; } = true;
        public bool ExitReportEnabled { get; set; } = true;
        public List<ushort> DisabledAntennaList { get; } = new List<ushort>();
    }

    public class PlacementConfig
    {
        public ushort HeightCm { get; set; }
        public int FacilityXLocationCm { get; set; }
        public int FacilityYLocationCm { get; set; }
        public short OrientationDegrees { get; set; }
    }
}
