/*
 * Public two-value choice between starting and stopping an action.
 */
namespace Nornerix.Devices.Remote.Config.Types
{
    public enum ActionType
    {
        Start,
        Stop
    }
}
