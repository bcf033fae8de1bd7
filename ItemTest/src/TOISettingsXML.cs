/*
 * Reads and writes the tag-of-interest list configuration as XML. ParseTOISettingsXML replaces the
 * given list with one TagOfInterestConfiguration per TOI element and sets the static
 * TagOfInterestConfiguration.AllActive from IsAllActive. CreateSettingsFile writes the same layout
 * back, and SaveSettingsFile saves it after creating the folder. Order matters, because list
 * position becomes the file index when CaptureInformation reloads its tag lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ItemTest
{
    class TOISettingsXML : XMLHandler
    {
        public static string TOI_SETTINGS_FILE = Path.Combine("app", "TOISettings.xml");
        public const string TOI_SETTINGS_NAME = "TOISettings";

        public const string TOI_NAME = "TOI";
        public const string FILENAME_NAME = "Filename";
        public const string IS_ACTIVE_NAME = "IsActive";
        public const string IS_ALL_ACTIVE_NAME = "IsAllActive";
        public const string NICKNAME_NAME = "Nickname";
        public const string COUNT_NAME = "Count";
        /// <summary>
        /// A missing file leaves both the list and AllActive untouched. The list is cleared only
        /// after the XML loads, so unreadable XML keeps the old entries, and any exception is
        /// logged to the console rather than thrown. AllActive is static, so loading changes it for
        /// every configuration at once.
        /// </summary>
        public static void ParseTOISettingsXML(string filepath, List<TagOfInterestConfiguration> toiConfigurations)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    XDocument profileDocument = XDocument.Load(filepath);
                    toiConfigurations.Clear();
                    XElement toiElement = profileDocument.Root;

                    if (toiElement != null)
                    {
                        TagOfInterestConfiguration.AllActive = GetValue<bool>(toiElement.Element(IS_ALL_ACTIVE_NAME), bool.TryParse);

                        // TOI elements are appended in document order, so the nth TOI element
                        // becomes list position n-1.
                        foreach (XElement toi in toiElement.Elements(TOI_NAME))
                        {
                            if(toi != null)
                            {
                                bool isActive = GetValue<bool>(toi.Element(IS_ACTIVE_NAME), bool.TryParse);
                                string filename = GetValue<string>(toi.Element(FILENAME_NAME));
                                string nickname = GetValue<string>(toi.Element(NICKNAME_NAME));
                                // Count is read and stored as written; nothing here compares it
                                // with the number of lines in the tag file.
                                int count = GetValue<int>(toi.Element(COUNT_NAME), int.TryParse);
                                
                                TagOfInterestConfiguration tagOfInterestConfig = new TagOfInterestConfiguration();
                                tagOfInterestConfig.IsActive = isActive;
                                tagOfInterestConfig.Filename = filename;
                                tagOfInterestConfig.Nickname = nickname;
                                tagOfInterestConfig.Count = count;

                                toiConfigurations.Add(tagOfInterestConfig);
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    Console.WriteLine("Unable to load profile: " + filepath + ": " + error.Message);
                }
            }
        }

        public static void SaveSettingsFile(string filename, List<TagOfInterestConfiguration> toiConfigs)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filename));
                CreateSettingsFile(toiConfigs).Save(filename);
            }
            catch (System.Exception error)
            {
                System.Console.WriteLine("Error Saving Settings File: " + filename + ": " + error.Message);
            }
        }

        /// <summary>
        /// Writes IsAllActive before the TOI elements and keeps list order, which
        /// ParseTOISettingsXML restores as the same list order.
        /// </summary>
        public static XDocument CreateSettingsFile(List<TagOfInterestConfiguration> toiConfigs)
        {
            List<XElement> toiProfileXML = new List<XElement>();

            foreach (TagOfInterestConfiguration config in toiConfigs)
            {
                toiProfileXML.Add(
                    new XElement(TOI_NAME,
                        GetNewXElement(FILENAME_NAME, config.Filename),
                        GetNewXElement(IS_ACTIVE_NAME, config.IsActive),
                        GetNewXElement(NICKNAME_NAME, config.Nickname),
                        GetNewXElement(COUNT_NAME, config.Count)
                    )
                );
            }

            return new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(TOI_SETTINGS_NAME,
                    new XElement(IS_ALL_ACTIVE_NAME, TagOfInterestConfiguration.AllActive),
                    toiProfileXML
                )
            );
        }
    }
}
