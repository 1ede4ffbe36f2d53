/*
 * A text box that paints itself, keeping its back and fore colours even while disabled instead of
 * the greyed system look.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AWGViewer
{
    /// <summary>The message line: shows its text in its colors even while disabled.</summary>
    public class EventTextBox : TextBox
    {
        public EventTextBox()
        {
            // With UserPaint set, the control calls OnPaint below instead of drawing itself.
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush back = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(back, ClientRectangle);
            // Maps the box's alignment to the matching text flags; left is the fallback.
            TextFormatFlags align = TextAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
                                  : TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
            // ForeColor is used whether enabled or not, so a disabled box still shows the chosen
            // colour.
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, align | TextFormatFlags.VerticalCenter);
        }
    }
}
