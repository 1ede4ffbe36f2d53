/*
 * Drives the curve tab. end holds the end of the shown window, and the window's length comes from
 * the combo box. showCurve loads the stored values for that window through the curve builder and
 * fills one series per checkbox. backward and foreward move the window by one span: backward only
 * when older data is stored, foreward capped at now. Neither redraws, so showCurve has to follow.
 * Without setCurveBuilder, showCurve and backward do nothing. Printing renders the chart into a
 * bitmap scaled to fit the page margins.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using ElteBex;

namespace AWGViewer
{
    /// <summary>
    /// The curve tab (Verlauf): loads the stored values of an RSS for a time span through the
    /// CurveBuilder and shows smoke, temperature and contamination in the chart.
    /// </summary>
    public class CurveHelper
    {
        /// <summary>
        /// Parallel to spans: the combo box index picks both, so both arrays must keep the same
        /// length and order.
        /// </summary>
        private static readonly string[] spanTexts = { "1 Stunde", "6 Stunden", "1 Tag", "1 Woche", "1 Monat" };
        private static readonly TimeSpan[] spans = { TimeSpan.FromHours(1), TimeSpan.FromHours(6), TimeSpan.FromDays(1),
                                                     TimeSpan.FromDays(7), TimeSpan.FromDays(30) };

        private Chart chart;
        private ComboBox comboBoxTimeSpan;
        private TextBox textBoxCursorX;
        private CheckBox[] checkBoxes;
        private IWin32Window owner;
        private Label labelDBTime;
        private CurveBuilder curveBuilder;
        private ushort dbDelTimeout;
        /// <summary>
        /// Set once at construction; it only moves through resetTimeSpan, checkRoundUp, backward
        /// and foreward.
        /// </summary>
        private DateTime end = DateTime.Now;
        private PrintDocument printDoc = new PrintDocument();

        public CurveHelper(Chart chart, ComboBox comboBoxTimeSpan, TextBox textBoxCursorX, CheckBox checkBoxShowSmoke,
                           CheckBox checkBoxShowTemperature, CheckBox checkBoxShowContamination, IWin32Window owner, Label labelDBTime)
        {
            this.chart = chart;
            this.comboBoxTimeSpan = comboBoxTimeSpan;
            this.textBoxCursorX = textBoxCursorX;
            checkBoxes = new[] { checkBoxShowSmoke, checkBoxShowTemperature, checkBoxShowContamination };
            this.owner = owner;
            this.labelDBTime = labelDBTime;
            printDoc.PrintPage += delegate (object s, PrintPageEventArgs e)
            {
                using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
                {
                    chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
                    // Example: a chart of 800x400 and margins of 650x900 give min(0.8125, 2.25) =
                    // 0.8125, so 650x325 is printed with the aspect ratio kept.
                    float scale = Math.Min((float)e.MarginBounds.Width / bitmap.Width, (float)e.MarginBounds.Height / bitmap.Height);
                    e.Graphics.DrawImage(bitmap, e.MarginBounds.Left, e.MarginBounds.Top, bitmap.Width * scale, bitmap.Height * scale);
                }
            };
        }

        public void setCurveBuilder(CurveBuilder curveBuilder)
        {
            this.curveBuilder = curveBuilder;
        }

        public void setDbDelTimeout(ushort dbDelTimeout)
        {
            this.dbDelTimeout = dbDelTimeout;
        }

        /// <summary>The three series, the title, the time spans and the cursor.</summary>
        public void initChart()
        {
            chart.Series.Clear();
            Color[] colors = { Color.Red, Color.Blue, Color.Green };
            // Series index equals checkbox index, and showCurve fills series i from value i. The
            // order smoke, temperature, contamination must match the loaded values, and initChart
            // must run before showCurve.
            for (int i = 0; i < checkBoxes.Length; i++)
            {
                Series series = new Series();
                series.Name = checkBoxes[i].Text;
                series.ChartType = SeriesChartType.Line;
                series.XValueType = ChartValueType.DateTime;
                series.Color = colors[i];
                chart.Series.Add(series);
                checkBoxes[i].Checked = true;
                // The handler gets its own copy of the index, because the loop variable i is
                // shared by all iterations.
                int idx = i;
                // Unchecking only hides the series; its points stay, so rechecking shows them
                // without a reload.
                checkBoxes[i].CheckedChanged += delegate { series.Enabled = checkBoxes[idx].Checked; chart.Invalidate(); };
            }
            chart.Titles.Add(new Title());
            chart.MouseClick += delegate (object s, MouseEventArgs e)
            {
                // PixelPositionToValue returns the X axis value, which is an OLE date.
                textBoxCursorX.Text = DateTime.FromOADate(chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X)).ToString("G");
            };
            comboBoxTimeSpan.Items.AddRange(spanTexts);
            comboBoxTimeSpan.SelectedIndex = 0;
        }

        private TimeSpan getTimeSpan()
        {
            // With no selection, SelectedIndex is -1, and this picks the first span.
            return spans[Math.Max(0, comboBoxTimeSpan.SelectedIndex)];
        }

        public void setTitle(string location)
        {
            chart.Titles[0].Text = "Verlauf " + location;
            chart.Invalidate();
        }

        public void clearCurve()
        {
            foreach (Series series in chart.Series)
                series.Points.Clear();
            chart.Invalidate();
        }

        public void resetCurveValues()
        {
            clearCurve();
            labelDBTime.Text = "0 s";
        }

        /// <summary>Back to the span that ends now.</summary>
        public void resetTimeSpan()
        {
            end = DateTime.Now;
        }

        public void resetZoom()
        {
            // NaN makes the axis scale automatically again until showCurve sets fixed bounds on
            // its next call.
            chart.ChartAreas[0].AxisX.Minimum = double.NaN;
            chart.ChartAreas[0].AxisX.Maximum = double.NaN;
        }

        public void resetCursor()
        {
            textBoxCursorX.Text = "";
        }

        /// <summary>A span that would reach into the future ends now.</summary>
        public void checkRoundUp()
        {
            if (end > DateTime.Now)
                end = DateTime.Now;
        }

        /// <summary>One span back, while older values are stored.</summary>
        public void backward(bool isPT100, DeviceAddress devAddr)
        {
            // Example: end 12:00 with a 1-hour span gives start 11:00. If values older than 11:00
            // are stored, end becomes 11:00 and the next showCurve covers 10:00 to 11:00;
            // otherwise the window stays put.
            DateTime start = end - getTimeSpan();
            if (curveBuilder != null && curveBuilder.isDataBeforeAvailable(isPT100, devAddr, start, dbDelTimeout))
                end = start;
        }

        public void foreward()
        {
            // Example: end 11:30 plus 1 hour is 12:30. If that lies after now, the window is
            // clamped to end now.
            end += getTimeSpan();
            checkRoundUp();
        }

        public void showCurve(DeviceAddress devAddr, bool isPT100)
        {
            if (curveBuilder == null)
                return;
            DateTime start = end - getTimeSpan();
            // The time spent loading is shown in the label, rounded to one decimal.
            DateTime before = DateTime.Now;
            List<ProcessValue> values = curveBuilder.loadValues(isPT100, devAddr, start, end, dbDelTimeout);
            labelDBTime.Text = Math.Round((DateTime.Now - before).TotalSeconds, 1) + " s";
            clearCurve();
            foreach (ProcessValue pv in values)
            {
                for (int i = 0; i < chart.Series.Count; i++)
                    chart.Series[i].Points.AddXY(pv.dt, pv.val[i]);
            }
            // The axis is fixed to the requested window even when the values cover less of it, so
            // gaps stay visible.
            chart.ChartAreas[0].AxisX.Minimum = start.ToOADate();
            chart.ChartAreas[0].AxisX.Maximum = end.ToOADate();
            chart.Invalidate();
        }

        public void printChart(bool preview)
        {
            printDoc.DocumentName = chart.Titles[0].Text;
            if (preview)
            {
                using (PrintPreviewDialog dlg = new PrintPreviewDialog())
                {
                    dlg.Document = printDoc;
                    PrintController printController = printDoc.PrintController;
                    dlg.ShowDialog(owner);
                    printDoc.PrintController = printController; // Mono's preview leaves its own controller set
                }
            }
            else
            {
                using (PrintDialog dlg = new PrintDialog())
                {
                    dlg.Document = printDoc;
                    // Prints only when the dialog is confirmed.
                    if (dlg.ShowDialog(owner) == DialogResult.OK)
                        printDoc.Print();
                }
            }
        }
    }
}
