/*
 * Holds the full set of GUI settings: four section objects (WAM, Location, Direction, Utilities)
 * plus a version string, the selected tab and a recommended profile. It moves these settings to
 * and from an XML settings document. A recommended profile passed to the constructor picks the tab
 * and sets a few values in that tab's section. ToXDocument writes every section under one
 * ReaderSettings root, and FromXElement reads them back by handing that same root to each section
 * in turn. Clone gives the copy its own section objects, and static helpers convert a power index
 * to dBm and join a list into one string.
 */
namespace ItemTest
{
	using ItemTest.source.regulatory;
	using Impinj.OctaneSdk;
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows;
	using System.Diagnostics;
	using System.Reflection;
	using System.Xml.Linq;

	/// <summary>
	/// Holds the settings for the main GUI.
	/// </summary>
	public class ProfileConfiguration : ICloneable
    {
		/// <summary>
		/// NoSelection is the fallback when a saved profile name cannot be parsed. WaveHandling and
		/// NoSelection have no case in the profile constructor, so they keep every section's
		/// defaults.
		/// </summary>
		public enum RecommendedProfiles { DeepScanInventory, DRMInventory, FastLocation, DeepScanLocation, DRMLocation, WaveHandling, NoSelection };
		/// <summary>
		/// Stored cast to int in SelectedTab. WAM is 0, so a configuration whose constructor sets
		/// no tab shows the WAM tab.
		/// </summary>
		public enum Tabs { WAM, Location, Direction, Utilities };

		#region Static XML Naming Strings
		public static readonly string READER_SETTINGS_NAME = "ReaderSettings";
		public static readonly string WAM_SETTINGS_NAME = "WAMSettings";
		public static readonly string LOCATION_SETTINGS_NAME = "LocationSettings";
		public static readonly string DIRECTION_SETTINGS_NAME = "DirectionSettings";
		public static readonly string UTILITIES_SETTINGS_NAME = "UtilitiesSettings";
		public static readonly string REGULATORY_TEST_SETTINGS_NAME = "RegulatoryTestSettings";
		public static readonly string INVENTORY_MODE_NAME = "InventoryMode";
		public static readonly string POWER_INDEX_NAME = "PowerIndex";
		public static readonly string POWER_NAME = "Power";
		public static readonly string TX_POWER_CONFIGURATION_TYPE_NAME = "TxPowerConfigurationType";
		public static readonly string INDIVIDUAL_TX_POWERS_NAME = "IndividualTxPowers";
		public static readonly string MODE_INDEX_NAME = "ModeIndex";
		public static readonly string MODE_NAME = "Mode";
		public static readonly string SESSION_NAME = "Session";
		public static readonly string FILTER_NAME = "Filter";
		public static readonly string FASTID_NAME = "FastID";
		public static readonly string MAX_SENSITIVITY_NAME = "MaxSensitivity";
		public static readonly string RX_SENSITIVITY_NAME = "RxSensitivity";
		public static readonly string LOW_DUTY_CYCLE_ENABLED_NAME = "LowDutyCycleEnabled";
		public static readonly string EMPTY_FIELD_TIMEOUT_NAME = "EmptyFieldTimeout";
		public static readonly string FIELD_PING_INTERVAL_NAME = "FieldPingInterval";
		public static readonly string ANTENNA_HUB_ENABLED_NAME = "AntennaHubEnabled";
        
		public static readonly string SELECTED_ETSI_FREQUENCY_NAME = "SelectedETSIFrequency";
		public static readonly string SELECTED_JAPAN_FREQUENCY_NAME = "SelectedJapanFrequency";
		public static readonly string SELECTED_EU2_FREQUENCY_NAME = "SelectedEU2Frequency";
		public static readonly string MEMORY_BANK_NAME = "MemoryBank";
		public static readonly string BIT_POINTER_NAME = "BitPointer";
		public static readonly string MASK_LENGTH_NAME = "MaskLength";
		public static readonly string VERSION_NUMBER_NAME = "VersionNumber";
		public static readonly string RECOMMENDED_PROFILE_NAME = "RecommendedProfile";
		public static readonly string FREQUENCIES_ALLOWED_NAME = "FrequenciesAllowed";
		public static readonly string REDUCED_POWER_FREQUENCIES_NAME = "ReducedPowerFrequencies";

		public static readonly string[] ETSI_FREQUENCY_CHANNEL_NAMES = new string[] { "ETSIChannel4",
																					 "ETSIChannel7",
																					 "ETSIChannel10",
																					 "ETSIChannel13" };

		public static readonly string[] JAPAN_FREQUENCY_CHANNEL_NAMES = new string[] { "JapanChannel6",
																					   "JapanChannel12",
																					   "JapanChannel18",
																					   "JapanChannel24" };

		public static readonly string[] EU2_FREQUENCY_CHANNEL_NAMES = new string[] { "EU2Channel1",
																					 "EU2Channel2", 
																					 "EU2Channel3"};

		/// <summary>
		/// Index 0 is the value both inventory recommended profiles pass to TrySetInventoryMode.
		/// </summary>
		public static readonly string[] ACTUAL_TARGET_STRING = new string[] { "Single_Target", "Dual_Target", "Single_Target_With_Suppression", "Single_Target_Reset", "6" };
		#endregion

		#region Static Constants
		/// <summary>
		/// SESSION_MIN and SESSION_MAX bound session numbers to 0 through 3 inclusive. All the
		/// recommended profiles use session 2, inside that range.
		/// </summary>
		public static readonly uint SESSION_MIN = 0;
		public static readonly uint SESSION_MAX = 3;
		public static readonly string FILTER_DEFAULT = ""; //Hex representation
		public static readonly uint POWER_DEFAULT = 81; //Default index for 30 dBm, for some reason PowerIndex is 1-based, power is 0-based.
		public static readonly uint ANTENNA_HUB_MULTIPLIER = 8;
		public static readonly UInt16 BITPOINTER_DEFAULT = 32;
		public static readonly uint MASKLENGTH_DEFAULT = 16;
		public static readonly string LOG_FILE_PROPERTY_FORMAT = "{0}={1}, ";
		#endregion

		/// <summary>
		/// Leaves every section at its own defaults with no profile chosen. Clone builds on this
		/// constructor and then replaces its sections.
		/// </summary>
		public ProfileConfiguration()
		{
			WAMConfiguration = new WAMConfiguration();
			LocationConfiguration = new LocationConfiguration();
			DirectionConfiguration = new DirectionConfiguration();
			UtilitiesConfiguration = new UtilitiesConfiguration();

			RecommendedProfile = RecommendedProfiles.NoSelection;
		}

		public ProfileConfiguration(RecommendedProfiles profileType)
		{
			WAMConfiguration = new WAMConfiguration();
			LocationConfiguration = new LocationConfiguration();
			DirectionConfiguration = new DirectionConfiguration();
			UtilitiesConfiguration = new UtilitiesConfiguration();

			RecommendedProfile = profileType;

			// Each case picks the tab for the profile's area and changes only that tab's section.
			// Inventory profiles go through the WAM TrySet methods, while location profiles assign
			// ModeIndex and Session directly. Profiles without a case leave SelectedTab at 0, the
			// WAM tab.
			switch (profileType)
			{
				case ProfileConfiguration.RecommendedProfiles.DeepScanInventory:					
					SelectedTab = (int)ProfileConfiguration.Tabs.WAM;
					this.WAMConfiguration.TrySetModeIndex(1002); 
					this.WAMConfiguration.TrySetInventoryMode(ACTUAL_TARGET_STRING[0]); 
					this.WAMConfiguration.TrySetSession(2);
					this.WAMConfiguration.TrySetPopulation(4);
					break;

				case ProfileConfiguration.RecommendedProfiles.DRMInventory:					
					SelectedTab = (int)ProfileConfiguration.Tabs.WAM;
					this.WAMConfiguration.TrySetModeIndex(1004);
					this.WAMConfiguration.TrySetInventoryMode(ACTUAL_TARGET_STRING[0]); 
					this.WAMConfiguration.TrySetSession(2);
					this.WAMConfiguration.TrySetPopulation(4);
					break;

				case ProfileConfiguration.RecommendedProfiles.DeepScanLocation:
					SelectedTab = (int)ProfileConfiguration.Tabs.Location;
					this.LocationConfiguration.ModeIndex = 1002;
					this.LocationConfiguration.Session = 2;
					break;

				case ProfileConfiguration.RecommendedProfiles.DRMLocation:
					SelectedTab = (int)ProfileConfiguration.Tabs.Location;
					this.LocationConfiguration.ModeIndex = 1004;
					this.LocationConfiguration.Session = 2;
					break;

				case ProfileConfiguration.RecommendedProfiles.FastLocation:
					SelectedTab = (int)ProfileConfiguration.Tabs.Location;
					this.LocationConfiguration.ModeIndex = 1003;
					this.LocationConfiguration.Session = 2;
					break;
			}

		}

		#region Properties
		/// <summary>
		/// Holds a Tabs value as an int.
		/// </summary>
		public int SelectedTab { get; set; }
		public WAMConfiguration WAMConfiguration { get; private set; }
		public LocationConfiguration LocationConfiguration { get; private set; }
		public DirectionConfiguration DirectionConfiguration { get; private set; }
		public UtilitiesConfiguration UtilitiesConfiguration { get; private set; }
		public string Version { get; set; }
		public RecommendedProfiles RecommendedProfile { get; private set; }
		#endregion

		#region Public Methods

		/// <summary>
		/// Deep copies each section.
		/// </summary>
		public object Clone()
		{
			// The object initializer may use the private setters because it runs inside the class.
			// The sections made by the parameterless constructor are replaced by clones, so the
			// copy holds its own section objects rather than sharing this instance's. Version and
			// the enum value are copied as they are.
			return new ProfileConfiguration()
			{
				WAMConfiguration = (WAMConfiguration)WAMConfiguration.Clone(),
				LocationConfiguration = (LocationConfiguration)LocationConfiguration.Clone(),
				DirectionConfiguration = (DirectionConfiguration)DirectionConfiguration.Clone(),
				UtilitiesConfiguration = (UtilitiesConfiguration)UtilitiesConfiguration.Clone(),
				SelectedTab = this.SelectedTab,
				Version = this.Version,
				RecommendedProfile = this.RecommendedProfile
			};
		}

		public static string GetItemTestVersion()
		{
			// Reads the file version resource of the executing assembly's file on disk, not the
			// assembly version attribute.
			string path = Assembly.GetExecutingAssembly().Location;
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
			return info.FileVersion;
		}

		#endregion

		#region XML Generation and Parsing

		/// <summary>
		/// A null root leaves every value as it was.
		/// </summary>
		public void FromXElement(XElement root, ReaderModel type, IRegulatoryRegion region, uint maxPower)
		{
			if (root != null)
			{
				Version = XMLHandler.GetValue<string>(root.Element(VERSION_NUMBER_NAME));
				// A name that does not match a RecommendedProfiles member resolves to NoSelection
				// through ConvertToRecommendedProfile.
				RecommendedProfile = ConvertToRecommendedProfile(XMLHandler.GetValue<string>(root.Element(RECOMMENDED_PROFILE_NAME)));
				// ReaderType is set before the WAM section parses the root, so that parsing runs
				// with the reader model already in place.
				this.WAMConfiguration.ReaderType = type;
				this.WAMConfiguration.FromXElement(root);
				this.LocationConfiguration.FromXElement(root);
				this.DirectionConfiguration.FromXElement(root);
				this.UtilitiesConfiguration.FromXElement(root);
			}	
		}

		private RecommendedProfiles ConvertToRecommendedProfile(string profile)
		{
			try
			{
				// Enum.Parse is case-sensitive here and also accepts numeric strings, so "2"
				// yields FastLocation. A null string raises ArgumentNullException, which derives
				// from ArgumentException and so also lands in the catch.
				return (RecommendedProfiles)Enum.Parse(typeof(RecommendedProfiles), profile);
			}
			catch (ArgumentException)
			{
				return RecommendedProfiles.NoSelection;
			}
		}

		public XDocument ToXDocument()
		{
			// The root element is named READER_SETTINGS_NAME. Version and profile are written
			// first, then each section's own element. This is the same root that FromXElement
			// expects and passes to every section.
			return new XDocument(
				new XDeclaration("1.0", "UTF-8", "yes"), new XElement(READER_SETTINGS_NAME,
					XMLHandler.GetNewXElement(VERSION_NUMBER_NAME, Version),
					XMLHandler.GetNewXElement(RECOMMENDED_PROFILE_NAME, RecommendedProfile),
					WAMConfiguration.ToXElement(),
					LocationConfiguration.ToXElement(),
					DirectionConfiguration.ToXElement(),
					UtilitiesConfiguration.ToXElement())); //Root
		}

		public static double ConvertToDbm(uint power_index)
		{
			// Each index step adds a quarter dBm, starting from 10 dBm at index 1. For example,
			// index 81 gives 10 + 80/4 = 30 dBm, which matches POWER_DEFAULT, and index 5 gives 11
			// dBm.
			return 10.0 + (Convert.ToDouble(power_index - 1u) / 4.0);
		}

		public static string GetSeparatedListString<T>(char separator, List<T> list)
		{
			StringBuilder sb = new StringBuilder();
			// prepend is empty for the first item and holds the separator after it, so separators
			// appear only between items. For example, ',' with [1, 2, 3] gives "1,2,3", a single
			// item gives just that item, and an empty list gives an empty string.
			string prepend = string.Empty;

			foreach (T item in list)
			{
				sb.AppendFormat("{0}{1}", prepend, item);
				prepend = separator.ToString();
			}

			return sb.ToString();
		}
		#endregion
	}
}
