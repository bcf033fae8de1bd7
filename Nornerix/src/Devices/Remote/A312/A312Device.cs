/*
 * Drives one RFID reader over a TCP or serial Connector and turns its binary protocol into method
 * calls and events. Connecting attaches a handler to the connector's state events. On Connected,
 * StartService builds an A312Protocol, reads and pushes the startup settings, and only then
 * forwards Connected to subscribers, calling Reconnect with a retry count when a step fails. Tag
 * commands set Action and post a packet. Protocol_ReceivePacket later routes each reply to an On
 * handler, which raises events through BeginInvoke and returns Action to Stop. Action, LastError,
 * m_isStopFlag and the held-input queue are shared between caller threads, the receive path and
 * thread-pool callbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Nornerix.Connectors;
using Nornerix.Connectors.Com;
using Nornerix.Connectors.Tcp;
using Nornerix.Connectors.Type;
using Nornerix.Connectors.Type.Events;
using Nornerix.Devices.Remote.A312.Protocol;
using Nornerix.Devices.Remote.A312.Protocol.Types;
using Nornerix.Devices.Remote.A312.Types;
using Nornerix.Rfid.Types;
using Nornerix.Rfid.Types.Events;
using Nornerix.Util;
using Nornerix.Util.Diagnostics;
using Nornerix.Util.System;

using ANetworkLib.Types;
using ANetworkLib.Utils;

namespace Nornerix.Devices.Remote.A312
{
    /// <summary>
    /// Driver for one reader over a Connector. Commands that start tag work (inventory, read,
    /// write, lock, kill, block write and erase, multi read) are posted without waiting. Their
    /// results arrive later through Protocol_ReceivePacket and are raised as events. Configuration
    /// calls are sent and wait for the reply. Every public call resets LastError first and sets it
    /// on failure, so read LastError right after the call that failed.
    /// </summary>
    public class A312Device : RemoteDevice
    {
        #region CONSTANT DECLARATION::

        protected const bool INV = false;
        protected const bool MRD = false;
        protected const bool ACS = false;
        protected const bool EVT = false;
        protected const bool STATE = false;

        /// <summary>
        /// Band table file. StartService loads it, or recreates it when it is missing or
        /// unreadable, and SetGlobalBandTable overwrites it with the caller's table. The name has
        /// no directory part, and neither method in this class adds one before handing it to
        /// XmlConfig or the table's Save.
        /// </summary>
        private const string GLOBAL_BAND_FILENAME = "GlobalBand.config";
        /// <summary>
        /// One constant with three uses: the byte length of an access password, the number of hex
        /// characters kept per requested word in OnReadTag, and the bytes in each 32-bit mask
        /// register word in the selection-mask methods. Changing it changes all three at once, so
        /// the wire layout of passwords and of mask words would shift together with the read
        /// trimming.
        /// </summary>
        private const int WORD_LEN = 4;
        /// <summary>
        /// Every constructor copies this into RetryCount. Reconnect increments its counter before
        /// comparing, so with 3 the first three failed starts each trigger a reconnect and the
        /// fourth gives up and closes the connector with the failure code.
        /// </summary>
        private const int DEFAULT_RETRY_COUNT = 3;
        /// <summary>
        /// Milliseconds that Reconnect sleeps between tearing down and reopening. The sleep runs on
        /// the thread that raised the connector's state event, and that thread is blocked for the
        /// whole delay, on top of the 500 ms HardReset pause inside Disconnect.
        /// </summary>
        private const int RECONNECT_DELAY_TIME = 1000;
        /// <summary>
        /// Number of selection-mask slots. GetSelectionMaskEx uses MAX_SELECT_MASK - 1 as a bit
        /// mask, which acts as a wrap into 0..7 only while this stays a power of two.
        /// SetSelectionMaskEx masks with a literal 0x07 rather than this constant, so the two must
        /// be kept in step by hand.
        /// </summary>
        public const int MAX_SELECT_MASK = 8;
        /// <summary>
        /// Upper bound in bits on a mask length read back by GetSelectionMaskEx. It also bounds
        /// that method's word loop at 32 register reads. SetSelectionMaskEx does not apply this
        /// bound to the length it writes.
        /// </summary>
        public const int MAX_MASK_LEN_BIT = 1024;

        #endregion

        #region MEMBER DECLARATION::

        /// <summary>
        /// Transport in use. The connector constructors set it and _Connect replaces it, while
        /// Disconnect sets it to null. ConnectState, Address, Port and ToString read it and fall
        /// back to defaults when it is null.
        /// </summary>
        private Connector m_Connector = null;
        /// <summary>
        /// Created by StartService once the link is up, and nulled by Disconnect. Every command and
        /// configuration method checks it first and fails with ERR_NOT_CONNECTED while it is null,
        /// so a null here is the driver's own meaning of not connected, separate from the
        /// connector's state.
        /// </summary>
        private A312Protocol m_Protocol = null;

        /// <summary>
        /// Created once per device and used for the += in _Connect and for the -= in Disconnect and
        /// Reconnect, so those calls remove the same handler that was attached.
        /// </summary>
        private EventHandler<ConnectStateEventArgs> m_fnConnectState = null;

        /// <summary>
        /// Used only for the removal in Disconnect. The subscription in StartService creates its
        /// own delegate for the same method.
        /// </summary>
        private A312Protocol.ReceivePacketHandler m_fnReceivePacket = null;

        /// <summary>
        /// Local copy of the last mask that SetSelectionMask got accepted, cleared in place by
        /// ClearSelectionMask. GetSelectionMask returns this object without asking the device, so
        /// it shows what this driver sent through SetSelectionMask and knows nothing of slots
        /// written through SetSelectionMaskEx.
        /// </summary>
        private RfidSelectMask m_SelectMask = null;

        /// <summary>
        /// Band table loaded by StartService or replaced by SetGlobalBandTable. It stays null until
        /// the first StartService. GetGlobalBand walks it to map the custom band register to an
        /// entry by Code.
        /// </summary>
        private GlobalBand[] m_aryGlobalBands = null;
        /// <summary>
        /// Cached band. It starts as Unknown and is set by GetGlobalBand and SetGlobalBand.
        /// SetSingleChannelFreq reads it to decide on the frequency flag and triggers a lookup
        /// first while it is Unknown.
        /// </summary>
        private GlobalBand m_GlobalBand = GlobalBand.Unknown;

        /// <summary>
        /// Word count of the most recent Read, kept for OnReadTag to trim the reply. Read requires
        /// Action to be Stop, so at most one read is in flight and one field is enough.
        /// </summary>
        private int m_nReadLen = 0;

        /// <summary>
        /// Attempts counted by Reconnect. Connect resets it, but a successful StartService does
        /// not, so failures in a later StartService under the same Connect continue from the
        /// earlier count.
        /// </summary>
        private int m_nRetryCount = 0;

        /// <summary>
        /// Set by StopAction while a stop round trip is in progress. OnAccess clears it, and so do
        /// StopAction's own failure paths. While it is set, input status packets go into
        /// m_quePackets instead of raising events. Writes happen under lock(this), and
        /// AsyncQueuedPacket also reads it under the lock.
        /// </summary>
        private bool m_isStopFlag = false;

        /// <summary>
        /// Input packets held while m_isStopFlag is set, in arrival order. Protocol_ReceivePacket
        /// fills it and AsyncQueuedPacket drains it one packet per call, with each enqueue, count
        /// check and dequeue done under lock(this).
        /// </summary>
        private Queue<RecvPacket> m_quePackets = new Queue<RecvPacket>();
        /// <summary>
        /// Cached callback for ThreadPool.QueueUserWorkItem, so each scheduling of
        /// AsyncQueuedPacket from OnAccess, the default dispatch branch or AsyncQueuedPacket itself
        /// reuses one delegate.
        /// </summary>
        private WaitCallback m_fnAsyncQueuedPacket;

        #endregion

        #region CONSTRUCTOR & DESTRUCTOR::

        /// <summary>
        /// Creates a device with no connector. Nothing can be sent until Connect,
        /// ConnectWIthNetwork or ConnectWithSerialPort has run and the connector has reported
        /// Connected. The four constructors set the same initial state: Action Stop, LastError
        /// success, no selection mask and RetryCount 3.
        /// </summary>
        public A312Device()
            : base(typeof(A312Device).Name)
        {
            m_Connector = null;
            m_Protocol = null;

            // Defaults until StartService reads the real values from the device: echo detection
            // off, an empty Version, an empty name, and a blank antenna parameter object that
            // GetAntParamEx later fills in place.
            AntennaEchoDetection = false;

            Version = new Version();
            DeviceName = string.Empty;

            AntennaParams = new AntParamExInfo();
            Action = ActionState.Stop;
            LastError = A312Result.ERR_SUCCESSFUL;

            UseSelectionMask = false;
            m_SelectMask = new RfidSelectMask();

            // The handler delegates are built once here, so the later += and -= calls in _Connect,
            // Disconnect and Reconnect work on the same instances for the life of the device.
            m_fnConnectState = new EventHandler<ConnectStateEventArgs>(Connector_ChangeConnectState);
            m_fnReceivePacket = new A312Protocol.ReceivePacketHandler(Protocol_ReceivePacket);

            m_aryGlobalBands = null;

            m_nReadLen = 0;

            RetryCount = DEFAULT_RETRY_COUNT;

            m_nRetryCount = 0;

            m_isStopFlag = false;

            m_fnAsyncQueuedPacket = new WaitCallback(AsyncQueuedPacket);
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, with name passed to the RemoteDevice
        /// base together with the type name.
        /// </summary>
        public A312Device(string name)
            : base(typeof(A312Device).Name, name)
        {
            m_Connector = null;
            m_Protocol = null;

            AntennaEchoDetection = false;

            Version = new Version();
            DeviceName = string.Empty;

            AntennaParams = new AntParamExInfo();
            Action = ActionState.Stop;
            LastError = A312Result.ERR_SUCCESSFUL;

            UseSelectionMask = false;
            m_SelectMask = new RfidSelectMask();

            m_fnConnectState = new EventHandler<ConnectStateEventArgs>(Connector_ChangeConnectState);
            m_fnReceivePacket = new A312Protocol.ReceivePacketHandler(Protocol_ReceivePacket);

            m_aryGlobalBands = null;

            RetryCount = DEFAULT_RETRY_COUNT;

            m_nRetryCount = 0;

            m_isStopFlag = false;

            m_fnAsyncQueuedPacket = new WaitCallback(AsyncQueuedPacket);
        }

        /// <summary>
        /// Stores connector without subscribing to its state events. That subscription happens only
        /// in _Connect, which also replaces m_Connector. Until then ConnectState, Address and Port
        /// report this connector, but no StartService runs for it.
        /// </summary>
        public A312Device(Connector connector)
            : base(typeof(A312Device).Name)
        {
            m_Connector = connector;
            m_Protocol = null;

            AntennaEchoDetection = false;

            Version = new Version();
            DeviceName = string.Empty;

            AntennaParams = new AntParamExInfo();
            Action = ActionState.Stop;
            LastError = A312Result.ERR_SUCCESSFUL;

            UseSelectionMask = false;
            m_SelectMask = new RfidSelectMask();

            m_fnConnectState = new EventHandler<ConnectStateEventArgs>(Connector_ChangeConnectState);
            m_fnReceivePacket = new A312Protocol.ReceivePacketHandler(Protocol_ReceivePacket);

            RetryCount = DEFAULT_RETRY_COUNT;

            m_nRetryCount = 0;

            m_isStopFlag = false;

            m_fnAsyncQueuedPacket = new WaitCallback(AsyncQueuedPacket);
        }

        /// <summary>
        /// Combines the named base with a stored connector. As with the connector-only constructor,
        /// no state handler is attached here, so StartService is reached only through a later
        /// Connect.
        /// </summary>
        public A312Device(string name, Connector connector)
            : base(typeof(A312Device).Name, name)
        {
            m_Connector = connector;
            m_Protocol = null;

            AntennaEchoDetection = false;

            Version = new Version();
            DeviceName = string.Empty;

            AntennaParams = new AntParamExInfo();
            Action = ActionState.Stop;
            LastError = A312Result.ERR_SUCCESSFUL;

            UseSelectionMask = false;
            m_SelectMask = new RfidSelectMask();

            m_fnConnectState = new EventHandler<ConnectStateEventArgs>(Connector_ChangeConnectState);
            m_fnReceivePacket = new A312Protocol.ReceivePacketHandler(Protocol_ReceivePacket);

            RetryCount = DEFAULT_RETRY_COUNT;

            m_nRetryCount = 0;

            m_isStopFlag = false;

            m_fnAsyncQueuedPacket = new WaitCallback(AsyncQueuedPacket);
        }

        #endregion

        #region PROPERTY IMPLEMENTATION::

        /// <summary>
        /// Firmware version, which GetVersion updates only when parsing succeeds. StartService uses
        /// the value returned from the same call to decide whether to apply the TX on/off default,
        /// which is sent only above V108.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Name from the last successful GetDevName or SetDevName. It is empty until StartService
        /// has read it from the device.
        /// </summary>
        public string DeviceName { get; private set; }

        /// <summary>
        /// Cached result of GetAntennaEchoDetection or SetAntennaEchoDetection. Reading the
        /// property does not query the device.
        /// </summary>
        public bool AntennaEchoDetection { get; private set; }

        /// <summary>
        /// One instance for the device's lifetime. GetAntParamEx fills it through SetParamInfo and
        /// returns this same object, and StartService then marks its enabled antennas as used.
        /// </summary>
        public AntParamExInfo AntennaParams { get; private set; }

        /// <summary>
        /// Current command state. A tag command sets it to a busy value before its packet is
        /// posted. StopAction, the reply handlers and a failed post return it to Stop. Each tag
        /// command refuses to start unless it is Stop, and the reply handlers drop packets once it
        /// is Stop.
        /// </summary>
        public ActionState Action { get; private set; }

        /// <summary>
        /// Result code of the last call, an A312Result value. Some methods return a value that
        /// could also be a valid zero or false, such as the register reads, GetRfidAdjCw,
        /// GetAntennaEchoDetection and GetDigitalInputStatus. For these, only this property tells
        /// success from failure.
        /// </summary>
        public uint LastError { get; private set; }

        /// <summary>
        /// Set to true when SetSelectionMask succeeds and to false when ClearSelectionMask
        /// succeeds. SetSelectionMaskEx does not change it.
        /// </summary>
        public bool UseSelectionMask { get; private set; }

        /// <summary>
        /// Null connector means Disconnect. Otherwise this is the connector's own state, in every
        /// branch.
        /// </summary>
        public ConnectState ConnectState
        {
            get
            {
                if (m_Connector == null)
                    return ConnectState.Disconnect;
                if (m_Connector.State == ConnectState.Connected)
                {
                    return m_Connector.State;
                }
                return m_Connector.State;
            }
        }

        /// <summary>
        /// Empty string when no connector is assigned.
        /// </summary>
        public string Address { get { return m_Connector?.Address ?? string.Empty; } }

        /// <summary>
        /// 0 when no connector is assigned.
        /// </summary>
        public int Port { get { return m_Connector == null ? 0 : m_Connector.Port; } }

        /// <summary>
        /// Number of reconnects Reconnect allows after a failed StartService before it gives up.
        /// Every constructor sets it to DEFAULT_RETRY_COUNT. With 0, the first failure is final,
        /// because the counter becomes 1 and 1 &gt; 0.
        /// </summary>
        public int RetryCount { get; set; }

        #endregion

        #region EVENT::

        /// <summary>
        /// Raised synchronously from Connector_ChangeConnectState on the thread the connector
        /// raises its state event on, unlike the tag and input events, which go through
        /// BeginInvoke. Connected arrives only after StartService has finished, so handlers can
        /// send commands right away.
        /// </summary>
        public event EventHandler<ConnectStateEventArgs> ChangeConnectState;

        /// <summary>
        /// One event per tag record reported during InventoryOnce or Inventory. It carries the PC
        /// and EPC as hex, the RSSI and the antenna number.
        /// </summary>
        public event EventHandler<InventoryEventArgs> InventoryTag;

        /// <summary>
        /// One event per tag record of MultReadMemory. It carries the PC and EPC as hex, the bank,
        /// that bank's data as hex and the antenna number.
        /// </summary>
        public event EventHandler<MultiReadTagEventArgs> MultiReadTag;

        /// <summary>
        /// Carries the completion of each access-type command and the stop of an inventory or multi
        /// read. Read results come through here as well, either as a numeric result code or as the
        /// hex data string.
        /// </summary>
        public event EventHandler<AccessResultEventArgs> AccessResult;

        /// <summary>
        /// Raised for the reader's own digital input packet, either at once or later from
        /// AsyncQueuedPacket if the packet arrived while a stop was pending.
        /// </summary>
        public event EventHandler<ChangeInputStatusEventArgs> ChangeInputStatus;

        /// <summary>
        /// Like ChangeInputStatus but for the five external inputs, with the same holding rule
        /// while a stop is pending.
        /// </summary>
        public event EventHandler<ChangeExtInputStatusEventArgs> ChangeExtInputStatus;

        #endregion

        #region INTERFACE IMPLEMENTATION::

        #region Power Control

        /// <summary>
        /// The return value reflects only whether the connector's Connect call succeeded. Commands
        /// need m_Protocol, which StartService creates from the connector's Connected event, so
        /// callers should wait for ChangeConnectState with Connected before sending anything. The
        /// retry counter is reset through Connect.
        /// </summary>
        public bool ConnectWIthNetwork(string hostName, int port)
        {
            if (!Connect(ConnectType.TcpClient, hostName, port))
            {
                ATrace.e(TAG, true, "ERROR. ConnectWIthNetwork([{0}], {1}) - Failed to connect device with network", hostName, port);
                return false;
            }
            ATrace.i(TAG, true, "INFO. ConnectWIthNetwork([{0}], {1})", hostName, port);
            return true;
        }

        /// <summary>
        /// Same flow as the network variant. baudRate travels through Connect's port parameter into
        /// the SerialPortConnector constructor.
        /// </summary>
        public bool ConnectWithSerialPort(string portName, int baudRate)
        {
            if (!Connect(ConnectType.SerialPort, portName, baudRate))
            {
                ATrace.e(TAG, true, "ERROR. ConnectWithSerialPort([{0}], {1}) - Failed to connect device with serial port", portName, baudRate);
                return false;
            }
            ATrace.i(TAG, true, "INFO. ConnectWithSerialPort([{0}], {1})", portName, baudRate);
            return true;
        }

        /// <summary>
        /// Public entry point. It zeroes the retry counter so this connect attempt gets the full
        /// RetryCount of reconnects, then builds and opens the connector. Reconnect calls _Connect
        /// directly, so its counting carries on across retries.
        /// </summary>
        public bool Connect(ConnectType type, string name, int port)
        {
            m_nRetryCount = 0;

            return _Connect(type, name, port);
        }

        /// <summary>
        /// Replaces m_Connector without detaching or closing a previous one. Callers must
        /// disconnect first or the old handler stays subscribed. A ConnectType other than TCP or
        /// serial leaves m_Connector unchanged (possibly null) before it is used.
        /// </summary>
        private bool _Connect(ConnectType type, string name, int port)
        {
            switch (type)
            {
                case ConnectType.TcpClient:
                    {
                        TcpConnector connector = new TcpConnector(name, port);
                        m_Connector = connector;
                        break;
                    }
                case ConnectType.SerialPort:
                    {
                        SerialPortConnector connector = new SerialPortConnector(name, port);
                        m_Connector = connector;
                        break;
                    }
            }
            // The state handler is attached before Connect, so a Connected event raised during or
            // right after Connect already reaches Connector_ChangeConnectState and starts
            // StartService.
            m_Connector.ChangeConnectState += m_fnConnectState;

            // On a false return the handler stays attached and m_Connector still refers to the new
            // connector. Reconnect relies on that when it reports a failed reconnect through
            // m_Connector.
            if (!m_Connector.Connect())
            {
                ATrace.e(TAG, true, "ERROR. _Connect({0}, [{1}], {2}) - Failed to connect device", type, name, port);
                return false;
            }
            ATrace.i(TAG, true, "INFO. _Connect({0}, [{1}], {2})", type, name, port);

            return true;
        }

        /// <summary>
        /// Connecting and Disconnect are forwarded to subscribers as they come. Connected is
        /// forwarded only after StartService succeeds, so subscribers first see Connected once the
        /// device is initialised. A failing StartService reconnects instead and raises nothing
        /// here.
        /// </summary>
        private void Connector_ChangeConnectState(object sender, ConnectStateEventArgs e)
        {
            ATrace.i(TAG, true, "INFO. Connector_ChangeConnectState([{0}])", e);

            switch (e.State)
            {
                case ConnectState.Connecting:
                    {
                        if (ChangeConnectState != null)
                            ChangeConnectState(this, e);

                        // Connecting is forwarded before the result is checked, so subscribers see
                        // the failed attempt and then the Disconnect it causes.
                        if (e.Result != 0)
                        {
                            ATrace.e(TAG, true, "ERROR. Connector_ChangeConnectState([{0}]) - Failed to connecting", e);
                            // The connector's own error code is handed back into its Disconnect as
                            // the result.
                            m_Connector.Disconnect(false, e.Result);
                        }
                        break;
                    }
                // A nonzero result on Connected means the link did not come up properly. The
                // connector is closed with that code and StartService is not attempted.
                case ConnectState.Connected:
                    {
                        if (e.Result != 0)
                        {
                            ATrace.e(TAG, true, "ERROR. Connector_ChangeConnectState([{0}]) - Failed to connected", e);
                            m_Connector.Disconnect(false, e.Result);
                            break;
                        }

                        // StartService runs synchronously on this event thread. That includes its
                        // blocking request and reply exchanges, its 500 ms pauses and, on failure,
                        // Reconnect with its own 1000 ms delay and a fresh connector.
                        if (!StartService())
                        {
                            ATrace.e(TAG, true, "ERROR. Connector_ChangeConnectState([{0}]) - Failed to start service", e);
                            // Returning here skips the forwarding below, so subscribers do not see
                            // Connected for the failed attempt. By this point Reconnect has either
                            // opened a new connector or closed this one.
                            return;
                        }

                        if (ChangeConnectState != null)
                            ChangeConnectState(this, e);
                        break;
                    }

                // Forwarded for each Disconnect the connector reports while this handler is
                // attached. That includes ones the driver causes itself in the Connecting and
                // Connected branches and in Reconnect's give-up path.
                case ConnectState.Disconnect:
                    {
                        ATrace.i(TAG, true, "INFO. Connector_ChangeConnectState([{0}])", e);

                        if (ChangeConnectState != null)
                            ChangeConnectState(this, e);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on the connector's Connected event and brings the device to a usable state, in
        /// order: load the band table, start the protocol, then query version, name, echo detection
        /// and antenna parameters. On echo-detecting units it also pushes the antenna enable set,
        /// and on newer firmware it sets the TX on/off default. Any failed step triggers Reconnect
        /// with a step-specific negative code, which the connector receives as the disconnect
        /// result once retries run out.
        /// </summary>
        internal bool StartService()
        {
            GlobalBandTable config;
            try
            {
                // A missing or unreadable GlobalBand.config is replaced by a default table, which
                // is also written back to disk. Startup therefore never fails on the band file,
                // but a corrupt file is silently overwritten.
                config = XmlConfig.Load(GLOBAL_BAND_FILENAME, typeof(GlobalBandTable)) as GlobalBandTable;
                if (config == null)
                {
                    config = new GlobalBandTable();
                    config.Save(GLOBAL_BAND_FILENAME);
                }
            }
            catch (System.Exception)
            {
                config = new GlobalBandTable();
                config.Save(GLOBAL_BAND_FILENAME);
            }
            // The band table is reloaded on every StartService, including each retry, so a table
            // saved through SetGlobalBandTable takes effect on the next connect or reconnect.
            m_aryGlobalBands = config.GlobalBands;

            // A new protocol object is built on every start, including each retry. The one from a
            // failed attempt is stopped and dropped by Disconnect inside Reconnect.
            m_Protocol = new A312Protocol(m_Connector);
            // The handler is attached as a new delegate instance, while Disconnect detaches
            // m_fnReceivePacket. Delegate equality is by target and method, so the removal still
            // matches this subscription.
            m_Protocol.ReceivePacket += new A312Protocol.ReceivePacketHandler(Protocol_ReceivePacket);

            // Start has to succeed before the queries below, because each of them goes through
            // this protocol object with SendPacket.
            if (!m_Protocol.Start())
            {
                ATrace.e(TAG, true, "ERROR. StartService() - Failed to start protocol service");
                Reconnect(ConnResult.FailStartCommService);
                return false;
            }

            // Each query below sets LastError and caches its result in a property (Version,
            // DeviceName, AntennaEchoDetection, AntennaParams). The failure trace reads LastError
            // left by the call that just failed.
            Version version = GetVersion();
            if (version == null)
            {
                ATrace.e(TAG, true, "ERROR. StartService() - Failed to get firmware version [{0}]", A312Result.ToString(LastError));
                Reconnect(ConnResult.FailGetVersion);
                return false;
            }

            // An empty name counts as a failed step here, although GetDevName reports success for
            // a reply that decodes to an empty string.
            string devName = GetDevName();
            if (string.IsNullOrEmpty(devName))
            {
                ATrace.e(TAG, true, "ERROR. StartService() - Failed to get device name [{0}]", A312Result.ToString(LastError));
                Reconnect(ConnResult.FailGetDevName);
                return false;
            }

            // GetAntennaEchoDetection returns false on failure too, so success is judged by
            // LastError rather than by the return value.
            bool isAntennaEchoDetection = GetAntennaEchoDetection();
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. StartService() - Failed to get antenna echo detection [{0}]", A312Result.ToString(LastError));
                Reconnect(ConnResult.FailGetEchoDetectAntenna);
                return false;
            }

            // GetAntParamEx combines four reads with a 500 ms pause between the first two. It
            // fills the shared AntennaParams object, which the echo-detection branch below then
            // changes.
            AntParamExInfo antennaParams = GetAntParamEx();
            if (antennaParams == null)
            {
                ATrace.e(TAG, true, "ERROR. StartService() - Failed to get antenna parameters [{0}]", A312Result.ToString(LastError));
                Reconnect(ConnResult.FailGetAntParamEx);
                return false;
            }
            // With echo detection on, antennas that detected an echo are marked used and pushed to
            // the device. If none answered, the connection is treated as failed with code -1013.
            if (isAntennaEchoDetection)
            {
                antennaParams.SetAntennaDetection();
                if (antennaParams.Enabled == false)
                {
                    ATrace.e(TAG, true, "ERROR. StartService() - Failed to invalid all anteanna [{0}]", A312Result.ToString(LastError));
                    Reconnect(ConnResult.InvalidAntenna);
                    return false;
                }
                // Enabled antennas are marked Used before the set is converted with GetParamInfo
                // and written back through SetAntParam.
                foreach (AntParamEx antenna in antennaParams)
                {
                    if (antenna.Enabled)
                        antenna.Used = true;
                }
                if (!SetAntParam(antennaParams.GetParamInfo()))
                {
                    ATrace.e(TAG, true, "ERROR. StartService() - Failed to set antenna parameters [{0}]", A312Result.ToString(LastError));
                    Reconnect(ConnResult.FailSetAntParam);
                    return false;
                }
            }

            // The TX on/off default of enabled, 50 on and 150 off is applied only to firmware
            // above V108. Older firmware is left as it is.
            if (version > A312Ver.V108)
            {
                // The on and off times come from A312Const defaults, and SetTxOnOffTime sends them
                // as 16-bit values.
                RfidTxOnOffTimeInfo onOffTime = new RfidTxOnOffTimeInfo(true, A312Const.DEFAULT_TX_ON_TIME, A312Const.DEFAULT_TX_OFF_TIME);
                if (!SetTxOnOffTime(onOffTime))
                {
                    ATrace.e(TAG, true, "ERROR. StartService() - Failed to set default tx on/off time [{0}]", A312Result.ToString(LastError));
                    Reconnect(ConnResult.FailInit);
                    return false;
                }
            }

            ATrace.i(TAG, true, "INFO. StartService()");
            return true;
        }

        /// <summary>
        /// Closes the session from the caller's side. It sends a reader reset first, so a connected
        /// reader is reset each time this is called.
        /// </summary>
        public void Disconnect()
        {
            Disconnect(0);
        }

        /// <summary>
        /// Tears down in order. HardReset goes first while the protocol is still up, then the
        /// protocol stops and the link closes. The result argument is not used here. The early
        /// return makes a second call a no-op.
        /// </summary>
        private void Disconnect(int result)
        {
            if (m_Protocol == null && m_Connector == null)
                return;

            // HardReset sleeps 500 ms after posting, so every Disconnect (and each Reconnect)
            // blocks at least that long while connected.
            HardReset();

            // m_Protocol is nulled here, so each command and configuration call after this fails
            // with ERR_NOT_CONNECTED until a new StartService has run.
            if (m_Protocol != null)
            {
                m_Protocol.Stop();
                m_Protocol.Dispose();
                m_Protocol.ReceivePacket -= m_fnReceivePacket;
                m_Protocol = null;
            }
            // On the public path the state handler is still attached when the connector is closed,
            // so a Disconnect event raised by that call reaches subscribers. Reconnect removes the
            // handler beforehand.
            if (m_Connector != null)
            {
                m_Connector.Disconnect(true, 0);
                m_Connector.ChangeConnectState -= m_fnConnectState;
                m_Connector = null;
            }

            ATrace.i(TAG, true, "INFO. Disconnect()");
        }

        /// <summary>
        /// Counts attempts across the whole connect cycle. m_nRetryCount is reset only by the
        /// public Connect. Once it passes RetryCount (default 3), the connector is just
        /// disconnected with the failure code, which raises the Disconnect event. Otherwise the
        /// device tears down, waits 1000 ms and opens a fresh connector to the same type, address
        /// and port. The new connector's Connected event re-enters StartService, so retries nest
        /// through events, not through a loop.
        /// </summary>
        private void Reconnect(int result)
        {
            m_nRetryCount++;
            if (m_nRetryCount > RetryCount)
            {
                // Giving up leaves the handler attached, so the Disconnect event carrying the
                // failure code is forwarded to ChangeConnectState.
                m_Connector.Disconnect(false, result);
            }
            else
            {
                // The endpoint is captured before Disconnect, because Disconnect nulls
                // m_Connector.
                ConnectType type = m_Connector.Type;
                string address = m_Connector.Address;
                int port = m_Connector.Port;

                // The handler is unhooked first, so this teardown's Disconnect event is not
                // forwarded to ChangeConnectState as a real disconnect while retrying.
                m_Connector.ChangeConnectState -= m_fnConnectState;

                // The full teardown runs here, including the reader reset over the half-started
                // protocol and its 500 ms wait, before the 1000 ms delay below.
                Disconnect(result);

                System.Threading.Thread.Sleep(RECONNECT_DELAY_TIME);

                if (!_Connect(type, address, port))
                {
                    ATrace.e(TAG, true, "ERROR. Reconnect() - Failed to reconnect connect");
                    // After a failed reconnect, m_Connector is the new connector that _Connect
                    // created, so the failure code is reported through it.
                    m_Connector.Disconnect(false, result);
                    return;
                }
            }

            ATrace.i(TAG, true, "INFO. Reconnect()");
        }

        #endregion

        #region Commands

        /// <summary>
        /// Starts a single inventory round. Success means the packet was posted. Tags arrive as
        /// InventoryTag events, and the end of the round arrives as an AccessResult with
        /// ActionState.Stop when the device reports an end status.
        /// </summary>
        public bool InventoryOnce()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. InventoryOnce() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            // Only one tag command may run at a time. A caller has to wait for the command's
            // AccessResult, or call StopAction, before starting another one.
            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. InventoryOnce() - Failed to busy device [{0}]", A312Result.ToString(LastError));
                return false;
            }

            // Action is set before posting, so a reply that arrives at once is not dropped by the
            // Action == Stop check in the handler. A posting failure below puts it back to Stop.
            Action = ActionState.InventoryOnce;

            uint result;
            // A nonzero code from PostPacket becomes LastError, and Action is restored so that the
            // next command is not refused as busy.
            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_INVENTORY_ONCE)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. InventoryOnce() - Failed to send inventory once command [{0}]", A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. InventoryOnce()");
            return true;
        }

        /// <summary>
        /// Starts a continuous inventory. It runs until StopAction posts the stop command or the
        /// device itself reports an end status, which OnInventory turns into an AccessResult with
        /// ActionState.Stop.
        /// </summary>
        public bool Inventory()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. Inventory() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. Inventory() - Failed to busy device [{0}]", A312Result.ToString(LastError));
                return false;
            }

            // Inventory lets OnInventory accept tag packets, and StopAction uses the same value to
            // choose CMD_PC_STOP_INVENTORY.
            Action = ActionState.Inventory;

            uint result;
            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_START_INVENTORY)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. Inventory() - Failed to send inventory command [{0}]", A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. Inventory()");
            return true;
        }

        /// <summary>
        /// Starts a repeating select-and-read that reports bank data for each tag through
        /// MultiReadTag. Offsets and lengths are per bank, and the read keeps running until
        /// StopAction or a nonzero status from the device.
        /// </summary>
        public bool MultReadMemory(bool readReserved, int reservedOffset, int reservedLength,
                        bool readTid, int tidOffset, int tidLength,
                        bool readUser, int userOffset, int userLength, string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. MultReadMemory({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, [{9}]) - Failed to invalid connection [{10}]", readReserved, reservedOffset, reservedLength, readTid, tidOffset, tidLength, readUser, userOffset, userLength, password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. MultReadMemory({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, [{9}]) - Failed to busy device [{10}]", readReserved, reservedOffset, reservedLength, readTid, tidOffset, tidLength, readUser, userOffset, userLength, password, A312Result.ToString(LastError));
                return false;
            }

            // With no bank selected the option byte would be 0, so the call is rejected with
            // ERR_INVALID_PARAM before Action changes.
            if (readReserved == false && readTid == false && readUser == false)
            {
                LastError = A312Result.ERR_INVALID_PARAM;
                ATrace.e(TAG, true, "ERROR. MultReadMemory({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, [{9}]) - Failed to invalid parameter [{10}]", readReserved, reservedOffset, reservedLength, readTid, tidOffset, tidLength, readUser, userOffset, userLength, password, A312Result.ToString(LastError));
                return false;
            }

            // MultiRead makes StopAction send CMD_PC_STOP_SELECT_AUTO_READ instead of the
            // inventory stop.
            Action = ActionState.MultiRead;

            // Option bits: 0x01 reserved, 0x04 TID, 0x08 user. For example, TID and user together
            // gives 0x0C. The two zero bytes after the reserved range fill the EPC slot, which is
            // never requested.
            byte option = (byte)((readReserved ? 0x01 : 0x00) + (readTid ? 0x04 : 0x00) + (readUser ? 0x08 : 0x00));
            byte[] data;

            // Missing password becomes four zero bytes (WORD_LEN). The same rule applies to every
            // access command below.
            if (string.IsNullOrEmpty(password))
                data = new byte[WORD_LEN];
            else
                data = HexUtil.GetBytes(password, WORD_LEN);

            PacketBuilder builder = new PacketBuilder(true);

            builder.Write(option);
            // Offsets and lengths are truncated to one byte each, so values above 255 wrap
            // silently.
            builder.Write((byte)reservedOffset);
            builder.Write((byte)reservedLength);
            builder.Write((byte)0);
            builder.Write((byte)0);
            builder.Write((byte)tidOffset);
            builder.Write((byte)tidLength);
            builder.Write((byte)userOffset);
            builder.Write((byte)userLength);
            // The four password bytes go last, after the nine option and range bytes, for a
            // 13-byte payload.
            builder.Write(data);

            data = builder.GetBytes();

            uint result;
            // Replies to CMD_PC_START_SELECT_AUTO_READ are routed by Protocol_ReceivePacket to
            // OnMultiReadTag.
            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_START_SELECT_AUTO_READ, data)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. MultReadMemory({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, [{9}]) - Failed to send inventory command [{10}]", readReserved, reservedOffset, reservedLength, readTid, tidOffset, tidLength, readUser, userOffset, userLength, password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. MultReadMemory({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, [{9}])", readReserved, reservedOffset, reservedLength, readTid, tidOffset, tidLength, readUser, userOffset, userLength, password);
            return true;
        }

        /// <summary>
        /// Cancels the tag command that is running. True means the stop was posted or, for the
        /// local-only states, that Action was reset. The stop's completion arrives as an
        /// AccessResult from OnAccess, which also clears m_isStopFlag and replays held input
        /// packets.
        /// </summary>
        public bool StopAction()
        {
            // The flag is raised before anything else. Input packets that arrive while the stop
            // round-trip is in flight are then queued instead of raised out of order.
            lock (this)
            {
                m_isStopFlag = true;
            }

            // LastError is reset after the flag, so a concurrent input packet already sees the
            // stop as pending even if this call then fails and clears the flag again.
            LastError = A312Result.ERR_SUCCESSFUL;

            // Each early failure clears the flag again. Otherwise input events would stay held
            // with no OnAccess coming to release them.
            if (m_Protocol == null)
            {
                lock (this)
                {
                    m_isStopFlag = false;
                }
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. StopAction() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            if (Action == ActionState.Stop)
            {
                lock (this)
                {
                    m_isStopFlag = false;
                }
                // Stopping an idle device is reported with ERR_DEVICIE_BUSY, not a separate idle
                // code. Callers cannot tell "already stopped" from "busy" by LastError alone.
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. StopAction() - Failed to not action device [{0}]", A312Result.ToString(LastError));
                return false;
            }

            // Action is set to Stop before the stop command is posted. Late tag replies are then
            // dropped by the handlers' Action == Stop checks, while the stop reply itself is let
            // through by OnAccess.
            ActionState oldState = Action;
            Action = ActionState.Stop;

            uint result;
            // The switch uses the state captured before the reset, since Action now reads Stop.
            switch (oldState)
            {
                case ActionState.InventoryOnce:
                case ActionState.Inventory:
                case ActionState.BlockErase:
                case ActionState.BlockWrite:
                case ActionState.Kill:
                case ActionState.Lock:
                case ActionState.Read:
                case ActionState.Write:
                    {
                        // Inventories and each single-tag access share CMD_PC_STOP_INVENTORY. Its
                        // reply goes to OnAccess, where GetAction maps it to Stop, so subscribers
                        // see an AccessResult with ActionState.Stop. On a posting failure Action
                        // is left at Stop.
                        if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_STOP_INVENTORY)) != A312Result.ERR_SUCCESSFUL)
                        {
                            ATrace.e(TAG, true, "ERROR. StopAction() - Failed to send stop inventory command [{0}]", A312Result.ToString(result));
                            lock (this)
                            {
                                m_isStopFlag = false;
                            }
                            LastError = result;
                            return false;
                        }
                        break;
                    }
                // These states have no device-side loop to cancel, so only the local state is
                // reset. No packet is sent, and m_isStopFlag stays set until some later OnAccess
                // clears it.
                case ActionState.TagRead:
                case ActionState.TagWrite:
                case ActionState.CheckPassword:
                    {
                        break;
                    }
                // MultiRead has its own stop command. Its reply is likewise let through OnAccess
                // while Action is Stop.
                case ActionState.MultiRead:
                    {
                        if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_STOP_SELECT_AUTO_READ)) != A312Result.ERR_SUCCESSFUL)
                        {
                            ATrace.e(TAG, true, "ERROR. StopAction() - Failed to send stop select auto read command [{0}]", A312Result.ToString(result));
                            lock (this)
                            {
                                m_isStopFlag = false;
                            }
                            LastError = result;
                            return false;
                        }
                        break;
                    }
            }
            ATrace.i(TAG, true, "INFO. StopAction()");
            return true;
        }

        /// <summary>
        /// Reads length words from bank at offset. The data, or a one-byte result code, comes back
        /// later from OnReadTag as an AccessResult with ActionState.Read.
        /// </summary>
        public bool Read(BankType bank, int offset, int length, string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. Read({0}, {1}, {2}, [{3}]) - Failed to invalid connection [{4}]", bank, offset, length, password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. Read({0}, {1}, {2}, [{3}]) - Failed to busy device [{4}]", bank, offset, length, password, A312Result.ToString(LastError));
                return false;
            }

            Action = ActionState.Read;

            uint result;

            byte[] data;
            if (string.IsNullOrEmpty(password))
                data = new byte[WORD_LEN];
            else
                data = HexUtil.GetBytes(password, WORD_LEN);

            // The requested word count is kept so OnReadTag can trim the hex reply to 4 hex
            // characters per word. Example: length 3 keeps the first 12 characters.
            m_nReadLen = length;

            PacketBuilder builder = new PacketBuilder(true);

            // Payload: the bank byte, a 16-bit offset, a length byte, then the four-byte password,
            // 8 bytes in all.
            builder.Write((byte)bank);
            // The offset goes out as a ushort and the length as a byte. Larger values wrap
            // silently.
            builder.Write((ushort)offset);
            builder.Write((byte)length);
            builder.Write(data);

            data = builder.GetBytes();

            // CMD_PC_READ_TAG replies are routed to OnReadTag, which needs m_nReadLen set above
            // before it sees the reply.
            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_READ_TAG, data)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. Read({0}, {1}, {2}, [{3}]) - Failed to send read tag command [{4}]", bank, offset, length, password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. Read({0}, {1}, {2}, [{3}])", bank, offset, length, password);
            return true;
        }

        /// <summary>
        /// Writes hex data into bank at offset. length is sent as given and is not compared with
        /// the number of bytes in data. The completion arrives through OnAccess as an AccessResult
        /// with ActionState.Write and the device's first result byte.
        /// </summary>
        public bool Write(BankType bank, int offset, int length, string data, string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. Write({0}, {1}, {2}, [{3}], [{4}]) - Failed to invalid connection [{5}]", bank, offset, length, data, password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. Write({0}, {1}, {2}, [{3}], [{4}]) - Failed to busy device [{5}]", bank, offset, length, data, password, A312Result.ToString(LastError));
                return false;
            }

            Action = ActionState.Write;

            uint result;

            byte[] temp;
            if (string.IsNullOrEmpty(password))
                temp = new byte[WORD_LEN];
            else
                temp = HexUtil.GetBytes(password, WORD_LEN);

            // data is converted from hex text, and its bytes follow the password, so the payload
            // is 8 header and password bytes plus the data.
            byte[] tempData = HexUtil.GetBytes(data);

            PacketBuilder builder = new PacketBuilder(true);

            builder.Write((byte)bank);
            builder.Write((ushort)offset);
            builder.Write((byte)length);
            builder.Write(temp);
            builder.Write(tempData);

            temp = builder.GetBytes();

            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_WRITE_TAG, temp)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. Write({0}, {1}, {2}, [{3}], [{4}]) - Failed to send write tag command [{5}]", bank, offset, length, data, password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. Write({0}, {1}, {2}, [{3}], [{4}])", bank, offset, length, data, password);
            return true;
        }

        /// <summary>
        /// Applies a lock action to a memory block. action and block are each sent as one byte cast
        /// from their enum values, followed by the four-byte password, 6 bytes in all.
        /// </summary>
        public bool Lock(LockAction action, LockBlock block, string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. Lock({0}, {1}, [{2}]) - Failed to invalid connection [{3}]", action, block, password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. Lock({0}, {1}, [{2}]) - Failed to busy device [{3}]", action, block, password, A312Result.ToString(LastError));
                return false;
            }

            Action = ActionState.Lock;

            uint result;

            byte[] temp;
            if (string.IsNullOrEmpty(password))
                temp = new byte[WORD_LEN];
            else
                temp = HexUtil.GetBytes(password, WORD_LEN);

            PacketBuilder builder = new PacketBuilder(true);

            builder.Write((byte)action);
            builder.Write((byte)block);
            builder.Write(temp);

            temp = builder.GetBytes();

            // The reply is handled by OnAccess and reported as ActionState.Lock.
            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_LOCK_TAG, temp)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. Lock({0}, {1}, [{2}]) - Failed to send block erase command [{3}]", action, block, password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. Lock({0}, {1}, [{2}])", action, block, password);
            return true;
        }

        /// <summary>
        /// Kills a tag with the given password. The payload is only the four password bytes, which
        /// are four zero bytes when no password is given.
        /// </summary>
        public bool Kill(string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. Kill([{0}]) - Failed to invalid connection [{1}]", password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. Kill([{0}]) - Failed to busy device [{1}]", password, A312Result.ToString(LastError));
                return false;
            }

            Action = ActionState.Kill;

            uint result;

            byte[] data;
            if (string.IsNullOrEmpty(password))
                data = new byte[WORD_LEN];
            else
                data = HexUtil.GetBytes(password, WORD_LEN);

            PacketBuilder builder = new PacketBuilder(true);

            builder.Write(data);

            data = builder.GetBytes();

            // The reply is handled by OnAccess and reported as ActionState.Kill.
            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_KILL_TAG, data)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. Kill([{0}]) - Failed to send block erase command [{1}]", password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. Kill([{0}])", password);
            return true;
        }

        /// <summary>
        /// Same payload layout as Write but sent as CMD_PC_BLOCK_WRITE. Its completion is reported
        /// through OnAccess as ActionState.BlockWrite.
        /// </summary>
        public bool BlockWrite(BankType bank, int offset, int length, string data, string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. BlockWrite({0}, {1}, {2}, [{3}], [{4}]) - Failed to invalid connection [{5}]", bank, offset, length, data, password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. BlockWrite({0}, {1}, {2}, [{3}], [{4}]) - Failed to busy device [{5}]", bank, offset, length, data, password, A312Result.ToString(LastError));
                return false;
            }

            Action = ActionState.BlockWrite;

            uint result;

            byte[] temp;
            if (string.IsNullOrEmpty(password))
                temp = new byte[WORD_LEN];
            else
                temp = HexUtil.GetBytes(password, WORD_LEN);

            byte[] tempData = HexUtil.GetBytes(data);

            PacketBuilder builder = new PacketBuilder(true);

            builder.Write((byte)bank);
            builder.Write((ushort)offset);
            builder.Write((byte)length);
            builder.Write(temp);
            builder.Write(tempData);

            temp = builder.GetBytes();

            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_BLOCK_WRITE, temp)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. BlockWrite({0}, {1}, {2}, [{3}], [{4}]) - Failed to send block write command [{5}]", bank, offset, length, data, password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. BlockWrite({0}, {1}, {2}, [{3}], [{4}])", bank, offset, length, data, password);
            return true;
        }

        /// <summary>
        /// Same header as Read (bank, 16-bit offset, length byte, password) with no data, sent as
        /// CMD_PC_BLOCK_ERASE. OnAccess reports it as ActionState.BlockErase.
        /// </summary>
        public bool BlockErase(BankType bank, int offset, int length, string password)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. BlockErase({0}, {1}, {2}, [{3}]) - Failed to invalid connection [{4}]", bank, offset, length, password, A312Result.ToString(LastError));
                return false;
            }

            if (Action != ActionState.Stop)
            {
                LastError = A312Result.ERR_DEVICIE_BUSY;
                ATrace.e(TAG, true, "ERROR. BlockErase({0}, {1}, {2}, [{3}]) - Failed to busy device [{4}]", bank, offset, length, password, A312Result.ToString(LastError));
                return false;
            }

            Action = ActionState.BlockErase;

            uint result;

            byte[] temp;
            if (string.IsNullOrEmpty(password))
                temp = new byte[WORD_LEN];
            else
                temp = HexUtil.GetBytes(password, WORD_LEN);

            PacketBuilder builder = new PacketBuilder(true);

            builder.Write((byte)bank);
            builder.Write((ushort)offset);
            builder.Write((byte)length);
            builder.Write(temp);

            temp = builder.GetBytes();

            if ((result = m_Protocol.PostPacket(A312Command.CMD_PC_BLOCK_ERASE, temp)) != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. BlockErase({0}, {1}, {2}, [{3}]) - Failed to send block erase command [{4}]", bank, offset, length, password, A312Result.ToString(result));
                Action = ActionState.Stop;
                LastError = result;
                return false;
            }

            ATrace.i(TAG, true, "INFO. BlockErase({0}, {1}, {2}, [{3}])", bank, offset, length, password);
            return true;
        }

        /// <summary>
        /// Single dispatch point for each packet A312Protocol raises, and also the replay path for
        /// AsyncQueuedPacket, so it runs both on the thread that raises ReceivePacket and on
        /// thread-pool threads. Each command code maps to one handler. Codes with no case only
        /// trigger a replay check and a trace.
        /// </summary>
        private void Protocol_ReceivePacket(A312Command cmd, byte[] data)
        {
            switch (cmd)
            {
                // Both inventory commands share OnInventory, and that handler does not look at
                // which of the two arrived.
                case A312Command.CMD_PC_INVENTORY_ONCE:
                case A312Command.CMD_PC_START_INVENTORY:
                    {
                        OnInventory(cmd, data);
                        break;
                    }
                case A312Command.CMD_PC_START_SELECT_AUTO_READ:
                    {
                        OnMultiReadTag(cmd, data);
                        break;
                    }
                case A312Command.CMD_PC_READ_TAG:
                    {
                        OnReadTag(cmd, data);
                        break;
                    }
                // These replies carry a leading result byte and are reported as an AccessResult.
                // The two stop commands are listed here so that a stop's completion is reported
                // the same way.
                case A312Command.CMD_PC_BLOCK_WRITE:
                case A312Command.CMD_PC_BLOCK_ERASE:
                case A312Command.CMD_PC_WRITE_TAG:
                case A312Command.CMD_PC_STOP_INVENTORY:
                case A312Command.CMD_PC_LOCK_TAG:
                case A312Command.CMD_PC_KILL_TAG:
                case A312Command.CMD_PC_STOP_SELECT_AUTO_READ:
                    {
                        OnAccess(cmd, data);
                        break;
                    }
                // Status packets are only logged and do not change Action.
                case A312Command.CMD_PC_CMD_STATE:
                    {
                        OnCommandState(cmd, data);
                        break;
                    }
                case A312Command.CMD_PC_RESPONE_DEVICE_INF:
                    {
                        OnResponseDeviceInfo(cmd, data);
                        break;
                    }
                // Link packets only log their first byte.
                case A312Command.CMD_TCP_LINK:
                    {
                        OnTcpLink(cmd, data);
                        break;
                    }

                    // NOTICE: OnChangeInputStatus Event입니다.
                case A312Command.CMD_PC_GET_DI:
                    {
                        // While a stop is pending (m_isStopFlag set by StopAction), digital input
                        // packets are queued rather than raised. Input events then never
                        // interleave with the stop's access result, and they are replayed in
                        // arrival order once OnAccess clears the flag.
                        if (m_isStopFlag)
                        {
                            lock (this)
                            {
                                m_quePackets.Enqueue(new RecvPacket(cmd, data));
                            }
                        }
                        else
                        {
                            OnChangeInputStatus(cmd, data);
                        }
                        break;
                    }

                    // NOTICE: OnChangeExtInputStatus Event입니다.
                case A312Command.CMD_GET_BOX_INPUT_STATUS:
                    {
                        if (m_isStopFlag)
                        {
                            lock (this)
                            {
                                m_quePackets.Enqueue(new RecvPacket(cmd, data));
                            }
                        }
                        else
                        {
                            OnChangeExtInputStatus(cmd, data);
                        }
                        break;
                    }
                default:
                    {
                        // Any other packet kicks off replay of inputs held during a stop, provided
                        // the stop has completed. This lets the queue drain even if OnAccess never
                        // got to schedule it.
                        lock (this)
                        {
                            if (!m_isStopFlag && m_quePackets.Count > 0)
                            {
                                ThreadPool.QueueUserWorkItem(m_fnAsyncQueuedPacket);
                            }
                        }

                        ATrace.i(TAG, true, "INFO. Protocol_ReceivePacket({0}, [{1}])", cmd, ATrace.Dump(data, " "));
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles inventory packets by length: one byte is a status, two bytes a no-read report,
        /// and anything longer one tag record. Packets that arrive after Action has returned to
        /// Stop are dropped before parsing.
        /// </summary>
        private void OnInventory(A312Command cmd, byte[] data)
        {
            // Null or empty packets are logged and ignored without changing Action.
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnInventory({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }
            if (Action == ActionState.Stop)
            {
                ATrace.d(TAG, true, "ERROR. OnInventory({0}, [{1}]) - Failed to stopped inventory", cmd, ATrace.Dump(data, " "));
                return;
            }

            // A one-byte inventory reply is a status. A high nibble of 0xF means the device ended
            // the inventory. Other one-byte codes fall through to the trailing log only.
            if (data.Length == 1)
            {
                uint result = data[0];
                if ((result & 0xF0) == 0xF0)
                {
                    ATrace.i(TAG, true, "INFO. OnInventory({0}, [{1}]) - Stop Inventory [{2:X08}", cmd, ATrace.Dump(data, " "), result);
                    // Action is already Stop when the event is raised, so a subscriber can start
                    // the next command from its handler.
                    Action = ActionState.Stop;

                    #region ACCESS RESULT EVENT

                    // The stop event is raised only if someone subscribes. Action is reset to Stop
                    // either way.
                    if (AccessResult != null)
                    {
                        try
                        {
                            this.AccessResult.BeginInvoke(this, new AccessResultEventArgs(ActionState.Stop, 0), delegate(IAsyncResult ar) { ((EventHandler<AccessResultEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.AccessResult);
                        }
                        catch (System.Exception e)
                        {
                            ATrace.e(TAG, true, e, "ERROR. OnInventory({0}, [{1}]) - Failed to process access result stop inventory event [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                        }
                        // This return skips the trailing trace. Without a subscriber the method
                        // falls through to it.
                        return;
                    }

                    #endregion
                }
            }
            else if (data.Length == 2)
            {
                // A two-byte packet carries an error code and an antenna number for a round
                // without a tag. It is only traced: no event is raised and Action stays as it is.
                try
                {
                    // This parser is created without the true argument used for tag records, and
                    // here both fields are single bytes.
                    using (PacketParser parser = new PacketParser(data))
                    {
                        uint error = parser.ReadByte();
                        int antNo = parser.ReadByte();
                        ATrace.w(TAG, true, "WARN. OnInventory({0}, [{1}]) - No Read [{2:X08}, {3}]", cmd, ATrace.Dump(data, " "), error, antNo);
                    }
                }
                catch (System.Exception e)
                {
                    ATrace.e(TAG, true, e, "ERROR. OnInventory({0}, [{1}]) - Failed to parser no read inventory data [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                }
                return;
            }
            else
            {
                try
                {
                    // Tag layout: 2 PC bytes, EPC, 2 CRC bytes, 1 antenna byte and a 16-bit RSSI
                    // in tenths. The EPC length is therefore total minus 7. Example: 19 bytes
                    // gives a 12-byte EPC, and raw RSSI -655 gives -65.5.
                    using (PacketParser parser = new PacketParser(true, data))
                    {
                        string pc = HexUtil.GetHex(parser.ReadBytes(2));
                        string epc = HexUtil.GetHex(parser.ReadBytes(data.Length - 7));
                        string crc = HexUtil.GetHex(parser.ReadBytes(2));
                        int antNo = parser.ReadByte();
                        double rssi = parser.ReadInt16() / 10.0;

                        ATrace.i(TAG, false, "INFO. OnInventory({0}, [{1}]) - [[{2}], [{3}], [{4}], {5}, {6:0.00}]", cmd, ATrace.Dump(data, " "), pc, epc, crc, antNo, rssi);

                        // NOTICE: INVENTORY_TAG EVENT입니다.
                        if (InventoryTag != null)
                        {
                            try
                            {
                                // Events are raised with BeginInvoke so the receive thread is not
                                // blocked by subscribers. BeginInvoke on a multicast delegate with
                                // several handlers throws, and that lands in the catch.
                                this.InventoryTag.BeginInvoke(this, new InventoryEventArgs(pc, epc, rssi, antNo), delegate(IAsyncResult ar) { ((EventHandler<InventoryEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.InventoryTag);
                            }
                            catch (System.Exception e)
                            {
                                ATrace.e(TAG, true, e, "ERROR. OnInventory({0}, [{1}]) - Failed to process inventory tag event [[{2}], [{3}], {4}, {5:0.00}] [{6}]", cmd, ATrace.Dump(data, " "), pc, epc, antNo, rssi, e.Message);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Any parse failure, for example a record too short for the fixed fields, is
                    // logged here. The record is dropped and Action is unchanged, so the inventory
                    // keeps running.
                    ATrace.e(TAG, true, e, "ERROR. OnInventory({0}, [{1}]) - Failed to parse inventory data [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                }
                return;
            }

            ATrace.i(TAG, false, "INFO. OnInventory({0}, [{1}])", cmd, ATrace.Dump(data, " "));
        }

        /// <summary>
        /// Same length rules as OnInventory but for multi-read packets: a one-byte status, or a
        /// length-prefixed tag record with bank data. Packets are dropped once Action is Stop.
        /// </summary>
        private void OnMultiReadTag(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnMultiReadTag({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }
            if (Action == ActionState.Stop)
            {
                ATrace.d(TAG, true, "ERROR. OnMultiReadTag({0}, [{1}]) - Failed to stopped multi read tag", cmd, ATrace.Dump(data, " "));
                return;
            }

            // A one-byte multi-read reply is a status. Success (0) means the read is still
            // running, so only a non-zero code ends it.
            if (data.Length <= 1)
            {
                // The null and empty case is already excluded, so data.Length <= 1 means exactly
                // one byte.
                uint result = data[0];
                ATrace.i(TAG, true, "INFO. OnMultiReadTag({0}, [{1}]) - Stop multi read tag [{2:X08}]", cmd, ATrace.Dump(data, " "), result);

                if (result != A312Result.ERR_SUCCESSFUL)
                {
                    Action = ActionState.Stop;

                    #region ACCESS RESULT EVENT

                    if (AccessResult != null)
                    {
                        try
                        {
                            this.AccessResult.BeginInvoke(this, new AccessResultEventArgs(ActionState.Stop, 0), delegate(IAsyncResult ar) { ((EventHandler<AccessResultEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.AccessResult);
                        }
                        catch (System.Exception e)
                        {
                            ATrace.e(TAG, true, e, "ERROR. OnMultiReadTag({0}, [{1}]) - Failed to process access result stop multi read tag event [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                        }
                        return;
                    }

                    #endregion
                }
                return;
            }
            else
            {
                try
                {
                    using (PacketParser parser = new PacketParser(true, data))
                    {
                        // The leading length byte counts PC plus EPC plus CRC. The EPC is
                        // therefore len minus 4 bytes. Example: len 16 gives a 12-byte EPC. A
                        // second length byte then sizes the bank data.
                        int len = parser.ReadByte();
                        // Record layout after the first length byte: PC (2), EPC (len - 4), CRC
                        // (2), bank (1), data length (1), data, antenna (1). With len 16 and 8
                        // data bytes the packet is 1 + 16 + 1 + 1 + 8 + 1 = 28 bytes.
                        string pc = HexUtil.GetHex(parser.ReadBytes(2));
                        string epc = HexUtil.GetHex(parser.ReadBytes(len - 4));
                        string crc = HexUtil.GetHex(parser.ReadBytes(2));
                        BankType bank = (BankType)parser.ReadByte();
                        len = parser.ReadByte();
                        // The bank data length is one byte, so one record carries at most 255
                        // bytes of bank data, reported as hex.
                        string value = HexUtil.GetHex(parser.ReadBytes(len));
                        int antNo = parser.ReadByte();

                        ATrace.i(TAG, false, "INFO. OnMultiReadTag({0}, [{1}]) - [[{2}], [{3}], [{4}], {5}, [{6}], {7}]", cmd, ATrace.Dump(data, " "), pc, epc, crc, bank, value, antNo);

                        // NOTICE: MULTI_READ_TAG EVENT입니다.
                        if (MultiReadTag != null)
                        {
                            try
                            {
                                // Action is not changed per record, so the multi read keeps
                                // running between records.
                                this.MultiReadTag.BeginInvoke(this, new MultiReadTagEventArgs(pc, epc, bank, value, antNo), delegate(IAsyncResult ar) { ((EventHandler<MultiReadTagEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.MultiReadTag);
                            }
                            catch (System.Exception e)
                            {
                                ATrace.e(TAG, true, e, "ERROR. OnMultiReadTag({0}, [{1}]) - Failed to process multi read tag event [[{2}], [{3}], {4}, [{5}], {6}] [{7}]", cmd, ATrace.Dump(data, " "), pc, epc, bank, value, antNo, e.Message);
                                // Returning here skips the trailing trace for this record only.
                                // The multi read is not stopped.
                                return;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ATrace.e(TAG, true, e, "ERROR. OnMultiReadTag({0}, [{1}]) - Failed to parse multi read tag data [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                    return;
                }
            }

            ATrace.i(TAG, false, "INFO. OnMultiReadTag({0}, [{1}])", cmd, ATrace.Dump(data, " "));
        }

        /// <summary>
        /// Completes a Read. Each path past the initial checks sets Action back to Stop, so a read
        /// is finished after one reply, whether that reply carried data, a code or something that
        /// could not be handled.
        /// </summary>
        private void OnReadTag(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnReadTag({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }
            // A reply that arrives after StopAction has already reset Action is dropped without an
            // event.
            if (Action == ActionState.Stop)
            {
                ATrace.d(TAG, true, "ERROR. OnReadTag({0}, [{1}]) - Failed to stopped read tag", cmd, ATrace.Dump(data, " "));
                return;
            }

            try
            {
                // One byte is a result code. Anything longer is the read data. Either way the read
                // ends with Action returning to Stop.
                if (data.Length == 1)
                {
                    // A one-byte reply is treated as the device's result code for the read and is
                    // passed to subscribers as a number rather than as data.
                    uint result = data[0];
                    ATrace.i(TAG, true, "INFO. OnReadTag({0}, [{1}]) - [{2:X08}]", cmd, ATrace.Dump(data, " "), result);

                    #region ACCESS RESULT EVENT

                    if (AccessResult != null)
                    {
                        try
                        {
                            this.AccessResult.BeginInvoke(this, new AccessResultEventArgs(ActionState.Read, result), delegate(IAsyncResult ar) { ((EventHandler<AccessResultEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.AccessResult);
                        }
                        catch (System.Exception e)
                        {
                            ATrace.e(TAG, true, e, "ERROR. OnReadTag({0}, [{1}]) - Failed to process access result event [{2:X08}] [{3}]", cmd, ATrace.Dump(data, " "), result, e.Message);
                            Action = ActionState.Stop;
                            return;
                        }
                    }

                    #endregion
                }
                else
                {
                    // HexUtil.GetHex turns each byte into two hex characters, so a two-byte word
                    // becomes the four characters WORD_LEN counts. Example: length 2 with a 6-byte
                    // reply gives 12 characters, cut to 8.
                    string value = HexUtil.GetHex(data);
                    // The reply can be padded beyond the requested words, so it is cut to WORD_LEN
                    // hex characters per requested word.
                    if (value.Length > WORD_LEN * m_nReadLen)
                        value = value.Substring(0, WORD_LEN * m_nReadLen);

                    ATrace.i(TAG, true, "INFO. OnReadTag({0}, [{1}]) - [{2}]", cmd, ATrace.Dump(data, " "), value);

                    #region ACCESS RESULT EVENT

                    if (AccessResult != null)
                    {
                        try
                        {
                            this.AccessResult.BeginInvoke(this, new AccessResultEventArgs(ActionState.Read, value), delegate(IAsyncResult ar) { ((EventHandler<AccessResultEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.AccessResult);
                        }
                        catch (System.Exception e)
                        {
                            ATrace.e(TAG, true, e, "ERROR. OnReadTag({0}, [{1}]) - Failed to process access result event [{2}] [{3}]", cmd, ATrace.Dump(data, " "), value, e.Message);
                            Action = ActionState.Stop;
                            return;
                        }
                    }

                    #endregion
                }

                // Reached after a successful BeginInvoke or when nobody subscribes. The handler
                // may still be running when Action becomes Stop.
                Action = ActionState.Stop;
            }
            catch (System.Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. OnReadTag({0}, [{1}]) - Failed to parse read tag data [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                Action = ActionState.Stop;
            }
        }

        /// <summary>
        /// Completes access commands and stops. It reports the first result byte as an AccessResult
        /// for the action GetAction derives from cmd. It then clears the stop flag, returns Action
        /// to Stop and schedules replay of held input packets.
        /// </summary>
        private void OnAccess(A312Command cmd, byte[] data)
        {
            ATrace.d(TAG, true, "DEBUG. OnAccess({0}) - [{1}]", cmd, m_isStopFlag);

            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnAccess({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }
            // Stop replies have to get through even though StopAction already set Action to Stop
            // before posting them. Other late replies are dropped once the device is idle.
            if (Action == ActionState.Stop && cmd != A312Command.CMD_PC_STOP_INVENTORY && cmd != A312Command.CMD_PC_STOP_SELECT_AUTO_READ)
            {
                ATrace.d(TAG, true, "ERROR. OnAccess({0}, [{1}]) - Failed to stopped read tag", cmd, ATrace.Dump(data, " "));
                return;
            }

            try
            {
                // The action comes from the reply's command, not from the current Action. A stop
                // reply is therefore reported as Stop, whatever command it cancelled.
                ActionState action = GetAction(cmd);
                // The first byte is the access result code. Only that byte is used, even if more
                // follow.
                uint result = data[0];

                ATrace.i(TAG, false, "INFO. OnAccess({0}, [{1}]) - [{2}, {3:X08}]", cmd, ATrace.Dump(data, " "), action, result);

                #region ACCESS RESULT EVENT

                // With a subscriber, the cleanup runs in the BeginInvoke callback. Without one, it
                // runs inline in the locked block below.
                if (AccessResult != null)
                {
                    try
                    {
                        this.AccessResult.BeginInvoke(this, new AccessResultEventArgs(action, result), delegate(IAsyncResult ar)
                            {
                                ((EventHandler<AccessResultEventArgs>)ar.AsyncState).EndInvoke(ar);

                                // The stop flag is cleared only after the AccessResult handlers
                                // have finished (EndInvoke returned). Input events held during the
                                // stop can therefore not fire before subscribers have seen the
                                // stop result.
                                lock (this)
                                {
                                    m_isStopFlag = false;
                                }

                                // With a handler attached, Action returns to Stop here, in the
                                // async callback; with none, right away below.
                                Action = ActionState.Stop;

                                // Packets queued during the stop are handed back to the thread
                                // pool one at a time. AsyncQueuedPacket replays one, then
                                // schedules the rest.
                                lock (this)
                                {
                                    if (m_quePackets.Count > 0)
                                    {
                                        ThreadPool.QueueUserWorkItem(m_fnAsyncQueuedPacket);
                                    }
                                }
                            }, this.AccessResult);
                    }
                    catch (System.Exception e)
                    {
                        ATrace.e(TAG, true, e, "ERROR. OnAccess({0}, [{1}]) - Failed to process access result event [{2}, {3:X08}] [{4}]", cmd, ATrace.Dump(data, " "), action, result, e.Message);
                        // If BeginInvoke throws, the callback never runs, so the flag and Action
                        // are reset here instead. Held packets are not scheduled on this path. The
                        // next packet through the default branch of Protocol_ReceivePacket starts
                        // their replay.
                        lock (this)
                        {
                            m_isStopFlag = false;
                        }
                        Action = ActionState.Stop;
                        return;
                    }
                }
                else
                {
                    // Without a subscriber, the flag, Action and the replay scheduling are updated
                    // together in one locked block.
                    lock (this)
                    {
                        m_isStopFlag = false;
                        Action = ActionState.Stop;
                        if (m_quePackets.Count > 0)
                        {
                            ThreadPool.QueueUserWorkItem(m_fnAsyncQueuedPacket);
                        }
                    }
                }

                #endregion
            }
            catch (System.Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. OnAccess({0}, [{1}]) - Failed to parse access result data [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                Action = ActionState.Stop;
            }
        }

        /// <summary>
        /// Logs a command-state packet read as a 32-bit value with the parameterless parser. A
        /// packet shorter than four bytes fails the read and is logged as a parse error. Nothing
        /// else changes.
        /// </summary>
        private void OnCommandState(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnCommandState({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }

            try
            {
                using (PacketParser parser = new PacketParser(data))
                {
                    uint result = parser.ReadUInt32();
                    ATrace.i(TAG, false, "INFO. OnCommandState({0}, [{1}]) - [{2:X08}]", cmd, ATrace.Dump(data, " "), result);
                }
            }
            catch (System.Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. OnCommandState({0}, [{1}]) - Failed to parse command state [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
            }
        }

        /// <summary>
        /// Logs the MAC address and firmware text the device announces. Neither is stored, so
        /// Version and DeviceName come only from their own queries.
        /// </summary>
        private void OnResponseDeviceInfo(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnResponseDeviceInfo({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }

            try
            {
                using (PacketParser parser = new PacketParser(data))
                {
                    MacAddress MAC = parser.ReadMacAddressEx();
                    string fwRev = parser.ReadStringEx();

                    ATrace.i(TAG, true, "INFO. OnResponseDeviceInfo({0}, [{1}]) - [[{2}], [{3}]]", cmd, ATrace.Dump(data, " "), MAC, fwRev);
                }
            }
            catch (System.Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. OnResponseDeviceInfo({0}, [{1}]) - Failed to parse response device info [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
            }
        }

        /// <summary>
        /// Logs the first byte of a link packet. Null or empty packets are ignored without a trace.
        /// </summary>
        private void OnTcpLink(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                return;
            }

            uint result = data[0];
            ATrace.i(TAG, false, "INFO. OnTcpLink({0}, [{1}]) - [{2:X08}]", cmd, ATrace.Dump(data, " "), result);
        }

        /// <summary>
        /// Turns the reader's input packet into ChangeInputStatus. Only the first byte is read, as
        /// a bool, and the event carries that single state.
        /// </summary>
        private void OnChangeInputStatus(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnResponseDeviceInfo({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }

            bool status;
            try
            {
                using (PacketParser parser = new PacketParser(data))
                {
                    status = parser.ReadBool();
                }
            }
            catch (System.Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. OnResponseDeviceInfo({0}, [{1}]) - Failed to parse digital input status data [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                return;
            }
            ATrace.i(TAG, false, "INFO. OnResponseDeviceInfo({0}, [{1}]) - [{2}]", cmd, ATrace.Dump(data, " "), status);

            #region CHANGE INPUT STATUS EVENT

            if (ChangeInputStatus != null)
            {
                try
                {
                    this.ChangeInputStatus.BeginInvoke(this, new ChangeInputStatusEventArgs(status), delegate(IAsyncResult ar) { ((EventHandler<ChangeInputStatusEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.ChangeInputStatus);
                }
                catch (System.Exception e)
                {
                    ATrace.e(TAG, true, e, "ERROR. OnResponseDeviceInfo({0}, [{1}]) - Failed to process change input status event [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                }
            }

            #endregion
        }

        /// <summary>
        /// Raises ChangeExtInputStatus with the five external input states in packet order, with
        /// index 0 taken from the first byte.
        /// </summary>
        private void OnChangeExtInputStatus(A312Command cmd, byte[] data)
        {
            if (data == null || (data != null ? data.Length : 0) <= 0)
            {
                ATrace.e(TAG, true, "ERROR. OnChangeExtInputStatus({0}, [{1}]) - Failed to invalid response packet data", cmd, ATrace.Dump(data, " "));
                return;
            }

            bool[] status;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    // Exactly five external inputs are expected. A shorter packet throws in the
                    // parser and the event is skipped.
                    status = new bool[]{parser.ReadBool(), parser.ReadBool(), parser.ReadBool(), parser.ReadBool(), parser.ReadBool()};
                }
            }
            catch (System.Exception e)
            {
                ATrace.e(TAG, true, e, "ERROR. OnChangeExtInputStatus({0}, [{1}]) - Failed to parse external digital input status [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                return;
            }
            ATrace.i(TAG, false, "INFO. OnChangeExtInputStatus({0}, [{1}]) - [{2}, {3}, {4}, {5}, {6}]", cmd, ATrace.Dump(data, " "), status[0], status[1], status[2], status[3], status[4]);

            #region CHANGE EXTERNAL INPUT STATUS EVENT

            if (ChangeExtInputStatus != null)
            {
                try
                {
                    this.ChangeExtInputStatus.BeginInvoke(this, new ChangeExtInputStatusEventArgs(status), delegate(IAsyncResult ar) { ((EventHandler<ChangeExtInputStatusEventArgs>)ar.AsyncState).EndInvoke(ar); }, this.ChangeExtInputStatus);
                }
                catch (System.Exception e)
                {
                    ATrace.e(TAG, true, e, "ERROR. OnChangeExtInputStatus({0}, [{1}]) - Failed to process change external digital input status event [{2}]", cmd, ATrace.Dump(data, " "), e.Message);
                }
            }

            #endregion
        }

        /// <summary>
        /// Maps a reply command to the ActionState that OnAccess puts into AccessResult.
        /// </summary>
        private ActionState GetAction(A312Command cmd)
        {
            switch (cmd)
            {
                case A312Command.CMD_PC_INVENTORY_ONCE: return ActionState.InventoryOnce;
                case A312Command.CMD_PC_START_INVENTORY: return ActionState.Inventory;
                case A312Command.CMD_PC_START_SELECT_AUTO_READ: return ActionState.MultiRead;
                case A312Command.CMD_PC_READ_TAG: return ActionState.Read;
                case A312Command.CMD_PC_WRITE_TAG: return ActionState.Write;
                case A312Command.CMD_PC_LOCK_TAG: return ActionState.Lock;
                case A312Command.CMD_PC_KILL_TAG: return ActionState.Kill;
                case A312Command.CMD_PC_BLOCK_WRITE: return ActionState.BlockWrite;
                case A312Command.CMD_PC_BLOCK_ERASE: return ActionState.BlockErase;
                case A312Command.CMD_PC_STOP_INVENTORY:
                // Both stop commands and any unmapped command report Stop.
                case A312Command.CMD_PC_STOP_SELECT_AUTO_READ: return ActionState.Stop;
                default: return ActionState.Stop;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and replays one packet that was held back while a stop was
        /// pending. It dequeues only one packet per call, and once it is replayed queues itself
        /// again while packets remain. The queue is checked and taken under the same lock as it is
        /// filled, so a second worker for the same packet finds it empty and returns.
        /// </summary>
        private void AsyncQueuedPacket(object state)
        {
            RecvPacket packet;
            lock (this)
            {
                if (m_quePackets.Count <= 0)
                {
                    return;
                }

                packet = m_quePackets.Dequeue();
            }
            if (packet != null)
            {
                // Replaying through Protocol_ReceivePacket means the packet is queued again, at
                // the tail, if another stop has set m_isStopFlag by now.
                this.Protocol_ReceivePacket(packet.Command, packet.Data);
                packet = null;
            }

            lock (this)
            {
                // Rescheduling pauses while a new stop is pending. That stop's OnAccess restarts
                // the replay.
                if (!m_isStopFlag && m_quePackets.Count > 0)
                {
                    ThreadPool.QueueUserWorkItem(m_fnAsyncQueuedPacket);
                }
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Reads four signed 32-bit values, two reverse values and then two ADC values.
        /// GetAntParamEx combines them with the antenna parameters and calibration registers. It
        /// blocks for the reply like the other configuration calls.
        /// </summary>
        private AntRevInfo GetAntRevAdc()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetAntRevAdc() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] temp;

            // SendPacket waits for the reply and hands its payload back in temp. Any nonzero code
            // is kept as LastError.
            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_CMD_ANT_REV, out temp)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetAntRevAdc() - Failed to get echo detection parameter of reader antenna [{0}]", A312Result.ToString(result));
                return null;
            }

            AntRevInfo info;
            try
            {
                using (PacketParser reader = new PacketParser(true, temp))
                {
                    int Rev0 = reader.ReadInt32();
                    int Rev1 = reader.ReadInt32();
                    int Adc0 = reader.ReadInt32();
                    int Adc1 = reader.ReadInt32();
                    info = new AntRevInfo(Rev0, Rev1, Adc0, Adc1);
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetAntRevAdc() - Failed to parse echo detection parameter data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetAntRevAdc() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Asks for the firmware version string, upper-cases it and parses it with VerUtil. The
        /// Version property is updated only on success. On failure null is returned and Version
        /// keeps its last good value.
        /// </summary>
        public Version GetVersion()
        {
            LastError = A312Result.ERR_SUCCESSFUL;
            
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetVersion() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_GET_VERSION, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetVersion() - Failed to get version [{0}]", A312Result.ToString(result));
                return null;
            }

            Version version;
            try
            {
                // The payload is ASCII text. An empty reply gives an empty string and is reported
                // as invalid data instead of being parsed.
                string strVer = Encoding.ASCII.GetString(data)?.ToUpper();
                if (string.IsNullOrEmpty(strVer))
                {
                    LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                    ATrace.e(TAG, true, "ERROR. GetVersion() - Failed to parse version data");
                    return null;
                }
                // An exception VerUtil throws on an unexpected format is caught below and reported
                // as ERR_PROTOCOL_INVLIAD_DATA.
                version = VerUtil.GetVersion(strVer);
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetVersion() - Failed to parse version data [{0}]", e.Message);
                return null;
            }
            Version = version;
            ATrace.i(TAG, true, "INFO. GetVersion() - [{0}]", version);
            return version;
        }

        /// <summary>
        /// Reads use, dwell time and power for each of MAX_ANT_COUNT antennas. A reply too short
        /// for the three full groups fails in the parser and returns null with
        /// ERR_PROTOCOL_INVLIAD_DATA.
        /// </summary>
        public AntParamInfo GetAntParam()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetAntParam() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_GET_ANT_PARAM, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetAntParam() - Failed to get antenna parameter [{0}]", A312Result.ToString(result));
                return null;
            }

            AntParamInfo info;
            try
            {
                using (PacketParser reader = new PacketParser(true, data))
                {
                    // The reply holds MAX_ANT_COUNT bools, then MAX_ANT_COUNT dwell times, then
                    // MAX_ANT_COUNT powers in tenths of a unit. Integer division drops the fraction,
                    // so 305 becomes 30.
                    bool[] usedAntenna = new bool[A312Const.MAX_ANT_COUNT];
                    int[] dwellTime = new int[A312Const.MAX_ANT_COUNT];
                    int[] txPower = new int[A312Const.MAX_ANT_COUNT];

                    for (int i = 0; i < A312Const.MAX_ANT_COUNT; i++)
                        usedAntenna[i] = reader.ReadBool();
                    for (int i = 0; i < A312Const.MAX_ANT_COUNT; i++)
                        dwellTime[i] = reader.ReadInt32();
                    for (int i = 0; i < A312Const.MAX_ANT_COUNT; i++)
                        txPower[i] = reader.ReadInt32() / 10;
                    info = new AntParamInfo(usedAntenna, dwellTime, txPower);
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetAntParam() - Failed to parse antenna paremeter data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetAntParam() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Writes the same three groups GetAntParam reads. A null info throws on info.Count inside
        /// the try and is reported as ERR_PROTOCOL_BUILD_PACKET_DATA, and nothing is sent.
        /// </summary>
        public bool SetAntParam(AntParamInfo info)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GSetAntParam([{0}]) - Failed to invalid connection [{1}]", info, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;

            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    int i;
                    // Written in the same grouped order GetAntParam reads, with power scaled back
                    // up by 10. info.Count should equal MAX_ANT_COUNT for the device to parse it.
                    for (i = 0; i < info.Count; i++)
                        builder.Write(info[i].Used);
                    for (i = 0; i < info.Count; i++)
                        builder.Write(info[i].DWellTime);
                    // Power is multiplied back by 10. A device value of 305, returned by
                    // GetAntParam as 30, goes back as 300, so the fraction is lost on a
                    // read-modify-write round trip.
                    for (i = 0; i < info.Count; i++)
                        builder.Write(info[i].Power * 10);

                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetAntParam([{0}]) - Failed to build antenna parameter data [{1}]", info, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_SET_ANT_PARAM, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetAntParam([{0}]) - Failed to set antenna parameter [{1}]", info, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetAntParam([{0}])", info);
            return true;
        }

        /// <summary>
        /// Returns the reader's digital input state, read from the first reply byte. False is also
        /// the failure result, so LastError tells a low input from an error.
        /// </summary>
        public bool GetDigitalInputStatus()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetDigitalInputStatus() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_GET_DI, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetDigitalInputStatus() - Failed to get digital input status [{0}]", A312Result.ToString(result));
                return false;
            }

            bool isChanged;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    isChanged = parser.ReadBool();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetDigitalInputStatus() - Failed to parse digital input status data [{0}]", e.Message);
                return false;
            }

            ATrace.i(TAG, true, "INFO. GetDigitalInputStatus() - [{0}]", isChanged);
            return isChanged;
        }

        /// <summary>
        /// The payload is the port as one byte followed by the bool, so port numbers above 255
        /// wrap.
        /// </summary>
        public bool SetDigitalOutputStatus(int port, bool enable)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetDigitalOutputStatus({0}, {1}) - Failed to invalid connection [{2}]", port, enable, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write((byte)port);
                    builder.Write(enable);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetDigitalOutputStatus({0}, {1}) - Failed to build digital output status data [{2}]", port, enable, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_SET_DO, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetDigitalOutputStatus({0}, {1}) - Failed to set digital output status [{2}]", port, enable, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetDigitalOutputStatus({0}, {1})", port, enable);
            return true;
        }

        /// <summary>
        /// Same reply layout and power scaling as GetAntParam, read through UHF_GET_CONFIGURE. The
        /// group of booleans is taken as enabled flags here.
        /// </summary>
        public RfidConfigInfo GetRfidConfig()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetRfidConfig() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.UHF_GET_CONFIGURE, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetRfidConfig() - Faield to get RFID configuration [{0}]", A312Result.ToString(result));
                return null;
            }

            RfidConfigInfo info;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    bool[] enabled = new bool[A312Const.MAX_ANT_COUNT];
                    int[] dwellTime = new int[A312Const.MAX_ANT_COUNT];
                    int[] power = new int[A312Const.MAX_ANT_COUNT];

                    for (int i = 0; i < A312Const.MAX_ANT_COUNT; i++)
                        enabled[i] = parser.ReadBool();
                    for (int i = 0; i < A312Const.MAX_ANT_COUNT; i++)
                        dwellTime[i] = parser.ReadInt32();
                    for (int i = 0; i < A312Const.MAX_ANT_COUNT; i++)
                        power[i] = parser.ReadInt32() / 10;
                    info = new RfidConfigInfo(enabled, dwellTime, power);
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetRfidConfig() - Failed to parse RFID config data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetRfidConfig() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Mirror of GetRfidConfig with power multiplied by 10. A null info is caught as a build
        /// error before anything is sent.
        /// </summary>
        public bool SetRfidConfig(RfidConfigInfo info)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetRfidConfig([{0}]) - Failed to invalid connection [{1}]", info, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    int i;
                    for (i = 0; i < info.Count; i++)
                        builder.Write(info[i].Enabled);
                    for (i = 0; i < info.Count; i++)
                        builder.Write(info[i].DWellTime);
                    for (i = 0; i < info.Count; i++)
                        builder.Write(info[i].Power * 10);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetRfidConfig([{0}]) - Failed to build RFID configuration data [{1}]", info, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.UHF_SET_CONFIGURE, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetRfidConfig([{0}]) - Failed to set RFID configuration [{1}]", info, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetRfidConfig([{0}])", info);
            return true;
        }

        /// <summary>
        /// Reads five single-byte fields. The first is cast to AlgorithmType without a range check,
        /// so an unknown code becomes an enum value with no name.
        /// </summary>
        public AlgorithmInfo GetRfidAlgorithm()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetRfidAlgorithm() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.UHF_GET_Q_VALUE, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetRfidAlgorithm() - Failed to get RFID algorithm [{0}]", A312Result.ToString(result));
                return null;
            }

            AlgorithmInfo info;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    byte type = parser.ReadByte();
                    int start = parser.ReadByte();
                    int maxQ = parser.ReadByte();
                    int minQ = parser.ReadByte();
                    int multiplier = parser.ReadByte();
                    // Wire order is type, start, max Q, min Q, multiplier. The constructor takes
                    // min before max, so both orders must stay matched with SetRfidAlgorithm.
                    info = new AlgorithmInfo((AlgorithmType)type, start, minQ, maxQ, multiplier);
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetRfidAlgorithm() - Failed to parse RFID algorithm data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetRfidAlgorithm() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Each field is cast to a byte, so values above 255 wrap. Max Q is written before min Q,
        /// the same order GetRfidAlgorithm reads.
        /// </summary>
        public bool SetRfidAlgorithm(AlgorithmInfo info)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetRfidAlgorithm([{0}]) - Failed to invalid connection [{1}]", info, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write((byte)info.Type);
                    builder.Write((byte)info.StartQ);
                    builder.Write((byte)info.MaxQ);
                    builder.Write((byte)info.MinQ);
                    builder.Write((byte)info.ThresholdMultiplier);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetRfidAlgorithm([{0}]) - Failed to build RFID algorithm data [{1}]", info, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.UHF_SET_Q_VALUE, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetRfidAlgorithm([{0}]) - Failed to set RFID algorithm [{1}]", info, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetRfidAlgorithm([{0}])", info);
            return true;
        }

        /// <summary>
        /// The reply is a single 32-bit value, which the RfidQueryConfigInfo constructor takes
        /// whole.
        /// </summary>
        public RfidQueryConfigInfo GetRfidQueryConfig()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetRfidQueryConfig() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.UHF_GET_QUERY_CFG, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetRfidQueryConfig() - Failed to get RFID query configuration [{0}]", A312Result.ToString(result));
                return null;
            }

            RfidQueryConfigInfo info;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    info = new RfidQueryConfigInfo(parser.ReadInt32());
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetRfidQueryConfig() - Failed to parse RFID query configuration data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetRfidQueryConfig() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Sends info.GetValue() as the whole payload, with no checks here. A null info throws
        /// inside the try and becomes a build error.
        /// </summary>
        public bool SetRfidQueryConfig(RfidQueryConfigInfo info)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetRfidQueryConfig([{0}]) - Failed to invalid connection [{1}]", info, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write(info.GetValue());
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetRfidQueryConfig([{0}]) - Failed to build RFID query configuration data [{1}]", info, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.UHF_SET_QUERY_CFG, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetRfidQueryConfig([{0}]) - Failed to set RFID query configuration [{1}]", info, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetRfidQueryConfig([{0}])", info);
            return true;
        }

        /// <summary>
        /// Same pattern as GetRfidQueryConfig: one 32-bit reply value, passed whole to
        /// RfidInvConfigInfo.
        /// </summary>
        public RfidInvConfigInfo GetRfidInvConfig()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetRfidInvConfig() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.UHF_GET_INV_CFG, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetRfidInvConfig() - Failed to get RFID inventory configuration [{0}]", A312Result.ToString(result));
                return null;
            }

            RfidInvConfigInfo info;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    info = new RfidInvConfigInfo(parser.ReadInt32());
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetRfidInvConfig() - Failed to parse RFID inventory configuration data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetRfidInvConfig() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Sends the packed value from info.GetValue() under UHF_SET_INV_CFG. A null info fails
        /// inside the try and is reported as a build error without sending.
        /// </summary>
        public bool SetRfidInvConfig(RfidInvConfigInfo info)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetRfidInvConfig([{0}]) - Failed to invalid connection [{1}]", info, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write(info.GetValue());
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetRfidInvConfig([{0}]) - Failed to build RFID inventory configuration data [{1}]", info, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.UHF_SET_INV_CFG, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetRfidInvConfig([{0}]) - Failed to set RFID inventory configuration [{1}]", info, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetRfidInvConfig([{0}])", info);
            return true;
        }

        /// <summary>
        /// Reads an enable flag and two signed 16-bit times, so a time above 32767 on the device
        /// comes back negative.
        /// </summary>
        public RfidTxOnOffTimeInfo GetTxOnOffTime()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetTxOnOffTime() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.UHF_GET_TX_ON_OFF_TIME, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetTxOnOffTime() - Failed to get RFID TX on/off time [{0}]", A312Result.ToString(result));
                return null;
            }

            RfidTxOnOffTimeInfo info;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    bool isEnabled = parser.ReadBool();
                    int onTime = parser.ReadInt16();
                    int offTime = parser.ReadInt16();
                    info = new RfidTxOnOffTimeInfo(isEnabled, onTime, offTime);
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetTxOnOffTime() - Failed to parse RFID Tx on/off time data [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetTxOnOffTime() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// The times are cast to short, so values outside -32768..32767 wrap. StartService calls
        /// this with the default times on firmware above V108.
        /// </summary>
        public bool SetTxOnOffTime(RfidTxOnOffTimeInfo info)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetTxOnOffTime([{0}]) - Failed to invalid connection [{1}]", info, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write(info.Enable);
                    builder.Write((short)info.OnTime);
                    builder.Write((short)info.OffTime);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetTxOnOffTime([{0}]) - Failed to build RFID TX on/off time data [{1}]", info, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.UHF_SET_TX_ON_OFF_TIME, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetTxOnOffTime([{0}]) - Failed to set RFID TX on/off time [{1}]", info, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetTxOnOffTime([{0}]", info);
            return true;
        }

        /// <summary>
        /// Returns 0 both for a real value of 0 and for any failure, so callers have to check
        /// LastError.
        /// </summary>
        public int GetRfidAdjCw()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetRfidAdjCw() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return 0;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.UHF_GET_ADJ_CW, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetRfidAdjCw() - Failed to get RFID adjust continuous wave [{0}]", A312Result.ToString(result));
                return 0;
            }

            int adj_cw;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    // Only the low byte is meaningful. The device returns a 32-bit field.
                    adj_cw = parser.ReadInt32() & 0xFF;
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetRfidAdjCw() - Failed to parse RFID adjust continuous wave data [{0}]", e.Message);
                return 0;
            }

            ATrace.i(TAG, true, "INFO. GetRfidAdjCw() - [{0}]", adj_cw);
            return adj_cw;
        }

        /// <summary>
        /// The masked value replaces cw, so the traces after the masking, including the success
        /// line, show what was sent rather than the caller's argument.
        /// </summary>
        public bool SetRfidAdjCw(int cw)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetRfidAdjCw([{0}]) - Failed to invalid connection [{1}]", cw, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    // Only the low 8 bits are sent, in a 32-bit field. Example: 0x1FF is sent as
                    // 0xFF.
                    cw = cw & 0xFF;
                    builder.Write(cw);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetRfidAdjCw({0}) - Failed to build RFID adjust continuous wave data [{1}]", cw, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.UHF_SET_ADJ_CW, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetRfidAdjCw({0}) - Failed to set RFID adjust continuous wave [{1}]", cw, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetRfidAdjCw({0})", cw);
            return true;
        }

        /// <summary>
        /// Reads one 32-bit MAC register. The request carries the address alone, and the reply has
        /// to echo it before the value is used. A result of 0 can be a real value or a failure, so
        /// callers check LastError.
        /// </summary>
        public uint ReadMACRegister(uint address)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. ReadMACRegister(0x{0:X08}) - Failed to invalid connection [{1}]", address, A312Result.ToString(LastError));
                return 0;
            }

            uint result;
            byte[] temp, data;

            try
            {
                // Register payloads use the default builder, not PacketBuilder(true) as the other
                // commands do, so byte order differs from the rest of the protocol.
                using (PacketBuilder builder = new PacketBuilder())
                {
                    builder.Write(address);
                    temp = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. ReadMACRegister(0x{0:X08}) - Failed to build read MAC register data [{1}]", address, e.Message);
                return 0;
            }

            // This SendPacket overload sends the address payload and also returns the reply
            // payload in data.
            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_READ_MAC, temp, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. ReadMACRegister(0x{0:X08}) - Failed to read MAC register [{1}]", address, A312Result.ToString(result));
                return 0;
            }

            uint read;
            try
            {
                using (PacketParser parser = new PacketParser(true, data))
                {
                    // The MAC register reply starts with a 16-bit field that is skipped, then a
                    // 16-bit echo of the address. Addresses above 0xFFFF can never match and
                    // always fail.
                    parser.ReadUInt16();
                    uint read_address = parser.ReadUInt16();
                    if (read_address != address)
                    {
                        LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                        ATrace.e(TAG, true, "ERROR. ReadMACRegister(0x{0:X08}) - Failed to read invalid MAC register [{1}]", address, read_address);
                        return 0;
                    }
                    // The 32-bit register value follows the echoed address.
                    read = parser.ReadUInt32();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. ReadMACRegister(0x{0:X08}) - Failed to parse read MAC register data [{1}]", address, e.Message);
                return 0;
            }

            ATrace.i(TAG, true, "INFO. ReadMACRegister(0x{0:X08}) - [0x{1:X08}]", address, read);
            return read;
        }

        /// <summary>
        /// Sends the address and then the value, each as 32 bits, with the same parameterless
        /// builder as the read. The only confirmation is the device's result code, and nothing is
        /// read back.
        /// </summary>
        public bool WriteMACRegister(uint address, uint value)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. WriteMACRegister(0x{0:X08}, 0x{1:X08}) - Failed to invalid connection [{2}]", address, value, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder())
                {
                    builder.Write(address);
                    builder.Write(value);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. WriteMACRegister(0x{0:X08}, 0x{1:X08}) - Failed to build write MAC register data [{2}]", address, value, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_WRITE_MAC, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. WriteMACRegister(0x{0:X08}, 0x{1:X08}) - Failed to write MAC register [{2}]", address, value, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. WriteMACRegister(0x{0:X08}, 0x{1:X08})", address, value);
            return true;
        }

        /// <summary>
        /// Like ReadMACRegister, except that the reply is a full 32-bit address echo followed by
        /// the value, parsed with the parameterless parser like the request was built.
        /// </summary>
        public uint ReadOEMRegister(uint address)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. ReadOEMRegister(0x{0:X08}) - Failed to invalid connection [{1}]", address, A312Result.ToString(LastError));
                return 0;
            }

            uint result;
            byte[] temp, data;

            try
            {
                using (PacketBuilder builder = new PacketBuilder())
                {
                    builder.Write(address);
                    temp = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, "ERROR. ReadOEMRegister(0x{0:X08}) - Failed to build read OEM register data [{1}]", address, e.Message);
                return 0;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_READ_OEM, temp, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. ReadOEMRegister(0x{0:X08}) - Failed to read OEM register [{1}]", address, A312Result.ToString(result));
                return 0;
            }

            uint read;
            try
            {
                using (PacketParser parser = new PacketParser(data))
                {
                    uint read_address = parser.ReadUInt32();
                    if (read_address != address)
                    {
                        LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                        ATrace.e(TAG, true, "ERROR. ReadOEMRegister(0x{0:X08}) - Failed to read invalid OEM register [{1}]", address, read_address);
                        return 0;
                    }
                    read = parser.ReadUInt32();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. ReadOEMRegister(0x{0:X08}) - Failed to parse read OEM register data [{1}]", address, e.Message);
                return 0;
            }

            ATrace.i(TAG, true, "INFO. ReadOEMRegister(0x{0:X08}) - [0x{1:X08}]", address, read);
            return read;
        }

        /// <summary>
        /// Writes the address and value as two 32-bit fields. SetLinkProfile and SetGlobalBand are
        /// built on this, as GetLinkProfile and GetGlobalBand are on ReadOEMRegister.
        /// </summary>
        public bool WriteOEMRegister(uint address, uint value)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. WriteOEMRegister(0x{0:X08}, 0x{1:X08}) - Failed to invalid connection [{2}]", address, value, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder())
                {
                    builder.Write(address);
                    builder.Write(value);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. WriteOEMRegister(0x{0:X08}, 0x{1:X08}) - Failed to build write MAC register data [{2}]", address, value, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_WRITE_OEM, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. WriteOEMRegister(0x{0:X08}, 0x{1:X08}) - Failed to write MAC register [{2}]", address, value, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. WriteOEMRegister(0x{0:X08}, 0x{1:X08})", address, value);
            return true;
        }

        /// <summary>
        /// Same payload as WriteOEMRegister, sent as CMD_PC_WRITE_OEM_RESET instead.
        /// </summary>
        public bool WriteOEMRegisterWithReset(uint address, uint value)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. WriteOEMRegisterWithReset(0x{0:X08}, 0x{1:X08}) - Failed to invalid connection [{2}]", address, value, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder())
                {
                    builder.Write(address);
                    builder.Write(value);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. WriteOEMRegisterWithReset(0x{0:X08}, 0x{1:X08}) - Failed to build write MAC register data [{2}]", address, value, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_WRITE_OEM_RESET, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. WriteOEMRegisterWithReset(0x{0:X08}, 0x{1:X08}) - Failed to write MAC register [{2}]", address, value, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. WriteOEMRegisterWithReset(0x{0:X08}, 0x{1:X08})", address, value);
            return true;
        }

        /// <summary>
        /// Reads the default link profile register and maps it with LinkProfile.ValueOf. Unknown is
        /// returned when not connected or when the read fails.
        /// </summary>
        public LinkProfile GetLinkProfile()
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetLinkProfile() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return LinkProfile.Unknown;
            }

            // Relies on LastError, because 0 is a valid register value.
            uint value = ReadOEMRegister(A312Const.OEMCFGADDR_DEFAULT_LINK_PROFILE);
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. GetLinkProfile() - Failed to read OEM register [OEMCFGADDR_DEFAULT_LINK_PROFILE] [{0}]", A312Result.ToString(LastError));
                return LinkProfile.Unknown;
            }

            // The log guards against ValueOf returning null, and such a null is passed on to the
            // caller as it is.
            LinkProfile linkProfile = LinkProfile.ValueOf(value);
            ATrace.i(TAG, true, "INFO. GetLinkProfile() - [{0}]", linkProfile?.ToString() ?? string.Empty);
            return linkProfile;
        }

        /// <summary>
        /// Writes linkProfile.Value to the default link profile register. LastError comes from
        /// WriteOEMRegister.
        /// </summary>
        public bool SetLinkProfile(LinkProfile linkProfile)
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetLinkProfile([{0}]) - Failed to invalid connection [{1}]", linkProfile, A312Result.ToString(LastError));
                return false;
            }

            uint value = linkProfile.Value;

            if (!WriteOEMRegister(A312Const.OEMCFGADDR_DEFAULT_LINK_PROFILE, value))
            {
                ATrace.e(TAG, true, "ERROR. SetLinkProfile([{0}]) - Failed to set link profile [{1}]", linkProfile, A312Result.ToString(LastError));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetLinkProfile([{0}])", linkProfile);
            return true;
        }

        /// <summary>
        /// Sends one selection mask. Only after the device accepts it is the mask recorded in
        /// m_SelectMask and UseSelectionMask set. On failure the local copy keeps the previous
        /// mask.
        /// </summary>
        public bool SetSelectionMask(BankType bank, int offset, int length, string data)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetSelectionMask({0}, {1}, {2}, [{3}]) - Failed to invalid connection [{4}]", bank, offset, length, data, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] temp;
            try
            {
                using (PacketBuilder builder = new PacketBuilder())
                {
                    builder.Write((byte)bank);
                    // The offset and length are nibble-reversed before sending, as this command's
                    // field layout requires. Plain values would land in the wrong nibbles.
                    builder.Write(NumUtil.ReverseNibble((ushort)offset));
                    builder.Write(NumUtil.ReverseNibble((ushort)length));
                    // The mask bytes follow the two 16-bit fields with no separate byte count. An
                    // exception from HexUtil.GetBytes is reported as a build error.
                    builder.Write(HexUtil.GetBytes(data));
                    temp = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetSelectionMask({0}, {1}, {2}, [{3}]) - Failed to build selection mask data [{4}]", bank, offset, length, data, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_SELECT_INFO, temp)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetSelectionMask({0}, {1}, {2}, [{3}]) - Failed to set selection mask [{4}]", bank, offset, length, data, A312Result.ToString(result));
                return false;
            }

            m_SelectMask.Bank = bank;
            m_SelectMask.Offset = offset;
            m_SelectMask.Length = length;
            m_SelectMask.Mask = data;
            UseSelectionMask = true;

            ATrace.i(TAG, true, "INFO. SetSelectionMask({0}, {1}, {2}, [{3}])", bank, offset, length, data);
            return true;
        }

        /// <summary>
        /// A null mask throws when its fields are read, before any LastError handling.
        /// </summary>
        public bool SetSelectionMask(RfidSelectMask mask)
        {
            return SetSelectionMask(mask.Bank, mask.Offset, mask.Length, mask.Mask);
        }

        /// <summary>
        /// Returns the live m_SelectMask object. Changes the caller makes alter the driver's copy,
        /// and a later SetSelectionMask or ClearSelectionMask changes what the caller holds.
        /// </summary>
        public RfidSelectMask GetSelectionMask()
        {
            ATrace.i(TAG, true, "INFO. GetSelectionMask() - [{0}]", m_SelectMask);
            return m_SelectMask;
        }

        /// <summary>
        /// Cancels selection on the device, then clears the local copy in place, so references
        /// obtained from GetSelectionMask see the cleared state.
        /// </summary>
        public bool ClearSelectionMask()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. ClearSelectionMask() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            uint result;
            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_CANCEL_SELECT)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. ClearSelectionMask() - Failed to clear selection mask [{0}]", A312Result.ToString(result));
                return false;
            }

            UseSelectionMask = false;
            m_SelectMask.Clear();

            ATrace.i(TAG, true, "INFO. ClearSelectionMask()");
            return true;
        }

        /// <summary>
        /// Reads one mask slot through MAC registers: select the slot, then read the config, bank,
        /// pointer and length registers and the mask words. Only a failure to select the slot
        /// returns null.
        /// </summary>
        public RfidSelectMaskItem GetSelectionMaskEx(int index)
        {
            // The index wraps into 0..7 (MAX_SELECT_MASK - 1 as a bit mask). Index 9 reads slot 1.
            // Register reads after this do not check LastError, so a failed read yields zeros.
            uint address = (uint)(index & (MAX_SELECT_MASK - 1));
            if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_DESC_SEL, address))
            {
                ATrace.e(TAG, true, "ERROR. GetSelectionMaskEx({0}) - Failed to set select mask index", index);
                return null;
            }

            address = ReadMACRegister((uint)MacReg.HST_TAGMSK_DESC_CFG);
            // Config register bits: bit 0 valid, bits 1-3 target, bits 4-6 action, bit 7 truncate.
            // SetSelectionMaskEx packs the same layout.
            bool isValid = ((address & 0x01) == 0x01);
            int target = ((int)address >> 1) & 0x07;
            int action = ((int)address >> 4) & 0x07;
            bool isTruncated = ((address >> 7) & 0x01) == 0x01;

            address = ReadMACRegister((uint)MacReg.HST_TAGMSK_BANK);
            // Only two bits are kept, matching the 0x03 mask that SetSelectionMaskEx writes.
            int bank = (int)(address & 0x03);

            address = ReadMACRegister((uint)MacReg.HST_TAGMSK_PTR);
            // The pointer register is used whole as the offset.
            uint offset = address;

            address = ReadMACRegister((uint)MacReg.HST_TAGMSK_LEN);
            int length = (int)address & 0xFFFF;
            if (length > MAX_MASK_LEN_BIT)
                length = MAX_MASK_LEN_BIT;

            // Rounds the bit length up to whole 32-bit words. Example: 40 bits gives 2 words, 8
            // bytes and 16 hex characters. The length is capped at 1024 bits, which is 32 words.
            int maskLen = (length + (WORD_LEN * 8 - 1)) / (WORD_LEN * 8);
            int len = maskLen * WORD_LEN;
            byte[] temp = new byte[len];
            // Words are read from consecutive registers starting at HST_TAGMSK_0_3. A length of 0
            // reads none and gives an empty mask string.
            for (uint i = 0; i < maskLen; i++)
            {
                address = ReadMACRegister((uint)MacReg.HST_TAGMSK_0_3 + i);
                // BitConverter uses host byte order (little-endian on .NET desktop), mirroring the
                // ToUInt32 in SetSelectionMaskEx so a round trip keeps the byte order.
                Buffer.BlockCopy(BitConverter.GetBytes(address), 0, temp, (int)(i * WORD_LEN), WORD_LEN);
            }
            string mask = HexUtil.GetHex(temp, 0, len);

            RfidSelectMaskItem item = new RfidSelectMaskItem(isValid, (MaskTargetType)target, (MaskActionType)action, (BankType)bank, offset, length, mask, isTruncated);
            ATrace.i(TAG, true, "INFO. GetSelectionMaskEx({0}) - [{1}]", index, item);
            return item;
        }

        /// <summary>
        /// Programs one mask slot through MAC registers in a fixed order: slot select, config,
        /// bank, pointer, length, then the mask words. A failed write returns false at once,
        /// leaving the slot partly written.
        /// </summary>
        public bool SetSelectionMaskEx(int index, RfidSelectMaskItem item)
        {
            // Writes to the mask slot picked by the index register, so the index must be written
            // first. Concurrent calls can interleave slots.
            uint address = (uint)(index & 0x07);
            if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_DESC_SEL, address))
            {
                ATrace.e(TAG, true, "ERROR. SetSelectionMaskEx({0}, [{1}]) - Failed to set select mask index", index, item);
                return false;
            }

            address = 0;
            // Example: Enabled true, Target 2, Action 3 and Trunk false give 1 + 4 + 48 = 0x35,
            // which GetSelectionMaskEx decodes back to the same four fields.
            address += item.Enabled ? (uint)0x01 : (uint)0x00;
            address += ((uint)item.Target & 0x07) << 1;
            address += ((uint)item.Action & 0x07) << 4;
            address += (uint)(((item.Trunk ? 1 : 0) & 0x01) << 7);
            if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_DESC_CFG, address))
            {
                ATrace.e(TAG, true, "ERROR. SetSelectionMaskEx({0}, [{1}]) - Failed to set select mask config", index, item);
                return false;
            }

            // Only the two low bank bits are written.
            address = ((uint)item.Bank & 0x03);
            if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_BANK, address))
            {
                ATrace.e(TAG, true, "ERROR. SetSelectionMaskEx({0}, [{1}]) - Failed to set select mask bank", index, item);
                return false;
            }

            address = item.Offset;
            if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_PTR, address))
            {
                ATrace.e(TAG, true, "ERROR. SetSelectionMaskEx({0}, [{1}]) - Failed to set select mask offset", index, item);
                return false;
            }

            // The length is in bits, and only its low 16 bits go into the register.
            address = (uint)(item.Length & 0xFFFF);
            if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_LEN, address))
            {
                ATrace.e(TAG, true, "ERROR. SetSelectionMaskEx({0}, [{1}]) - Failed to set select mask length", index, item);
                return false;
            }

            string mask = item.Mask;
            // The word count rounds the bit length up to 32-bit words. Example: 33 bits needs 2
            // words, which is 8 bytes.
            int maskLen = (item.Length + (WORD_LEN * 8 - 1)) / (WORD_LEN * 8);
            int len = maskLen * WORD_LEN;

            // The hex mask is right-padded with zeros to whole words. Example: 40 bits with
            // "AABBCCDDEE" is sent as AABBCCDDEE000000.
            byte[] temp = HexUtil.GetBytes(mask.PadRight(len * 2, '0'), len);

            for (uint i = 0; i < maskLen; i++)
            {
                // ToUInt32 reads four bytes in host order, so the bytes AA BB CC DD become
                // 0xDDCCBBAA on little-endian hosts and are written in that form.
                address = BitConverter.ToUInt32(temp, (int)i * WORD_LEN);
                // There is a 50 ms pause before each data word. A 32-word mask takes at least 1.6
                // s.
                System.Threading.Thread.Sleep(50);
                if (!WriteMACRegister((uint)MacReg.HST_TAGMSK_0_3 + i, address))
                {
                    ATrace.e(TAG, true, "ERROR. SetSelectionMaskEx({0}, [{1}]) - Failed to set select mask [{2:X08}]", index, item, (uint)MacReg.HST_TAGMSK_0_3 + i);
                    return false;
                }
            }

            ATrace.i(TAG, true, "INFO. SetSelectionMaskEx({0}, [{1}])", index, item);
            return true;
        }

        /// <summary>
        /// Posts a module reset without waiting or pausing. Action, the protocol and the connection
        /// are left as they are.
        /// </summary>
        public bool ResetModule()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. ResetModule() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            uint result;
            if ((result = m_Protocol.PostPacket(A312Command.CMD_UHF_RESET)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. ResetModule() - Failed to reset RFID module [{0}]", A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. ResetModule()");
            return true;
        }

        /// <summary>
        /// Posts a reader reset and then blocks for 500 ms. Disconnect calls it first, so after a
        /// Disconnect LastError holds its result, including ERR_NOT_CONNECTED when no protocol
        /// exists.
        /// </summary>
        public bool HardReset()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. HardReset() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            uint result;
            if ((result = m_Protocol.PostPacket(A312Command.CMD_READER_RESET)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. HardReset() - Failed to reset device [{0}]", A312Result.ToString(result));
                return false;
            }
            // Gives the device time to reinitialise after the init message before anything else is
            // sent.
            System.Threading.Thread.Sleep(500);

            ATrace.i(TAG, true, "INFO. HardReset()");
            return true;
        }

        /// <summary>
        /// Sends a single bool to switch the carrier on or off. No state is kept locally.
        /// </summary>
        public bool SetCarrierWave(bool enable)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetCarrierWave({0}) - Failed to invalid connection [{1}]", enable, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write(enable);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetCarrierWave({0}) - Failed to build carrier wave data [{1}]", enable, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_CW_ON_OFF, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetCarrierWave({0}) - Failed to set carrier wave [{1}]", enable, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetCarrierWave({0})", enable);
            return true;
        }

        /// <summary>
        /// The payload order is the enable flag first and then the channel index as one byte, so
        /// indexes above 255 wrap.
        /// </summary>
        public bool SetHoppingChannel(int index, bool enable)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetHoppingChannel({0}, {1}) - Failed to invalid connection [{2}]", index, enable, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write(enable);
                    builder.Write((byte)index);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetHoppingChannel({0}, {1}) - Failed to build carrier wave data [{2}]", index, enable, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_HOPPING_ON_OFF_CHANNEL, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetHoppingChannel({0}, {1}) - Failed to set carrier wave [{2}]", index, enable, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetHoppingChannel({0}, {1})", index, enable);
            return true;
        }

        /// <summary>
        /// Sends a fixed channel frequency, flagged for some bands. The band comes from the cached
        /// m_GlobalBand or from a lookup made here.
        /// </summary>
        public bool SetSingleChannelFreq(int freq)
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetSingleChannelFreq({0}) - Failed to invalid connection [{1}]", freq, A312Result.ToString(LastError));
                return false;
            }
            // The band is fetched on first use so the frequency flag below can be decided.
            if (m_GlobalBand == GlobalBand.Unknown)
                GetGlobalBand();

            // Korea, ETSI and Japan frequencies are sent with bit 0x00100000 set. Other bands send
            // the value as is.
            if (m_GlobalBand == GlobalBand.Korea || m_GlobalBand == GlobalBand.ETSI || m_GlobalBand == GlobalBand.Japan)
                freq |= 0x00100000;

            // LastError is reset only after the band lookup, so a failed lookup does not fail this
            // call, and the frequency then goes out without the flag.
            LastError = A312Result.ERR_SUCCESSFUL;

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    // freq is written as a 32-bit value. The traces below show it with the band
                    // flag already applied.
                    builder.Write(freq);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetSingleChannelFreq({0}) - Failed to build single channel frequency data [{1}]", freq, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_SET_SINGLE_CHANNEL_NUMBER, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetSingleChannelFreq({0}) - Failed to set single channel frequency [{1}]", freq, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetSingleChannelFreq({0})", freq);
            return true;
        }

        /// <summary>
        /// The antenna number goes as one byte, then the power as a 32-bit value sent unscaled,
        /// unlike SetAntParam and SetRfidConfig, which multiply power by 10.
        /// </summary>
        public bool SetTestAntPower(int antNo, int power)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetTestAntPower({0}, {1}) - Failed to invalid connection [{2}]", antNo, power, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write((byte)antNo);
                    builder.Write(power);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetTestAntPower({0}, {1}) - Failed to build test antenna power data [{2}]", antNo, power, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_SET_TEST_ANT_POWER, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetTestAntPower({0}, {1}) - Failed to set test antenna power [{2}]", antNo, power, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetTestAntPower({0}, {1})", antNo, power);
            return true;
        }

        /// <summary>
        /// Decodes the reply as ASCII. An empty reply returns an empty name with LastError still at
        /// success. DeviceName is updated whenever decoding succeeds.
        /// </summary>
        public string GetDevName()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetDevName() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return string.Empty;
            }

            uint result;
            byte[] data;

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_GET_DEVICE_NAME, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetDevName() - Failed to get device name [{0}]", A312Result.ToString(result));
                return string.Empty;
            }

            string name;
            try
            {
                name = Encoding.ASCII.GetString(data);
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetDevName() - Failed to parse device name data [{0}]", e.Message);
                return string.Empty;
            }
            DeviceName = name;
            ATrace.i(TAG, true, "INFO. GetDevName() - [{0}]", name);
            return name;
        }

        /// <summary>
        /// Encodes name as ASCII, so characters outside ASCII are sent as question marks. A null
        /// name throws in GetBytes and is reported as a build error.
        /// </summary>
        public bool SetDevName(string name)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetDevName([{0}]) - Failed to invalid connection [{1}]", name, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                data = Encoding.ASCII.GetBytes(name);
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetDevName([{0}]) - Failed to build device name data [{1}]", name, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_PC_SET_DEVICE_NAME, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetDevName([{0}]) - Failed to set device name [{1}]", name, A312Result.ToString(result));
                return false;
            }

            // DeviceName changes only after the device has accepted the new name.
            DeviceName = name;
            ATrace.i(TAG, true, "INFO. SetDevName([{0}])", name);
            return true;
        }

        /// <summary>
        /// Five external input states, one bool each in packet order, the same layout
        /// OnChangeExtInputStatus parses from received packets.
        /// </summary>
        public ExternalDigitalInputInfo GetExternalDigitalInputStatus()
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetExternalDigitalInputStatus() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            uint result;
            byte[] data;
            if ((result = m_Protocol.SendPacket(A312Command.CMD_GET_BOX_INPUT_STATUS, out data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. GetExternalDigitalInputStatus() - Failed to get external digital input status [{0}]", A312Result.ToString(result));
                return null;
            }

            ExternalDigitalInputInfo info;
            try
            {
                using (PacketParser reader = new PacketParser(true, data))
                {
                    info = new ExternalDigitalInputInfo(new bool[] { reader.ReadBool(), reader.ReadBool(), reader.ReadBool(), reader.ReadBool(), reader.ReadBool() });
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_INVLIAD_DATA;
                ATrace.e(TAG, true, e, "ERROR. GetExternalDigitalInputStatus() - Failed to parse external digital input status [{0}]", e.Message);
                return null;
            }

            ATrace.i(TAG, true, "INFO. GetExternalDigitalInputStatus() - [{0}]", info);
            return info;
        }

        /// <summary>
        /// Same payload as SetDigitalOutputStatus (port byte, then bool), sent to the external
        /// output command.
        /// </summary>
        public bool SetExternalDigitalOutputStatus(int port, bool enable)
        {
            LastError = A312Result.ERR_SUCCESSFUL;

            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetExternalDigitalOutputStatus({0}, {1}) - Failed to invalid connection [{2}]", port, enable, A312Result.ToString(LastError));
                return false;
            }

            uint result;
            byte[] data;
            try
            {
                using (PacketBuilder builder = new PacketBuilder(true))
                {
                    builder.Write((byte)port);
                    builder.Write(enable);
                    data = builder.GetBytes();
                }
            }
            catch (System.Exception e)
            {
                LastError = A312Result.ERR_PROTOCOL_BUILD_PACKET_DATA;
                ATrace.e(TAG, true, e, "ERROR. SetExternalDigitalOutputStatus({0}, {1}) - Failed to build external digital output status data [{2}]", port, enable, e.Message);
                return false;
            }

            if ((result = m_Protocol.SendPacket(A312Command.CMD_SET_BOX_OUTPUT_STATUS, data)) != A312Result.ERR_SUCCESSFUL)
            {
                LastError = result;
                ATrace.e(TAG, true, "ERROR. SetExternalDigitalOutputStatus({0}, {1}) - Failed to set external digital output status [{2}]", port, enable, A312Result.ToString(result));
                return false;
            }

            ATrace.i(TAG, true, "INFO. SetExternalDigitalOutputStatus({0}, {1})", port, enable);
            return true;
        }

        /// <summary>
        /// ReadOEMRegister resets LastError itself, so the check below sees only this read's
        /// outcome. When not connected, false comes back with ERR_NOT_CONNECTED.
        /// </summary>
        public bool GetAntennaEchoDetection()
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetAntennaEchoDetection() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return false;
            }

            uint value = ReadOEMRegister(A312Const.OEMCFGADDR_HW_OPTIONS0);
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. GetAntennaEchoDetection() - Failed to read OEM register [OEMCFGADDR_HW_OPTIONS0] [{0}]", A312Result.ToString(LastError));
                return false;
            }

            // Echo detection counts as enabled when the low byte of HW_OPTIONS0 is zero.
            // SetAntennaEchoDetection writes values whose low byte follows this rule.
            bool enable = (value & 0xFF) == 0x00;
            AntennaEchoDetection = enable;
            ATrace.i(TAG, true, "INFO. GetAntennaEchoDetection() - [{0}]", enable);
            return enable;
        }

        /// <summary>
        /// The cached property changes only after the write succeeds. StartService reads the device
        /// value again on the next connect.
        /// </summary>
        public bool SetAntennaEchoDetection(bool enable)
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetAntennaEchoDetection([{0}]) - Failed to invalid connection [{1}]", enable, A312Result.ToString(LastError));
                return false;
            }

            // This write goes through the with-reset command, and the device applies it by
            // resetting.
            if (!WriteOEMRegisterWithReset(A312Const.OEMCFGADDR_HW_OPTIONS0, enable ? (uint)0x01100000 : (uint)0x01100010))
            {
                ATrace.e(TAG, true, "ERROR. SetAntennaEchoDetection([{0}]) - Failed to write OEM register [OEMCFGADDR_HW_OPTIONS0] [{1}]", enable, A312Result.ToString(LastError));
                return false;
            }
            AntennaEchoDetection = enable;

            ATrace.i(TAG, true, "INFO. SetAntennaEchoDetection({0})", enable);
            return true;
        }

        /// <summary>
        /// Resolves the band from the custom band register first, matched by Code against the
        /// loaded table, and then from the regulatory region register. Each outcome, including
        /// Unknown on failure, is cached in m_GlobalBand. When not connected the cached value is
        /// returned unchanged.
        /// </summary>
        public GlobalBand GetGlobalBand()
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetGlobalBand() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return m_GlobalBand;
            }

            UInt32 readValue = ReadOEMRegister(A312Const.OEMCFGADDR_CUSTOM_GLOBALBAND);
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. GetGlobalBand() - Failed to read OEM register [OEMCFGADDR_CUSTOM_GLOBALBAND] [{0}]", A312Result.ToString(LastError));
                m_GlobalBand = GlobalBand.Unknown;
                return m_GlobalBand;
            }

            // The custom band code is matched first against the table loaded at startup. Before
            // StartService, m_aryGlobalBands is null and the foreach throws.
            foreach (GlobalBand band in m_aryGlobalBands)
            {
                if (band.Code == readValue)
                {
                    m_GlobalBand = band;
                    ATrace.i(TAG, true, "INFO. GetGlobalBand() - [{0}]", m_GlobalBand);
                    return m_GlobalBand;
                }
            }

            readValue = ReadOEMRegister(A312Const.OEMCFGADDR_REGULATORY_REGION);
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. GetGlobalBand() - Failed to read OEM register [OEMCFGADDR_REGULATORY_REGION] [{0}]", A312Result.ToString(LastError));
                m_GlobalBand = GlobalBand.Unknown;
                return m_GlobalBand;
            }

            // Falls back to the regulatory region register: 0 is FCC, 1 is ETSI, 2 is Japan.
            // Anything else gives Unknown.
            switch (readValue)
            {
                case 0:
                    {
                        m_GlobalBand = GlobalBand.FCC;
                        ATrace.i(TAG, true, "INFO. GetGlobalBand() - [{0}]", m_GlobalBand);
                        return m_GlobalBand;
                    }
                case 1:
                    {
                        m_GlobalBand = GlobalBand.ETSI;
                        ATrace.i(TAG, true, "INFO. GetGlobalBand() - [{0}]", m_GlobalBand);
                        return m_GlobalBand;
                    }
                case 2:
                    {
                        m_GlobalBand = GlobalBand.Japan;
                        ATrace.i(TAG, true, "INFO. GetGlobalBand() - [{0}]", m_GlobalBand);
                        return m_GlobalBand;
                    }
                default:
                    {
                        ATrace.e(TAG, true, "ERROR. GetGlobalBand() - Failed to read unknown OEM register [OEMCFGADDR_REGULATORY_REGION] [0x{0:X08}]", readValue);
                        m_GlobalBand = GlobalBand.Unknown;
                        return m_GlobalBand;
                    }
            }
        }

        /// <summary>
        /// Writes band.Code to the custom band register and caches band. A code that is not in the
        /// loaded table is not matched by a later GetGlobalBand, which then falls back to the
        /// regulatory region.
        /// </summary>
        public bool SetGlobalBand(GlobalBand band)
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. SetGlobalBand([{0}]) - Failed to invalid connection [{1}]", band, A312Result.ToString(LastError));
                return false;
            }

            if (!WriteOEMRegister(A312Const.OEMCFGADDR_CUSTOM_GLOBALBAND, (uint)band.Code))
            {
                ATrace.e(TAG, true, "ERROR. SetGlobalBand([{0}]) - Failed to write global band [{1}]", band, A312Result.ToString(LastError));
                return false;
            }
            m_GlobalBand = band;

            ATrace.i(TAG, true, "INFO. SetGlobalBand([{0}])", band);
            return true;
        }

        /// <summary>
        /// Returns the live array. Changes to its elements affect the lookups in GetGlobalBand but
        /// are not saved to the file.
        /// </summary>
        public GlobalBand[] GetGlobalBandTable()
        {
            return m_aryGlobalBands;
        }

        /// <summary>
        /// Replaces the in-memory table and persists it, so the next StartService loads it. Always
        /// reports success; a save failure surfaces as an exception.
        /// </summary>
        public bool SetGlobalBandTable(GlobalBand[] table)
        {
            m_aryGlobalBands = table;
            GlobalBandTable config = new GlobalBandTable(table);
            config.Save(GLOBAL_BAND_FILENAME);
            return true;
        }

        /// <summary>
        /// Builds extended antenna data from four reads: GetAntParam, GetAntRevAdc and the two
        /// reverse-power calibration registers. Any failed step returns null with that step's
        /// LastError, and AntennaParams is updated only when all four succeed.
        /// </summary>
        public AntParamExInfo GetAntParamEx()
        {
            if (m_Protocol == null)
            {
                LastError = A312Result.ERR_NOT_CONNECTED;
                ATrace.e(TAG, true, "ERROR. GetAntParamEx() - Failed to invalid connection [{0}]", A312Result.ToString(LastError));
                return null;
            }

            AntRevInfo revAdc;
            AntParamInfo info = GetAntParam();
            if (info == null)
            {
                ATrace.e(TAG, true, "ERROR. GetAntParamEx() - Failed to get antenna parameter [{0}]", A312Result.ToString(LastError));
                return null;
            }

            // The 500 ms pause between the parameter query and the reverse ADC query is kept as
            // part of the sequence.
            System.Threading.Thread.Sleep(500);

            revAdc = GetAntRevAdc();
            if (revAdc == null)
            {
                ATrace.e(TAG, true, "ERROR. GetAntParamEx() - Failed to get antenna REV. ADC [{0}]", A312Result.ToString(LastError));
                return null;
            }

            // The register value is cast to int, so values above int.MaxValue become negative.
            int revCal0 = (int)ReadOEMRegister(A312Const.OEMCFGADDR_RFCAL_REVPWR_A0);
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. GetAntParamEx() - Failed to read OEM register [OEMCFGADDR_RFCAL_REVPWR_A0] [{0}]", A312Result.ToString(LastError));
                return null;
            }

            int revCal1 = (int)ReadOEMRegister(A312Const.OEMCFGADDR_RFCAL_REVPWR_A1);
            if (LastError != A312Result.ERR_SUCCESSFUL)
            {
                ATrace.e(TAG, true, "ERROR. GetAntParamEx() - Failed to read OEM register [OEMCFGADDR_RFCAL_REVPWR_A1] [{0}]", A312Result.ToString(LastError));
                return null;
            }

            // The shared AntennaParams instance is updated in place and returned. Callers hold a
            // live reference that later calls overwrite.
            AntennaParams.SetParamInfo(info, revAdc, revCal0, revCal1);

            ATrace.i(TAG, true, "INFO. GetAntParamEx() - [{0}]", AntennaParams);
            return AntennaParams;
        }

        /// <summary>
        /// Formats the device name and the connector's own text. An empty second part means no
        /// connector is assigned.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]:[{1}]", DeviceName, (m_Connector == null) ? "" : m_Connector.ToString());
        }

        #endregion

        #endregion
    }
}
