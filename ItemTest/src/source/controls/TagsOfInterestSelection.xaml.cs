using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ItemTest.source.controls
{
    /// <summary>
    /// Interaction logic for TagsOfInterestSelection.xaml
    /// </summary>
    public partial class TagsOfInterestSelection : UserControl
    {
        /// <summary>
        /// One entry per tag list file in the toi folder, in file name order. Entries keep their
        /// saved flag, nickname and count; a new file starts inactive, nicknamed after the file.
        /// </summary>
        private List<TagOfInterestConfiguration> toiConfigurations = new List<TagOfInterestConfiguration>();

        public TagsOfInterestSelection()
        {
            InitializeComponent();

            List<TagOfInterestConfiguration> savedConfigurations = new List<TagOfInterestConfiguration>();
            TOISettingsXML.ParseTOISettingsXML(TOISettingsXML.TOI_SETTINGS_FILE, savedConfigurations);

            if (Directory.Exists(FileSystem.TOI_FILE_LOCATION))
            {
                foreach (string path in Directory.GetFiles(FileSystem.TOI_FILE_LOCATION, "*" + FileSystem.TOI_FILE_EXTENSION).OrderBy(p => p))
                {
                    string filename = Path.GetFileName(path);
                    TagOfInterestConfiguration config = savedConfigurations.FirstOrDefault(c => c.Filename == filename);
                    if (config == null)
                    {
                        config = new TagOfInterestConfiguration();
                        config.Filename = filename;
                        config.Nickname = Path.GetFileNameWithoutExtension(filename);
                    }
                    toiConfigurations.Add(config);
                }
            }

            checkBoxAllActive.IsChecked = TagOfInterestConfiguration.AllActive;
            toiItemsControl.ItemsSource = toiConfigurations;
        }

        /// <summary>
        /// Each active list needs a nickname of its own, since the capture looks lists up by it.
        /// </summary>
        public bool IsValid(out string message)
        {
            message = string.Empty;
            HashSet<string> nicknames = new HashSet<string>();
            foreach (TagOfInterestConfiguration config in toiConfigurations.Where(c => c.IsActive))
            {
                if (string.IsNullOrWhiteSpace(config.Nickname))
                {
                    message = string.Format("Tag list {0} needs a nickname.", config.Filename);
                    return false;
                }
                if (!nicknames.Add(config.Nickname))
                {
                    message = string.Format("Nickname {0} is used by more than one active tag list.", config.Nickname);
                    return false;
                }
            }
            return true;
        }

        public void SaveSettings()
        {
            TagOfInterestConfiguration.AllActive = checkBoxAllActive.IsChecked == true;
            TOISettingsXML.SaveSettingsFile(TOISettingsXML.TOI_SETTINGS_FILE, toiConfigurations);
        }

        private void OnAllActiveClick(object sender, RoutedEventArgs e)
        {
            foreach (TagOfInterestConfiguration config in toiConfigurations)
            {
                config.IsActive = checkBoxAllActive.IsChecked == true;
            }
            // IsActive raises no change notification, so the rows are rebuilt.
            toiItemsControl.Items.Refresh();
        }
    }
}
