/*
 * Holds the relative folder names and file extensions for logs, reader profiles and other app
 * data. It also builds timestamped file names, creates a per-reader profile folder seeded with
 * stock profile files, and asks the user how to settle a name clash on import. ReaderFolderExists
 * and CreateReader both map a reader name through GetSanitizedDirectoryName into the profiles
 * folder, so they always agree on one path. No path has a root, so each resolves against the
 * process's current directory. RenameDialog opens WPF windows and must be called on the UI thread;
 * the other methods keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Diagnostics.Eventing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Shapes;

using Impinj.OctaneSdk;

namespace ItemTest
{
    /// <summary>
    /// Every member is static, so no instance is needed and none carries state.
    /// </summary>
    public class FileSystem
    {
        // Location Constants
        public const string LOG_FILE_LOCATION = "log";
        /// <summary>
        /// Like the log folder above, these folder names have no root, so Directory and File calls
        /// resolve them against the current working directory.
        /// </summary>
        public const string TOI_FILE_LOCATION = "toi";
        public const string TOI_FILE_EXTENSION = ".txt";
        public const string PROFILES_FILE_LOCATION = "profiles";
        public const string RDD_FILE_LOCATION = "rdd";
        /// <summary>
        /// The extensions keep their leading dot and are appended straight to a base name, e.g.
        /// "scan" plus RDD_DOT_FILE_EXTENSION gives "scan.rdd".
        /// </summary>
        public const string RDD_DOT_FILE_EXTENSION = ".rdd";
        public const string FDD_DOT_FILE_EXTENSION = ".fdd";
        public const string APP_FILE_LOCATION = "app";

        // Extensions
        public const string LOG_FILE_EXTENSION = ".csv";
        public const string OLD_PROFILE_FILE_EXTENSION = ".xml";
        /// <summary>
        /// Each file CreateReader writes is a profile name plus this extension, e.g.
        /// "Default.profile".
        /// </summary>
        public const string PROFILE_FILE_EXTENSION = ".profile";

        /// <summary>
        /// CreateReader writes Default.profile and also checks for it to decide whether the stock
        /// profiles still need creating.
        /// </summary>
        public readonly static string DEFAULT_PROFILE_NAME = "Default";
        public readonly static string DEEP_SCAN_INVENTORY_NAME = "Deep Scan Inventory";
        public readonly static string DRM_INVENTORY_NAME = "DRM Inventory";

        public readonly static string FAST_LOCATION_NAME = "Fast Location";
        public readonly static string DEEP_SCAN_LOCATION_NAME = "Deep Scan Location";
        public readonly static string DRM_LOCATION_NAME = "DRM Location";

        /// <summary>
        /// Static field initializers run in text order, so the five name fields above must stay
        /// declared before this list, or it would hold nulls. The list names the stock profiles
        /// CreateReader may write, not Default, and readonly fixes only the reference, so entries
        /// can still be changed.
        /// </summary>
        public readonly static List<string> STOCK_PROFILES = new List<string>(
            new string[] {
                DEEP_SCAN_INVENTORY_NAME,
                DRM_INVENTORY_NAME,
                FAST_LOCATION_NAME,
                DEEP_SCAN_LOCATION_NAME,
                DRM_LOCATION_NAME
            });


        public readonly static string KEEP_OUT_AREA_FILE_EXTENSION = ".txt";
        public readonly static string XARRAY_NAME = "xarray";

        /// <summary>
        /// Resolution is one second, so two calls in the same second return the same text, and file
        /// names built from it match.
        /// </summary>
        public static string GetTimestamp()
        {
            // Gives month-day-year with a leading underscore, e.g. "_03-07-2024_14h_05m_09s".
            // DateTime.Now is read once, so every part comes from the same moment.
            DateTime now = DateTime.Now;
            return string.Format("_{0}-{1}-{2}_{3}h_{4}m_{5}s", now.Month.ToString("00"), now.Day.ToString("00"), now.Year.ToString("0000"), now.Hour.ToString("00"), now.Minute.ToString("00"), now.Second.ToString("00"));
        }

        // Item Test dialog box to rename imported files with conflicting names
        public static Tuple<bool, string> RenameDialog(Window parent, string newFilename, string[] directoryFilenames, string fileExtension)
        {
            // Item1 of the returned tuple says whether the caller may go on; Item2 is the name to
            // save under, which stays newFilename unless the user types a new one.
            bool okToProceed = true;
            string fileName = newFilename;

            // Only bare file names are compared, so the caller may pass full paths.
            directoryFilenames = directoryFilenames.Select(path => System.IO.Path.GetFileName(path)).ToArray();
            // Yes means rename, No means overwrite after a second confirmation, and Cancel or
            // closing the box ends the import; Cancel is the default button, and only Yes can
            // change the name.
            var result = MessageBox.Show(String.Format("Conflict between {0} and existing file. Choose a different name for the new file?", newFilename), "Replace File", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.Yes)
            {
                // Rename the new file
                PromptWindow pw = new PromptWindow("new file name", "Input New File Name");
                pw.Icon = parent.Icon;
                pw.Owner = parent;
                pw.ShowDialog();
                // Closing the prompt without OK counts as a refusal, so the import stops rather
                // than falling back to the original name.
                if (pw.OK == true)
                {
                    // The extension is always appended, so typing "scan.txt" with fileExtension
                    // ".txt" gives "scan.txt.txt".
                    fileName = pw.Result + fileExtension;
                    // The typed name is checked only once. If it clashes, the method returns false
                    // and does not prompt again.
                    if ((directoryFilenames).Contains(fileName))
                    {
                        MessageBox.Show(String.Format("{0} overlaps with existing filename.", fileName), "Error");
                        // On a clash the typed name is still returned in Item2, so callers must
                        // check Item1 before using the name.
                        okToProceed = false;
                    }
                }
                else
                {
                    okToProceed = false;
                }
            }
            else if (result == MessageBoxResult.No)
            {
                // Replace existing file
                var confirmResult = MessageBox.Show(String.Format("Are you sure you want to replace the file {0}?", newFilename), "Replace File", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
                // Replacing keeps fileName equal to newFilename; No, which is also the default
                // button here, cancels.
                if (confirmResult == MessageBoxResult.No)
                    okToProceed = false;
            }
            else
            {
                // Cancel
                okToProceed = false;
            }

            return new Tuple<bool, string>(okToProceed, fileName);
        }

        /// <summary>
        /// Colons are not allowed in Windows folder names, so reader names such as "host:port" are
        /// stored with '~' instead.
        /// </summary>
        private static string GetReaderFolderName(string readerName)
        {
            // Only colons change, so e.g. "reader:1" becomes the folder "profiles\reader~1".
            string readerFilename = GetSanitizedDirectoryName(readerName);
            return System.IO.Path.Combine(PROFILES_FILE_LOCATION, readerFilename);
        }

        public static bool ReaderFolderExists(string readerName)
        {
            bool readerFolderExists = false;
            // A null or empty name returns false without touching the disk;
            // GetSanitizedDirectoryName would throw on null.
            if (!string.IsNullOrEmpty(readerName))
            {
                string readerFolder = GetReaderFolderName(readerName);
                readerFolderExists = Directory.Exists(readerFolder);
            }
            return readerFolderExists;
        }

        /// <summary>
        /// Returns true once the folder exists. The stock profiles are written only when
        /// Default.profile is missing, so existing profiles are never overwritten. IOException
        /// gives false.
        /// </summary>
        public static bool CreateReader(string readerName, ReaderModel model = ReaderModel.XArray)
        {
            bool readerFolderCreated = false;
            if (!string.IsNullOrEmpty(readerName))
            {
                string readerFolder = GetReaderFolderName(readerName);
                try
                {
                    // CreateDirectory also succeeds when the folder already exists, so calling
                    // this for a known reader only rechecks the profile files.
                    Directory.CreateDirectory(readerFolder);

                    string defaultProfilePath = System.IO.Path.Combine(readerFolder, DEFAULT_PROFILE_NAME + PROFILE_FILE_EXTENSION);
                    string deepScanInventoryPath = System.IO.Path.Combine(readerFolder, DEEP_SCAN_INVENTORY_NAME + PROFILE_FILE_EXTENSION);
                    string DRMInventoryPath = System.IO.Path.Combine(readerFolder, DRM_INVENTORY_NAME + PROFILE_FILE_EXTENSION);
                    string fastLocationPath = System.IO.Path.Combine(readerFolder, FAST_LOCATION_NAME + PROFILE_FILE_EXTENSION);
                    string deepScanLocationPath = System.IO.Path.Combine(readerFolder, DEEP_SCAN_LOCATION_NAME + PROFILE_FILE_EXTENSION);
                    string DRMLocationPath = System.IO.Path.Combine(readerFolder, DRM_LOCATION_NAME + PROFILE_FILE_EXTENSION);

                    // Default.profile alone gates this block, so once it exists a later call
                    // writes none of the stock files, even ones that are absent.
                    if (!File.Exists(defaultProfilePath))
                    {
                        ProfileConfiguration defaultConfig = new ProfileConfiguration();
                        ProfileConfiguration deepScanInventoryConfig = new ProfileConfiguration(ProfileConfiguration.RecommendedProfiles.DeepScanInventory);
                        ProfileConfiguration DRMInventoryConfig = new ProfileConfiguration(ProfileConfiguration.RecommendedProfiles.DRMInventory);
                        
                        // Limit the active sectors on xSpan readers
                        if (model == ReaderModel.XSpan)
                        {
                            // The sector arrays are changed in place inside each configuration, so
                            // this must run before the saves below for the change to reach the
                            // files.
                            SetXSpanActiveSectors(defaultConfig.DirectionConfiguration.ActiveSectors);
                            SetXSpanActiveSectors(deepScanInventoryConfig.DirectionConfiguration.ActiveSectors);
                            SetXSpanActiveSectors(DRMInventoryConfig.DirectionConfiguration.ActiveSectors);
                        }

                        // Default is saved first; if a later save throws an IOException the method
                        // returns false, but files already written stay on disk.
                        ProfileSettingsXML.SaveSettingsFile(defaultProfilePath, defaultConfig);
                        ProfileSettingsXML.SaveSettingsFile(deepScanInventoryPath, deepScanInventoryConfig);
                        ProfileSettingsXML.SaveSettingsFile(DRMInventoryPath, DRMInventoryConfig);

                        // Location profiles are created only for these models.
                        if (
                            model == ReaderModel.XArray
                            || model == ReaderModel.XArrayWM
                            || model == ReaderModel.XPortal
                            )
                        {
                            ProfileConfiguration fastLocationConfig = new ProfileConfiguration(ProfileConfiguration.RecommendedProfiles.FastLocation);
                            ProfileConfiguration deepScanLocationConfig = new ProfileConfiguration(ProfileConfiguration.RecommendedProfiles.DeepScanLocation);
                            ProfileConfiguration DRMLocationConfig = new ProfileConfiguration(ProfileConfiguration.RecommendedProfiles.DRMLocation);

                            ProfileSettingsXML.SaveSettingsFile(fastLocationPath, fastLocationConfig);
                            ProfileSettingsXML.SaveSettingsFile(deepScanLocationPath, deepScanLocationConfig);
                            ProfileSettingsXML.SaveSettingsFile(DRMLocationPath, DRMLocationConfig);
                        }
                    }

                    readerFolderCreated = true;
                }
                catch (IOException)
                {
                }
            }
            return readerFolderCreated;
        }

        /// <summary>
        /// Turns on the first two entries and the rest off, e.g. an array of four becomes true,
        /// true, false, false.
        /// </summary>
        private static void SetXSpanActiveSectors(bool[] sectors)
        {
            // Default to having sectors 1 and 2 on
            for (int i = 0; i < sectors.Length; i++)
            {
                sectors[i] = (i < 2) ? true : false;
            }
        }

        public static string GetFullLogFilename(string filenameWithoutExtensions)
        {
            // An empty name falls back to "default", e.g. "default_03-07-2024_14h_05m_09s.csv".
            return (string.IsNullOrEmpty(filenameWithoutExtensions) ? "default" : filenameWithoutExtensions) + GetTimestamp() + LOG_FILE_EXTENSION;
        }

        public static string GetSanitizedDirectoryName(string filename)
        {
            // A null name throws here, which is why ReaderFolderExists and CreateReader check for
            // an empty name first.
            return filename.Replace(':', '~');
        }
    }
}
