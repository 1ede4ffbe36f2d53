/*
 * Edits the server options in a modal dialog. initDialog copies an Options object and a License
 * into the controls, the event handlers keep dependent controls enabled or visible, and after the
 * dialog closes with OK the caller reads each value back through the get methods. Several values
 * are stored as combo box indices with fixed offsets, so initDialog and the matching getters must
 * use the same mapping. The initActive flag, set only while initDialog runs, keeps the CAN logging
 * warning from appearing while stored values are loaded. The database buttons send a flush-log
 * command through guiCom and then open a SQL connection with the connection string currently typed
 * in.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Data.SqlClient;
using ElteBex;
using ELBENO;

namespace QuabeNex
{
    public partial class OptionsDialog : Form
    {
        /// <summary>
        /// Values taken from the options in initDialog. setPlanPathText puts planPath back into the
        /// text box whenever the second plan path choice is selected, and buttonPlan_Click uses it
        /// as the folder browser's start folder.
        /// </summary>
        MuxServerCmd.PlanPathType planPathType;
        String planPath;
        UInt16 modbusBasePort;
        int modbusNrDefInit;
        /// <summary>
        /// Used only by the database buttons, to send the flush-log command before the connection
        /// is opened.
        /// </summary>
        GuiCommunication guiCom;
        /// <summary>
        /// True only while initDialog fills the controls, so checkBoxLogCanActive_CheckedChanged
        /// can tell a loaded value from a user click.
        /// </summary>
        Boolean initActive;

        public OptionsDialog()
        {
            InitializeComponent();
            // With DropDownList the user can only pick listed items, so each getter can take its
            // value straight from SelectedIndex without parsing text.
            comboBoxPlanPath.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxStoreDays.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxDBTimeout.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxDBDelTimeout.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxCommunicationTimeout.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxScanMethod.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Call once, before ShowDialog. Items are appended, not cleared, so a second call on the
        /// same instance duplicates every list. Each stored value must fall inside its list
        /// (scanMethod 0 to 4, storeDays 1 to MAX_STORE_DAYS, dbTimeout 1 to 59, dbDelTimeout 1 to
        /// 599); a larger value makes the SelectedIndex setter throw, and 0 gives index -1, which
        /// clears the selection.
        /// </summary>
        public void initDialog(MuxServerCmd.Options options, MuxServerCmd.License license, GuiCommunication guiCom)
        {
            initActive = true;
            this.planPathType = options.planPathType;
            this.planPath = options.planPath;
            this.modbusBasePort = options.modbusBasePort;
            this.modbusNrDefInit = options.modbusNrDefInit;
            this.guiCom = guiCom;

            // Setting the index raises SelectedIndexChanged, which calls setPlanPathText, so
            // planPath has to be assigned before this line.
            comboBoxPlanPath.SelectedIndex = (int)planPathType;

            // The order of these items defines the stored scan method: getScanMethod returns the
            // index, 0 for the first entry and 4 for the last.
            comboBoxScanMethod.Items.Add("Normal");
            comboBoxScanMethod.Items.Add("Normal Lang");
            comboBoxScanMethod.Items.Add("Einzeln");
            comboBoxScanMethod.Items.Add("Einzeln Lang");
            comboBoxScanMethod.Items.Add("Kombi Lang");
            comboBoxScanMethod.SelectedIndex = options.scanMethod;

            textBoxInstallationPath.Text = Application.ExecutablePath;
            checkBoxTimeMaster.Checked = options.timeMaster;
            checkBoxSuppressAWGRegister.Checked = options.suppressAWGRegister;
            checkBoxArrangeOverview.Checked = options.arrangeOverview;
            checkBoxValuesPlan.Checked = options.valuesPlan;
            // The CheckedChanged handler may fire here, but initActive is still true, so no
            // warning is shown.
            checkBoxLogCanActive.Checked = options.logCanActive;

            // The list holds 1 to MAX_STORE_DAYS, so index = days - 1; for example storeDays 7
            // selects index 6 and getStoreDays returns 6 + 1 = 7.
            for (int i = 1; i <= MuxServerCmd.MAX_STORE_DAYS; i++)
            {
                comboBoxStoreDays.Items.Add("" + i);
            }
            comboBoxStoreDays.SelectedIndex = options.storeDays - 1;

            for (int i = 1; i < 60; i++)
            {
                comboBoxDBTimeout.Items.Add("" + i);
            }
            comboBoxDBTimeout.SelectedIndex = options.dbTimeout - 1;

            for (int i = 1; i < 600; i++)
            {
                comboBoxDBDelTimeout.Items.Add("" + i);
            }
            comboBoxDBDelTimeout.SelectedIndex = options.dbDelTimeout - 1;

            textBoxConnectionString.Text = options.connectionString;

            for (int i = 2; i <= 40; i++)
            {
                comboBoxCommunicationTimeout.Items.Add("" + i);
            }
            // The bus timeout is stored in seconds but listed in minutes from 2 to 40. Example:
            // 300 s gives (300 - 120) / 60 = 3, which is item "5", and getEasBusTimeout turns it
            // back into 3 * 60 + 120 = 300. Integer division drops any part minute, so 150 s comes
            // back as 120 s.
            Int32 commIndex = (options.easBusTimeout - 120) / 60;
            if ((commIndex >= 0) && (commIndex < comboBoxCommunicationTimeout.Items.Count))
            {
                comboBoxCommunicationTimeout.SelectedIndex = commIndex;
            }
            else
            {
                // Values below 120 s or above 2460 s fall back to the first item, 2 minutes, and
                // are saved as 120 s.
                comboBoxCommunicationTimeout.SelectedIndex = 0;
            }

            checkBoxMailActive.Checked = options.mail.mailActive;
            textBoxOwnMail.Text = options.mail.ownMail;
            textBoxSmtpServer.Text = options.mail.smtpServer;
            textBoxServerUserName.Text = options.mail.serverUserName;
            textBoxServerPassword.Text = options.mail.serverPassword;
            checkBoxSSLMail.Checked = options.mail.sslMail;
            checkBoxSendAttachments.Checked = options.mail.sendAttachment;
            textBoxReceiverMail.Text = options.mail.receiverMail;
            // Setting Checked above fires CheckedChanged only if the value changes from the
            // default unchecked state, so this explicit call also covers mail being off.
            showMail(options.mail.mailActive);
            // Hidden controls keep the values loaded above, so without the license the curve data
            // settings are returned unchanged by the getters.
            if (license.storeCurveData)
            {
                groupBoxCurveData.Visible = true;
                comboBoxStoreDays.Visible = true;
                comboBoxDBTimeout.Visible = true;
                comboBoxDBDelTimeout.Visible = true;
                labelStoreDays.Visible = true;
            }
            else
            {
                groupBoxCurveData.Visible = false;
                comboBoxStoreDays.Visible = false;
                comboBoxDBTimeout.Visible = false;
                comboBoxDBDelTimeout.Visible = false;
                labelStoreDays.Visible = false;
            }

            setPlanPathText();
            initActive = false;
        }

        /// <summary>
        /// The mail active check box itself is never disabled, so the user can always turn mail
        /// back on; disabled fields keep their text, and getMailCmd still returns it.
        /// </summary>
        void showMail(Boolean mailActive)
        {
            textBoxOwnMail.Enabled = mailActive;
            textBoxReceiverMail.Enabled = mailActive;
            textBoxSmtpServer.Enabled = mailActive;
            checkBoxSSLMail.Enabled = mailActive;
            checkBoxSendAttachments.Enabled = mailActive;
            textBoxServerUserName.Enabled = mailActive;
            textBoxServerPassword.Enabled = mailActive;
            buttonTestMail.Enabled = mailActive;

        }

        /// <summary>
        /// Any index other than 0, including -1, counts as a preset path. For index 0 the text box
        /// shows a fixed placeholder, and getPlanPathString returns that placeholder with a
        /// separator appended.
        /// </summary>
        void setPlanPathText()
        {
            if (comboBoxPlanPath.SelectedIndex == 0)
            {
                textBoxPlanPath.Text = "[ClientInstallDir]\\plans";
                textBoxPlanPath.Enabled = false;
                buttonPlan.Enabled = false;
            }
            else
            {
                textBoxPlanPath.Text = planPath;
                textBoxPlanPath.Enabled = true;
                buttonPlan.Enabled = true;
            }
        }

        public MuxServerCmd.PlanPathType getPlanPathType()
        {
            // Relies on the enum values matching the two item positions in comboBoxPlanPath.
            return (MuxServerCmd.PlanPathType)comboBoxPlanPath.SelectedIndex;
        }

        public String getPlanPathString()
        {
            String ret = textBoxPlanPath.Text;
            // Adds a backslash unless the path already ends with either separator; for example
            // "D:\plans" becomes "D:\plans\", and an empty text becomes "\".
            if (!ret.EndsWith("\\") && !ret.EndsWith("/"))
                ret += "\\";
            return ret;
        }

        public Boolean getArrangeOverview()
        {
            return checkBoxArrangeOverview.Checked;
        }

        public Boolean getValuesPlan()
        {
            return checkBoxValuesPlan.Checked;
        }

        public Boolean getLogCanActive()
        {
            return checkBoxLogCanActive.Checked;
        }

        UInt16 parseUshortText(String text)
        {
            // Returns 0 for any text that fails to parse, including overflow such as "70000",
            // after writing the exception to the console.
            UInt16 val = 0;
            try
            {
                val = UInt16.Parse(text);
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " " + ex);
            }
            return val;
        }

        Int32 parseIntText(String text)
        {
            Int32 val = 0;
            try
            {
                val = Int32.Parse(text);
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " " + ex);
            }
            return val;
        }

        public UInt16 getEasBusTimeout()
        {
            // Inverse of the mapping in initDialog: index 0 gives 120 s and the last index, 38,
            // gives 2400 s, which fits in UInt16.
            return (UInt16)(comboBoxCommunicationTimeout.SelectedIndex * 60 + 120);
        }

        public Boolean getModbusActive()
        {
            return false;
        }

        public Int32 getModbusNrDefInit()
        {
            return 0;
        }

        public Int32 getStoreDays()
        {
            return comboBoxStoreDays.SelectedIndex + 1;
        }

        public byte getDBTimeout()
        {
            // The largest index is 58, so the value is at most 59 and fits in a byte.
            return (byte)(comboBoxDBTimeout.SelectedIndex + 1);
        }

        public UInt16 getDBDelTimeout()
        {
            return (UInt16)(comboBoxDBDelTimeout.SelectedIndex + 1);
        }

        public byte getScanMethod()
        {
            return (byte)comboBoxScanMethod.SelectedIndex;
        }

        public String getConnectionString()
        {
            return textBoxConnectionString.Text;
        }

        public Boolean getTimeMaster()
        {
            return checkBoxTimeMaster.Checked;
        }

        public Boolean getSuppressAWGRegister()
        {
            return checkBoxSuppressAWGRegister.Checked;
        }

        public MuxServerCmd.MailCmd getMailCmd()
        {
            // Reads the current control values, so the test mail uses unsaved edits.
            return new MuxServerCmd.MailCmd(checkBoxMailActive.Checked, textBoxOwnMail.Text,
                                textBoxSmtpServer.Text, textBoxServerUserName.Text,
                                textBoxServerPassword.Text, checkBoxSSLMail.Checked,
                                checkBoxSendAttachments.Checked, textBoxReceiverMail.Text);
        }

        /// <summary>
        /// The OK button has no DialogResult of its own, so the dialog stays open until the mail
        /// settings pass validation; setting DialogResult here closes the modal dialog.
        /// </summary>
        void buttonOk_Click(object sender, EventArgs e)
        {
            if (areMailParamsOk())
            {
                DialogResult = DialogResult.OK;
            }
        }

        void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        void comboBoxPlanPath_SelectedIndexChanged(object sender, EventArgs e)
        {
            setPlanPathText();
        }

        private void buttonPlan_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Wählen Sie den Ordner mit den .jpg/.pdf Lageplänen aus";
            folderBrowserDialog.ShowNewFolderButton = true;
            // Starts from the planPath loaded in initDialog, not from the current text box value,
            // and only if it has at least two characters.
            if (planPath.Length >= 2)
            {
                folderBrowserDialog.SelectedPath = planPath;
            }
            DialogResult result = folderBrowserDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                textBoxPlanPath.Text = folderBrowserDialog.SelectedPath;
            }
            // The folder browser is disposed explicitly because it is created on every click.
            folderBrowserDialog.Dispose();
        }

        private void checkBoxMailActive_CheckedChanged(object sender, EventArgs e)
        {
            showMail(checkBoxMailActive.Checked);
        }

        private void buttonTestMail_Click(object sender, EventArgs e)
        {
            // Checked before areMailParamsOk, because that method validates nothing while mail is
            // off. The button is disabled while mail is off, so in practice the full validation
            // runs.
            if (textBoxSmtpServer.Text.Length == 0)
            {
                MessageBox.Show(this, "Kein SMTP-Server angegeben", "Mail-Konfiguration",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (areMailParamsOk())
            {
                String text = "Eine Testmail wurde erfolgreich verschickt.";
                MessageBoxIcon icon = MessageBoxIcon.Information;
                try
                {
                    MailHandling.send("MMO Testmail", "Diese E-Mail wurde automatisch von MMO Server während des Testens der Konoteinstellungen verschickt.", getMailCmd());
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " " + ex);
                    // On failure the whole exception text, including the stack trace, becomes the
                    // message box text.
                    text = ex.ToString();
                    icon = MessageBoxIcon.Error;
                }
                MessageBox.Show(this, text, "Testmail",
                    MessageBoxButtons.OK, icon);
            }
        }

        /// <summary>
        /// Checks the sender address, then the receiver address, then the server, and stops at the
        /// first failure with one message. When mail is off it always returns true.
        /// </summary>
        Boolean areMailParamsOk() {
            if (checkBoxMailActive.Checked)
            {
                if (!MailHandling.IsMailAddress(textBoxOwnMail.Text))
                {
                    MessageBox.Show(this, "Die eigene Email-Adresse '" + textBoxOwnMail.Text + "' ist ungültig", "Mail-Konfiguration",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (!MailHandling.IsMailAddress(textBoxReceiverMail.Text))
                {
                    MessageBox.Show(this, "Die Empfänger Email-Adresse '" + textBoxReceiverMail.Text + "' ist ungültig", "Mail-Konfiguration",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (string.IsNullOrEmpty(textBoxSmtpServer.Text.Trim()))
                {
                    MessageBox.Show(this, "Mailserver URL fehlt", "Mail-Konfiguration",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        private void buttonCheckConnection_Click(object sender, EventArgs e)
        {
            // Sends the flush-log command with argument 0 before connecting; the test then uses
            // the connection string as typed, not the saved one.
            guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(new ElteBex.CanClassMsg.IntCmd(ElteBex.CanClassMsg.IntCmdType.CmdFlushLog, 0)));

            String errorString = "";
            SqlConnection connection = ELBENO.SQLAccess.openConnection(textBoxConnectionString.Text, out errorString);

            if (connection != null)
            {
                MessageBox.Show(this, "Verbindung ok", "Verbindungsprüfung",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "Verbindung nicht möglich\n\n" + errorString, "Verbindungsprüfung",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Called on both paths, including when openConnection returned null.
            ELBENO.SQLAccess.closeConnection(connection);
        }

        private void buttonClearDB_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = MessageBox.Show(this, "Diese Aktion löscht den gesamten Inhalt der Datenbank. "
                                                            + "Wollen Sie wirklich alles löschen?", Text,
                                                            MessageBoxButtons.YesNo,
                                                            MessageBoxIcon.Warning);
                // Nothing is sent or deleted unless the user answers Yes.
                if (result != DialogResult.Yes)
                {
                    return;
                }

                guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(new ElteBex.CanClassMsg.IntCmd(ElteBex.CanClassMsg.IntCmdType.CmdFlushLog, 0)));

                String errorString = "";
                SqlConnection connection = ELBENO.SQLAccess.openConnection(textBoxConnectionString.Text, out errorString);

                if (connection != null)
                {
                    // Clears the SecurusData table, passing the delete timeout in seconds chosen
                    // in comboBoxDBDelTimeout; only ErrorCode.SQL_OK counts as success.
                    ErrorCode err = ELBENO.SQLAccess.clearTable(connection, "SecurusData", (int)getDBDelTimeout());
                    if (err == ErrorCode.SQL_OK)
                    {
                        MessageBox.Show(this, "Datenbank geleert !", "Datenbank leeren",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(this, "Fehler beim Datenbank leeren. " + "Die Datenbank konnte nicht geleert werden", "Datenbank leeren",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show(this, "Verbindung nicht möglich\n\n" + errorString, "Verbindungsprüfung",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                ELBENO.SQLAccess.closeConnection(connection);
            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends up here and is shown with its full text.
                MessageBox.Show(this, "Leeren nicht möglich\n\n" + ex.ToString(), "Datenbank leeren",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void checkBoxLogCanActive_CheckedChanged(object sender, EventArgs e)
        {
            // Warns only when the user checks the box, not when it is unchecked and not while
            // initDialog loads the stored value.
            if (!initActive && ((CheckBox)sender).Checked)
            {
                MessageBox.Show(this, "CAN mitschreiben erzeugt sehr große logfiles und reduziert die Geschwindigkeit des Systems sehr stark.\n"
                                + "Bitte nur aktivieren wenn unbedingt notwendig!", "CAN mitschreiben",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
