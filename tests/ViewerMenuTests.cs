extern alias viewer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using ElteBex;
using QuabeNex;
using Xunit;
using MuxCommunication = viewer::AWGViewer.MuxCommunication;

[Collection("server")]
public class ViewerMenuTests
{
    private readonly ViewerFixture f;

    public ViewerMenuTests(ServerFixture server)
    {
        f = server.Viewer;
    }

    [Fact]
    public void ExplorerRowShowsTheMaxValuesTheServerSent()
    {
        DeviceAddress rss = new DeviceAddress(0, 9, CommunicationHandler.MuxDevId.RssDevId, 1);
        CanMsg max = new CanMsg(0);
        CommunicationHandler.buildMsgHeader(max, rss, CommunicationHandler.MuxPdoFrame.RssMaxData);
        CommunicationHandler.setMsgDataHeader(max);
        max.DATA[2] = 0;   // smoke
        max.DATA[3] = 42;
        max.LEN = 7;
        f.FromServer(max);
        viewer::AWGViewer.MuxPdoData data = null;
        Assert.True(ServerFixture.WaitFor(() => (data = f.Field<MuxCommunication>("communication").getAvailableMuxPdoData(rss)) != null
                                                 && data.getRssMaxData().smokeConcentration == 42));
        DataTable explorer = f.Field<DataTable>("dtExplorer");
        DataRow row = f.OnWindow(() => new viewer::AWGViewer.ExplorerData(data).getDataRow(explorer));
        Assert.Equal(42f, row[2]);
    }

    [Fact]
    public void OverviewShowsTheServersAwgsAtTheirPositions()
    {
        DeviceAddress awg = DeviceAddress.buildVirtualAddress(0, 21);
        f.FromServer(MuxServerCmd.buildClassMsg(new CanClassMsg.InitValuesCmd(true, "", false, true, true, false, "", 300)));
        f.FromServer(MuxServerCmd.buildClassMsg(new CanClassMsg.SlaveValuesCmd(
            new List<SlaveProps> { new SlaveProps(awg, "Halle 3", false) },
            new List<SlavePositions> { new SlavePositions(awg, 150, 60) })));
        Dictionary<DeviceAddress, System.Windows.Forms.Button> buttons = null;
        Assert.True(ServerFixture.WaitFor(() => (buttons = f.Field<Dictionary<DeviceAddress, System.Windows.Forms.Button>>("overviewAWGs")).ContainsKey(awg)));
        System.Windows.Forms.Button button = buttons[awg];
        Assert.Equal("Halle 3\r\n   ", f.OnWindow(() => button.Text));
        Assert.True(f.OnWindow(() => f.Field<System.Windows.Forms.TabControl>("tabControlMain").TabPages.Count) >= 4);
    }

    [Fact]
    public void OverviewPositionsAreKeptByTheServer()
    {
        string config = Path.Combine(Path.GetTempPath(), "pos_" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
        ServerMaster master = new ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, 4, 0);
        master.storeDevicesFile(master.getDevFileName(), "MMO",
            new List<SlaveProps> { new SlaveProps(DeviceAddress.buildVirtualAddress(0, 5), "Halle 1", false) });
        master.storeDevicesPositionFile(master.getPosFileName(),
            new List<SlavePositions> { new SlavePositions(DeviceAddress.buildVirtualAddress(0, 5), 120, 340) });
        SlavePositions kept = Assert.Single(new ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, 4, 0).getSlavePositionsList());
        Assert.Equal(5u, kept.getDeviceAddress().macId);
        Assert.Equal(120, kept.getPosX());
        Assert.Equal(340, kept.getPosY());
    }

    [Fact]
    public void CurveExportHasOneLineATime()
    {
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
        Assert.Equal(new[] { "Zeit;Rauchkonzentration;Temperatur", t.ToString("G") + ";3;21", t.AddMinutes(1).ToString("G") + ";4;" }, lines);
    }
}
