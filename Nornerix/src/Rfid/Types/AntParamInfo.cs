namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Used flag, dwell time and power (whole units) of each reader antenna, in antenna order: the
    /// same four entries, wire layout and text as the RFID configuration.
    /// </summary>
    public class AntParamInfo : RfidConfigInfo
    {
        public AntParamInfo(bool[] used, int[] dwellTimes, int[] powers)
            : base(used, dwellTimes, powers)
        {
        }
    }
}
