/*
 * Tests that GetReaderIndex counts only active readers. "second" comes after an inactive reader
 * yet gets index 1, while an inactive or unknown name gets -1.
 */
using ItemTest;
using Xunit;

namespace Tests.ItemTest
{
    public class ReaderUtilitiesTests
    {
        [Fact]
        public void ReaderIndexIsThePositionAmongTheActiveReadersOrMinusOne()
        {
            AllReaders allReaders = new AllReaders();
            allReaders.Add(StandInRun.NewReader("first"));
            // A reader built without IsActive is inactive and is left out of the count.
            allReaders.Add(new ReaderConfiguration() { Name = "inactive" });
            allReaders.Add(StandInRun.NewReader("second"));

            Assert.Equal(1, ReaderUtilities.GetReaderIndex(allReaders, "second"));
            Assert.Equal(-1, ReaderUtilities.GetReaderIndex(allReaders, "inactive"));
            Assert.Equal(-1, ReaderUtilities.GetReaderIndex(allReaders, "other"));
        }
    }
}
