/*
 * Holds the WAMView display settings as a set of flags plus an update interval, and converts them
 * to and from XML. ToXElement builds a settings element whose children are named by the string
 * constants. FromXElement reads the same names back from a parent element that contains that
 * settings element. The constructor supplies defaults, and these stay in place when a load finds
 * no root or no settings element.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace ItemTest
{
    public class WAMGUIConfiguration
    {
        //WAMView Settings names
        public const string IS_LIST_VIEW_NAME = "IsListView";
        /// <summary>
        /// Each constant is the child element name for one property, shared by ToXElement and
        /// FromXElement so that saved and loaded names match.
        /// </summary>
        public const string AVERAGE_RSSI_NAME = "AverageRSSI";
        public const string MAX_RSSI_NAME = "MaxRSSI";
        public const string MIN_RSSI_NAME = "MinRSSI";
        public const string FIRST_TIMESTAMP_NAME = "FirstTimestamp";
        public const string LAST_TIMESTAMP_NAME = "LastTimestamp";
        public const string TIME_SINCE_LAST_SEEN_NAME = "TimeSinceLastSeen";
        public const string ANTENNA_NAME = "Antenna";
        public const string POWER_NAME = "Power";
        public const string UPDATE_INTERVAL_NAME = "UpdateInterval";
        public const string SHOW_TOTALS_ROW_NAME = "ShowTotalsRow";
        public const string SHOW_UNIQUE_TAG_PLOT_NAME = "ShowUniqueTagPlot";

        //WAMView settings variables
        public bool IsListView { get; set; }
        public bool AverageRSSI { get; set; }
        public bool MaxRSSI { get; set; }
        public bool MinRSSI { get; set; }
        public bool FirstTimestamp { get; set; }
        public bool LastTimestamp { get; set; }
        /// <summary>
        /// Delta is saved and loaded under TIME_SINCE_LAST_SEEN_NAME; no constant carries its own
        /// name.
        /// </summary>
        public bool Delta { get; set; }
        public bool Antenna { get; set; }
        public bool Power { get; set; }
        public int UpdateInterval { get; set; }
        public bool ShowTotals { get; set; }
        /// <summary>
        /// FlipGrid is neither written by ToXElement nor read by FromXElement, so a load never
        /// changes it and it keeps the constructor value unless set elsewhere.
        /// </summary>
        public bool FlipGrid { get; set; }
        public bool ShowUniqueTagPlot { get; set; }

        //Build a default configuration for WAMView GUI
        public WAMGUIConfiguration()
        {
            // Properties not set here, namely every RSSI, timestamp, Delta, Antenna and Power
            // flag, keep the bool default of false.
            IsListView = true;
            //leave average and min rssi unchecked 
            UpdateInterval = 100;
            ShowTotals = true;
            FlipGrid = true;
            ShowUniqueTagPlot = false;
        }

        //Save the current configuration, as reflected in the WAMView GUI
        public XElement ToXElement() 
        {
            // The returned element is itself named WAM_SETTINGS_NAME, so it must sit under a
            // parent before that parent is passed to FromXElement. Child order differs from the
            // constant order, but loading looks children up by name, so order does not matter.
            return
            new XElement(ProfileConfiguration.WAM_SETTINGS_NAME,
                XMLHandler.GetNewXElement(IS_LIST_VIEW_NAME, IsListView),
                XMLHandler.GetNewXElement(MAX_RSSI_NAME, MaxRSSI),
                XMLHandler.GetNewXElement(AVERAGE_RSSI_NAME, AverageRSSI),
                XMLHandler.GetNewXElement(MIN_RSSI_NAME, MinRSSI),
                XMLHandler.GetNewXElement(FIRST_TIMESTAMP_NAME, FirstTimestamp),
                XMLHandler.GetNewXElement(LAST_TIMESTAMP_NAME, LastTimestamp),
                XMLHandler.GetNewXElement(TIME_SINCE_LAST_SEEN_NAME, Delta),
                XMLHandler.GetNewXElement(ANTENNA_NAME, Antenna),
                XMLHandler.GetNewXElement(POWER_NAME, Power),
                XMLHandler.GetNewXElement(UPDATE_INTERVAL_NAME, UpdateInterval	),
                XMLHandler.GetNewXElement(SHOW_TOTALS_ROW_NAME, ShowTotals),
                XMLHandler.GetNewXElement(SHOW_UNIQUE_TAG_PLOT_NAME, ShowUniqueTagPlot)
                );
        }

        //Load the current configuration with par settings
        public void FromXElement(XElement root)
        {
            if (root != null)
            {
                // Only a direct child with the settings name is searched, so passing the settings
                // element itself finds nothing and leaves every property unchanged.
                XElement settingsElement = root.Element(ProfileConfiguration.WAM_SETTINGS_NAME);
                if (settingsElement != null)
                {
                    IsListView = XMLHandler.GetValue<bool>(settingsElement.Element(IS_LIST_VIEW_NAME), bool.TryParse);
                    MaxRSSI = XMLHandler.GetValue<bool>(settingsElement.Element(MAX_RSSI_NAME), bool.TryParse);
                    AverageRSSI = XMLHandler.GetValue<bool>(settingsElement.Element(AVERAGE_RSSI_NAME), bool.TryParse);
                    MinRSSI = XMLHandler.GetValue<bool>(settingsElement.Element(MIN_RSSI_NAME), bool.TryParse);
                    FirstTimestamp = XMLHandler.GetValue<bool>(settingsElement.Element(FIRST_TIMESTAMP_NAME), bool.TryParse);
                    LastTimestamp = XMLHandler.GetValue<bool>(settingsElement.Element(LAST_TIMESTAMP_NAME), bool.TryParse);
                    Delta = XMLHandler.GetValue<bool>(settingsElement.Element(TIME_SINCE_LAST_SEEN_NAME), bool.TryParse);
                    Antenna = XMLHandler.GetValue<bool>(settingsElement.Element(ANTENNA_NAME), bool.TryParse);
                    Power = XMLHandler.GetValue<bool>(settingsElement.Element(POWER_NAME), bool.TryParse);
                    // UpdateInterval is the only value parsed as int; every other child goes
                    // through bool parsing.
                    UpdateInterval = XMLHandler.GetValue<int>(settingsElement.Element(UPDATE_INTERVAL_NAME), int.TryParse);
                    ShowTotals = XMLHandler.GetValue<bool>(settingsElement.Element(SHOW_TOTALS_ROW_NAME), bool.TryParse);
                    // Boolean.TryParse is the same method as the bool.TryParse used above; each
                    // property here is overwritten with whatever GetValue returns for its child.
                    ShowUniqueTagPlot = XMLHandler.GetValue<bool>(settingsElement.Element(SHOW_UNIQUE_TAG_PLOT_NAME), Boolean.TryParse);
                }
            }
        }
    }
}
