/*
 * Abstract reader base class that only forwards its tag, and optionally a name, to Device's
 * constructors.
 */
using Nornerix.Devices;


namespace Nornerix.Rfid.Devices
{
    public abstract class ReaderDevice : Device
    {
        public ReaderDevice(string tag) : base(tag) { }
        public ReaderDevice(string tag, string name) : base(tag, name) { }
    }
}
