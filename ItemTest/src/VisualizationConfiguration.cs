/*
 * Holds the WAM, location and direction GUI settings together and converts them to and from one
 * XML document whose root element is named by GUI_SETTINGS_NAME. Saving builds that document from
 * each part's ToXElement. Loading hands the same root element to each part's FromXElement.
 */
using System.IO;
using System.Xml.Linq;

namespace ItemTest
{
    public class VisualizationConfiguration
    {
        public static string FLOOR_PLAN_EXTENSION            = ".fpn";
        /// <summary>
        /// This is a relative path, so it resolves against the process's current directory.
        /// </summary>
        public static string GUI_SETTINGS_FILE               = Path.Combine("app", "VisualizationSettings.xml");
        public const    string GUI_SETTINGS_NAME             = "GUISettings";

        public VisualizationConfiguration()
        {
            this.LocationConfiguration = new LocationGUIConfiguration();
            this.WAMConfiguration      = new WAMGUIConfiguration();
            this.DirectionConfiguration = new DirectionGUIConfiguration();
        }

        public WAMGUIConfiguration       WAMConfiguration       { get; private set; }
        public LocationGUIConfiguration  LocationConfiguration  { get; private set; }
        public DirectionGUIConfiguration DirectionConfiguration { get; private set; }

        public XDocument ToXDocument()
        {
            // The root element holds the three parts' elements in WAM, location, direction order.
            return new XDocument( 
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(     GUI_SETTINGS_NAME, 
                                  this.WAMConfiguration.ToXElement(),
                                  this.LocationConfiguration.ToXElement(),
                                  this.DirectionConfiguration.ToXElement()
                           )
            );
        }

        public void FromXElement(XElement root)
        {
            // A null root leaves all three parts at their current values.
            if (root != null)
            {
                this.WAMConfiguration     .FromXElement(root);
                this.LocationConfiguration.FromXElement(root);
                this.DirectionConfiguration.FromXElement(root);
            }
        }
    }
}
