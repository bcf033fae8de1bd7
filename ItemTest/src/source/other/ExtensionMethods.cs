/*
 * Converts Octane SDK location reports to the location-algorithm LocationReport, turning the X/Y
 * centimetre values into a float Vector2 and the EPC into a hex string. It also converts a Vector2
 * to a WPF Point.
 */
using Impinj.Location.Algorithms;

using System.Numerics;
using System.Windows;

namespace ItemTest.source.other
{
    public static class ExtensionMethods
    {
        public static LocationReport ToLocationReport(this Impinj.OctaneSdk.LocationReport locationReport)
        {
            return new LocationReport()
            {
                Coordinates = new Vector2((float)locationReport.LocationXCm, (float)locationReport.LocationYCm),
                Epc = locationReport.Epc.ToHexString(),
                Data = locationReport.ConfidenceFactors.Data,
                ReadCount = (uint)locationReport.ConfidenceFactors.ReadCount
            };
        }

        public static Point ToPoint(this Vector2 vector2)
        {
            return new Point(vector2.X, vector2.Y);
        }
    }
}
