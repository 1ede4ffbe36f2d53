// Stand-in for the Chart control of System.Windows.Forms.DataVisualization (Mono's throws
// NotImplementedException): only the members the viewer uses. It draws its title, a legend and
// each enabled series as a plain line over a time axis. Built into Stubs.dll, not into an assembly
// of the original's name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum DateTimeIntervalType { Auto, Seconds, Minutes, Hours, Days }

    public enum SeriesChartType { Line }

    public enum ChartValueType { Auto, DateTime }

    public class LabelStyle
    {
        public string Format { get; set; } = "G";
    }

    public class Axis
    {
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public DateTimeIntervalType IntervalOffsetType { get; set; }
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        internal double min, max;
        internal Rectangle plot;

        /// <summary>The axis value at a pixel of the chart (x axis).</summary>
        public double PixelPositionToValue(double position)
        {
            // This stub maps horizontal pixels for every axis, AxisY included, and only after a
            // paint has set the plot area. The library's PixelPositionToValue maps vertical pixels
            // for a Y axis.
            return min + (position - plot.Left) * (max - min) / Math.Max(1, plot.Width);
        }
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class Title
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : List<DataPoint>
    {
        /// <summary>
        /// Returns nothing and takes a single Y value, unlike the library's AddXY, which returns
        /// the new point's index and accepts several Y values.
        /// </summary>
        public void AddXY(object x, object y)
        {
            double xv = x is DateTime ? ((DateTime)x).ToOADate() : Convert.ToDouble(x);
            Add(new DataPoint { XValue = xv, YValues = new[] { Convert.ToDouble(y) } });
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public bool Enabled { get; set; } = true;
        public Color Color { get; set; } = Color.Blue;
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class Chart : Control, ISupportInitialize
    {
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();
        public List<Legend> Legends { get; } = new List<Legend>();
        public List<Series> Series { get; } = new List<Series>();
        public List<Title> Titles { get; } = new List<Title>();

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int top = 5;
            foreach (Title t in Titles)
            {
                g.DrawString(t.Text, t.Font, Brushes.Black, 5, top);
                top += (int)g.MeasureString(t.Text, t.Font).Height;
            }
            List<Series> shown = Series.Where(s => s.Enabled).ToList();
            int legendX = 60;
            foreach (Series s in shown)
            {
                using (Pen p = new Pen(s.Color, 2))
                    g.DrawLine(p, legendX, top + 8, legendX + 20, top + 8);
                g.DrawString(s.Name, Font, Brushes.Black, legendX + 24, top);
                legendX += 34 + (int)g.MeasureString(s.Name, Font).Width;
            }
            top += 20;
            if (ChartAreas.Count == 0)
                return;
            // Only the first chart area is drawn, and every enabled series is plotted there as a
            // line whatever its ChartArea, ChartType or Legend says. The library instead places
            // each series in its named area and draws its chart type.
            Axis x = ChartAreas[0].AxisX;
            Axis y = ChartAreas[0].AxisY;
            Rectangle plot = new Rectangle(50, top, Math.Max(1, Width - 60), Math.Max(1, Height - top - 25));
            x.plot = y.plot = plot;
            List<DataPoint> all = shown.SelectMany(s => s.Points).ToList();
            x.min = !double.IsNaN(x.Minimum) ? x.Minimum : all.Count > 0 ? all.Min(p => p.XValue) : 0;
            x.max = !double.IsNaN(x.Maximum) ? x.Maximum : all.Count > 0 ? all.Max(p => p.XValue) : 1;
            y.min = !double.IsNaN(y.Minimum) ? y.Minimum : all.Count > 0 ? Math.Min(0, all.Min(p => p.YValues[0])) : 0;
            y.max = !double.IsNaN(y.Maximum) ? y.Maximum : all.Count > 0 ? all.Max(p => p.YValues[0]) : 1;
            if (x.max <= x.min) x.max = x.min + 1;
            if (y.max <= y.min) y.max = y.min + 1;
            g.DrawRectangle(Pens.Gray, plot);
            g.DrawString(y.max.ToString("0.#"), Font, Brushes.Black, 2, plot.Top);
            g.DrawString(y.min.ToString("0.#"), Font, Brushes.Black, 2, plot.Bottom - 12);
            foreach (double xv in new[] { x.min, x.max })
            {
                string label = DateTime.FromOADate(xv).ToString(x.LabelStyle.Format);
                float w = g.MeasureString(label, Font).Width;
                g.DrawString(label, Font, Brushes.Black, xv == x.min ? plot.Left : plot.Right - w, plot.Bottom + 3);
            }
            foreach (Series s in shown)
            {
                PointF[] points = s.Points.Select(p => new PointF(
                    plot.Left + (float)((p.XValue - x.min) / (x.max - x.min) * plot.Width),
                    plot.Bottom - (float)((p.YValues[0] - y.min) / (y.max - y.min) * plot.Height))).ToArray();
                if (points.Length > 1)
                    using (Pen pen = new Pen(s.Color, 2))
                        g.DrawLines(pen, points);
            }
        }
    }
}
