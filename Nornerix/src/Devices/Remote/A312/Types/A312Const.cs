/*
 * Holds shared numeric and string constants for the A312 reader code, along with the MacReg
 * register addresses.
 */
namespace Nornerix.Devices.Remote.A312.Types
{
    /// <summary>
    /// The values are compile-time constants, so the compiler copies them into each place that uses
    /// them.
    /// </summary>
    internal static class A312Const
    {
        public const int MAX_ANT_COUNT = 4;                 // Max antenna counts
        public const int MAX_PASSWORD_LEN = 4;
        public const int DEFAULT_BUFFER_SIZE = 1024;
        public const byte HEADER_A = 0x43;
        public const byte HEADER_B = 0x4D;
        public const int MIN_PACKET_LEN = 7;
        public const int PACKET_HEADER_LENGTH = 6;

        public const int WORD_LEN = 2;
        public const int RESULT_LEN = 1;
        public const int RESULT_STATUS_LEN = 4;

        /// <summary>
        /// The OEM configuration addresses are uint, while the MacReg values below are int-backed
        /// enum members.
        /// </summary>
        public const uint OEMCFGADDR_DEFAULT_LINK_PROFILE = 0x8C;
        public const uint OEMCFGADDR_REGULATORY_REGION = 0x9D;      // [3:0] - Regulatory Region 0h - unconstrained, 1h - ETSI, 2h - FCC
        public const uint OEMCFGADDR_HW_OPTIONS0 = 0x9F;
        public const uint OEMCFGADDR_FREQCFG_CHAN_INFO = 0xBC;
        public const uint OEMCFGADDR_FREQCFG_PLLDIVMULT = 0xBD;
        public const uint OEMCFGADDR_FREQCFG_PLLDACCTL = 0xBE;
        public const uint OEMCFGADDR_RFCAL_REVPWR_A1 = 0x3C7;
        public const uint OEMCFGADDR_RFCAL_REVPWR_A0 = 0x3C8;
        public const uint OEMCFGADDR_CUSTOM_GLOBALBAND = 0x500;

        public const string GLOBALBAND_KOREA = "Korea";
        public const string GLOBALBAND_CHINA = "China";
        public const string GLOBALBAND_USA = "USA";
        public const string GLOBALBAND_EUROPE = "Europe";
        public const string GLOBALBAND_JAPAN = "Japan";

        public const int DEFAULT_TX_ON_TIME = 50;
        public const int DEFAULT_TX_OFF_TIME = 150;

        public const int MAX_CHANNEL_NUM = 50;
    }

    /// <summary>
    /// Public, unlike A312Const. HST_TAGMSK_0_3 through HST_TAGMSK_28_31 are eight consecutive
    /// addresses, 0x805 to 0x80C, right after HST_TAGMSK_LEN.
    /// </summary>
    public enum MacReg
    {
        /// <summary>
        /// The HST_RFTC_FRQCH group sits at 0xC01 to 0xC03, apart from the HST_TAGMSK group, which
        /// starts at 0x800.
        /// </summary>
        HST_RFTC_FRQCH_SEL = 0xC01,
        HST_RFTC_FRQCH_CFG = 0xC02,
        HST_RFTC_FRQCH_DESC_PLLDIVMULT = 0xC03,
        HST_TAGMSK_DESC_SEL = 0x800,
        HST_TAGMSK_DESC_CFG = 0x801,
        HST_TAGMSK_BANK = 0x802,
        HST_TAGMSK_PTR = 0x803,
        HST_TAGMSK_LEN = 0x804,
        HST_TAGMSK_0_3 = 0x805,
        HST_TAGMSK_4_7 = 0x806,
        HST_TAGMSK_8_11 = 0x807,
        HST_TAGMSK_12_15 = 0x808,
        HST_TAGMSK_16_19 = 0x809,
        HST_TAGMSK_20_23 = 0x80A,
        HST_TAGMSK_24_27 = 0x80B,
        HST_TAGMSK_28_31 = 0x80C,
    }
}
