/*
 * Tests the location run, the tag-file handling and the keep-out areas of the location view. One
 * test checks that reports from two readers combine into one weighted position that also reaches
 * the location log. Another checks that a tag removed from tags.txt ends with an Exit line in the
 * run's log. Two more check that a reader that cannot connect is reported while the others are
 * left disconnected, and that a keep-out file parses into regions.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Impinj.Location.Algorithms;
using ItemTest;
using Xunit;

namespace Tests.ItemTest
{
    /// <summary>
    /// The location run and the keep-out areas of the location view.
    /// </summary>
    public class LocationTests : StandInRun
    {
        [Fact]
        public void LocationRunTurnsTwoReadersReportsIntoOneWeightedPosition()
        {
            // With the profile's default compute window and update interval, one report weighs
            // its read count over 1 + 10 / 5 cycles.
            double cycles = 1 + LocationConfiguration.COMPUTE_WINDOW_DEFAULT / LocationConfiguration.UPDATE_INTERVAL_DEFAULT;
            TagLocationSDK location = new TagLocationSDK();
            ConcurrentDictionary<string, CalculatedPosition> joined = new ConcurrentDictionary<string, CalculatedPosition>();
            location.TagLocated += (reader, report, position) =>
            {
                // A position that weighs more than its own report takes in the other reader's.
                if (report.Epc == EPC_1 && position != null && position.Confidence > report.ReadCount / cycles + 1e-6)
                {
                    // The dictionary is keyed by reader address, so a joined position seen through
                    // either reader is enough to end the wait.
                    joined[reader.Address] = position;
                }
            };

            // Both readers take part in one run whose output carries the "location" name.
            Assert.True(location.StartTagLocation(new[] { NewReader("localhost"), NewReader("127.0.0.1") }, "location", false));
            Assert.True(StandInRun.WaitFor(() => joined.Count > 0));
            location.StopLocation();

            CalculatedPosition both = joined.Values.First();
            // The joined position must be (150, -80) to three decimals. The log line checked below
            // holds the same figures.
            Assert.Equal(150, both.Position.X, 3);
            Assert.Equal(-80, both.Position.Y, 3);
            // Exactly one location_*.csv file is expected under log/.
            string log = File.ReadAllText(Directory.GetFiles("log", "location_*.csv").Single());
            Assert.Contains(EPC_1 + ",150,-80", log);
        }

        [Fact]
        public void TagTakenOutOfTheTagFileEndsWithAnExitInTheRunsLog()
        {
            TagLocationSDK location = new TagLocationSDK();
            ConcurrentQueue<string> reports = new ConcurrentQueue<string>();
            location.TagLocated += (reader, report, position) => reports.Enqueue(report.Epc + "," + report.ReadCount);

            Assert.True(location.StartTagLocation(new[] { NewReader("localhost") }, "location", false));
            // A report of EPC_2 with read count 1 shows that the first file is being read.
            Assert.True(StandInRun.WaitFor(() => reports.Contains(EPC_2 + ",1")));
            // The new file is swapped in whole, so the reader never reads it half written.
            File.WriteAllLines("tags.new", new[] { EPC_1 + ",1,-50,E28011052000,2,150,-80" });
            // The new file gets a write time one minute ahead, so it is later than the time of the
            // file it replaces.
            File.SetLastWriteTimeUtc("tags.new", System.DateTime.UtcNow.AddMinutes(1));
            File.Replace("tags.new", "tags.txt", null);
            // After the swap, EPC_2 is no longer in the file, and its report with read count 0
            // marks it as gone.
            Assert.True(StandInRun.WaitFor(() => reports.Contains(EPC_2 + ",0")));
            location.StopLocation();

            string log = File.ReadAllText(Directory.GetFiles("log", "location_*.csv").Single());
            // The exit line carries EPC_2 with 40, 20 and 0 reads from localhost. EPC_1 stays in
            // the new file and gets no exit line.
            Assert.Contains("Exit," + EPC_2 + ",40,20,0,localhost", log);
            Assert.DoesNotContain("Exit," + EPC_1, log);
        }

        [Fact]
        public void LocationRunThatCannotConnectAReaderReportsItAndStopsTheOthers()
        {
            TagLocationSDK location = new TagLocationSDK();
            List<string> failedHosts = new List<string>();
            location.ReaderErrorEvent += (sender, e) => failedHosts.Add(e.Hostname);

            // A blank host cannot connect, so StartTagLocation must return false even though
            // localhost could.
            Assert.False(location.StartTagLocation(new[] { NewReader("localhost"), NewReader(" ") }, string.Empty, false));

            // Only the blank host raises ReaderErrorEvent.
            Assert.Equal(new[] { " " }, failedHosts);
            // After the failed start, the reader the factory gives for localhost must not be
            // connected.
            Assert.False(ConcreteImpinjFactory.Instance.CreateImpinjReader("localhost", "localhost").IsConnected);
        }

        [Fact]
        public void KeepOutFileIsParsedIntoRegions()
        {
            // The comment line and the blank line must be skipped. The second rectangle lists its
            // larger corner first.
            File.WriteAllLines("keepout.txt", new[] { "// shelves", "0,0,100,50", "", "-10,-10,-30,-20" });

            Assert.True(KeepOutAreas.IsValidKeepOutAreaFile("keepout.txt"));
            List<GraphicsRegion> regions = KeepOutAreas.LoadKeepOutAreas("keepout.txt");

            Assert.Equal(2, regions.Count);
            Assert.True(regions[0].IsWithinRegion(new Point(50, 25)));
            Assert.True(regions[1].IsWithinRegion(new Point(-20, -15)));
            // The point (50, 60) must fall outside both regions.
            Assert.DoesNotContain(regions, region => region.IsWithinRegion(new Point(50, 60)));
        }
    }
}
