/*
 * Byte flag that tells requests (1) from responses (0).
 */
namespace Nornerix.Devices.Remote.Config.Protocol.Packets
{
    internal enum ACMFlags : byte
    {
        Response = 0x00,
        Request = 0x01
    }
}
