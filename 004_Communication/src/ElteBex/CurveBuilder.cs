/*
 * Records smoke-sensor process values that arrive as CAN frames into a SQL Server table. It keeps
 * the maximum value of each sensor both in memory and in a second table, and reads stored curves
 * back for a viewer. decodeMessage turns RSS process-data frames into ProcessValue objects and
 * hands them to storeAndCheck, which writes the row through storeData, updates maxima through
 * checkMaxData and storeMaxValue, and times the database round trip to raise or clear a timeout
 * error. Three SqlConnection fields, each paired with a status flag, are opened by openConnection
 * and reopened after a failed command, and every insert, update, delete and select runs while
 * holding a lock on its connection object. Whether an instance stores or only loads is fixed in
 * the constructor, which on the storing side also reloads the saved maxima and starts a background
 * thread that removes old curve rows every twelve hours.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using ELBENO;

namespace ElteBex
{
    /// <summary>
    /// Implements CommunicationDecoderInterface, but only decodeMessage does any work; the history,
    /// curve, class and command decoders are empty.
    /// </summary>
    public class CurveBuilder : CommunicationDecoderInterface
    {
        #region Definitions
        /// <summary>
        /// These values are written into the EntryType column. RssData and TempData mark curve rows
        /// in SecurusData, and MaxSmoke to MaxConta mark maximum rows in SecurusMaxData. The three
        /// max values must stay consecutive, because getMaxIdx and getType map them to maxValues
        /// indices 0 to 2 by subtracting MaxSmoke.
        /// </summary>
        public enum EntryType
        {
            RssData     = 0,
            TempData    = 1,
            MaxSmoke    = 2,
            MaxTemp     = 3,
            MaxConta    = 4,
        };
        /// <summary>
        /// Both tables share the same column layout; openConnection creates either one when it is
        /// missing.
        /// </summary>
        private static string processTableName = "SecurusData";
        private static string processMaxTableName = "SecurusMaxData";
        /// <summary>
        /// Enum.GetNames returns these names in value order, and they become the column names of
        /// both tables. The same numbers index columns, columnTypes and columnVals, so a new
        /// element needs a matching type at the same position. The loaders also rely on Smoke,
        /// Temperature and Contamination landing in val[0], val[1] and val[2].
        /// </summary>
        private enum ReqElement
        {
            ID = 0,
            DateTime,
            EntryType,
            Adapter,
            Awg,
            Rss,
            Smoke,
            Temperature,
            Contamination
        }

        /// <summary>
        /// Chosen in storeData. Curve rows are always inserted; a max row is inserted the first
        /// time a device has a maximum of that type and updated after that.
        /// </summary>
        private enum SQLReqType
        {
            None,
            Insert,
            Update
        }

        #endregion

        #region Fields
        /// <summary>
        /// Number of slots in the ring of recent store durations that storeAndCheck averages.
        /// </summary>
        private const int NR_DB_TIME = 11;
        // table name 
        private string[] columnNames;
        private ELBENO.ColumnType[] columnTypes;
        /// <summary>
        /// Receives, through CanMsgReceived, the RssMaxData frame built for each new or reset
        /// maximum.
        /// </summary>
        private SocketInterface clientSender;
        /// <summary>
        /// storeCurveData and loadCurveData are never both true; see the constructor.
        /// </summary>
        private bool storeCurveData;
        /// <summary>
        /// Age limit in days for curve rows. The delete thread reads it on each pass, and 0 turns
        /// the delete off.
        /// </summary>
        private int storeDays;
        /// <summary>
        /// Limit in seconds that the averaged store duration in storeAndCheck is compared against.
        /// </summary>
        private byte dbTimeout;
        /// <summary>
        /// Command timeout used when the stored maxima are loaded at startup and when the delete
        /// thread removes old rows.
        /// </summary>
        private ushort dbDelTimeout;
        private string connectionString;
        private bool loadCurveData;
        /// <summary>
        /// Used by storeAndCheck for both the curve write and the max checks, and by the public
        /// load overloads.
        /// </summary>
        private SqlConnection localConnectionCurve;
        /// <summary>
        /// Used for loading, resetting and deleting maxima.
        /// </summary>
        private SqlConnection localConnectionMax;
        /// <summary>
        /// Used only by the delete thread, so its long delete command runs on a separate
        /// connection.
        /// </summary>
        private SqlConnection localConnectionDel;
        /// <summary>
        /// Each flag is true only after its connection opened and both tables matched the expected
        /// structure. While a flag is false, the store, delete and load methods skip their commands
        /// and the data is dropped.
        /// </summary>
        private bool storeTableOkCurve;
        private bool storeTableOkMax;
        private bool storeTableOkDel;
        private SqlConnectionInterface sci;
        private DBColumn[] columns; 
        /// <summary>
        /// Scratch row reused by every storeData call, indexed by ReqElement.
        /// </summary>
        private string[] columnVals;
        private DBTable storeTable = null;
        private DBTable storeMaxTable = null;
        /// <summary>
        /// INSERT prefixes that end in "VALUES (", rebuilt after every successful openConnection.
        /// </summary>
        private string storeTableStr = "";
        private string storeMaxTableStr = "";
        private string columnSelectRss = "";
        private string columnSelectPT100 = "";
        private string columnSelectMaxVals = "";
        /// <summary>
        /// One dictionary per max EntryType, indexed by getMaxIdx, holding the record that set the
        /// current maximum for each device.
        /// </summary>
        private Dictionary<DeviceAddress, ProcessValue>[] maxValues = null;
        /// <summary>
        /// Most recent curve value per device, filled by storeData for RssData and TempData only.
        /// </summary>
        private Dictionary<DeviceAddress, ProcessValue> actValues = null;
        private Thread deleteCurveDataThread = null;
        /// <summary>
        /// Latch that makes sqlTimeoutError get called only when the timeout state changes.
        /// </summary>
        private bool timeoutError = false;

        /// <summary>
        /// Ring of the last eleven storeAndCheck durations in seconds, written at indices handed
        /// out by getNextTimeIdx.
        /// </summary>
        private double[] storedDBTime;
        private int storeIdx;
        /// <summary>
        /// Guards storeIdx in getNextTimeIdx.
        /// </summary>
        private object dbTimeLock = new Object();

        #endregion

        #region public methods
        /// <summary>
        /// curveData: the curves are licensed (the server stores them, a viewer shows them);
        /// loadCurveData: a viewer that loads curves, else the server that stores them.
        /// </summary>
        public CurveBuilder(SocketInterface clientSender, string connectionString, bool curveData, int storeDays,
                            byte dbTimeout, ushort dbDelTimeout, SqlConnectionInterface sci, bool loadCurveData)
        {
            this.clientSender = clientSender;
            // Storing and loading exclude each other. When curveData is true, loadCurveData picks
            // the role. When curveData is false, both flags are false, openConnection does nothing
            // and no database is touched.
            this.storeCurveData = curveData && !loadCurveData;
            this.loadCurveData = curveData && loadCurveData;
            this.storeDays = storeDays;
            this.dbTimeout = dbTimeout;
            this.dbDelTimeout = dbDelTimeout;
            this.sci = sci;

            // Column names come from ReqElement in value order: ID, DateTime, EntryType, Adapter,
            // Awg, Rss, Smoke, Temperature, Contamination.
            columnNames = Enum.GetNames(typeof(ReqElement));
            // One type per ReqElement in the same order: integers for ID through Rss, Real for the
            // three measured values.
            columnTypes = new ColumnType[] { ColumnType.Int, ColumnType.DateTime, ColumnType.Int, ColumnType.Int, ColumnType.Int,
                                             ColumnType.Int, ColumnType.Real, ColumnType.Real, ColumnType.Real };
            columns = SQLAccess.buildTableColumns(columnNames, columnTypes);
            columnVals = new string[columns.Length];
            // ID is passed as the key column of both table structures.
            string idName = columnNames[(int)ReqElement.ID];
            storeTable = SQLAccess.buildTableStructure(processTableName, columnNames, columnTypes, idName);
            storeMaxTable = SQLAccess.buildTableStructure(processMaxTableName, columnNames, columnTypes, idName);

            // select lists: time and values; for max values the address first
            string values = SQLAccess.buildSelectColumn(columns[(int)ReqElement.Smoke]) + ", "
                            + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Temperature]) + ", "
                            + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Contamination]);
            string time = SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]);
            // The curve select list yields DateTime, Smoke, Temperature and Contamination.
            // loadValues and loadLastValue read field 0 as the time and fields 1 to 3 into val[0]
            // to val[2].
            columnSelectRss = " " + time + ", " + values;
            // PT100 curves use the same columns; they differ only in the EntryType used in the
            // WHERE clause.
            columnSelectPT100 = columnSelectRss;
            // The max select list puts Adapter, Awg and Rss first, so loadMaxValues reads fields 0
            // to 2 as the address, 3 as the time and 4 to 6 as the values.
            columnSelectMaxVals = " " + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Adapter]) + ", "
                                  + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Awg]) + ", "
                                  + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Rss]) + ", " + time + ", " + values;

            // MaxConta - MaxSmoke + 1 = 4 - 2 + 1 = 3 dictionaries, for MaxSmoke, MaxTemp and
            // MaxConta.
            maxValues = new Dictionary<DeviceAddress, ProcessValue>[EntryType.MaxConta - EntryType.MaxSmoke + 1];
            for (int i = 0; i < maxValues.Length; i++)
            {
                maxValues[i] = new Dictionary<DeviceAddress, ProcessValue>();
            }
            actValues = new Dictionary<DeviceAddress, ProcessValue>();
            // Starts as eleven zeros, which pull the average down until every slot has been
            // written.
            storedDBTime = new double[NR_DB_TIME];

            // Opens the connections before the maxima below are loaded through localConnectionMax.
            setConnectionString(connectionString);

            if (storeCurveData)
            {
                for (int i = 0; i < maxValues.Length; i++)
                {
                    // Reloads each stored maximum into the cache and forwards it to clientSender
                    // without writing it back.
                    loadMaxValues(getType(i), ref localConnectionMax, ref storeTableOkMax, dbDelTimeout);
                }
                // As a background thread it does not keep the process alive on exit.
                deleteCurveDataThread = new Thread(DeleteCurveDataThread);
                deleteCurveDataThread.Name = "Delete Curve Data Thread";
                deleteCurveDataThread.IsBackground = true;
                deleteCurveDataThread.Start();
            }
        }

        /// <summary>
        /// Stops the delete thread with Thread.Abort. The connections stay open; closeConnections
        /// closes them.
        /// </summary>
        public void terminateConnectionsAndThreads()
        {
            try
            {
                if (deleteCurveDataThread != null)
                {
                    if (deleteCurveDataThread.IsAlive)
                    {
                        deleteCurveDataThread.Abort();
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " terminate exception CurveBuilder");
                Console.Out.WriteLine(DateTime.Now + " " + ex);
            }

        }

        /// <summary>
        /// Loops forever, and each pass waits 12 * 60 * 60 * 1000 = 43,200,000 ms first, so the
        /// first delete comes twelve hours after start. With storeDays 30, curve rows older than
        /// now minus 30 days are removed. Exceptions are logged and the loop goes on.
        /// </summary>
        private void DeleteCurveDataThread()
        {
            while (true)
            {
                try
                {
                    Thread.Sleep(12 * 60 * 60 * 1000);

                    if (storeDays != 0)
                    {
                        deleteData(DateTime.Now.AddDays(-1 * storeDays), ref localConnectionDel, ref storeTableOkDel, dbDelTimeout);
                    }
                }
                catch (Exception ext)
                {
                    Console.Out.WriteLine(DateTime.Now + " DeleteCurveDataThread" + ext);
                }
            }
        }

        /// <summary>
        /// Takes effect at the next pass of the delete thread.
        /// </summary>
        public void setStoreDays(int storeDays)
        {
            this.storeDays = storeDays;
        }

        /// <summary>
        /// Takes effect at the next storeAndCheck.
        /// </summary>
        public void setDBTimeout(byte dbTimeout)
        {
            this.dbTimeout = dbTimeout;
        }

        /// <summary>
        /// Takes effect at the next delete pass; open connections are not touched.
        /// </summary>
        public void setDBDelTimeout(ushort dbDelTimeout)
        {
            this.dbDelTimeout = dbDelTimeout;
        }

        /// <summary>
        /// Opens the curve connection in both roles. The max and delete connections are opened only
        /// on the storing side, so a viewer keeps just localConnectionCurve. openConnection closes
        /// any previous connection first.
        /// </summary>
        public void setConnectionString(string connectionString)
        {
            this.connectionString = connectionString;

            openConnection(ref localConnectionCurve, ref storeTableOkCurve);

            if (!loadCurveData)
            {
                openConnection(ref localConnectionMax, ref storeTableOkMax);
                openConnection(ref localConnectionDel, ref storeTableOkDel);
            }
        }

        /// <summary>
        /// Does nothing when the string is unchanged. Otherwise it closes all three connections and
        /// reopens the same set that setConnectionString would.
        /// </summary>
        public void changeConnectionString(string connectionString)
        {
            if (!this.connectionString.Equals(connectionString))
            {
                closeConnection(ref localConnectionCurve, ref storeTableOkCurve);
                closeConnection(ref localConnectionMax, ref storeTableOkMax);
                closeConnection(ref localConnectionDel, ref storeTableOkDel);

                this.connectionString = connectionString;

                openConnection(ref localConnectionCurve, ref storeTableOkCurve);

                if (!loadCurveData)
                {
                    openConnection(ref localConnectionMax, ref storeTableOkMax);
                    openConnection(ref localConnectionDel, ref storeTableOkDel);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the instance stores or loads. It replaces localConnection with a new
        /// connection, creates missing tables and sets storeTableOk only when both tables have the
        /// expected structure. On success it builds the INSERT prefixes, and in every case it
        /// reports the result to sci.
        /// </summary>
        private void openConnection(ref SqlConnection localConnection, ref bool storeTableOk)
        {
            if (storeCurveData || loadCurveData)
            {
                try
                {
                    // Any previous connection is closed before a new one is assigned through the
                    // ref parameter.
                    SQLAccess.closeConnection(localConnection);

                    // The flag starts true and is cleared by each failing step below, so true at
                    // the end means every step succeeded.
                    storeTableOk = true;

                    localConnection = SQLAccess.openConnection(connectionString);
                    // A null connection means the open failed; no table checks are attempted.
                    if (localConnection == null)
                    {
                        storeTableOk = false;
                    }
                    else
                    {
                        // is the table avaible and do we need to create it?
                        if (!SQLAccess.checkTableAvailable(storeTable, localConnection)) // create table
                        {
                            // A table created here should then pass the structure check just
                            // below.
                            SQLAccess.createTable(storeTable, localConnection);
                        }

                        // check table structure -> is the same?
                        if (!SQLAccess.isEqualTableStructure(storeTable, localConnection))
                        {
                            storeTableOk = false;
                        }

                        // The max table is checked only when the curve table passed.
                        if (storeTableOk)
                        {
                            // is the max table avaible and do we need to create it?
                            if (!SQLAccess.checkTableAvailable(storeMaxTable, localConnection)) // create table
                            {
                                SQLAccess.createTable(storeMaxTable, localConnection);
                            }

                            // check table structure -> is the same?
                            if (!SQLAccess.isEqualTableStructure(storeMaxTable, localConnection))
                            {
                                storeTableOk = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from opening, creating or checking leaves the flag false.
                    Console.Out.WriteLine(DateTime.Now + " openConnection " + ex);

                    storeTableOk = false;
                }

                if (storeTableOk)
                {
                    // The column list is requested starting at index 1, which matches storeData,
                    // whose value list also starts at column 1 and leaves out ID.
                    storeTableStr = "INSERT INTO [" + storeTable.tableName + "] (" + SQLAccess.getColumnString(storeTable, 1) + ") VALUES (";
                    storeMaxTableStr = "INSERT INTO [" + storeMaxTable.tableName + "] (" + SQLAccess.getColumnString(storeMaxTable, 1) + ") VALUES (";
                }
                else
                {
                    // After a failure it pauses one second before returning, which spaces out the
                    // reopen attempts that callers make whenever they find their connection null.
                    Thread.Sleep(1000);
                }
                // Reports the state on success as well, so an earlier server error is cleared.
                sci.sqlServerError(!storeTableOk);
            }
        }

        /// <summary>
        /// Only RssProcessData and RssProcessData2 frames from RSS devices with rc ComOk are
        /// stored, and only on the storing side. Every other frame is ignored, and true is returned
        /// in every case.
        /// </summary>
        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            if (storeCurveData)
            {
                if ((rc == ComErrCodes.ComOk) && (devAddr.devId == CommunicationHandler.MuxDevId.RssDevId))
                {
                    switch (muxId)
                    {
                        case CommunicationHandler.MuxPdoFrame.RssProcessData:
                        case CommunicationHandler.MuxPdoFrame.RssProcessData2:
                            {
                                ProcessValue pv = new ProcessValue();
                                pv.dt = DateTime.Now;

                                if (muxId == CommunicationHandler.MuxPdoFrame.RssProcessData)
                                {
                                    // DATA[2] is read as an unsigned byte, 0 to 255.
                                    pv.val[0] = float.Parse(canMsg.DATA[2].ToString());
                                    // DATA[3] is reinterpreted as a signed byte before parsing, so
                                    // 0xF6 gives -10 and the range is -128 to 127.
                                    pv.val[1] = float.Parse(((sbyte)canMsg.DATA[3]).ToString());
                                    pv.val[2] = float.Parse(canMsg.DATA[4].ToString());

                                    // Saved as RssData, which loadValues selects when isPT100 is
                                    // false.
                                    storeAndCheck(EntryType.RssData, devAddr, pv);
                                }
                                else if (muxId == CommunicationHandler.MuxPdoFrame.RssProcessData2)
                                {
                                    // The second frame carries only a 16-bit temperature built
                                    // from DATA[2] and DATA[3]. Smoke and contamination are set to
                                    // 0, and checkMaxData still compares those zeros against the
                                    // cached maxima.
                                    pv.val[0] = float.Parse("0");
                                    pv.val[1] = float.Parse(CommunicationUtil.buildShortRegisterValue(canMsg.DATA[2], canMsg.DATA[3]).ToString());
                                    pv.val[2] = float.Parse("0");

                                    // Saved as TempData, which loadValues selects when isPT100 is
                                    // true.
                                    storeAndCheck(EntryType.TempData, devAddr, pv);
                                }

                            } break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Advances storeIdx under dbTimeLock and wraps it at NR_DB_TIME. Because storeIdx starts
        /// at 0, calls return 1, 2, … 10, 0, 1, so slot 0 is first written on the eleventh call.
        /// </summary>
        private int getNextTimeIdx()
        {
            bool lockTaken = false;
            int idx;
            try
            {
                Monitor.Enter(dbTimeLock, ref lockTaken);
                storeIdx++;
                if (storeIdx >= NR_DB_TIME)
                {
                    storeIdx = 0;
                }
                idx = storeIdx;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(dbTimeLock);
                }
            }

            return idx;
        }

        public void storeAndCheck(EntryType type, DeviceAddress devAddr, ProcessValue pv)
        {
            // The measured time covers the curve write and all max checks, both on
            // localConnectionCurve, and includes any reconnect and its one-second pause.
            DateTime n1 = DateTime.Now;

            // store process value
            storeData(type, devAddr, pv, ref localConnectionCurve, ref storeTableOkCurve);

            // check if its a better sensor value

            checkMaxData(devAddr, pv, ref localConnectionCurve, ref storeTableOkCurve);

            DateTime n2 = DateTime.Now;

            TimeSpan ts = n2 - n1;

            double seconds = ts.TotalSeconds;

            // Overwrites the oldest of the eleven slots.
            storedDBTime[getNextTimeIdx()] = seconds; // store only the last NR_DB_TIME values

            double avg = 0;
            int maxIdx = 0;
            // Finds the single largest sample (the first one on ties) so that one slow call cannot
            // trip the timeout.
            double maxVal = storedDBTime[0];
            for (int i = 1; i < NR_DB_TIME; i++)
            {
                if (storedDBTime[i] > maxVal)
                {
                    maxIdx = i;
                    maxVal = storedDBTime[i];
                }

            }

            // Sums the other ten samples.
            for (int i = 0; i < NR_DB_TIME; i++)
            {
                if (i != maxIdx)
                {
                    avg += storedDBTime[i];
                }
            }
            // Example: ten samples of 0.3 s and one of 12 s drop the 12 and give 3.0 / 10 = 0.3.
            // After only two stores of 8 s each, one 8 is dropped and the zeros still count, so
            // the average is 8 / 10 = 0.8.
            avg = avg / (NR_DB_TIME -1);

            // dbTimeout is in whole seconds. Every store over the limit is logged, but
            // sqlTimeoutError(true) is called only on the change to the error state.
            if (avg > dbTimeout)
            {
                Console.Out.WriteLine(DateTime.Now + " storeAndCheck for " + devAddr.ToString() + " needed seconds: " + ts.TotalSeconds + " avg: " + avg + " timeout: " + dbTimeout);
                if (!timeoutError)
                {
                    sci.sqlTimeoutError(true);
                    timeoutError = true;
                }
            }
            else
            {
                // sqlTimeoutError(false) is called once, when the average drops back to the limit
                // or below.
                if (timeoutError)
                {
                    sci.sqlTimeoutError(false);
                    timeoutError = false;
                }
            }

        }

        /// <summary>
        /// Builds one INSERT or UPDATE from devAddr and pv and runs it under a lock on
        /// localConnection. A null connection is opened first, and while storeTableOk is false
        /// nothing is written. A failed command clears the flag, reports the error and reconnects.
        /// </summary>
        public void storeData(EntryType type, DeviceAddress devAddr, ProcessValue pv, ref SqlConnection localConnection, ref bool storeTableOk)
        {
            // try to store data
            SQLReqType sqlReqType = SQLReqType.None;
            string cmd = "";
            bool isMaxType = false;

            if (localConnection == null)
            {
                openConnection(ref localConnection, ref storeTableOk);
            }

            if (storeTableOk)
            {
                // Timestamps before the year 2000, such as an unset DateTime in year 1, are
                // replaced by the current time.
                if (pv.dt.Year < 2000)
                {
                    pv.dt = DateTime.Now;
                }

                // Only curve values become the device's current value; writing a maximum leaves
                // actValues unchanged.
                if ((type == EntryType.RssData) || (type == EntryType.TempData))
                {
                    setActValue(devAddr, pv);
                }

                string columnValStr = "";
                // ID is never sent, because both value loops start at index 1.
                columnVals[(int)ReqElement.ID] = "";
                columnVals[(int)ReqElement.DateTime] = SQLAccess.dateToSQLDate(pv.dt);
                columnVals[(int)ReqElement.EntryType] = ((int)type).ToString();
                columnVals[(int)ReqElement.Adapter] = devAddr.adapterId.ToString();
                columnVals[(int)ReqElement.Awg] = devAddr.macId.ToString();
                columnVals[(int)ReqElement.Rss] = devAddr.sensorId.ToString();
                columnVals[(int)ReqElement.Smoke] = pv.val[0].ToString();
                columnVals[(int)ReqElement.Temperature] = pv.val[1].ToString();
                columnVals[(int)ReqElement.Contamination] = pv.val[2].ToString();

                switch (type)
                {
                    case EntryType.RssData:
                    case EntryType.TempData:
                        {
                            sqlReqType = SQLReqType.Insert;
                        } break;

                    case EntryType.MaxSmoke:
                    case EntryType.MaxTemp:
                    case EntryType.MaxConta:
                        {
                            isMaxType = true;
                            // The cache is checked before storeMaxValue updates it. So the first
                            // maximum for a device and type is inserted, and later ones update
                            // that row.
                            if (getMaxValue(type, devAddr) == null)
                            {
                                sqlReqType = SQLReqType.Insert;
                            }
                            else
                            {
                                sqlReqType = SQLReqType.Update;
                            }
                        } break;
                }

                switch (sqlReqType)
                {
                    case SQLReqType.Insert:
                        {
                            // Values for columns 1 to 8 are joined in column order, the same order
                            // as the column list in storeTableStr and storeMaxTableStr.
                            for (int i = 1; i < columns.Length; i++)
                            {
                                if (i > 1)
                                {
                                    columnValStr += ",";
                                }
                                columnValStr += SQLAccess.buildValStr(columnVals[i], columns[i]);
                            }

                            cmd = storeTableStr + columnValStr + ")";

                            if (isMaxType)
                            {
                                // Max rows go to SecurusMaxData; the curve command built above is
                                // replaced.
                                cmd = storeMaxTableStr + columnValStr + ")"; ;
                            }

                        } break;

                    case SQLReqType.Update:
                        {
                            // to update
                            cmd = "UPDATE [" + storeTable.tableName + "] SET ";
                            if (isMaxType)
                            {
                                cmd = "UPDATE [" + storeMaxTable.tableName + "] SET ";
                            }
                            // Sets DateTime first, then jumps i to Rss, so the loop's i++ resumes
                            // at Smoke. The SET list becomes DateTime, Smoke, Temperature,
                            // Contamination, with a comma before every entry except the first.
                            for (int i = 1; i < columns.Length; i++)
                            {
                                if (i == (int)ReqElement.DateTime)
                                {
                                    cmd += SQLAccess.buildUpdateColumn(columnVals[i], columns[i]);
                                    // skip entry type and address elements
                                    i = (int)ReqElement.Rss;
                                }
                                else
                                {
                                    cmd += ",";
                                    cmd += SQLAccess.buildUpdateColumn(columnVals[i], columns[i]);
                                }
                            }

                            // Selects the row of this device and max type by Adapter, Awg, Rss and
                            // EntryType, the same fields the insert wrote.
                            cmd = cmd + " WHERE (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Adapter])
                                                                                + " = " + devAddr.adapterId + ") AND ("
                                                                                + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Awg])
                                                                                + " = " + devAddr.macId + ") AND ("
                                                                                + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Rss])
                                                                                + " = " + devAddr.sensorId + ") AND ("
                                                                                + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType])
                                                                                + " = " + (int)type + ") ";

                        } break;
                }

                ELBENO.ErrorCode rc = ELBENO.ErrorCode.SQL_OK;
                // Locking the connection object keeps this command from running at the same time
                // as another locked command on the same connection.
                lock (localConnection)
                {
                    rc = SQLAccess.nonQueryRet(cmd, localConnection, false, -1);
                }

                if (rc != ELBENO.ErrorCode.SQL_OK)
                {
                    // The flag is cleared and reported before reconnecting.
                    storeTableOk = false;
                    sci.sqlServerError(!storeTableOk);

                    localConnection = SQLAccess.closeConnection(localConnection);

                    // If closeConnection returned null, a new connection is opened at once; that
                    // may pause one second and leaves the flag set to the result of the reopen.
                    if (localConnection == null)
                    {
                        openConnection(ref localConnection, ref storeTableOk);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only RssData and TempData rows older than start; the max table is not touched.
        /// timeout is passed on as the command timeout. A failure is handled the same way as in
        /// storeData.
        /// </summary>
        public void deleteData(DateTime start, ref SqlConnection localConnection, ref bool storeTableOk, int timeout)
        {
            // try to delete data
            string cmd = "";

            // open connection?
            if (localConnection == null)
            {
                openConnection(ref localConnection, ref storeTableOk);
            }

            if (storeTableOk)
            {
                cmd = "DELETE FROM [" + storeTable.tableName + "] WHERE (" +
                      SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) + " < " +
                      SQLAccess.buildValStr(SQLAccess.dateToSQLDate(start), columns[(int)ReqElement.DateTime]) + ") AND ((" +
                      SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) + " = " + (int)EntryType.RssData + ") OR(" +
                      SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) + " = " + (int)EntryType.TempData + ") )";

                ELBENO.ErrorCode rc = ELBENO.ErrorCode.SQL_OK;
                lock (localConnection)
                {
                    rc = SQLAccess.nonQueryRet(cmd, localConnection, true, timeout);
                }

                if (rc != ELBENO.ErrorCode.SQL_OK)
                {
                    storeTableOk = false;
                    sci.sqlServerError(!storeTableOk);

                    localConnection = SQLAccess.closeConnection(localConnection);

                    if (localConnection == null)
                    {
                        openConnection(ref localConnection, ref storeTableOk);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every MaxSmoke, MaxTemp and MaxConta row from the max table. On failure the
        /// connection is closed but not reopened here, unlike storeData and deleteData.
        /// </summary>
        public void deleteMaxData(ref SqlConnection localConnection, ref bool storeTableOk)
        {
            // try to delete data
            string cmd = "";

            // open connection?
            if (localConnection == null)
            {
                openConnection(ref localConnection, ref storeTableOk);
            }

            if (storeTableOk)
            {
                cmd = "DELETE FROM [" + storeMaxTable.tableName +
                      "] WHERE ((" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) + " = " + (int)EntryType.MaxSmoke + ") OR(" +
                      SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) + " = " + (int)EntryType.MaxTemp + ") OR(" +
                      SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) + " = " + (int)EntryType.MaxConta + ") )";

                ELBENO.ErrorCode rc = ELBENO.ErrorCode.SQL_OK;
                lock (localConnection)
                {
                    rc = SQLAccess.nonQueryRet(cmd, localConnection, true, -1);
                }

                if (rc != ELBENO.ErrorCode.SQL_OK)
                {
                    storeTableOk = false;
                    sci.sqlServerError(!storeTableOk);

                    localConnection = SQLAccess.closeConnection(localConnection);
                }
            }
        }

        /// <summary>
        /// Compares val[i] with the same value of the cached record for the i-th max type: val[0]
        /// with MaxSmoke, val[1] with MaxTemp, val[2] with MaxConta. A larger value, or a device
        /// with no cached maximum, stores the whole pv as the new record. Equal values keep the old
        /// one.
        /// </summary>
        private void checkMaxData(DeviceAddress devAddr, ProcessValue pv, ref SqlConnection localConnection, ref bool storeTableOk)
        {
            // pv contains rss, temp and cont values

            if (localConnection == null)
            {
                openConnection(ref localConnection, ref storeTableOk);
            }

            for (int i = 0; i < maxValues.Length; i++)
            {
                EntryType type = getType(i);

                ProcessValue maxPv = getMaxValue(type, devAddr);
                if (maxPv != null)
                {
                    // Example: with a cached MaxTemp record of temperature 40, a new pv with
                    // temperature 42 and smoke 3 becomes the MaxTemp record, smoke 3 included. The
                    // same ProcessValue object can then be held by actValues and by several max
                    // dictionaries.
                    if (pv.val[i] > maxPv.val[i])
                    {
                        storeMaxValue(type, devAddr, pv, ref localConnection, ref storeTableOk);
                        continue;
                    }
                }
                else
                {
                    storeMaxValue(type, devAddr, pv, ref localConnection, ref storeTableOk);
                }
            }
        }
        #endregion

        #region other not used functions
        /// <summary>
        /// These message kinds are ignored.
        /// </summary>
        public void decodeHistoryMsg(CanMsg canMsg)
        {
            // do nothing here
        }
        public void decodeCurveMsg(CanMsg canMsg)
        {
            // do nothing here
        }
        public void decodeClassMsg(CanMsg canMsg)
        {
            // do nothing here
        }
        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {

        }
        #endregion

        #region delete commands
        /// <summary>
        /// Clears the cache first, then the table rows through localConnectionMax. A viewer has no
        /// effect.
        /// </summary>
        public void deleteStoredData()
        {
            if (storeCurveData)
            {
                // delete max values
                deleteInternalMaxData();
                deleteMaxData(ref localConnectionMax, ref storeTableOkMax);
            }
        }
        /// <summary>
        /// Empties all three max dictionaries; the table rows stay.
        /// </summary>
        private void deleteInternalMaxData()
        {
            if (storeCurveData)
            {
                for (int i = maxValues.Length, j = 0; j < i; ++j)
                {
                    Dictionary<DeviceAddress, ProcessValue> tmps = maxValues[j];
                    tmps.Clear();
                }
            }
        }
        #endregion

        #region connection availability commands
        /// <summary>
        /// Only the storing side closes the connection itself, but the flag is cleared in both
        /// roles. A viewer's connection therefore stays non-null with a false flag, and its loads
        /// return nothing until openConnection runs again.
        /// </summary>
        public void closeConnection(ref SqlConnection localConnection, ref bool storeTableOk)
        {
            if (storeCurveData)
            {
                localConnection = SQLAccess.closeConnection(localConnection);
            }
            storeTableOk = false;
        }

        /// <summary>
        /// Closes the curve, max and delete connections in that order.
        /// </summary>
        public void closeConnections()
        {
            closeConnection(ref localConnectionCurve, ref storeTableOkCurve);
            closeConnection(ref localConnectionMax, ref storeTableOkMax);
            closeConnection(ref localConnectionDel, ref storeTableOkDel);
        }

        #endregion 

        #region load current values
        /// <summary>
        /// Uses localConnectionCurve and its flag.
        /// </summary>
        public bool isDataBeforeAvailable(bool isPT100, DeviceAddress devAddr, DateTime start, ushort dbDelTimeout)
        {
            return isDataBeforeAvailable(isPT100, devAddr, start,ref localConnectionCurve, ref storeTableOkCurve, dbDelTimeout);
        }

        /// <summary>
        /// Returns true when at least one row of the chosen curve type for this device is older
        /// than start. Only whether a row exists matters, so the ascending order of TOP 1 does not
        /// change the result. Exceptions and a false flag give false.
        /// </summary>
        public bool isDataBeforeAvailable(bool isPT100, DeviceAddress devAddr, DateTime start, ref SqlConnection localConnection, ref bool storeTableOk, ushort dbDelTimeout)
        {
            bool dataExist = false;
            string cmd = "";
            string columnSelect;

            try
            {
                if (localConnection == null)
                {
                    openConnection(ref localConnection, ref storeTableOk);
                }

                if (storeTableOk)
                {
                    EntryType type;
                    // PT100 curves are TempData rows; the select list is the same in both
                    // branches.
                    if (isPT100)
                    {
                        columnSelect = columnSelectPT100;
                        type = EntryType.TempData;
                    }
                    else
                    {
                        columnSelect = columnSelectRss;
                        type = EntryType.RssData;
                    }

                    cmd = "SELECT TOP 1 " + columnSelect + " FROM [" + storeTable.tableName +
                          "] WHERE (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) +
                          " < " + SQLAccess.buildValStr(SQLAccess.dateToSQLDate(start), columns[(int)ReqElement.DateTime]) +
                          ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Adapter]) +
                          " = " + devAddr.adapterId +
                          ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Awg]) +
                          " = " + devAddr.macId +
                          ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Rss]) +
                          " = " + devAddr.sensorId +
                          ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) +
                          " = " + (int)type +
                          ")  ORDER BY " + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]);

                    lock (localConnection)
                    {
                        SqlDataReader myReader = SQLAccess.answerQuery(cmd, localConnection, (int)dbDelTimeout);

                        // Reading to the end of the reader only sets the flag; TOP 1 returns at
                        // most one row.
                        while (myReader.Read())
                        {
                            dataExist = true;
                        }
                        myReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " isDataBeforeAvailable " + ex);

                dataExist = false;
            }

            return dataExist;
        }

        /// <summary>
        /// Uses localConnectionCurve and its flag.
        /// </summary>
        public List<ProcessValue> loadValues(bool isPT100, DeviceAddress devAddr, DateTime start, DateTime end, ushort dbDelTimeout)
        {
            return loadValues(isPT100, devAddr, start, end, ref localConnectionCurve, ref storeTableOkCurve, dbDelTimeout);
        }

        /// <summary>
        /// Returns the curve of one device and type for [start, end]. The list starts with the
        /// latest row before start, moved to start, then holds every row in the window in time
        /// order, and ends with one extra entry that is filled by ProcessValue.copyValue with end.
        /// If both queries find nothing, or an exception occurs, the list is empty.
        /// </summary>
        public List<ProcessValue> loadValues(bool isPT100, DeviceAddress devAddr, DateTime start, DateTime end, ref SqlConnection localConnection, ref bool storeTableOk, ushort dbDelTimeout)
        {
            List<ProcessValue> pvList = new List<ProcessValue>();

            try
            {
                if (localConnection == null)
                {
                    openConnection(ref localConnection, ref storeTableOk);
                }

                if (storeTableOk)
                {
                    string cmd;
                    string columnSelect;
                    EntryType type;

                    if (isPT100)
                    {
                        columnSelect = columnSelectPT100;
                        type = EntryType.TempData;
                    }
                    else
                    {
                        columnSelect = columnSelectRss;
                        type = EntryType.RssData;
                    }

                    // Pass 0 fetches the point just before the window and pass 1 fetches the
                    // window itself, both into the same list.
                    for (int loopCnts = 0; loopCnts < 2; loopCnts++)
                    {
                        // ORDER BY … DESC with TOP 1 picks the newest row older than start.
                        if (loopCnts == 0)
                        {
                            // select first value befor start 
                            // read data from db
                            cmd = "SELECT TOP 1 " + columnSelect + " FROM [" + storeTable.tableName +
                                  "] WHERE (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) +
                                  " < " + SQLAccess.buildValStr(SQLAccess.dateToSQLDate(start), columns[(int)ReqElement.DateTime]) +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Adapter]) +
                                  " = " + devAddr.adapterId +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Awg]) +
                                  " = " + devAddr.macId +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Rss]) +
                                  " = " + devAddr.sensorId +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) +
                                  " = " + (int)type +
                                  ")  ORDER BY " + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) + " DESC";
                        }
                        else
                        {
                            // read data from db
                            cmd = "SELECT " + columnSelect + " FROM [" + storeTable.tableName +
                                  "] WHERE (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) +
                                  " >= " + SQLAccess.buildValStr(SQLAccess.dateToSQLDate(start), columns[(int)ReqElement.DateTime]) +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) +
                                  " <= " + SQLAccess.buildValStr(SQLAccess.dateToSQLDate(end), columns[(int)ReqElement.DateTime]) +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Adapter]) +
                                  " = " + devAddr.adapterId +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Awg]) +
                                  " = " + devAddr.macId +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Rss]) +
                                  " = " + devAddr.sensorId +
                                  ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) +
                                  " = " + (int)type +
                                  ")  ORDER BY " + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]);
                        }

                        lock (localConnection)
                        {
                            SqlDataReader myReader = SQLAccess.answerQuery(cmd, localConnection, (int)dbDelTimeout);

                            while (myReader.Read())
                            {
                                ProcessValue pv = new ProcessValue();

                                // Field 0 is DateTime; fields 1 to 3 fill val[0] to val[2] in
                                // select-list order.
                                for (int i = 0; i < myReader.FieldCount; i++)
                                {
                                    if (i == 0)
                                    {
                                        pv.dt = (DateTime)SQLAccess.sqlDateToDate(myReader[i].ToString());
                                    }
                                    else
                                    {
                                        pv.val[i - 1] = float.Parse(myReader[i].ToString());
                                    }
                                }

                                pvList.Add(pv);

                            }
                            myReader.Close();

                            // Runs after the window query; the list may already hold the row from
                            // pass 0.
                            if (loopCnts > 0)
                            {
                                // The early return leaves the lock and the method at once.
                                if (pvList.Count == 0) // no values in this interval?
                                    return new List<ProcessValue>();

                                // insert first value of real interval
                                pvList.Add(new ProcessValue());
                                // Only a row from pass 0 can be older than start. Example: rows at
                                // 09:55, 10:05 and 10:20 with start 10:00 and end 11:00 give
                                // 10:00, 10:05, 10:20 and then the appended entry.
                                if (pvList[0].dt < start)// store the first value
                                {
                                    pvList[0].dt = start;
                                }
                                // The appended last entry is given to copyValue together with the
                                // former last row and end.
                                ProcessValue.copyValue(pvList[pvList.Count - 1], pvList[pvList.Count - 2], end);
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " loadValues " + ex);

                pvList = new List<ProcessValue>();
            }

            return pvList;
        }

        /// <summary>
        /// Returns the newest RssData or TempData row for the device, or null when there is none,
        /// the flag is false or the query throws. columnSelect begins with a space, so "TOP 1" is
        /// still separated from the first column.
        /// </summary>
        public ProcessValue loadLastValue(DeviceAddress devAddr, ref SqlConnection localConnection, ref bool storeTableOk, ushort dbDelTimeout)
        {
            ProcessValue pv = null;
            string columnSelect;

            try
            {
                if (localConnection == null)
                {
                    openConnection(ref localConnection, ref storeTableOk);
                }

                if (storeTableOk)
                {
                    columnSelect = columnSelectRss;

                    // read data from db
                    string cmd = "SELECT TOP 1" + columnSelect + " FROM [" + storeTable.tableName +
                          "] WHERE (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Adapter]) +
                          " = " + devAddr.adapterId +
                          ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Awg]) +
                          " = " + devAddr.macId +
                          ") AND (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.Rss]) +
                          " = " + devAddr.sensorId +
                          ") AND((" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) +
                          " = " + (int)EntryType.RssData +
                          ") OR  (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) +
                          " = " + (int)EntryType.TempData +
                          "))  ORDER BY " + SQLAccess.buildSelectColumn(columns[(int)ReqElement.DateTime]) + " DESC";

                    lock (localConnection)
                    {
                        SqlDataReader myReader = SQLAccess.answerQuery(cmd, localConnection, (int)dbDelTimeout);

                        while (myReader.Read())
                        {
                            pv = new ProcessValue();

                            for (int i = 0; i < myReader.FieldCount; i++)
                            {
                                if (i == 0)
                                {
                                    pv.dt = (DateTime)SQLAccess.sqlDateToDate(myReader[i].ToString());
                                }
                                else
                                {
                                    pv.val[i - 1] = float.Parse(myReader[i].ToString());
                                }

                            }
                        }
                        myReader.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " loadLastValue " + ex);

                pv = null;
            }
            
            return pv;
        }

        #endregion

        #region max value

        /// <summary>
        /// Maps MaxSmoke, MaxTemp and MaxConta to 0, 1 and 2. Only these three types give a valid
        /// maxValues index.
        /// </summary>
        private int getMaxIdx(EntryType type)
        {
            return ((int)type - (int)EntryType.MaxSmoke);
        }

        /// <summary>
        /// Inverse of getMaxIdx: 0, 1 and 2 give MaxSmoke, MaxTemp and MaxConta.
        /// </summary>
        private EntryType getType(int i)
        {
            return ((EntryType)((int)EntryType.MaxSmoke + i));
        }

        /// <summary>
        /// Returns the cached maximum record of one max type for the device, or null when none is
        /// cached. type must be a max type.
        /// </summary>
        public ProcessValue getMaxValue(EntryType type, DeviceAddress devAddr)
        {
            ProcessValue pv = null;

            if (!maxValues[getMaxIdx(type)].TryGetValue(devAddr, out pv))
            {
                pv = null;
            }

            return pv;
        }
        /// <summary>
        /// Returns the latest curve value stored for the device, or null when none has been stored
        /// yet.
        /// </summary>
        public ProcessValue getActValue(DeviceAddress devAddr)
        {
            ProcessValue pv = null;

            if (!actValues.TryGetValue(devAddr, out pv))
            {
                pv = null;
            }

            return pv;
        }

        /// <summary>
        /// Replaces the entry of a known device and adds one for a new device, so the dictionary
        /// never holds duplicate keys.
        /// </summary>
        public void setActValue(DeviceAddress devAddr, ProcessValue actVals)
        {
            ProcessValue pv = getActValue(devAddr);
            if (pv != null)
            {
                actValues[devAddr] = actVals;
            }
            else
            {
                actValues.Add(devAddr, actVals);
            }
        }

        /// <summary>
        /// Writes the maximum to the database, then updates the cache and notifies clientSender.
        /// </summary>
        public void storeMaxValue(EntryType type, DeviceAddress devAddr, ProcessValue maxVals, ref SqlConnection localConnection, ref bool storeTableOk)
        {
            storeMaxValue(type, devAddr, maxVals, true, ref localConnection, ref storeTableOk);
        }
        // set maxposition in db

        public void storeMaxValue(EntryType type, DeviceAddress devAddr, ProcessValue maxVals, bool storeToDB, ref SqlConnection localConnection, ref bool storeTableOk)
        {
            // The database write must come before the cache update, because storeData reads the
            // cache to choose between INSERT and UPDATE.
            if (storeToDB)
            {
                storeData(type, devAddr, maxVals, ref localConnection, ref storeTableOk);
            }

            // store array of value
            ProcessValue pv = getMaxValue(type, devAddr);
            if (pv != null)
            {
                maxValues[getMaxIdx(type)][devAddr] = maxVals;
            }
            else
            {
                maxValues[getMaxIdx(type)].Add(devAddr, maxVals);
            }

            // store to the hmi
            CanMsg canMsg = toCanMsg(type, devAddr, maxVals);

            // Every new maximum, including those replayed by loadMaxValues, is forwarded as an
            // RssMaxData frame.
            clientSender.CanMsgReceived(canMsg, 0, null);
        }

        /// <summary>
        /// Replaces the cache of one max type with the rows stored in the max table and forwards
        /// each one through storeMaxValue without writing it back. Returns false only when an
        /// exception occurs; a false flag returns true with nothing loaded.
        /// </summary>
        public bool loadMaxValues(EntryType type, ref SqlConnection localConnection, ref bool storeTableOk, ushort dbDelTimeout)
        {
            bool dataLoaded = true;
            string cmd;
            string columnSelect;

            try
            {
                if (localConnection == null)
                {
                    openConnection(ref localConnection, ref storeTableOk);
                }

                if (storeTableOk)
                {
                    // read data from db
                    object lockVal = localConnection;
                    {
                        // The cache for this type is cleared before the query, so a failing query
                        // leaves it empty.
                        maxValues[getMaxIdx(type)].Clear();

                        columnSelect = columnSelectMaxVals;

                        // read data from db
                        cmd = "SELECT " + columnSelect + " FROM [" + storeMaxTable.tableName +
                              "] WHERE (" + SQLAccess.buildSelectColumn(columns[(int)ReqElement.EntryType]) +
                              " = " + (int)type +
                              ")";

                        lock (lockVal)
                        {
                            SqlDataReader myReader = SQLAccess.answerQuery(cmd, localConnection, (int)dbDelTimeout);

                            while (myReader.Read())
                            {
                                ProcessValue pv = new ProcessValue();

                                int adapterId = 0;
                                int awg = 0;
                                int sensor = 0;
                                for (int i = 0; i < myReader.FieldCount; i++)
                                {
                                    switch (i)
                                    {
                                        // Fields 0 to 2 are Adapter, Awg and Rss, in the order of
                                        // columnSelectMaxVals.
                                        case 0:
                                            {
                                                adapterId = (int.Parse(myReader[i].ToString()));
                                            } break;
                                        case 1:
                                            {
                                                awg = (int.Parse(myReader[i].ToString()));
                                            } break;
                                        case 2:
                                            {
                                                sensor = (int.Parse(myReader[i].ToString()));
                                            } break;
                                        case 3:
                                            {
                                                pv.dt = (DateTime)SQLAccess.sqlDateToDate(myReader[i].ToString());
                                            } break;
                                        // Fields 4 to 6 are Smoke, Temperature and Contamination,
                                        // stored in val[0] to val[2].
                                        default:
                                            {
                                                pv.val[i - 4] = float.Parse(myReader[i].ToString());
                                            } break;
                                    }
                                }

                                // The address is rebuilt with the RSS device id; storeToDB false
                                // keeps the row from being written back to the table it was read
                                // from.
                                storeMaxValue(type, new DeviceAddress((byte)adapterId, (uint)awg, CommunicationHandler.MuxDevId.RssDevId, sensor), pv, false, ref localConnection, ref storeTableOk);
                            }
                            myReader.Close();
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " loadMaxValues " + ex);

                dataLoaded = false;
            }

            return dataLoaded;
        }

        /// <summary>
        /// Builds a seven-byte RssMaxData frame: DATA[2] is the max index 0 to 2, DATA[3] smoke,
        /// DATA[4] and DATA[5] a 16-bit temperature, DATA[6] contamination.
        /// </summary>
        public CanMsg toCanMsg(EntryType type, DeviceAddress devAddr, ProcessValue maxVals)
        {
            // build messages
            CanMsg canMsg = new CanMsg(devAddr.adapterId);

            CommunicationHandler.buildMsgHeader(canMsg, devAddr, CommunicationHandler.MuxPdoFrame.RssMaxData);

            CommunicationHandler.setMsgDataHeader(canMsg);

            // getMaxIdx gives 0 for MaxSmoke, 1 for MaxTemp and 2 for MaxConta.
            canMsg.DATA[2] = (byte)getMaxIdx(type);
            // data field
            canMsg.DATA[3] = (byte)maxVals.val[0]; // smoke
            // The float is cast to Int16 before it is split into two bytes; the cast drops the
            // fraction, so 37.8 becomes 37 and -3.6 becomes -3.
            CommunicationUtil.buildBytesFromRegisterValue(canMsg.DATA, 4, (System.Int16)maxVals.val[1]); // temp
            canMsg.DATA[6] = (byte)maxVals.val[2]; // contamination

            // LEN 7 covers DATA[0] to DATA[6], the two header bytes plus five data bytes.
            canMsg.LEN = 7;

            return canMsg;
        }

        /// <summary>
        /// Writes every cached maximum to ci, iterating a copy of each dictionary. A failed write
        /// ends only the loop over the current type; the next type is still tried.
        /// </summary>
        public void sendCachedMessages(CommunicationInterface ci)
        {
            for (int i = maxValues.Length, j = 0; j < i; ++j)
            {
                Dictionary<DeviceAddress, ProcessValue> maxValsCopy = new Dictionary<DeviceAddress, ProcessValue>(maxValues[j]);
                foreach (KeyValuePair<DeviceAddress, ProcessValue> kvp in maxValsCopy)
                {
                    CanMsg canMsg = toCanMsg(getType(j), kvp.Key, kvp.Value);
                    ComErrCodes rc = ci.Write(canMsg);

                    if (rc != ComErrCodes.ComOk)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Empties only the in-memory maxima; the stored rows stay until deleteStoredData runs.
        /// Exceptions are logged without details.
        /// </summary>
        public void resetMaxValues()
        {
            try
            {
                deleteInternalMaxData();
            }
            catch (Exception)
            {
                Console.Out.WriteLine(DateTime.Now + " resetMaxValues ");
            }
        }

        /// <summary>
        /// Overwrites cached maxima with each device's current value. Every cached device matches
        /// when devAddr is null or a logical server address; otherwise only devices with the same
        /// adapterId and macId match, across all their sensors. It logs the run when it takes more
        /// than five seconds.
        /// </summary>
        public void resetMaxValues(CanClassMsg.DevAddrCmdType cmdType, DeviceAddress devAddr)
        {

            // stop time
            DateTime n1 = DateTime.Now;

            // force write the current max value
            if (devAddr == null)
            {
                Console.Out.WriteLine(DateTime.Now + " Start resetMaxValues for all devices");
            }
            else
            {
                Console.Out.WriteLine(DateTime.Now + " Start resetMaxValues for " + devAddr.ToString());
            }

            for (int i = maxValues.Length, j = 0; j < i; ++j)
            {
                // A copy is iterated because storeMaxValue changes maxValues[j] inside the loop.
                Dictionary<DeviceAddress, ProcessValue> maxValsCopy = new Dictionary<DeviceAddress, ProcessValue>(maxValues[j]);
                EntryType type = getType(j);

                foreach (KeyValuePair<DeviceAddress, ProcessValue> kvp in maxValsCopy)
                {
                    DeviceAddress tmpDevAddr = kvp.Key;

                    if ((devAddr == null) || (devAddr.isLogicalServerAddress()) ||
                        ((tmpDevAddr.adapterId == devAddr.adapterId) && (tmpDevAddr.macId == devAddr.macId)))
                    {
                        // A device without a current value gets an empty ProcessValue as its new
                        // maximum.
                        ProcessValue pv = getActValue(tmpDevAddr);
                        if (pv == null)
                        {
                            pv = new ProcessValue();
                        }

                        if (pv != null)
                        {
                            // The device is already cached, so storeData issues an UPDATE of its
                            // row through localConnectionMax, and storeMaxValue sends one frame to
                            // clientSender.
                            storeMaxValue(type, tmpDevAddr, pv, ref localConnectionMax, ref storeTableOkMax);

                            CanMsg canMsg = toCanMsg(type, tmpDevAddr, pv);

                            // Sends the same maximum to clientSender a second time.
                            clientSender.CanMsgReceived(canMsg, 0, null);
                        }
                    }
                }
            }

            DateTime n2 = DateTime.Now;

            TimeSpan ts = n2 - n1;

            // Only resets that take longer than 5 seconds are logged with their duration.
            if (ts.TotalSeconds > 5)
            {
                if (devAddr == null)
                {
                    Console.Out.WriteLine(DateTime.Now + " resetMaxValues for all devices needed seconds: " + ts.TotalSeconds);
                }
                else
                {
                    Console.Out.WriteLine(DateTime.Now + " resetMaxValues for " + devAddr.ToString() + " needed seconds: " + ts.TotalSeconds);
                }
            }
        }

        #endregion
    }
}
