/*
 * Lets the user edit one entry of a connection list: its IP address, its connection type, and two
 * flags that are shown for only one type. The caller passes the options, the license and the
 * entry's index to initDialog before showing the form. After an OK result, it reads the edited
 * values back through the four getters. The OK handler checks the typed address against the other
 * entries before it closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ElteBex;

namespace QuabeNex
{
    public class IPDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private iptb.IPTextBox ipTextBox1;
        private Label labelIpAddress;
        private Button buttonOk;
        private Button buttonCancel;
        private ComboBox comboBoxConnectionType;
        private Label labelIpChangeDescription;

        private ElteBex.MuxServerCmd.Options options = null;
        private ElteBex.MuxServerCmd.License license = null;
        /// <summary>
        /// Index of the entry being edited; isIpUnique skips it so that an unchanged address does
        /// not count as a duplicate.
        /// </summary>
        private int idx;
        private Label labelAdapterType;
        private CheckBox checkBoxTermination;
        private CheckBox checkBoxHighSpeed;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ipTextBox1 = new iptb.IPTextBox();
            this.labelIpAddress = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxConnectionType = new System.Windows.Forms.ComboBox();
            this.labelIpChangeDescription = new System.Windows.Forms.Label();
            this.labelAdapterType = new System.Windows.Forms.Label();
            this.checkBoxTermination = new System.Windows.Forms.CheckBox();
            this.checkBoxHighSpeed = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // ipTextBox1
            // 
            this.ipTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ipTextBox1.Location = new System.Drawing.Point(126, 110);
            this.ipTextBox1.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox1.Name = "ipTextBox1";
            this.ipTextBox1.Size = new System.Drawing.Size(160, 22);
            this.ipTextBox1.TabIndex = 0;
            this.ipTextBox1.ToolTipText = "";
            // 
            // labelIpAddress
            // 
            this.labelIpAddress.AutoSize = true;
            this.labelIpAddress.Location = new System.Drawing.Point(16, 110);
            this.labelIpAddress.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelIpAddress.Name = "labelIpAddress";
            this.labelIpAddress.Size = new System.Drawing.Size(76, 17);
            this.labelIpAddress.TabIndex = 1;
            this.labelIpAddress.Text = "IP Adresse";
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(43, 244);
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
            this.buttonCancel.Location = new System.Drawing.Point(168, 244);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(100, 28);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // comboBoxConnectionType
            // 
            this.comboBoxConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxConnectionType.FormattingEnabled = true;
            this.comboBoxConnectionType.Location = new System.Drawing.Point(126, 152);
            this.comboBoxConnectionType.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxConnectionType.Name = "comboBoxConnectionType";
            this.comboBoxConnectionType.Size = new System.Drawing.Size(160, 24);
            this.comboBoxConnectionType.TabIndex = 4;
            this.comboBoxConnectionType.SelectedIndexChanged += new System.EventHandler(this.comboBoxConnectionType_SelectedIndexChanged);
            // 
            // labelIpChangeDescription
            // 
            this.labelIpChangeDescription.Location = new System.Drawing.Point(16, 11);
            this.labelIpChangeDescription.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelIpChangeDescription.Name = "labelIpChangeDescription";
            this.labelIpChangeDescription.Size = new System.Drawing.Size(305, 84);
            this.labelIpChangeDescription.TabIndex = 5;
            this.labelIpChangeDescription.Text = "Wenn sich durch das Ändern der Adapter-\r\nIP-Adresse die Konfiguration ändert muss \r\nmit \"Scanne Netz\" ein Netwerk-Scan \r\ndurchgeführt werden !";
            // 
            // labelAdapterType
            // 
            this.labelAdapterType.AutoSize = true;
            this.labelAdapterType.Location = new System.Drawing.Point(16, 155);
            this.labelAdapterType.Name = "labelAdapterType";
            this.labelAdapterType.Size = new System.Drawing.Size(87, 17);
            this.labelAdapterType.TabIndex = 6;
            this.labelAdapterType.Text = "Adapter-Typ";
            // 
            // checkBoxTermination
            // 
            this.checkBoxTermination.AutoSize = true;
            this.checkBoxTermination.Location = new System.Drawing.Point(126, 187);
            this.checkBoxTermination.Name = "checkBoxTermination";
            this.checkBoxTermination.Size = new System.Drawing.Size(114, 21);
            this.checkBoxTermination.TabIndex = 7;
            this.checkBoxTermination.Text = "Terminierung";
            this.checkBoxTermination.UseVisualStyleBackColor = true;
            this.checkBoxTermination.Visible = false;
            // 
            // checkBoxHighSpeed
            // 
            this.checkBoxHighSpeed.AutoSize = true;
            this.checkBoxHighSpeed.Location = new System.Drawing.Point(126, 214);
            this.checkBoxHighSpeed.Name = "checkBoxHighSpeed";
            this.checkBoxHighSpeed.Size = new System.Drawing.Size(98, 21);
            this.checkBoxHighSpeed.TabIndex = 8;
            this.checkBoxHighSpeed.Text = "Highspeed";
            this.checkBoxHighSpeed.UseVisualStyleBackColor = true;
            this.checkBoxHighSpeed.Visible = false;
            // 
            // IPDialog
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(328, 285);
            this.Controls.Add(this.checkBoxHighSpeed);
            this.Controls.Add(this.checkBoxTermination);
            this.Controls.Add(this.labelAdapterType);
            this.Controls.Add(this.labelIpChangeDescription);
            this.Controls.Add(this.comboBoxConnectionType);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.labelIpAddress);
            this.Controls.Add(this.ipTextBox1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "IPDialog";
            this.Text = "IP-Adresse";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public IPDialog()
        {
            InitializeComponent();
        }

        private bool isIpUnique(string ipStr)
        {
            if (IPHandling.IsValidIpString(ipStr) == false)
            {
                return false;
            }
            // Only the first min(connections.Length, maxAdapterInstances) entries are compared;
            // with 4 connections and a limit of 2, indices 0 and 1 are checked and the rest are
            // ignored.
            for (int i = 0; (i < options.connections.Length) && (i < license.maxAdapterInstances); i++)
            {
                if ((i != idx)&&
                    (IPHandling.equals(ipStr, options.connections[i].ip) == true))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An all-zero address is accepted without the validity or uniqueness checks; otherwise an
        /// invalid or already used address shows an error and leaves the dialog open.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (ipTextBox1.IsZero() == true)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            if (ipTextBox1.IsValid() == false)
            {
                MessageBox.Show(this,
                    "Ungültige IP Adresse", "Ungültige IP Adresse", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (isIpUnique(ipTextBox1.Text)==false)
            {
                MessageBox.Show(this,
                    "Bereits vorhandene IP Adresse", "Bereits vorhandene IP Adresse", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        public void initDialog(ElteBex.MuxServerCmd.Options options, ElteBex.MuxServerCmd.License license, int idx)
        {
            this.options = options;
            this.license = license;
            this.idx = idx;

            // With either object missing, the OK button is disabled, so the uniqueness check,
            // which dereferences both, cannot be reached through it.
            if ((options == null)||(license == null))
            {
                Console.Out.WriteLine("" + DateTime.Now + " missing options or license");
                buttonOk.Enabled = false;
                return;
            }
            this.ipTextBox1.Text = options.connections[idx].ip;

            // Without a license, every ConnectionType value is listed in enum order; with one,
            // only the entries for value 0 and for AnaGate are listed.
            if (license.licenseAvailable == false)
            {
                foreach (ConnectionType type in Enum.GetValues(typeof(ConnectionType)))
                {
                    this.comboBoxConnectionType.Items.Add(CommunicationUtil.getConnectionTypeString(type));
                }
            }
            else
            {
                this.comboBoxConnectionType.Items.Add(CommunicationUtil.getConnectionTypeString(0));
                this.comboBoxConnectionType.Items.Add(CommunicationUtil.getConnectionTypeString(ConnectionType.ConnectionAnaGate));
            }
            this.comboBoxConnectionType.DropDownStyle = ComboBoxStyle.DropDownList;
            // The list position is taken as the enum value here and in getConnectionType, so the
            // items must stand in the same order as the enum values they name. Setting the index
            // also raises SelectedIndexChanged, which shows or hides the two checkboxes.
            this.comboBoxConnectionType.SelectedIndex = (int)options.connections[idx].type;
            // The flags are loaded even when their checkboxes stay hidden, so the getters return
            // the stored values unchanged for other types.
            this.checkBoxTermination.Checked = options.connections[idx].termination;
            this.checkBoxHighSpeed.Checked = options.connections[idx].highSpeed;
        }

        public String getIpAddress()
        {
            return this.ipTextBox1.Text;
        }

        public ConnectionType getConnectionType()
        {
            // Casts the selected position back to the enum through byte; with nothing selected the
            // index is -1, which becomes 255.
            return (ConnectionType)(byte)this.comboBoxConnectionType.SelectedIndex;
        }

        public bool getTermination()
        {
            return this.checkBoxTermination.Checked;
        }

        public bool getHighSpeed()
        {
            return this.checkBoxHighSpeed.Checked;
        }

        private void comboBoxConnectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Compares the displayed text with the AnaGate string, so the checkboxes appear for
            // that type whatever its position in the list.
            if (this.comboBoxConnectionType.SelectedItem.Equals(
                CommunicationUtil.getConnectionTypeString(ConnectionType.ConnectionAnaGate)))
            {
                this.checkBoxHighSpeed.Visible = true;
                this.checkBoxTermination.Visible = true;
            }
            else
            {
                this.checkBoxHighSpeed.Visible = false;
                this.checkBoxTermination.Visible = false;
            }
        }
    }
}
