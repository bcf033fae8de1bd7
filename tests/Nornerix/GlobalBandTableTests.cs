/*
 * Checks that a GlobalBandTable saved to a temporary XML file and reloaded through XmlConfig.Load
 * holds the same bands as a fresh table.
 */
using System.IO;
using Nornerix.Rfid.Types;
using Nornerix.Util;
using Xunit;

namespace Tests.Nornerix
{
    public class GlobalBandTableTests
    {
        [Fact]
        public void SaveAndLoad_KeepTheBands_WhichEqualTheStaticBandsByCode()
        {
            string file = Path.GetTempFileName();
            try
            {
                new GlobalBandTable().Save(file);
                GlobalBandTable loaded = XmlConfig.Load(file, typeof(GlobalBandTable)) as GlobalBandTable;

                Assert.Equal(new GlobalBandTable().GlobalBands, loaded.GlobalBands);
                // The name is asserted separately because the test expects == on GlobalBand to
                // match by code alone.
                Assert.Contains(loaded.GlobalBands, band => band == GlobalBand.ETSI && band.Name == "Europe");
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
