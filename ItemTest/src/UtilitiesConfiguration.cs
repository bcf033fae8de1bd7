/*
 * Holds RDD capture settings, defaulting to a capture window of 1 and the filename rdd_capture.
 * Clone copies them, and ToXElement and FromXElement convert them to and from one element named by
 * ProfileConfiguration.UTILITIES_SETTINGS_NAME.
 */
using System.Xml.Linq;

namespace ItemTest
{
    /// <summary>
    /// Configuration Data for RDD Captures
    /// </summary>
    public class UtilitiesConfiguration
    {
        public const string RDD_FILENAME_NAME = "RDDFilename";
        public const string RDD_FILENAME_DEFAULT = "rdd_capture";
        public const string RDD_USERNAME_NAME = "RDDUsername";
        public const string RDD_PASSWORD_NAME = "RDDPassword";
        public const string RDD_CAPTURE_WINDOW_NAME = "RDDCaptureWindow";
        public const int RDD_CAPTURE_WINDOW_DEFAULT = 1;

        public UtilitiesConfiguration()
        {
            CaptureWindow = RDD_CAPTURE_WINDOW_DEFAULT;
            RDDFilename = RDD_FILENAME_DEFAULT;
        }

        public int CaptureWindow { get; set; }
        public string RDDPassword { get; set; }
        public string RDDFilename { get; set; }

        /// <summary>
        /// Starts from a fresh default instance, then overwrites all three properties; the strings
        /// are shared references, not duplicated.
        /// </summary>
        public object Clone()
        {
            UtilitiesConfiguration config = new UtilitiesConfiguration();
            config.CaptureWindow = CaptureWindow;
            config.RDDFilename = RDDFilename;
            config.RDDPassword = RDDPassword;

            return config;
        }

        /// <summary>
        /// Returns the settings element itself, whereas FromXElement expects its parent, so a round
        /// trip must place this element inside another before reading it back.
        /// </summary>
        public XElement ToXElement()
        {
            return
                new XElement(ProfileConfiguration.UTILITIES_SETTINGS_NAME,
                    XMLHandler.GetNewXElement(RDD_CAPTURE_WINDOW_NAME, CaptureWindow),
                    XMLHandler.GetNewXElement(RDD_PASSWORD_NAME, RDDPassword),
                    XMLHandler.GetNewXElement(RDD_FILENAME_NAME, RDDFilename)
                    );
        }

        /// <summary>
        /// A null root or a missing settings element leaves every property as it was. A missing or
        /// empty filename falls back to rdd_capture, and the capture-window default is passed as
        /// GetValue's third argument.
        /// </summary>
        public void FromXElement(XElement root)
        {
            if (root != null)
            {
                XElement settingsElement = root.Element(ProfileConfiguration.UTILITIES_SETTINGS_NAME);
                if (settingsElement != null)
                {
                    RDDFilename = XMLHandler.GetValue<string>(settingsElement.Element(RDD_FILENAME_NAME));
                    CaptureWindow = XMLHandler.GetValue<int>(settingsElement.Element(RDD_CAPTURE_WINDOW_NAME), int.TryParse, RDD_CAPTURE_WINDOW_DEFAULT);
                    RDDPassword = XMLHandler.GetValue<string>(settingsElement.Element(RDD_PASSWORD_NAME));

                    if (string.IsNullOrEmpty(RDDFilename))
                    {
                        RDDFilename = RDD_FILENAME_DEFAULT;
                    }
                }
            }
        }
    }
}
