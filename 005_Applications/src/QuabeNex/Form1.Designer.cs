namespace QuabeNex
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.labelAdapter1 = new System.Windows.Forms.Label();
            this.labelAdapter2 = new System.Windows.Forms.Label();
            this.buttonChangeIp1 = new System.Windows.Forms.Button();
            this.buttonScan = new System.Windows.Forms.Button();
            this.buttonChangeIp2 = new System.Windows.Forms.Button();
            this.buttonChangeIp3 = new System.Windows.Forms.Button();
            this.labelAdapter3 = new System.Windows.Forms.Label();
            this.labelAdapter4 = new System.Windows.Forms.Label();
            this.labelAdapter5 = new System.Windows.Forms.Label();
            this.labelAdapter6 = new System.Windows.Forms.Label();
            this.labelAdapter7 = new System.Windows.Forms.Label();
            this.labelAdapter8 = new System.Windows.Forms.Label();
            this.buttonChangeIp4 = new System.Windows.Forms.Button();
            this.buttonChangeIp5 = new System.Windows.Forms.Button();
            this.buttonChangeIp6 = new System.Windows.Forms.Button();
            this.buttonChangeIp7 = new System.Windows.Forms.Button();
            this.buttonChangeIp8 = new System.Windows.Forms.Button();
            this.groupBoxAdapter = new System.Windows.Forms.GroupBox();
            this.comboBoxAdapterType8 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType7 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType6 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType5 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType4 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType3 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType2 = new System.Windows.Forms.ComboBox();
            this.comboBoxAdapterType1 = new System.Windows.Forms.ComboBox();
            this.ipTextBox4 = new iptb.IPTextBox();
            this.ipTextBox1 = new iptb.IPTextBox();
            this.ipTextBox2 = new iptb.IPTextBox();
            this.ipTextBox3 = new iptb.IPTextBox();
            this.ipTextBox5 = new iptb.IPTextBox();
            this.ipTextBox6 = new iptb.IPTextBox();
            this.ipTextBox7 = new iptb.IPTextBox();
            this.ipTextBox8 = new iptb.IPTextBox();
            this.buttonSaveHistory = new System.Windows.Forms.Button();
            this.textBoxConnection = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activeConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.passwordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.textBoxLicense = new System.Windows.Forms.TextBox();
            this.buttonConnectionCheck = new System.Windows.Forms.Button();
            this.buttonSaveLogs = new System.Windows.Forms.Button();
            this.historieSpeichernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logsSpeichernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxAdapter.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelAdapter1
            // 
            this.labelAdapter1.AutoSize = true;
            this.labelAdapter1.Location = new System.Drawing.Point(17, 23);
            this.labelAdapter1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter1.Name = "labelAdapter1";
            this.labelAdapter1.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter1.TabIndex = 1;
            this.labelAdapter1.Text = "Adapter 1";
            // 
            // labelAdapter2
            // 
            this.labelAdapter2.AutoSize = true;
            this.labelAdapter2.Location = new System.Drawing.Point(16, 59);
            this.labelAdapter2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter2.Name = "labelAdapter2";
            this.labelAdapter2.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter2.TabIndex = 2;
            this.labelAdapter2.Text = "Adapter 2";
            // 
            // buttonChangeIp1
            // 
            this.buttonChangeIp1.Location = new System.Drawing.Point(438, 20);
            this.buttonChangeIp1.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp1.Name = "buttonChangeIp1";
            this.buttonChangeIp1.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp1.TabIndex = 7;
            this.buttonChangeIp1.Text = "Ändern";
            this.buttonChangeIp1.UseVisualStyleBackColor = true;
            this.buttonChangeIp1.Click += new System.EventHandler(this.buttonChangeIp1_Click);
            // 
            // buttonScan
            // 
            this.buttonScan.Location = new System.Drawing.Point(451, 383);
            this.buttonScan.Margin = new System.Windows.Forms.Padding(4);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new System.Drawing.Size(113, 43);
            this.buttonScan.TabIndex = 13;
            this.buttonScan.Text = "Scanne Netz";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // buttonChangeIp2
            // 
            this.buttonChangeIp2.Location = new System.Drawing.Point(438, 53);
            this.buttonChangeIp2.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp2.Name = "buttonChangeIp2";
            this.buttonChangeIp2.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp2.TabIndex = 15;
            this.buttonChangeIp2.Text = "Ändern";
            this.buttonChangeIp2.UseVisualStyleBackColor = true;
            this.buttonChangeIp2.Click += new System.EventHandler(this.buttonChangeIp2_Click);
            // 
            // buttonChangeIp3
            // 
            this.buttonChangeIp3.Location = new System.Drawing.Point(438, 82);
            this.buttonChangeIp3.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp3.Name = "buttonChangeIp3";
            this.buttonChangeIp3.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp3.TabIndex = 16;
            this.buttonChangeIp3.Text = "Ändern";
            this.buttonChangeIp3.UseVisualStyleBackColor = true;
            this.buttonChangeIp3.Click += new System.EventHandler(this.buttonChangeIp3_Click);
            // 
            // labelAdapter3
            // 
            this.labelAdapter3.AutoSize = true;
            this.labelAdapter3.Location = new System.Drawing.Point(16, 89);
            this.labelAdapter3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter3.Name = "labelAdapter3";
            this.labelAdapter3.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter3.TabIndex = 23;
            this.labelAdapter3.Text = "Adapter 3";
            // 
            // labelAdapter4
            // 
            this.labelAdapter4.AutoSize = true;
            this.labelAdapter4.Location = new System.Drawing.Point(16, 118);
            this.labelAdapter4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter4.Name = "labelAdapter4";
            this.labelAdapter4.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter4.TabIndex = 24;
            this.labelAdapter4.Text = "Adapter 4";
            // 
            // labelAdapter5
            // 
            this.labelAdapter5.AutoSize = true;
            this.labelAdapter5.Location = new System.Drawing.Point(16, 148);
            this.labelAdapter5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter5.Name = "labelAdapter5";
            this.labelAdapter5.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter5.TabIndex = 25;
            this.labelAdapter5.Text = "Adapter 5";
            // 
            // labelAdapter6
            // 
            this.labelAdapter6.AutoSize = true;
            this.labelAdapter6.Location = new System.Drawing.Point(16, 177);
            this.labelAdapter6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter6.Name = "labelAdapter6";
            this.labelAdapter6.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter6.TabIndex = 26;
            this.labelAdapter6.Text = "Adapter 6";
            // 
            // labelAdapter7
            // 
            this.labelAdapter7.AutoSize = true;
            this.labelAdapter7.Location = new System.Drawing.Point(16, 207);
            this.labelAdapter7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter7.Name = "labelAdapter7";
            this.labelAdapter7.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter7.TabIndex = 27;
            this.labelAdapter7.Text = "Adapter 7";
            // 
            // labelAdapter8
            // 
            this.labelAdapter8.AutoSize = true;
            this.labelAdapter8.Location = new System.Drawing.Point(16, 236);
            this.labelAdapter8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdapter8.Name = "labelAdapter8";
            this.labelAdapter8.Size = new System.Drawing.Size(70, 17);
            this.labelAdapter8.TabIndex = 28;
            this.labelAdapter8.Text = "Adapter 8";
            // 
            // buttonChangeIp4
            // 
            this.buttonChangeIp4.Location = new System.Drawing.Point(438, 112);
            this.buttonChangeIp4.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp4.Name = "buttonChangeIp4";
            this.buttonChangeIp4.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp4.TabIndex = 29;
            this.buttonChangeIp4.Text = "Ändern";
            this.buttonChangeIp4.UseVisualStyleBackColor = true;
            this.buttonChangeIp4.Click += new System.EventHandler(this.buttonChangeIp4_Click);
            // 
            // buttonChangeIp5
            // 
            this.buttonChangeIp5.Location = new System.Drawing.Point(438, 142);
            this.buttonChangeIp5.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp5.Name = "buttonChangeIp5";
            this.buttonChangeIp5.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp5.TabIndex = 30;
            this.buttonChangeIp5.Text = "Ändern";
            this.buttonChangeIp5.UseVisualStyleBackColor = true;
            this.buttonChangeIp5.Click += new System.EventHandler(this.buttonChangeIp5_Click);
            // 
            // buttonChangeIp6
            // 
            this.buttonChangeIp6.Location = new System.Drawing.Point(438, 171);
            this.buttonChangeIp6.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp6.Name = "buttonChangeIp6";
            this.buttonChangeIp6.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp6.TabIndex = 31;
            this.buttonChangeIp6.Text = "Ändern";
            this.buttonChangeIp6.UseVisualStyleBackColor = true;
            this.buttonChangeIp6.Click += new System.EventHandler(this.buttonChangeIp6_Click);
            // 
            // buttonChangeIp7
            // 
            this.buttonChangeIp7.Location = new System.Drawing.Point(438, 201);
            this.buttonChangeIp7.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp7.Name = "buttonChangeIp7";
            this.buttonChangeIp7.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp7.TabIndex = 32;
            this.buttonChangeIp7.Text = "Ändern";
            this.buttonChangeIp7.UseVisualStyleBackColor = true;
            this.buttonChangeIp7.Click += new System.EventHandler(this.buttonChangeIp7_Click);
            // 
            // buttonChangeIp8
            // 
            this.buttonChangeIp8.Location = new System.Drawing.Point(438, 230);
            this.buttonChangeIp8.Margin = new System.Windows.Forms.Padding(4);
            this.buttonChangeIp8.Name = "buttonChangeIp8";
            this.buttonChangeIp8.Size = new System.Drawing.Size(113, 28);
            this.buttonChangeIp8.TabIndex = 33;
            this.buttonChangeIp8.Text = "Ändern";
            this.buttonChangeIp8.UseVisualStyleBackColor = true;
            this.buttonChangeIp8.Click += new System.EventHandler(this.buttonChangeIp8_Click);
            // 
            // groupBoxAdapter
            // 
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType8);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType7);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType6);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType5);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType4);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType3);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType2);
            this.groupBoxAdapter.Controls.Add(this.comboBoxAdapterType1);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox4);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp8);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox1);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp7);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter1);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp6);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter2);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp5);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox2);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp4);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp1);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter8);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp2);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter7);
            this.groupBoxAdapter.Controls.Add(this.buttonChangeIp3);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter6);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox3);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter5);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox5);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter4);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox6);
            this.groupBoxAdapter.Controls.Add(this.labelAdapter3);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox7);
            this.groupBoxAdapter.Controls.Add(this.ipTextBox8);
            this.groupBoxAdapter.Location = new System.Drawing.Point(13, 94);
            this.groupBoxAdapter.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxAdapter.Name = "groupBoxAdapter";
            this.groupBoxAdapter.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxAdapter.Size = new System.Drawing.Size(559, 270);
            this.groupBoxAdapter.TabIndex = 34;
            this.groupBoxAdapter.TabStop = false;
            this.groupBoxAdapter.Text = "Adapter";
            // 
            // comboBoxAdapterType8
            // 
            this.comboBoxAdapterType8.FormattingEnabled = true;
            this.comboBoxAdapterType8.Location = new System.Drawing.Point(258, 230);
            this.comboBoxAdapterType8.Name = "comboBoxAdapterType8";
            this.comboBoxAdapterType8.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType8.TabIndex = 41;
            // 
            // comboBoxAdapterType7
            // 
            this.comboBoxAdapterType7.FormattingEnabled = true;
            this.comboBoxAdapterType7.Location = new System.Drawing.Point(258, 201);
            this.comboBoxAdapterType7.Name = "comboBoxAdapterType7";
            this.comboBoxAdapterType7.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType7.TabIndex = 40;
            // 
            // comboBoxAdapterType6
            // 
            this.comboBoxAdapterType6.FormattingEnabled = true;
            this.comboBoxAdapterType6.Location = new System.Drawing.Point(259, 171);
            this.comboBoxAdapterType6.Name = "comboBoxAdapterType6";
            this.comboBoxAdapterType6.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType6.TabIndex = 39;
            // 
            // comboBoxAdapterType5
            // 
            this.comboBoxAdapterType5.FormattingEnabled = true;
            this.comboBoxAdapterType5.Location = new System.Drawing.Point(258, 142);
            this.comboBoxAdapterType5.Name = "comboBoxAdapterType5";
            this.comboBoxAdapterType5.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType5.TabIndex = 38;
            // 
            // comboBoxAdapterType4
            // 
            this.comboBoxAdapterType4.FormattingEnabled = true;
            this.comboBoxAdapterType4.Location = new System.Drawing.Point(259, 112);
            this.comboBoxAdapterType4.Name = "comboBoxAdapterType4";
            this.comboBoxAdapterType4.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType4.TabIndex = 37;
            // 
            // comboBoxAdapterType3
            // 
            this.comboBoxAdapterType3.FormattingEnabled = true;
            this.comboBoxAdapterType3.Location = new System.Drawing.Point(259, 82);
            this.comboBoxAdapterType3.Name = "comboBoxAdapterType3";
            this.comboBoxAdapterType3.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType3.TabIndex = 36;
            // 
            // comboBoxAdapterType2
            // 
            this.comboBoxAdapterType2.FormattingEnabled = true;
            this.comboBoxAdapterType2.Location = new System.Drawing.Point(258, 53);
            this.comboBoxAdapterType2.Name = "comboBoxAdapterType2";
            this.comboBoxAdapterType2.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType2.TabIndex = 35;
            // 
            // comboBoxAdapterType1
            // 
            this.comboBoxAdapterType1.FormattingEnabled = true;
            this.comboBoxAdapterType1.Location = new System.Drawing.Point(258, 20);
            this.comboBoxAdapterType1.Name = "comboBoxAdapterType1";
            this.comboBoxAdapterType1.Size = new System.Drawing.Size(173, 24);
            this.comboBoxAdapterType1.TabIndex = 34;
            // 
            // ipTextBox4
            // 
            this.ipTextBox4.Location = new System.Drawing.Point(94, 112);
            this.ipTextBox4.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox4.Name = "ipTextBox4";
            this.ipTextBox4.Size = new System.Drawing.Size(158, 21);
            this.ipTextBox4.TabIndex = 18;
            this.ipTextBox4.ToolTipText = "";
            // 
            // ipTextBox1
            // 
            this.ipTextBox1.AutoScroll = true;
            this.ipTextBox1.AutoSize = true;
            this.ipTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ipTextBox1.Location = new System.Drawing.Point(94, 20);
            this.ipTextBox1.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox1.MaximumSize = new System.Drawing.Size(200, 200);
            this.ipTextBox1.Name = "ipTextBox1";
            this.ipTextBox1.Size = new System.Drawing.Size(163, 25);
            this.ipTextBox1.TabIndex = 0;
            this.ipTextBox1.ToolTipText = "";
            // 
            // ipTextBox2
            // 
            this.ipTextBox2.Location = new System.Drawing.Point(94, 53);
            this.ipTextBox2.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox2.Name = "ipTextBox2";
            this.ipTextBox2.Size = new System.Drawing.Size(158, 22);
            this.ipTextBox2.TabIndex = 3;
            this.ipTextBox2.ToolTipText = "";
            // 
            // ipTextBox3
            // 
            this.ipTextBox3.Location = new System.Drawing.Point(94, 82);
            this.ipTextBox3.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox3.Name = "ipTextBox3";
            this.ipTextBox3.Size = new System.Drawing.Size(158, 22);
            this.ipTextBox3.TabIndex = 17;
            this.ipTextBox3.ToolTipText = "";
            // 
            // ipTextBox5
            // 
            this.ipTextBox5.Location = new System.Drawing.Point(94, 142);
            this.ipTextBox5.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox5.Name = "ipTextBox5";
            this.ipTextBox5.Size = new System.Drawing.Size(158, 20);
            this.ipTextBox5.TabIndex = 19;
            this.ipTextBox5.ToolTipText = "";
            // 
            // ipTextBox6
            // 
            this.ipTextBox6.Location = new System.Drawing.Point(94, 171);
            this.ipTextBox6.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox6.Name = "ipTextBox6";
            this.ipTextBox6.Size = new System.Drawing.Size(158, 21);
            this.ipTextBox6.TabIndex = 20;
            this.ipTextBox6.ToolTipText = "";
            // 
            // ipTextBox7
            // 
            this.ipTextBox7.Location = new System.Drawing.Point(94, 201);
            this.ipTextBox7.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox7.Name = "ipTextBox7";
            this.ipTextBox7.Size = new System.Drawing.Size(158, 21);
            this.ipTextBox7.TabIndex = 21;
            this.ipTextBox7.ToolTipText = "";
            // 
            // ipTextBox8
            // 
            this.ipTextBox8.Location = new System.Drawing.Point(94, 230);
            this.ipTextBox8.Margin = new System.Windows.Forms.Padding(4);
            this.ipTextBox8.Name = "ipTextBox8";
            this.ipTextBox8.Size = new System.Drawing.Size(158, 22);
            this.ipTextBox8.TabIndex = 22;
            this.ipTextBox8.ToolTipText = "";
            // 
            // buttonSaveHistory
            // 
            this.buttonSaveHistory.Location = new System.Drawing.Point(451, 438);
            this.buttonSaveHistory.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSaveHistory.Name = "buttonSaveHistory";
            this.buttonSaveHistory.Size = new System.Drawing.Size(113, 43);
            this.buttonSaveHistory.TabIndex = 39;
            this.buttonSaveHistory.Text = "Historie speichern";
            this.buttonSaveHistory.UseVisualStyleBackColor = true;
            this.buttonSaveHistory.Click += new System.EventHandler(this.buttonSaveHistory_Click);
            // 
            // textBoxConnection
            // 
            this.textBoxConnection.Enabled = false;
            this.textBoxConnection.Location = new System.Drawing.Point(33, 55);
            this.textBoxConnection.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxConnection.Name = "textBoxConnection";
            this.textBoxConnection.ReadOnly = true;
            this.textBoxConnection.Size = new System.Drawing.Size(411, 22);
            this.textBoxConnection.TabIndex = 40;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFile,
            this.settingsToolStripMenuItem,
            this.toolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(585, 28);
            this.menuStrip1.TabIndex = 42;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuItemFile
            // 
            this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemExit,
            this.historieSpeichernToolStripMenuItem,
            this.logsSpeichernToolStripMenuItem});
            this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
            this.toolStripMenuItemFile.Size = new System.Drawing.Size(57, 24);
            this.toolStripMenuItemFile.Text = "Datei";
            // 
            // toolStripMenuItemExit
            // 
            this.toolStripMenuItemExit.Name = "toolStripMenuItemExit";
            this.toolStripMenuItemExit.Size = new System.Drawing.Size(136, 24);
            this.toolStripMenuItemExit.Text = "Beenden";
            this.toolStripMenuItemExit.Click += new System.EventHandler(this.toolStripMenuItemExit_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem,
            this.activeConfigurationToolStripMenuItem,
            this.passwordToolStripMenuItem,
            this.licenseToolStripMenuItem,
            this.updateLicenseToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(109, 24);
            this.settingsToolStripMenuItem.Text = "Einstellungen";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(225, 24);
            this.optionsToolStripMenuItem.Text = "Optionen ...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // activeConfigurationToolStripMenuItem
            // 
            this.activeConfigurationToolStripMenuItem.Name = "activeConfigurationToolStripMenuItem";
            this.activeConfigurationToolStripMenuItem.Size = new System.Drawing.Size(225, 24);
            this.activeConfigurationToolStripMenuItem.Text = "aktive Konfiguration ...";
            this.activeConfigurationToolStripMenuItem.Click += new System.EventHandler(this.activeconfigurationToolStripMenuItem_Click);
            // 
            // passwordToolStripMenuItem
            // 
            this.passwordToolStripMenuItem.Name = "passwordToolStripMenuItem";
            this.passwordToolStripMenuItem.Size = new System.Drawing.Size(225, 24);
            this.passwordToolStripMenuItem.Text = "Passwort ...";
            this.passwordToolStripMenuItem.Click += new System.EventHandler(this.passwordToolStripMenuItem_Click);
            // 
            // licenseToolStripMenuItem
            // 
            this.licenseToolStripMenuItem.Name = "licenseToolStripMenuItem";
            this.licenseToolStripMenuItem.Size = new System.Drawing.Size(225, 24);
            this.licenseToolStripMenuItem.Text = "Lizenz ...";
            this.licenseToolStripMenuItem.Click += new System.EventHandler(this.licenseToolStripMenuItem_Click);
            // 
            // updateLicenseToolStripMenuItem
            // 
            this.updateLicenseToolStripMenuItem.Name = "updateLicenseToolStripMenuItem";
            this.updateLicenseToolStripMenuItem.Size = new System.Drawing.Size(225, 24);
            this.updateLicenseToolStripMenuItem.Text = "Lizenz einspielen ...";
            this.updateLicenseToolStripMenuItem.Click += new System.EventHandler(this.updateLicenseToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemVersion});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(28, 24);
            this.toolStripMenuItem1.Text = "?";
            // 
            // toolStripMenuItemVersion
            // 
            this.toolStripMenuItemVersion.Name = "toolStripMenuItemVersion";
            this.toolStripMenuItemVersion.Size = new System.Drawing.Size(117, 24);
            this.toolStripMenuItemVersion.Text = "Info ...";
            this.toolStripMenuItemVersion.Click += new System.EventHandler(this.toolStripMenuItemVersion_Click);
            // 
            // textBoxLicense
            // 
            this.textBoxLicense.Enabled = false;
            this.textBoxLicense.Location = new System.Drawing.Point(33, 31);
            this.textBoxLicense.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxLicense.Name = "textBoxLicense";
            this.textBoxLicense.ReadOnly = true;
            this.textBoxLicense.Size = new System.Drawing.Size(411, 22);
            this.textBoxLicense.TabIndex = 43;
            this.textBoxLicense.Text = "license";
            this.textBoxLicense.Visible = false;
            // 
            // buttonConnectionCheck
            // 
            this.buttonConnectionCheck.Location = new System.Drawing.Point(26, 383);
            this.buttonConnectionCheck.Name = "buttonConnectionCheck";
            this.buttonConnectionCheck.Size = new System.Drawing.Size(122, 43);
            this.buttonConnectionCheck.TabIndex = 44;
            this.buttonConnectionCheck.Text = "Verbindungstest";
            this.buttonConnectionCheck.UseVisualStyleBackColor = true;
            this.buttonConnectionCheck.Click += new System.EventHandler(this.buttonConnectionCheck_Click);
            // 
            // buttonSaveLogs
            // 
            this.buttonSaveLogs.Location = new System.Drawing.Point(26, 438);
            this.buttonSaveLogs.Name = "buttonSaveLogs";
            this.buttonSaveLogs.Size = new System.Drawing.Size(122, 43);
            this.buttonSaveLogs.TabIndex = 45;
            this.buttonSaveLogs.Text = "Logs speichern";
            this.buttonSaveLogs.UseVisualStyleBackColor = true;
            this.buttonSaveLogs.Click += new System.EventHandler(this.buttonSaveLogs_Click);
            // 
            // historieSpeichernToolStripMenuItem
            // 
            this.historieSpeichernToolStripMenuItem.Name = "historieSpeichernToolStripMenuItem";
            this.historieSpeichernToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.historieSpeichernToolStripMenuItem.Text = "Historie speichern ...";
            this.historieSpeichernToolStripMenuItem.Click += new System.EventHandler(this.historieSpeichernToolStripMenuItem_Click);
            // 
            // logsSpeichernToolStripMenuItem
            // 
            this.logsSpeichernToolStripMenuItem.Name = "logsSpeichernToolStripMenuItem";
            this.logsSpeichernToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.logsSpeichernToolStripMenuItem.Text = "Logs speichern ...";
            this.logsSpeichernToolStripMenuItem.Click += new System.EventHandler(this.logsSpeichernToolStripMenuItem_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(585, 496);
            this.Controls.Add(this.buttonSaveLogs);
            this.Controls.Add(this.buttonConnectionCheck);
            this.Controls.Add(this.textBoxLicense);
            this.Controls.Add(this.textBoxConnection);
            this.Controls.Add(this.buttonSaveHistory);
            this.Controls.Add(this.groupBoxAdapter);
            this.Controls.Add(this.buttonScan);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form1";
            this.Text = "SECURUS 90-MMO-09 Dienst Konsole";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBoxAdapter.ResumeLayout(false);
            this.groupBoxAdapter.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private iptb.IPTextBox ipTextBox1;
        private System.Windows.Forms.Label labelAdapter1;
        private System.Windows.Forms.Label labelAdapter2;
        private iptb.IPTextBox ipTextBox2;
        private System.Windows.Forms.Button buttonChangeIp1;
        private System.Windows.Forms.Button buttonScan;
        private System.Windows.Forms.Button buttonChangeIp2;
        private System.Windows.Forms.Button buttonChangeIp3;
        private iptb.IPTextBox ipTextBox3;
        private iptb.IPTextBox ipTextBox4;
        private iptb.IPTextBox ipTextBox5;
        private iptb.IPTextBox ipTextBox6;
        private iptb.IPTextBox ipTextBox7;
        private iptb.IPTextBox ipTextBox8;
        private System.Windows.Forms.Label labelAdapter3;
        private System.Windows.Forms.Label labelAdapter4;
        private System.Windows.Forms.Label labelAdapter5;
        private System.Windows.Forms.Label labelAdapter6;
        private System.Windows.Forms.Label labelAdapter7;
        private System.Windows.Forms.Label labelAdapter8;
        private System.Windows.Forms.Button buttonChangeIp4;
        private System.Windows.Forms.Button buttonChangeIp5;
        private System.Windows.Forms.Button buttonChangeIp6;
        private System.Windows.Forms.Button buttonChangeIp7;
        private System.Windows.Forms.Button buttonChangeIp8;
        private System.Windows.Forms.GroupBox groupBoxAdapter;
        private System.Windows.Forms.Button buttonSaveHistory;
        private System.Windows.Forms.TextBox textBoxConnection;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFile;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExit;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemVersion;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activeConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem passwordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem licenseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateLicenseToolStripMenuItem;
        private System.Windows.Forms.TextBox textBoxLicense;
        private System.Windows.Forms.ComboBox comboBoxAdapterType8;
        private System.Windows.Forms.ComboBox comboBoxAdapterType7;
        private System.Windows.Forms.ComboBox comboBoxAdapterType6;
        private System.Windows.Forms.ComboBox comboBoxAdapterType5;
        private System.Windows.Forms.ComboBox comboBoxAdapterType4;
        private System.Windows.Forms.ComboBox comboBoxAdapterType3;
        private System.Windows.Forms.ComboBox comboBoxAdapterType2;
        private System.Windows.Forms.ComboBox comboBoxAdapterType1;
        private System.Windows.Forms.Button buttonConnectionCheck;
        private System.Windows.Forms.Button buttonSaveLogs;
        private System.Windows.Forms.ToolStripMenuItem historieSpeichernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logsSpeichernToolStripMenuItem;
    }
}
