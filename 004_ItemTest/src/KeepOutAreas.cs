using System;
using System.Globalization;
using System.IO;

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
        /// True when the file can be read and every other line is a rectangle.
        /// </summary>
        public static bool IsValidKeepOutAreaFile(string filename)
        {
            try
            {
                foreach (string line in File.ReadAllLines(filename))
                {
                    string trimmedLine = line.Trim();
                    if (trimmedLine.Length == 0 || trimmedLine.StartsWith("//"))
                    {
                        continue;
                    }

                    string[] corners = trimmedLine.Split(',');
                    double[] values = new double[4];
                    if (corners.Length != 4)
                    {
                        return false;
                    }
                    for (int i = 0; i < corners.Length; i++)
                    {
                        if (!double.TryParse(corners[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
