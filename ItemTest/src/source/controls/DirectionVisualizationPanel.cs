using System.Windows.Controls;
using System.Windows.Media;

namespace ItemTest.source.controls
{
    /// <summary>
    /// One sector of the direction display: a labelled border holding the squares of tags that
    /// entered the sector and, below them, of tags that left through it.
    /// </summary>
    public class DirectionVisualizationPanel : ContentControl, IDirectionVisualizationPanel
    {
        private bool isActive;

        public DirectionVisualizationPanel(string title)
        {
            Label = new Label() { Content = title };
            EntryReportPanel = new WrapPanel();
            ExitReportPanel = new WrapPanel() { Background = Brushes.MistyRose };

            DockPanel dockPanel = new DockPanel();
            DockPanel.SetDock(Label, Dock.Top);
            DockPanel.SetDock(ExitReportPanel, Dock.Bottom);
            dockPanel.Children.Add(Label);
            dockPanel.Children.Add(ExitReportPanel);
            dockPanel.Children.Add(EntryReportPanel);

            Border = new Border() { BorderBrush = Brushes.Black, BorderThickness = new System.Windows.Thickness(1), Margin = new System.Windows.Thickness(2), Child = dockPanel };
            Content = Border;
            IsActive = true;
        }

        public WrapPanel EntryReportPanel { get; private set; }
        public WrapPanel ExitReportPanel { get; private set; }
        public Border Border { get; private set; }
        public Label Label { get; private set; }

        /// <summary>
        /// Sectors that the profile leaves off are greyed.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                Border.Background = value ? Brushes.White : Brushes.LightGray;
            }
        }
    }
}
