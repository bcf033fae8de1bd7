using System;
using System.IO;

namespace ItemTest
{
    /// <summary>
    /// Writes the binary chunks of an RDD or FDD capture to rdd/&lt;reader&gt;_&lt;name&gt;_&lt;timestamp&gt;.rdd
    /// (or .fdd). With a capture window, a new file is begun each time the window's seconds have
    /// passed; a window of 0 keeps one file.
    /// </summary>
    public class LogFileEngine
    {
        private readonly object logLock = new object();
        private string readerName;
        private string filename;
        private string extension;
        private string logFileName;
        private int captureWindow;
        private DateTime windowStart;

        public LogFileEngine(string readerName, string filename, string extension)
        {
            Initialize(readerName, filename, extension);
        }

        public void Initialize(string readerName, string filename, string extension)
        {
            lock (logLock)
            {
                this.readerName = readerName;
                this.filename = filename;
                this.extension = extension;
                logFileName = null;
            }
        }

        /// <summary>
        /// Begins a new file; captureWindow is in seconds.
        /// </summary>
        public void Start(int captureWindow)
        {
            lock (logLock)
            {
                this.captureWindow = captureWindow;
                windowStart = DateTime.Now;
                logFileName = GetLogFileName();
                Directory.CreateDirectory(FileSystem.RDD_FILE_LOCATION);
            }
        }

        /// <summary>
        /// Appends the first size bytes of buffer. Nothing is written before Start.
        /// </summary>
        public void WriteToLog(byte[] buffer, int size)
        {
            lock (logLock)
            {
                if (logFileName != null)
                {
                    if (captureWindow > 0 && (DateTime.Now - windowStart).TotalSeconds >= captureWindow)
                    {
                        windowStart = DateTime.Now;
                        logFileName = GetLogFileName();
                    }
                    using (FileStream stream = new FileStream(logFileName, FileMode.Append, FileAccess.Write))
                    {
                        stream.Write(buffer, 0, size);
                    }
                }
            }
        }

        /// <summary>
        /// The name a file begun now would get.
        /// </summary>
        public string GetLogFileName()
        {
            return Path.Combine(FileSystem.RDD_FILE_LOCATION, FileSystem.GetSanitizedDirectoryName(readerName) + "_" + filename + FileSystem.GetTimestamp() + extension);
        }
    }
}
