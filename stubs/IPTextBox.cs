// Stand-in for the outside IP address control iptb.IPTextBox: a control holding a dotted IPv4
// address in a text box, with the checks of ElteBex.IPHandling.
using System.Drawing;
using System.Windows.Forms;
using ElteBex;

namespace iptb
{
    public class IPTextBox : UserControl
    {
        private readonly TextBox textBox = new TextBox();
        private readonly ToolTip toolTip = new ToolTip();
        private string toolTipText = "";

        public IPTextBox()
        {
            textBox.Dock = DockStyle.Fill;
            Controls.Add(textBox);
        }

        public override string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public override Color BackColor
        {
            get { return textBox.BackColor; }
            set { textBox.BackColor = value; }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set { toolTipText = value; toolTip.SetToolTip(textBox, value); }
        }

        public bool IsValid()
        {
            return IPHandling.IsValidIpString(Text);
        }

        public bool IsZero()
        {
            return IPHandling.IsZeroIpString(Text);
        }
    }
}
