// Stand-in for the LLRP toolkit's reader vendor extensions (namespace Org.LLRP.LTK.LLRPV1.Impinj): plain
// data, written from the calls that ItemTest makes.
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1.Impinj
{
    public enum ENUM_ImpinjRegulatoryRegion
    {
        Australia_920_926_MHz,
        Bangladesh_925_927_MHz,
        Brazil_902_907_and_915_928_MHz,
        China_920_925_MHz,
        ETSI_915_921_MHz,
        ETSI_EN_300_220,
        ETSI_EN_302_208_With_LBT,
        ETSI_EN_302_208_v1_2_1,
        FCC_Part_15_247,
        Hong_Kong_920_925_MHz,
        India_865_867_MHz,
        Indonesia_923_925_MHz,
        Israel_915_917_MHz,
        Japan_916_921_MHz_Without_LBT,
        Korea_910_914_MHz,
        Latin_America_902_928_MHz,
        Malaysia_919_923_MHz,
        New_Zealand_921p5_928_MHz,
        Peru_916_928_MHz,
        Philippines_918_920_MHz,
        Singapore_920_925_MHz,
        South_Africa_915_919_MHz,
        Taiwan_922_928_MHz,
        Thailand_920_925_MHz,
        Uruguay_916_928_MHz,
        Vietnam_918_923_MHz
    }

    public enum ENUM_ImpinjAntennaPolarizationType
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// The stand-in's message classes are all built in, so there is nothing to register.
    /// </summary>
    public static class Impinj_Installer
    {
        public static void Install()
        {
        }
    }

    public class MSG_IMPINJ_ENABLE_EXTENSIONS : Message
    {
    }

    public class MSG_IMPINJ_ENABLE_EXTENSIONS_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus { get; set; }
    }

    /// <summary>
    /// Peak RSSI in hundredths of a dBm.
    /// </summary>
    public class PARAM_ImpinjPeakRSSI : ICustom_Parameter
    {
        public short RSSI { get; set; }
    }

    public class PARAM_ImpinjSerializedTID : ICustom_Parameter
    {
        public UInt16Array TID { get; set; }
    }

    public class PARAM_ImpinjAntennaCapabilities : ICustom_Parameter
    {
        public PARAM_ImpinjAntennaPolarizationCapability[] ImpinjAntennaPolarizationCapability { get; set; }
    }

    public class PARAM_ImpinjAntennaPolarizationCapability
    {
        public ENUM_ImpinjAntennaPolarizationType Type { get; set; }
        public ushort AntennaIDOffset { get; set; }
    }

    /// <summary>
    /// Transmit frequencies in kHz.
    /// </summary>
    public class PARAM_ImpinjFrequencyCapabilities : ICustom_Parameter
    {
        public UInt32Array FrequencyList { get; set; }
    }

    public class PARAM_ImpinjSubRegulatoryRegion : ICustom_Parameter
    {
        public ENUM_ImpinjRegulatoryRegion RegulatoryRegion { get; set; }
    }
}
