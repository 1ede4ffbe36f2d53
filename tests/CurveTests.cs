/*
 * Tests curve storage: CurveBuilder writes RSS values and max values from CAN frames into SQL
 * Server tables, and a second CurveBuilder, built as the viewer side, reads them back by time
 * span. Each test class gets a SQL server process, started from a Python script on a free port,
 * with a new SQLite file behind it and reached through SqlClient. The test class also acts as the
 * socket and SQL interface, so frames sent to clients and error reports can be checked.
 * SqlSyncTests starts a second such server as the external database for syncAll.
 */
extern alias viewer;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using ELBENO;
using ElteBex;
using Xunit;
using static ElteBex.CanClassMsg;

/// <summary>The SQL Server stand-in (stubs/sql_server.py) on a free port with a new database.</summary>
public class SqlServerStandIn : IDisposable
{
    private readonly Process server;
    public readonly string connectionString;

    public SqlServerStandIn()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test output directory to the first folder that holds the script.
        while (!File.Exists(Path.Combine(dir, "stubs", "sql_server.py")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        int port = TestPorts.Free();
        // Each instance gets a new database file, so the test classes and the nested server in
        // SqlSyncTests never share rows.
        string db = Path.Combine(Path.GetTempPath(), "mmo_" + Guid.NewGuid() + ".sqlite");
        server = Process.Start(new ProcessStartInfo("python3", Path.Combine(dir, "stubs", "sql_server.py") + " --port " + port + " --db " + db)
        { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks on the first output line. Anything other than "listening" fails the fixture
        // before a connection string is handed out.
        Assert.Equal("listening", server.StandardOutput.ReadLine());
        connectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=mmo;User ID=mmo;Password=mmo";
    }

    public void Dispose()
    {
        server.Kill();
    }
}

public class CurveTests : IClassFixture<SqlServerStandIn>, SocketInterface, SqlConnectionInterface
{
    private readonly string connectionString;
    private readonly List<CanMsg> toClients = new List<CanMsg>();
    /// <summary>
    /// Set through sqlServerError by the code under test; the first test asserts it stayed false.
    /// </summary>
    private bool sqlError;

    public CurveTests(SqlServerStandIn sql)
    {
        connectionString = sql.connectionString;
    }

    public void ConnectionInitialized(Socket socket, int instanceNr) { }
    /// <summary>
    /// Collects the messages the server part sends to its clients, such as the RssMaxData update
    /// checked in the max value test.
    /// </summary>
    public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender) { lock (toClients) toClients.Add(canMsg); }
    public void sqlServerError(bool isError) { sqlError = isError; }
    public void sqlTimeoutError(bool active) { }

    /// <summary>As MessageCache creates it when the licence stores curve data.</summary>
    private CurveBuilder ServerSide()
    {
        // Uses this test object as both socket and SQL interface, so the server part's frames land
        // in toClients and its errors in sqlError.
        return new CurveBuilder(this, connectionString, true, 7, 5, 300, this, false);
    }

    private static CanMsg Values(DeviceAddress rss, byte smoke, sbyte temperature, byte contamination)
    {
        // Builds a five-byte RssProcessData frame: setMsgDataHeader fills the start, then bytes 2
        // to 4 hold smoke, temperature and contamination.
        CanMsg frame = new CanMsg(rss.adapterId);
        CommunicationHandler.buildMsgHeader(frame, rss, CommunicationHandler.MuxPdoFrame.RssProcessData);
        CommunicationHandler.setMsgDataHeader(frame);
        frame.DATA[2] = smoke;
        // The signed temperature is stored as its two's complement byte, so -3 becomes 253. The
        // first test expects -3 back from the database.
        frame.DATA[3] = (byte)temperature;
        frame.DATA[4] = contamination;
        frame.LEN = 5;
        return frame;
    }

    private static DeviceAddress Rss(uint mac)
    {
        return new DeviceAddress(0, mac, CommunicationHandler.MuxDevId.RssDevId, 2);
    }

    [Fact]
    public void ValuesStoredByTheServerComeBackForTheirTimeSpan()
    {
        // the server's parts as MuxSrv joins them, behind the licence check
        MuxServerCmd.License license = new MuxServerCmd.License();
        // A licence that allows storing curves. Its showCurve and storeCurveData flags are passed
        // on to MessageCache.
        license.licenseAvailable = true;
        license.maxAwgInstances = 4;
        license.storeCurveData = true;
        // A fresh configuration directory with a trailing separator, in which the master stores a
        // device file naming MAC id 11.
        string config = Path.Combine(Path.GetTempPath(), "mmo_" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
        QuabeNex.ServerMaster master = new QuabeNex.ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, license.maxAwgInstances, 0);
        master.storeDevicesFile(master.getDevFileName(), "MMO",
            new List<SlaveProps> { new SlaveProps(DeviceAddress.buildVirtualAddress(0, 11), "Halle 2", false) });
        QuabeNex.MessageCache cache = new QuabeNex.MessageCache(this, this, this, new QuabeNex.MailHandling(new MuxServerCmd.Options(8)), master, false,
            license.showCurve, license.storeCurveData, 7, 5, 300, license.maxAwgInstances, connectionString, config);
        // The span starts one second back, so a value stored just now falls inside it.
        DateTime start = DateTime.Now.AddSeconds(-1);
        // The frame enters the way a bus frame would, through CommunicationHandler into the cache,
        // which must store it.
        new CommunicationHandler().messageReceived(Values(Rss(11), 12, -3, 40), ComErrCodes.ComOk, null, cache, null);
        Assert.False(sqlError);

        CurveBuilder viewerSide = new CurveBuilder(null, connectionString, true, 0, 0, 300, this, true);
        List<ProcessValue> values = viewerSide.loadValues(false, Rss(11), start, DateTime.Now.AddSeconds(1), 300);
        Assert.Contains(values, v => v.val[0] == 12 && v.val[1] == -3 && v.val[2] == 40);
        // A span two days back holds nothing, so loadValues filters by time rather than returning
        // every row.
        Assert.Empty(viewerSide.loadValues(false, Rss(11), start.AddDays(-2), start.AddDays(-1), 300));
    }

    [Fact]
    public void MaxValuesFollowTheHighestAndAreResetToTheActualOnes()
    {
        CurveBuilder server = ServerSide();
        // Smoke 30, 40, 10 and temperature 20, 30, 25: the maxima must stay 40 and 30 even though
        // the last frame is lower.
        server.decodeMessage(Rss(12), CommunicationHandler.MuxPdoFrame.RssProcessData, Values(Rss(12), 30, 20, 5), ComErrCodes.ComOk);
        server.decodeMessage(Rss(12), CommunicationHandler.MuxPdoFrame.RssProcessData, Values(Rss(12), 40, 30, 5), ComErrCodes.ComOk);
        server.decodeMessage(Rss(12), CommunicationHandler.MuxPdoFrame.RssProcessData, Values(Rss(12), 10, 25, 5), ComErrCodes.ComOk);
        Assert.Equal(40, server.getMaxValue(CurveBuilder.EntryType.MaxSmoke, Rss(12)).val[0]);
        Assert.Equal(30, server.getMaxValue(CurveBuilder.EntryType.MaxTemp, Rss(12)).val[1]);
        // The new maximum is also sent to clients as an RssMaxData message with the smoke maximum
        // in byte 3.
        Assert.Contains(toClients, m => m.DATA[1] == (byte)CommunicationHandler.MuxPdoFrame.RssMaxData && m.DATA[2] == 0 && m.DATA[3] == 40);
        // a restarted server loads the max values it stored
        Assert.Equal(40, ServerSide().getMaxValue(CurveBuilder.EntryType.MaxSmoke, Rss(12)).val[0]);

        // After the reset, the maxima are the latest actual values, so smoke is 10 from the third
        // frame.
        server.resetMaxValues(DevAddrCmdType.ResetMaxValues, DeviceAddress.buildVirtualAddress(0, 12));
        Assert.Equal(10, server.getMaxValue(CurveBuilder.EntryType.MaxSmoke, Rss(12)).val[0]);
    }

    [Fact]
    public void OldRowsAreDeletedAndTheTableCanBeCleared()
    {
        CurveBuilder server = ServerSide();
        ProcessValue old = new ProcessValue(), recent = new ProcessValue();
        // One row ten days old and one current row, both stored through the same connection passed
        // by ref.
        old.dt = DateTime.Now.AddDays(-10);
        recent.dt = DateTime.Now;
        SqlConnection connection = SQLAccess.openConnection(connectionString);
        bool ok = true;
        server.storeData(CurveBuilder.EntryType.RssData, Rss(13), old, ref connection, ref ok);
        server.storeData(CurveBuilder.EntryType.RssData, Rss(13), recent, ref connection, ref ok);
        CurveBuilder viewerSide = new CurveBuilder(null, connectionString, true, 0, 0, 300, this, true);
        // Loads a two-minute window around a value's time, which is enough to tell whether that
        // row is still stored.
        Func<ProcessValue, List<ProcessValue>> stored = v => viewerSide.loadValues(false, Rss(13), v.dt.AddMinutes(-1), v.dt.AddMinutes(1), 300);
        Assert.NotEmpty(stored(old));

        // Deleting everything before seven days ago removes the ten-day-old row and keeps the
        // current one.
        server.deleteData(DateTime.Now.AddDays(-7), ref connection, ref ok, 300);
        Assert.Empty(stored(old));
        Assert.NotEmpty(stored(recent));

        // clearTable empties SecurusData, so the current row is gone too.
        Assert.Equal(ErrorCode.SQL_OK, SQLAccess.clearTable(connection, "SecurusData"));
        Assert.Empty(stored(recent));
    }

    [Fact]
    public void MissingTablesAreCreatedAndAWrongConnectionIsReported()
    {
        // Creating a server-side builder is enough to create both tables in the new database.
        ServerSide();
        SqlConnection connection = SQLAccess.openConnection(connectionString);
        Assert.Contains("SecurusData", SQLAccess.getTables(connection));
        Assert.Contains("SecurusMaxData", SQLAccess.getTables(connection));
        // checkConnection returns an empty string on success and error text otherwise. The second
        // call targets a free port with nothing listening and a two-second connect timeout.
        Assert.Equal("", SQLAccess.checkConnection(connectionString));
        Assert.NotEqual("", SQLAccess.checkConnection("Data Source=127.0.0.1," + TestPorts.Free() + ";Initial Catalog=mmo;User ID=mmo;Password=mmo;Connect Timeout=2"));
    }

    [Fact]
    public void CurveOfTheViewerShowsTheStoredValues()
    {
        CurveBuilder server = ServerSide();
        // Smoke 22 and temperature 19 must appear as points of the first and second chart series
        // once the helper has loaded them.
        server.decodeMessage(Rss(14), CommunicationHandler.MuxPdoFrame.RssProcessData, Values(Rss(14), 22, 19, 8), ComErrCodes.ComOk);
        Chart chart = new Chart();
        chart.ChartAreas.Add(new ChartArea());
        System.Windows.Forms.ComboBox spans = new System.Windows.Forms.ComboBox();
        System.Windows.Forms.CheckBox[] boxes = { new System.Windows.Forms.CheckBox(), new System.Windows.Forms.CheckBox(), new System.Windows.Forms.CheckBox() };
        viewer::AWGViewer.CurveHelper curve = new viewer::AWGViewer.CurveHelper(chart, spans, new System.Windows.Forms.TextBox(),
            boxes[0], boxes[1], boxes[2], null, new System.Windows.Forms.Label());
        curve.initChart();
        curve.setCurveBuilder(new CurveBuilder(null, connectionString, true, 0, 0, 300, this, true));
        curve.setDbDelTimeout(300);
        curve.resetTimeSpan();
        curve.showCurve(Rss(14), false);
        Assert.Contains(chart.Series[0].Points, p => p.YValues[0] == 22);
        Assert.Contains(chart.Series[1].Points, p => p.YValues[0] == 19);
    }
}

/// <summary>SQLAccess.syncAll: an external table copied into the local database.</summary>
public class SqlSyncTests : IClassFixture<SqlServerStandIn>
{
    private readonly string localString;

    public SqlSyncTests(SqlServerStandIn sql)
    {
        localString = sql.connectionString;
    }

    [Fact]
    public void SyncCopiesTextKeysNullsAndTextSizes()
    {
        // A second server process plays the external database, while the fixture's server is the
        // local one.
        using (SqlServerStandIn ext = new SqlServerStandIn())
        {
            SqlConnection external = SQLAccess.openConnection(ext.connectionString);
            SQLAccess.nonQuery("CREATE TABLE [Plant] ([Code] nchar(8) PRIMARY KEY, [Name] nchar(30), [Count] int, [Checked] datetime)", external, true);
            SQLAccess.nonQuery("INSERT INTO [Plant] VALUES ('H1', 'Halle 1', 3, NULL)", external, true);
            // The rows include NULL in an int and in a datetime column, with fixed-length text
            // keys.
            SQLAccess.nonQuery("INSERT INTO [Plant] VALUES ('H2', 'Halle 2', NULL, '2026-12-01T08:00:00.000')", external, true);
            SqlConnection local = SQLAccess.openConnection(localString);
            DBTable table = new DBTable();
            table.tableName = "Plant";
            // Only the external table was created here, so the sync must create the local table as
            // well as copy its rows.
            Assert.Equal(ErrorCode.SQL_OK, SQLAccess.syncAll(ext.connectionString, localString, local, table, 1));
            using (SqlDataReader rows = SQLAccess.answerQuery("SELECT [Code], [Count], [Checked] FROM [Plant] ORDER BY [Code]", local))
            {
                Assert.True(rows.Read());
                // Rows come back ordered by key: H1 with count 3 and no date, then H2 with no
                // count, and exactly two rows in all.
                Assert.Equal(3, Convert.ToInt32(rows[1]));
                Assert.True(rows.IsDBNull(2));
                Assert.True(rows.Read());
                Assert.True(rows.IsDBNull(1));
                Assert.False(rows.Read());
            }
            // a column added to the external table is added with its size
            SQLAccess.nonQuery("ALTER TABLE [Plant] ADD [Remark] nchar(40)", external, true);
            Assert.Equal(ErrorCode.SQL_OK, SQLAccess.syncAll(ext.connectionString, localString, local, table, 1));
            // A second sync adds the new column locally with the external column's 40-character
            // size.
            Assert.Equal(40, SQLAccess.getColumnCharSize("Plant", "Remark", local));

            // a row the local table refuses, after one that was copied
            SQLAccess.nonQuery("CREATE TABLE [Hall] ([Nr] int PRIMARY KEY, [Name] nchar(20))", external, true);
            SQLAccess.nonQuery("INSERT INTO [Hall] VALUES (1, 'A')", external, true);
            SQLAccess.nonQuery("INSERT INTO [Hall] VALUES (2, NULL)", external, true);
            // The local table forbids NULL in Name, so copying row 2 fails after row 1 has been
            // copied, and syncAll must report an error.
            SQLAccess.nonQuery("CREATE TABLE [Hall] ([Nr] int PRIMARY KEY, [Name] nchar(20) NOT NULL)", local, true);
            table = new DBTable();
            table.tableName = "Hall";
            Assert.NotEqual(ErrorCode.SQL_OK, SQLAccess.syncAll(ext.connectionString, localString, local, table, 1));
        }
    }
}
