using Impinj.Location.Algorithms;
using Impinj.OctaneSdk;
using ItemTest.source.other;
using ItemTest.source.readermodes;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ItemTest
{
    /// <summary>
    /// This class provides the interface with the Octane SDK for the Location reader mode. Each
    /// location report goes through the weighted average of all active readers.
    /// </summary>
    public class TagLocationSDK
    {
        private LogFile LogFile = new LogFile();

        /// <summary>
        /// Shared by all readers of a run, so a tag seen by several readers gets one position.
        /// </summary>
        private WeightedAverage weightedAverage = new WeightedAverage();

        private List<IReader> activeReaders = new List<IReader>();

        /// <summary>
        /// report is the single reader's read point; position is the weighted average of every
        /// reader's latest report for the EPC, or null when the tag dropped out of this reader.
        /// </summary>
        public delegate void TagLocatedHandler(IReader reader, Impinj.Location.Algorithms.LocationReport report, CalculatedPosition position);

        #region Events
        /// <summary>
        /// This event is raised for each location report, on the reader's thread.
        /// </summary>
        public event TagLocatedHandler TagLocated;

        public event EventHandler<ReaderErrorEventArgs> ReaderErrorEvent;
        #endregion

        /// <summary>
        /// Start Location mode on every active reader.
        /// </summary>
        /// <param name="activeReaderConfigurations">The readers, each with its profile's location settings</param>
        /// <param name="logFilenameWithoutExtensions">The log file name; no log without a name</param>
        /// <param name="uniqueTagLogEnabled">Should a unique tag log be created</param>
        /// <returns>false when a reader could not be set up or started</returns>
        internal bool StartTagLocation(IEnumerable<ReaderConfiguration> activeReaderConfigurations, string logFilenameWithoutExtensions, bool uniqueTagLogEnabled)
        {
            bool setupComplete = true;
            weightedAverage = new WeightedAverage();
            activeReaders.Clear();

            if (!string.IsNullOrEmpty(logFilenameWithoutExtensions))
            {
                Dictionary<string, IReaderModeConfiguration> readerModeDictionary = new Dictionary<string, IReaderModeConfiguration>();
                foreach (ReaderConfiguration readerConfiguration in activeReaderConfigurations)
                {
                    readerModeDictionary.Add(readerConfiguration.Name, readerConfiguration.ProfileConfiguration.LocationConfiguration);
                }
                LogFile.StartLogFile(logFilenameWithoutExtensions, readerModeDictionary, uniqueTagLogEnabled);
                LogFile.WriteLine("// Type, EPC, X cm, Y cm, Read count, Address");
            }

            foreach (ReaderConfiguration readerConfiguration in activeReaderConfigurations)
            {
                IReader reader = ConcreteImpinjFactory.Instance.CreateImpinjReader(readerConfiguration.Name, readerConfiguration.Nickname);
                try
                {
                    if (!reader.IsConnected)
                    {
                        reader.Connect();
                    }
                    reader.LocationReported += OnLocationReported;
                    activeReaders.Add(reader);

                    LocationConfiguration locationConfiguration = readerConfiguration.ProfileConfiguration.LocationConfiguration;
                    // The weighted average reads the compute window and the cycle duration from
                    // the reader.
                    reader.ComputeWindowSeconds = locationConfiguration.ComputeWindow;
                    reader.LastCycleDurationMicroSeconds = locationConfiguration.UpdateInterval * 1000000u;

                    Settings settings = reader.QueryDefaultSettings();
                    SetupLocationSettings(locationConfiguration, settings);
                    reader.ApplySettings(settings);
                    reader.Start();
                }
                catch (OctaneSdkException e)
                {
                    if (ReaderErrorEvent != null)
                    {
                        ReaderErrorEvent(this, new ReaderErrorEventArgs() { Time = DateTime.Now, Hostname = readerConfiguration.Name, Description = e.Message });
                    }
                    setupComplete = false;
                }
            }

            if (!setupComplete)
            {
                StopLocation();
            }
            return setupComplete;
        }

        /// <summary>
        /// Turns the profile's location settings into the reader's settings.
        /// </summary>
        private void SetupLocationSettings(LocationConfiguration locationConfiguration, Settings settings)
        {
            settings.SpatialConfig.Mode = SpatialMode.Location;

            PlacementConfig placement = settings.SpatialConfig.Placement;
            placement.HeightCm = locationConfiguration.Height;
            placement.FacilityXLocationCm = locationConfiguration.XLocation;
            placement.FacilityYLocationCm = locationConfiguration.YLocation;
            placement.OrientationDegrees = (short)locationConfiguration.Orientation;

            LocationConfig locationConfig = settings.SpatialConfig.Location;
            locationConfig.ComputeWindowSeconds = locationConfiguration.ComputeWindow;
            locationConfig.TagAgeIntervalSeconds = locationConfiguration.TagAgeInterval;
            locationConfig.UpdateIntervalSeconds = locationConfiguration.UpdateInterval;
            locationConfig.EntryReportEnabled = locationConfiguration.EnableLocationEntryReport;
            locationConfig.UpdateReportEnabled = locationConfiguration.EnableLocationUpdateReport;
            locationConfig.ExitReportEnabled = locationConfiguration.EnableLocationExitReport;
            locationConfig.DisabledAntennaList.AddRange(locationConfiguration.DisabledAntennas);

            // The mode index uses the same numbering as the inventory mode.
            settings.ReaderMode = TagInventorySDK.GetInventoryMode(locationConfiguration.ModeIndex);
            settings.Session = (ushort)locationConfiguration.Session;

            // As in direction mode, the filter is applied only when a mask is configured.
            if (!string.IsNullOrEmpty(locationConfiguration.Filter))
            {
                settings.Filters.TagFilter1.MemoryBank = (MemoryBank)Enum.Parse(typeof(MemoryBank), locationConfiguration.MemoryBank);
                settings.Filters.TagFilter1.BitPointer = (ushort)locationConfiguration.BitPointer;
                settings.Filters.TagFilter1.TagMask = locationConfiguration.Filter;
                settings.Filters.TagFilter1.BitCount = (int)locationConfiguration.MaskLength;
                settings.Filters.Mode = TagFilterMode.OnlyFilter1;
            }
        }

        /// <summary>
        /// Logs the report and hands it to the weighted average. Readers report on their own
        /// threads, so the average is updated under a lock.
        /// </summary>
        private void OnLocationReported(IReader reader, Impinj.OctaneSdk.LocationReport report)
        {
            Impinj.Location.Algorithms.LocationReport locationReport = report.ToLocationReport();

            LogFile.WriteLine(string.Format("{0},{1},{2},{3},{4},{5}",
                report.ReportType,
                locationReport.Epc,
                report.LocationXCm.ToString(NumberFormatInfo.InvariantInfo),
                report.LocationYCm.ToString(NumberFormatInfo.InvariantInfo),
                locationReport.ReadCount,
                reader.Address));
            LogFile.TryAddUniqueEPC(locationReport.Epc);

            CalculatedPosition position;
            lock (weightedAverage)
            {
                position = weightedAverage.AddRead(reader, locationReport);
            }

            if (TagLocated != null)
            {
                TagLocated(reader, locationReport, position);
            }
        }

        /// <summary>
        /// Stop location on every reader of the run and close the log.
        /// </summary>
        internal void StopLocation()
        {
            foreach (IReader reader in activeReaders)
            {
                reader.LocationReported -= OnLocationReported;
                try
                {
                    if (reader.IsConnected)
                    {
                        reader.Stop();
                        reader.ApplyDefaultSettings();
                        reader.Disconnect();
                    }
                }
                catch (OctaneSdkException e)
                {
                    if (ReaderErrorEvent != null)
                    {
                        ReaderErrorEvent(this, new ReaderErrorEventArgs() { Time = DateTime.Now, Hostname = reader.Address, Description = e.Message });
                    }
                }
            }
            activeReaders.Clear();
            LogFile.Close();
        }
    }
}
