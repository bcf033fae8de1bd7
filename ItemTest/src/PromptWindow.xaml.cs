using System;
using System.Windows;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for PromptWindow.xaml
    /// </summary>
    public partial class PromptWindow : Window
    {
        /// <summary>
        /// True only when the window was closed with OK.
        /// </summary>
        public bool OK { get; private set; }

        /// <summary>
        /// The text as typed, also after Cancel.
        /// </summary>
        public string Result
        {
            get { return textBoxPrompt.Text; }
        }

        public PromptWindow(string prompt, string title)
        {
            InitializeComponent();
            Title = title;
            labelPrompt.Content = prompt;
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            OK = true;
            Close();
        }
    }
}
