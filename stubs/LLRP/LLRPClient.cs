// Stand-in for the LLRP toolkit's client connection: answers as a plain in-process reader (see
// SimulatedReader) instead of talking to a device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Org.LLRP.LTK.LLRPV1.DataType;
using Org.LLRP.LTK.LLRPV1.Impinj;

namespace Org.LLRP.LTK.LLRPV1
{
    /// <summary>
    /// Every request is answered at once with a success status while the connection is open; with no open
    /// connection there is no answer (a null response). After START_ROSPEC, an RO access report with the
    /// tag population goes to OnRoAccessReportReceived every report cycle until STOP_ROSPEC or Close.
    /// </summary>
    public class LLRPClient
    {
        string host;
        Timer reportTimer;
        int cycle;

        public event Action<MSG_RO_ACCESS_REPORT> OnRoAccessReportReceived;

        /// <summary>
        /// No network connection is made here: the host counts as reachable when the simulated
        /// reader resolves it, and the timeout is ignored, whereas the toolkit connects to the
        /// reader over TCP within that timeout.
        /// </summary>
        public bool Open(string host, int timeoutMs, out ENUM_ConnectionAttemptStatusType status)
        {
            bool resolves = SimulatedReader.Resolves(host);
            this.host = resolves ? host : null;
            status = resolves ? ENUM_ConnectionAttemptStatusType.Success : ENUM_ConnectionAttemptStatusType.Failed;
            return resolves;
        }

        public void Close()
        {
            StopReports();
            host = null;
        }

        public Message CUSTOM_MESSAGE(Message msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            // Only the request to enable extensions is answered; any other custom message gets
            // null even on an open connection, whereas the toolkit sends any custom message on to
            // the reader.
            if (host == null || !(msg is MSG_IMPINJ_ENABLE_EXTENSIONS))
            {
                return null;
            }
            return new MSG_IMPINJ_ENABLE_EXTENSIONS_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        public MSG_SET_READER_CONFIG_RESPONSE SET_READER_CONFIG(MSG_SET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            // The configuration in the request is ignored and success is always returned, whereas
            // a real reader applies it and can answer with an error status.
            return host == null ? null : new MSG_SET_READER_CONFIG_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        /// <summary>
        /// The four GPO output states and the sub-regulatory region.
        /// </summary>
        public MSG_GET_READER_CONFIG_RESPONSE GET_READER_CONFIG(MSG_GET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            if (host == null)
            {
                return null;
            }
            bool[] gpo = SimulatedReader.GpoStates(host);
            // The sub-regulatory region is a fixed value here, whereas a real reader reports its
            // own setting.
            return new MSG_GET_READER_CONFIG_RESPONSE()
            {
                MSG_ID = msg.MSG_ID,
                LLRPStatus = PARAM_LLRPStatus.Success(),
                GPOWriteData = gpo.Select((state, i) => new PARAM_GPOWriteData() { GPOPortNumber = (ushort)(i + 1), GPOData = state }).ToArray(),
                Custom = new ICustom_Parameter[] { new PARAM_ImpinjSubRegulatoryRegion() { RegulatoryRegion = ENUM_ImpinjRegulatoryRegion.FCC_Part_15_247 } }
            };
        }

        /// <summary>
        /// The frequency hop table, also given as the transmit frequency list.
        /// </summary>
        public MSG_GET_READER_CAPABILITIES_RESPONSE GET_READER_CAPABILITIES(MSG_GET_READER_CAPABILITIES msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            if (host == null)
            {
                return null;
            }
            UInt32Array hopTable = new UInt32Array();
            hopTable.data.AddRange(SimulatedReader.HOP_TABLE_KHZ);
            return new MSG_GET_READER_CAPABILITIES_RESPONSE()
            {
                MSG_ID = msg.MSG_ID,
                LLRPStatus = PARAM_LLRPStatus.Success(),
                RegulatoryCapabilities = new PARAM_RegulatoryCapabilities()
                {
                    UHFBandCapabilities = new PARAM_UHFBandCapabilities()
                    {
                        FrequencyInformation = new PARAM_FrequencyInformation() { FrequencyHopTable = new[] { new PARAM_FrequencyHopTable() { Frequency = hopTable } } }
                    }
                },
                // The simulated reader has no polarized antennas, so its antenna capabilities list none.
                Custom = new ICustom_Parameter[]
                {
                    new PARAM_ImpinjAntennaCapabilities() { ImpinjAntennaPolarizationCapability = new PARAM_ImpinjAntennaPolarizationCapability[0] },
                    new PARAM_ImpinjFrequencyCapabilities() { FrequencyList = hopTable }
                }
            };
        }

        public MSG_ADD_ROSPEC_RESPONSE ADD_ROSPEC(MSG_ADD_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            return host == null ? null : new MSG_ADD_ROSPEC_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        public MSG_DELETE_ROSPEC_RESPONSE DELETE_ROSPEC(MSG_DELETE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            return host == null ? null : new MSG_DELETE_ROSPEC_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        public MSG_ENABLE_ROSPEC_RESPONSE ENABLE_ROSPEC(MSG_ENABLE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            return host == null ? null : new MSG_ENABLE_ROSPEC_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        public MSG_START_ROSPEC_RESPONSE START_ROSPEC(MSG_START_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            if (host == null)
            {
                return null;
            }
            // The ROSpec ID is not checked, so reports start even when no ROSpec was added or
            // enabled, whereas a reader answers an unknown ID with an error status.
            StopReports();
            reportTimer = new Timer(OnReportCycle, null, 0, SimulatedReader.CycleMs);
            return new MSG_START_ROSPEC_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        public MSG_STOP_ROSPEC_RESPONSE STOP_ROSPEC(MSG_STOP_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            if (host == null)
            {
                return null;
            }
            StopReports();
            return new MSG_STOP_ROSPEC_RESPONSE() { MSG_ID = msg.MSG_ID, LLRPStatus = PARAM_LLRPStatus.Success() };
        }

        void StopReports()
        {
            if (reportTimer != null)
            {
                reportTimer.Dispose();
                reportTimer = null;
            }
        }

        /// <summary>
        /// Each tag is reported on its antenna, or on every antenna of the model when the tag file names
        /// none; the channel steps through the hop table one entry a cycle.
        /// </summary>
        void OnReportCycle(object state)
        {
            ushort channel = (ushort)((Interlocked.Increment(ref cycle) - 1) % SimulatedReader.HOP_TABLE_KHZ.Length + 1);
            ushort antennaCount = SimulatedReader.ANTENNA_COUNTS[SimulatedReader.ModelIndex];
            List<PARAM_TagReportData> reports = new List<PARAM_TagReportData>();
            lock (SimulatedReader.Sync)
            {
                foreach (SimulatedTag tag in SimulatedReader.Tags())
                {
                    IEnumerable<ushort> antennas = tag.Antenna != 0 ? new[] { tag.Antenna } : Enumerable.Range(1, antennaCount).Select(a => (ushort)a);
                    foreach (ushort antenna in antennas)
                    {
                        reports.Add(Report(tag, antenna, channel));
                    }
                }
            }
            Action<MSG_RO_ACCESS_REPORT> handler = OnRoAccessReportReceived;
            if (handler != null && reportTimer != null)
            {
                handler(new MSG_RO_ACCESS_REPORT() { TagReportData = reports.ToArray() });
            }
        }

        static PARAM_TagReportData Report(SimulatedTag tag, ushort antenna, ushort channel)
        {
            ushort[] epc = tag.EpcWords;
            LLRPBitArray epcBits = new LLRPBitArray() { words = epc };
            List<ICustom_Parameter> custom = new List<ICustom_Parameter>() { new PARAM_ImpinjPeakRSSI() { RSSI = (short)Math.Round(tag.Rssi * 100) } };
            if (tag.TidWords.Length > 0)
            {
                custom.Add(new PARAM_ImpinjSerializedTID() { TID = new UInt16Array() { words = tag.TidWords } });
            }
            return new PARAM_TagReportData()
            {
                FirstSeenTimestampUTC = new PARAM_FirstSeenTimestampUTC() { Microseconds = SimulatedReader.NowMicroseconds },
                EPCParameter = new object[] { epc.Length == 6 ? (object)new PARAM_EPC_96() { EPC = epcBits } : new PARAM_EPCData() { EPC = epcBits } },
                AntennaID = new PARAM_AntennaID() { AntennaID = antenna },
                ChannelIndex = new PARAM_ChannelIndex() { ChannelIndex = channel },
                PeakRSSI = new PARAM_PeakRSSI() { PeakRSSI = (sbyte)Math.Round(tag.Rssi) },
                Custom = custom
            };
        }
    }
}
