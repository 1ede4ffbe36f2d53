/*
 * A modal password prompt for one user level, built in code. The static isUserLoggedIn shows it
 * only when UserManagement does not already report that level. It then passes the typed password
 * to loginUser and checks the level again. The constructor is private, so the static method is the
 * only way to open the dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElteBex
{
    /// <summary>
    /// Asks for the password of a user level and logs the user in.
    /// </summary>
    public class LoginDialog : Form
    {
        private TextBox textBoxPassword = new TextBox();

        private LoginDialog(UserManagement.UserLevel level, bool touch)
        {
            Text = "Anmelden";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            if (touch)
                Font = new Font(Font.FontFamily, Font.Size * 2);
            Label label = new Label();
            label.Text = "Passwort (" + (level == UserManagement.UserLevel.UserService ? "Service" : "Bediener") + ")";
            label.AutoSize = true;
            label.Location = new Point(12, 12);
            textBoxPassword.PasswordChar = '*';
            // Positions follow the label height, so the layout follows the font chosen above.
            textBoxPassword.Location = new Point(12, 20 + label.PreferredHeight);
            textBoxPassword.Width = 250;
            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            buttonOk.AutoSize = true;
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(12, textBoxPassword.Bottom + 10);
            Button buttonCancel = new Button();
            buttonCancel.Text = "Abbrechen";
            buttonCancel.AutoSize = true;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(140, buttonOk.Top);
            Controls.AddRange(new Control[] { label, textBoxPassword, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        /// <summary>
        /// True when the user is logged in with at least the level, after asking the password if needed.
        /// </summary>
        public static bool isUserLoggedIn(UserManagement.UserLevel level, UserManagement userManagement, IWin32Window owner, bool touch)
        {
            if (userManagement.isUserLoggedIn(level))
                return true;
            using (LoginDialog dialog = new LoginDialog(level, touch))
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                    return false;
                // Both checks are needed: a password that logs in at a lower level does not
                // satisfy the requested level. That case also ends in the error message.
                if (userManagement.loginUser(dialog.textBoxPassword.Text) && userManagement.isUserLoggedIn(level))
                    return true;
            }
            MessageBox.Show(owner, "Falsches Passwort", "Anmelden", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }
}
