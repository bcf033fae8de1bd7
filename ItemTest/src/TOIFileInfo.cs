/*
 * Tracks one file's set of tag identifiers and how many of them have been read, and reports the
 * read fraction. Percent is recomputed on each get from ReadCount and the size of EPCs, so the
 * ReadCount setter raises change events under both names. The public constants are the exact names
 * sent with each event, so subscribers can compare e.PropertyName against them.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ItemTest
{
    public class TOIFileInfo : INotifyPropertyChanged
    {
        public const string READ_COUNT_PROPERTY_NAME = "ReadCount";
        public const string TOTAL_COUNT_PROPERTY_NAME = "TotalCount";
        public const string FILENAME_PROPERTY_NAME = "Filename";
        public const string NICKNAME_PROPERTY_NAME = "Nickname";
        public const string IS_ACTIVE_PROPERTY_NAME = "IsActive";
        public const string PERCENT_PROPERTY_NAME = "Percent";

        private string filenameValue;
        private int readCountValue;
        private double percentValue;
        private string nicknameValue;
        private bool isActiveValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public TOIFileInfo(string filename, string nickname, int index)
        {
            Filename = filename;
            Nickname = nickname;
            // A HashSet keeps each identifier once, so adding the same value twice leaves
            // TotalCount unchanged.
            EPCs = new HashSet<string>();
            FileIndex = index;

            ReadCount = 0;
            Percent = 0;
            IsActive = true;
        }

        public string Filename
        {
            get
            {
                return filenameValue;
            }
            set
            {
                filenameValue = value;
                NotifyPropertyChanged(FILENAME_PROPERTY_NAME);
            }
        }

        public int FileIndex { get; set; }
        public HashSet<string> EPCs { get; set; }
        /// <summary>
        /// Read straight from EPCs, so adding to or replacing the set raises no notification.
        /// </summary>
        public int TotalCount { get { return EPCs.Count; } }

        public int ReadCount
        {
            get
            {
                return readCountValue;
            }
            set
            {
                readCountValue = value;
                NotifyPropertyChanged(READ_COUNT_PROPERTY_NAME);
                // Percent is derived from this field, so its listeners are told as well.
                NotifyPropertyChanged(PERCENT_PROPERTY_NAME);
            }
        }

        public double Percent
        {
            get
            {
                // Returns a fraction, not a percentage: 3 reads of 4 identifiers gives 0.75. With
                // an empty set this is a double division by zero, which gives NaN for 0 reads or
                // infinity for more, not an exception.
                return (double)readCountValue / TotalCount;
            }
            private set
            {
                percentValue = value;
                NotifyPropertyChanged(PERCENT_PROPERTY_NAME);
            }
        }

        public string Nickname
        {
            get
            {
                return nicknameValue;
            }
            set
            {
                nicknameValue = value;
                NotifyPropertyChanged(NICKNAME_PROPERTY_NAME);
            }
        }

        public bool IsActive
        {
            get
            {
                return isActiveValue;
            }
            set
            {
                isActiveValue = value;
                NotifyPropertyChanged(IS_ACTIVE_PROPERTY_NAME);
            }
        }

        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
