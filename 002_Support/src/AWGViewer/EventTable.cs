/*
 * Shows event, history or explorer entries in a DataGridView backed by a DataTable, and prints
 * them page by page. init builds the table's columns for the chosen TableType and binds the grid
 * through SortBindingSource, which turns a sort on the symbol column into a sort on the hidden
 * type column. Rows come in through the add and replace methods, each keeping its own order, and
 * limitEntries cuts the tail. While formatting explorer cells the grid colours values against
 * thresholds and records each colour by row and column, and PrintPage reads those colours back so
 * the printout matches the screen. BeginPrint resets the paging state that PrintPage carries from
 * one page to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Drawing.Printing;
using System.Windows;
using AWGViewer;
using System.Drawing;
using ElteBex;
using static ElteBex.MuxDevice;
using System.ComponentModel;

namespace AWGViewer
{
    /// <summary>
    /// Binding source for the grids that redirects sorting on the symbol column to the type column
    /// and leaves every other column to the default sort.
    /// </summary>
    public class SortBindingSource : BindingSource
    {
        private DataTable dt;
        private DataGridView dgv;
        /// <summary>
        /// Counts sort requests on the symbol column; an even count sorts descending and an odd
        /// count ascending.
        /// </summary>
        private int nr = 0;

        public SortBindingSource(DataTable dt, DataGridView dgv)
        {
            this.dt = dt;
            this.dgv = dgv;
            DataSource = dt;
        }

        string getSortString(ListSortDirection sort)
        {
            if (sort == ListSortDirection.Ascending)
            {
                return "ASC";
            }
            return "DESC";
        }

        /// <summary>
        /// Trace: the first click on Symbol sees nr 0, sorts descending and leaves nr at 1; the
        /// second click sees 1 and sorts ascending. The incoming direction is not used for this
        /// column. Explorer tables have no Symbol column, so every sort there goes to the base
        /// implementation.
        /// </summary>
        public override void ApplySort(PropertyDescriptor property, ListSortDirection sort)
        {
            string name = property.Name;
            if (dt.Columns.Contains(EventTable.symbolStr) && dt.Columns[EventTable.symbolStr].ColumnName.Equals(property.Name))
            {
                int evtColumn = (int)EventTable.DataIndexes.typeIdx;
                if (nr++ % 2 == 0)
                {
                    // The Sort string names the column at typeIdx (InternType in event and history
                    // tables), so the glyph has to be set by hand on the Symbol header, which is
                    // the column the user clicked.
                    Sort = dt.Columns[evtColumn].ColumnName + " DESC";
                    sort = ListSortDirection.Descending;
                    dgv.Columns[EventTable.symbolStr].HeaderCell.SortGlyphDirection = SortOrder.Descending;
                }
                else
                {
                    Sort = dt.Columns[evtColumn].ColumnName + " ASC";
                    sort = ListSortDirection.Ascending;
                    dgv.Columns[EventTable.symbolStr].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                }
            }
            else
            {
                base.ApplySort(property, sort);
            }
        }
    }

    public class EventTable
    {
        public const string symbolStr = "Symbol";
        public enum TableType { Event, History, Explorer };

        // columns of the event and history tables, and of the explorer table
        public enum DataIndexes
        {
            /// <summary>
            /// These values are column positions and must match the order of the buildColumn calls
            /// in init; for example data = 11 is InternEventListData, the twelfth column of an
            /// event or history table.
            /// </summary>
            icon = 0, text = 1, location = 2, dateTime = 3, acknowledge = 4, suppress = 5, device = 6,
            bit = 7, typeIdx = 8, logicalAddress = 9, mux = 10, data = 11,
            /// <summary>
            /// Explorer tables have fewer columns, so explorerDevice and explorerMux reuse
            /// positions 7 and 8, which mean bit and typeIdx in the other table types.
            /// </summary>
            explorerDevice = 7, explorerMux = 8
        };
        /// <summary>
        /// The same document serves Print and PrintPreview; its page handlers are attached once in
        /// the constructor.
        /// </summary>
        public PrintDocument printDoc = new PrintDocument();
        private DataGridView dataGridView;
        private string text;
        private DataTable dataTable;
        private TableType tableType;
        private string tableText;
        private StringFormat strFormat; //Used to format the grid rows.
        private ArrayList arrColumnLefts = new ArrayList();//Used to save left coordinates of columns
        private ArrayList arrColumnWidths = new ArrayList();//Used to save column widths
        /// <summary>
        /// One entry per grid column; true marks any column left out of the print, hidden ones
        /// included, not only buttons.
        /// </summary>
        private List<bool> arrIsButton = new List<bool>();
        private int iCellHeight = 0; //Used to get/set the datagridview cell height
        private int iTotalWidth = 0;
        /// <summary>
        /// Next grid row to print; it survives between PrintPage calls so each page resumes where
        /// the last one stopped.
        /// </summary>
        private int iRow = 0;//Used as counter
        private bool bFirstPage = false; //Used to check whether we are printing first page
        private bool bNewPage = false;// Used to check whether we are printing a new page
        private int iHeaderHeight = 0; //Used for the header height
        private bool tks;
        /// <summary>
        /// Text colours of explorer cells as last formatted, keyed by getColInt, so printing can
        /// reuse them.
        /// </summary>
        private Dictionary<int, Color> colDict = new Dictionary<int, Color>();

        /// <summary>
        /// Creates an empty, column-less table; init must follow before the grid-related methods
        /// are used.
        /// </summary>
        public EventTable(string name, String text)
        {
            this.dataTable = new DataTable(name);
            this.text = text;
            tableText = text;
            printDoc.PrintPage += new PrintPageEventHandler(this.EventTable_PrintPage);
            printDoc.BeginPrint += new PrintEventHandler(this.EventTable_BeginPrint);
        }

        /// <summary>
        /// Builds the table's columns and binds the grid. Calling it a second time on the same
        /// instance would add columns with names already in the table, which DataTable rejects.
        /// </summary>
        public void init(TableType tableType, DataGridView dataGridView, bool touch)
        {
            this.dataGridView = dataGridView;
            this.tableType = tableType;
            IntPtr handle = dataGridView.Handle; // Mono binds a grid anew when its handle is created (moving the button columns first): create it before the binding
            if (touch)
            {
                DataGridViewRow row = dataGridView.RowTemplate;
                // Touch mode enlarges rows by half with integer arithmetic, for example a height
                // of 22 becomes 33 and 25 becomes 37.
                row.Height = 3 * row.Height / 2;
                row.MinimumHeight = 3 * row.MinimumHeight / 2;
            }
            dataGridView.RowHeadersVisible = false;
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.CellFormatting += new DataGridViewCellFormattingEventHandler(cellFormatting);

            // Explorer layout: location, then current and maximum smoke, temperature and
            // contamination in columns 1 to 6, then the device button column and the hidden
            // MuxPdoData at position 8.
            if (tableType == TableType.Explorer)
            {
                buildColumn("Ortskennung", typeof(System.String));
                buildColumn("Rauchkonzentration", typeof(System.Single), false);
                buildColumn("Rauchkonzentration Max", typeof(System.Single), false);
                buildColumn("Temperatur", typeof(System.Single), false);
                buildColumn("Temperatur Max", typeof(System.Single), false);
                buildColumn("Verschmutzung", typeof(System.Single), false);
                buildColumn("Verschmutzung Max", typeof(System.Single), false);
                buildColumn("Zum Gerät", typeof(System.Windows.Forms.Button), MappingType.Hidden);
                buildColumn("InternMuxPdo", typeof(MuxPdoData), MappingType.Hidden);
                // Bound only after all columns exist; the Columns[n] lookups below assume the grid
                // columns follow the table's column order.
                dataGridView.DataSource = new SortBindingSource(dataTable, dataGridView);

                // Set Width of Columns
                dataGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                // Right alignment of columns 1 to 6 is also what PrintPage checks to print these
                // cells in their recorded threshold colour.
                dataGridView.Columns[1].Width = 105;
                dataGridView.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dataGridView.Columns[2].Width = 155;
                dataGridView.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dataGridView.Columns[3].Width = 70;
                dataGridView.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dataGridView.Columns[4].Width = 120;
                dataGridView.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dataGridView.Columns[5].Width = 90;
                dataGridView.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dataGridView.Columns[6].Width = 140;
                dataGridView.Columns[6].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            else
            {
                // Event and history layout; the order here defines the DataIndexes positions 0 to
                // 11.
                buildColumn(symbolStr, typeof(System.Drawing.Icon));
                buildColumn("Meldung", typeof(System.String));
                buildColumn("Ortskennung", typeof(System.String));
                buildColumn("Datum/Zeit", typeof(System.DateTime));
                buildColumn("Bestätigen", typeof(System.Windows.Forms.Button), MappingType.Hidden);
                buildColumn("Unterdrücken", typeof(System.Windows.Forms.Button), MappingType.Hidden);
                buildColumn("Zum Gerät", typeof(System.Windows.Forms.Button), MappingType.Hidden);
                buildColumn("InternBit", typeof(int), MappingType.Hidden);
                buildColumn("InternType", typeof(int), MappingType.Hidden);
                buildColumn("InternLogicalAddress", typeof(String), MappingType.Hidden);
                buildColumn("InternMuxPdo", typeof(MuxPdoData), MappingType.Hidden);
                buildColumn("InternEventListData", typeof(EventListData), MappingType.Hidden);
                dataGridView.DataSource = new SortBindingSource(dataTable, dataGridView);

                // Set Width of Header Labels to be centered;
                dataGridView.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;

                // Set Width of Columns
                dataGridView.Columns[0].SortMode = DataGridViewColumnSortMode.Automatic;
                // The symbol column gets a fixed width and automatic sorting, so header clicks
                // reach SortBindingSource.ApplySort.
                dataGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                dataGridView.Columns[0].Width = 110;

                dataGridView.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                dataGridView.Columns[2].Width = 300;
                dataGridView.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                dataGridView.Columns[3].Width = 200;
            }
        }

        /// <summary>
        /// Stores the flag for every table type, but only explorer tables react, hiding the smoke
        /// and contamination columns (1, 2, 5 and 6) when it is true. Requires init to have run.
        /// </summary>
        public void setTKS(bool tks)
        {
            this.tks = tks;
            if (getTableType() == TableType.Explorer)
            {
                dataGridView.Columns[1].Visible = !tks;
                dataGridView.Columns[2].Visible = !tks;
                dataGridView.Columns[5].Visible = !tks;
                dataGridView.Columns[6].Visible = !tks;
            }
        }

        public bool getTKS()
        {
            return tks;
        }

        /// <summary>
        /// Picks the colour for a measured value; for thresholds 50 and 80, the value 49 is black,
        /// 60 gets the warning colour and 80 the critical warning colour. The second threshold is
        /// checked first, so it wins whenever both are reached.
        /// </summary>
        public static Color getValueColor(int val, int threshold1, int threshold2)
        {
            if (val >= threshold2)
            {
                return EventListData.getColor(MuxDevice.EventType.CritWarning);
            }
            else if (val >= threshold1)
            {
                return EventListData.getColor(MuxDevice.EventType.Warning);
            }
            else
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Packs a cell position into one key, for example row 3, column 2 gives 302; keys stay
        /// distinct only while column indexes are below 100.
        /// </summary>
        private int getColInt(int column, int row)
        {
            return 100 * row + column;
        }

        /// <summary>
        /// Overwrites the colour of a cell already present, otherwise adds a new entry.
        /// </summary>
        private void setColor(int column, int row, Color col)
        {
            int colInt = getColInt(column, row);
            Color colRes;
            if (colDict.TryGetValue(colInt, out colRes))
            {
                colDict[colInt] = col;
            }
            else
            {
                colDict.Add(colInt, col);
            }
        }

        /// <summary>
        /// Cells whose colour was never recorded report black, which is also the colour for values
        /// below both thresholds.
        /// </summary>
        private Color getColor(int column, int row)
        {
            int colInt = getColInt(column, row);
            Color colRes;
            if (!colDict.TryGetValue(colInt, out colRes))
            {
                colRes = Color.Black;
            }
            return colRes;
        }

        
        /// <summary>
        /// Runs for every cell the grid formats; for explorer value columns it sets the text colour
        /// from the row's own thresholds and remembers it for printing.
        /// </summary>
        private void cellFormatting(Object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Rows are bound through the binding source over the DataTable, so each grid row's
            // bound item is a DataRowView wrapping the table row.
            DataRow dataRow = ((DataRowView)dataGridView.Rows[e.RowIndex].DataBoundItem).Row;
            if (dataGridView.Columns[e.ColumnIndex].Name.Equals(symbolStr))
            {
                EventListData eld = (EventListData)dataRow[(int)DataIndexes.data];
                eld.getSuppressed();
            }
            if (getTableType() == TableType.Explorer)
            {
                // The row's MuxPdoData supplies current values, maxima and thresholds together, so
                // each cell is judged against its own sensor's limits.
                MuxPdoData muxPdoData = (MuxPdoData)dataRow[(int)DataIndexes.explorerMux];
                if (e.ColumnIndex >= 1 && e.ColumnIndex <= 6)
                {
                    ElteBex.RssThresholdData thresData = muxPdoData.getRssThresholdData();
                    ElteBex.RssProcessData rssMax = muxPdoData.getRssMaxData();
                    ElteBex.RssProcessData rssData = muxPdoData.getRssProcessData();

                    switch (e.ColumnIndex)
                    {
                        case 1: e.CellStyle.ForeColor = getValueColor(rssData.smokeConcentration, thresData.SmokeConcentrationLevel1, thresData.SmokeConcentrationLevel2); break;
                        case 2: e.CellStyle.ForeColor = getValueColor(rssMax.smokeConcentration, thresData.SmokeConcentrationLevel1, thresData.SmokeConcentrationLevel2); break;
                        case 3: e.CellStyle.ForeColor = getValueColor(rssData.temperature, thresData.TemperatureLevel1, thresData.TemperatureLevel2); break;
                        case 4: e.CellStyle.ForeColor = getValueColor(rssMax.temperature, thresData.TemperatureLevel1, thresData.TemperatureLevel2); break;
                        // Contamination has a single configured level; 101 as the second threshold
                        // means values of 100 or below reach at most the warning colour.
                        case 5: e.CellStyle.ForeColor = getValueColor(rssData.contamination, thresData.ContaminationLevel1, 101); break;
                        case 6: e.CellStyle.ForeColor = getValueColor(rssMax.contamination, thresData.ContaminationLevel1, 101); break;
                        default: break;
                    }
                    // Recorded under the grid row index, which is the same index PrintPage uses
                    // for iRow.
                    setColor(e.ColumnIndex, e.RowIndex, e.CellStyle.ForeColor);
                }
            }
        }

        public DataTable getDataTable()
        {
            return dataTable;
        }

        public TableType getTableType()
        {
            return tableType;
        }

        /// <summary>
        /// Makes the first displayed row current, which also selects it because the grid uses
        /// full-row selection; an empty grid is left alone.
        /// </summary>
        public void selectHighestRow()
        {
            if (dataGridView.Rows.Count > 0)
            {
                dataGridView.CurrentCell = dataGridView[0, 0];
            }
        }

        public void setEnabled(bool enabled)
        {
            dataGridView.Enabled = enabled;
        }

        /// <summary>
        /// Two-argument columns are visible elements and read-only.
        /// </summary>
        private void buildColumn(String name, Type type)
        {
            buildColumn(name, type, System.Data.MappingType.Element, true);
        }

        /// <summary>
        /// Visible element column whose read-only flag the caller chooses.
        /// </summary>
        private void buildColumn(String name, Type type, bool readOnly)
        {
            buildColumn(name, type, System.Data.MappingType.Element, readOnly);
        }

        /// <summary>
        /// Columns with an explicit mapping, here the hidden ones, are writable.
        /// </summary>
        private void buildColumn(String name, Type type, System.Data.MappingType mappingType)
        {
            buildColumn(name, type, mappingType, false);
        }

        /// <summary>
        /// Adds one typed column to the table; column names must be unique within it.
        /// </summary>
        private void buildColumn(String name, Type type, System.Data.MappingType mappingType, bool readOnly)
        {
            DataColumn dataColumn = new DataColumn();
            dataColumn.ReadOnly = readOnly;
            dataColumn.ColumnName = name;
            dataColumn.DataType = type;
            dataColumn.ColumnMapping = mappingType;
            dataTable.Columns.Add(dataColumn);
        }

        /// <summary>
        /// Removes all rows and forgets the recorded colours, since those are keyed by row
        /// positions that would no longer match.
        /// </summary>
        public void Clear()
        {
            dataTable.Clear();
            colDict.Clear();
        }

        /// <summary>
        /// Keeps the first limit rows and drops everything after, removing at index limit until the
        /// count fits; for limit 100 and 103 rows it removes three times. With rows added by
        /// addPerTime the tail holds the oldest events.
        /// </summary>
        public void limitEntries(int limit)
        {
            while (dataTable.Rows.Count > limit)
            {
                Console.Out.WriteLine(DateTime.Now + " removing oldest table entry");
                dataTable.Rows.RemoveAt(limit);
            }
        }

        /// <summary>
        /// Matches rows by the identifier of their EventListData, not by row reference, so a
        /// different DataRow carrying the same event removes the stored one; at most one row is
        /// removed.
        /// </summary>
        public void Remove(DataRow dataRow)
        {
            EventListData eld = (EventListData)dataRow[(int)DataIndexes.data];
            foreach (DataRow dr in dataTable.Rows)
            {
                EventListData l = (EventListData)dr[(int)DataIndexes.data];
                if (eld.getIdentifier().Equals(l.getIdentifier()))
                {
                    dataTable.Rows.Remove(dr);
                    // Stops the loop right after the removal so the enumeration does not continue
                    // over the changed row collection.
                    break;
                }
            }
        }

        #region add methods

        /// <summary>
        /// Keeps rows ascending by bit: the new row goes after every row whose bit is less than or
        /// equal to its own. For bits 1, 3, 3, 5 a new bit 3 lands at index 3. Returns the insert
        /// position.
        /// </summary>
        public int addPerEventBit(DataRow dataRow)
        {
            int index = 0;
            int evtBit = (int)dataRow[(int)DataIndexes.bit];
            foreach (DataRow dr in dataTable.Rows)
            {
                int test = (int)dr[(int)DataIndexes.bit];
                if (evtBit < test)
                {
                    break;
                }
                index++;
            }
            dataTable.Rows.InsertAt(dataRow, index);
            return index;
        }

        /// <summary>
        /// diese Methode versucht ein neues EventListData auf dem richtigen Platz in die Liste einzufügen,
        //  das EventListData wird mit Hilfe des Zeitstempels eingefügt
        // </summary>
        public int addPerTime(DataRow dataRow)
        {
            // Walks past every row newer than the new event and inserts before the first row that
            // is as old or older, so the table stays newest first and a tie puts the new row ahead
            // of the existing one.
            int index = 0;
            DateTime evtTime = ((EventListData)dataRow[(int)DataIndexes.data]).getDateTime();
            foreach (DataRow dr in dataTable.Rows)
            {
                DateTime test = ((EventListData)dr[(int)DataIndexes.data]).getDateTime();
                if (evtTime < test)
                {
                    index++;
                }
                else
                {
                    break;
                }
            }
            dataTable.Rows.InsertAt(dataRow, index);

            return index;
        }

        /// <summary>
        /// Keeps explorer rows ascending by sensor id; the new row goes before the first row whose
        /// id is equal or greater, so for ids 2, 5, 7 a new id 5 lands at index 1.
        /// </summary>
        public int addPerSensor(DataRow dataRow)
        {
            int index = 0;
            int sensId = ((MuxPdoData)dataRow[(int)DataIndexes.explorerMux]).getDeviceAddress().sensorId;
            foreach (DataRow dr in dataTable.Rows)
            {
                int test = ((MuxPdoData)dr[(int)DataIndexes.explorerMux]).getDeviceAddress().sensorId;
                if (sensId > test)
                {
                    index++;
                }
                else
                {
                    break;
                }
            }
            dataTable.Rows.InsertAt(dataRow, index);
            return index;
        }

        /// <summary>
        /// Updates the row whose sensor id matches, in place, without inserting. When no row
        /// matches nothing changes and the returned index equals the row count, which lets callers
        /// tell the two cases apart.
        /// </summary>
        public int replacePerSensor(DataRow dataRow)
        {
            int index = 0;
            int sensId = ((MuxPdoData)dataRow[(int)DataIndexes.explorerMux]).getDeviceAddress().sensorId;
            foreach (DataRow dr in dataTable.Rows)
            {
                int test = ((MuxPdoData)dr[(int)DataIndexes.explorerMux]).getDeviceAddress().sensorId;
                if (sensId == test)
                {
                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        // Read-only columns are skipped; in explorer tables that is the location
                        // column, so only values and the hidden data are refreshed.
                        if (!dc.ReadOnly)
                        {
                            dataTable.Rows[index][dc.ColumnName] = dataRow[dc.ColumnName];
                        }
                    }
                    break;
                }
                ++index;
            }
            return index;
        }

        #endregion // add methods

        /// <summary>
        /// Adds a grid-only button column, not backed by a table column; evtColumn is both its
        /// display position and its Tag.
        /// </summary>
        public void addTableButton(String text, String name, int evtColumn)
        {
            DataGridViewDisableButtonColumn column = new DataGridViewDisableButtonColumn();
            column.ReadOnly = true;
            column.HeaderText = text;
            column.Text = text;
            column.Name = name;
            column.UseColumnTextForButtonValue = true;
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            column.FlatStyle = FlatStyle.Flat;
            column.DisplayIndex = evtColumn;
            column.Tag = evtColumn;
            column.Width = 200;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            dataGridView.Columns.Add(column);
        }
        #region printing

        /// <summary>
        /// Button columns and hidden columns are left out of the printout.
        /// </summary>
        bool isPrintableColumn(System.Windows.Forms.DataGridViewColumn col)
        {
            if (col is System.Windows.Forms.DataGridViewButtonColumn)
            {
                return false;
            }
            return col.Visible;
        }

        /// <summary>
        /// Runs at the start of every print or preview run and resets the layout and paging state,
        /// so a preview followed by a print both start at the first row.
        /// </summary>
        private void EventTable_BeginPrint(Object sender, PrintEventArgs e)
        {
            try
            {
                strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Near;
                strFormat.LineAlignment = StringAlignment.Center;
                strFormat.Trimming = StringTrimming.EllipsisCharacter;

                arrColumnLefts.Clear();
                arrColumnWidths.Clear();
                arrIsButton.Clear();
                iCellHeight = 0;
                iRow = 0;
                bFirstPage = true;
                bNewPage = true;

                // Calculating Total Widths
                
                iTotalWidth = 0;
                // Sum of the on-screen widths of printable columns, the base for scaling them onto
                // the page.
                foreach (DataGridViewColumn dgvGridCol in dataGridView.Columns)
                {
                    if (isPrintableColumn(dgvGridCol))
                    {
                        iTotalWidth += dgvGridCol.Width;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prints as many rows as fit on one page and reports through HasMorePages whether another
        /// call is needed; iRow, bNewPage and bFirstPage carry the position between calls.
        /// </summary>
        private void EventTable_PrintPage(Object sender, PrintPageEventArgs e)
        {
            try
            {
                //Set the left margin
                int iLeftMargin = e.MarginBounds.Left;
                //Set the top margin
                int iTopMargin = e.MarginBounds.Top;
                //Whether more pages have to print or not
                bool bMorePagesToPrint = false;
                int iTmpWidth = 0;

                //For the first page to print set the cell width and header height
                if (bFirstPage)
                {
                    foreach (DataGridViewColumn dgvGridCol in dataGridView.Columns)
                    {
                        if (isPrintableColumn(dgvGridCol))
                        {
                            // Scales each column to the printable width in proportion to its
                            // screen width; with a column 200 wide, a total of 1000 and a margin
                            // width of 650 the printed width is floor(130) = 130.
                            iTmpWidth = (int)Math.Floor((double)dgvGridCol.Width /
                                           iTotalWidth * iTotalWidth *
                                            ((double)e.MarginBounds.Width / iTotalWidth));

                            // Header height is the measured header text height plus 11,
                            // overwritten for each printable column, so the last printable
                            // column's value is used for all headers.
                            iHeaderHeight = (int)(e.Graphics.MeasureString(dgvGridCol.HeaderText,
                                        dgvGridCol.InheritedStyle.Font ?? dataGridView.Font, iTmpWidth).Height) + 11;

                            // Save width and height of headers
                            arrColumnLefts.Add(iLeftMargin);
                            arrColumnWidths.Add(iTmpWidth);
                            arrIsButton.Add(false);
                            iLeftMargin += iTmpWidth;
                        }
                        else
                        {
                            // Placeholders keep the three lists aligned with grid column and cell
                            // indexes, which the cell loop relies on.
                            arrColumnLefts.Add(0);
                            arrColumnWidths.Add(0);
                            arrIsButton.Add(true);
                        }
                    }
                }
                //Loop till all the grid rows not get printed
                while (iRow <= dataGridView.Rows.Count - 1)
                {
                    DataGridViewRow GridRow = dataGridView.Rows[iRow];

                    //Set the cell height
                    iCellHeight = GridRow.Height + 5;
                    int iCount = 0;
                    //Check whether the current page settings allows more rows to print
                    if (iTopMargin + iCellHeight >= e.MarginBounds.Height + e.MarginBounds.Top)
                    {
                        bNewPage = true;
                        bFirstPage = false;
                        bMorePagesToPrint = true;
                        break;
                    }
                    else
                    {
                        // Title and date sit above the top margin on every page, then the column
                        // headers are drawn as grey boxes starting at the margin top.
                        if (bNewPage)
                        {
                            //Draw Header
                            e.Graphics.DrawString(tableText, new Font(dataGridView.Font, FontStyle.Bold),
                                    Brushes.Black, e.MarginBounds.Left,
                                    e.MarginBounds.Top - e.Graphics.MeasureString(tableText,
                                    new Font(dataGridView.Font, FontStyle.Bold), e.MarginBounds.Width).Height - 13);

                            // Date is right-aligned to the margin and drawn at the same height as
                            // the title.
                            String strDate = DateTime.Now.ToLongDateString() + " " +
                                DateTime.Now.ToShortTimeString();

                            //Draw Date
                            e.Graphics.DrawString(strDate, new Font(dataGridView.Font, FontStyle.Bold),
                                Brushes.Black, e.MarginBounds.Left + (e.MarginBounds.Width -
                                e.Graphics.MeasureString(strDate, new Font(dataGridView.Font, FontStyle.Bold),
                                e.MarginBounds.Width).Width), e.MarginBounds.Top -
                                e.Graphics.MeasureString(tableText, new Font(new Font(dataGridView.Font,
                                FontStyle.Bold), FontStyle.Bold), e.MarginBounds.Width).Height - 13);

                            //Draw Columns                 
                            iTopMargin = e.MarginBounds.Top;
                            foreach (DataGridViewColumn GridCol in dataGridView.Columns)
                            {
                                if (isPrintableColumn(GridCol))
                                {
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightGray),
                                        new Rectangle((int)arrColumnLefts[iCount], iTopMargin,
                                        (int)arrColumnWidths[iCount], iHeaderHeight));

                                    e.Graphics.DrawRectangle(Pens.Black, new Rectangle((int)arrColumnLefts[iCount],
                                        iTopMargin, (int)arrColumnWidths[iCount], iHeaderHeight));

                                    e.Graphics.DrawString(GridCol.HeaderText, (GridCol.InheritedStyle.Font ?? dataGridView.Font),
                                        new SolidBrush(GridCol.InheritedStyle.ForeColor),
                                        new RectangleF((int)arrColumnLefts[iCount], iTopMargin,
                                        (int)arrColumnWidths[iCount], iHeaderHeight), strFormat);
                                }
                                // Counts every grid column, printable or not, so iCount stays
                                // equal to the grid column index used in the lists.
                                iCount++;
                            }
                            bNewPage = false;
                            iTopMargin += iHeaderHeight;
                         }
                        // Cells are walked in grid column order, so iCount again matches the lists
                        // built on the first page.
                        iCount = 0;
                        //Draw Columns Contents
                            foreach (DataGridViewCell Cel in GridRow.Cells)
                            {
                                // Skips cells of non-printable columns; their lists hold only
                                // zero-width placeholders.
                                if (!arrIsButton[iCount])
                                {
                                    if (Cel.Value != null)
                                    {
                                        if (Cel.Value is Icon)
                                        {
                                            System.Drawing.Icon evtIcon = (System.Drawing.Icon)Cel.Value;
                                            // Icons are centred in their cell rather than drawn as
                                            // text.
                                            e.Graphics.DrawIcon(evtIcon, (int)arrColumnLefts[iCount] + (int)arrColumnWidths[iCount] / 2 - evtIcon.Width / 2, iTopMargin + iCellHeight / 2 - evtIcon.Height / 2);
                                        }
                                        else
                                        {
                                            Color textColor = Cel.InheritedStyle.ForeColor;
                                            // Right-aligned cells are the explorer value columns;
                                            // they print right-aligned in the colour recorded by
                                            // cellFormatting for this column and row, not the
                                            // style colour.
                                            if (Cel.InheritedStyle.Alignment == DataGridViewContentAlignment.MiddleRight)
                                            {
                                                strFormat.Alignment = StringAlignment.Far;
                                                textColor = getColor(iCount, iRow);
                                            }
                                            e.Graphics.DrawString(Cel.Value.ToString(), Cel.InheritedStyle.Font ?? dataGridView.Font,
                                                new SolidBrush(textColor), new RectangleF((int)arrColumnLefts[iCount],
                                                iTopMargin, (int)arrColumnWidths[iCount], iCellHeight), strFormat);
                                            // strFormat is shared by all cells and headers, so
                                            // alignment is set back to left after each cell.
                                            strFormat.Alignment = StringAlignment.Near;
                                        }
                                    }
                                    // Every printable cell gets a border, even when its value is
                                    // null.
                                    e.Graphics.DrawRectangle(Pens.Black, new Rectangle((int)arrColumnLefts[iCount],
                                        iTopMargin, (int)arrColumnWidths[iCount], iCellHeight));
                                }
                                iCount++;
                            }
                        iRow++;
                        iTopMargin += iCellHeight;
                    }
                }

                //If more lines exist, print another page.
                if (bMorePagesToPrint)
                {
                    // Tells PrintDocument to call PrintPage again for the rows still left.
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Without the dialog the document goes straight to the printer its settings currently
        /// name; with it, printing happens only after the user confirms.
        /// </summary>
        public void Print(bool showPrintDialog)
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.Document = printDoc;
            printDialog.UseEXDialog = true;

            //Get the Printer Dialog and said if the user click The Button Print or Cancel
            if (!showPrintDialog || DialogResult.OK == printDialog.ShowDialog())
            {
                // The table text names the print job.
                printDoc.DocumentName = tableText;
                printDoc.Print();
            }
        }

        /// <summary>
        /// Shows the same document in a preview window; BeginPrint resets the paging state for this
        /// run as for a real print.
        /// </summary>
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

        #endregion // printing
    }
}
