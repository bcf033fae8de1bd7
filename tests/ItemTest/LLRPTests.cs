/*
 * Tests LLRPReaderAccess reading over LLRP from the readers at localhost and 127.0.0.1. One test
 * checks that a second reading, after a settings load and a Stop, reports no read twice. Another
 * checks that when two readers share one merged log, the one still reading keeps writing to it
 * after the other stops. The last checks that the unique-tag log is created by opening and closing
 * the logs alone.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ItemTest;
using Xunit;

namespace Tests.ItemTest
{
    /// <summary>
    /// Reading over LLRP from the simulated reader, with its shared log files.
    /// </summary>
    public class LLRPTests : StandInRun
    {
        private static LLRPReaderAccess NewAccess(string address)
        {
            // Each access gets minimal configuration and ROSpec XML as inline strings rather than
            // files.
            return new LLRPReaderAccess(address) { config_file_contents = "<SET_READER_CONFIG/>", rospec_file_contents = "<ADD_ROSPEC/>", test_timeout = -1 };
        }

        [Fact]
        public void ReadingAgainAfterASettingsLoadAndAStopReportsEachReadOnce()
        {
            LLRPReaderAccess access = NewAccess("localhost");
            ConcurrentQueue<string> reads = new ConcurrentQueue<string>();
            // Each read becomes "EPC,timestamp", so a report delivered twice shows up as a
            // duplicate string.
            access.DataReport += (sender, report) => reads.Enqueue(report.EPC + "," + report.Timestamp);
            Assert.True(access.LoadReaderCapabilitiesSettings(), access.GetErrorMessages());

            for (int run = 0; run < 2; run++)
            {
                // Each run gets a fresh queue. The handler reads the captured variable, so later
                // reads go into the new queue.
                reads = new ConcurrentQueue<string>();
                Task reading = Task.Run(() => access.StartReading());
                // At least four reads must arrive before each Stop. Stop must then end
                // StartReading within 5 seconds.
                Assert.True(WaitFor(() => reads.Count >= 4));
                access.Stop();
                Assert.True(reading.Wait(5000));
                // The count of distinct strings must equal the total count, so no read repeats
                // within a run.
                Assert.Equal(reads.Count, reads.Distinct().Count());
            }
        }

        [Fact]
        public void ReaderThatStopsLeavesTheSharedLogToTheOneStillReading()
        {
            // The first reader only logs; the second is also watched.
            LLRPReaderAccess first = NewAccess("localhost");
            LLRPReaderAccess second = NewAccess("127.0.0.1");
            // Both readers name the same merged log file.
            first.merge_name = second.merge_name = "merged.csv";
            int reads = 0;
            second.DataReport += (sender, report) => System.Threading.Interlocked.Increment(ref reads);
            Task firstReading = Task.Run(() => first.StartReading());
            Task secondReading = Task.Run(() => second.StartReading());
            // Waits until the watched reader has read and the shared file exists under log/.
            Assert.True(WaitFor(() => reads > 0 && File.Exists(Path.Combine("log", "merged.csv"))));

            first.Stop();
            Assert.True(firstReading.Wait(5000));
            // Snapshot of the reads at the moment the first reader stops. The second reader must
            // read more than four tags beyond it.
            int readsThen = reads;
            Assert.True(WaitFor(() => reads > readsThen + 4));
            second.Stop();
            Assert.True(secondReading.Wait(5000));

            string[] log = File.ReadAllLines(Path.Combine("log", "merged.csv"));
            Assert.Contains(log, line => line.EndsWith(",localhost"));
            // The second reader's later reads must still reach the shared file: its lines must
            // outnumber the snapshot plus four.
            Assert.True(log.Count(line => line.EndsWith(",127.0.0.1")) > readsThen + 4);
        }

        [Fact]
        public void UniqueTagLogAloneOpensInAFreshFolder()
        {
            LLRPReaderAccess access = NewAccess("localhost");
            access.unique_tag_log_filename = "unique.csv";

            // Opening and then closing the logs, with no reading in between, must be enough to
            // create log/unique.csv.
            access.IO_Init();
            access.CleanUp();

            Assert.True(File.Exists(Path.Combine("log", "unique.csv")));
        }
    }
}
