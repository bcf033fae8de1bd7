// Stand-in for the reader SDK's data and report types (namespace Impinj.OctaneSdk): plain data that the
// simulated reader fills in.
using System;
using System.Collections;
using System.Collections.Generic;
using Org.LLRP.LTK.LLRPV1;

namespace Impinj.OctaneSdk
{
    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Tag memory or an EPC, held as 16-bit words.
    /// </summary>
    public class TagData
    {
        internal readonly ushort[] Words;

        internal TagData(ushort[] words)
        {
            Words = words;
        }

        /// <summary>
        /// Whitespace is ignored; a last partial word is padded with zeros.
        /// </summary>
        public static TagData FromHexString(string hex)
        {
            try
            {
                return new TagData(Hex.ToWords(hex));
            }
            catch (FormatException e)
            {
                throw new OctaneSdkException(e.Message);
            }
        }

        public string ToHexString()
        {
            return Hex.FromWords(Words);
        }

        /// <summary>
        /// The words separated by single spaces, e.g. "3000 1234".
        /// </summary>
        public string ToHexWordString()
        {
            return string.Join(" ", Array.ConvertAll(Words, w => w.ToString("X4")));
        }
    }

    /// <summary>
    /// Microseconds since 1970-01-01 UTC.
    /// </summary>
    public class ImpinjTimestamp
    {
        public ulong Utc { get; set; }
    }

    public class Tag
    {
        public TagData Epc { get; set; }
        /// <summary>
        /// Empty unless the report settings include FastId.
        /// </summary>
        public TagData Tid { get; set; }
        public ushort AntennaPortNumber { get; set; }
        public double ChannelInMhz { get; set; }
        public double PeakRssiInDbm { get; set; }
        public ImpinjTimestamp FirstSeenTime { get; set; }
    }

    public class TagReport : IEnumerable<Tag>
    {
        internal readonly List<Tag> Tags = new List<Tag>();

        public IEnumerator<Tag> GetEnumerator()
        {
            return Tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GpiEvent : EventArgs
    {
        public ushort PortNumber { get; set; }
        public bool State { get; set; }
    }

    public class DirectionReport
    {
        public DirectionReportType ReportType { get; set; }
        public TagData Epc { get; set; }
        public ushort LastReadSector { get; set; }
        public ushort FirstSeenSector { get; set; }
        /// <summary>
        /// Microseconds since 1970-01-01 UTC, as the two timestamps below.
        /// </summary>
        public ulong LastReadTimestamp { get; set; }
        public ulong FirstSeenTimestamp { get; set; }
        public DirectionTagPopulationStatus TagPopulationStatus { get; set; }
    }

    public class LocationReport
    {
        public LocationReportType ReportType { get; set; }
        public TagData Epc { get; set; }
        public double LocationXCm { get; set; }
        public double LocationYCm { get; set; }
        public LocationConfidenceFactors ConfidenceFactors { get; set; }
    }

    public class LocationConfidenceFactors
    {
        public List<uint> Data { get; set; } = new List<uint>();
        public int ReadCount { get; set; }
    }

    /// <summary>
    /// The simulated reader raises no diagnostics.
    /// </summary>
    public class DiagnosticReport
    {
    }

    public class FeatureSet
    {
        public string ModelName { get; set; }
        public uint AntennaCount { get; set; }
        public ReaderModel ReaderModel { get; set; }
        public List<TxPowerTableEntry> TxPowers { get; set; } = new List<TxPowerTableEntry>();
    }

    public class TxPowerTableEntry
    {
        public ushort Index { get; set; }
        public double Dbm { get; set; }
    }
}
