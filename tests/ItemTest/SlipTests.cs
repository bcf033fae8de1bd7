/*
 * Checks four separate behaviours of the item test program: cloning a profile configuration,
 * loading transmit frequencies from reader capabilities, ending the unique-tag log on close, and
 * the maximum antenna count for two reader models. Each test stands alone. The log test switches
 * the process working directory to a fresh temporary folder and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Impinj.OctaneSdk;
using ItemTest;
using Xunit;

namespace Tests.ItemTest
{
    public class SlipTests
    {
        [Fact]
        public void Clones_KeepReducedPowerFrequenciesAndRecommendedProfile()
        {
            var profile = new ProfileConfiguration(ProfileConfiguration.RecommendedProfiles.DRMInventory);
            // Selecting one reduced-power frequency makes the clone check meaningful, since a
            // default list would match even if the change were lost.
            profile.WAMConfiguration.ReducedPowerFrequencies[3].IsSelected = true;

            var clone = (ProfileConfiguration)profile.Clone();

            Assert.Equal(ProfileConfiguration.RecommendedProfiles.DRMInventory, clone.RecommendedProfile);
            Assert.True(clone.WAMConfiguration.ReducedPowerFrequencies[3].IsSelected);
        }

        [Fact]
        public void LoadReaderCapabilitiesSettings_ReadsFrequenciesListedAfterAntennaCapabilities()
        {
            var access = new LLRPReaderAccess("localhost");

            // Passing GetErrorMessages as the assertion message makes a failed load report its
            // reasons instead of a bare false.
            Assert.True(access.LoadReaderCapabilitiesSettings(), access.GetErrorMessages());
            Assert.NotEmpty(access.TxFrequencies);
        }

        [Fact]
        public void LogFile_CloseEndsTheUniqueTagLog()
        {
            string previous = Directory.GetCurrentDirectory();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The search below resolves FileSystem.LOG_FILE_LOCATION against the working
            // directory, so a fresh folder keeps files from other runs out of it.
            Directory.SetCurrentDirectory(folder);
            try
            {
                var log = new LogFile();
                log.StartLogFile("first", new Dictionary<string, IReaderModeConfiguration>(), true);
                log.TryAddUniqueEPC("A");
                log.Close();
                // The second log starts with false as its last argument, and its EPC "B" must not
                // reach the first run's unique-tag log.
                log.StartLogFile("second", new Dictionary<string, IReaderModeConfiguration>(), false);
                log.TryAddUniqueEPC("B");
                log.Close();

                // Indexing [0] throws if no unique-tag log for "first" was written, which fails
                // the test as well.
                string uniqueLog = Directory.GetFiles(FileSystem.LOG_FILE_LOCATION, "first_unique_tag_log_*")[0];
                // Exactly one line "A" shows that Close ended the first unique log, so "B" went
                // elsewhere.
                Assert.Equal(new[] { "A" }, File.ReadAllLines(uniqueLog));
            }
            finally
            {
                // Switching back first means the temporary folder is no longer the working
                // directory when it is deleted.
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GetMaxAntenna_CountsXPortalAndXArrayWMAntennas()
        {
            Assert.Equal(4u, ReaderUtilities.GetMaxAntenna(ReaderModel.XPortal));
            Assert.Equal(52u, ReaderUtilities.GetMaxAntenna(ReaderModel.XArrayWM));
        }
    }
}
