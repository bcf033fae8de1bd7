/*
 * Event data holding a single settable Result of any type T.
 */
using System;

namespace ItemTest
{
    public class CancelSettingsEventArgs<T> : EventArgs
    {
        public T Result { get; set; }
    }

}
