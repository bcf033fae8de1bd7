/*
 * Carries one tag read as event data: EPC, TID, peak RSSI, antenna, channel, first-seen time and
 * reader address.
 */
using Impinj.OctaneSdk;
using System;

namespace ItemTest
{
    public class TagReportEventArgs : EventArgs
    {
        public ImpinjTimestamp Timestamp { get; set; }

        public TagData Epc { get; set; }

        public ushort Antenna { get; set; }

        public double Rssi { get; set; }

        public double Channel { get; set; }

        public TagData Tid { get; set; }

        public string ReaderAddress { get; set; }
    }
}
