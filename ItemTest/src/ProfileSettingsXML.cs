using System;
using System.IO;
using System.Xml.Linq;
using Impinj.OctaneSdk;
using ItemTest.source.regulatory;

namespace ItemTest
{
    /// <summary>
    /// Loads and saves one profile file (profiles/&lt;reader&gt;/&lt;name&gt;.profile).
    /// </summary>
    class ProfileSettingsXML : XMLHandler
    {
        /// <summary>
        /// The file is read into the given configuration. A missing file leaves it unchanged, and
        /// errors are only logged.
        /// </summary>
        public static void ParseSettingsXML(string filepath, ProfileConfiguration profileConfiguration, ReaderModel type, IRegulatoryRegion region, uint maxPower)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    XDocument profileDocument = XDocument.Load(filepath);
                    profileConfiguration.FromXElement(profileDocument.Root, type, region, maxPower);
                }
                catch (Exception error)
                {
                    Console.WriteLine("Unable to load profile: " + filepath + ": " + error.Message);
                }
            }
        }

        public static void SaveSettingsFile(string filename, ProfileConfiguration profileConfiguration)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filename));
                profileConfiguration.ToXDocument().Save(filename);
            }
            catch (System.Exception error)
            {
                System.Console.WriteLine("Error Saving Settings File: " + filename + ": " + error.Message);
            }
        }
    }
}
