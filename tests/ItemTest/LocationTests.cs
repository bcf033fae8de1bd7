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
            TagLocationSDK location = new TagLocationSDK();
            ConcurrentDictionary<string, CalculatedPosition> byReader = new ConcurrentDictionary<string, CalculatedPosition>();
            CalculatedPosition first = null;
            location.TagLocated += (reader, report, position) =>
            {
                if (report.Epc == EPC_1 && position != null)
                {
                    if (first == null)
                    {
                        first = position;
                    }
                    byReader[reader.Address] = position;
                }
            };

            Assert.True(location.StartTagLocation(new[] { NewReader("localhost"), NewReader("127.0.0.1") }, "location", false));
            Assert.True(WaitFor(() => byReader.Count == 2));
            location.StopLocation();

            // Both readers see the tag where the file puts it; the position that takes in both
            // reports weighs more than the first reader's alone.
            CalculatedPosition both = byReader.Values.OrderByDescending(p => p.Confidence).First();
            Assert.Equal(150, both.Position.X, 3);
            Assert.Equal(-80, both.Position.Y, 3);
            Assert.True(both.Confidence > first.Confidence);
            string log = File.ReadAllText(Directory.GetFiles("log", "location_*.csv").Single());
            Assert.Contains(EPC_1 + ",150,-80", log);
        }

        [Fact]
        public void KeepOutFileIsParsedIntoRegions()
        {
            File.WriteAllLines("keepout.txt", new[] { "// shelves", "0,0,100,50", "", "-10,-10,-30,-20" });

            Assert.True(KeepOutAreas.IsValidKeepOutAreaFile("keepout.txt"));
            List<GraphicsRegion> regions = TagLocationSDK.LoadKeepOutAreas("keepout.txt");

            Assert.Equal(2, regions.Count);
            Assert.True(regions[0].IsWithinRegion(new Point(50, 25)));
            Assert.True(regions[1].IsWithinRegion(new Point(-20, -15)));
            Assert.DoesNotContain(regions, region => region.IsWithinRegion(new Point(50, 60)));
        }
    }
}
