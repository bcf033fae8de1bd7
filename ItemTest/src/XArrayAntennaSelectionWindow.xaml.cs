using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Impinj.OctaneSdk;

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
        /// One check box for each antenna of an xArray, with the IDs of the comma-separated list
        /// checked.
        /// </summary>
        public XArrayAntennaSelectionWindow(string antennas)
        {
            InitializeComponent();
            initialAntennas = antennas;
            HashSet<string> selected = new HashSet<string>(antennas.Split(',').Select(antenna => antenna.Trim()));

            for (uint antenna = 1; antenna <= ReaderUtilities.GetMaxAntenna(ReaderModel.XArray); antenna++)
            {
                string id = antenna.ToString();
                CheckBox checkBox = new CheckBox();
                checkBox.Content = id;
                checkBox.IsChecked = selected.Contains(id);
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
