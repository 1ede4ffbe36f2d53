/*
 * A dialog without a control box whose bar advances one step per second after initDialog. It runs
 * until the bar is full or closeDialog stops the timer and closes the form.
 */
using System;
using System.Windows.Forms;

namespace QuabeNex
{
    /// <summary>
    /// Shows a text and a bar that fills within the expected seconds, until closeDialog.
    /// </summary>
    public class ProgressDialog : Form
    {
        private Label label = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Timer timer = new Timer();

        public ProgressDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ClientSize = new System.Drawing.Size(420, 90);
            label.SetBounds(12, 12, 396, 30);
            progressBar.SetBounds(12, 50, 396, 24);
            Controls.Add(label);
            Controls.Add(progressBar);
            timer.Interval = 1000;
            // Stops advancing at Maximum, so a late closeDialog leaves a full bar instead of an
            // exception.
            timer.Tick += delegate { if (progressBar.Value < progressBar.Maximum) progressBar.Value++; };
        }

        public void initDialog(string title, string text, int seconds)
        {
            Text = title;
            label.Text = text;
            // One step per expected second, with at least one step, so zero or negative seconds
            // still give a valid maximum. Value is not reset, so a second call continues from the
            // current fill.
            progressBar.Maximum = Math.Max(1, seconds);
            timer.Start();
        }

        public void closeDialog()
        {
            timer.Stop();
            Close();
        }
    }
}
