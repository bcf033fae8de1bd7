/*
 * Writes timestamped CSV logs under FileSystem.LOG_FILE_LOCATION, with an optional second file
 * that records each EPC once per run. StartLogFile must run first: it sets IsActive, opens the
 * writers and writes the header lines. After that, WriteLine and TryAddUniqueEPC append and flush
 * under separate locks until Close ends the run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Diagnostics.Eventing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Shapes;

using Impinj.OctaneSdk;

namespace ItemTest
{
    public class LogFile
    {
        /// <summary>
        /// Gates every write; it stays false until StartLogFile runs and becomes false again after
        /// a Close that finds the main writer open.
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Holds the EPCs already written to the unique-tag file during the current run and is
        /// cleared on each StartLogFile.
        /// </summary>
        public List<string> UniqueEPCs { get; set; }
        private StreamWriter LogFileStreamWriter;
        private object loglock = new object();

        private StreamWriter UniqueTagLogFileStreamWriter;
        private object uniquelock = new object();

        public LogFile()
        {
            IsActive = false;
            UniqueEPCs = new List<string>();
        }

        /// <summary>
        /// Header lines begin with "//": first the current time, then one line per reader holding
        /// its configuration list followed by "ReaderName=" and the dictionary key.
        /// </summary>
        public void StartLogFile(string logFilenameWithoutExtension, Dictionary<string, IReaderModeConfiguration> readerModeConfigurations, bool uniqueTagLogEnabled, double? marginTestCurrentPower = null)
        {
            IsActive = true;

            UniqueEPCs.Clear();

            System.IO.Directory.CreateDirectory(FileSystem.LOG_FILE_LOCATION);

            string logFilename = string.Format("{0}_{1}.csv", logFilenameWithoutExtension, FileSystem.GetTimestamp());
            LogFileStreamWriter = new StreamWriter(System.IO.Path.Combine(FileSystem.LOG_FILE_LOCATION, logFilename));

            // Start Unique Tag Log file writer
            UniqueTagLogFileStreamWriter?.Close();
            // If uniqueTagLogEnabled is false, the field keeps the writer just closed, and
            // TryAddUniqueEPC then skips it because a closed StreamWriter reports a null
            // BaseStream.
            if (uniqueTagLogEnabled)
            {
                string uniqueLogFilename = string.Format("{0}_unique_tag_log_{1}.csv", logFilenameWithoutExtension, FileSystem.GetTimestamp());
                UniqueTagLogFileStreamWriter = new StreamWriter(System.IO.Path.Combine(FileSystem.LOG_FILE_LOCATION, uniqueLogFilename));
            }

            // Store the Reader Profile into the Log-File
            WriteLine("// " + DateTime.Now.ToString());
            foreach (var reader in readerModeConfigurations)
            {
                WriteLine(string.Format("// {0}{1}", reader.Value.GetCommaSeparatedList(marginTestCurrentPower), "ReaderName=" + reader.Key));
            }
        }

        public void WriteLine(string line)
        {
            if (IsActive)
            {
                lock (loglock)
                {
                    if (LogFileStreamWriter != null && LogFileStreamWriter.BaseStream != null)
                    {
                        LogFileStreamWriter.WriteLine(line);
                        // Flushing after every line keeps the file on disk current while the run
                        // is in progress.
                        LogFileStreamWriter.Flush();
                    }
                }
            }
        }

        public void TryAddUniqueEPC(string epc)
        {
            lock(uniquelock)
            {
                // An EPC is added to the list only when it is actually written, so tags seen while
                // inactive or without a unique writer can still be logged later; Contains scans
                // the whole list.
                if (!this.UniqueEPCs.Contains(epc) && IsActive && UniqueTagLogFileStreamWriter != null && UniqueTagLogFileStreamWriter.BaseStream != null)
                {
                    UniqueTagLogFileStreamWriter.WriteLine(epc);
                    UniqueTagLogFileStreamWriter.Flush();
                    UniqueEPCs.Add(epc);
                }
            }
        }

        /// <summary>
        /// Both writers are closed here, and IsActive goes false only if the main writer was
        /// present.
        /// </summary>
        public void Close()
        {
            if (IsActive)
            {
                lock (uniquelock)
                {
                    UniqueTagLogFileStreamWriter?.Close();
                }
                lock (loglock)
                {
                    if (LogFileStreamWriter != null && LogFileStreamWriter.BaseStream != null)
                    {
                        LogFileStreamWriter.Flush();
                        LogFileStreamWriter.Close();
                        IsActive = false;
                    }
                }
            }
        }
    }
}
