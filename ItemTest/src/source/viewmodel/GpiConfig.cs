/*
 * Holds GPI trigger settings for binding: an active flag, start and stop trigger options and a
 * debounce time, with each setter raising PropertyChanged. The constructor sets the defaults
 * through the setters: inactive, both triggers None and a 20 ms debounce. Only the debounce setter
 * checks its input; it rejects values outside 0 to 1000 and stores the value rounded to a multiple
 * of 10.
 */
using System;
using ItemTest.source.other;
using System.ComponentModel;

namespace ItemTest.source.viewmodel
{
    public class GpiConfig: INotifyPropertyChanged
    {
        public GpiConfig()
        {
            GpiActive = false;
            GpiStartTrigger = GpiTriggerOption.None;
            GpiStopTrigger = GpiTriggerOption.None;
            DebounceMs = 20;
        }

        private bool _gpiActive;
        public bool GpiActive
        {
            get { return _gpiActive; }
            set
            {
                _gpiActive = value;
                OnPropertyChanged(nameof(GpiActive));
            }
        }

        private GpiTriggerOption _gpiStartTrigger;
        public GpiTriggerOption GpiStartTrigger
        {
            get { return _gpiStartTrigger; }
            set
            {
                _gpiStartTrigger = value;
                OnPropertyChanged(nameof(GpiStartTrigger));
            }
        }

        private GpiTriggerOption _gpiStopTrigger;
        public GpiTriggerOption GpiStopTrigger
        {
            get { return _gpiStopTrigger; }
            set
            {
                _gpiStopTrigger = value;
                OnPropertyChanged(nameof(GpiStopTrigger));
            }
        }

        private uint _debounceMs;
        public uint DebounceMs
        {
            get { return _debounceMs; }
            set
            {
                // The range check runs before rounding, so an out-of-range value throws and leaves
                // both the stored value and the listeners untouched.
                ValidateWithinRange(nameof(DebounceMs), value, 0, 1000);
                // Math.Round rounds halves to even, so 25 gives 2.5, then 2, then 20; 35 gives
                // 3.5, then 4, then 40; and 994 gives 99.4, then 99, then 990.
                _debounceMs = (uint) Math.Round(value / 10.0) * 10;
                OnPropertyChanged(nameof(DebounceMs));
            }
        }

        private void ValidateWithinRange(string propertyName, uint valueToTest, uint minValue, uint maxValue)
        {
            if (valueToTest < minValue || valueToTest > maxValue)
                throw new ArgumentOutOfRangeException(
                    $"{propertyName.AddSpaceBetweenCapitalLetters()} must be between {minValue} and {maxValue}.");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
