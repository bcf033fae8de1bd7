using Nornerix.Devices.Remote.A312.Types;
using Nornerix.Util;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// The bands a reader can be set to, kept in GlobalBand.config. The default table holds the
    /// named regions with codes 1 to 5 in A312Const order: Korea, China, USA, Europe, Japan.
    /// </summary>
    public class GlobalBandTable : XmlConfig
    {
        public GlobalBandTable()
        {
            this.GlobalBands = new GlobalBand[] { GlobalBand.Korea, new GlobalBand(2, A312Const.GLOBALBAND_CHINA), GlobalBand.FCC, GlobalBand.ETSI, GlobalBand.Japan };
        }

        public GlobalBandTable(GlobalBand[] bands)
        {
            this.GlobalBands = bands;
        }

        public GlobalBand[] GlobalBands { get; set; }
    }
}
