using System.Windows;
using System.Windows.Media;

namespace ItemTest
{
    /// <summary>
    /// Base window of the reader setup window. Holds the texts and brushes of the row buttons;
    /// the active state is read back by comparing with them, so each must stay one instance.
    /// </summary>
    public class SetupWindow : Window
    {
        protected const string ENABLED_STRING = "Enabled";
        protected const string DISABLED_STRING = "Disabled";

        protected static readonly Brush ENABLED_COLOR = Brushes.Green;
        protected static readonly Brush DISABLED_COLOR = Brushes.Gray;
        protected static readonly Brush REMOVE_COLOR = Brushes.Red;
    }
}
