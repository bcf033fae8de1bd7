/*
 * Wraps one SDK reader behind the program's IReader. The constructor subscribes to each SDK event
 * and raises the matching adapter event, so subscribers receive the adapter and never the SDK
 * object. All other methods pass straight through to the SDK reader. The stored address follows
 * the last Connect call, and the SDK reader's Name holds the nickname.
 */
using System;
using Impinj.Location.Algorithms;
using Impinj.OctaneSdk;
using Org.LLRP.LTK.LLRPV1;

namespace ItemTest
{
    /// <summary>
    /// The program's IReader over the SDK's ImpinjReader. The SDK's events are raised again as the
    /// IReader events, with this adapter as the reader.
    /// </summary>
    public class ImpinjReaderAdapter : IReader
    {
        private readonly ImpinjReader reader = new ImpinjReader();
        /// <summary>
        /// Holds the host name from the constructor; each Connect(address) replaces it.
        /// </summary>
        private string address;

        /// <summary>
        /// name is the reader's host name or address, used by Connect(); nickname is the reader's
        /// label.
        /// </summary>
        public ImpinjReaderAdapter(string name, string nickname)
        {
            address = name;
            reader.Name = nickname;

            // With no subscriber, the ?. call drops the report.
            reader.TagsReported += (sender, report) => TagsReported?.Invoke(this, report);
            reader.TagOpComplete += (sender, report) => TagOpComplete?.Invoke(this, report);
            reader.DirectionReported += (sender, report) => DirectionReported?.Invoke(this, report);
            reader.LocationReported += (sender, report) => LocationReported?.Invoke(this, report);
            reader.GpiChanged += (sender, e) => GpiChanged?.Invoke(this, e);
            reader.DiagnosticsReported += (sender, report) => DiagnosticsReported?.Invoke(this, report);
            reader.ConnectionLost += (sender) => ConnectionLost?.Invoke(this);
        }

        #region IReader Properties
        /// <summary>
        /// Each adapter creates its own engine, when it is constructed.
        /// </summary>
        public RShellEngine RShell { get; } = new RShellEngine();
        /// <summary>
        /// The connected address, or the name given before the first connection.
        /// </summary>
        public string Address => string.IsNullOrEmpty(reader.Address) ? address : reader.Address;
        public bool IsConnected => reader.IsConnected;
        /// <summary>
        /// Follows Address, so it can change after a Connect to another address.
        /// </summary>
        public string Identifier => Address;
        /// <summary>
        /// These three are plain stored values; the adapter's own code does not read them.
        /// </summary>
        public ushort ComputeWindowSeconds { get; set; }
        public uint LastCycleDurationMicroSeconds { get; set; }
        public ConfidenceSelection ConfidenceSelection { get; set; }
        #endregion

        #region IReader Events
        public event DirectionReportedHandler DirectionReported;
        public event TagsReportedHandler TagsReported;
        public event GpiChangedHandler GpiChanged;
        public event TagOpCompleteHandler TagOpComplete;
        public event LocationReportedHandler LocationReported;
        public event DiagnosticsReportedHandler DiagnosticsReported;
        public event ConnectionLostHandler ConnectionLost;
        #endregion

        #region IReader Methods
        public void Connect()
        {
            // Uses the stored name, which is empty for a reader created without one.
            Connect(address);
        }

        public void Connect(String address)
        {
            // The address is stored before connecting, so it is kept even if the connection
            // attempt throws.
            this.address = address;
            reader.Connect(address);
        }

        public void Disconnect() => reader.Disconnect();
        public void Start() => reader.Start();
        public void Stop() => reader.Stop();
        public void AddOpSequence(TagOpSequence sequence) => reader.AddOpSequence(sequence);
        public void ApplySettings(Settings settings) => reader.ApplySettings(settings);
        public void ApplySettings(MSG_SET_READER_CONFIG config, MSG_ADD_ROSPEC rospec) => reader.ApplySettings(config, rospec);
        public void ApplyDefaultSettings() => reader.ApplyDefaultSettings();
        public Settings QueryDefaultSettings() => reader.QueryDefaultSettings();
        public FeatureSet QueryFeatureSet() => reader.QueryFeatureSet();
        public MSG_ADD_ROSPEC BuildAddROSpecMessage(Settings settings) => reader.BuildAddROSpecMessage(settings);
        public MSG_SET_READER_CONFIG BuildSetReaderConfigMessage(Settings settings) => reader.BuildSetReaderConfigMessage(settings);
        #endregion
    }
}
