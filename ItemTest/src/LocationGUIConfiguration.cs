/*
 * Holds the display settings for the location view and converts them to and from one XML element.
 * The constructor fills in defaults. ToXElement writes each property as a child element named by
 * the constants below, and FromXElement reads the same names back from a parent that contains that
 * section. The string constants are therefore the shared schema of both methods, so renaming one
 * changes the file format and stops previously saved files from reading back. Floor plan geometry
 * is written and parsed with the invariant culture, so files survive a change of locale.
 */
using System.Globalization;
using System.Xml.Linq;

namespace ItemTest
{
    public class LocationGUIConfiguration
    {
        //XML Element names
        public const string DISPLAY_POINT_NAME = "DisplayPoint";
        /// <summary>
        /// These child element names are shared by ToXElement and FromXElement, and each writer and
        /// reader must use the same constant, or a saved value will not be found on load.
        /// </summary>
        public const string ENABLE_CUSTOM_EXTENSION_NAME = "EnableCustomExtension";
        public const string DISTANCE_NAME = "Distance";
        public const string GRID_LINES_VISIBLE_NAME = "VisibleGridLines";
        public const string READERS_VISIBLE_NAME = "VisibleReaders";
        public const string MAXIMIZE_WINDOW_SIZE_NAME = "MaximizeWindowSize";
        public const string TAG_TRANSITION_TIME_NAME = "TagTransitionTime";
        public const string HEATMAP_PERSISTENCE_NAME = "HeatMapPersistence";
        public const string HEATMAP_RADIUS_NAME = "HeatMapRadius";
        public const string HEATMAP_INTENSITY_NAME = "HeatMapIntensity";
        public const string LOCATION_BACKGROUND_COLOR_NAME = "LocationBackgroundColor";
        public const string TAG_OF_INTEREST_SUMMARY_ENABLED_NAME = "TagOfInterestSummaryEnabled";
        public const string MOVEMENT_THRESHOLD_ENABLED_NAME = "MovementThresholdEnabled";
        public const string MOVEMENT_THRESHOLD_NAME = "MovementThreshold";
        public const string SMOOTH_MOVEMENT_ENABLED_NAME = "SmoothMovementEnabled";
        public const string ENABLE_FLOOR_PLAN_NAME = "EnableFloorPlan";
        public const string FLOOR_PLAN_NAME = "FloorPlan";
        public const string X_NAME = "X";
        public const string Y_NAME = "Y";
        public const string WIDTH_NAME = "Width";
        public const string HEIGHT_NAME = "Height";
        public const string ROTATION_NAME = "Rotation";
        public const string KEEP_OUT_AREA_ENABLED_NAME = "KeepOutAreaEnabled";
        public const string KEEP_OUT_AREA_FILENAME_NAME = "KeepOutAreaFilename";
        /// <summary>
        /// These two are static readonly rather than const, so they are fixed at type
        /// initialization and cannot be used where a compile-time constant is required, though both
        /// methods use them like the rest.
        /// </summary>
        public static readonly string CONFIDENCE_THRESHOLD_ENABLED_NAME = "ConfidenceThresholdEnabled";
        public static readonly string CONFIDENCE_THRESHOLD_NAME = "ConfidenceThreshold";

        // Defaults
        public const int DEFAULT_DISTANCE = 400;
        /// <summary>
        /// These are the values the constructor assigns. Except for the floor plan geometry,
        /// FromXElement does not fall back to them but assigns whatever XMLHandler.GetValue
        /// returns.
        /// </summary>
        public const int DEFAULT_HEATMAP_PERSISTENCE = 200; // Default to 200
        public const int DEFAULT_HEATMAP_RADIUS = 50;
        public const int DEFAULT_HEATMAP_INTENSITY = 50;
        public const bool DEFAULT_LOCATION_BLACK_BACKGROUND = false; // White background is default
        public const bool DEFAULT_TAG_OF_INTEREST_SUMMARY_ENABLED = false;
        public const bool DEFAULT_MOVEMENT_THRESHOLD_ENABLED = false;
        public const bool DEFAULT_SMOOTH_MOVEMENT_ENABLED = false;
        public const bool DEFAULT_CONFIDENCE_THRESHOLD_ENABLED = false;
        public const int DEFAULT_MOVEMENT_THRESHOLD = 50;
        public const int DEFAULT_CONFIDENCE_THRESHOLD = 10;
        public const int DEFAULT_TAG_TRANSITION_TIME = 2;

        /// <summary>
        /// Always returns 0, and is an instance property rather than a constant, so an object is
        /// needed to read it.
        /// </summary>
        public int NO_TAG_TRANSITION_TIME { get { return 0; } }
        public bool EnableUserDefinedCanvasBounds { get; set; }
        public int Distance { get; set; }
        public bool GridLinesVisible { get; set; }
        public bool ReadersVisible { get; set; }
        public bool MaximizeWindowSize { get; set; }
        public int TagTransitionTime { get; set; }
        public int HeatMapPersistence { get; set; }
        public int HeatMapRadius { get; set; }
        /// <summary>
        /// A byte, so the intensity is limited to 0 through 255, and FromXElement parses it with
        /// byte.TryParse; the default of 50 fits.
        /// </summary>
        public byte HeatMapIntensity { get; set; }
        public bool LocationBlackBackground { get; set; }
        /// <summary>
        /// Stored in XML as its underlying int and cast back on load without a range check, so an
        /// int with no named member still yields a LocationModes value.
        /// </summary>
        public LocationModes LocationMode { get; set; }
        public string FloorPlanFilename { get; set; }
        public double FloorPlanX { get; set; }
        public double FloorPlanY { get; set; }
        public double FloorPlanHeight { get; set; }
        public double FloorPlanWidth { get; set; }
        public double FloorPlanRotation { get; set; }
        public bool FloorPlanEnabled { get; set; }
        public string KeepOutAreaFilename { get; set; }
        public bool KeepOutAreaEnabled { get; set; }

        public bool TagOfInterestSummaryEnabled { get; set; }
        public bool MovementThresholdEnabled { get; set; }
        public bool SmoothMovementEnabled { get; set; }
        public bool ConfidenceThresholdEnabled { get; set; }
        public int MovementThreshold { get; set; }
        public int ConfidenceThreshold { get; set; }

        /// <summary>
        /// Sets the values in force before any load. MaximizeWindowSize, FloorPlanEnabled and
        /// KeepOutAreaEnabled keep the bool default false, and KeepOutAreaFilename stays null
        /// because, unlike FloorPlanFilename, it is not assigned here.
        /// </summary>
        public LocationGUIConfiguration()
        {
            LocationMode = LocationModes.OnlyShowAverage;
            EnableUserDefinedCanvasBounds = false;
            Distance = DEFAULT_DISTANCE;
            GridLinesVisible = true;
            ReadersVisible = true;
            TagTransitionTime = DEFAULT_TAG_TRANSITION_TIME;
            HeatMapPersistence = DEFAULT_HEATMAP_PERSISTENCE;
            HeatMapRadius = DEFAULT_HEATMAP_RADIUS;
            HeatMapIntensity = DEFAULT_HEATMAP_INTENSITY;
            LocationBlackBackground = DEFAULT_LOCATION_BLACK_BACKGROUND;
            // Empty rather than null, so IsFloorPlanAnImage can call ToLower on a freshly built
            // object.
            FloorPlanFilename = string.Empty;
            FloorPlanX = 0;
            FloorPlanY = 0;
            // The floor plan is a 1000 by 1000 rectangle at the origin with no rotation until a
            // profile supplies other geometry.
            FloorPlanHeight = 1000;
            FloorPlanWidth = 1000;
            FloorPlanRotation = 0;
            TagOfInterestSummaryEnabled = DEFAULT_TAG_OF_INTEREST_SUMMARY_ENABLED;
            MovementThresholdEnabled = DEFAULT_MOVEMENT_THRESHOLD_ENABLED;
            MovementThreshold = DEFAULT_MOVEMENT_THRESHOLD;
            ConfidenceThresholdEnabled = DEFAULT_CONFIDENCE_THRESHOLD_ENABLED;
            ConfidenceThreshold = DEFAULT_CONFIDENCE_THRESHOLD;
            SmoothMovementEnabled = DEFAULT_SMOOTH_MOVEMENT_ENABLED;
        }

        /// <summary>
        /// Treats the floor plan as a picture unless its name ends in the floor plan extension
        /// defined by VisualizationConfiguration. The name is lowercased before the comparison, so
        /// the check ignores the case of the file name only when that constant is itself written in
        /// lower case.
        /// </summary>
        public bool IsFloorPlanAnImage()
        {
            bool isImage = true;
            if (FloorPlanFilename.ToLower().EndsWith(VisualizationConfiguration.FLOOR_PLAN_EXTENSION))
            {
                isImage = false;
            }

            return isImage;
        }

        /// <summary>
        /// Builds the settings element with one child per property in a fixed order. The result is
        /// the section itself, not a parent, so FromXElement must be given an element that contains
        /// it.
        /// </summary>
        public XElement ToXElement()
        {
            // Doubles are converted with the invariant culture before being handed to XMLHandler.
            // For example, 12.5 is written as 12.5 rather than 12,5 on a machine whose culture
            // uses a decimal comma. The other values go to XMLHandler unchanged.
            return new XElement(ProfileConfiguration.LOCATION_SETTINGS_NAME,
                XMLHandler.GetNewXElement(DISPLAY_POINT_NAME, (int)this.LocationMode),
                XMLHandler.GetNewXElement(ENABLE_CUSTOM_EXTENSION_NAME, this.EnableUserDefinedCanvasBounds),
                XMLHandler.GetNewXElement(DISTANCE_NAME, this.Distance),
                XMLHandler.GetNewXElement(GRID_LINES_VISIBLE_NAME, this.GridLinesVisible),
                XMLHandler.GetNewXElement(READERS_VISIBLE_NAME, this.ReadersVisible),
                XMLHandler.GetNewXElement(MAXIMIZE_WINDOW_SIZE_NAME, this.MaximizeWindowSize),
                XMLHandler.GetNewXElement(TAG_TRANSITION_TIME_NAME, this.TagTransitionTime),
                XMLHandler.GetNewXElement(HEATMAP_PERSISTENCE_NAME, this.HeatMapPersistence),
                XMLHandler.GetNewXElement(HEATMAP_RADIUS_NAME, this.HeatMapRadius),
                XMLHandler.GetNewXElement(HEATMAP_INTENSITY_NAME, this.HeatMapIntensity),
                XMLHandler.GetNewXElement(LOCATION_BACKGROUND_COLOR_NAME, this.LocationBlackBackground),
                XMLHandler.GetNewXElement(TAG_OF_INTEREST_SUMMARY_ENABLED_NAME, this.TagOfInterestSummaryEnabled),
                XMLHandler.GetNewXElement(MOVEMENT_THRESHOLD_ENABLED_NAME, this.MovementThresholdEnabled),
                XMLHandler.GetNewXElement(MOVEMENT_THRESHOLD_NAME, this.MovementThreshold),
                XMLHandler.GetNewXElement(SMOOTH_MOVEMENT_ENABLED_NAME, this.SmoothMovementEnabled),
                XMLHandler.GetNewXElement(CONFIDENCE_THRESHOLD_ENABLED_NAME, this.ConfidenceThresholdEnabled),
                XMLHandler.GetNewXElement(CONFIDENCE_THRESHOLD_NAME, this.ConfidenceThreshold),
                XMLHandler.GetNewXElement(ENABLE_FLOOR_PLAN_NAME, this.FloorPlanEnabled),
                XMLHandler.GetNewXElement(FLOOR_PLAN_NAME, this.FloorPlanFilename),
                XMLHandler.GetNewXElement(X_NAME, this.FloorPlanX.ToString(NumberFormatInfo.InvariantInfo)),
                XMLHandler.GetNewXElement(Y_NAME, this.FloorPlanY.ToString(NumberFormatInfo.InvariantInfo)),
                XMLHandler.GetNewXElement(WIDTH_NAME, this.FloorPlanWidth.ToString(NumberFormatInfo.InvariantInfo)),
                XMLHandler.GetNewXElement(HEIGHT_NAME, this.FloorPlanHeight.ToString(NumberFormatInfo.InvariantInfo)),
                XMLHandler.GetNewXElement(ROTATION_NAME, this.FloorPlanRotation.ToString(NumberFormatInfo.InvariantInfo)),
                XMLHandler.GetNewXElement(KEEP_OUT_AREA_ENABLED_NAME, this.KeepOutAreaEnabled),
                XMLHandler.GetNewXElement(KEEP_OUT_AREA_FILENAME_NAME, this.KeepOutAreaFilename)
                );
        }

        /// <summary>
        /// Reads the settings section found under root. If root is null or has no such child,
        /// nothing is changed and the object keeps its current values.
        /// </summary>
        public void FromXElement(XElement root)
        {
            if (root != null)
            {
                XElement location = root.Element(ProfileConfiguration.LOCATION_SETTINGS_NAME);

                if (location != null)
                {
                    // Each property outside the floor plan geometry is assigned the result of
                    // XMLHandler.GetValue directly, so whatever that helper yields for a missing
                    // or unparsable child replaces the current value. The TryParse delegate on
                    // each line must match the property's type.
                    this.LocationMode = (LocationModes)XMLHandler.GetValue<int>(location.Element(DISPLAY_POINT_NAME), int.TryParse);
                    this.EnableUserDefinedCanvasBounds = XMLHandler.GetValue<bool>(location.Element(ENABLE_CUSTOM_EXTENSION_NAME), bool.TryParse);
                    this.Distance = XMLHandler.GetValue<int>(location.Element(DISTANCE_NAME), int.TryParse);
                    this.GridLinesVisible = XMLHandler.GetValue<bool>(location.Element(GRID_LINES_VISIBLE_NAME), bool.TryParse);
                    this.ReadersVisible = XMLHandler.GetValue<bool>(location.Element(READERS_VISIBLE_NAME), bool.TryParse);
                    this.MaximizeWindowSize = XMLHandler.GetValue<bool>(location.Element(MAXIMIZE_WINDOW_SIZE_NAME), bool.TryParse);
                    this.TagTransitionTime = XMLHandler.GetValue<int>(location.Element(TAG_TRANSITION_TIME_NAME), int.TryParse);
                    this.HeatMapPersistence = XMLHandler.GetValue<int>(location.Element(HEATMAP_PERSISTENCE_NAME), int.TryParse);
                    this.HeatMapRadius = XMLHandler.GetValue<int>(location.Element(HEATMAP_RADIUS_NAME), int.TryParse);
                    // byte.TryParse rejects text outside 0 to 255, so a saved 300 does not parse
                    // as a byte.
                    this.HeatMapIntensity = XMLHandler.GetValue<byte>(location.Element(HEATMAP_INTENSITY_NAME), byte.TryParse);
                    this.LocationBlackBackground = XMLHandler.GetValue<bool>(location.Element(LOCATION_BACKGROUND_COLOR_NAME), bool.TryParse);
                    this.TagOfInterestSummaryEnabled = XMLHandler.GetValue<bool>(location.Element(TAG_OF_INTEREST_SUMMARY_ENABLED_NAME), bool.TryParse);
                    this.MovementThresholdEnabled = XMLHandler.GetValue<bool>(location.Element(MOVEMENT_THRESHOLD_ENABLED_NAME), bool.TryParse);
                    this.MovementThreshold = XMLHandler.GetValue<int>(location.Element(MOVEMENT_THRESHOLD_NAME), int.TryParse);
                    this.SmoothMovementEnabled = XMLHandler.GetValue<bool>(location.Element(SMOOTH_MOVEMENT_ENABLED_NAME), bool.TryParse);
                    this.ConfidenceThresholdEnabled = XMLHandler.GetValue<bool>(location.Element(CONFIDENCE_THRESHOLD_ENABLED_NAME), bool.TryParse);
                    this.ConfidenceThreshold = XMLHandler.GetValue<int>(location.Element(CONFIDENCE_THRESHOLD_NAME), int.TryParse);
                    this.FloorPlanEnabled = XMLHandler.GetValue<bool>(location.Element(ENABLE_FLOOR_PLAN_NAME), bool.TryParse);
                    this.FloorPlanFilename = XMLHandler.GetValue<string>(location.Element(FLOOR_PLAN_NAME));
                    // One scratch variable serves all five geometry parses. Each property is set
                    // only inside its own if, so a failed parse never assigns a leftover value
                    // from an earlier success.
                    double val;
                    // Geometry uses the same invariant format as ToXElement and allows exponents,
                    // so text that double.ToString produces, such as 1E+20 or 2.5E-05, parses
                    // back. If parsing fails, the property keeps its previous value, for example
                    // the constructor's 1000 for width and height.
                    if (double.TryParse(XMLHandler.GetValue<string>(location.Element(X_NAME)), NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out val))
                    {
                        this.FloorPlanX = val;
                    }
                    if (double.TryParse(XMLHandler.GetValue<string>(location.Element(Y_NAME)), NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out val))
                    {
                        this.FloorPlanY = val;
                    }
                    if (double.TryParse(XMLHandler.GetValue<string>(location.Element(WIDTH_NAME)), NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out val))
                    {
                        this.FloorPlanWidth = val;
                    }
                    if (double.TryParse(XMLHandler.GetValue<string>(location.Element(HEIGHT_NAME)), NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out val))
                    {
                        this.FloorPlanHeight = val;
                    }
                    // Rotation is taken as a plain number with no wrapping, so 450 stays 450
                    // rather than becoming 90.
                    if (double.TryParse(XMLHandler.GetValue<string>(location.Element(ROTATION_NAME)), NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out val))
                    {
                        this.FloorPlanRotation = val;
                    }
                    // The keep-out settings come last in both methods, and, like the other flags,
                    // they are assigned straight from XMLHandler.GetValue.
                    this.KeepOutAreaEnabled = XMLHandler.GetValue<bool>(location.Element(KEEP_OUT_AREA_ENABLED_NAME), bool.TryParse);
                    this.KeepOutAreaFilename = XMLHandler.GetValue<string>(location.Element(KEEP_OUT_AREA_FILENAME_NAME));
                }
            }
        }
    }
    
}
