/*
 * Event data holding a single settable Result of any type T.
 */
using System;

namespace ItemTest
{
    public class ApplySettingsEventArgs<T> : EventArgs
    {
        public T Result { get; set; }
    }
}
