/*
 * Prints the image of a picture box below a title line, scaled to fit the page margins. Any
 * buttons passed in are drawn as filled, outlined and labelled rectangles at their scaled
 * positions. setPictureBox must be called before Print or PrintPreview, because the PrintPage
 * handler registered in the constructor reads the picture box, title, font and buttons that it
 * stores. One PrintDocument is reused for every job.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using ElteBex;

namespace AWGViewer
{
    /// <summary>Prints a picture box (plan or overview) with a title, and the AWG buttons placed on it.</summary>
    public class PictureBoxUtil
    {
        private PrintDocument printDoc = new PrintDocument();
        private PictureBox pictureBox;
        private string title;
        private Font font;
        private Dictionary<DeviceAddress, Button> buttons;

        public PictureBoxUtil()
        {
            printDoc.PrintPage += printPage;
        }

        public void setPictureBox(PictureBox pictureBox, string title, Font font)
        {
            setPictureBox(pictureBox, title, font, null);
        }

        public void setPictureBox(PictureBox pictureBox, string title, Font font, Dictionary<DeviceAddress, Button> buttons)
        {
            this.pictureBox = pictureBox;
            this.title = title;
            this.font = font;
            this.buttons = buttons;
            printDoc.DocumentName = title;
        }

        private void printPage(object sender, PrintPageEventArgs e)
        {
            Rectangle area = e.MarginBounds;
            e.Graphics.DrawString(title, font, Brushes.Black, area.Left, area.Top);
            // The image starts 10 units below the measured height of the title.
            int top = area.Top + (int)e.Graphics.MeasureString(title, font).Height + 10;
            Size size = pictureBox.Image != null ? pictureBox.Image.Size : pictureBox.Size;
            // One factor for both axes keeps the aspect ratio and fits the tighter of the width
            // and the height left below the title. For example, a 1000x500 image in an area 750
            // wide with 500 left gives min(0.75, 1.0) = 0.75. Without an image the box size sets
            // the scale, so the buttons still keep their on-screen layout.
            float scale = Math.Min((float)area.Width / size.Width, (float)(area.Bottom - top) / size.Height);
            if (pictureBox.Image != null)
                e.Graphics.DrawImage(pictureBox.Image, area.Left, top, size.Width * scale, size.Height * scale);
            if (buttons != null)
            {
                foreach (Button b in buttons.Values)
                {
                    // Button positions, relative to the picture box, are scaled by the same factor
                    // and shifted to the image origin.
                    RectangleF r = new RectangleF(area.Left + b.Left * scale, top + b.Top * scale, b.Width * scale, b.Height * scale);
                    using (SolidBrush brush = new SolidBrush(b.BackColor))
                        e.Graphics.FillRectangle(brush, r);
                    e.Graphics.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                    e.Graphics.DrawString(b.Text, b.Font, Brushes.Black, r);
                }
            }
            // Each job is a single page.
            e.HasMorePages = false;
        }

        public void Print(bool showPrintDialog)
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.Document = printDoc;
            printDialog.UseEXDialog = true;
            // With showPrintDialog false the document prints at once to its current printer. When
            // the dialog is shown and cancelled, nothing prints.
            if (!showPrintDialog || printDialog.ShowDialog() == DialogResult.OK)
                printDoc.Print();
        }

        public void PrintPreview()
        {
            using (PrintPreviewDialog dlg = new PrintPreviewDialog())
            {
                dlg.Document = printDoc;
                PrintController printController = printDoc.PrintController;
                dlg.ShowDialog();
                printDoc.PrintController = printController; // Mono's preview leaves its own controller set
            }
        }
    }
}
