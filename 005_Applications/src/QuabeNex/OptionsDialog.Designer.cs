namespace QuabeNex
{
    partial class OptionsDialog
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
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxPlanPath = new System.Windows.Forms.ComboBox();
            this.textBoxPlanPath = new System.Windows.Forms.TextBox();
            this.buttonPlan = new System.Windows.Forms.Button();
            this.groupBoxPlan = new System.Windows.Forms.GroupBox();
            this.checkBoxValuesPlan = new System.Windows.Forms.CheckBox();
            this.checkBoxArrangeOverview = new System.Windows.Forms.CheckBox();
            this.groupBoxCurveData = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxDBTimeout = new System.Windows.Forms.ComboBox();
            this.buttonClearDB = new System.Windows.Forms.Button();
            this.buttonCheckConnection = new System.Windows.Forms.Button();
            this.textBoxConnectionString = new System.Windows.Forms.TextBox();
            this.labelConnectionString = new System.Windows.Forms.Label();
            this.labelStoreDays = new System.Windows.Forms.Label();
            this.comboBoxStoreDays = new System.Windows.Forms.ComboBox();
            this.groupBoxInstallPath = new System.Windows.Forms.GroupBox();
            this.textBoxInstallationPath = new System.Windows.Forms.TextBox();
            this.checkBoxTimeMaster = new System.Windows.Forms.CheckBox();
            this.groupBoxCommunicationTimeout = new System.Windows.Forms.GroupBox();
            this.checkBoxSuppressAWGRegister = new System.Windows.Forms.CheckBox();
            this.labelTimeUnit = new System.Windows.Forms.Label();
            this.comboBoxCommunicationTimeout = new System.Windows.Forms.ComboBox();
            this.groupBoxMailServer = new System.Windows.Forms.GroupBox();
            this.checkBoxSendAttachments = new System.Windows.Forms.CheckBox();
            this.checkBoxMailActive = new System.Windows.Forms.CheckBox();
            this.checkBoxSSLMail = new System.Windows.Forms.CheckBox();
            this.textBoxServerPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxServerUserName = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textBoxSmtpServer = new System.Windows.Forms.TextBox();
            this.labelSmtpServer = new System.Windows.Forms.Label();
            this.labelOwnEmail = new System.Windows.Forms.Label();
            this.textBoxOwnMail = new System.Windows.Forms.TextBox();
            this.buttonTestMail = new System.Windows.Forms.Button();
            this.labelEmailReceiver = new System.Windows.Forms.Label();
            this.textBoxReceiverMail = new System.Windows.Forms.TextBox();
            this.groupBoxMailReceiver = new System.Windows.Forms.GroupBox();
            this.groupBoxMail = new System.Windows.Forms.GroupBox();
            this.groupBoxGeneral = new System.Windows.Forms.GroupBox();
            this.checkBoxLogCanActive = new System.Windows.Forms.CheckBox();
            this.labelScanMethod = new System.Windows.Forms.Label();
            this.comboBoxScanMethod = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxDBDelTimeout = new System.Windows.Forms.ComboBox();
            this.groupBoxPlan.SuspendLayout();
            this.groupBoxCurveData.SuspendLayout();
            this.groupBoxInstallPath.SuspendLayout();
            this.groupBoxCommunicationTimeout.SuspendLayout();
            this.groupBoxMailServer.SuspendLayout();
            this.groupBoxMailReceiver.SuspendLayout();
            this.groupBoxMail.SuspendLayout();
            this.groupBoxGeneral.SuspendLayout();
            this.SuspendLayout();
            //
            // buttonOk
            //
            this.buttonOk.Location = new System.Drawing.Point(171, 660);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(262, 660);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            //
            // comboBoxPlanPath
            //
            this.comboBoxPlanPath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPlanPath.FormattingEnabled = true;
            this.comboBoxPlanPath.Items.AddRange(new object[] {
            "Lokal (Installationspfad)",
            "Vorgegeben (z.B. Serverpfad)"});
            this.comboBoxPlanPath.Location = new System.Drawing.Point(6, 17);
            this.comboBoxPlanPath.Name = "comboBoxPlanPath";
            this.comboBoxPlanPath.Size = new System.Drawing.Size(230, 21);
            this.comboBoxPlanPath.TabIndex = 3;
            this.comboBoxPlanPath.SelectedIndexChanged += new System.EventHandler(this.comboBoxPlanPath_SelectedIndexChanged);
            //
            // textBoxPlanPath
            //
            this.textBoxPlanPath.Location = new System.Drawing.Point(6, 45);
            this.textBoxPlanPath.Name = "textBoxPlanPath";
            this.textBoxPlanPath.Size = new System.Drawing.Size(381, 20);
            this.textBoxPlanPath.TabIndex = 5;
            //
            // buttonPlan
            //
            this.buttonPlan.Location = new System.Drawing.Point(393, 43);
            this.buttonPlan.Name = "buttonPlan";
            this.buttonPlan.Size = new System.Drawing.Size(91, 23);
            this.buttonPlan.TabIndex = 6;
            this.buttonPlan.Text = "Durchsuchen...";
            this.buttonPlan.UseVisualStyleBackColor = true;
            this.buttonPlan.Click += new System.EventHandler(this.buttonPlan_Click);
            //
            // groupBoxPlan
            //
            this.groupBoxPlan.Controls.Add(this.checkBoxValuesPlan);
            this.groupBoxPlan.Controls.Add(this.checkBoxArrangeOverview);
            this.groupBoxPlan.Controls.Add(this.comboBoxPlanPath);
            this.groupBoxPlan.Controls.Add(this.buttonPlan);
            this.groupBoxPlan.Controls.Add(this.textBoxPlanPath);
            this.groupBoxPlan.Location = new System.Drawing.Point(12, 130);
            this.groupBoxPlan.Name = "groupBoxPlan";
            this.groupBoxPlan.Size = new System.Drawing.Size(490, 110);
            this.groupBoxPlan.TabIndex = 7;
            this.groupBoxPlan.TabStop = false;
            this.groupBoxPlan.Text = "Pfad Lageplan";
            //
            // checkBoxValuesPlan
            //
            this.checkBoxValuesPlan.AutoSize = true;
            this.checkBoxValuesPlan.Location = new System.Drawing.Point(281, 90);
            this.checkBoxValuesPlan.Name = "checkBoxValuesPlan";
            this.checkBoxValuesPlan.Size = new System.Drawing.Size(118, 17);
            this.checkBoxValuesPlan.TabIndex = 8;
            this.checkBoxValuesPlan.Text = "Werte mit Lageplan";
            this.checkBoxValuesPlan.UseVisualStyleBackColor = true;
            //
            // checkBoxArrangeOverview
            //
            this.checkBoxArrangeOverview.AutoSize = true;
            this.checkBoxArrangeOverview.Location = new System.Drawing.Point(281, 67);
            this.checkBoxArrangeOverview.Name = "checkBoxArrangeOverview";
            this.checkBoxArrangeOverview.Size = new System.Drawing.Size(120, 17);
            this.checkBoxArrangeOverview.TabIndex = 7;
            this.checkBoxArrangeOverview.Text = "Übersicht einrichten";
            this.checkBoxArrangeOverview.UseVisualStyleBackColor = true;
            //
            // groupBoxCurveData
            //
            this.groupBoxCurveData.Controls.Add(this.label2);
            this.groupBoxCurveData.Controls.Add(this.comboBoxDBDelTimeout);
            this.groupBoxCurveData.Controls.Add(this.label1);
            this.groupBoxCurveData.Controls.Add(this.comboBoxDBTimeout);
            this.groupBoxCurveData.Controls.Add(this.buttonClearDB);
            this.groupBoxCurveData.Controls.Add(this.buttonCheckConnection);
            this.groupBoxCurveData.Controls.Add(this.textBoxConnectionString);
            this.groupBoxCurveData.Controls.Add(this.labelConnectionString);
            this.groupBoxCurveData.Controls.Add(this.labelStoreDays);
            this.groupBoxCurveData.Controls.Add(this.comboBoxStoreDays);
            this.groupBoxCurveData.Location = new System.Drawing.Point(12, 575);
            this.groupBoxCurveData.Name = "groupBoxCurveData";
            this.groupBoxCurveData.Size = new System.Drawing.Size(490, 79);
            this.groupBoxCurveData.TabIndex = 8;
            this.groupBoxCurveData.TabStop = false;
            this.groupBoxCurveData.Text = "Kurvendaten/Datenbank";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "DB Timeout [s]";
            //
            // comboBoxDBTimeout
            //
            this.comboBoxDBTimeout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDBTimeout.FormattingEnabled = true;
            this.comboBoxDBTimeout.Location = new System.Drawing.Point(85, 27);
            this.comboBoxDBTimeout.Name = "comboBoxDBTimeout";
            this.comboBoxDBTimeout.Size = new System.Drawing.Size(61, 21);
            this.comboBoxDBTimeout.TabIndex = 17;
            //
            // buttonClearDB
            //
            this.buttonClearDB.Location = new System.Drawing.Point(149, 48);
            this.buttonClearDB.Name = "buttonClearDB";
            this.buttonClearDB.Size = new System.Drawing.Size(96, 23);
            this.buttonClearDB.TabIndex = 16;
            this.buttonClearDB.Text = "DB Leeren";
            this.buttonClearDB.UseVisualStyleBackColor = true;
            this.buttonClearDB.Click += new System.EventHandler(this.buttonClearDB_Click);
            //
            // buttonCheckConnection
            //
            this.buttonCheckConnection.Location = new System.Drawing.Point(149, 25);
            this.buttonCheckConnection.Name = "buttonCheckConnection";
            this.buttonCheckConnection.Size = new System.Drawing.Size(96, 23);
            this.buttonCheckConnection.TabIndex = 9;
            this.buttonCheckConnection.Text = "Verbindungstest";
            this.buttonCheckConnection.UseVisualStyleBackColor = true;
            this.buttonCheckConnection.Click += new System.EventHandler(this.buttonCheckConnection_Click);
            //
            // textBoxConnectionString
            //
            this.textBoxConnectionString.Location = new System.Drawing.Point(248, 27);
            this.textBoxConnectionString.Name = "textBoxConnectionString";
            this.textBoxConnectionString.Size = new System.Drawing.Size(230, 20);
            this.textBoxConnectionString.TabIndex = 7;
            //
            // labelConnectionString
            //
            this.labelConnectionString.AutoSize = true;
            this.labelConnectionString.Location = new System.Drawing.Point(248, 11);
            this.labelConnectionString.Name = "labelConnectionString";
            this.labelConnectionString.Size = new System.Drawing.Size(147, 13);
            this.labelConnectionString.TabIndex = 6;
            this.labelConnectionString.Text = "Connection String Datenbank";
            //
            // labelStoreDays
            //
            this.labelStoreDays.AutoSize = true;
            this.labelStoreDays.Location = new System.Drawing.Point(4, 53);
            this.labelStoreDays.Name = "labelStoreDays";
            this.labelStoreDays.Size = new System.Drawing.Size(70, 13);
            this.labelStoreDays.TabIndex = 3;
            this.labelStoreDays.Text = "Speichertage";
            //
            // comboBoxStoreDays
            //
            this.comboBoxStoreDays.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStoreDays.FormattingEnabled = true;
            this.comboBoxStoreDays.Location = new System.Drawing.Point(85, 50);
            this.comboBoxStoreDays.Name = "comboBoxStoreDays";
            this.comboBoxStoreDays.Size = new System.Drawing.Size(61, 21);
            this.comboBoxStoreDays.TabIndex = 2;
            //
            // groupBoxInstallPath
            //
            this.groupBoxInstallPath.Controls.Add(this.textBoxInstallationPath);
            this.groupBoxInstallPath.Location = new System.Drawing.Point(12, 12);
            this.groupBoxInstallPath.Name = "groupBoxInstallPath";
            this.groupBoxInstallPath.Size = new System.Drawing.Size(490, 52);
            this.groupBoxInstallPath.TabIndex = 9;
            this.groupBoxInstallPath.TabStop = false;
            this.groupBoxInstallPath.Text = "Installationsverzeichnis";
            //
            // textBoxInstallationPath
            //
            this.textBoxInstallationPath.Location = new System.Drawing.Point(6, 19);
            this.textBoxInstallationPath.Name = "textBoxInstallationPath";
            this.textBoxInstallationPath.ReadOnly = true;
            this.textBoxInstallationPath.Size = new System.Drawing.Size(478, 20);
            this.textBoxInstallationPath.TabIndex = 0;
            //
            // checkBoxTimeMaster
            //
            this.checkBoxTimeMaster.AutoSize = true;
            this.checkBoxTimeMaster.Location = new System.Drawing.Point(281, 16);
            this.checkBoxTimeMaster.Name = "checkBoxTimeMaster";
            this.checkBoxTimeMaster.Size = new System.Drawing.Size(79, 17);
            this.checkBoxTimeMaster.TabIndex = 6;
            this.checkBoxTimeMaster.Text = "Zeit Master";
            this.checkBoxTimeMaster.UseVisualStyleBackColor = true;
            //
            // groupBoxCommunicationTimeout
            //
            this.groupBoxCommunicationTimeout.Controls.Add(this.checkBoxSuppressAWGRegister);
            this.groupBoxCommunicationTimeout.Controls.Add(this.labelTimeUnit);
            this.groupBoxCommunicationTimeout.Controls.Add(this.checkBoxTimeMaster);
            this.groupBoxCommunicationTimeout.Controls.Add(this.comboBoxCommunicationTimeout);
            this.groupBoxCommunicationTimeout.Location = new System.Drawing.Point(12, 247);
            this.groupBoxCommunicationTimeout.Name = "groupBoxCommunicationTimeout";
            this.groupBoxCommunicationTimeout.Size = new System.Drawing.Size(490, 61);
            this.groupBoxCommunicationTimeout.TabIndex = 11;
            this.groupBoxCommunicationTimeout.TabStop = false;
            this.groupBoxCommunicationTimeout.Text = "ZENSANIA-Bus Timeout/Zeit Master/Registrierung";
            //
            // checkBoxSuppressAWGRegister
            //
            this.checkBoxSuppressAWGRegister.AutoSize = true;
            this.checkBoxSuppressAWGRegister.Location = new System.Drawing.Point(281, 37);
            this.checkBoxSuppressAWGRegister.Name = "checkBoxSuppressAWGRegister";
            this.checkBoxSuppressAWGRegister.Size = new System.Drawing.Size(150, 17);
            this.checkBoxSuppressAWGRegister.TabIndex = 8;
            this.checkBoxSuppressAWGRegister.Text = "Keine AWG Registrierung ";
            this.checkBoxSuppressAWGRegister.UseVisualStyleBackColor = true;
            this.checkBoxSuppressAWGRegister.Visible = false;
            //
            // labelTimeUnit
            //
            this.labelTimeUnit.AutoSize = true;
            this.labelTimeUnit.Location = new System.Drawing.Point(242, 22);
            this.labelTimeUnit.Name = "labelTimeUnit";
            this.labelTimeUnit.Size = new System.Drawing.Size(29, 13);
            this.labelTimeUnit.TabIndex = 7;
            this.labelTimeUnit.Text = "[min]";
            //
            // comboBoxCommunicationTimeout
            //
            this.comboBoxCommunicationTimeout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCommunicationTimeout.FormattingEnabled = true;
            this.comboBoxCommunicationTimeout.Location = new System.Drawing.Point(6, 19);
            this.comboBoxCommunicationTimeout.Name = "comboBoxCommunicationTimeout";
            this.comboBoxCommunicationTimeout.Size = new System.Drawing.Size(230, 21);
            this.comboBoxCommunicationTimeout.TabIndex = 0;
            //
            // groupBoxMailServer
            //
            this.groupBoxMailServer.Controls.Add(this.checkBoxSendAttachments);
            this.groupBoxMailServer.Controls.Add(this.checkBoxMailActive);
            this.groupBoxMailServer.Controls.Add(this.checkBoxSSLMail);
            this.groupBoxMailServer.Controls.Add(this.textBoxServerPassword);
            this.groupBoxMailServer.Controls.Add(this.labelPassword);
            this.groupBoxMailServer.Controls.Add(this.textBoxServerUserName);
            this.groupBoxMailServer.Controls.Add(this.labelUserName);
            this.groupBoxMailServer.Controls.Add(this.textBoxSmtpServer);
            this.groupBoxMailServer.Controls.Add(this.labelSmtpServer);
            this.groupBoxMailServer.Controls.Add(this.labelOwnEmail);
            this.groupBoxMailServer.Controls.Add(this.textBoxOwnMail);
            this.groupBoxMailServer.Location = new System.Drawing.Point(18, 331);
            this.groupBoxMailServer.Name = "groupBoxMailServer";
            this.groupBoxMailServer.Size = new System.Drawing.Size(478, 156);
            this.groupBoxMailServer.TabIndex = 12;
            this.groupBoxMailServer.TabStop = false;
            this.groupBoxMailServer.Text = "Mail-Server Konto (SMTP-Client)";
            //
            // checkBoxSendAttachments
            //
            this.checkBoxSendAttachments.AutoSize = true;
            this.checkBoxSendAttachments.Location = new System.Drawing.Point(242, 136);
            this.checkBoxSendAttachments.Name = "checkBoxSendAttachments";
            this.checkBoxSendAttachments.Size = new System.Drawing.Size(114, 17);
            this.checkBoxSendAttachments.TabIndex = 12;
            this.checkBoxSendAttachments.Text = "Anhang mitsenden";
            this.checkBoxSendAttachments.UseVisualStyleBackColor = true;
            //
            // checkBoxMailActive
            //
            this.checkBoxMailActive.AutoSize = true;
            this.checkBoxMailActive.Location = new System.Drawing.Point(7, 26);
            this.checkBoxMailActive.Name = "checkBoxMailActive";
            this.checkBoxMailActive.Size = new System.Drawing.Size(173, 17);
            this.checkBoxMailActive.TabIndex = 0;
            this.checkBoxMailActive.Text = "Bei Ereignissen Mail versenden";
            this.checkBoxMailActive.UseVisualStyleBackColor = true;
            this.checkBoxMailActive.CheckedChanged += new System.EventHandler(this.checkBoxMailActive_CheckedChanged);
            //
            // checkBoxSSLMail
            //
            this.checkBoxSSLMail.AutoSize = true;
            this.checkBoxSSLMail.Location = new System.Drawing.Point(6, 136);
            this.checkBoxSSLMail.Name = "checkBoxSSLMail";
            this.checkBoxSSLMail.Size = new System.Drawing.Size(159, 17);
            this.checkBoxSSLMail.TabIndex = 11;
            this.checkBoxSSLMail.Text = "SSL verschlüsselter Zugang";
            this.checkBoxSSLMail.UseVisualStyleBackColor = true;
            //
            // textBoxServerPassword
            //
            this.textBoxServerPassword.Location = new System.Drawing.Point(242, 110);
            this.textBoxServerPassword.Name = "textBoxServerPassword";
            this.textBoxServerPassword.Size = new System.Drawing.Size(229, 20);
            this.textBoxServerPassword.TabIndex = 7;
            this.textBoxServerPassword.UseSystemPasswordChar = true;
            //
            // labelPassword
            //
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(242, 93);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(50, 13);
            this.labelPassword.TabIndex = 6;
            this.labelPassword.Text = "Passwort";
            //
            // textBoxServerUserName
            //
            this.textBoxServerUserName.Location = new System.Drawing.Point(6, 110);
            this.textBoxServerUserName.Name = "textBoxServerUserName";
            this.textBoxServerUserName.Size = new System.Drawing.Size(230, 20);
            this.textBoxServerUserName.TabIndex = 5;
            //
            // labelUserName
            //
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(3, 93);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(75, 13);
            this.labelUserName.TabIndex = 4;
            this.labelUserName.Text = "Benutzername";
            //
            // textBoxSmtpServer
            //
            this.textBoxSmtpServer.Location = new System.Drawing.Point(242, 72);
            this.textBoxSmtpServer.Name = "textBoxSmtpServer";
            this.textBoxSmtpServer.Size = new System.Drawing.Size(229, 20);
            this.textBoxSmtpServer.TabIndex = 3;
            //
            // labelSmtpServer
            //
            this.labelSmtpServer.AutoSize = true;
            this.labelSmtpServer.Location = new System.Drawing.Point(242, 54);
            this.labelSmtpServer.Name = "labelSmtpServer";
            this.labelSmtpServer.Size = new System.Drawing.Size(71, 13);
            this.labelSmtpServer.TabIndex = 2;
            this.labelSmtpServer.Text = "SMTP-Server";
            //
            // labelOwnEmail
            //
            this.labelOwnEmail.AutoSize = true;
            this.labelOwnEmail.Location = new System.Drawing.Point(5, 54);
            this.labelOwnEmail.Name = "labelOwnEmail";
            this.labelOwnEmail.Size = new System.Drawing.Size(188, 13);
            this.labelOwnEmail.TabIndex = 1;
            this.labelOwnEmail.Text = "Eigene Email-Adresse (am Mail-Server)";
            //
            // textBoxOwnMail
            //
            this.textBoxOwnMail.Location = new System.Drawing.Point(6, 71);
            this.textBoxOwnMail.Name = "textBoxOwnMail";
            this.textBoxOwnMail.Size = new System.Drawing.Size(229, 20);
            this.textBoxOwnMail.TabIndex = 0;
            //
            // buttonTestMail
            //
            this.buttonTestMail.Location = new System.Drawing.Point(301, 31);
            this.buttonTestMail.Name = "buttonTestMail";
            this.buttonTestMail.Size = new System.Drawing.Size(101, 23);
            this.buttonTestMail.TabIndex = 8;
            this.buttonTestMail.Text = "Testmail senden";
            this.buttonTestMail.UseVisualStyleBackColor = true;
            this.buttonTestMail.Click += new System.EventHandler(this.buttonTestMail_Click);
            //
            // labelEmailReceiver
            //
            this.labelEmailReceiver.AutoSize = true;
            this.labelEmailReceiver.Location = new System.Drawing.Point(6, 18);
            this.labelEmailReceiver.Name = "labelEmailReceiver";
            this.labelEmailReceiver.Size = new System.Drawing.Size(127, 13);
            this.labelEmailReceiver.TabIndex = 10;
            this.labelEmailReceiver.Text = "Empfänger Email-Adresse";
            //
            // textBoxReceiverMail
            //
            this.textBoxReceiverMail.Location = new System.Drawing.Point(7, 34);
            this.textBoxReceiverMail.Name = "textBoxReceiverMail";
            this.textBoxReceiverMail.Size = new System.Drawing.Size(229, 20);
            this.textBoxReceiverMail.TabIndex = 9;
            //
            // groupBoxMailReceiver
            //
            this.groupBoxMailReceiver.Controls.Add(this.textBoxReceiverMail);
            this.groupBoxMailReceiver.Controls.Add(this.buttonTestMail);
            this.groupBoxMailReceiver.Controls.Add(this.labelEmailReceiver);
            this.groupBoxMailReceiver.Location = new System.Drawing.Point(6, 179);
            this.groupBoxMailReceiver.Name = "groupBoxMailReceiver";
            this.groupBoxMailReceiver.Size = new System.Drawing.Size(478, 68);
            this.groupBoxMailReceiver.TabIndex = 13;
            this.groupBoxMailReceiver.TabStop = false;
            this.groupBoxMailReceiver.Text = "Mail-Empfänger";
            //
            // groupBoxMail
            //
            this.groupBoxMail.Controls.Add(this.groupBoxMailReceiver);
            this.groupBoxMail.Location = new System.Drawing.Point(12, 314);
            this.groupBoxMail.Name = "groupBoxMail";
            this.groupBoxMail.Size = new System.Drawing.Size(490, 255);
            this.groupBoxMail.TabIndex = 14;
            this.groupBoxMail.TabStop = false;
            this.groupBoxMail.Text = "Mailversand";
            //
            // groupBoxGeneral
            //
            this.groupBoxGeneral.Controls.Add(this.checkBoxLogCanActive);
            this.groupBoxGeneral.Controls.Add(this.labelScanMethod);
            this.groupBoxGeneral.Controls.Add(this.comboBoxScanMethod);
            this.groupBoxGeneral.Location = new System.Drawing.Point(12, 71);
            this.groupBoxGeneral.Name = "groupBoxGeneral";
            this.groupBoxGeneral.Size = new System.Drawing.Size(490, 53);
            this.groupBoxGeneral.TabIndex = 15;
            this.groupBoxGeneral.TabStop = false;
            this.groupBoxGeneral.Text = "Allgemein";
            //
            // checkBoxLogCanActive
            //
            this.checkBoxLogCanActive.AutoSize = true;
            this.checkBoxLogCanActive.Location = new System.Drawing.Point(281, 20);
            this.checkBoxLogCanActive.Name = "checkBoxLogCanActive";
            this.checkBoxLogCanActive.Size = new System.Drawing.Size(110, 17);
            this.checkBoxLogCanActive.TabIndex = 9;
            this.checkBoxLogCanActive.Text = "CAN mitschreiben";
            this.checkBoxLogCanActive.UseVisualStyleBackColor = true;
            this.checkBoxLogCanActive.CheckedChanged += new System.EventHandler(this.checkBoxLogCanActive_CheckedChanged);
            //
            // labelScanMethod
            //
            this.labelScanMethod.AutoSize = true;
            this.labelScanMethod.Location = new System.Drawing.Point(4, 21);
            this.labelScanMethod.Name = "labelScanMethod";
            this.labelScanMethod.Size = new System.Drawing.Size(73, 13);
            this.labelScanMethod.TabIndex = 3;
            this.labelScanMethod.Text = "Scanmethode";
            //
            // comboBoxScanMethod
            //
            this.comboBoxScanMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxScanMethod.FormattingEnabled = true;
            this.comboBoxScanMethod.Location = new System.Drawing.Point(90, 19);
            this.comboBoxScanMethod.Name = "comboBoxScanMethod";
            this.comboBoxScanMethod.Size = new System.Drawing.Size(147, 21);
            this.comboBoxScanMethod.TabIndex = 2;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(251, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(109, 13);
            this.label2.TabIndex = 20;
            this.label2.Text = "DB Lösch Timeout [s]";
            //
            // comboBoxDBDelTimeout
            //
            this.comboBoxDBDelTimeout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDBDelTimeout.FormattingEnabled = true;
            this.comboBoxDBDelTimeout.Location = new System.Drawing.Point(367, 50);
            this.comboBoxDBDelTimeout.Name = "comboBoxDBDelTimeout";
            this.comboBoxDBDelTimeout.Size = new System.Drawing.Size(61, 21);
            this.comboBoxDBDelTimeout.TabIndex = 19;
            //
            // OptionsDialog
            //
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(514, 692);
            this.Controls.Add(this.groupBoxGeneral);
            this.Controls.Add(this.groupBoxMailServer);
            this.Controls.Add(this.groupBoxCommunicationTimeout);
            this.Controls.Add(this.groupBoxInstallPath);
            this.Controls.Add(this.groupBoxCurveData);
            this.Controls.Add(this.groupBoxPlan);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.groupBoxMail);
            this.Name = "OptionsDialog";
            this.Text = "Optionen";
            this.groupBoxPlan.ResumeLayout(false);
            this.groupBoxPlan.PerformLayout();
            this.groupBoxCurveData.ResumeLayout(false);
            this.groupBoxCurveData.PerformLayout();
            this.groupBoxInstallPath.ResumeLayout(false);
            this.groupBoxInstallPath.PerformLayout();
            this.groupBoxCommunicationTimeout.ResumeLayout(false);
            this.groupBoxCommunicationTimeout.PerformLayout();
            this.groupBoxMailServer.ResumeLayout(false);
            this.groupBoxMailServer.PerformLayout();
            this.groupBoxMailReceiver.ResumeLayout(false);
            this.groupBoxMailReceiver.PerformLayout();
            this.groupBoxMail.ResumeLayout(false);
            this.groupBoxGeneral.ResumeLayout(false);
            this.groupBoxGeneral.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxPlanPath;
        private System.Windows.Forms.TextBox textBoxPlanPath;
        private System.Windows.Forms.Button buttonPlan;
        private System.Windows.Forms.GroupBox groupBoxPlan;
        private System.Windows.Forms.GroupBox groupBoxCurveData;
        private System.Windows.Forms.GroupBox groupBoxInstallPath;
        private System.Windows.Forms.TextBox textBoxInstallationPath;
        private System.Windows.Forms.Label labelStoreDays;
        private System.Windows.Forms.ComboBox comboBoxStoreDays;
        private System.Windows.Forms.CheckBox checkBoxTimeMaster;
        private System.Windows.Forms.GroupBox groupBoxCommunicationTimeout;
        private System.Windows.Forms.ComboBox comboBoxCommunicationTimeout;
        private System.Windows.Forms.GroupBox groupBoxMailServer;
        private System.Windows.Forms.TextBox textBoxOwnMail;
        private System.Windows.Forms.Label labelOwnEmail;
        private System.Windows.Forms.TextBox textBoxServerPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxServerUserName;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textBoxSmtpServer;
        private System.Windows.Forms.Label labelSmtpServer;
        private System.Windows.Forms.Button buttonTestMail;
        private System.Windows.Forms.CheckBox checkBoxSSLMail;
        private System.Windows.Forms.Label labelEmailReceiver;
        private System.Windows.Forms.TextBox textBoxReceiverMail;
        private System.Windows.Forms.GroupBox groupBoxMailReceiver;
        private System.Windows.Forms.GroupBox groupBoxMail;
        private System.Windows.Forms.CheckBox checkBoxMailActive;
        private System.Windows.Forms.CheckBox checkBoxSendAttachments;
        private System.Windows.Forms.Label labelTimeUnit;
        private System.Windows.Forms.CheckBox checkBoxSuppressAWGRegister;
        private System.Windows.Forms.CheckBox checkBoxArrangeOverview;
        private System.Windows.Forms.TextBox textBoxConnectionString;
        private System.Windows.Forms.Label labelConnectionString;
        private System.Windows.Forms.Button buttonCheckConnection;
        private System.Windows.Forms.GroupBox groupBoxGeneral;
        private System.Windows.Forms.Label labelScanMethod;
        private System.Windows.Forms.ComboBox comboBoxScanMethod;
        private System.Windows.Forms.CheckBox checkBoxValuesPlan;
        private System.Windows.Forms.CheckBox checkBoxLogCanActive;
        private System.Windows.Forms.Button buttonClearDB;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxDBTimeout;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxDBDelTimeout;
    }
}
