/*
 * Implements IDialogService by showing standard WPF message boxes and returning the button the
 * user chose.
 */
using ItemTest.source.interfaces;
using System.Windows;

namespace ItemTest.source.windows
{
    public class DialogService : IDialogService
    {
        public MessageBoxResult ShowMessageBox(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption)
        {
            // The caption becomes the message box's title.
            return MessageBox.Show(messageBoxText, caption);
        }
    }
}
