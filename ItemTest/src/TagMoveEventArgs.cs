/*
 * Carries an EPC string and a destination sector number as event data.
 */
using System;

namespace ItemTest
{
    public class TagMoveEventArgs : EventArgs
    {
        public string EpcToMove {get; set;}
        public ushort DestinationSector {get; set;}
    }
}
