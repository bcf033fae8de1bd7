using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for DeleteReaderWindow.xaml
    /// </summary>
    public partial class DeleteReaderWindow : Window
    {
        public event EventHandler<ApplySettingsEventArgs<string>> Delete;

        public DeleteReaderWindow()
        {
            InitializeComponent();
            readerNameComboBox.ItemsSource = GetAllReaderNames();
            readerNameComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The reader folders under "profiles". Folder names hold ':' as '~' (for IPv6 literals),
        /// so the mapping is reversed here. CreateDirectory makes sure the listing does not fail on
        /// first use.
        /// </summary>
        public static List<string> GetAllReaderNames()
        {
            List<string> returnNames = new List<string>();

            try
            {
                Directory.CreateDirectory(FileSystem.PROFILES_FILE_LOCATION);
                foreach (string directory in Directory.GetDirectories(FileSystem.PROFILES_FILE_LOCATION))
                {
                    returnNames.Add(Path.GetFileName(directory).Replace('~', ':'));
                }
            }
            catch (IOException)
            {
                // The profiles directory could not be read.
            }

            return returnNames;
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            string readerName = readerNameComboBox.SelectedItem as string;
            if (readerName != null && Delete != null)
            {
                Delete(this, new ApplySettingsEventArgs<string> { Result = readerName });
            }
            Close();
        }
    }
}
