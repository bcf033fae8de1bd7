using Impinj.OctaneSdk;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

using ReaderSDK = Impinj.OctaneSdk.ImpinjReader;

namespace ItemTest
{
    /// <summary>
    /// This class provides the interface with the Octane SDK for the Direction reader mode.
    /// </summary>
    public class TagDirectionSDK
    {
        private LogFile LogFile = new LogFile();

        /// <summary>
        /// Used to store the direction information for a tag
        /// </summary>
        private ConcurrentDictionary<string, DirectionSquareInfo> EpcToDirectionSquareInfo = new ConcurrentDictionary<string, DirectionSquareInfo>();

        public enum Sectors : ushort
        {  
            Remove = 0,
            TransitionZone =  1,
            Sector2 = 2,
            Sector3 = 3, 
            Sector4 = 4, 
            Sector5 =5, 
            Sector6 =6, 
            Sector7 =7, 
            Sector8 =8, 
            Sector9 =9
        }

        #region Events
        /// <summary>
        /// This event is raised when a tag has moved from one direction to another
        /// </summary>
        public event EventHandler<TagMoveEventArgs> TagMoved;

        /// <summary>
        /// This event is raised when the tag population changes.
        /// </summary>
        public event EventHandler<TagOverflowEventArgs> TagPopulationChanged;

        public event EventHandler<ItemTest.source.readermodes.ReaderConnectionLostEventArgs> ReaderConnectionLost;
        #endregion

        /// <summary>
        /// Start Direction mode
        /// </summary>
        /// <param name="logFilenameWithoutExtensions">The log file name. You can use this file name to tie the log history to a specific run</param>
        /// <param name="uniqueTagLogEnabled">Should a unique tag log be created</param>
        /// <param name="visualizationConfiguration">Configuration parameters for the visualization</param>
        /// <returns>false when the reader could not be set up; it is then stopped again</returns>
        internal bool StartTagDirection(ReaderConfiguration activeReader, string logFilenameWithoutExtensions, bool uniqueTagLogEnabled, VisualizationConfiguration visualizationConfiguration)
        {
            ActiveReader = activeReader;

            DirConfig = activeReader.ProfileConfiguration.DirectionConfiguration;

            EntryCountdown = visualizationConfiguration.DirectionConfiguration.EntryCountdown;
            ExitCountdown = visualizationConfiguration.DirectionConfiguration.ExitCountdown;

            PopulationStatus = DirectionTagPopulationStatus.Ok;

            // Entries left over from an earlier run are removed and marked Disabled before the new
            // run starts, so any of their timers that still fire can be told apart from tags in
            // the new run.
            DisableTags(EpcToDirectionSquareInfo);

            // only start the log file if there's a file name
            if (!string.IsNullOrEmpty(logFilenameWithoutExtensions))
            {
                StartDirectionLogFile(logFilenameWithoutExtensions, uniqueTagLogEnabled);
            }

            Thread fileThread = SetupReader();
            if (fileThread != null)
            {
                fileThread.Start();
            }
            else
            {
                StopDirection();
            }
            return fileThread != null;
        }

        /// <summary>
        /// Setup the Direction mode reader.
        /// </summary>
        /// <returns>The thread reference to start on success, null on failure.</returns>
        internal Thread SetupReader()
        {
            // if we can't create a reader instance, there's no point of doing anything else
            reader = ConcreteImpinjFactory.Instance.CreateImpinjReader();

            // Only OctaneSdkException is caught; any other exception from connect or apply
            // propagates to the caller of StartTagDirection.
            try
            {
                // Connect to the reader
                reader.Connect(ActiveReader.Name);

                // Handlers are attached after Connect, so a failed connect leaves none attached. A
                // successful call attaches them to a new reader instance each time.
                reader.DirectionReported += OnDirectionReported;
                reader.ConnectionLost += OnConnectionLost;

                Settings settings = reader.QueryDefaultSettings();

                // make sure the reader is in direction mode
                settings.SpatialConfig.Mode = SpatialMode.Direction;

                // Tell the reader to send keepalives. Once every 2 s we'll get an empty KeepaliveReport
                settings.Keepalives.Enabled = true;
                settings.Keepalives.PeriodInMs = KEEP_ALIVE_PERIOD_MS;

                // If we don't get a keepalive for 4 periods in a row, close the connection & try to reconnect.
                settings.Keepalives.EnableLinkMonitorMode = true;
                settings.Keepalives.LinkDownThreshold = LINK_DOWN_THRESHOLD;

                // Get direction config settings from UI
                DirectionConfig directionConfig = settings.SpatialConfig.Direction;
                SetupDirectionConfig(directionConfig);

                // The tag filter is applied only when a mask is configured; with no filter, the
                // reader's default filter settings stay in place.
                if (!string.IsNullOrEmpty(DirConfig.Filter))
                {
                    SetupDirectionFilter(settings);
                }

                // apply the new settings
                reader.ApplySettings(settings);

                // Reading starts on a separate thread so that reader.Start does not block the
                // caller, which is usually the UI thread.
                return new Thread(StartReading);
            }
            catch (OctaneSdkException e)
            {
                Console.WriteLine("Octane SDK exception: {0}", e.Message);
            }

            // A null return means setup failed and reading was never started; StartTagDirection
            // then stops the reader and returns false.
            return null;
        }

        /// <summary>
        /// Setup direction config
        /// </summary>
        /// <param name="directionConfig">the direction being configured</param>
        private void SetupDirectionConfig(DirectionConfig directionConfig)
        {
            directionConfig.Mode = GetDirectionMode();
            directionConfig.EnabledSectorIDs =  GetEnabledSectors();
            // Entry and exit reports are always turned on because the display relies on them to
            // add and remove squares; only update reports follow the configuration.
            directionConfig.EntryReportEnabled = true;
            directionConfig.UpdateReportEnabled = DirConfig.EnableSendUpdates;
            directionConfig.ExitReportEnabled = true;
            directionConfig.FieldOfView = GetFieldOfView();
            directionConfig.UpdateIntervalSeconds = DirConfig.UpdateInterval;
            directionConfig.TagAgeIntervalSeconds = DirConfig.AgeInterval;

            SetupDirectionPower(directionConfig);

            directionConfig.TagPopulationLimit = DirConfig.TagPopulationLimit;
        }


        /// <summary>
        /// Setup the power in the direction configuration
        /// </summary>
        /// <param name="directionConfig">the direction being configured</param>
        private void SetupDirectionPower(DirectionConfig directionConfig)
        {
            directionConfig.MaxTxPower = false;
            // MaxTxPower must be false, or the reader ignores TxPowerInDbm and transmits at full
            // power.
            directionConfig.TxPowerInDbm = ProfileConfiguration.ConvertToDbm(DirConfig.Power);
        }

        /// <summary>
        /// Setup direction filter
        /// </summary>
        /// <param name="settings">The settings config we need to set a filter for</param>
        private void SetupDirectionFilter(Settings settings)
        {
            // set up a single filter values
            settings.Filters.TagFilter1.MemoryBank = (MemoryBank)Enum.Parse(typeof(MemoryBank), DirConfig.MemoryBank);
            // The casts take the configured values as they stand; a bit pointer beyond the ushort
            // range wraps instead of failing.
            settings.Filters.TagFilter1.BitPointer = (ushort)DirConfig.BitPointer;
            settings.Filters.TagFilter1.TagMask = DirConfig.Filter;
            // BitCount should match the length of the mask in bits, or the reader may reject the
            // filter or match the wrong tags.
            settings.Filters.TagFilter1.BitCount = (int)DirConfig.MaskLength;

            // only tag filter 1 is used
            settings.Filters.Mode = TagFilterMode.OnlyFilter1;
        }

        /// <summary>
        /// Get field of view
        /// </summary>
        /// <returns></returns>
        private DirectionFieldOfView GetFieldOfView()
        {
            // Any value not listed, including null, falls back to Wide.
            switch (DirConfig.FieldOfView)
            {
                case "Wide":
                    return DirectionFieldOfView.Wide;

                case "Narrow":
                    return DirectionFieldOfView.Narrow;

                case "Reader Default":
                    return DirectionFieldOfView.ReaderDefault;
            }

            return DirectionFieldOfView.Wide;
        }

        /// <summary>
        /// Gets the list of enabled sectors
        /// </summary>
        /// <returns>the list of enabled sectors</returns>
        private List<ushort> GetEnabledSectors()
        {
            List<ushort> ActiveSectors = new List<ushort>();

            // Enabled sectors are numbered from 2 because 0 and 1 are the Remove and
            // TransitionZone values of Sectors; flag i of ActiveSectors maps to sector i + 2, so
            // flags [true, false, true] give sectors 2 and 4.
            ushort sector = 2;
            for (int i = 0; i < DirConfig.ActiveSectors.Length; i++)
            {
                if (DirConfig.ActiveSectors[i])
                {
                    ActiveSectors.Add(sector);
                }

                // The sector number advances for every flag, set or not, so a cleared flag leaves
                // a gap instead of shifting later sectors down.
                sector++;
            }

            return ActiveSectors;
        }


        /// <summary>
        /// Gets the direction mode
        /// </summary>
        /// <returns>the direction mode</returns>
        private DirectionMode GetDirectionMode()
        {
            switch (DirConfig.ModeIndex)
            {
                case 0:
                    return DirectionMode.HighPerformance;

                case 1:
                    return DirectionMode.HighSensitivity;

                // Index 4 also selects HighSensitivity, as do indexes 2, 3 and every other value.
                case 4:
                    return DirectionMode.HighSensitivity;

                default:
                    return DirectionMode.HighSensitivity;
            }
        }

        /// <summary>
        /// Start reading for direction
        /// </summary>
        private void StartReading()
        {
            reader.Start();
        }

        /// <summary>
        /// Starts the file log.
        /// </summary>
        /// <param name="logFilenameWithoutExtensions">The log file name.</param>
        /// <param name="uniqueTagLogEnabled">Should a unique tag log be created</param>
        private void StartDirectionLogFile(string logFilenameWithoutExtensions, bool uniqueTagLogEnabled)
        {
            Dictionary<string, IReaderModeConfiguration> readerModeDictionary = new Dictionary<string, IReaderModeConfiguration>();
            readerModeDictionary.Add(ActiveReader.Name, ActiveReader.ProfileConfiguration.DirectionConfiguration);

            LogFile.StartLogFile(logFilenameWithoutExtensions, readerModeDictionary, uniqueTagLogEnabled);
        }


        /// <summary>
        /// Called when direction report is received.
        /// </summary>
        /// <param name="reader">The reader sending the event</param>
        /// <param name="report">Direction report from the reader</param>
        private void OnDirectionReported(IReader reader, DirectionReport report)
        {
            switch (report.ReportType)
            {
                case DirectionReportType.Entry:
                    HandleEntryReport(report);
                    break;

                case DirectionReportType.Update:
                    HandleUpdateReport(report);
                    break;

                case DirectionReportType.Exit:
                    HandleExitReport(report);
                    break;
            }
        }


        /// <summary>
        /// Called when the connection really... and I mean Really... goes down
        /// </summary>
        /// <param name="reader">the reader that lost connection</param>
        internal void OnConnectionLost(IReader reader)
        {
            string errorString = string.Format("Connection to reader {0} was lost!", reader.Address);
            LogFile.WriteLine(errorString);

            // The reader is disconnected before subscribers hear of the loss, so handlers see a
            // reader that is already closed.
            reader.Disconnect();
            if (ReaderConnectionLost != null)
            {
                ReaderConnectionLost(this, new source.readermodes.ReaderConnectionLostEventArgs(reader));
            }
        }

        /// <summary>
        /// Logs a direction report record
        /// </summary>
        /// <param name="report">The report</param>
        private void LogReport(DirectionReport report)
        {
            // Comma-separated, with the first-seen fields labelled because they come after the
            // position-based columns.
            string message = string.Format("{0},{1},{2},{3},{4},FirstSeenSector={5},FirstSeenTime={6}",
                report.LastReadTimestamp,
                report.ReportType,
                report.Epc.ToHexString(),
                report.LastReadSector,
                report.TagPopulationStatus,
                report.FirstSeenSector,
                report.FirstSeenTimestamp);
            LogFile.WriteLine(message);
        }


        /// <summary>
        /// Handles an entry report. Simply creates the new square visualization
        /// </summary>
        /// <param name="report">The direction report</param>
        private void HandleEntryReport(DirectionReport report)
        {
            CreateSquare(report);
            LogReport(report);
            LogFile.TryAddUniqueEPC(report.Epc.ToHexString());

            // notify if tag population status has changed
            if ((PopulationStatus != report.TagPopulationStatus) &&
                TagPopulationChanged != null &&
                ActiveReader != null && ActiveReader.IsActive)
            {
                PopulationStatus = report.TagPopulationStatus;

                TagOverflowEventArgs overflowEventArgs = new TagOverflowEventArgs();
                overflowEventArgs.TagStatus = report.TagPopulationStatus;

                TagPopulationChanged(this, overflowEventArgs);
            }
        }

        /// <summary>
        /// This handler is called when a direction update report is received
        /// </summary>
        /// <param name="report">the direction update report</param>
        private void HandleUpdateReport(DirectionReport report)
        {
            // Update reports are logged only when updates are enabled in the configuration; the
            // population check below runs whatever that setting is.
            if (DirConfig.EnableSendUpdates)
            {
                LogReport(report);
            }

            // notify if tag population status has changed
            if ((PopulationStatus != report.TagPopulationStatus) &&
                TagPopulationChanged != null &&
                ActiveReader != null && ActiveReader.IsActive)
            {
                PopulationStatus = report.TagPopulationStatus;

                TagOverflowEventArgs overflowEventArgs = new TagOverflowEventArgs();
                overflowEventArgs.TagStatus = report.TagPopulationStatus;

                TagPopulationChanged(this, overflowEventArgs);
            }
        }


        /// <summary>
        /// Handles an exit report. 
        /// </summary>
        /// <param name="report">The direction report</param>
        private void HandleExitReport(DirectionReport report)
        {
            LogReport(report);

            // handle the exit report only if we can find info for the associated square
            DirectionSquareInfo info;
            string Epc = report.Epc.ToHexString();
            // An exit for an EPC with no recorded entry is logged but raises no move and no
            // population change.
            if (EpcToDirectionSquareInfo.TryGetValue(Epc, out info))
            {
                // raise a TagMoved event to take the tag out of its square
                if ((TagMoved != null) && ActiveReader != null && ActiveReader.IsActive)
                {
                    TagMoveEventArgs moveEventArgs = new TagMoveEventArgs();
                    moveEventArgs.EpcToMove = info.Epc;
                    // The tag is first moved to the sector it was last read in, and is removed
                    // only later, when the exit countdown fires.
                    moveEventArgs.DestinationSector = (ushort)report.LastReadSector;
                    TagMoved(this, moveEventArgs);

                    // start the exit countdown. Once the timer fires, the tag
                    // is removed from the visualization.
                    info.StartExitCountdown();
                }

                // notify if tag population status has changed
                if ((PopulationStatus != report.TagPopulationStatus) &&
                    TagPopulationChanged != null &&
                    ActiveReader != null && ActiveReader.IsActive)
                {
                    PopulationStatus = report.TagPopulationStatus;

                    TagOverflowEventArgs overflowEventArgs = new TagOverflowEventArgs();
                    overflowEventArgs.TagStatus = report.TagPopulationStatus;

                    TagPopulationChanged(this, overflowEventArgs);
                }
            }
        }


        /// <summary>
        /// Creates a square visualization for the Epc
        /// </summary>
        /// <param name="report">The direction report</param>
        private void CreateSquare(DirectionReport report)
        {
            string epc = report.Epc.ToHexString();
            ushort updatedSector = (ushort)report.LastReadSector;

            DirectionSquareInfo info = new DirectionSquareInfo(EntryCountdown, ExitCountdown);
            info.Epc = epc;
            // The entry countdown later moves the tag to the transition zone, so the sector shown
            // here is only held for the EntryCountdown period.
            info.Zone = updatedSector;
            info.EntryIntervalElapsed += OnEntryIntervalElapsed;
            info.ExitIntervalElapsed += OnExitIntervalElapsed;

            // stash away the info so we know where things are; a tag that enters again replaces
            // the square it had, whose countdowns stop
            EpcToDirectionSquareInfo.AddOrUpdate(epc, info, (key, stale) =>
            {
                stale.CurrentState = DirectionSquareInfo.State.Disabled;
                return info;
            });

            // start the visualization's countdown timer
            info.StartEntryCountdown();

            // report back to the client that we should move this tag to its destination sector and change its visualization
            TagMoved?.Invoke(this, new TagMoveEventArgs()
            {
                EpcToMove = epc,
                DestinationSector = updatedSector
            });
        }
                
        /// <summary>
        /// Called when the countdown timer for an entry square runs out.
        /// </summary>
        /// <param name="sender">the entry square</param>
        /// <param name="e"></param>
        void OnEntryIntervalElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TagSquareInfo directionInfo = sender as TagSquareInfo;
            if ((TagMoved != null) && ActiveReader != null && ActiveReader.IsActive)
            {
                TagMoveEventArgs moveEventArgs = new TagMoveEventArgs();
                moveEventArgs.EpcToMove = directionInfo.Epc;
                // Once the entry countdown ends, the tag is shown in the shared transition zone
                // rather than its reported sector.
                moveEventArgs.DestinationSector = (ushort)Sectors.TransitionZone;

                TagMoved(this, moveEventArgs);
            }
        }

        /// <summary>
        /// Called when the countdown timer for an exit square runs out.
        /// </summary>
        /// <param name="sender">the exit square</param>
        /// <param name="e"></param>
        void OnExitIntervalElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TagSquareInfo directionInfo = sender as TagSquareInfo;
            // The tag has left, so its square is forgotten.
            EpcToDirectionSquareInfo.TryRemove(directionInfo.Epc, out _);
            if ((TagMoved != null) && ActiveReader != null && ActiveReader.IsActive)
            {
                TagMoveEventArgs moveEventArgs = new TagMoveEventArgs();
                moveEventArgs.EpcToMove = directionInfo.Epc;
                // Sector 0 (Remove) tells subscribers to take the tag out of the display
                // altogether.
                moveEventArgs.DestinationSector = (ushort)Sectors.Remove;

                TagMoved(this, moveEventArgs);
            }
        }



        /// <summary>
        /// Disables tags
        /// </summary>
        /// <param name="squares">the squares that store tracked tag information</param>
        private void DisableTags(ConcurrentDictionary<string, DirectionSquareInfo> squares)
        {
            foreach (KeyValuePair<string, DirectionSquareInfo> keyValue in squares)
            {
                DirectionSquareInfo square;
                // TryRemove while enumerating is allowed on a ConcurrentDictionary; the
                // enumeration does not throw when the collection changes under it.
                if (squares.TryRemove(keyValue.Key, out square))
                {
                    square.CurrentState = DirectionSquareInfo.State.Disabled;
                }
            }
        }

        /// <summary>
        /// Stop direction.
        /// </summary>
        internal void StopDirection()
        {
            // Stop and reset only happen while the reader is still connected; after a lost
            // connection there is nothing left to stop.
            if ((reader != null) &&
                (reader.IsConnected))
            {
                // stop the reader
                reader.Stop();

                // Restoring the default settings makes sure the next session does not inherit
                // direction mode or the tag filter.
                reader.ApplyDefaultSettings();

                // disconnect from the reader.
                reader.Disconnect();
            }

            LogFile.Close();
        }

        #region Member variables

        private uint EntryCountdown;
        private uint ExitCountdown;
        private ReaderConfiguration ActiveReader;
        private DirectionConfiguration DirConfig;

        private IReader reader;

        private DirectionTagPopulationStatus PopulationStatus;

        // delay between keepalive updates. This value is used for the keepalives
        // configuration and when detecting a link issue.
        private const int KEEP_ALIVE_PERIOD_MS = 2000;

        // check for a link error if no communication from the reader is seen
        // for 4 consecutive keepalive periods. You're always going to have
        // one keepalive period of latency on link errors - this is the time
        // required to detect if you have a steady stream of reports (alive)
        // or not (disaster). At 1 second, the latency is too small - false
        // positives can occasionally occur.
        private const int LINK_DOWN_THRESHOLD = 4;
        #endregion

    }
}
