using System;
using System.Text.RegularExpressions;

namespace Nornerix.Util
{
    /// <summary>
    /// Version text of a device.
    /// </summary>
    public static class VerUtil
    {
        /// <summary>
        /// The first run of up to three dot-separated numbers, as a three-part Version, so that it
        /// compares equal to new Version(a, b, c). Example: "V1.0.8" and "V1.0.8.2" give 1.0.8, "V2.1"
        /// gives 2.1.0. Throws FormatException when the text holds no number.
        /// </summary>
        public static Version GetVersion(string text)
        {
            Match match = Regex.Match(text, @"(\d+)(?:\.(\d+))?(?:\.(\d+))?");
            if (!match.Success)
            {
                throw new FormatException(string.Format("Invalid version text [{0}]", text));
            }

            int[] parts = new int[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (match.Groups[i + 1].Success)
                {
                    parts[i] = int.Parse(match.Groups[i + 1].Value);
                }
            }
            return new Version(parts[0], parts[1], parts[2]);
        }
    }
}
