/*
 * Holds the statistics shown for one tag: identifiers, RSSI figures, timestamps, antenna, power, a
 * magnitude and a per-reader count list. Individual setters each raise PropertyChanged, while
 * SetValues writes many backing fields at once and raises a single notification. The per-reader
 * list is private and is changed only through the Clear, Add, Set and Increment methods, which
 * check indexes and notify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ItemTest
{
    public class TagRow : INotifyPropertyChanged
    {
        public enum MagnitudeColor
        {
            Normal,
        }

        private uint rowNumber;
        private string epcValue;
        private string tidValue;
        private double averageRSSIValue;
        private double maxRSSIValue;
        private double minRSSIValue;
        /// <summary>
        /// One entry per reader, appended with AddReaderCount; the Set and Increment methods only
        /// touch indexes that already exist.
        /// </summary>
        private readonly List<int> readerCountValue;
        private uint totalReadCountValue;
        private double firstTimestampValue;
        private double lastTimestampValue;
        private double deltaValue;
        private int antennaValue;
        private double power;
        private int magnitudeValue;

        public TagRow()
        {
            rowNumber = 0;
            epcValue = string.Empty;
            tidValue = string.Empty;
            averageRSSIValue = 0;
            maxRSSIValue = 0;
            minRSSIValue = 0;
            // RSSISum and TotalReadCount are set through their properties, but no handler can be
            // attached yet during construction, so the notification from TotalReadCount reaches
            // nobody.
            RSSISum = 0;
            TotalReadCount = 0;
            readerCountValue = new List<int>();
            firstTimestampValue = 0;
            lastTimestampValue = 0;
            deltaValue = 0;
            antennaValue = 0;
            power = 10;
            magnitudeValue = 0;
        }

        /// <summary>
        /// Bulk update that writes backing fields directly, so listeners get one notification for
        /// all eleven values instead of one per property. EPC, TID, RowNumber, RSSISum,
        /// LastReaderIndex and the reader counts are left as they were.
        /// </summary>
        public void SetValues(double averageRSSI, double maxRSSI, double minRSSI, double firstTimestamp, double lastTimestamp, long lastSeen, uint totalReadCount, double delta, int antenna, double power, int magnitude)
        {
            averageRSSIValue = averageRSSI;
            maxRSSIValue = maxRSSI;
            minRSSIValue = minRSSI;
            firstTimestampValue = firstTimestamp;
            lastTimestampValue = lastTimestamp;
            LastSeen = lastSeen;
            totalReadCountValue = totalReadCount;
            deltaValue = delta;
            antennaValue = antenna;
            // The parameter shares the field's name, so this. is needed to reach the field.
            this.power = power;
            magnitudeValue = magnitude;
            NotifyPropertyChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// LastSeen, LastReaderIndex and RSSISum are plain auto-properties that raise no
        /// notification of their own; a LastSeen change is only announced when it comes through
        /// SetValues.
        /// </summary>
        public long LastSeen { get; set; }
        public int LastReaderIndex { get; set; }

        public int Magnitude
        {
            get
            {
                return magnitudeValue;
            }
            set
            {
                magnitudeValue = value;
                NotifyPropertyChanged();
            }
        }

        public double Delta
        {
            get
            {
                return deltaValue;
            }
            set
            {
                deltaValue = value;
                NotifyPropertyChanged();
            }
        }

        public int Antenna
        {
            get
            {
                return antennaValue;
            }
            set
            {
                antennaValue = value;
                NotifyPropertyChanged();
            }
        }

        public double Power
        {
            get
            {
                return power;
            }
            set
            {
                power = value;
                NotifyPropertyChanged();
            }
        }

        public double FirstTimestamp
        {
            get
            {
                return firstTimestampValue;
            }
            set
            {
                firstTimestampValue = value;
                NotifyPropertyChanged();
            }
        }

        public double LastTimestamp
        {
            get
            {
                return lastTimestampValue;
            }
            set
            {
                lastTimestampValue = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Plain storage with no notification; nothing in this class reads it after the constructor
        /// sets it to 0.
        /// </summary>
        public double RSSISum { get; set; }

        public List<int> ReaderCount
        {
            get
            {
                // Returns a copy, so changes to the returned list stay local and raise nothing;
                // use the methods below to change counts.
                return new List<int>(readerCountValue);
            }
        }

        public void ClearReaderCount()
        {
            readerCountValue.Clear();
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Appends a new reader slot whose index is the list's previous Count, so the third call
        /// fills index 2.
        /// </summary>
        public void AddReaderCount(int value)
        {
            readerCountValue.Add(value);
            NotifyPropertyChanged();
        }

        public void SetReaderCount(int index, int value)
        {
            // Valid indexes are 0 to Count - 1; with counts [2, 5], SetReaderCount(1, 9) gives [2,
            // 9], and index 2 throws IndexOutOfRangeException with the list unchanged.
            if(index < readerCountValue.Count && index >= 0)
            {
                readerCountValue[index] = value;
                NotifyPropertyChanged();
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public void IncrementReaderCount(int index)
        {
            // Same bounds as SetReaderCount: with [2, 5], IncrementReaderCount(0) gives [3, 5].
            if (index < readerCountValue.Count && index >= 0)
            {
                ++readerCountValue[index];
                NotifyPropertyChanged();
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public uint TotalReadCount
        {
            get
            {
                return totalReadCountValue;
            }
            set
            {
                totalReadCountValue = value;
                NotifyPropertyChanged();
            }
        }

        public uint RowNumber
        {
            get
            {
                return rowNumber;
            }
            set
            {
                rowNumber = value;
                NotifyPropertyChanged();
            }
        }

        public string EPC
        {
            get
            {
                return epcValue;
            }
            set
            {
                epcValue = value;
                NotifyPropertyChanged();
            }
        }

        public string TID
        {
            get
            {
                return tidValue;
            }
            set
            {
                tidValue = value;
                NotifyPropertyChanged();
            }
        }

        public double AverageRSSI
        {
            get
            {
                return averageRSSIValue;
            }
            set
            {
                averageRSSIValue = value;
                NotifyPropertyChanged();
            }
        }

        public double MaxRSSI
        {
            get
            {
                return maxRSSIValue;
            }
            set
            {
                maxRSSIValue = value;
                NotifyPropertyChanged();
            }
        }

        public double MinRSSI
        {
            get
            {
                return minRSSIValue;
            }
            set
            {
                minRSSIValue = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// All callers use the default argument, so every event carries the same property name and
        /// listeners must refresh every value they bind.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
