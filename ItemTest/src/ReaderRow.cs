/*
 * Holds one display row of per-reader figures: a name, a list of file counts, a matching list of
 * fractions, a stray count and a flag marking the totals row. Both lists are private and handed
 * out only as copies. All changes go through the Add, Clear, Increment and SetPercentAtIndex
 * methods, and each of these raises PropertyChanged. FileCountAndPercent pairs the two lists index
 * by index into display strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ItemTest
{
    public class ReaderRow : INotifyPropertyChanged
    {
        private string readerNameValue;
        /// <summary>
        /// Entries are appended by AddFileCount, and index i lines up with index i of percentValue
        /// when FileCountAndPercent formats them.
        /// </summary>
        private readonly List<int> fileCountValue;
        private readonly List<double> percentValue;
        private int straysValue;
        private bool isTotalsRowValue;

        public ReaderRow()
        {
            readerNameValue = string.Empty;
            fileCountValue = new List<int>();
            percentValue = new List<double>();
            straysValue = 0;
            isTotalsRowValue = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ReaderName
        {
            get
            {
                return readerNameValue;
            }
            set
            {
                readerNameValue = value;
                NotifyPropertyChanged();
            }
        }

        public List<int> FileCount
        {
            get
            {
                // Returns a new copy, so editing the returned list changes nothing here and raises
                // no notification.
                return new List<int>(fileCountValue);
            }
            set
            {
                // Assignment is refused; callers rebuild the contents with ClearFileCount followed
                // by AddFileCount calls.
                throw new InvalidOperationException();
            }
        }

        public void AddFileCount(int value)
        {
            fileCountValue.Add(value);
            NotifyPropertyChanged();
        }

        public void ClearFileCount()
        {
            fileCountValue.Clear();
            NotifyPropertyChanged();
        }

        public void IncrementFileCount(int index)
        {
            // Valid indexes run from 0 to Count - 1; with three counts, index 3 or -1 throws and
            // leaves the list unchanged.
            if (index < fileCountValue.Count && index >= 0)
            {
                ++fileCountValue[index];
                NotifyPropertyChanged();
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public List<double> Percent
        {
            get
            {
                return new List<double>(percentValue);
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public List<string> FileCountAndPercent
        {
            get
            {
                List<int> tmp_fileCount = new List<int>(fileCountValue);
                List<double> tmp_percentages = new List<double>(percentValue);
                List<string> tmp_fileCountAndPercent = new List<string>();
                // Loops over the count list and reads the percent at the same index, so Percent
                // must hold at least as many entries as FileCount or the list indexer throws.
                for (int i = 0; i < tmp_fileCount.Count; ++i)
                {
                    // Percent entries are fractions scaled by 100 and shown with at most one
                    // decimal: a count of 12 with 0.2567 gives "12 (25.7%)", and 0.5 gives "12
                    // (50%)".
                    tmp_fileCountAndPercent.Add(tmp_fileCount[i] + " (" + (tmp_percentages[i] * 100).ToString("0.#") + "%)");
                }
                return tmp_fileCountAndPercent;
            }
        }

        public void AddPercent(double value)
        {
            percentValue.Add(value);
            NotifyPropertyChanged();
        }

        public void ClearPercent()
        {
            percentValue.Clear();
            NotifyPropertyChanged();
        }

        public void SetPercentAtIndex(int index, double value)
        {
            if(index < percentValue.Count && index >= 0)
            {
                percentValue[index] = value;
                NotifyPropertyChanged();
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public int Strays
        {
            get
            {
                return straysValue;
            }
            set
            {
                straysValue = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsTotalsRow
        {
            get
            {
                return isTotalsRowValue;
            }
            set
            {
                isTotalsRowValue = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Every caller uses the default argument, so listeners get the same property name
        /// whichever member changed and must re-read all the values they show.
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
