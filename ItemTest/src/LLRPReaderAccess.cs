using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using Org.LLRP.LTK.LLRPV1.Impinj;
using System.Text;
using System.Linq;

namespace ItemTest
{
    /// <summary>LLRPReaderAccess provides connection, control
    /// and data reception for an Impinj reader.
    /// A single LLRPReaderAccess can control one reader.
    /// Each instance operates independently, allowing multiple readers
    /// to be controlled from a single application.
    /// </summary>
    class LLRPReaderAccess
    {
        /// <summary>
        /// One reader per instance; the row links this reader to its GUI entry.
        /// </summary>
        ReaderRow _readerRow = null;
        public ReaderRow readerRow { get {
                return _readerRow;
            } set
            {
                _readerRow = value;
            } }

        #region Member Variables
        /// <summary>LLRP timeout in millisecond</summary>
        public int llrp_timeout = 5000;                                        // LLRP Message Timeout in ms            
        /// <summary>
        /// Errors accumulate across operations until ClearErrorMessages is called, so callers see
        /// every failure since the last clear.
        /// </summary>
        private System.Text.StringBuilder ErrorMessages = new System.Text.StringBuilder();
        /// <summary>
        /// The EPCs we've seen, so we can log only new ones
        /// </summary>
        private List<string> UniqueEPCs = new List<string>();

        //For Unity Access - Make sure the event controller knows this receiver thread is working.
        AutoResetEvent waiter;

        /// <summary>name of file to write to</summary>
        internal static StreamWriter batch_output_file = null;
        /// <summary>name of file to write a list of unique tags to</summary>
        internal static StreamWriter unique_tag_log_file = null;

        /// <summary>
        /// The log writers are static and shared by every reader instance, so all access goes
        /// through these static locks.
        /// </summary>
        private static object                  batch_output_file_lock = new object();
        private static object unique_tag_log_file_lock = new object();

        /// <summary>
        /// How many readers have the shared writers in use (IO_Init done, CleanUp not yet), and
        /// whether this one does; the last one to clean up closes the writers.
        /// </summary>
        private static int log_file_users = 0;
        private bool uses_log_files = false;

        /// <summary>
        /// Static, so it counts reports across all readers in the process.
        /// </summary>
        static uint RO_ACCESS_REPORT_COUNT = 0;           // ROAccessReport Count

        /// <summary>String to prefix the batch_output_file filename</summary>
        public string merge_name;
        /// <summary>String to prefix the unique_tag_log_file and unique_tag_log_filename filenames</summary>
        public string unique_tag_log_filename;
        /// <summary>First-line header text to write to the batch_output_file</summary>
        public string header_text;
        /// <summary>Address of the Impinj reader to connect to</summary>
        public string readerAddress;
        /// <summary>Reader transmission power for reporting to GUI</summary> 
         public uint Power = 1;                                                
        /// <summary>time to run test in seconds</summary>
        public int test_timeout;                                              
        /// <summary>whether loading of custom pairings is enabled</summary>
        public bool enable_exts;                                               
        /// <summary>delay to pause before beginning test in seconds</summary>
        public int delay;                                                     
        /// <summary>if true the output format includes the tags tid</summary>
        public bool tid_enabled;
        /// <summary>if the reader is set to Hopping Regions then the frequency needs to be calculated from the hop table</summary>
        private bool isHoppingRegion = true;
        /// <summary>a flag to see if sensor is active or not</summary>
        private bool isActive = true;

        /// <summary>contents of the reader config file</summary>
        private string _config_file_contents;
        /// <summary>Get/Set file_contents used for reader configuration</summary>
        public string config_file_contents
        {
            get
            {
                // Never returns null, which SetConfig relies on because it locks on this value.
                _config_file_contents = _config_file_contents ?? string.Empty;
                return _config_file_contents;
            }
            set
            {
                _config_file_contents = value;
            }
        }

        /// <summary>the contents of the rospec config file</summary>
        private string _rospec_file_contents;
        /// <summary>Get/Set file_contents used for reader ROSPEC configuration</summary>
        public string rospec_file_contents
        {
            get
            {
                _rospec_file_contents = _rospec_file_contents ?? string.Empty;
                return _rospec_file_contents;
            }
            set
            {
                _rospec_file_contents = value;
            }
        }

        /// <summary>index of this springboard into the GUI's list of springboards</summary>
        public int ReaderIndex;

        /// <summary>The base LLRP Interface for direct LLRP access</summary>
        private IConnection _llrp_conn = null;
        /// <summary>The base LLRP Interface for direct LTK.NET access</summary>
        private IConnection llrp_conn
        {
            get
            {
                // Created lazily on first use, with the report handler added once, and kept for the
                // life of the instance; CleanUp closes it but does not clear it.
                if (_llrp_conn == null)
                {
                    _llrp_conn = ConcreteImpinjFactory.Instance.CreateLLRPConnection();
                    _llrp_conn.AddOnRoAccessReportReceived(AccessReport);
                }
                return _llrp_conn;
            }
        }

        /// <summary>
        /// generates unique message_ids for every message sent
        /// </summary>
        private uint message_id;                                               

        /// <summary>
        /// Read Frequency Tables. Hopping reads 50, Fixed has just 1
        /// </summary>
        PARAM_FrequencyHopTable[] hopTable;
        PARAM_FixedFrequencyTable fixedTable;

        public ENUM_ImpinjRegulatoryRegion? regulatoryRegion;

        public Dictionary<UInt16, double> TxFrequencies { get; private set; }

        public UInt16 VerticalPolarizationAntennaIdOffset { get; private set; }

        public UInt16 HorizontalPolarizationAntennaIdOffset { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Handler for Data Reports
        /// </summary>
        public event EventHandler<ReaderReport> DataReport;

        public bool IsActive { get { return isActive; } }

        /// <summary>
        /// Constructor.
        /// Creates a link between application and reader.
        /// </summary>
        public LLRPReaderAccess() : this(string.Empty)
        {            
        }

        public LLRPReaderAccess(string readerAddr)
        {
            this.readerAddress = readerAddr;

            this.TxFrequencies = new Dictionary<UInt16, double>();
            this.HorizontalPolarizationAntennaIdOffset = DirectionConfiguration.HORIZONTAL_ANTENNA_OFFSET_DEFAULT;
            // Vertical offset defaults to 2000 until reader capabilities report the real value.
            this.VerticalPolarizationAntennaIdOffset = 2000;
        }

        /// <summary>
        /// Order matters: extensions and factory reset need an open connection, and short-circuit
        /// stops at the first failure.
        /// </summary>
        private bool CommonInit()
        {
            return
                  (ConnectReader()
                && EnableExtensions()
                && ResetDefaults())
            ;
        }

        /// <summary>
        /// Start reading tags from the reader.
        /// This function returns when the test is complete.
        /// </summary>
        public void StartReading()
        {
            waiter = new AutoResetEvent(false);
            // A Stop of an earlier run no longer drops the reports of this one.
            this.isActive = true;
            // Each step runs only if the previous one succeeded; the log files are opened only
            // after reading has started, and CleanUp runs either way, also when a step throws.
            try
            {
                if (CommonInit() && GetReaderCapabilities()
                    && SetConfig() && AddRospec() && EnableRospec()
                    && StartRospec())                            // Start Continous read, stops upon STOP special message or STOP_ROSPEC
                {
                    this.IO_Init();
                    // A negative test_timeout waits forever until Stop sets the event; 30 seconds
                    // becomes 30000 ms.
                    int waitDuration = this.test_timeout < 0 ? -1 : this.test_timeout * 1000;
                    waiter.WaitOne(waitDuration);                                // Wait for specifided amount of time or till we are stoped using STOP_ROSPEC
                    StopRospec();
                }
            }
            finally
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Load the configuration settings from the reader.
        /// </summary>
        public bool LoadReaderConfigSettings()
        {
            // ResetDefaults runs a second time here, after the reset already done in CommonInit.
            bool success = CommonInit()
                          && ResetDefaults() 
                          && GetReaderConfig() 
                          ;
            CleanUp();
            return success;
        }

        /// <summary>
        /// Load the capabilities from the reader.
        /// </summary>
        public bool LoadReaderCapabilitiesSettings()
        {
            bool success = CommonInit()
                          && GetReaderCapabilities()
                          ;
            CleanUp();
            return success;
        }

        string GetChannel(PARAM_ChannelIndex cI)
        {
            string result = string.Empty;

            // LLRP channel indexes are 1-based, so channel 1 maps to table entry 0. Frequencies
            // are in kHz, so 902750 becomes "902.75" MHz.
            int fIndex = cI.ChannelIndex - 1;
            if(isHoppingRegion == true)
            {
                // Without a table, or with an index past the end, the 0-based index is reported
                // instead of a frequency.
                if (hopTable == null || fIndex > hopTable[0].Frequency.data.Count - 1)
                {
                    return fIndex.ToString();
                }
                else
                {
                    result += (hopTable[0].Frequency.data[fIndex] / 1000.0).ToString("F2");
                }
            }
            else
            {
                if (fixedTable == null || fIndex > fixedTable.Frequency.data.Count - 1)
                {
                    return fIndex.ToString();
                }
                else
                {
                    result += (fixedTable.Frequency.data[fIndex] / 1000.0).ToString("F2");
                }
            }

            return result;
        }
        /// <summary>
        /// Callback called when a new aggregate data report is recieved
        /// </summary>
        /// <param name="msg">The LLRP Aggregate Data Message</param>
        private void AccessReport(MSG_RO_ACCESS_REPORT msg)
        {
            // After Stop, late reports are dropped.
            if (!isActive) return;

            if (msg.TagReportData == null) return;

            RO_ACCESS_REPORT_COUNT++;
            foreach (PARAM_TagReportData aPacket in msg.TagReportData)
            {
                string timeRepo = string.Empty;
                string epcRepo = string.Empty;
                int antennaRepo = 0;
                double rssiRepo = 0.0;
                string frequency = string.Empty;
                string tidRepo = string.Empty;

                timeRepo = aPacket.FirstSeenTimestampUTC.Microseconds.ToString();

                // EPC_96 and generic EPCData carry the EPC differently; only the first EPC
                // parameter is used.
                if (aPacket.EPCParameter[0].GetType() == typeof(PARAM_EPC_96))
                {
                    epcRepo = ((PARAM_EPC_96)aPacket.EPCParameter[0]).EPC.ToHexString();
                }
                else
                {
                    epcRepo = ((PARAM_EPCData)aPacket.EPCParameter[0]).EPC.ToHexString();
                }

                antennaRepo = aPacket.AntennaID.AntennaID;

                if (aPacket.ChannelIndex != null)
                {
                    frequency = GetChannel(aPacket.ChannelIndex);
                }

                rssiRepo = aPacket.PeakRSSI.PeakRSSI;
                int cCount = aPacket.Custom != null ? aPacket.Custom.Count : 0;
                for (int cIndex = 0; cIndex < cCount; cIndex++)
                {
                    ICustom_Parameter cParam = aPacket.Custom[cIndex];

                    // The Impinj peak RSSI is in hundredths of a dBm and replaces the standard
                    // PeakRSSI: -6550 becomes -65.5.
                    if (cParam.GetType() == typeof(PARAM_ImpinjPeakRSSI))
                    {
                        rssiRepo = (((PARAM_ImpinjPeakRSSI)cParam).RSSI / 100.0);
                    }

                    if (cParam.GetType() == typeof(PARAM_ImpinjSerializedTID))
                    {
                        tidRepo = ((PARAM_ImpinjSerializedTID)cParam).TID.ToHexString();
                    }
                }

                //Report the read-data to the demo gui
                DataReport?.Invoke(this, new ReaderReport() { EPC = epcRepo, TID = tidRepo, RSSI = rssiRepo, ReaderIndex = ReaderIndex, Timestamp = timeRepo, Antenna = antennaRepo, Power = Power});

                // Write information to a batch file for data analysis
                lock (batch_output_file_lock)
                {
                    if (batch_output_file != null)
                    {
                        // CSV column order: time (microseconds), EPC, antenna, RSSI, frequency,
                        // TID if enabled, then reader address. It must match header_text.
                        batch_output_file.Write(string.Format("{0},{1},{2},{3},{4}", timeRepo, epcRepo, antennaRepo, rssiRepo, frequency));
                        if (tid_enabled)
                        {
                            batch_output_file.Write("," + tidRepo);
                        }
                        batch_output_file.Write("," + readerAddress);
                        batch_output_file.WriteLine();
                    }
                }

                // Write unique EPCs to log file for anlysis 
                lock (unique_tag_log_file_lock)
                {
                    // The lock is re-entrant, so TryLogUniqueEPC taking it again on the same
                    // thread does not deadlock.
                    if (unique_tag_log_file != null)
                        TryLogUniqueEPC(epcRepo);
                }
            }
        }

        private void TryLogUniqueEPC(string epc)
        {
            lock(unique_tag_log_file_lock)
            {
                if (!UniqueEPCs.Contains(epc) && this.IsActive && unique_tag_log_file != null && unique_tag_log_file.BaseStream != null)
                {
                    unique_tag_log_file.WriteLine(epc);
                    // Flushed per tag so the unique list is on disk even if the run ends abruptly.
                    unique_tag_log_file.Flush();
                    UniqueEPCs.Add(epc);
                }
            }
        }

        /// <summary>
        /// Helper method to format error messages from the LLRP code.
        /// </summary>
        private void reportErrorMessage( string errorMessage )
        {
            if (this.ErrorMessages.Length > 0)
            {
                this.ErrorMessages.Append("\r\n");
            }

            this.ErrorMessages.Append(errorMessage);

            Console.WriteLine(errorMessage);
        }

        public string GetErrorMessages()
        {
            return ErrorMessages.ToString();
        }

        public void ClearErrorMessages()
        {
            ErrorMessages.Clear();
        }

        #region Operations
        /// <summary>
        /// Creates an LTK Connection to specified reader.
        /// </summary>
        public bool ConnectReader()
        {
            if (string.IsNullOrEmpty(this.readerAddress))
            {
                // An empty address fails fast with an exception rather than a false return.
                throw new ArgumentNullException("Unable to connect to reader because reader_addr is missing ");
            }

            Console.WriteLine("Loading Impinj Extensions\n");
            Impinj_Installer.Install();

            // IDs restart at 1 on every connect; each later message takes the next one.
            message_id = 1;                                 // Message_ID start at 1 and increase by 1 for every message
            uint
                num_try = 2;                               // Attempts to connect to reader before giving up

            bool connect_status = false;                   // Reports status of reader connection

            ENUM_ConnectionAttemptStatusType
                conn_attempt_status = ENUM_ConnectionAttemptStatusType.Success;   // Status type returned from reader

            Console.WriteLine("Connecting to reader {0} with {1} attempts.\n", this.readerAddress, num_try);
            // At most two open attempts; the last attempt's status is the one reported.
            while (!connect_status && num_try > 0)          // Try to connect until no attempts left
            {
                num_try--;
                connect_status = llrp_conn.Open(this.readerAddress, llrp_timeout, out conn_attempt_status);
            }

            if (!connect_status)                            // Failed to connect to reader
            {
                this.reportErrorMessage("Failed to connect to reader '" + this.readerAddress + "'. (" + conn_attempt_status.ToString() + ")");
                return false;
            }

            // Successfully connected but still need to check if reader sent a success status
            if (conn_attempt_status != ENUM_ConnectionAttemptStatusType.Success)
            {
                this.reportErrorMessage("Failed to get a successful status from thereader '" + this.readerAddress + "'. (" + conn_attempt_status.ToString() + ")");
                return false;
            }
            return true;
        }

        public bool EnableExtensions()
        {
            MSG_IMPINJ_ENABLE_EXTENSIONS enable_ext = new MSG_IMPINJ_ENABLE_EXTENSIONS();     // Custom message to enable Impinj Extensions
            enable_ext.MSG_ID = message_id;
            message_id++;

            MSG_ERROR_MESSAGE err;
            MSG_IMPINJ_ENABLE_EXTENSIONS_RESPONSE rsp = (MSG_IMPINJ_ENABLE_EXTENSIONS_RESPONSE)llrp_conn.CUSTOM_MESSAGE(enable_ext, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Enable Impinj Extensions!");
        }

        public bool ResetDefaults()
        {

            MSG_SET_READER_CONFIG resetConfig = new MSG_SET_READER_CONFIG();
            resetConfig.ResetToFactoryDefault = true;
            resetConfig.MSG_ID = message_id;
            message_id++;

            MSG_ERROR_MESSAGE err;
            MSG_SET_READER_CONFIG_RESPONSE rsp = llrp_conn.SET_READER_CONFIG(resetConfig, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Reset Defaults!");
        }

        private void ParseUHFBandCapabilities(MSG_GET_READER_CAPABILITIES_RESPONSE rsp)
        {
            PARAM_UHFBandCapabilities caps = rsp.RegulatoryCapabilities.UHFBandCapabilities;
            hopTable = caps.FrequencyInformation.FrequencyHopTable;
            fixedTable = caps.FrequencyInformation.FixedFrequencyTable;
        }

        private void ParseCustomCapabilities(MSG_GET_READER_CAPABILITIES_RESPONSE rsp)
        {
            if (rsp.Custom != null)
            {
                for (int cCount = 0; cCount < rsp.Custom.Length; cCount++)
                {
                    ICustom_Parameter parmC = rsp.Custom[cCount];
                    if (parmC is PARAM_ImpinjAntennaCapabilities)
                    {
                        PARAM_ImpinjAntennaCapabilities polarities = parmC as PARAM_ImpinjAntennaCapabilities;
                        foreach (PARAM_ImpinjAntennaPolarizationCapability polarity in polarities.ImpinjAntennaPolarizationCapability)
                        {
                            if (polarity.Type == ENUM_ImpinjAntennaPolarizationType.Horizontal)
                            {
                                this.HorizontalPolarizationAntennaIdOffset = polarity.AntennaIDOffset;
                            }
                            else if (ENUM_ImpinjAntennaPolarizationType.Vertical == polarity.Type)
                            {
                                this.VerticalPolarizationAntennaIdOffset = polarity.AntennaIDOffset;
                            }
                        }
                    }
                    else if (parmC is PARAM_ImpinjFrequencyCapabilities)
                    {
                        PARAM_ImpinjFrequencyCapabilities frequencies = parmC as PARAM_ImpinjFrequencyCapabilities;
                        UInt32Array frequencyList = frequencies.FrequencyList;
                        this.TxFrequencies.Clear();
                        for (int i = 0; i < frequencyList.Count; ++i)
                        {
                            // Frequency keys start at 1 and values are kHz converted to MHz.
                            this.TxFrequencies.Add((ushort)(i + 1), frequencyList[i] / 1000.0);
                        }

                    }
                }
            }
        }

        public bool GetReaderCapabilities()
        {
            bool passed = false;
            MSG_GET_READER_CAPABILITIES get_capx = new MSG_GET_READER_CAPABILITIES();
            // Fixed message ID 0, outside the incrementing sequence.
            get_capx.MSG_ID = 0;

            MSG_ERROR_MESSAGE err;
            MSG_GET_READER_CAPABILITIES_RESPONSE rsp = llrp_conn.GET_READER_CAPABILITIES(get_capx, out err, llrp_timeout);
            if (ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Get Reader Capabilities!"))
            {
                ParseUHFBandCapabilities(rsp);
                ParseCustomCapabilities(rsp);
                passed = true;
            }
            return passed;
        }

        public bool GetReaderConfig()
        {
            bool passed = false;

            MSG_GET_READER_CONFIG get_readConf = new MSG_GET_READER_CONFIG();
            get_readConf.MSG_ID = 0;

            MSG_ERROR_MESSAGE err;
            MSG_GET_READER_CONFIG_RESPONSE rsp = llrp_conn.GET_READER_CONFIG(get_readConf, out err, llrp_timeout);
            if (ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Get Reader Config!"))
            {
                // Only the first sub-regulatory region found is kept; if none is present,
                // regulatoryRegion keeps its previous value.
                for (int iParam = 0; rsp.Custom != null && iParam < rsp.Custom.Length; iParam++)
                {
                    PARAM_ImpinjSubRegulatoryRegion subRegulatory = rsp.Custom[iParam] as PARAM_ImpinjSubRegulatoryRegion;
                    if(subRegulatory != null)
                    {
                        regulatoryRegion = subRegulatory.RegulatoryRegion;
                        break;
                    }
                }
                passed = true;
            }
            return passed;
        }

        public bool SetConfig()
        {

            Org.LLRP.LTK.LLRPV1.DataType.Message preCustomizedMsg;
            ENUM_LLRP_MSG_TYPE msgType;

            // Locks on the string instance itself, which is shared by any other code holding the
            // same string.
            lock (config_file_contents)
            {
                LLRPXmlParser.ParseXMLToLLRPMessage(config_file_contents, out preCustomizedMsg, out msgType);
            }

            if (preCustomizedMsg == null)
            {
                this.reportErrorMessage("Unable to set config because the Config file contained no message at all.");
                return false;
            }

            // The file must contain exactly a SET_READER_CONFIG message; any other type is
            // rejected before sending.
            if (msgType != ENUM_LLRP_MSG_TYPE.SET_READER_CONFIG)
            {
                this.reportErrorMessage("Unable to set config because the Config file contained message of incorrect type.");
                return false;
            }

            MSG_SET_READER_CONFIG conf = (MSG_SET_READER_CONFIG)preCustomizedMsg;
            conf.MSG_ID = message_id;
            message_id++;

            MSG_ERROR_MESSAGE err;
            MSG_SET_READER_CONFIG_RESPONSE rsp = llrp_conn.SET_READER_CONFIG(conf, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Set Config!");
        }

        public bool AddRospec()
        {
            Org.LLRP.LTK.LLRPV1.DataType.Message preCustomizedMsg;
            ENUM_LLRP_MSG_TYPE msg_type;

            lock (rospec_file_contents)
            {
                LLRPXmlParser.ParseXMLToLLRPMessage(rospec_file_contents, out preCustomizedMsg, out msg_type);
            }
            if (preCustomizedMsg == null)
            {
                this.reportErrorMessage("Unable to add rospec because the Rospec file contained no message at all.");
                return false;
            }
            if (msg_type != ENUM_LLRP_MSG_TYPE.ADD_ROSPEC)
            {
                this.reportErrorMessage("Unable to add rospec because the Rospec file contained message of incorrect type.");
                return false;
            }

            MSG_ADD_ROSPEC add = (MSG_ADD_ROSPEC)preCustomizedMsg;
            // Post-increment: the message gets the current ID and the counter advances.
            add.MSG_ID = message_id++;

            MSG_ERROR_MESSAGE err;
            MSG_ADD_ROSPEC_RESPONSE rsp = llrp_conn.ADD_ROSPEC(add, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Add ROSPEC!");
        }

        public bool DeleteAllRospecs()
        {
            MSG_DELETE_ROSPEC delRosPec = new MSG_DELETE_ROSPEC();
            delRosPec.MSG_ID = message_id; message_id++;
            // ROSpecID 0 addresses every ROSpec on the reader.
            delRosPec.ROSpecID = 0;

            MSG_ERROR_MESSAGE err;
            MSG_DELETE_ROSPEC_RESPONSE rsp = llrp_conn.DELETE_ROSPEC(delRosPec, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Delete ROSPEC!");
        }

        public bool EnableRospec()                         // Tell reader to enter inventory state
        {
            MSG_ENABLE_ROSPEC enable_RospecMsg = new MSG_ENABLE_ROSPEC();                       // Create LLRP message to tell reader to enter the inventory state
            // The ROSpec ID must match the one defined in the loaded rospec file; the same ID 1 is
            // used to start and stop.
            enable_RospecMsg.ROSpecID = 1;                                                                                  // ROSpec used is defualt = 1 should match the Rospec already configured on the reader
            // The ID is fixed at 12, but the counter still advances so later messages stay in
            // sequence.
            enable_RospecMsg.MSG_ID = 12; message_id++;                                     // Assign message ID of 12 to maintiain backwards compadiablity

            MSG_ERROR_MESSAGE err;
            MSG_ENABLE_ROSPEC_RESPONSE rsp = llrp_conn.ENABLE_ROSPEC(enable_RospecMsg, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Enable ROSPEC!");
        }

        public void IO_Init(bool includeReaderNameInFilename = false)
        {
            lock (batch_output_file_lock)
            {
                if (!uses_log_files)
                {
                    uses_log_files = true;
                    log_file_users++;
                }
                // Because the writers are shared, the first reader to start opens them and later
                // readers reuse them. A writer closed by CleanUp is not reset to null here.
                if (batch_output_file == null || batch_output_file.BaseStream == null)
                {
                    if (!string.IsNullOrEmpty(merge_name))
                    {
                        Directory.CreateDirectory("log");
                        // FileMode.Create truncates an existing log of the same name.
                        batch_output_file = new StreamWriter(File.Open(Path.Combine("log", merge_name), FileMode.Create));

                        if (!string.IsNullOrEmpty(header_text))
                        {
                            batch_output_file.WriteLine(header_text);
                        }
                    }
                }
            }

            lock(unique_tag_log_file_lock)
            {
                if (unique_tag_log_file == null || unique_tag_log_file.BaseStream == null)
                {
                    if (!string.IsNullOrEmpty(unique_tag_log_filename))
                    {
                        // merge_name may be empty, so the "log" directory is created here too.
                        Directory.CreateDirectory("log");
                        unique_tag_log_file = new StreamWriter(File.Open(Path.Combine("log", unique_tag_log_filename), FileMode.Create));
                    }
                }
            }

            return;
        }

        public bool StartRospec()                                           // Tell reader to Start reading tags
        {
            MSG_START_ROSPEC stt_rospec_msg = new MSG_START_ROSPEC();                           // Custom message to start reader reading
            stt_rospec_msg.ROSpecID = 1;
            stt_rospec_msg.MSG_ID = message_id; message_id++;

            // The delay blocks the calling thread before START_ROSPEC is sent; the test timeout
            // counts from after the start.
            if (delay > 0)                                                            // if delay before starting test
            {
                Console.WriteLine("Delaying {0} Seconds", delay);
                System.Threading.Thread.Sleep(delay * 1000);                        // Sleep in Milliseconds
            }

            MSG_ERROR_MESSAGE err;
            MSG_START_ROSPEC_RESPONSE rsp = llrp_conn.START_ROSPEC(stt_rospec_msg, out err, llrp_timeout);
            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Start ROSPEC!");
        }

        public bool StopRospec()
        {
            MSG_STOP_ROSPEC stop_rospec_msg = new MSG_STOP_ROSPEC();                             // Custom message to stop reader reading
            stop_rospec_msg.ROSpecID = 1;
            stop_rospec_msg.MSG_ID = message_id; message_id++;

            MSG_ERROR_MESSAGE err;
            MSG_STOP_ROSPEC_RESPONSE rsp = llrp_conn.STOP_ROSPEC(stop_rospec_msg, out err, llrp_timeout);

            return ParseResults(rsp, rsp?.LLRPStatus, err, "Unable to Stop ROSPEC!");
        }

        public void CleanUp()
        {
            // Close log files and connection
            Console.WriteLine("Exiting.");
            // The shared writers are closed only when no other reader still logs to them.
            bool lastUser;
            lock (batch_output_file_lock)
            {
                if (uses_log_files)
                {
                    uses_log_files = false;
                    log_file_users--;
                }
                lastUser = log_file_users == 0;
                if (batch_output_file != null && lastUser)
                    batch_output_file.Close();
            }

            lock(unique_tag_log_file_lock)
            {
                if (unique_tag_log_file != null && lastUser)
                    unique_tag_log_file.Close();
            }

            llrp_conn.Close();
            return;
        }

        /// <summary>
        /// Checked in order: error message, then null response, meaning a timeout, then status
        /// code. A non-null response is assumed to have a status.
        /// </summary>
        internal bool ParseResults(Org.LLRP.LTK.LLRPV1.DataType.Message rsp, PARAM_LLRPStatus LLRPStatus, MSG_ERROR_MESSAGE err, string errMessage )
        {
            bool passed = true;
            if (err != null)                             // Check for general error
            {
                this.reportErrorMessage(errMessage + " (" + err.ToString() + ")");
                passed = false;
            }
            else if (rsp == null)                        // Check for timeout
            {
                this.reportErrorMessage(errMessage + " (Timeout in communication.)");
                passed = false;
            }
            else if (LLRPStatus.StatusCode != ENUM_StatusCode.M_Success) // Command failed, check LLRP status code for details
            {
                this.reportErrorMessage(errMessage + " (" + LLRPStatus.StatusCode.ToString() + "): " + LLRPStatus.ErrorDescription);
                passed = false;
            }
            return passed;
        }

        public void Stop()
        {
            // Clears the flag first so reports arriving after the wake-up are dropped, then
            // releases StartReading's wait early.
            this.isActive = false;
            if (this.waiter != null)
                this.waiter.Set();
        }
        #endregion
        #endregion
    }
}
