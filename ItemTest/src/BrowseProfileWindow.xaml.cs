using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for BrowseProfileWindow.xaml
    /// </summary>
    public partial class BrowseProfileWindow : Window
    {
        /// <summary>
        /// Carries the setup row, the full path of the chosen profile and its file name.
        /// </summary>
        public event EventHandler<ApplySettingsEventArgs<Tuple<int, string, string>>> Apply;

        private int row;
        /// <summary>
        /// Parallel to the list box items: index i is the path of item i.
        /// </summary>
        private List<string> profilePaths = new List<string>();

        public BrowseProfileWindow(int row, string readerName)
        {
            InitializeComponent();
            this.row = row;

            foreach (string otherReaderName in DeleteReaderWindow.GetAllReaderNames())
            {
                if (otherReaderName == readerName)
                {
                    continue;
                }
                string readerPath = Path.Combine(FileSystem.PROFILES_FILE_LOCATION, FileSystem.GetSanitizedDirectoryName(otherReaderName));
                foreach (string path in Directory.GetFiles(readerPath, "*" + FileSystem.PROFILE_FILE_EXTENSION))
                {
                    profilePaths.Add(path);
                    profileListBox.Items.Add(string.Format("{0}: {1}", otherReaderName, Path.GetFileNameWithoutExtension(path)));
                }
            }
        }

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            int index = profileListBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            if (Apply != null)
            {
                string path = profilePaths[index];
                Apply(this, new ApplySettingsEventArgs<Tuple<int, string, string>>
                {
                    Result = new Tuple<int, string, string>(row, path, Path.GetFileName(path))
                });
            }
            Close();
        }
    }
}
