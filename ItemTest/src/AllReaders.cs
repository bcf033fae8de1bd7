/*
 * Keeps an ordered list of reader configurations, exposes it as an IList, and maintains one
 * aggregate flag, RDDCaptureActive, which is true when any contained reader has RDDActive set.
 * Readers added through Add, Insert, the indexer or Clone have their PropertyChanged subscribed to
 * OnPropertyChanged, which recomputes the flag. The removal paths unsubscribe a reader before
 * dropping it. Other members answer questions about the active subset, such as how many there are,
 * the single active reader, and model support for location or direction. Lookups find a
 * configuration by its reader object, name, nickname or capture engine. SetRDDCapture copies
 * capture state in place from another instance, while Clone builds a new instance from cloned
 * configurations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Captastic;
using Impinj.OctaneSdk;

namespace ItemTest
{
    public class AllReaders : INotifyPropertyChanged, IList<ReaderConfiguration>, ICloneable
    {
        /// <summary>
        /// Backing field for RDDCaptureActive, written through the property setter so that each
        /// assignment raises PropertyChanged.
        /// </summary>
        private bool rddCaptureActive;

        /// <summary>
        /// Assigned only in the constructor; Clear and SetRDDCapture change its contents or its
        /// elements rather than replacing the list.
        /// </summary>
        private List<ReaderConfiguration> ReaderConfigurations { get; set; }

        public bool IsReadOnly => false;

        /// <summary>
        /// Only stored here; nothing in this class derives it from the readers' IsActive values,
        /// and Clone copies it across.
        /// </summary>
        public bool IsAllActive { get; set; }

        /// <summary>
        /// Builds a new list on every get, so changing the returned list does not change this
        /// collection; readers keep their list order.
        /// </summary>
        public List<ReaderConfiguration> ActiveReaders
        { 
            get
            {
                var readers = new List<ReaderConfiguration>(); 
                if (ReaderConfigurations != null)
                {
                    foreach (var reader in ReaderConfigurations)
                    {
                        if (reader.IsActive)
                        {
                            readers.Add(reader);
                        }
                    }
                }
                return readers;
            }
        }

        public System.Collections.Generic.IEnumerator<ReaderConfiguration> GetEnumerator()
        {
            // Enumerates the live list, so adding or removing readers during a foreach over this
            // object makes List<T> throw InvalidOperationException on the next step.
            return ReaderConfigurations.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Constructor

        public AllReaders()
        {
            ReaderConfigurations = new List<ReaderConfiguration>();
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Interface Methods
        public void Add(ReaderConfiguration readerConfiguration)
        {
            // A null argument is replaced by a fresh default configuration, so this path never
            // stores null and the subscription below cannot throw.
            readerConfiguration = readerConfiguration ?? new ReaderConfiguration();
            ReaderConfigurations.Add(readerConfiguration);
            // Only subscribes; the flag is next recomputed when this reader or any other raises
            // PropertyChanged.
            readerConfiguration.PropertyChanged += OnPropertyChanged;
        }

        public bool Remove(ReaderConfiguration readerConfiguration)
        {
            readerConfiguration = readerConfiguration ?? new ReaderConfiguration();
            // Detaches the handler before removing, so a removed reader no longer updates
            // RDDCaptureActive, then recomputes it without that reader.
            readerConfiguration.PropertyChanged -= OnPropertyChanged;
            var removed = ReaderConfigurations.Remove(readerConfiguration);
            OnPropertyChanged(this, EventArgs.Empty);
            return removed;
        }

        /// <summary>
        /// Unlike Remove(ReaderConfiguration), this stops the reader's RDD capture first and does
        /// not recompute RDDCaptureActive. An index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public void Remove(int index)
        {
            ReaderConfigurations[index].StopRDDCapture();
            ReaderConfigurations[index].PropertyChanged -= OnPropertyChanged;
            ReaderConfigurations.RemoveAt(index);
        }


        public void Clear()
        {
            // Every reader is unsubscribed before the list empties. The recompute then sees an
            // empty list, so a true flag flips to false and PropertyChanged fires.
            foreach (var reader in ReaderConfigurations)
                reader.PropertyChanged -= OnPropertyChanged;
            ReaderConfigurations.Clear();
            OnPropertyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on any property change of any subscribed reader, and once a reader leaves the list.
        /// It assigns only when the aggregate actually flips, because the RDDCaptureActive setter
        /// raises PropertyChanged on every assignment.
        /// </summary>
        private void OnPropertyChanged(object sender, EventArgs e)
        {
            var areAnyRDDActive = AreAnyRDDActive();
            if (areAnyRDDActive == RDDCaptureActive)
            {
                return;
            }

            RDDCaptureActive = areAnyRDDActive;
        }

        /// <summary>
        /// Stops at the first reader with RDDActive set, and an empty list yields false. Example:
        /// RDDActive values false, true, false stop at the second reader and return true.
        /// </summary>
        private bool AreAnyRDDActive()
        {
            var areAnyActive = false;
            foreach (var reader in ReaderConfigurations)
            {
                if (reader.RDDActive == false)
                {
                    continue;
                }
                areAnyActive = true;
                break;
            }

            return areAnyActive;
        }

        // I'm pretty sure this method of copying member by member is perfect - I used to be creating a new list, but
        // if anyone stored a reference to the old list object, all of Run Mode would stop working!
        // Better to do the member by member, because at least the outside world won't know that anything was copied!
        public void SetRDDCapture(AllReaders allReaders)
        {
            // Copies only when both instances hold the same number of readers and pairs them by
            // position. With differing counts nothing changes, not even RDDCaptureActive.
            if (allReaders.ReaderConfigurations.Count == ReaderConfigurations.Count)
            {
                for (var i = 0; i < ReaderConfigurations.Count; i++)
                {
                    ReaderConfigurations[i].RDDActive = allReaders.ReaderConfigurations[i].RDDActive;
                    ReaderConfigurations[i].RDDCapture = allReaders.ReaderConfigurations[i].RDDCapture;
                    ReaderConfigurations[i].RDDLogFileEngine = allReaders.ReaderConfigurations[i].RDDLogFileEngine;
                    ReaderConfigurations[i].FDDCapture = allReaders.ReaderConfigurations[i].FDDCapture;
                    ReaderConfigurations[i].FDDLogFileEngine = allReaders.ReaderConfigurations[i].FDDLogFileEngine;

                    //edge case for when rdd or fdd log were started but not for reader name.
                    //if inventory is stopped while this happens, the capture engine continues to load sensor data without subscribing to the reader name
                    if (String.IsNullOrEmpty(ReaderConfigurations[i].Name) && !String.IsNullOrEmpty(allReaders.ReaderConfigurations[i].Name) && allReaders.ReaderConfigurations[i].RDDActive)
                    {
                        // Runs after the fields above are copied, so it acts on the reader's newly
                        // copied capture state.
                        ReaderConfigurations[i].StopRDDCapture();
                    }
                }

                // Assigned directly rather than through OnPropertyChanged, so PropertyChanged
                // fires even when the value is unchanged.
                RDDCaptureActive = allReaders.RDDCaptureActive;
            }
        }

        public bool RDDCaptureActive
        {
            get => rddCaptureActive;

            set
            {
                rddCaptureActive = value;
                NotifyPropertyChanged("RDDCaptureActive");
            }
        }

        #endregion

        #region Properties
        public int Count => ReaderConfigurations.Count;

        /// <summary>
        /// Counts readers with IsActive set; it gives the same number as ActiveReaders.Count
        /// without building a list.
        /// </summary>
        public int ActiveCount
        {
            get
            {
                var numActive = 0;
                foreach (var reader in ReaderConfigurations)
                {
                    if (reader.IsActive)
                    {
                        numActive++;
                    }
                }
                return numActive;
            }
        }
        #endregion

        #region Public Instance Methods
        /// <summary>
        /// Scans the whole list without stopping at the first match. It returns true when at least
        /// one reader is active and false for an empty list.
        /// </summary>
        public bool AreThereAnyActiveReaders()
        {
            var thereAreAnyActiveReaders = false;
            foreach (var reader in ReaderConfigurations)
            {
                if (reader.IsActive)
                {
                    thereAreAnyActiveReaders = true;
                }
            }
            return thereAreAnyActiveReaders;

        }

        // Returns true if no profile directory exists for the reader
        private bool IsDeleted(string name)
        {
            // The name is sanitized before it becomes a directory under the relative profiles
            // folder, which Directory.Exists resolves against the process's current directory.
            var safeName = FileSystem.GetSanitizedDirectoryName(name);
            var dir = System.IO.Path.Combine("profiles", safeName);
            return System.IO.Directory.Exists(dir) == false;
        }

        public void RemoveDeleted()
        {
            // The profiles for deleted readers go into the Compare list (for Compare and Run mode)
            // here, we eliminate readers from the RunMode that were deleted.
            var deletedReaders = new List<ReaderConfiguration>();
            // Deleted readers are collected first and removed afterwards, because removing inside
            // this foreach would invalidate the enumerator. Each removal goes through Remove(int),
            // so it also stops that reader's RDD capture and unsubscribes it.
            foreach (var reader in ReaderConfigurations)
                if (IsDeleted(reader.Name))
                    deletedReaders.Add(reader);
            foreach (var reader in deletedReaders)
                Remove(ReaderConfigurations.IndexOf(reader));
        }


        /// <summary>
        /// Succeeds only when exactly one reader is active. Example: with active readers at indexes
        /// 0 and 2, status turns false at index 2, yet activeReader is still set to the index 2
        /// reader. With none active, activeReader is null.
        /// </summary>
        public bool TryGetActiveReader(out ReaderConfiguration activeReader)
        {
            var status = true;
            if (ReaderConfigurations == null)
            {
                activeReader = null;
                status = false;
            }
            else
            {
                var isInitialized = false;
                ReaderConfiguration readerConfigurationLastActive = null;
                foreach (var reader in ReaderConfigurations)
                {
                    if (reader.IsActive)
                    {
                        if (isInitialized)
                        {
                            status = false;
                        }
                        readerConfigurationLastActive = reader;
                        isInitialized = true;
                    }
                }

                if (isInitialized)
                {
                    activeReader = readerConfigurationLastActive;
                }
                else
                {
                    activeReader = null;
                    status = false;
                }
            }
            return status;
        }
        
        public bool TryGetReaderConfigurationFromImpinjReader(IReader reader, out ReaderConfiguration outConfiguration)
        {
            foreach (var config in ReaderConfigurations)
            {
                // IReader is an interface, so != compares references; the first configuration
                // holding this exact reader object wins.
                if (config.Reader != reader) continue;
                outConfiguration = config;
                return true;
            }
            outConfiguration = null;
            return false;
        }

        public bool TryGetImpinjReader(string readerName, out IReader impinjReader) 
        {
            var readerExistsInAllReaders = false;
            impinjReader = null;
            foreach (var readerConfiguration in ReaderConfigurations)
            {
                // String.Compare is case-sensitive and culture-aware here, and the first matching
                // name wins. impinjReader is whatever that configuration's Reader holds, which may
                // be null even on success.
                if (String.Compare(readerConfiguration.Name, readerName) != 0) continue;
                impinjReader = readerConfiguration.Reader;
                readerExistsInAllReaders = true;
                break;
            }

            return readerExistsInAllReaders;
        }

        public bool TryGetReaderConfigurationFromRDDCaptureEngine(RddCaptureEngine engine, out ReaderConfiguration outConfiguration)
        {
            foreach (var config in ReaderConfigurations)
            {
                // Reference comparison against each configuration's RDDCapture; the first match
                // wins.
                if (config.RDDCapture != engine) continue;
                outConfiguration = config;
                return true;
            }
            outConfiguration = null;
            return false;
        }


        #endregion

        #region IList<ReaderConfiguration> Members

        public ReaderConfiguration this[int index]
        {
            get => ReaderConfigurations[index];
            set
            {
                // The replaced reader is detached and the new one subscribed, as Remove and Add do.
                value = value ?? new ReaderConfiguration();
                ReaderConfigurations[index].PropertyChanged -= OnPropertyChanged;
                ReaderConfigurations[index] = value;
                value.PropertyChanged += OnPropertyChanged;
                // Recomputes because the replaced reader may have been the only one with RDDActive
                // set.
                OnPropertyChanged(this, EventArgs.Empty);
            }
        }

        public int IndexOf(ReaderConfiguration item)
        {
            return ReaderConfigurations.IndexOf(item);
        }

        public void Insert(int index, ReaderConfiguration item)
        {
            // Uses the same null substitution and subscription as Add, and likewise does not
            // recompute the flag.
            item = item ?? new ReaderConfiguration();
            ReaderConfigurations.Insert(index, item);
            item.PropertyChanged += OnPropertyChanged;
        }

        public void RemoveAt(int index)
        {
            // Delegates to Remove(int), so IList removal also stops the reader's RDD capture.
            Remove(index);
        }

        public bool Contains(ReaderConfiguration item)
        {
            return ReaderConfigurations.Contains(item);
        }

        public void CopyTo(ReaderConfiguration[] array, int arrayIndex)
        {
            ReaderConfigurations.CopyTo(array, arrayIndex);
        }
        #endregion

        public void StopRDDCapture()
        {
            // Does not assign RDDCaptureActive itself; the flag only changes if a reader then
            // raises PropertyChanged.
            foreach(var rc in ReaderConfigurations)
            {
                rc.StopRDDCapture();                
            }
        }

        #region Validators
        /// <summary>
        /// Returns false for an empty list, for any null entry, or for an active reader with no
        /// Name; inactive readers without a Name pass.
        /// </summary>
        public bool AreActiveReadersValid()
        {
            if (ReaderConfigurations == null)
                return false;

            if (ReaderConfigurations.Count < 1)
                return false;

            foreach (var rc in ReaderConfigurations)
            {
                if (rc == null || (rc.IsActive && string.IsNullOrEmpty(rc.Name)))
                    return false;
            }
            return true;
        }

        public bool DoEnabledReadersSupportLocation()
        {
            var status = true;
            if (ReaderConfigurations == null)
            {
                status = false;
            }
            else
            {
                if (ReaderConfigurations.Count < 1)
                {
                    status = false;
                }
                else
                {
                    foreach (var rc in ReaderConfigurations)
                    {
                        // True only when the list is non-empty and every active reader is a
                        // Speedway R120, R220 or R420. A null entry fails, and inactive readers of
                        // any model pass.
                        if (rc == null || (rc.IsActive && rc.ReaderModel != ReaderModel.SpeedwayR120 && rc.ReaderModel != ReaderModel.SpeedwayR220 && rc.ReaderModel != ReaderModel.SpeedwayR420))
                        {
                            status = false;
                            break;
                        }
                    }
                }
            }
            return (status);
        }

        public bool DoEnabledReadersSupportDirection()
        {
            var status = true;
            if (ReaderConfigurations == null)
            {
                status = false;
            }
            else
            {
                if (ReaderConfigurations.Count < 1)
                {
                    status = false;
                }
                else
                {
                    foreach (var rc in ReaderConfigurations)
                    {
                        // Has the same shape as the location check but also accepts XArray. Here a
                        // null entry falls through to the failure branch.
                        if (rc != null && (!rc.IsActive || rc.ReaderModel == ReaderModel.SpeedwayR120 || rc.ReaderModel == ReaderModel.SpeedwayR220 || rc.ReaderModel == ReaderModel.SpeedwayR420 || rc.ReaderModel == ReaderModel.XArray))
                        {
                            continue;
                        }

                        status = false;
                        break;
                    }
                }
            }
            return (status);
        }
        #endregion

        public object Clone()
        {
            var clonedAllReaders = new AllReaders();
            // Each configuration is cloned and added through Add, so the copies are subscribed to
            // the clone's handler and not to this one's.
            foreach (var reader in ReaderConfigurations)
            {
                clonedAllReaders.Add((ReaderConfiguration)reader.Clone());
            }
            // Assigned after the readers are added, so the clone keeps this instance's flag
            // instead of a recomputed one.
            clonedAllReaders.RDDCaptureActive = RDDCaptureActive;
            clonedAllReaders.IsAllActive = IsAllActive;
            return clonedAllReaders;
        }

        internal ReaderConfiguration GetReaderConfigurationFromNickname(string reader_nickname)
        {
            // Single throws InvalidOperationException when no active reader, or more than one, has
            // exactly this nickname.
            return ReaderConfigurations.Single(r => string.Compare(r.Nickname, reader_nickname) == 0 && r.IsActive);
        }

        internal ReaderConfiguration GetReaderConfigurationFromAddress(string reader_address)
        {
            // Matches the address against Name with the same Single behaviour, so zero or several
            // active matches throw.
            return ReaderConfigurations.Single(r => string.Compare(r.Name, reader_address) == 0 && r.IsActive);
        }


    }
}
