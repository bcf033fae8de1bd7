/*
 * Public command choices numbered implicitly from 0, Discovery through UpdateFirmware.
 */
namespace Nornerix.Devices.Remote.Config.Types
{
    public enum CommandType
    {
        Discovery,
        GetConfig,
        SetConfig,

        Reset,
        UpdateFirmware
    }
}
