using System;

namespace Nornerix.Devices.Remote.Config.Protocol.Packets
{
    /// <summary>
    /// Each value is the one-byte tag of a configuration parameter. The gaps between numbers are
    /// part of the numbering, so existing values must not be renumbered.
    /// </summary>
    internal enum ACMParam : byte
    {
        Unknown = 0,

        // Network
        Name = 2,                   // Read_Only, 0 ~ (Max 31) - Default = PMR_XXXXXXXXXXXX
        Version = 3,                // Read_Only, H/W Version, BCD (High Byte : Major, Low Byte : Minor)
        DhcpMode = 4,               // 0 : static, 1 : enable DHCP mode
        IpAddress = 5,              // IP Address, 4 bytes
        SubnetMask = 6,             // Subnet Mask, 4 bytes
        Gateway = 7,                // Gateway Address, 4 bytes

        // Network (TCP_Cli or TCP_Svr only)
        IpPort = 65,                // 1 ~ Max 65535
        Delimiter = 66,             // Delimiter Character, 0(NULL) ~ 255 (0xFF), default = 0x0D 

        // Serial
        Baudrate = 67,
        Parity = 68,
        DataBit = 69,
        StopBit = 70,

        ServerIpAddress = 72,       // IP Address, 4 bytes
        ServerIpPort = 73,          // 1 ~ Max 65535

        // Other
        NetMode = 80,               // Map to ConfigData
        ProductCode = 81,
    }
}
