/*
 * Exports the chart's curves as semicolon separated text. After the user picks a file, toCsv
 * merges all non-empty series into one row per distinct X value, sorted by time. Each series gets
 * its own column, left empty where that series has no point at that time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace AWGViewer
{
    /// <summary>Writes the curves of a chart to a CSV file: one line a time, one column a series.</summary>
    public static class CsvExport
    {
        /// <summary>Asks for the file to write; null when cancelled.</summary>
        public static string[] selectFile(string title, string filter)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = title;
                sfd.Filter = filter;
                sfd.OverwritePrompt = true;
                sfd.AddExtension = true;
                if (sfd.ShowDialog() != DialogResult.OK)
                    return null;
                // All chosen names are returned; export writes only to the first.
                return sfd.FileNames;
            }
        }

        public static void export(Chart chart)
        {
            string[] file = selectFile("Verlauf exportieren", "csv files (*.csv)|*.csv");
            if (file != null)
                File.WriteAllText(file[0], toCsv(chart));
        }

        public static string toCsv(Chart chart)
        {
            // Series without points are dropped so they get no empty column.
            List<Series> series = chart.Series.Where(s => s.Points.Count > 0).ToList();
            SortedDictionary<double, string[]> lines = new SortedDictionary<double, string[]>();
            for (int i = 0; i < series.Count; i++)
            {
                foreach (DataPoint p in series[i].Points)
                {
                    string[] line;
                    // Example: series A has points at t1 and t2, series B only at t2. This gives
                    // row t1 "a1;" and row t2 "a2;b2", because a missing entry stays null and
                    // joins as an empty field.
                    if (!lines.TryGetValue(p.XValue, out line))
                        lines.Add(p.XValue, line = new string[series.Count]);
                    line[i] = p.YValues[0].ToString();
                }
            }
            string csv = "Zeit;" + string.Join(";", series.Select(s => s.Name)) + "\r\n";
            foreach (KeyValuePair<double, string[]> line in lines)
                csv += DateTime.FromOADate(line.Key).ToString("G") + ";" + string.Join(";", line.Value) + "\r\n";
            return csv;
        }
    }
}
