// Stand-in for the LLRP toolkit's messages and parameters (namespace Org.LLRP.LTK.LLRPV1): plain data,
// written from the calls that ItemTest makes.
using System.Collections.Generic;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
    public interface ICustom_Parameter
    {
    }

    public enum ENUM_ConnectionAttemptStatusType
    {
        Success,
        /// <summary>
        /// A single Failed value covers every failed attempt in this stub, whereas the toolkit's
        /// enum names the reason for the failure.
        /// </summary>
        Failed
    }

    public enum ENUM_StatusCode
    {
        /// <summary>
        /// Only the success code exists in this stub, whereas the toolkit's enum holds the full set
        /// of LLRP status codes, such as parameter and field errors.
        /// </summary>
        M_Success
    }

    public enum ENUM_LLRP_MSG_TYPE
    {
        /// <summary>
        /// Only the two types that the stub's XML parser can produce are listed, unlike the
        /// toolkit, which has one value for each LLRP message type.
        /// </summary>
        SET_READER_CONFIG,
        ADD_ROSPEC
    }

    public class PARAM_LLRPStatus
    {
        public ENUM_StatusCode StatusCode { get; set; }
        public string ErrorDescription { get; set; }

        internal static PARAM_LLRPStatus Success()
        {
            return new PARAM_LLRPStatus() { StatusCode = ENUM_StatusCode.M_Success, ErrorDescription = string.Empty };
        }
    }

    public class MSG_ERROR_MESSAGE : Message
    {
    }

    public class MSG_SET_READER_CONFIG : Message
    {
        public bool ResetToFactoryDefault { get; set; }
    }

    public class MSG_SET_READER_CONFIG_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    public class MSG_GET_READER_CONFIG : Message
    {
    }

    public class MSG_GET_READER_CONFIG_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
        public PARAM_GPOWriteData[] GPOWriteData { get; set; }
        public ICustom_Parameter[] Custom { get; set; }
    }

    public class PARAM_GPOWriteData
    {
        public ushort GPOPortNumber { get; set; }
        public bool GPOData { get; set; }
    }

    public class MSG_GET_READER_CAPABILITIES : Message
    {
    }

    public class MSG_GET_READER_CAPABILITIES_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
        public PARAM_RegulatoryCapabilities RegulatoryCapabilities { get; set; }
        public ICustom_Parameter[] Custom { get; set; }
    }

    public class PARAM_RegulatoryCapabilities
    {
        public PARAM_UHFBandCapabilities UHFBandCapabilities { get; set; }
    }

    public class PARAM_UHFBandCapabilities
    {
        public PARAM_FrequencyInformation FrequencyInformation { get; set; }
    }

    public class PARAM_FrequencyInformation
    {
        public PARAM_FrequencyHopTable[] FrequencyHopTable { get; set; }
        public PARAM_FixedFrequencyTable FixedFrequencyTable { get; set; }
    }

    public class PARAM_FrequencyHopTable
    {
        public UInt32Array Frequency { get; set; }
    }

    public class PARAM_FixedFrequencyTable
    {
        public UInt32Array Frequency { get; set; }
    }

    public class MSG_ADD_ROSPEC : Message
    {
    }

    public class MSG_ADD_ROSPEC_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    public class MSG_DELETE_ROSPEC : Message
    {
        public uint ROSpecID { get; set; }
    }

    public class MSG_DELETE_ROSPEC_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    public class MSG_ENABLE_ROSPEC : Message
    {
        public uint ROSpecID { get; set; }
    }

    public class MSG_ENABLE_ROSPEC_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    public class MSG_START_ROSPEC : Message
    {
        public uint ROSpecID { get; set; }
    }

    public class MSG_START_ROSPEC_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    public class MSG_STOP_ROSPEC : Message
    {
        public uint ROSpecID { get; set; }
    }

    public class MSG_STOP_ROSPEC_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    public class MSG_RO_ACCESS_REPORT : Message
    {
        public PARAM_TagReportData[] TagReportData { get; set; }
    }

    public class PARAM_TagReportData
    {
        public PARAM_FirstSeenTimestampUTC FirstSeenTimestampUTC { get; set; }
        /// <summary>
        /// Element 0 is a PARAM_EPC_96 for a 96-bit EPC, else a PARAM_EPCData.
        /// </summary>
        public object[] EPCParameter { get; set; }
        public PARAM_AntennaID AntennaID { get; set; }
        public PARAM_ChannelIndex ChannelIndex { get; set; }
        public PARAM_PeakRSSI PeakRSSI { get; set; }
        public List<ICustom_Parameter> Custom { get; set; }
    }

    public class PARAM_FirstSeenTimestampUTC
    {
        public ulong Microseconds { get; set; }
    }

    public class PARAM_AntennaID
    {
        public ushort AntennaID { get; set; }
    }

    public class PARAM_PeakRSSI
    {
        public sbyte PeakRSSI { get; set; }
    }

    /// <summary>
    /// 1-based index into the frequency table.
    /// </summary>
    public class PARAM_ChannelIndex
    {
        public ushort ChannelIndex { get; set; }
    }

    public class PARAM_EPC_96
    {
        public LLRPBitArray EPC { get; set; }
    }

    public class PARAM_EPCData
    {
        public LLRPBitArray EPC { get; set; }
    }
}
