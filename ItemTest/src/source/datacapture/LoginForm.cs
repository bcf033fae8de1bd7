/*
 * Builds a fixed login dialog in code with user name and password boxes and OK and Cancel buttons,
 * and notes whether it closed with OK.
 */
using System.Windows.Forms;
using ItemTest.source.interfaces;

namespace ItemTest.source.datacapture
{
    /// <summary>
    /// Asks for a user name and password. The user counts as logged in once the form is closed
    /// with OK.
    /// </summary>
    public class LoginForm : Form, ILoginForm
    {
        private readonly TextBox textBoxUsername = new TextBox { Left = 90, Top = 12, Width = 160 };
        /// <summary>
        /// Typed characters show as the system password character.
        /// </summary>
        private readonly TextBox textBoxPassword = new TextBox { Left = 90, Top = 40, Width = 160, UseSystemPasswordChar = true };

        public LoginForm()
        {
            // A button's DialogResult becomes the form's when clicked, which closes a form shown
            // as a dialog.
            Button buttonOK = new Button { Text = "OK", Left = 94, Top = 72, DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Text = "Cancel", Left = 175, Top = 72, DialogResult = DialogResult.Cancel };

            Text = "Login";
            ClientSize = new System.Drawing.Size(264, 106);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Enter presses OK; Escape presses Cancel.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] {
                new Label { Text = "User name", Left = 12, Top = 15, Width = 75 }, textBoxUsername,
                new Label { Text = "Password", Left = 12, Top = 43, Width = 75 }, textBoxPassword,
                buttonOK, buttonCancel });
            // The OR keeps the flag once set, so a later close with Cancel does not clear an
            // earlier OK.
            FormClosed += (sender, e) => IsLoggedIn = IsLoggedIn || DialogResult == DialogResult.OK;
        }

        public bool IsLoggedIn { get; private set; }

        public bool NeedsToLogin()
        {
            return !IsLoggedIn;
        }
    }
}
