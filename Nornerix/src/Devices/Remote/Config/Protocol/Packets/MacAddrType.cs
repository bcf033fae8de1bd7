/*
 * Ushort address kinds; Broadcast is 0x0100, while Device and Host fit in one byte.
 */
namespace Nornerix.Devices.Remote.Config.Protocol.Packets
{
    internal enum MacAddrType : ushort
    {
        Unknown = 0,
        Broadcast = 0x0100,
        Device = 0x01,
        Host = 0x02,
    }
}
