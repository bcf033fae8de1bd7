/*
 * Short-backed configuration commands; the numbering jumps from Restart at 4 to Update at 9.
 */
namespace Nornerix.Devices.Remote.Config.Protocol.Packets
{
    internal enum ACMCommand : short
    {
        Unknown = 0,

        Discovery = 1,
        GetConfig = 2,
        SetConfig = 3,
        Restart = 4,
        Update = 9,
    }
}
