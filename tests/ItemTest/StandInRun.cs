using System;
using System.IO;
using System.Threading;
using ItemTest;

namespace Tests.ItemTest
{
    /// <summary>
    /// Runs a test in a temporary working directory (the program writes log/ relative to it) with
    /// a tag file for the reader SDK stand-in, and its GPI file gpi.txt (none: every input low).
    /// </summary>
    public class StandInRun : IDisposable
    {
        public const string EPC_1 = "E2801105200074A2B8C30001";
        public const string EPC_2 = "E2801105200074A2B8C30002";

        private readonly string oldDirectory = Directory.GetCurrentDirectory();
        private readonly string workDirectory = Path.Combine(Path.GetTempPath(), "itemtest-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Line format: EPC,antenna,RSSI dBm,TID,sector,x cm,y cm.
        /// </summary>
        public StandInRun()
        {
            Directory.CreateDirectory(workDirectory);
            Directory.SetCurrentDirectory(workDirectory);
            File.WriteAllLines("tags.txt", new[]
            {
                EPC_1 + ",1,-50,E28011052000,2,150,-80",
                EPC_2 + ",1,-60,E28011052000,3,40,20",
            });
            Environment.SetEnvironmentVariable("READER_STANDIN_TAGS", Path.Combine(workDirectory, "tags.txt"));
            Environment.SetEnvironmentVariable("READER_STANDIN_CYCLE_MS", "50");
            Environment.SetEnvironmentVariable("READER_STANDIN_GPI", Path.Combine(workDirectory, "gpi.txt"));
        }

        public static ReaderConfiguration NewReader(string name)
        {
            return new ReaderConfiguration() { Name = name, Nickname = name, IsActive = true };
        }

        /// <summary>
        /// Polls until the condition holds or five seconds pass.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("READER_STANDIN_TAGS", null);
            Environment.SetEnvironmentVariable("READER_STANDIN_CYCLE_MS", null);
            Environment.SetEnvironmentVariable("READER_STANDIN_GPI", null);
            Directory.SetCurrentDirectory(oldDirectory);
            try
            {
                Directory.Delete(workDirectory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
