/*
 * Edits two passwords, a logout time of 1 to 30 minutes and whether passwords are required.
 * initPasswords lets a UserManagement fill the controls. OK closes with DialogResult.OK only when
 * both password texts pass UserManagement.checkPassword; otherwise an error box describes the
 * expected form. After OK, setPasswords lets the same UserManagement read the controls and returns
 * its result.
 */
using System.Drawing;
using System.Windows.Forms;
using ElteBex;

namespace ZENSANIAWindowsFormsControlLibrary.PasswordDialog
{
    /// <summary>
    /// Edits the operator and service passwords, the login time span and whether passwords are used.
    /// </summary>
    public class PasswordDialog : Form
    {
        private TextBox textBoxOperator = new TextBox();
        private TextBox textBoxService = new TextBox();
        private ComboBox comboBoxTimeSpan = new ComboBox();
        private CheckBox checkBoxUsePasswords = new CheckBox();

        public PasswordDialog()
        {
            Text = "Passwörter";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 170);
            string[] labels = { "Bediener", "Service", "Abmelden nach (min)" };
            Control[] inputs = { textBoxOperator, textBoxService, comboBoxTimeSpan };
            // Labels and inputs are paired by index, 30 pixels apart per row, each label 3 pixels
            // lower than its input; the third row has its label at y 75 and its input at 72.
            for (int i = 0; i < labels.Length; i++)
            {
                Label label = new Label();
                label.Text = labels[i];
                label.SetBounds(12, 15 + 30 * i, 130, 20);
                inputs[i].SetBounds(150, 12 + 30 * i, 138, 20);
                Controls.Add(label);
                Controls.Add(inputs[i]);
            }
            comboBoxTimeSpan.DropDownStyle = ComboBoxStyle.DropDownList;
            // The items are the strings "1" to "30", and DropDownList allows no typed text, so any
            // selection is one of them.
            for (int i = 1; i <= 30; i++)
                comboBoxTimeSpan.Items.Add("" + i);
            checkBoxUsePasswords.Text = "Passwörter benutzen";
            checkBoxUsePasswords.SetBounds(12, 100, 276, 20);
            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            buttonOk.SetBounds(132, 135, 75, 25);
            // OK has no DialogResult of its own, so the form stays open until both checks pass. No
            // AcceptButton is set, so Enter does not press it.
            buttonOk.Click += delegate
            {
                // The error text only describes the expected form; whether a password is accepted
                // depends only on checkPassword.
                if (UserManagement.checkPassword(textBoxOperator.Text) && UserManagement.checkPassword(textBoxService.Text))
                    DialogResult = DialogResult.OK;
                else
                    MessageBox.Show(this, "Passwörter: 1 bis " + UserManagement.MAX_PASSWORD_LENGTH + " Zeichen, Ziffern, Buchstaben oder Komma",
                                    Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            Button buttonCancel = new Button();
            buttonCancel.Text = "Abbrechen";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(213, 135, 75, 25);
            Controls.AddRange(new Control[] { checkBoxUsePasswords, buttonOk, buttonCancel });
            CancelButton = buttonCancel;
        }

        public void initPasswords(UserManagement userManagement)
        {
            userManagement.initPwdOperator(textBoxOperator);
            userManagement.initPwdService(textBoxService);
            userManagement.initTimeSpan(comboBoxTimeSpan);
            userManagement.initUsePasswords(checkBoxUsePasswords);
        }

        public bool setPasswords(UserManagement userManagement)
        {
            // Hands over the controls themselves; UserManagement reads the values from them.
            return userManagement.setPasswords(comboBoxTimeSpan, checkBoxUsePasswords, textBoxOperator, textBoxService);
        }
    }
}
