/*
 * Declares the reader contract ItemTest programs against, extending the location-algorithms
 * IReader with connection, start and stop, settings and report events. Settings can be applied as
 * Octane Settings objects or as raw LLRP messages. The delegate types at the end of the file are
 * the handler types for those events.
 */
using System;
using System.Linq;
using Impinj.Location.Algorithms.Interfaces;
using Impinj.OctaneSdk;
using Org.LLRP.LTK.LLRPV1;

namespace ItemTest
{
    /// <summary>
    /// Instead of Impinj.Location.Algorithms.Interfaces.IReader (LocationEngine's ImpinjReader) for the direction object,
    /// ItemTest IReader interface for hopefully quicker updates when/if needed
    /// </summary>
    public interface IReader : Impinj.Location.Algorithms.Interfaces.IReader
    {
        /// <summary>
        /// needed for Rshell data capture from within ItemTest itself on Itemize Ultra-like readers
        /// </summary>
        RShellEngine RShell { get; }
        string Address { get; }
        bool IsConnected { get; }

        /// <summary>
        /// Each event's handler type passes this ItemTest IReader, not the base interface, so
        /// subscribers can use the members declared here.
        /// </summary>
        event DirectionReportedHandler DirectionReported;
        event TagsReportedHandler TagsReported;
        event GpiChangedHandler GpiChanged;
        event TagOpCompleteHandler TagOpComplete;
        event LocationReportedHandler LocationReported;
        event DiagnosticsReportedHandler DiagnosticsReported;
        event ConnectionLostHandler ConnectionLost;

        void AddOpSequence(TagOpSequence sequence);
        void Connect();
        void Connect(String address);
        void Disconnect();
        void Start();
        void Stop();
        void ApplySettings(Impinj.OctaneSdk.Settings settings);
        /// <summary>
        /// Takes prebuilt LLRP messages instead of Octane settings, and the two Build methods below
        /// return messages of exactly these types from a Settings object.
        /// </summary>
        void ApplySettings(MSG_SET_READER_CONFIG config, MSG_ADD_ROSPEC rospec);
        void ApplyDefaultSettings();
        Settings QueryDefaultSettings();
        FeatureSet QueryFeatureSet();
        MSG_ADD_ROSPEC BuildAddROSpecMessage(Impinj.OctaneSdk.Settings settings);
        MSG_SET_READER_CONFIG BuildSetReaderConfigMessage(Impinj.OctaneSdk.Settings settings);
    }

    /// <summary>
    /// Each handler receives the reader that raised the event and that event's report or GPI data,
    /// except ConnectionLostHandler, which receives only the reader.
    /// </summary>
    public delegate void TagsReportedHandler(IReader reader, TagReport report);
    public delegate void TagOpCompleteHandler(IReader reader, TagOpReport report);
    public delegate void LocationReportedHandler(IReader reader, LocationReport report);
    public delegate void DirectionReportedHandler(IReader reader, DirectionReport report);
    public delegate void GpiChangedHandler(IReader reader, GpiEvent e);
    public delegate void DiagnosticsReportedHandler(IReader reader, DiagnosticReport report);
    public delegate void ConnectionLostHandler(IReader reader);
}
