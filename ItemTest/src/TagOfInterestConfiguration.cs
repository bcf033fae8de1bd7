/*
 * Holds one tag-of-interest setting (an active flag, a file name, a nickname and a count) and can
 * copy itself. Only Count raises PropertyChanged; the other setters store their value silently.
 */
using System.ComponentModel;

namespace ItemTest
{
    public class TagOfInterestConfiguration : INotifyPropertyChanged, System.ICloneable
    {
        private int _countValue;

        public TagOfInterestConfiguration()
        {
            IsActive = false;
            Filename = string.Empty;
            Nickname = string.Empty;
            Count = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsActive { get; set; }
        /// <summary>
        /// Static, so one value is shared by every instance and is not part of what Clone copies.
        /// </summary>
        public static bool AllActive { get; set; }
        public string Filename { get; set; }
        public string Nickname { get; set; }
        public int Count
        {
            get
            {
                return _countValue;
            }
            set
            {
                _countValue = value;
                NotifyPropertyChanged("Count");
            }
        }
        public object Clone()
        {
            // Copies the four instance properties into a new object; the copy starts with no
            // PropertyChanged subscribers.
            return new TagOfInterestConfiguration
            {
                IsActive = this.IsActive,
                Filename = this.Filename,
                Nickname = this.Nickname,
                Count = this.Count,
            };
        }
    }
}
