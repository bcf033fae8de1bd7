using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ItemTest
{
    /// <summary>
    /// A keep-out area file is a text file with one rectangle per line, given by two opposite
    /// corners as "x1,y1,x2,y2" (a GraphicsRegion). Blank lines and lines starting with // are
    /// skipped.
    /// </summary>
    public static class KeepOutAreas
    {
        /// <summary>
        /// True when the file can be read and every remaining line is a rectangle.
        /// </summary>
        public static bool IsValidKeepOutAreaFile(string filename)
        {
            try
            {
                int areaLines = File.ReadAllLines(filename).Count(line => line.Trim().Length > 0 && !line.Trim().StartsWith("//"));
                return LoadKeepOutAreas(filename).Count == areaLines;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the rectangles of a keep-out area file into regions; lines
        /// that are not a rectangle are skipped.
        /// </summary>
        public static List<GraphicsRegion> LoadKeepOutAreas(string filename)
        {
            List<GraphicsRegion> regions = new List<GraphicsRegion>();
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] corners = line.Trim().Split(',');
                double[] values = new double[4];
                if (corners.Length == 4 && !line.Trim().StartsWith("//")
                    && double.TryParse(corners[0], NumberStyles.Float, CultureInfo.InvariantCulture, out values[0])
                    && double.TryParse(corners[1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[1])
                    && double.TryParse(corners[2], NumberStyles.Float, CultureInfo.InvariantCulture, out values[2])
                    && double.TryParse(corners[3], NumberStyles.Float, CultureInfo.InvariantCulture, out values[3]))
                {
                    regions.Add(new GraphicsRegion(values[0], values[1], values[2], values[3]));
                }
            }
            return regions;
        }
    }
}
