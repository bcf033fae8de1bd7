/*
 * Lists the one-byte command codes of the A312 protocol as an enum, grouped by function, with
 * codes that are not contiguous.
 */
namespace Nornerix.Devices.Remote.A312.Protocol.Types
{
    /// <summary>
    /// Byte-backed, so casting a member to byte gives its code without any lookup table.
    /// </summary>
    internal enum A312Command : byte
    {
        /// <summary>
        /// Zero, so an uninitialised or default A312Command reads as CMD_UNKNOWN.
        /// </summary>
        CMD_UNKNOWN = 0x00,

        CMD_TCP_LINK = 0x10,
        CMD_PC_BLOCK_WRITE = 0x1E,
        CMD_PC_BLOCK_ERASE = 0x1F,

        CMD_PC_INVENTORY_ONCE = 0x25,
        CMD_PC_READ_TAG = 0x26,
        CMD_PC_WRITE_TAG = 0x27,

        CMD_PC_CMD_STATE = 0x28,
        CMD_PC_CMD_ANT_REV = 0x29,

        CMD_PC_START_INVENTORY = 0x2A,
        CMD_PC_STOP_INVENTORY = 0x2B,

        CMD_PC_LOCK_TAG = 0x2D,
        CMD_PC_KILL_TAG = 0x2E,

        CMD_PC_GET_INV_STATS = 0x2F,

        CMD_PC_GET_VERSION = 0x31,
        CMD_PC_GET_ANT_PARAM = 0x32,
        CMD_PC_SET_ANT_PARAM = 0x33,

        CMD_PC_GET_DI = 0x38,
        CMD_PC_SET_DO = 0x39,

        UHF_GET_CONFIGURE = 0x3F,
        UHF_SET_CONFIGURE = 0x40,
        UHF_SET_Q_VALUE = 0x41,
        UHF_GET_Q_VALUE = 0x42,
        UHF_SET_QUERY_CFG = 0x43,
        UHF_GET_QUERY_CFG = 0x44,
        UHF_SET_INV_CFG = 0x47,
        UHF_GET_INV_CFG = 0x48,
        UHF_SET_TX_ON_OFF_TIME = 0x49,
        UHF_GET_TX_ON_OFF_TIME = 0x4A,
        UHF_SET_ADJ_CW = 0x4B,
        UHF_GET_ADJ_CW = 0x4C,

        CMD_PC_READ_MAC = 0xF2,
        CMD_PC_WRITE_MAC = 0xF3,

        CMD_PC_READ_OEM = 0xF4,
        CMD_PC_WRITE_OEM_RESET = 0xF5,

        CMD_PC_SET_PROFILE = 0xF6,
        CMD_PC_GET_PROFILE = 0xF7,

        CMD_PC_WRITE_OEM = 0xF9,
        CMD_UHF_RESET = 0xFA,

        CMD_READER_RESET = 0xFB,

        /// <summary>
        /// These groups come after 0xFB in the source but have lower codes. The enum keeps no
        /// numeric order, so do not rely on declaration order.
        /// </summary>
        CMD_PC_SELECT_INFO = 0x60,
        CMD_PC_CANCEL_SELECT = 0x61,
        CMD_PC_START_SELECT_AUTO_READ = 0x63,
        CMD_PC_STOP_SELECT_AUTO_READ = 0x64,

        CMD_PC_CW_ON_OFF = 0x50,
        CMD_PC_HOPPING_ON_OFF_CHANNEL = 0x51,
        CMD_PC_SET_SINGLE_CHANNEL_NUMBER = 0x52,
        CMD_PC_SET_TEST_ANT_POWER = 0x53,

        CMD_PC_GET_DEVICE_NAME = 0x70,
        CMD_PC_SET_DEVICE_NAME = 0x71,

        CMD_PC_RESPONE_DEVICE_INF = 0x77,

        CMD_GET_BOX_INPUT_STATUS = 0x81,
        CMD_SET_BOX_OUTPUT_STATUS = 0x82,
    }
}
