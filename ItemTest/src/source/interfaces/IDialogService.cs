/*
 * Wraps showing a WPF message box, with or without a caption, returning the choice made.
 */
using System.Windows;

namespace ItemTest.source.interfaces
{
    public interface IDialogService
    {
        MessageBoxResult ShowMessageBox(string messageBoxText);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption);
    }
}
