/*
 * Base class that gives view models a PropertyChanged event. A helper raises it once for each name
 * passed in, and a setter helper assigns and notifies only when the new value compares unequal.
 */
using System;
using System.ComponentModel;

namespace ItemTest.source.viewmodel
{
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(params string[] propertyNames)
        {
            // The handler is copied to a local so that an unsubscribe on another thread cannot
            // null it between the check and the calls.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                foreach (string propertyName in propertyNames)
                    handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetWithNotify<T>(ref T currValue, T newValue, params string[] propertyNames)
            where T : struct, IComparable
        {
            if (currValue.CompareTo(newValue) != 0)
            {
                currValue = newValue;
                NotifyPropertyChanged(propertyNames);
            }
        }
    }
}
