/*
 * Checks how WeightedAverage merges reports from several readers into one weighted mean position.
 * A report carrying Data values gives the reader ReaderConfidence weighting. A report with none
 * gives it RawConfidence, weighted by its read count against the cycles expected in the window. A
 * later zero read count removes that reader from the result.
 */
using System.Collections.Generic;
using System.Numerics;
using Impinj.Location.Algorithms;
using Impinj.Location.Algorithms.Interfaces;
using Xunit;

namespace Tests.LocationAlgorithms
{
    public class WeightedAverageTests
    {
        private class Reader : IReader
        {
            public string Identifier { get; set; }
            public ushort ComputeWindowSeconds { get; set; }
            public uint LastCycleDurationMicroSeconds { get; set; }
            public ConfidenceSelection ConfidenceSelection { get; set; }
        }

        /// <summary>
        /// The y coordinate is always zero, so only X is compared, and every report uses the same
        /// EPC so all reads combine.
        /// </summary>
        private static LocationReport Report(float x, uint readCount, params uint[] data)
        {
            return new LocationReport { Epc = "E1", Coordinates = new Vector2(x, 0), ReadCount = readCount, Data = new List<uint>(data) };
        }

        [Fact]
        public void AddRead_WeighsReaderAndRawConfidence_AndZeroReadCountDropsTheReader()
        {
            var algorithm = new WeightedAverage();
            var withMetrics = new Reader { Identifier = "a" };
            // 2 s window of 0.25 s cycles gives 9 cycles, so 9 reads weigh 1.
            var raw = new Reader { Identifier = "b", ComputeWindowSeconds = 2, LastCycleDurationMicroSeconds = 250000 };

            // Confidence 300 over 10 cycles weighs 30.
            algorithm.AddRead(withMetrics, Report(10, 1, 130, 300, 136, 10));
            // Weights 30 and 1 give X = (10·30 + 41·1) / 31 = 341 / 31 = 11 and a combined
            // confidence of 30 + 1 = 31.
            CalculatedPosition both = algorithm.AddRead(raw, Report(41, 9));

            Assert.Equal(ConfidenceSelection.ReaderConfidence, withMetrics.ConfidenceSelection);
            Assert.Equal(ConfidenceSelection.RawConfidence, raw.ConfidenceSelection);
            Assert.Equal(11f, both.Position.X, 3);
            Assert.Equal(31d, both.Confidence, 3);

            // A zero read count returns null here, and the next result uses only the first reader.
            Assert.Null(algorithm.AddRead(raw, Report(41, 0)));
            CalculatedPosition alone = algorithm.AddRead(withMetrics, Report(10, 1, 130, 300, 136, 10));
            Assert.Equal(10f, alone.Position.X, 3);
            Assert.Equal(30d, alone.Confidence, 3);
            // The cycle count may come before the confidence.
            Assert.Equal(30d, algorithm.AddRead(withMetrics, Report(10, 1, 136, 10, 130, 300)).Confidence, 3);
        }
    }
}
