/*
 * Offers the saved reader names in a combo box and reports the chosen one through Delete. The
 * window closes on the button whether or not a name was chosen or anyone listens.
 */
using System;
using System.Collections.Generic;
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
        /// The same listing as the reader setup window's reader combo.
        /// </summary>
        public static List<string> GetAllReaderNames()
        {
            return ReaderSetupWindow.GetReaderComboBoxItems();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            // Null when nothing is selected, so no event is raised.
            string readerName = readerNameComboBox.SelectedItem as string;
            if (readerName != null && Delete != null)
            {
                Delete(this, new ApplySettingsEventArgs<string> { Result = readerName });
            }
            Close();
        }
    }
}
