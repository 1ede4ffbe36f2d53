/*
 * Drives the MuxSrv that ServerFixture hosts in a console window over the fixed GUI port 8326 and
 * viewer port 8327, and checks its replies, its log, its options file and the files it writes.
 * Tests in the "server" collection share that fixture, so options, connections and passwords
 * changed by one test stay for the later ones. A TestLink's Next drops what it passes over into
 * seen, so the waits in one test must follow the server's sending order. LoadOptionsFile reads
 * back what the server kept on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ElteBex;
using QuabeNex;
using Xunit;
using static ElteBex.CanClassMsg;
using static ElteBex.MuxServerCmd;

[Collection("server")]
public class ServerTests
{
    private readonly ServerFixture f;

    public ServerTests(ServerFixture f)
    {
        this.f = f;
    }

    /// <summary>
    /// Calls MuxSrv's private loadOptionsFile on the server's own file into a fresh Options of 8
    /// connections; the assert fails if it returns false.
    /// </summary>
    private Options LoadOptionsFile()
    {
        Options options = new Options(8);
        MethodInfo load = typeof(MuxSrv).GetMethod("loadOptionsFile", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True((bool)load.Invoke(f.server, new object[] { Path.Combine(f.baseDir, "config", "options.bin"), options }));
        return options;
    }

    [Fact]
    public void StartsWithoutLicenceAndLogs()
    {
        // The fixture starts without a licence file, so the log names the missing file and zero
        // accepted clients.
        string log = f.LogText();
        Assert.Contains("mmolicense.lic, please retrieve license", log);
        Assert.Contains("Missing license file", log);
        Assert.Contains("Accepting 0 clients", log);
        Assert.Contains(" Started", log);
    }

    [Fact]
    public void GuiGetsVersionLicenceOptionsConfigurationStatesAndCache()
    {
        // A new GUI link gets version, licence, options, active configuration, connection states,
        // history and password settings; each Next skips what comes before its match, so the waits
        // follow that order.
        using (TestLink gui = new TestLink(8326))
        {
            Assert.Equal("1.0.0", gui.Next<StringCmd>(c => c.type == StringCmdType.CmdAssemblyVersion).str);
            Assert.False(gui.Next<License>().licenseAvailable);
            Assert.Equal(8, gui.Next<Options>().connections.Length);
            Assert.Equal("MMOServer", gui.Next<ScanResult>(s => s.scanType == ScanType.ActiveConfig).serverName);
            Assert.False(gui.Next<ConnectionState>(s => s.nr == 7).isOk);
            Assert.Equal(HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootupServer,
                         new HistoryEntry(gui.Next<CanMsg>(m => m.comType == ComType.ComHistoryMsg).DATA, 0).getCode());
            CanMsg pwd = gui.Next<CanMsg>(m => m.comType == ComType.ComCmdMsg && m.DATA[1] == UserManagement.CMD_PASSWORD);
            // The password message carries the user level in its ID.
            Assert.Equal((uint)UserManagement.UserLevel.UserOperator, pwd.ID);
        }
    }

    [Fact]
    public void OptionChangesAreEchoedAndKeptInTheOptionsFile()
    {
        using (TestLink gui = new TestLink(8326))
        {
            // Each change comes back as the full Options, which Next matches on the new value.
            gui.Send(new IntCmd(IntCmdType.CmdStoreDays, 12));
            Assert.Equal(12, gui.Next<Options>(o => o.storeDays == 12).storeDays);
            gui.Send(new MailCmd(true, "mmo@localhost", "127.0.0.1", "user", "Geheim1", false, false, "wache@localhost"));
            gui.Next<Options>(o => o.mail.mailActive);
        }
        // Read after the link is closed: the changes, password included, must have reached
        // options.bin.
        Options kept = LoadOptionsFile();
        Assert.Equal(12, kept.storeDays);
        Assert.True(kept.mail.mailActive);
        Assert.Equal("Geheim1", kept.mail.serverPassword);
        Assert.Equal("wache@localhost", kept.mail.receiverMail);
    }

    [Fact]
    public void ConnectionChangeOpensTheAdapterAndReportsItsState()
    {
        using (TestLink gui = new TestLink(8326))
        {
            Connection vscom = new Connection("127.0.0.1");
            // Pointing connection 0 at the loopback opens the adapter; its state must come back
            // ok.
            gui.Send(new ConnectionCmd(vscom, 0));
            gui.Next<Options>(o => o.connections[0].ip == "127.0.0.1");
            gui.Next<ConnectionState>(s => s.nr == 0 && s.isOk);
            Connection none = new Connection("0.0.0.0");
            none.type = ConnectionType.ConnectionNone;
            // Setting the type to none switches it off again, and the options file keeps that.
            gui.Send(new ConnectionCmd(none, 0));
            gui.Next<Options>(o => o.connections[0].type == ConnectionType.ConnectionNone);
        }
        Assert.Equal(ConnectionType.ConnectionNone, LoadOptionsFile().connections[0].type);
    }

    [Fact]
    public void ViewerIsRefusedWithoutLicence()
    {
        using (TestLink viewer = new TestLink(8327))
        {
            // Without a licence the viewer port answers with a frame whose error code is
            // ComNoLicense.
            viewer.Next<CanMsg>(m => m.err == ComErrCodes.ComNoLicense);
        }
    }

    [Fact]
    public void SecondScanWhileOneRunsIsRefused()
    {
        using (TestLink gui = new TestLink(8326))
        {
            gui.Send(new Cmd(CanClassMsg.CmdType.StartScan));
            gui.Send(new Cmd(CanClassMsg.CmdType.StartScan));
            // The second request, sent while the first scan runs, is answered with OthersScanning.
            gui.Next<Cmd>(c => c.cmdType == CanClassMsg.CmdType.OthersScanning);
        }
    }

    [Fact]
    public void HistoryIsSavedToTheGivenFile()
    {
        // A fresh name, so the existence check below cannot see an older file.
        string file = Path.Combine(Path.GetTempPath(), "history_" + Guid.NewGuid() + ".txt");
        using (TestLink gui = new TestLink(8326))
        {
            gui.Send(new StringCmd(StringCmdType.CmdStoreHistory, file));
            // The chosen path is echoed as the options' history path.
            gui.Next<Options>(o => o.historyPath == file);
        }
        Assert.True(ServerFixture.WaitFor(() => File.Exists(file)));
        // The bootup entry written when the fixture started is part of the saved history.
        Assert.Contains("Bootup Server - Ortskennung: MMOServer", File.ReadAllText(file));
    }

    [Fact]
    public void LogsAreZipped()
    {
        string zip = Path.Combine(Path.GetTempPath(), "logs_" + Guid.NewGuid() + ".zip");
        using (TestLink gui = new TestLink(8326))
        {
            gui.Send(new StringCmd(StringCmdType.CmdStoreLogs, zip));
            Assert.True(ServerFixture.WaitFor(() => File.Exists(zip)));
        }
        // The file exists once created, which may be before the server has written it; the pause
        // lets the archive be finished before it is opened.
        Thread.Sleep(500);
        using (ZipArchive archive = ZipFile.OpenRead(zip))
            Assert.Contains(archive.Entries, e => e.Name.StartsWith("serverOut") && e.Length > 0);
    }

    [Fact]
    public void PasswordChangedFromTheGuiIsKeptAndSentBack()
    {
        // A client-side user manager stands in for the GUI's and learns the current settings from
        // the server's messages.
        UserManagement guiUsers = new UserManagement(UserManagement.Useage.ClientSide, null, Path.GetTempPath());
        using (TestLink gui = new TestLink(8326))
        {
            for (int i = 0; i < 4; i++)  // both passwords, time span, use of passwords
                guiUsers.decodeCmdMsg(gui.Next<CanMsg>(m => m.comType == ComType.ComCmdMsg), null);
            // Setting 777 queues the new password as a message, which sendCachedMessages sends
            // over this link.
            Assert.True(guiUsers.setUserPassword(UserManagement.UserLevel.UserOperator, "777"));
            guiUsers.sendCachedMessages(gui.cs);
            // The server answers with a password frame whose third data byte is the first
            // character in the form the frame carries it.
            gui.Next<CanMsg>(m => m.comType == ComType.ComCmdMsg && m.LEN == 5 && m.DATA[2] == '7' + 19);
            Thread.Sleep(1000);  // each password message logs the user out: let the rest arrive
        }
        // Checked on the server object itself: 777 now logs the operator in.
        Assert.True(f.server.getUserManagement().loginUser("777"));
        Assert.True(f.server.getUserManagement().isUserLoggedIn(UserManagement.UserLevel.UserOperator));
    }

    [Fact]
    public void HistoryEventIsMailedWhenMailIsActive()
    {
        string mailDir = Path.Combine(Path.GetTempPath(), "mail_" + Guid.NewGuid());
        // aiosmtpd runs as a local SMTP server on port 25 whose Mailbox handler writes each mail
        // into mailDir as a maildir.
        Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + mailDir) { UseShellExecute = false });
        try
        {
            // Polls until a TCP connect to port 25 succeeds.
            Assert.True(ServerFixture.WaitFor(() => { try { new TcpClient("127.0.0.1", 25).Close(); return true; } catch (SocketException) { return false; } }));
            using (TestLink gui = new TestLink(8326))
            {
                // Mail is switched on with no user name or password for the local server.
                gui.Send(new MailCmd(true, "mmo@localhost", "127.0.0.1", "", "", false, false, "wache@localhost"));
                gui.Next<Options>(o => o.mail.mailActive && o.mail.serverUserName == "");
                // The login is a history event, and with mail active it is mailed.
                gui.Send(new LoginCmd(UserManagement.UserLevel.UserService));
            }
            string newMail = Path.Combine(mailDir, "new");
            // A maildir puts delivered mail in its new folder.
            Assert.True(ServerFixture.WaitFor(() => Directory.Exists(newMail) && Directory.GetFiles(newMail).Length > 0));
            string mail = File.ReadAllText(Directory.GetFiles(newMail)[0]);
            Assert.Contains("wache@localhost", mail);
            Assert.Contains("MMO Historie", mail);
        }
        finally
        {
            // Killed in finally, so the port is freed even when an assert fails.
            smtp.Kill();
        }
    }
}
