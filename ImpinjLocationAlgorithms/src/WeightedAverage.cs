using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Impinj.Location.Algorithms.Interfaces;

namespace Impinj.Location.Algorithms
{
    /// <summary>
    /// A weighted average algorithm using raw_confidence or Location Reporting
    ///   confidence as the weight.
    /// </summary>
    public class WeightedAverage
    {
        /// <summary>
        /// Maps each EPC to the latest report from each reader; empty inner maps are removed.
        /// </summary>
        private readonly Dictionary<string, Dictionary<IReader, LocationReport>> _epcInfos =
            new Dictionary<string, Dictionary<IReader, LocationReport>>();

        private const uint MetricTagLocationConfidence = 130;  //MetricID::TagLocationConfidence
        private const uint MetricNumberOfCycles = 136; //MetricID::NumberOfCycles

        /// <summary>
        /// Add a tag's Location Report
        /// </summary>
        /// <param name="reader">The reader instance calculating the position</param>
        /// <param name="locationReport">The tag's Location Report</param>
        /// <returns>The calculated position</returns>
        public CalculatedPosition AddRead(IReader reader, LocationReport locationReport)
        {
            // Select the confidence to use if it has not been provided
            if (reader.ConfidenceSelection == ConfidenceSelection.Unset)
            {
                // Decided once from this reader's first report and written back onto the reader,
                // so later reports never change the choice.
                reader.ConfidenceSelection = ConfidenceKeyExists(locationReport.Data)
                    ? ConfidenceSelection.ReaderConfidence
                    : ConfidenceSelection.RawConfidence;
            }

            // It is possible to false negative cycles (aka a repeated cycle with no data)
            if (locationReport.ReadCount == 0)
            {
                // A zero read count drops this reader's earlier report, so a stale position stops
                // counting toward the tag.
                RemoveRead(locationReport.Epc, reader);
                return null;
            }

            // Update the stored report, or add it if its not there
            if (_epcInfos.TryGetValue(locationReport.Epc, out Dictionary<IReader, LocationReport> epcInfo))
            {
                epcInfo[reader] = locationReport;
            }
            else
            {
                _epcInfos.Add(locationReport.Epc, new Dictionary<IReader, LocationReport> { { reader, locationReport } });
            }

            // Recomputes from every reader's latest report for this EPC, not only the one just
            // added.
            return ComputePosition(locationReport.Epc);
        }

        /// <summary>
        /// Remove a tag's previous Location Report
        /// </summary>
        /// <param name="reader">The reader instance related to the tag</param>
        /// <param name="epc">The tag's unique EPC code</param>
        public void RemoveRead(string epc, IReader reader)
        {
            if (_epcInfos.TryGetValue(epc, out Dictionary<IReader, LocationReport> epcInfo))
            {
                epcInfo.Remove(reader);

                if (!epcInfo.Any())
                {
                    _epcInfos.Remove(epc);
                }
            }
        }

        /// <summary>
        /// Calculate the position of a tag using known Location Report data.
        /// </summary>
        /// <param name="epc">The tag's unique EPC code</param>
        /// <returns>The calculated position</returns>
        private CalculatedPosition ComputePosition(string epc)
        {
            var weightedSum = new Vector2();
            var weightTotal = 0f;

            foreach (var reader in _epcInfos[epc].Keys)
            {
                var locationReport = _epcInfos[epc][reader];

                // Each reader's own selection applies, so one tag can mix reader and raw
                // confidences in a single average.
                var confidence = reader.ConfidenceSelection == ConfidenceSelection.ReaderConfidence ?
                                    (float) CalculateUsingReaderConfidence(locationReport.Data) :
                                    (float) CalculateUsingRawConfidence(reader, locationReport);

                weightedSum += locationReport.Coordinates * new Vector2(confidence);
                weightTotal += confidence;
            }

            // If every confidence is zero, the division by zero gives NaN coordinates rather than
            // throwing.
            var position = weightedSum / new Vector2(weightTotal);
            // Confidence is the sum of the weights, so more readers or stronger reads raise it.
            return new CalculatedPosition() {Position = position, Confidence = weightTotal};
        }

        /// <summary>
        /// Determine if the confidence key exists in the Location Report data
        /// </summary>
        /// <param name="data">Tag's custom data field</param>
        /// <returns>True if key exists</returns>
        internal static bool ConfidenceKeyExists(List<uint> data)
        {
            // Data is read as key/value pairs: even indices are metric IDs, odd indices are their
            // values.
            for (var i = 0; i < data.Count; i += 2)
            {
                if (data[i] == MetricTagLocationConfidence)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calculate the confidence using Location Report confidence.
        /// </summary>
        /// <param name="data">Tag's custom data field</param>
        /// <returns>The confidence to use for the calculated position</returns>
        internal static double CalculateUsingReaderConfidence(List<uint> data)
        {
            uint confidence = 0;
            var numberOfCycles = 0u;

            for (var i = 0; i < data.Count; i += 2)
            {
                if (data[i] == MetricTagLocationConfidence)
                {
                    // A key in the last slot with no value after it makes this index throw.
                    confidence = data[i + 1];
                }

                if (data[i] == MetricNumberOfCycles)
                {
                    numberOfCycles = data[i + 1];
                }
            }

            // No cycle count, or zero, gives weight zero instead of dividing by zero.
            if (numberOfCycles == 0)
            {
                return 0;
            }

            // For example, confidence 300 over 10 cycles gives weight 30.
            return (double) confidence / numberOfCycles;
        }

        /// <summary>
        /// Calculate the confidence using the raw confidence technique.
        /// </summary>
        /// <param name="reader">The reader instance calculating the position</param>
        /// <param name="locationReport">The tag's Location Report</param>
        /// <returns>The confidence to use for the calculated position</returns>
        internal static double CalculateUsingRawConfidence(IReader reader, LocationReport locationReport)
        {
            // Account for the last cycle that had the read count increase. During that cycle, read
            // count would have been zero since by definition, read count is the cycles that at at
            // least as big as this cycle.
            double numberOfCycles = 1;
            // Converts microseconds to seconds; for example, 250000 gives 0.25.
            var cycleDurationSeconds = reader.LastCycleDurationMicroSeconds / 1000000d;

            if (cycleDurationSeconds != 0)
            {
                // For example, a 2 s window with 0.25 s cycles gives 1 + 8 = 9 cycles. A zero
                // cycle duration leaves the count at 1.
                numberOfCycles += Math.Floor(reader.ComputeWindowSeconds / cycleDurationSeconds);
            }

            // Read rate per cycle; for example, 6 reads over 9 cycles gives about 0.67.
            return locationReport.ReadCount / numberOfCycles;
        }
    }
}
