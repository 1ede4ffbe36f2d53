/*
 * Shows the limits and features of a license as read-only text. The caller passes the license to
 * initDialog before showing the form. Labels not set there keep their designer text, and some of
 * them stay hidden in every case.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QuabeNex
{
    public class LicenseDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private Label labelTextAwg;
        private Label labelTextAdapter;
        private Label labelTextClients;
        private Label labelNrAwg;
        private Label labelNrAdapter;
        private Label labelNrClients;
        private Button buttonOk;
        private Label labelLicense;
        private Label labelLicenseRecognized;
        private Label labelModbusText;
        private Label labelModbusAvailability;
        private Label labelTextFeatureMap;
        private Label labelFeatureMap;
        private Label labelDateTime;
        private Label labelCurveOverview;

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
            this.labelTextAwg = new System.Windows.Forms.Label();
            this.labelTextAdapter = new System.Windows.Forms.Label();
            this.labelTextClients = new System.Windows.Forms.Label();
            this.labelNrAwg = new System.Windows.Forms.Label();
            this.labelNrAdapter = new System.Windows.Forms.Label();
            this.labelNrClients = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.labelLicense = new System.Windows.Forms.Label();
            this.labelLicenseRecognized = new System.Windows.Forms.Label();
            this.labelModbusText = new System.Windows.Forms.Label();
            this.labelModbusAvailability = new System.Windows.Forms.Label();
            this.labelTextFeatureMap = new System.Windows.Forms.Label();
            this.labelFeatureMap = new System.Windows.Forms.Label();
            this.labelDateTime = new System.Windows.Forms.Label();
            this.labelCurveOverview = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTextAwg
            // 
            this.labelTextAwg.AutoSize = true;
            this.labelTextAwg.Location = new System.Drawing.Point(16, 85);
            this.labelTextAwg.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelTextAwg.Name = "labelTextAwg";
            this.labelTextAwg.Size = new System.Drawing.Size(199, 17);
            this.labelTextAwg.TabIndex = 0;
            this.labelTextAwg.Text = "Anzahl unterstützte AWG/RKS";
            // 
            // labelTextAdapter
            // 
            this.labelTextAdapter.AutoSize = true;
            this.labelTextAdapter.Location = new System.Drawing.Point(16, 185);
            this.labelTextAdapter.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelTextAdapter.Name = "labelTextAdapter";
            this.labelTextAdapter.Size = new System.Drawing.Size(184, 17);
            this.labelTextAdapter.TabIndex = 1;
            this.labelTextAdapter.Text = "Anzahl unterstützte Adapter";
            this.labelTextAdapter.Visible = false;
            // 
            // labelTextClients
            // 
            this.labelTextClients.AutoSize = true;
            this.labelTextClients.Location = new System.Drawing.Point(16, 118);
            this.labelTextClients.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelTextClients.Name = "labelTextClients";
            this.labelTextClients.Size = new System.Drawing.Size(176, 17);
            this.labelTextClients.TabIndex = 2;
            this.labelTextClients.Text = "Anzahl unterstützte Clients";
            // 
            // labelNrAwg
            // 
            this.labelNrAwg.AutoSize = true;
            this.labelNrAwg.Location = new System.Drawing.Point(276, 85);
            this.labelNrAwg.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelNrAwg.Name = "labelNrAwg";
            this.labelNrAwg.Size = new System.Drawing.Size(24, 17);
            this.labelNrAwg.TabIndex = 3;
            this.labelNrAwg.Text = "22";
            // 
            // labelNrAdapter
            // 
            this.labelNrAdapter.AutoSize = true;
            this.labelNrAdapter.Location = new System.Drawing.Point(276, 185);
            this.labelNrAdapter.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelNrAdapter.Name = "labelNrAdapter";
            this.labelNrAdapter.Size = new System.Drawing.Size(24, 17);
            this.labelNrAdapter.TabIndex = 4;
            this.labelNrAdapter.Text = "22";
            this.labelNrAdapter.Visible = false;
            // 
            // labelNrClients
            // 
            this.labelNrClients.AutoSize = true;
            this.labelNrClients.Location = new System.Drawing.Point(276, 118);
            this.labelNrClients.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelNrClients.Name = "labelNrClients";
            this.labelNrClients.Size = new System.Drawing.Size(24, 17);
            this.labelNrClients.TabIndex = 5;
            this.labelNrClients.Text = "22";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOk.Location = new System.Drawing.Point(137, 273);
            this.buttonOk.Margin = new System.Windows.Forms.Padding(4);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(100, 28);
            this.buttonOk.TabIndex = 6;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // labelLicense
            // 
            this.labelLicense.AutoSize = true;
            this.labelLicense.Location = new System.Drawing.Point(20, 19);
            this.labelLicense.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelLicense.Name = "labelLicense";
            this.labelLicense.Size = new System.Drawing.Size(49, 17);
            this.labelLicense.TabIndex = 7;
            this.labelLicense.Text = "Lizenz";
            // 
            // labelLicenseRecognized
            // 
            this.labelLicenseRecognized.AutoSize = true;
            this.labelLicenseRecognized.Location = new System.Drawing.Point(20, 45);
            this.labelLicenseRecognized.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelLicenseRecognized.Name = "labelLicenseRecognized";
            this.labelLicenseRecognized.Size = new System.Drawing.Size(48, 17);
            this.labelLicenseRecognized.TabIndex = 8;
            this.labelLicenseRecognized.Text = "fehlt !!!";
            // 
            // labelModbusText
            // 
            this.labelModbusText.AutoSize = true;
            this.labelModbusText.Location = new System.Drawing.Point(16, 210);
            this.labelModbusText.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelModbusText.Name = "labelModbusText";
            this.labelModbusText.Size = new System.Drawing.Size(128, 17);
            this.labelModbusText.TabIndex = 9;
            this.labelModbusText.Text = "Modbus TCP Slave";
            // 
            // labelModbusAvailability
            // 
            this.labelModbusAvailability.AutoSize = true;
            this.labelModbusAvailability.Location = new System.Drawing.Point(276, 210);
            this.labelModbusAvailability.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelModbusAvailability.Name = "labelModbusAvailability";
            this.labelModbusAvailability.Size = new System.Drawing.Size(101, 17);
            this.labelModbusAvailability.TabIndex = 10;
            this.labelModbusAvailability.Text = "nicht enthalten";
            // 
            // labelTextFeatureMap
            // 
            this.labelTextFeatureMap.AutoSize = true;
            this.labelTextFeatureMap.Location = new System.Drawing.Point(20, 242);
            this.labelTextFeatureMap.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelTextFeatureMap.Name = "labelTextFeatureMap";
            this.labelTextFeatureMap.Size = new System.Drawing.Size(35, 17);
            this.labelTextFeatureMap.TabIndex = 11;
            this.labelTextFeatureMap.Text = "Map";
            this.labelTextFeatureMap.Visible = false;
            // 
            // labelFeatureMap
            // 
            this.labelFeatureMap.AutoSize = true;
            this.labelFeatureMap.Location = new System.Drawing.Point(280, 242);
            this.labelFeatureMap.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFeatureMap.Name = "labelFeatureMap";
            this.labelFeatureMap.Size = new System.Drawing.Size(46, 17);
            this.labelFeatureMap.TabIndex = 12;
            this.labelFeatureMap.Text = "label1";
            this.labelFeatureMap.Visible = false;
            // 
            // labelDateTime
            // 
            this.labelDateTime.AutoSize = true;
            this.labelDateTime.Location = new System.Drawing.Point(279, 19);
            this.labelDateTime.Name = "labelDateTime";
            this.labelDateTime.Size = new System.Drawing.Size(80, 17);
            this.labelDateTime.TabIndex = 13;
            this.labelDateTime.Text = "23.01.2012";
            // 
            // labelCurveOverview
            // 
            this.labelCurveOverview.AutoSize = true;
            this.labelCurveOverview.Location = new System.Drawing.Point(16, 152);
            this.labelCurveOverview.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCurveOverview.Name = "labelCurveOverview";
            this.labelCurveOverview.Size = new System.Drawing.Size(161, 17);
            this.labelCurveOverview.TabIndex = 14;
            this.labelCurveOverview.Text = "Kurvendaten/Uebersicht";
            // 
            // LicenseDialog
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonOk;
            this.ClientSize = new System.Drawing.Size(389, 316);
            this.Controls.Add(this.labelCurveOverview);
            this.Controls.Add(this.labelDateTime);
            this.Controls.Add(this.labelFeatureMap);
            this.Controls.Add(this.labelTextFeatureMap);
            this.Controls.Add(this.labelModbusAvailability);
            this.Controls.Add(this.labelModbusText);
            this.Controls.Add(this.labelLicenseRecognized);
            this.Controls.Add(this.labelLicense);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.labelNrClients);
            this.Controls.Add(this.labelNrAdapter);
            this.Controls.Add(this.labelNrAwg);
            this.Controls.Add(this.labelTextClients);
            this.Controls.Add(this.labelTextAdapter);
            this.Controls.Add(this.labelTextAwg);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "LicenseDialog";
            this.Text = "Lizenz";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public LicenseDialog()
        {
            InitializeComponent();
        }

        public void initDialog(ElteBex.MuxServerCmd.License license)
        {
            labelNrClients.Text = "" + license.maxClientInstances;
            labelNrAdapter.Text = "" + license.maxAdapterInstances;
            labelNrAwg.Text = "" + license.maxAwgInstances;
            // Eight uppercase hex digits, zero padded, so a featureMap of 255 shows as 000000FF;
            // the label stays hidden as set in the designer.
            labelFeatureMap.Text = String.Format("{0,8:X8}",license.featureMap);
            // An empty customer description falls back to a generic text, and the date label is
            // replaced only when a license is present.
            if (license.licenseAvailable)
            {
                if (license.customerDesc.Length > 0)
                {
                    labelLicenseRecognized.Text = license.customerDesc;
                }
                else
                {
                    labelLicenseRecognized.Text = "vorhanden";
                }
                labelDateTime.Text = license.date.ToShortDateString();
            }
            else
            {
                labelLicenseRecognized.Text = "fehlt !!!";
            }
            // The Modbus row is shown only when it is allowed, so getAvailabilityString is only
            // ever called with true here.
            if (license.allowModbus)
            {
                labelModbusAvailability.Text = getAvailabilityString(license.allowModbus);
            }
            else
            {
                labelModbusText.Visible = false;
                labelModbusAvailability.Visible = false;
            }
            // The curve and overview line stays visible only when both flags are set.
            if ((license.showCurve == false) || (license.showOverview == false))
            {
                labelCurveOverview.Visible = false;
            }
        }

        private string getAvailabilityString(bool available)
        {
            if (available)
            {
                return "enthalten";
            }
            return "nicht enthalten";
        }

        /// <summary>
        /// The button is also the form's accept and cancel button, so Enter and Escape end here
        /// too; setting OK closes the modal dialog with that result.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
