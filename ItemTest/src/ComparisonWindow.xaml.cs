/*
 * Builds a read-only grid that sets the profile settings of the active readers side by side. The
 * constructor adds a "Setting" column and then one column per reader; for each reader it parses
 * the WAM, Location and Direction log strings into rows keyed by "Section: Name". A row is created
 * the first time a setting is met and is filled by column index. Each grid column binds to one
 * index of its row's string array.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for ComparisonWindow.xaml
    /// </summary>
    public partial class ComparisonWindow : Window
    {
        /// <summary>
        /// Split needs a string array to split on the two-character comma-and-space sequence
        /// between pairs.
        /// </summary>
        private static readonly string[] PAIR_SEPARATOR = { ", " };

        /// <summary>
        /// One column per active reader and one row per setting. The settings are the "Name=value"
        /// pairs of each profile section, as written to the log file; a setting a reader does not
        /// list stays empty in its column.
        /// </summary>
        public ComparisonWindow(AllReaders allReaders)
        {
            InitializeComponent();
            closeButton.Click += (sender, e) => Close();

            List<ReaderConfiguration> readers = allReaders.ActiveReaders;
            // Keeps rows in the order settings were first met, because the dictionary alone gives
            // no dependable order.
            List<string> settingNames = new List<string>();
            Dictionary<string, string[]> rows = new Dictionary<string, string[]>();

            AddColumn("Setting", 0);
            for (int c = 0; c < readers.Count; c++)
            {
                ReaderConfiguration reader = readers[c];
                // A reader with no nickname is headed by its name.
                string nickname = string.IsNullOrEmpty(reader.Nickname) ? reader.Name : reader.Nickname;
                // Reader columns start at 1 because cell 0 of every row holds the setting name.
                AddColumn(string.Format("{0} ({1})", nickname, reader.Profile), c + 1);

                ProfileConfiguration profile = reader.ProfileConfiguration;
                AddSection("WAM", profile.WAMConfiguration, c + 1, readers.Count, settingNames, rows);
                AddSection("Location", profile.LocationConfiguration, c + 1, readers.Count, settingNames, rows);
                AddSection("Direction", profile.DirectionConfiguration, c + 1, readers.Count, settingNames, rows);
            }

            // A setting first seen for the second reader comes after all of the first reader's
            // settings.
            List<string[]> items = new List<string[]>();
            foreach (string settingName in settingNames)
            {
                items.Add(rows[settingName]);
            }
            comparisonGrid.ItemsSource = items;
        }

        private void AddColumn(string header, int index)
        {
            DataGridTextColumn column = new DataGridTextColumn();
            column.Header = header;
            // The path "[2]" indexes the row's string array, so this column shows cell 2, the
            // second reader's value.
            column.Binding = new Binding(string.Format("[{0}]", index));
            comparisonGrid.Columns.Add(column);
        }

        private static void AddSection(string section, IReaderModeConfiguration configuration, int column, int readerCount,
            List<string> settingNames, Dictionary<string, string[]> rows)
        {
            string list = configuration.GetCommaSeparatedList(null);
            foreach (string pair in list.Split(PAIR_SEPARATOR, StringSplitOptions.RemoveEmptyEntries))
            {
                int equalsIndex = pair.IndexOf('=');
                // A pair without '=' is skipped; only the first '=' splits, so a value may itself
                // contain '='.
                if (equalsIndex < 0)
                {
                    continue;
                }
                string settingName = string.Format("{0}: {1}", section, pair.Substring(0, equalsIndex));
                string[] row;
                if (!rows.TryGetValue(settingName, out row))
                {
                    // One cell for the name plus one per reader; cells of readers that lack this
                    // setting stay null and show empty.
                    row = new string[readerCount + 1];
                    row[0] = settingName;
                    rows.Add(settingName, row);
                    settingNames.Add(settingName);
                }
                // If a name repeats within a section, the later value overwrites the earlier one
                // in this column.
                row[column] = pair.Substring(equalsIndex + 1);
            }
        }
    }
}
