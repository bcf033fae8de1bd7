/*
 * Loads a VisualizationConfiguration from an XML file and saves it back, passing the whole
 * document root to FromXElement and saving what ToXDocument builds. A missing file leaves the
 * configuration unchanged, and load or save errors are logged to the console instead of thrown.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace ItemTest
{
    class VisualizationSettingsXML : XMLHandler
    {
        public static void ParseSettingsFile(string filepath, VisualizationConfiguration visualizationConfiguration)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    XDocument itemTestDocument = XDocument.Load(filepath);
                    visualizationConfiguration.FromXElement(itemTestDocument.Root);
                }
                catch (Exception error)
                {
                    Console.WriteLine("Unable to load profile: " + filepath + ": " + error.Message);
                }
            }
        }

        public static void SaveSettingsFile(string filename, VisualizationConfiguration visualizationConfiguration)
        {
            try
            {
                // A plain file name has no folder to create.
                string directory = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(directory))
                    System.IO.Directory.CreateDirectory(directory);
                visualizationConfiguration.ToXDocument().Save(filename);
            }
            catch (System.Exception error)
            {
                System.Console.WriteLine("Error Saving Settings File: " + filename + ": " + error.Message);
            }
        }
    }
}
