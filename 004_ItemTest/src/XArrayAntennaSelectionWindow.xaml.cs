using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for XArrayAntennaSelectionWindow.xaml
    /// </summary>
    public partial class XArrayAntennaSelectionWindow : Window
    {
        private string initialAntennas;
        private bool applied;
        private List<CheckBox> antennaCheckBoxes = new List<CheckBox>();

        /// <summary>
        /// The checked antennas as a comma-separated list once OK was clicked; after Cancel, the
        /// list the window was given.
        /// </summary>
        public string Antennas
        {
            get
            {
                if (!applied)
                {
                    return initialAntennas;
                }
                return string.Join(",", antennaCheckBoxes.Where(c => c.IsChecked == true).Select(c => (string)c.Content));
            }
        }

        /// <summary>
        /// One check box, checked, for each antenna ID in the comma-separated list.
        /// </summary>
        public XArrayAntennaSelectionWindow(string antennas)
        {
            InitializeComponent();
            initialAntennas = antennas;

            foreach (string antenna in antennas.Split(','))
            {
                string id = antenna.Trim();
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                CheckBox checkBox = new CheckBox();
                checkBox.Content = id;
                checkBox.IsChecked = true;
                checkBox.Width = 50;
                checkBox.Margin = new Thickness(0, 2, 0, 2);
                antennaCheckBoxes.Add(checkBox);
                antennaPanel.Children.Add(checkBox);
            }
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            applied = true;
            Close();
        }
    }
}
