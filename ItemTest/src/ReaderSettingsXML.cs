/*
 * Loads and saves the reader list as an XML file. The path-based ParseSettingsFile opens the file
 * through GetSettingsFileStream and hands the stream to the stream overload. That overload
 * replaces the contents of AllReaders with one ReaderConfiguration per Reader element plus the
 * AllActive flag. CreateSettingsFile writes AllActive followed by each reader's ToXElement in list
 * order, and SaveSettingsFile stores the result after creating the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace ItemTest
{
    class ReaderSettingsXML : XMLHandler
    {
        public const string READERS_NAME = "Readers";
        public const string READER_NAME = "Reader";
        public const string READER_ACTIVE_NAME = "ReaderActive";
        public const string HOST_NAME = "Hostname";
        public const string NICK_NAME = "nickname";
        public const string NICK_OVERIDDEN_NAME = "nicknameOverridden";
        public const string PROFILE_NAME = "profile";
        public const string READER_TYPE = "ReaderType";
        public const string REGION = "Region";
        public const string ALL_ACTIVE = "AllActive";


        /// <summary>
        /// Returns null when the file is missing or opening fails with one of the three caught
        /// exceptions; other exceptions, such as an IOException for a locked file, reach the
        /// caller.
        /// </summary>
        private static Stream GetSettingsFileStream(string filepath)
        {
            Stream inStream = null;
            if (System.IO.File.Exists(filepath))
            {
                string errPrefix = "Unable to load profile: " + filepath + ": ";
                try
                {
                    inStream = System.IO.File.OpenRead(filepath);
                }
                catch (System.ArgumentException error)
                {
                    Console.WriteLine(errPrefix + error.Message);
                }
                catch (System.UnauthorizedAccessException error)
                {
                    Console.WriteLine(errPrefix + error.Message);
                }
                catch (System.NotSupportedException error)
                {
                    Console.WriteLine(errPrefix + error.Message);
                }
            }
            return inStream;
        }

        /// <summary>
        /// A missing file leaves allReaders unchanged. The opened stream is disposed once it is parsed.
        /// </summary>
        public static void ParseSettingsFile(string filepath, AllReaders allReaders)
        {
            // A null stream is allowed in a using statement; there is then nothing to dispose and
            // no parse happens.
            using (Stream inStream = GetSettingsFileStream(filepath))
            {
                if (inStream != null && ParseSettingsFile(inStream, allReaders) == false)
                {
                    Console.WriteLine("Unable to load profile from file: " + filepath);
                }
            }
        }
        /// <summary>
        /// allReaders.Clear runs only after XDocument.Load succeeds, so malformed XML leaves the
        /// current readers in place. An exception from FromXElement after that point leaves only
        /// the readers added so far. Exception types other than the three caught ones propagate.
        /// </summary>
        public static bool ParseSettingsFile(Stream settingsFileStream, AllReaders allReaders)
        {
            bool parsedSuccessfully = false;
            string errPrefix = "Unable to load profile from file stream: ";

            try
            {
                //Handle the whole xml file here
                XDocument xmlDoc = XDocument.Load(settingsFileStream);
                allReaders.Clear();

                XElement root = xmlDoc.Root;
                if (root != null)
                {
                    bool allActive = GetValue<bool>(root.Element(ReaderSettingsXML.ALL_ACTIVE), bool.TryParse);

                    allReaders.IsAllActive = allActive;

                    // Only direct children named Reader are read, so the elements made by
                    // ReaderConfiguration.ToXElement must carry that name to round trip.
                    foreach (XElement readerElement in root.Elements(READER_NAME))
                    {
                        if (readerElement != null)
                        {
                            ReaderConfiguration thisReader = new ReaderConfiguration();

                            thisReader.FromXElement(readerElement);

                            allReaders.Add(thisReader);
                        }
                    }
                }
                parsedSuccessfully = true;
            }
            catch (System.ArgumentException error)
            {
                Console.WriteLine(errPrefix + error.Message);
            }
            catch (System.InvalidOperationException error)
            {
                Console.WriteLine(errPrefix + error.Message);
            }
            catch (XmlException error)
            {
                Console.WriteLine(errPrefix + error.Message);
            }

            return parsedSuccessfully;
        }

        public static void SaveSettingsFile(string filename, AllReaders allReaders)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filename));
                CreateSettingsFile(allReaders).Save(filename);
            } 
            catch(System.Exception error)
            {
                System.Console.WriteLine("Error Saving Settings File: " + filename + ": " + error.Message);
            }
        }
        /// <summary>
        /// AllActive comes first and the readers follow in enumeration order, which becomes the
        /// load order in ParseSettingsFile.
        /// </summary>
        public static XDocument CreateSettingsFile(AllReaders allReaders)
        {
            List<XElement> readerElements = new List<XElement>();

            foreach (ReaderConfiguration reader in allReaders)
            {
                readerElements.Add(reader.ToXElement());
            }

            return new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(READERS_NAME,
                    new XElement(ALL_ACTIVE, allReaders.IsAllActive),
                    readerElements)
            );
        }
    }
}
