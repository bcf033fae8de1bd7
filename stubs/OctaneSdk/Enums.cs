// Stand-in for the reader SDK's enumerations (namespace Impinj.OctaneSdk): the values that ItemTest uses.
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Unknown (0) is the value callers reset a reader's model to.
    /// </summary>
    public enum ReaderModel
    {
        Unknown = 0,
        SpeedwayR120,
        SpeedwayR220,
        SpeedwayR420,
        XArray,
        XArrayWM,
        XPortal,
        XSpan
    }

    /// <summary>
    /// None (0), the default: the reader starts on Start.
    /// </summary>
    public enum AutoStartMode
    {
        None,
        GpiTrigger
    }

    /// <summary>
    /// None (0), the default: the reader stops on Stop.
    /// </summary>
    public enum AutoStopMode
    {
        None,
        GpiTrigger
    }

    public enum TagFilterMode
    {
        OnlyFilter1
    }

    public enum ReportMode
    {
        Individual
    }

    public enum SpatialMode
    {
        Inventory,
        Direction,
        Location
    }

    public enum ReaderMode
    {
        MaxThroughput,
        Hybrid,
        DenseReaderM4,
        DenseReaderM8,
        MaxMiller,
        DenseReaderM4Two,
        AutoSetDenseReader,
        AutoSetDenseReaderDeepScan,
        AutoSetStaticFast,
        AutoSetStaticDRM,
        AutoSetCustom
    }

    public enum SearchMode
    {
        SingleTarget,
        DualTarget,
        SingleTargetWithSuppression,
        SingleTargetReset
    }

    /// <summary>
    /// The Gen2 memory banks, in bank-number order.
    /// </summary>
    public enum MemoryBank
    {
        Reserved,
        Epc,
        Tid,
        User
    }

    public enum DirectionMode
    {
        HighSensitivity,
        HighPerformance
    }

    public enum DirectionFieldOfView
    {
        Wide,
        Narrow,
        ReaderDefault
    }

    public enum DirectionReportType
    {
        Entry,
        Update,
        Exit
    }

    public enum DirectionTagPopulationStatus
    {
        Ok
    }

    public enum LocationReportType
    {
        Entry,
        Update,
        Exit
    }

    public enum ReadResultStatus
    {
        Success,
        NonspecificReaderError,
        NonspecificTagError,
        NoResponseFromTag
    }

    public enum WriteResultStatus
    {
        Success,
        InsufficientPower,
        NonspecificReaderError,
        NonspecificTagError,
        NoResponseFromTag,
        TagMemoryLockedError,
        TagMemoryOverrunError
    }
}
