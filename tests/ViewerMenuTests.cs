/*
 * Tests of the viewer's device tree, overview, explorer, plan and threshold pages, run against the
 * real form from the "server" test collection. Server traffic enters through FromServer, either as
 * class messages or as hand-built frames. Private controls and tables are read on the window's
 * thread with Field and OnWindow. Helpers send location frames for an AWG and its RSS devices,
 * wait until the tree shows them, and select a property page as a user would. Outgoing traffic is
 * captured by a Recorder put in place of the link, so tests can assert on what the viewer sends.
 */
extern alias viewer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using ElteBex;
using QuabeNex;
using Xunit;
using MuxCommunication = viewer::AWGViewer.MuxCommunication;

[Collection("server")]
public class ViewerMenuTests
{
    /// <summary>
    /// The viewer fixture held by the server fixture, shared by every test that takes this fixture.
    /// </summary>
    private readonly ViewerFixture f;

    public ViewerMenuTests(ServerFixture server)
    {
        f = server.Viewer;
    }

    /// <summary>The server's init values, with or without curves.</summary>
    private void InitValues(bool curves)
    {
        // Only the third argument varies. Wrapping the command with buildClassMsg lets it arrive
        // by the same path as any other server frame.
        f.FromServer(MuxServerCmd.buildClassMsg(new CanClassMsg.InitValuesCmd(true, "", curves, true, true, false, "", 300)));
    }

    [Fact]
    public void OverviewShowsTheServersAwgsAtTheirPositions()
    {
        // AWG with mac 21; the server names it and places it in the next message.
        DeviceAddress awg = DeviceAddress.buildVirtualAddress(0, 21);
        InitValues(false);
        f.FromServer(MuxServerCmd.buildClassMsg(new CanClassMsg.SlaveValuesCmd(
            new List<SlaveProps> { new SlaveProps(awg, "Halle 3", false) },
            new List<SlavePositions> { new SlavePositions(awg, 150, 60) })));
        Dictionary<DeviceAddress, System.Windows.Forms.Button> buttons = null;
        // The dictionary is fetched again on every poll and kept in buttons, so the lines below
        // use the instance that finally held the AWG.
        Assert.True(ServerFixture.WaitFor(() => (buttons = f.Field<Dictionary<DeviceAddress, System.Windows.Forms.Button>>("overviewAWGs")).ContainsKey(awg)));
        System.Windows.Forms.Button button = buttons[awg];
        Assert.Equal("Halle 3\r\n   ", f.OnWindow(() => button.Text));
        Assert.Equal(new Point(150, 60), f.OnWindow(() => button.Location));
        // The tab count is only checked as a lower bound.
        Assert.True(f.OnWindow(() => f.Field<System.Windows.Forms.TabControl>("tabControlMain").TabPages.Count) >= 4);
    }

    [Fact]
    public void OverviewPositionsAreKeptByTheServer()
    {
        // A fresh directory per run, so the second ServerMaster can only read what the first one
        // stored here.
        string config = Path.Combine(Path.GetTempPath(), "pos_" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
        ServerMaster master = new ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, 4, 0);
        master.storeDevicesFile(master.getDevFileName(), "MMO",
            new List<SlaveProps> { new SlaveProps(DeviceAddress.buildVirtualAddress(0, 5), "Halle 1", false) });
        master.storeDevicesPositionFile(master.getPosFileName(),
            new List<SlavePositions> { new SlavePositions(DeviceAddress.buildVirtualAddress(0, 5), 120, 340) });
        // A second ServerMaster on the same directory reads the stored position back;
        // Assert.Single requires exactly one entry.
        SlavePositions kept = Assert.Single(new ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, 4, 0).getSlavePositionsList());
        Assert.Equal(5u, kept.getDeviceAddress().macId);
        Assert.Equal(120, kept.getPosX());
        Assert.Equal(340, kept.getPosY());
    }

    /// <summary>
    /// Spreads the text over the three frames Location0 to Location0+2, six characters at data
    /// bytes 2 to 7 each, zero-padded. For example, "Halle 12" sends "Halle " in frame 0, "12" plus
    /// four zeros in frame 1, and only zeros in frame 2. Characters past the eighteenth are not
    /// sent.
    /// </summary>
    private void Location(DeviceAddress devAddr, string text)
    {
        for (int i = 0; i < 3; i++)
        {
            CanMsg frame = new CanMsg(0);
            CommunicationHandler.buildMsgHeader(frame, devAddr, CommunicationHandler.MuxPdoFrame.Location0 + i);
            CommunicationHandler.setMsgDataHeader(frame);
            for (int k = 0; k < 6; k++)
                frame.DATA[2 + k] = (byte)(6 * i + k < text.Length ? text[6 * i + k] : 0);
            frame.LEN = 8;
            f.FromServer(frame);
        }
    }

    /// <summary>AWG 12 (or another) with its first RSS (or more) as the server relays them; returns the AWG's tree node.</summary>
    private TreeNode AwgInTree(uint mac = 12, int sensors = 1)
    {
        DeviceAddress awg = DeviceAddress.buildVirtualAddress(0, mac);
        Location(awg, "Halle " + mac);
        for (int sensor = 1; sensor <= sensors; sensor++)
            Location(Rss(mac, sensor), "Melder " + mac + "." + sensor);
        TreeView tree = f.Field<TreeView>("treeViewDevices");
        TreeNode node = null;
        // A forced devicesChanged is issued on every poll, so each try rebuilds the tree from
        // whatever has arrived. The wait ends only once the AWG node has exactly `sensors`
        // children.
        Assert.True(ServerFixture.WaitFor(() =>
        {
            f.Field<MuxCommunication>("communication").devicesChanged(MuxCommunication.DevicesChangdAction.Force);
            node = f.OnWindow(() => FindNode(tree, awg));
            return node != null && f.OnWindow(() => node.Nodes.Count) == sensors;
        }));
        // The first child's text is the RSS index in brackets, followed by the location sent for
        // sensor 1.
        Assert.Equal("[01] RSS: Melder " + mac + ".1", f.OnWindow(() => node.Nodes[0].Text));
        return node;
    }

    private static DeviceAddress Rss(uint mac, int sensor)
    {
        // The sensor number becomes the RSS device's index under the AWG's mac.
        return new DeviceAddress(0, mac, CommunicationHandler.MuxDevId.RssDevId, sensor);
    }

    /// <summary>A frame of an RSS as the server relays it.</summary>
    private void FromRss(DeviceAddress rss, CommunicationHandler.MuxPdoFrame muxId, params byte[] data)
    {
        CanMsg frame = new CanMsg(0);
        CommunicationHandler.buildMsgHeader(frame, rss, muxId);
        CommunicationHandler.setMsgDataHeader(frame);
        data.CopyTo(frame.DATA, 2);
        frame.LEN = 2 + data.Length;
        f.FromServer(frame);
    }

    /// <summary>A page of the node under Eigenschaften, chosen as the user does.</summary>
    private void Show(TreeNode node, string page)
    {
        // The three selections run in one call on the window's thread, in order: the Eigenschaften
        // tab, then the node, then the page.
        f.OnWindow(() =>
        {
            f.Field<TabControl>("tabControlMain").SelectedTab = f.Field<TabPage>("tabPageProperties");
            f.Field<TreeView>("treeViewDevices").SelectedNode = node;
            f.Field<TabControl>("tabControlNodeProperties").SelectedTab = f.Field<TabPage>(page);
            return 0;
        });
    }

    /// <summary>
    /// Only top-level nodes are compared, so RSS children are never matched. Each node's Tag is
    /// cast to MuxPdoData.
    /// </summary>
    private static TreeNode FindNode(TreeView tree, DeviceAddress devAddr)
    {
        foreach (TreeNode node in tree.Nodes)
            if (((viewer::AWGViewer.MuxPdoData)node.Tag).getDeviceAddress().Equals(devAddr))
                return node;
        return null;
    }

    [Fact]
    public void ExplorerRowShowsTheMaxValuesTheServerSent()
    {
        // the curve store is set up with the first init values; the explorer comes with curves
        InitValues(false);
        InitValues(true);
        TreeNode node = AwgInTree();
        FromRss(Rss(12, 1), CommunicationHandler.MuxPdoFrame.RssMaxData, 0, 42, 0, 0, 0);  // smoke 42
        Show(node, "tabPageExplorer");
        DataTable explorer = f.Field<DataTable>("dtExplorer");
        // Column 2 must hold the boxed float 42 taken from the second payload byte.
        Assert.True(ServerFixture.WaitFor(() => f.OnWindow(() => explorer.Rows.Count == 1 && 42f.Equals(explorer.Rows[0][2]))));
    }

    [Fact]
    public void ResetMaxButtonsSendTheSelectedAwgOrTheServerAddress()
    {
        TreeNode node = AwgInTree();
        // The recorder is installed after AwgInTree, so only the two clicks below are recorded.
        ViewerTests.Recorder recorder = f.Record();
        f.OnWindow(() =>
        {
            f.Field<TreeView>("treeViewDevices").SelectedNode = node;
            foreach (string button in new[] { "buttonResetMax_Click", "buttonResetMaxAll_Click" })
                typeof(viewer::AWGViewer.Form1).GetMethod(button, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.viewer, new object[] { null, EventArgs.Empty });
            return 0;
        });
        Assert.Equal(2, recorder.written.Count);
        object one, all;
        ((CanClassMsg)recorder.written[0]).buildObjectFromClassMsg(out one);
        ((CanClassMsg)recorder.written[1]).buildObjectFromClassMsg(out all);
        Assert.Equal(CanClassMsg.DevAddrCmdType.ResetMaxValues, ((CanClassMsg.DevAddrCmd)one).cmdType);
        // The first message carries the selected AWG's mac, 12. The second carries the logical
        // server address.
        Assert.Equal(12u, ((CanClassMsg.DevAddrCmd)one).devAddr.macId);
        Assert.True(((CanClassMsg.DevAddrCmd)all).devAddr.isLogicalServerAddress());
    }

    [Fact]
    public void ToDeviceInTheHistoryShowsTheDeviceInTheTree()
    {
        InitValues(false);
        TreeNode node = AwgInTree();
        DeviceAddress awg = new DeviceAddress(0, 12, CommunicationHandler.MuxDevId.LocalDevId, 0);
        f.FromServer(new HistoryEntry(awg, HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared, DateTime.Now, 8, false, 0, 0, 0, 0, 0, 0, 0).toCanMsg());
        DataTable history = f.Field<DataTable>("dtHistory");
        int row = -1;
        // Looks for the history row whose mux column holds a device with mac 12, and keeps its
        // index for the click.
        Assert.True(ServerFixture.WaitFor(() => (row = f.OnWindow(() => history.Rows.IndexOf(history.Rows.Cast<DataRow>().FirstOrDefault(
            r => ((viewer::AWGViewer.MuxPdoData)r[(int)viewer::AWGViewer.EventTable.DataIndexes.mux]).getDeviceAddress().macId == 12)))) >= 0));
        f.OnWindow(() => f.Field<TabControl>("tabControlMain").SelectedTab = f.Field<TabPage>("tabPageHistory"));
        // The ToDeviceButtons cell should switch to Eigenschaften and select the AWG node found by
        // AwgInTree.
        f.ClickButton("dataGridViewHistory", row, "ToDeviceButtons");
        Assert.Equal(f.Field<TabPage>("tabPageProperties"), f.OnWindow(() => f.Field<TabControl>("tabControlMain").SelectedTab));
        Assert.Equal(node, f.OnWindow(() => f.Field<TreeView>("treeViewDevices").SelectedNode));
    }

    [Fact]
    public void ToDeviceInTheExplorerShowsTheRssValues()
    {
        InitValues(false);
        InitValues(true);
        TreeNode node = AwgInTree();
        Show(node, "tabPageExplorer");
        // One row, because AwgInTree announces a single RSS.
        Assert.True(ServerFixture.WaitFor(() => f.OnWindow(() => f.Field<DataTable>("dtExplorer").Rows.Count == 1)));
        f.ClickButton("dataGridViewExplorer", 0, "ToDeviceButtons");
        TabControl pages = f.Field<TabControl>("tabControlNodeProperties");
        // The click selects the RSS child rather than the AWG and opens the Values page.
        Assert.Equal(f.OnWindow(() => node.Nodes[0]), f.OnWindow(() => f.Field<TreeView>("treeViewDevices").SelectedNode));
        Assert.Equal(f.Field<TabPage>("tabPageValues"), f.OnWindow(() => pages.SelectedTab));
        Assert.True(f.OnWindow(() => pages.SelectedTab.Visible));
    }

    [Fact]
    public void PlanNamedAfterTheAwgsLocationIsShownWithItsPdf()
    {
        InitValues(false);
        // The image and PDF are named after the location "Halle 12", which AwgInTree sends for mac
        // 12.
        string plans = f.Field<string>("defaultPlanPath");
        Directory.CreateDirectory(plans);
        using (Bitmap plan = new Bitmap(40, 30))
            plan.Save(plans + "Halle 12.jpg", ImageFormat.Jpeg);
        File.WriteAllText(plans + "Halle 12.pdf", "%PDF-1.4");
        TreeNode node = AwgInTree();
        Show(node, "tabPagePlan");
        // The picture box gets the 40 by 30 JPEG, and the PDF button is enabled only once the PDF
        // exists.
        Assert.True(ServerFixture.WaitFor(() => f.OnWindow(() => f.Field<PictureBox>("pictureBoxPlan").Image != null)));
        Assert.Equal(new Size(40, 30), f.OnWindow(() => f.Field<PictureBox>("pictureBoxPlan").Image.Size));
        Assert.True(f.OnWindow(() => f.Field<Button>("buttonPdf").Enabled));
    }

    [Fact]
    public void CurveExportHasOneLineATime()
    {
        // Two series sharing the first timestamp, with a second point only in the first series.
        Chart chart = new Chart();
        foreach (string name in new[] { "Rauchkonzentration", "Temperatur" })
        {
            Series s = new Series();
            s.Name = name;
            chart.Series.Add(s);
        }
        DateTime t = new DateTime(2026, 12, 1, 8, 0, 0);
        chart.Series[0].Points.AddXY(t, 3);
        chart.Series[1].Points.AddXY(t, 21);
        chart.Series[0].Points.AddXY(t.AddMinutes(1), 4);
        string[] lines = viewer::AWGViewer.CsvExport.toCsv(chart).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        // The header is "Zeit" followed by the series names. Times use the current culture's "G"
        // format, and a series with no point at a time leaves an empty field after its semicolon.
        Assert.Equal(new[] { "Zeit;Rauchkonzentration;Temperatur", t.ToString("G") + ";3;21", t.AddMinutes(1).ToString("G") + ";4;" }, lines);
    }
    [Fact]
    public void ExplorerColoursEachValueByItsThresholdsInTheSortedTable()
    {
        InitValues(false);
        InitValues(true);
        TreeNode node = AwgInTree(13, 2);
        // smoke thresholds 10 and 20: RSS 1 reads 50 (over both), RSS 2 reads 0
        foreach (int sensor in new[] { 1, 2 })
            FromRss(Rss(13, sensor), CommunicationHandler.MuxPdoFrame.RssThresholdData, 10, 20, 40, 60, 30);
        FromRss(Rss(13, 1), CommunicationHandler.MuxPdoFrame.RssProcessData, 50, 22, 0);
        FromRss(Rss(13, 2), CommunicationHandler.MuxPdoFrame.RssProcessData, 0, 22, 0);
        Show(node, "tabPageExplorer");
        DataGridView view = f.Field<DataGridView>("dataGridViewExplorer");
        Assert.True(ServerFixture.WaitFor(() => f.OnWindow(() => view.Rows.Count == 2)));
        // sorted by the smoke value, RSS 2 comes first
        Func<int, Color> smokeColour = row => f.OnWindow(() =>
        {
            // Builds formatting arguments for column 1 and calls the protected OnCellFormatting,
            // so the viewer's handlers set the colour that is then read back.
            DataGridViewCellFormattingEventArgs e = new DataGridViewCellFormattingEventArgs(1, row, view.Rows[row].Cells[1].Value, typeof(string), new DataGridViewCellStyle());
            typeof(DataGridView).GetMethod("OnCellFormatting", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { e });
            return e.CellStyle.ForeColor;
        });
        // After the ascending sort, row 0 is RSS 2 reading 0 and stays black. Row 1 is RSS 1
        // reading 50, over both thresholds, and turns red.
        f.OnWindow(() => { view.Sort(view.Columns[1], ListSortDirection.Ascending); return 0; });
        Assert.Equal(Color.Black, smokeColour(0));
        Assert.Equal(Color.Red, smokeColour(1));
    }

    [Fact]
    public void ClearedThresholdIsRefusedNotSent()
    {
        TreeNode node = AwgInTree(14);
        // thresholds smoke 10/20, temperature 40/60, contamination 30; temperature range -20 to 80
        FromRss(Rss(14, 1), CommunicationHandler.MuxPdoFrame.RssThresholdData, 10, 20, 40, 60, 30);
        FromRss(Rss(14, 1), CommunicationHandler.MuxPdoFrame.RssConfigData3, 0xEC, 0xFF, 80, 0);
        // The operator logs in before the page is shown and the edit is made.
        f.LogInOperator();
        Show(f.OnWindow(() => node.Nodes[0]), "tabPageValues");
        // The contamination box shows 30, the fifth threshold byte sent above.
        Assert.True(ServerFixture.WaitFor(() => f.OnWindow(() => f.Field<TextBox>("textBoxContaThreshold1").Text) == "30"));
        // Recording starts only here, so nothing sent before the edit counts.
        ViewerTests.Recorder recorder = f.Record();
        f.OnWindow(() => f.Field<TextBox>("textBoxContaThreshold1").Text = "");
        // BeginInvoke rather than Invoke, because the handler shows a modal message that would
        // block the call until it is closed; the test finds that message and closes it itself.
        f.viewer.BeginInvoke(new Action(() => typeof(viewer::AWGViewer.Form1).GetMethod("buttonOk_Click", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(f.viewer, new object[] { null, EventArgs.Empty })));
        Form message = null;
        // The message is the modal form other than the viewer that has the viewer's title. The
        // wait lasts up to 5000 ms.
        Assert.True(ServerFixture.WaitFor(() => (message = f.OnWindow(() => Application.OpenForms.Cast<Form>().FirstOrDefault(
            form => form != f.viewer && form.Modal && form.Text == f.viewer.Text))) != null, 5000));
        f.OnWindow(() => { message.Close(); return 0; });
        // Refusing the empty threshold must send nothing to the server.
        Assert.Empty(recorder.written);
    }
}
