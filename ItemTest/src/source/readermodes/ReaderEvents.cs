/*
 * Event argument types for reader notifications. One carries the reader whose connection was lost,
 * and the other carries an error's time, hostname and description as plain settable properties.
 */
using System;

namespace ItemTest.source.readermodes
{
    public class ReaderConnectionLostEventArgs : EventArgs
    {
        public IReader Reader
        {
            get;
            set;
        }

        public ReaderConnectionLostEventArgs(IReader reader)
        {
            Reader = reader;
        }
    }

    public class ReaderErrorEventArgs : EventArgs
    {
        public DateTime Time
        {
            get;
            set;
        }

        public string Hostname
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
