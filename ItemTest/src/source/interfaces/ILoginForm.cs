/*
 * Describes a Windows Forms login dialog: whether login is needed, status, showing it.
 */
using System.Windows.Forms;

namespace ItemTest.source.interfaces
{
    public interface ILoginForm
    {
        bool NeedsToLogin();

        bool IsLoggedIn { get; }

        DialogResult ShowDialog();
    }
}
