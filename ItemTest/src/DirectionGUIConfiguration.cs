/*
 * Holds an entry countdown and an exit countdown, both 3 by default, and converts them to and from
 * XML. ToXElement writes both values as children of an element named by
 * ProfileConfiguration.DIRECTION_SETTINGS_NAME. FromXElement reads them back from that same child
 * of a given parent element.
 */
using System.Xml.Linq;

namespace ItemTest
{
    public class DirectionGUIConfiguration
    {
        public const string ENTRY_COUNTDOWN_NAME = "EntryCountdown";

        public const string EXIT_COUNTDOWN_NAME = "ExitCountdown";

        private const uint COUNTDOWN_DEFAULT_VALUE = 3;
                
        /// <summary>
        /// The time on the entry tag read timer.
        /// </summary>
        public uint EntryCountdown { get; set; }

        /// <summary>
        /// The time on the exit tag read timer.
        /// </summary>
        public uint ExitCountdown { get; set; }

        public DirectionGUIConfiguration()
        {
            EntryCountdown = COUNTDOWN_DEFAULT_VALUE;
            ExitCountdown = COUNTDOWN_DEFAULT_VALUE;
        }
                                
        public XElement ToXElement()
        {
            return new XElement(ProfileConfiguration.DIRECTION_SETTINGS_NAME,
                            XMLHandler.GetNewXElement(ENTRY_COUNTDOWN_NAME, EntryCountdown),
                            XMLHandler.GetNewXElement(EXIT_COUNTDOWN_NAME, ExitCountdown)
                            );
        }

        /// <summary>
        /// Expects the parent of the direction settings element, not the element itself. A null
        /// root or a missing section leaves both countdowns at their current values.
        /// </summary>
        public void FromXElement(XElement root)
        {
            if (root != null)
            {
                XElement rootElement = root.Element(ProfileConfiguration.DIRECTION_SETTINGS_NAME);

                if (rootElement != null)
                {
                    EntryCountdown = XMLHandler.GetValue<uint>(rootElement.Element(ENTRY_COUNTDOWN_NAME), uint.TryParse);
                    ExitCountdown = XMLHandler.GetValue<uint>(rootElement.Element(EXIT_COUNTDOWN_NAME), uint.TryParse);


                }
            }
        }
    }
}
