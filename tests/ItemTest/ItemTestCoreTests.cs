using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Impinj.OctaneSdk;
using ItemTest;
using ItemTest.source.regulatory;
using ItemTest.source.viewmodel;
using Org.LLRP.LTK.LLRPV1.Impinj;
using Xunit;

namespace Tests.ItemTest
{
    public class ItemTestCoreTests
    {
        /// <summary>
        /// Runs the action with a fresh temporary folder as the working directory, since the
        /// program's files live in relative folders.
        /// </summary>
        private static void InTempDirectory(Action action)
        {
            string previous = Directory.GetCurrentDirectory();
            // The GUID in the folder name keeps each call apart from folders left by other calls
            // or runs.
            string temp = Path.Combine(Path.GetTempPath(), "itemtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                // The previous folder is saved before the switch so that the finally block can
                // always return to it, even when the action throws.
                Directory.SetCurrentDirectory(temp);
                action();
            }
            finally
            {
                // The working directory is restored before the delete, so the folder being removed
                // is no longer the current directory.
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void ReaderList_SavedAndParsedBack()
        {
            InTempDirectory(() =>
            {
                AllReaders saved = new AllReaders() { IsAllActive = true };
                // This reader sets every field the file stores, including the ETSI EN 302 208
                // region. The region is checked after parsing by its Name, "ETSI".
                saved.Add(new ReaderConfiguration() { Name = "reader-1:5084", Nickname = "Dock", NickNameOverridden = true, Profile = "Default", IsActive = true, ReaderModel = ReaderModel.XArray, Region = RegulatoryRegionFactory.get(ENUM_ImpinjRegulatoryRegion.ETSI_EN_302_208_v1_2_1) });
                // This reader sets only a name. It checks the defaults the parser gives to unset
                // fields: inactive, model Unknown, and the factory's shared REGION_UNKNOWN.
                saved.Add(new ReaderConfiguration() { Name = "reader-2" });

                // Nothing in this test creates app/. The parse that follows finds two readers only
                // if saving creates the file in that folder.
                ReaderSettingsXML.SaveSettingsFile(Path.Combine("app", "readers.xml"), saved);
                AllReaders parsed = new AllReaders();
                ReaderSettingsXML.ParseSettingsFile(Path.Combine("app", "readers.xml"), parsed);

                Assert.True(parsed.IsAllActive);
                Assert.Equal(2, parsed.Count);
                ReaderConfiguration first = parsed[0];
                // The expected and actual fields sit in two parallel arrays, so a failure shows
                // every field side by side.
                Assert.Equal(new object[] { "reader-1:5084", "Dock", true, "Default", true, ReaderModel.XArray, "ETSI" },
                    new object[] { first.Name, first.Nickname, first.NickNameOverridden, first.Profile, first.IsActive, first.ReaderModel, first.Region.Name });
                Assert.False(parsed[1].IsActive);
                Assert.Equal(ReaderModel.Unknown, parsed[1].ReaderModel);
                // The test uses Same rather than Equal because the unknown region must be the
                // factory's single instance.
                Assert.Same(RegulatoryRegionFactory.REGION_UNKNOWN, parsed[1].Region);

                // Reader Setup's OK saves over the file that the main window parsed at start.
                parsed[1].Nickname = "Gate";
                // Saving the parsed list writes both readers again. The reparse must keep the
                // first reader's "Dock" and pick up the second reader's new "Gate".
                ReaderSettingsXML.SaveSettingsFile(Path.Combine("app", "readers.xml"), parsed);
                AllReaders reparsed = new AllReaders();
                ReaderSettingsXML.ParseSettingsFile(Path.Combine("app", "readers.xml"), reparsed);
                Assert.Equal(new[] { "Dock", "Gate" }, reparsed.Select(reader => reader.Nickname));
            });
        }

        [Fact]
        public void CreateReader_WritesStockProfiles_ThatParseBack()
        {
            InTempDirectory(() =>
            {
                // The reader name contains a port. The path below shows that its folder under
                // profiles/ replaces the colon with '~'.
                Assert.True(FileSystem.CreateReader("xspan-1:5084", ReaderModel.XSpan));

                string folder = Path.Combine("profiles", "xspan-1~5084");
                // CreateReader is expected to write exactly three stock profile files into the new
                // folder.
                Assert.Equal(3, Directory.GetFiles(folder).Length);
                ProfileConfiguration defaultProfile = new ProfileConfiguration();
                ProfileSettingsXML.ParseSettingsXML(Path.Combine(folder, "Default.profile"), defaultProfile, ReaderModel.XSpan, RegulatoryRegionFactory.REGION_UNKNOWN, 81);
                // For an XSpan, the Default profile turns on only the first two of its eight
                // sectors.
                Assert.Equal(new[] { true, true, false, false, false, false, false, false }, defaultProfile.DirectionConfiguration.ActiveSectors);

                ProfileConfiguration drmProfile = new ProfileConfiguration();
                ProfileSettingsXML.ParseSettingsXML(Path.Combine(folder, "DRM Inventory.profile"), drmProfile, ReaderModel.XSpan, RegulatoryRegionFactory.REGION_UNKNOWN, 81);
                // The DRM Inventory profile must parse back with its recommended-profile marker
                // and its WAM mode and session values.
                Assert.Equal(ProfileConfiguration.RecommendedProfiles.DRMInventory, drmProfile.RecommendedProfile);
                Assert.Equal(1004u, drmProfile.WAMConfiguration.ModeIndex);
                Assert.Equal(2u, drmProfile.WAMConfiguration.Session);
            });
        }

        [Fact]
        public void ReaderConfiguration_ReadsCapabilitiesAndRegionFromTheReader()
        {
            // The Name is used as the host that the capability and configuration reads connect to.
            ReaderConfiguration config = new ReaderConfiguration() { Name = "127.0.0.1" };
            Assert.False(config.AreReaderCapabilitiesKnown());

            string message;
            // Each call returns success and gives a message through its out parameter. Passing
            // that message to Assert.True shows it whenever a call fails.
            Assert.True(config.SetReaderCapabilities(out message), message);
            Assert.True(config.SetLLRPReaderCapabilities(out message), message);
            Assert.True(config.SetReaderConfig(out message), message);

            Assert.Equal(ReaderModel.SpeedwayR420, config.ReaderModel);
            Assert.False(config.IsXArray() || config.IsXSpan());
            Assert.Equal(81u, config.MaxPowerIndex);
            // TransmitPowers is indexed by power index. At index 81, which is MaxPowerIndex, the
            // reader reports 30.0.
            Assert.Equal(30.0, config.TransmitPowers[81]);
            Assert.Equal("FCC", config.Region.Name);
            Assert.True(config.AreReaderCapabilitiesKnown());

            // A host in the reserved .invalid domain never resolves, so the capability read fails
            // and its message names the host.
            ReaderConfiguration missing = new ReaderConfiguration() { Name = "no-such-reader.invalid" };
            Assert.False(missing.SetReaderCapabilities(out message));
            Assert.Contains("no-such-reader.invalid", message);
        }

        [Fact]
        public void MarginTest_PowerListRunsUpToTheActiveReadersTopPower()
        {
            // This is the only reader in the list and it is active, so ActiveReaders holds just
            // this reader.
            ReaderConfiguration reader = new ReaderConfiguration() { Name = "localhost", IsActive = true };
            AllReaders allReaders = new AllReaders() { reader };
            InventoryRunConfigurationViewModel runConfiguration = new InventoryRunConfigurationViewModel() { RunScenario = EInventoryRunScenario.MarginTest };

            // Until the power table is read, the run configuration keeps no power list.
            runConfiguration.SetMaxPowerIndex(allReaders.ActiveReaders);
            Assert.Null(runConfiguration.PowerList);

            string message;
            Assert.True(reader.SetReaderCapabilities(out message), message);
            // Once the capabilities have been read, the same call builds the power list from the
            // active reader's power table.
            runConfiguration.SetMaxPowerIndex(allReaders.ActiveReaders);

            // The list must end at the power of the reader's highest index, and EndPower must take
            // that same value.
            double topPower = reader.TransmitPowers[(ushort)reader.MaxPowerIndex];
            Assert.Equal(topPower, runConfiguration.PowerList.Last());
            Assert.Equal(topPower, runConfiguration.EndPower);
            Assert.Equal(5u, runConfiguration.TotalRuns);
        }

        [Fact]
        public void AdvancedTxPower_CancelRestoresThePowersHeldAtBeginEdit()
        {
            // Applied edits survive a later open and cancel.
            AdvancedTxPowerConfigurationViewModel viewModel = new AdvancedTxPowerConfigurationViewModel();
            // Two antennas, "1,2", both start at 30.0. The assertion below shows antenna 2 still
            // at 30.0.
            viewModel.InitializeAntennaConfigurations("1,2", 2, 30.0, 30.0, "reader-1");
            viewModel.BeginEdit();
            viewModel.AntennaConfigurations[0].TxPower = 25.0;
            // EndEdit commits 25.0, so the next BeginEdit takes its snapshot with 25.0. The later
            // CancelEdit therefore returns antenna 1 to 25.0, not to the starting 30.0.
            viewModel.EndEdit();
            viewModel.BeginEdit();
            viewModel.AntennaConfigurations[0].TxPower = 20.0;
            viewModel.CancelEdit();
            Assert.Equal(new[] { 25.0, 30.0 }, viewModel.AntennaConfigurations.Select(ac => ac.TxPower));

            // A loaded list shorter than the maximum keeps its own antennas.
            viewModel.LoadAntennaConfigurations("3", 4, new List<IndividualAntennaConfiguration> { new IndividualAntennaConfiguration(1, false, 30.0, 22.0), new IndividualAntennaConfiguration(3, true, 30.0, 27.0) }, 30.0, "reader-1");
            // The loaded list holds only antennas 1 and 3. CancelEdit must restore those two
            // entries with their loaded powers, 22 and 27, and must not rebuild up to the maximum
            // of 4.
            viewModel.BeginEdit();
            viewModel.AntennaConfigurations[1].TxPower = 15.0;
            viewModel.CancelEdit();
            Assert.Equal(new[] { "1:22", "3:27" }, viewModel.AntennaConfigurations.Select(ac => ac.AntennaNumber + ":" + ac.TxPower));
            // Of the two loaded antennas, only antenna 3 was loaded as enabled, and it alone is
            // reported.
            Assert.Equal(new ushort[] { 3 }, viewModel.EnabledAntennas);
        }

        [Fact]
        public void GetValue_MissingOrUnparsableElement_GivesTheDefault()
        {
            // Count holds text that parses as neither uint nor int. Flag holds text that parses as
            // bool.
            XElement root = new XElement("Root", new XElement("Count", "twelve"), new XElement("Flag", "true"));

            // The overload without a parser gives null for a missing element when the type is
            // string.
            Assert.Null(XMLHandler.GetValue<string>(root.Element("Name")));
            // A missing element and unparsable text, on the next line, both fall back to the
            // default of 7 passed in.
            Assert.Equal(7u, XMLHandler.GetValue<uint>(root.Element("Missing"), uint.TryParse, 7u));
            Assert.Equal(7u, XMLHandler.GetValue<uint>(root.Element("Count"), uint.TryParse, 7u));
            // When no default is passed, unparsable text gives default(int), which is 0.
            Assert.Equal(0, XMLHandler.GetValue<int>(root.Element("Count"), int.TryParse));
            Assert.True(XMLHandler.GetValue<bool>(root.Element("Flag"), bool.TryParse));
        }

        [Fact]
        public void LogFileEngine_AppendsCaptureChunksOnlyOnceStarted()
        {
            InTempDirectory(() =>
            {
                LogFileEngine engine = new LogFileEngine("reader-1:5084", "capture", FileSystem.RDD_DOT_FILE_EXTENSION);
                // A write before Start is dropped, and the capture folder is not even created.
                engine.WriteToLog(new byte[] { 9 }, 1);
                Assert.False(Directory.Exists(FileSystem.RDD_FILE_LOCATION));

                engine.Start(0);
                // The count argument limits what is written, so only the first 3 of the 4 bytes go
                // in. After the next write the file holds 1, 2, 3, 5.
                engine.WriteToLog(new byte[] { 1, 2, 3, 4 }, 3);
                engine.WriteToLog(new byte[] { 5 }, 1);

                // Exactly one file is expected. Its name begins with the reader name, colon
                // replaced by '~', then the label, and it ends with the .rdd extension.
                string file = Directory.GetFiles(FileSystem.RDD_FILE_LOCATION).Single();
                Assert.StartsWith("reader-1~5084_capture_", Path.GetFileName(file));
                Assert.EndsWith(".rdd", file);
                Assert.Equal(new byte[] { 1, 2, 3, 5 }, File.ReadAllBytes(file));
            });
        }

        [Fact]
        public void DirectionSquare_CountdownsRaiseWithTheSquare_ExitReplacesEntry_DisabledStaysSilent()
        {
            // The squares raise their events from their own countdowns, so a concurrent queue
            // collects what the handlers add.
            ConcurrentQueue<string> raised = new ConcurrentQueue<string>();
            DirectionSquareInfo[] squares = { new DirectionSquareInfo(1, 1) { Epc = "A" }, new DirectionSquareInfo(1, 1) { Epc = "B" }, new DirectionSquareInfo(1, 1) { Epc = "C" } };
            foreach (DirectionSquareInfo square in squares)
            {
                square.EntryIntervalElapsed += (sender, e) => raised.Enqueue(((TagSquareInfo)sender).Epc + " entry");
                square.ExitIntervalElapsed += (sender, e) => raised.Enqueue(((TagSquareInfo)sender).Epc + " exit");
                square.StartEntryCountdown();
            }
            // B's exit countdown replaces its entry countdown, so B must raise only "B exit".
            squares[1].StartExitCountdown();
            // C is disabled after its countdown starts and must raise nothing.
            squares[2].CurrentState = DirectionSquareInfo.State.Disabled;

            Thread.Sleep(2500);
            // The entries are sorted before comparing because the countdowns may finish in any
            // order.
            Assert.Equal(new[] { "A entry", "B exit" }, raised.OrderBy(r => r));
        }
    }
}
