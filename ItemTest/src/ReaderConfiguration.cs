using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Captastic;
using Impinj.OctaneSdk;
using ItemTest.source.regulatory;

namespace ItemTest
{
    /// <summary>
    /// One row of the reader list: the reader's name and profile as saved in the reader settings
    /// file, plus what is learned from the reader itself (model, region and transmit power table).
    /// </summary>
    public class ReaderConfiguration : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Receive sensitivity range in dBm. The "max" sensitivity is the lower number.
        /// </summary>
        public const int READER_MAX_SENSITIVITY = -80;
        public const int READER_MIN_SENSITIVITY = -30;

        private bool rddActive;

        public ReaderConfiguration()
        {
            Name = string.Empty;
            Nickname = string.Empty;
            Profile = string.Empty;
            IsNewRow = true;
            Region = RegulatoryRegionFactory.REGION_UNKNOWN;
            ProfileConfiguration = new ProfileConfiguration();
            TransmitPowers = new Dictionary<ushort, double>();
            RDDLogFileEngine = new LogFileEngine(string.Empty, string.Empty, FileSystem.RDD_DOT_FILE_EXTENSION);
            FDDLogFileEngine = new LogFileEngine(string.Empty, string.Empty, FileSystem.FDD_DOT_FILE_EXTENSION);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties
        /// <summary>
        /// Host name or address of the reader.
        /// </summary>
        public string Name { get; set; }
        public string Nickname { get; set; }
        public bool NickNameOverridden { get; set; }
        /// <summary>
        /// Profile file name without the ".profile" extension.
        /// </summary>
        public string Profile { get; set; }
        public bool IsActive { get; set; }
        public bool IsNewRow { get; set; }
        public ReaderModel ReaderModel { get; set; }
        public IRegulatoryRegion Region { get; set; }
        /// <summary>
        /// The highest key of TransmitPowers; 0 until the capabilities are read.
        /// </summary>
        public uint MaxPowerIndex { get; private set; }
        /// <summary>
        /// Power index to dBm, with contiguous keys from 1.
        /// </summary>
        public Dictionary<ushort, double> TransmitPowers { get; private set; }
        public ProfileConfiguration ProfileConfiguration { get; set; }
        public IReader Reader { get; set; }
        public RddCaptureEngine RDDCapture { get; set; }
        public RddCaptureEngine FDDCapture { get; set; }
        public LogFileEngine RDDLogFileEngine { get; set; }
        public LogFileEngine FDDLogFileEngine { get; set; }

        public bool RDDActive
        {
            get => rddActive;

            set
            {
                rddActive = value;
                NotifyPropertyChanged("RDDActive");
            }
        }
        #endregion

        #region Reader Queries
        public bool IsXArray()
        {
            return ReaderModel == ReaderModel.XArray || ReaderModel == ReaderModel.XArrayWM || ReaderModel == ReaderModel.XPortal;
        }

        public bool IsXSpan()
        {
            return ReaderModel == ReaderModel.XSpan;
        }

        /// <summary>
        /// The model, region and power table are all filled by the three Set methods; a name change
        /// resets the model and region.
        /// </summary>
        public bool AreReaderCapabilitiesKnown()
        {
            return ReaderModel != ReaderModel.Unknown && Region != RegulatoryRegionFactory.REGION_UNKNOWN && TransmitPowers.Count > 0;
        }

        /// <summary>
        /// Connects through the SDK and reads the model and the transmit power table.
        /// </summary>
        public bool SetReaderCapabilities(out string message)
        {
            bool success = false;
            message = string.Empty;
            try
            {
                Reader = ConcreteImpinjFactory.Instance.CreateImpinjReader(Name, Nickname);
                Reader.Connect();
                FeatureSet features = Reader.QueryFeatureSet();
                Reader.Disconnect();

                ReaderModel = features.ReaderModel;
                TransmitPowers = features.TxPowers.ToDictionary(power => power.Index, power => power.Dbm);
                MaxPowerIndex = TransmitPowers.Count > 0 ? TransmitPowers.Keys.Max() : 0u;
                success = true;
            }
            catch (OctaneSdkException error)
            {
                if (Reader.IsConnected)
                    Reader.Disconnect();
                message = "Unable to read the capabilities of reader '" + Name + "': " + error.Message;
            }
            return success;
        }

        /// <summary>
        /// Reads the LLRP capabilities; the message holds the LLRP errors on failure.
        /// </summary>
        public bool SetLLRPReaderCapabilities(out string message)
        {
            LLRPReaderAccess readerAccess = new LLRPReaderAccess(Name);
            bool success = readerAccess.LoadReaderCapabilitiesSettings();
            message = readerAccess.GetErrorMessages();
            return success;
        }

        /// <summary>
        /// Reads the reader configuration over LLRP and sets Region from its regulatory region.
        /// </summary>
        public bool SetReaderConfig(out string message)
        {
            LLRPReaderAccess readerAccess = new LLRPReaderAccess(Name);
            bool success = readerAccess.LoadReaderConfigSettings();
            if (success)
            {
                Region = readerAccess.regulatoryRegion.HasValue ? RegulatoryRegionFactory.get(readerAccess.regulatoryRegion.Value) : RegulatoryRegionFactory.REGION_UNKNOWN;
            }
            message = readerAccess.GetErrorMessages();
            return success;
        }
        #endregion

        public void StopRDDCapture()
        {
            if (RDDCapture != null)
            {
                RDDCapture.Stop();
            }
            if (FDDCapture != null)
            {
                FDDCapture.Stop();
            }
            RDDActive = false;
        }

        #region XML Generation and Parsing
        public XElement ToXElement()
        {
            return new XElement(ReaderSettingsXML.READER_NAME,
                XMLHandler.GetNewXElement(ReaderSettingsXML.READER_ACTIVE_NAME, IsActive),
                XMLHandler.GetNewXElement(ReaderSettingsXML.HOST_NAME, Name),
                XMLHandler.GetNewXElement(ReaderSettingsXML.NICK_NAME, Nickname),
                XMLHandler.GetNewXElement(ReaderSettingsXML.NICK_OVERIDDEN_NAME, NickNameOverridden),
                XMLHandler.GetNewXElement(ReaderSettingsXML.PROFILE_NAME, Profile),
                XMLHandler.GetNewXElement(ReaderSettingsXML.READER_TYPE, ReaderModel),
                XMLHandler.GetNewXElement(ReaderSettingsXML.REGION, Region.Name));
        }

        /// <summary>
        /// A missing or unknown model or region reads as unknown.
        /// </summary>
        public void FromXElement(XElement readerElement)
        {
            IsActive = XMLHandler.GetValue<bool>(readerElement.Element(ReaderSettingsXML.READER_ACTIVE_NAME), bool.TryParse);
            Name = XMLHandler.GetValue<string>(readerElement.Element(ReaderSettingsXML.HOST_NAME)) ?? string.Empty;
            Nickname = XMLHandler.GetValue<string>(readerElement.Element(ReaderSettingsXML.NICK_NAME)) ?? string.Empty;
            NickNameOverridden = XMLHandler.GetValue<bool>(readerElement.Element(ReaderSettingsXML.NICK_OVERIDDEN_NAME), bool.TryParse);
            Profile = XMLHandler.GetValue<string>(readerElement.Element(ReaderSettingsXML.PROFILE_NAME)) ?? string.Empty;
            ReaderModel = XMLHandler.GetValue<ReaderModel>(readerElement.Element(ReaderSettingsXML.READER_TYPE), Enum.TryParse);
            Region = RegulatoryRegionFactory.get(XMLHandler.GetValue<string>(readerElement.Element(ReaderSettingsXML.REGION)) ?? string.Empty);
        }
        #endregion

        /// <summary>
        /// The profile is deep copied; the reader, capture engines, logs and power table are
        /// shared with the original.
        /// </summary>
        public object Clone()
        {
            return new ReaderConfiguration()
            {
                Name = this.Name,
                Nickname = this.Nickname,
                NickNameOverridden = this.NickNameOverridden,
                Profile = this.Profile,
                IsActive = this.IsActive,
                IsNewRow = this.IsNewRow,
                ReaderModel = this.ReaderModel,
                Region = this.Region,
                MaxPowerIndex = this.MaxPowerIndex,
                TransmitPowers = this.TransmitPowers,
                ProfileConfiguration = (ProfileConfiguration)this.ProfileConfiguration.Clone(),
                Reader = this.Reader,
                RDDActive = this.RDDActive,
                RDDCapture = this.RDDCapture,
                FDDCapture = this.FDDCapture,
                RDDLogFileEngine = this.RDDLogFileEngine,
                FDDLogFileEngine = this.FDDLogFileEngine
            };
        }
    }
}
