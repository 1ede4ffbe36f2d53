/*
 * Wraps one RSS's process data and turns it into an explorer table row. Column 0 holds the
 * location, and columns 1 to 6 alternate actual and maximum smoke concentration, temperature and
 * contamination. The MuxPdoData goes into the explorerMux column so the row leads back to its
 * device.
 */
using System.Data;
using ElteBex;

namespace AWGViewer
{
    /// <summary>One RSS line of the explorer table: actual and maximum values.</summary>
    public class ExplorerData
    {
        private MuxPdoData rss;

        public ExplorerData(MuxPdoData rss)
        {
            this.rss = rss;
        }

        public DataRow getDataRow(DataTable dataTable)
        {
            RssProcessData act = rss.getRssProcessData();
            RssProcessData max = rss.getRssMaxData();
            // Each call builds a new row with the values read now; unlike EventListData, no row is
            // cached.
            DataRow row = dataTable.NewRow();
            row[0] = rss.getLocation();
            row[1] = act.smokeConcentration;
            row[2] = max.smokeConcentration;
            row[3] = act.temperature;
            row[4] = max.temperature;
            row[5] = act.contamination;
            row[6] = max.contamination;
            row[(int)EventTable.DataIndexes.explorerMux] = rss;
            return row;
        }
    }
}
