/*
 * Shows a server name and a list of devices with logical address, name and hardware type.
 * initDialog fills the controls and decides whether the name can be edited and whether Cancel is
 * offered. getServerName reads the name back afterwards, and grayDialog only changes colors. OK
 * and Cancel carry DialogResult values, so a dialog opened with ShowDialog closes with the
 * matching result.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ElteBex;

namespace QuabeNex
{
    /// <summary>
    /// Shows a configuration: the server name and the AWG/RKS found; editable after a scan,
    /// where OK accepts it.
    /// </summary>
    public class InitiationDialog : Form
    {
        private TextBox textBoxServerName = new TextBox();
        private ListView listViewSlaves = new ListView();
        private Button buttonOk = new Button();
        private Button buttonCancel = new Button();

        public InitiationDialog()
        {
            Text = "Konfiguration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // All controls use fixed pixel bounds within this 460x360 client area, so moving one
            // means adjusting the others by hand.
            ClientSize = new Size(460, 360);
            Label label = new Label();
            label.Text = "Servername";
            label.SetBounds(12, 15, 90, 20);
            textBoxServerName.SetBounds(110, 12, 338, 20);
            listViewSlaves.SetBounds(12, 45, 436, 270);
            listViewSlaves.View = View.Details;
            listViewSlaves.FullRowSelect = true;
            listViewSlaves.Columns.Add("Adresse", 90);
            listViewSlaves.Columns.Add("Ortskennung", 240);
            listViewSlaves.Columns.Add("Typ", 80);
            buttonOk.Text = "OK";
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.SetBounds(292, 325, 75, 25);
            buttonCancel.Text = "Abbrechen";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(373, 325, 75, 25);
            Controls.AddRange(new Control[] { label, textBoxServerName, listViewSlaves, buttonOk, buttonCancel });
            // Makes Enter act as OK and Escape act as Cancel.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        public void initDialog(string serverName, List<SlaveProps> slaves, bool editable)
        {
            textBoxServerName.Text = serverName;
            textBoxServerName.ReadOnly = !editable;
            // Without editing, only OK is visible, so the dialog can only be confirmed.
            buttonCancel.Visible = editable;
            // Cleared first, so calling initDialog again replaces the entries instead of appending
            // to them.
            listViewSlaves.Items.Clear();
            foreach (SlaveProps slave in slaves)
            {
                // slaves must not be null, since foreach over null throws NullReferenceException.
                ListViewItem item = new ListViewItem(DeviceAddress.buildLogicalAddress(slave.getDeviceAddress()));
                item.SubItems.Add(slave.getDeviceName());
                item.SubItems.Add(slave.getHardwareType().ToString());
                listViewSlaves.Items.Add(item);
            }
        }

        public string getServerName()
        {
            return textBoxServerName.Text;
        }

        /// <summary>Shown for looking only: grey, nothing to change.</summary>
        public void grayDialog()
        {
            // Only colors change; read-only behavior comes from initDialog with editable false.
            BackColor = SystemColors.ControlDark;
            listViewSlaves.BackColor = SystemColors.Control;
        }
    }
}
