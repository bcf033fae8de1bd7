/*
 * A Device subclass that adds no members; both constructors only pass the tag, and optionally a
 * name, to the base.
 */
namespace Nornerix.Devices.Remote
{
    public class RemoteDevice : Device
    {
        public RemoteDevice(string tag)
            : base(tag)
        {
        }

        public RemoteDevice(string tag, string name)
            : base(tag, name)
        {
        }
    }
}
