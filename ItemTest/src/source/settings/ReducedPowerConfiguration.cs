/*
 * Holds one channel with its frequency and a selection flag as a bindable item, raising
 * PropertyChanged with the property's name on every set, even when the value is unchanged. The
 * constructor assigns through the setters, but no handler can be attached yet, so those
 * assignments notify nobody.
 */
using System.ComponentModel;

namespace ItemTest.source.settings
{
    public class ReducedPowerConfiguration: INotifyPropertyChanged
    {

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        } 
        private double _frequency;
        public double Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                OnPropertyChanged(nameof(Frequency));
            }
        } 
        private uint _channel;
        public uint Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                OnPropertyChanged(nameof(Channel));
            }
        } 

        public ReducedPowerConfiguration(uint channel, double frequency, bool isSelected)
        {
            Channel = channel;
            Frequency = frequency;
            IsSelected = isSelected;
        }

        public override string ToString()
        {
            // Shows channel then frequency, so channel 3 with frequency 902.75 gives "3 - 902.75";
            // the frequency is formatted with the current culture.
            return $"{Channel} - {Frequency}";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName=null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
