/*
 * Tests the console form against the running server of the shared ServerFixture. Private fields
 * are read by name through the fixture, and private methods are called by reflection. Control text
 * is read inside OnWindow, as is the test that changes the form's state.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using ElteBex;
using QuabeNex;
using Xunit;
using static ElteBex.CanClassMsg;
using static ElteBex.MuxServerCmd;

[Collection("server")]
public class ConsoleTests
{
    private readonly ServerFixture f;

    public ConsoleTests(ServerFixture f)
    {
        this.f = f;
    }

    [Fact]
    public void ConsoleShowsConnectionLicenceAndServerVersion()
    {
        // The connection text is checked only once WaitFor has seen the console report connected.
        Assert.True(ServerFixture.WaitFor(() => f.Field<bool>("connected")));
        Assert.Equal("Mit SECURUS 90-MMO-09 Dienst verbunden", f.OnWindow(() => f.Field<TextBox>("textBoxConnection").Text));
        Assert.Equal("Keine gültige Lizenz", f.OnWindow(() => f.Field<TextBox>("textBoxLicense").Text));
        Assert.False(f.Field<License>("license").licenseAvailable);
        Assert.Equal("1.0.0", f.Field<string>("version"));
    }

    [Fact]
    public void OptionSentByTheConsoleIsAppliedAndComesBack()
    {
        GuiCommunication guiCom = f.Field<GuiCommunication>("guiCom");
        guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(new IntCmd(IntCmdType.CmdDBTimeout, 9)));
        // The option must reach the server and then come back into the console's own Options copy,
        // so both sides are polled.
        Assert.True(ServerFixture.WaitFor(() => f.server.getOptions().dbTimeout == 9));
        Assert.True(ServerFixture.WaitFor(() => f.Field<Options>("options").dbTimeout == 9));
    }

    [Fact]
    public void ConsoleLogsInWithThePasswordsTheServerSent()
    {
        UserManagement users = f.Field<UserManagement>("userManagement");
        // Login is retried until the passwords sent by the server have arrived. A wrong password
        // must then fail, and the operator level must not be reported.
        Assert.True(ServerFixture.WaitFor(() => users.loginUser("456")));
        Assert.True(users.isUserLoggedIn(UserManagement.UserLevel.UserService));
        Assert.False(users.loginUser("999"));
        Assert.False(users.isUserLoggedIn(UserManagement.UserLevel.UserOperator));
    }

    [Fact]
    public void ScanCheckFindsMacIdsUsedTwice()
    {
        List<SlaveProps> slaves = new List<SlaveProps>();
        // Four slaves, with MAC id 5 on adapters 0, 1 and 2 and MAC id 7 once: the check returns 5
        // a single time, not once per repeat.
        foreach (uint[] a in new[] { new uint[] { 0, 5 }, new uint[] { 1, 5 }, new uint[] { 0, 7 }, new uint[] { 2, 5 } })
            slaves.Add(new SlaveProps(DeviceAddress.buildVirtualAddress((byte)a[0], a[1]), "AWG " + a[1], false));
        MethodInfo check = typeof(Form1).GetMethod("checkScanResult", BindingFlags.NonPublic | BindingFlags.Instance);
        List<uint> twice = (List<uint>)check.Invoke(f.console, new object[] { new ScanResult(ScanType.NewScan, "MMO", slaves) });
        Assert.Equal(new List<uint> { 5 }, twice);
    }
    [Fact]
    public void SaveHistoryWaitsForTheServiceToConnect()
    {
        // as before the service has sent its options
        FieldInfo connected = typeof(Form1).GetField("connected", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo options = typeof(Form1).GetField("options", BindingFlags.NonPublic | BindingFlags.Instance);
        Options sent = f.Field<Options>("options");
        // Both fields are cleared to look like a console that is not yet connected. They are
        // restored in finally so later tests on the shared fixture still see the connected state.
        // The test passes when the click handler returns without throwing.
        f.OnWindow(() =>
        {
            connected.SetValue(f.console, false);
            options.SetValue(f.console, null);
            try
            {
                typeof(Form1).GetMethod("saveHistoryClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.console, null);
            }
            finally
            {
                connected.SetValue(f.console, true);
                options.SetValue(f.console, sent);
            }
            return 0;
        });
    }
}
