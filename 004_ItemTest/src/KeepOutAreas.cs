using System;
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
        /// True when the file can be read and every remaining line is a rectangle that
        /// TagLocationSDK.LoadKeepOutAreas reads.
        /// </summary>
        public static bool IsValidKeepOutAreaFile(string filename)
        {
            try
            {
                int areaLines = File.ReadAllLines(filename).Count(line => line.Trim().Length > 0 && !line.Trim().StartsWith("//"));
                return TagLocationSDK.LoadKeepOutAreas(filename).Count == areaLines;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
