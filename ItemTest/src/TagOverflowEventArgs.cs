/*
 * Carries a direction tag population status as event data.
 */
using Impinj.OctaneSdk;
using System;

namespace ItemTest
{
    public class TagOverflowEventArgs : EventArgs
    {
        public DirectionTagPopulationStatus TagStatus { get; set; }
    }
}
