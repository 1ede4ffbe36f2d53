/*
 * A modal options form that edits a server IP address and several on/off settings, each exposed
 * through a get/set pair. The caller fills the form with the setters, shows it, and reads the
 * values back with the getters. OK closes the form with DialogResult.OK only when the IP control
 * reports a valid address; Cancel closes it with DialogResult.Cancel. The connection test opens a
 * socket to the entered address and reads messages until an InitValuesCmd arrives. When that
 * command asks for curves, it also tries an SQL connection using the command's connection string,
 * then reports the outcome in a message box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ELBENO;
using iptb;

namespace AWGViewer
{
    public class PropertiesDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxAutostart;
        private System.Windows.Forms.CheckBox checkBoxAlarmSound;
        private System.Windows.Forms.CheckBox checkBoxTouch;
        private iptb.IPTextBox ipTextBox1;
        private CheckBox checkBoxExplorerTargetCurve;
        private CheckBox checkBoxEventTargetCurve;
        private Button buttonConnectionTest;

        /// <summary>
        /// Disposes the designer container, if one exists, only on the managed path, then lets the
        /// base form finish disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxAutostart = new System.Windows.Forms.CheckBox();
            this.checkBoxAlarmSound = new System.Windows.Forms.CheckBox();
            this.checkBoxTouch = new System.Windows.Forms.CheckBox();
            this.ipTextBox1 = new iptb.IPTextBox();
            this.checkBoxExplorerTargetCurve = new System.Windows.Forms.CheckBox();
            this.checkBoxEventTargetCurve = new System.Windows.Forms.CheckBox();
            this.buttonConnectionTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(81, 23);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(122, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Server IP Adresse";
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(85, 254);
            this.buttonOk.Margin = new System.Windows.Forms.Padding(4);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(100, 28);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(193, 254);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(100, 28);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxAutostart
            // 
            this.checkBoxAutostart.AutoSize = true;
            this.checkBoxAutostart.Location = new System.Drawing.Point(85, 100);
            this.checkBoxAutostart.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxAutostart.Name = "checkBoxAutostart";
            this.checkBoxAutostart.Size = new System.Drawing.Size(87, 21);
            this.checkBoxAutostart.TabIndex = 4;
            this.checkBoxAutostart.Text = "Autostart";
            this.checkBoxAutostart.UseVisualStyleBackColor = true;
            // 
            // checkBoxAlarmSound
            // 
            this.checkBoxAlarmSound.AutoSize = true;
            this.checkBoxAlarmSound.Location = new System.Drawing.Point(85, 130);
            this.checkBoxAlarmSound.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxAlarmSound.Name = "checkBoxAlarmSound";
            this.checkBoxAlarmSound.Size = new System.Drawing.Size(232, 21);
            this.checkBoxAlarmSound.TabIndex = 5;
            this.checkBoxAlarmSound.Text = "Akustische Alarm-Signalisierung";
            this.checkBoxAlarmSound.UseVisualStyleBackColor = true;
            // 
            // checkBoxTouch
            // 
            this.checkBoxTouch.AutoSize = true;
            this.checkBoxTouch.Location = new System.Drawing.Point(85, 160);
            this.checkBoxTouch.Name = "checkBoxTouch";
            this.checkBoxTouch.Size = new System.Drawing.Size(70, 21);
            this.checkBoxTouch.TabIndex = 6;
            this.checkBoxTouch.Text = "Touch";
            this.checkBoxTouch.UseVisualStyleBackColor = true;
            // 
            // ipTextBox1
            // 
            this.ipTextBox1.Location = new System.Drawing.Point(84, 54);
            this.ipTextBox1.Name = "ipTextBox1";
            this.ipTextBox1.Size = new System.Drawing.Size(160, 22);
            this.ipTextBox1.TabIndex = 7;
            this.ipTextBox1.ToolTipText = "";
            // 
            // checkBoxExplorerTargetCurve
            // 
            this.checkBoxExplorerTargetCurve.AutoSize = true;
            this.checkBoxExplorerTargetCurve.Location = new System.Drawing.Point(85, 220);
            this.checkBoxExplorerTargetCurve.Name = "checkBoxExplorerTargetCurve";
            this.checkBoxExplorerTargetCurve.Size = new System.Drawing.Size(158, 21);
            this.checkBoxExplorerTargetCurve.TabIndex = 9;
            this.checkBoxExplorerTargetCurve.Text = "Explorer Ziel Verlauf";
            this.checkBoxExplorerTargetCurve.UseVisualStyleBackColor = true;
            // 
            // checkBoxEventTargetCurve
            // 
            this.checkBoxEventTargetCurve.AutoSize = true;
            this.checkBoxEventTargetCurve.Location = new System.Drawing.Point(85, 190);
            this.checkBoxEventTargetCurve.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxEventTargetCurve.Name = "checkBoxEventTargetCurve";
            this.checkBoxEventTargetCurve.Size = new System.Drawing.Size(212, 21);
            this.checkBoxEventTargetCurve.TabIndex = 8;
            this.checkBoxEventTargetCurve.Text = "Meldung/Historie Ziel Verlauf";
            this.checkBoxEventTargetCurve.UseVisualStyleBackColor = true;
            // 
            // buttonConnectionTest
            // 
            this.buttonConnectionTest.Location = new System.Drawing.Point(250, 50);
            this.buttonConnectionTest.Name = "buttonConnectionTest";
            this.buttonConnectionTest.Size = new System.Drawing.Size(125, 28);
            this.buttonConnectionTest.TabIndex = 10;
            this.buttonConnectionTest.Text = "Verbindungstest";
            this.buttonConnectionTest.UseVisualStyleBackColor = true;
            this.buttonConnectionTest.Click += new System.EventHandler(this.buttonConnectionTest_Click);
            // 
            // PropertiesDialog
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(389, 295);
            this.Controls.Add(this.buttonConnectionTest);
            this.Controls.Add(this.checkBoxExplorerTargetCurve);
            this.Controls.Add(this.checkBoxEventTargetCurve);
            this.Controls.Add(this.ipTextBox1);
            this.Controls.Add(this.checkBoxTouch);
            this.Controls.Add(this.checkBoxAlarmSound);
            this.Controls.Add(this.checkBoxAutostart);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.label1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "PropertiesDialog";
            this.ShowInTaskbar = false;
            this.Text = "Optionen";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public PropertiesDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Also runs on Enter, because buttonOk is the AcceptButton.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (ipTextBox1.IsValid())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // DialogResult is left untouched here, so the form stays open and the user can
                // correct the address.
                MessageBox.Show(this, "Ungültige IP Adresse", "Ungültige IP Adresse", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        public void setIpAddress(String ipAddress)
        {
            ipTextBox1.Text = ipAddress;
        }

        public String getIpAddress()
        {
            return ipTextBox1.Text;
        }

        public void setAutoStart(bool autoStart)
        {
            checkBoxAutostart.Checked = autoStart;
        }

        public bool getAutoStart()
        {
            return checkBoxAutostart.Checked;
        }

        public void setAlarmSound(bool alarmSound)
        {
            checkBoxAlarmSound.Checked = alarmSound;
        }

        public bool getAlarmSound()
        {
            return checkBoxAlarmSound.Checked;
        }

        public void setTouch(bool touch)
        {
            checkBoxTouch.Checked = touch;
        }

        public bool getTouch()
        {
            return checkBoxTouch.Checked;
        }

        /// <summary>
        /// Only visibility changes: hidden checkboxes keep their Checked state, and their getters
        /// still return it.
        /// </summary>
        public void setShowCurve(bool showCurve)
        {
            checkBoxExplorerTargetCurve.Visible = showCurve;
            checkBoxEventTargetCurve.Visible = showCurve;
        }

        public void setExplorerTargetCurve(bool explorerTargetCurve)
        {
            this.checkBoxExplorerTargetCurve.Checked = explorerTargetCurve;
        }

        public bool getExplorerTargetCurve()
        {
            return this.checkBoxExplorerTargetCurve.Checked;
        }

        public void setEventTargetCurve(bool eventTargetCurve)
        {
            this.checkBoxEventTargetCurve.Checked = eventTargetCurve;
        }

        public bool getEventTargetCurve()
        {
            return checkBoxEventTargetCurve.Checked;
        }

        private void buttonConnectionTest_Click(object sender, EventArgs e)
        {
            // This is the same validity check that OK uses, so no socket is opened for text the
            // control rejects.
            if (!this.ipTextBox1.IsValid())
            {
                MessageBox.Show(this, "Ungültige IP Adresse", "Verbindungstest", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ElteBex.CommunicationSocket commSocket = new ElteBex.CommunicationSocket(0xFF, this.ipTextBox1.Text, ElteBex.CommunicationSocket.MUX_SERVER_PORT, 200);
            ElteBex.ComErrCodes errCode = commSocket.Open();
            // The socket is closed even when Open fails, before returning.
            if (errCode != ElteBex.ComErrCodes.ComOk)
            {
                MessageBox.Show(this, "Kann Verbindung zu " + this.ipTextBox1.Text + " nicht herstellen", "Verbindungstest", MessageBoxButtons.OK, MessageBoxIcon.Error);
                commSocket.Close();
                return;
            }

            // The loop below ends only on an InitValuesCmd or on a non-OK read result, so this
            // timeout bounds how long a silent server can hold the dialog.
            commSocket.setReceiveTimeout(3000);

            String text = "";
            ElteBex.CanMsg msg = new ElteBex.CanMsg();
            while (true)
            {
                errCode = commSocket.Read(out msg);
                // Any read error abandons the whole test, including the SQL check.
                if (errCode != ElteBex.ComErrCodes.ComOk)
                {
                    MessageBox.Show(this, "Verbindungsproblem mit " + this.ipTextBox1.Text + " !!", "Verbindungstest", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    commSocket.Close();
                    return;
                }

                // Messages that are not class messages, and class messages that build other
                // objects, are skipped and reading continues.
                if (msg.comType == ElteBex.ComType.ComClassMsg)
                {
                    ElteBex.CanClassMsg classMsg = (ElteBex.CanClassMsg)msg;
                    Object obj = null;
                    classMsg.buildObjectFromClassMsg(out obj);
                    if (obj is ElteBex.CanClassMsg.InitValuesCmd)
                    {
                        break;
                    }
                }
            }
            // After the break, msg still holds the message that produced the InitValuesCmd, so
            // rebuilding it here yields that same command.
            Object initObj;
            ((ElteBex.CanClassMsg)msg).buildObjectFromClassMsg(out initObj);
            ElteBex.CanClassMsg.InitValuesCmd initValuesCmd = (ElteBex.CanClassMsg.InitValuesCmd)initObj;
            // When ShowCurve is false, text stays empty and the success box reports only the
            // socket connection.
            if (initValuesCmd.ShowCurve)
            {
                String error = "";
                System.Data.SqlClient.SqlConnection connection = ELBENO.SQLAccess.openConnection(initValuesCmd.ConnectionString, out error);
                if (connection != null)
                {
                    text = "Verbindung zur SQL Datenbank: Ok\n";
                }
                else
                {
                    text = "Verbindung zur SQL Datenbank: Fehler !!!\n";

                }
                // This close is called whether or not the connection opened, so it also receives
                // null after a failure.
                ELBENO.SQLAccess.closeConnection(connection);
            }
            MessageBox.Show(this, "Verbindung zu " + this.ipTextBox1.Text + " : Ok\n" + text, "Verbindungstest", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The socket stays open until the user dismisses the success box.
            commSocket.Close();
        }
    }
}
