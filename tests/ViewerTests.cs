/*
 * A shared viewer fixture, plus tests of the event table, acknowledgement, tray restore and
 * history rows. ViewerFixture starts the real form, reaches its private fields by reflection on
 * its thread, raises grid clicks as the grid would, logs an operator in with passwords from a
 * server-side UserManagement, and can swap the link for a Recorder. ViewerTests build state frames
 * for local devices and check the rows those frames produce.
 */
extern alias viewer;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElteBex;
using Microsoft.Win32;
using Xunit;
using ViewerForm = viewer::AWGViewer.Form1;
using MuxCommunication = viewer::AWGViewer.MuxCommunication;

/// <summary>
/// The viewer as a user starts it, with no server address set (the test server refuses viewers
/// without licence): frames reach it through its MuxCommunication as from the server link.
/// </summary>
public class ViewerFixture
{
    /// <summary>
    /// The form under test, created on its own UI thread by UiThread.Show; all later access goes
    /// through OnWindow.
    /// </summary>
    public ViewerForm viewer;

    public ViewerFixture()
    {
        // where the viewer is started, the Run key exists, as on Windows
        Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
        viewer::AWGViewer.Properties.Settings.Default.IpGateway1 = "";
        viewer = UiThread.Show(() => new ViewerForm());
        // Waits for the window handle, since Invoke needs one, and for ledHandler to be set.
        Assert.True(ServerFixture.WaitFor(() => viewer != null && viewer.IsHandleCreated && Field<object>("ledHandler") != null));
    }

    public T OnWindow<T>(Func<T> func)
    {
        // Invoke runs the function on the form's thread and blocks until it returns; the boxed
        // result is cast back to T.
        return (T)viewer.Invoke(new Func<object>(() => func()));
    }

    public T Field<T>(string name)
    {
        // A misspelt name gives a null FieldInfo, and reading through it then throws.
        FieldInfo field = typeof(ViewerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        return OnWindow(() => (T)field.GetValue(viewer));
    }

    /// <summary>A click on the button of a table's row, raised as the grid raises it.</summary>
    public void ClickButton(string grid, int row, string column)
    {
        DataGridView view = Field<DataGridView>(grid);
        OnWindow(() =>
        {
            DataGridViewCell cell = view.Rows[row].Cells[column];
            // The cell is found by column name, so moving a column's display position does not
            // change the target. Calling the protected OnCellContentClick runs the viewer's
            // CellContentClick handler.
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view, new object[] { new DataGridViewCellEventArgs(cell.ColumnIndex, cell.RowIndex) });
            return 0;
        });
    }

    /// <summary>The server's passwords, in use: the operator logs in.</summary>
    public void LogInOperator()
    {
        ViewerTests.Recorder passwords = new ViewerTests.Recorder();
        // A server-side UserManagement with its own temp path sends its cached password messages
        // into a Recorder. Those frames are then fed to the viewer, so login with "123" works
        // there.
        new UserManagement(UserManagement.Useage.ServerSide, null, Path.GetTempPath() + Guid.NewGuid()).sendCachedMessages(passwords);
        passwords.written.ForEach(FromServer);
        Assert.True(Field<UserManagement>("userManagement").loginUser("123"));
    }

    /// <summary>What the viewer writes to the server, recorded in place of its link.</summary>
    internal ViewerTests.Recorder Record()
    {
        ViewerTests.Recorder recorder = new ViewerTests.Recorder();
        // Replaces MuxCommunication's private link, so every later write lands in the recorder.
        // Nothing here puts the old link back.
        typeof(MuxCommunication).GetField("ci", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Field<MuxCommunication>("communication"), recorder);
        return recorder;
    }

    /// <summary>A frame from the server link, decoded as AdapterCommunication hands it on.</summary>
    public void FromServer(CanMsg frame)
    {
        // A new CommunicationHandler decodes the frame with ComOk and hands it to the viewer's
        // MuxCommunication.
        new CommunicationHandler().messageReceived(frame, ComErrCodes.ComOk, null, Field<MuxCommunication>("communication"), null);
    }
}

[Collection("server")]
public class ViewerTests
{
    private readonly ViewerFixture f;

    public ViewerTests(ServerFixture server)
    {
        f = server.Viewer;
    }

    /// <summary>
    /// Stands in for the link: Write only appends to written, Read always reports a timeout with no
    /// message, and the other calls succeed.
    /// </summary>
    internal class Recorder : CommunicationInterface
    {
        public readonly System.Collections.Generic.List<CanMsg> written = new System.Collections.Generic.List<CanMsg>();
        public ComErrCodes Open() { return ComErrCodes.ComOk; }
        public bool IsOpen() { return true; }
        public ComErrCodes Close() { return ComErrCodes.ComOk; }
        public ComErrCodes Read(out CanMsg canMsg) { canMsg = null; return ComErrCodes.ComTimeout; }
        public ComErrCodes Write(CanMsg canMsg) { written.Add(canMsg); return ComErrCodes.ComOk; }
        public ComErrCodes RequestStatus() { return ComErrCodes.ComOk; }
        public ComErrCodes Reset() { return ComErrCodes.ComOk; }
        public byte getAdapterId() { return 255; }
        public void HandleServerSide(SocketInterface si) { }
        public void setReceiveTimeout(int msec) { }
        public void setSendTimeout(int msec) { }
    }

    private static CanMsg State(uint mac, CommunicationHandler.MuxPdoFrame muxId, byte b2)
    {
        CanMsg frame = new CanMsg(0);
        // A local device at index 0; byte 2 carries the state value, and the rest of the eight
        // data bytes stay zero.
        CommunicationHandler.buildMsgHeader(frame, mac, CommunicationHandler.MuxDevId.LocalDevId, 0, muxId);
        CommunicationHandler.setMsgDataHeader(frame);
        frame.DATA[2] = b2;
        frame.LEN = 8;
        return frame;
    }

    private DataRow[] Rows(string table)
    {
        DataTable dt = f.Field<DataTable>(table);
        // The rows are copied to an array on the window's thread, so callers iterate without
        // touching the table elsewhere.
        return f.OnWindow(() => { DataRow[] rows = new DataRow[dt.Rows.Count]; dt.Rows.CopyTo(rows, 0); return rows; });
    }

    private bool HasRow(string table, string text)
    {
        foreach (DataRow row in Rows(table))
            if (((string)row[1]).Contains(text))
                return true;
        return false;
    }

    [Fact]
    public void UnreachableServerIsShownAsMalfunction()
    {
        // With no gateway address the server is never reached, which should appear as an event row
        // and light the malfunction LED.
        Assert.True(ServerFixture.WaitFor(() => HasRow("dtEvent", "LAN-Verbindung zum Server")));
        Assert.True(f.OnWindow(() => f.Field<DataGridView>("dataGridViewEvent").Visible));
        Assert.True(f.OnWindow(() => ((viewer::EASWindowsFormsControlLibrary.Led)f.Field<object>("ledMalfunction")).Active));
    }

    [Fact]
    public void StateFramesOfADeviceAddAndRemoveItsEvent()
    {
        // Value 1 in StateOutput0 should add the smoke switch alarm row. The second batch clears
        // it with 0 and resends StateOutput2, which should remove the row.
        f.FromServer(State(5, CommunicationHandler.MuxPdoFrame.StateOutput0, 1));
        f.FromServer(State(5, CommunicationHandler.MuxPdoFrame.StateOutput1, 0));
        f.FromServer(State(5, CommunicationHandler.MuxPdoFrame.StateOutput2, 0));
        Assert.True(ServerFixture.WaitFor(() => HasRow("dtEvent", "Alarm Rauchschalteralarm")));
        Assert.Equal("Alarm ", f.OnWindow(() => f.Field<TextBox>("textBoxEventMessage").Text));

        f.FromServer(State(5, CommunicationHandler.MuxPdoFrame.StateOutput0, 0));
        f.FromServer(State(5, CommunicationHandler.MuxPdoFrame.StateOutput2, 0));
        Assert.True(ServerFixture.WaitFor(() => !HasRow("dtEvent", "Alarm Rauchschalteralarm")));
    }

    [Fact]
    public void AcknowledgeSendsTheEventActionTheDeviceExpects()
    {
        f.FromServer(State(6, CommunicationHandler.MuxPdoFrame.StateOutput0, 2));
        f.FromServer(State(6, CommunicationHandler.MuxPdoFrame.StateOutput2, 0));
        int row = -1;
        // Value 2 gives a Voralarm row, and its index in the data table is kept to compare with
        // its grid position.
        Assert.True(ServerFixture.WaitFor(() => (row = Array.FindIndex(Rows("dtEvent"), r => ((string)r[1]).Contains("Voralarm"))) >= 0));
        Recorder recorder = f.Record();
        f.LogInOperator();
        // the user sorts the table by time, so that the row stands apart from its place in the data, and moves the column
        DataGridView view = f.Field<DataGridView>("dataGridViewEvent");
        f.OnWindow(() =>
        {
            view.Sort(view.Columns[3], row == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
            view.Columns["AcknowledgeButtons"].DisplayIndex = 0;
            return 0;
        });
        int gridRow = f.OnWindow(() => view.Rows.Cast<DataGridViewRow>().First(r => ((string)((DataRowView)r.DataBoundItem).Row[1]).Contains("Voralarm")).Index);
        Assert.NotEqual(row, gridRow);
        f.ClickButton("dataGridViewEvent", gridRow, "AcknowledgeButtons");
        f.OnWindow(() =>
        {
            ((BindingSource)view.DataSource).RemoveSort();
            view.Columns["AcknowledgeButtons"].DisplayIndex = (int)viewer::AWGViewer.EventTable.DataIndexes.acknowledge;
            return 0;
        });
        CanMsg ack = Assert.Single(recorder.written);
        // The acknowledgement goes to MUX_CMD_START_ID plus mac 6, with the event action and
        // acknowledge code in the data bytes checked below.
        Assert.Equal(CommunicationHandler.MUX_CMD_START_ID + 6, ack.ID);
        Assert.Equal(new byte[] { 0x10, (byte)CommunicationHandler.MuxPdoFrame.CmdEventAction, CommunicationHandler.EventActionAcknowledge, 1, 0 },
                     new[] { ack.DATA[0], ack.DATA[1], ack.DATA[2], ack.DATA[3], ack.DATA[4] });
    }

    [Fact]
    public void NewEventBringsTheWindowBackFromTheTray()
    {
        // The window is minimised first, and a remote alarm state must restore it to Normal.
        f.OnWindow(() => { f.viewer.WindowState = FormWindowState.Minimized; return 0; });
        f.FromServer(State(8, CommunicationHandler.MuxPdoFrame.StateOutput0, 4));  // Fernalarm
        f.FromServer(State(8, CommunicationHandler.MuxPdoFrame.StateOutput2, 0));
        Assert.True(ServerFixture.WaitFor(() => f.OnWindow(() => f.viewer.WindowState) == FormWindowState.Normal));
    }

    [Fact]
    public void HistoryMessageBecomesAHistoryRow()
    {
        DeviceAddress awg = new DeviceAddress(0, 7, CommunicationHandler.MuxDevId.LocalDevId, 0);
        // An appeared-event entry for mac 7 should become a history row whose text contains
        // "Aufgetreten: ".
        HistoryEntry entry = new HistoryEntry(awg, HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared,
                                              new DateTime(2026, 12, 1, 8, 0, 0), 8, false, 0, 0, 0, 0, 0, 0, 0);
        f.FromServer(entry.toCanMsg());
        Assert.True(ServerFixture.WaitFor(() => HasRow("dtHistory", "Aufgetreten: ")));
    }
}
