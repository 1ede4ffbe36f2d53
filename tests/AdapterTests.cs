/*
 * Runs the adapter classes against a gateway process started from a Python script. The script
 * prints what it opens and receives, and it injects frames written to its stdin. The test class is
 * its own decoder and collects only frames from MAC id 5 on StateOutput0. Each theory case gives a
 * frame, waits for it to be decoded, then writes an answer and checks the line the gateway prints
 * for it. Other tests use local TCP listeners to play an adapter that refuses commands or a link
 * that is reset.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElteBex;
using Xunit;
using static ElteBex.MuxServerCmd;

/// <summary>The CAN gateway stand-in (stubs/can_gateway.py), one for the test run: its ports are fixed.</summary>
public class GatewayFixture : IDisposable
{
    private readonly Process gateway;
    private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    public GatewayFixture()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test binaries' directory to the first parent that holds the gateway
        // script.
        while (!File.Exists(Path.Combine(dir, "stubs", "can_gateway.py")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        gateway = Process.Start(new ProcessStartInfo("python3", Path.Combine(dir, "stubs", "can_gateway.py"))
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        // Output lines are queued as they arrive, so WaitLine can consume them in order from the
        // test thread.
        gateway.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        gateway.BeginOutputReadLine();
        // The constructor blocks until the script reports it is listening, so no test connects
        // before the ports are open.
        WaitLine("listening");
    }

    public void Give(string frame)
    {
        gateway.StandardInput.WriteLine(frame);
        gateway.StandardInput.Flush();
    }

    public void WaitLine(string line)
    {
        string got;
        // Lines are taken and discarded until the wanted one appears. Each take waits up to 15
        // seconds, so the timeout restarts with every unrelated line, and a consumed line can
        // never be matched again.
        while (lines.TryTake(out got, 15000))
            if (got == line)
                return;
        throw new TimeoutException("gateway did not print " + line);
    }

    public void Dispose()
    {
        gateway.Kill();
    }
}

[Collection("server")]
public class AdapterTests : CommunicationDecoderInterface
{
    private readonly GatewayFixture gateway;
    private readonly BlockingCollection<CanMsg> decoded = new BlockingCollection<CanMsg>();

    public AdapterTests(GatewayFixture gateway)
    {
        this.gateway = gateway;
    }

    /// <summary>
    /// Every frame is reported as handled, but only successful frames from the watched device and
    /// PDO reach the test.
    /// </summary>
    public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
    {
        if (rc == ComErrCodes.ComOk && muxId == CommunicationHandler.MuxPdoFrame.StateOutput0 && devAddr.macId == 5)
            decoded.Add(canMsg);
        return true;
    }
    public void decodeHistoryMsg(CanMsg canMsg) { }
    public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci) { }
    public void decodeClassMsg(CanMsg canMsg) { }

    [Theory]
    [InlineData(ConnectionType.ConnectionVsCom)]
    [InlineData(ConnectionType.ConnectionAnaGate)]
    [InlineData(ConnectionType.ConnectionIxxatNet)]
    [InlineData(ConnectionType.ConnectionSocket)]
    public void AdapterOpensReceivesAndWritesFrames(ConnectionType type)
    {
        Connection connection = new Connection("127.0.0.1");
        connection.type = type;
        CommunicationInterface ci = null;
        string name = null;
        switch (type)  // as MuxSrv.openCommunication creates them
        {
            case ConnectionType.ConnectionVsCom: ci = new CommunicationVScomNETCAN(7, connection, 50); name = "vscom"; break;
            case ConnectionType.ConnectionAnaGate: ci = new CommunicationAnaGateCan(7, connection, 50); name = "anagate"; break;
            case ConnectionType.ConnectionIxxatNet: ci = new CommunicationIXXATCanNet(7, connection, 50); name = "ixxat"; break;
            case ConnectionType.ConnectionSocket: ci = new CommunicationSocket(7, "127.0.0.1", 8627 + 7, 207); name = "socket"; break;
        }
        // The receive loop runs on a background thread so that a hung adapter cannot keep the test
        // process alive. stop and Close in the finally block end it.
        AdapterCommunication ac = new AdapterCommunication(ci, new CommunicationHandler(), this, 7, null);
        Thread thread = new Thread(ac.communicate);
        thread.IsBackground = true;
        thread.Start();
        try
        {
            gateway.WaitLine(name + " open");
            // The gateway line shows only that the connection reached it; IsOpen confirms the
            // adapter class finished its own open sequence.
            Assert.True(ServerFixture.WaitFor(ci.IsOpen));
            Thread.Sleep(300);  // the adapter class drops what arrives with its last handshake answer
            gateway.Give("785 00 00 01 00 00 00 00 00");
            CanMsg frame;
            // The given frame must come back through AdapterCommunication carrying adapter id 7
            // from the constructor, all eight data bytes, and a third byte of 1.
            Assert.True(decoded.TryTake(out frame, 10000));
            Assert.Equal(7, frame.adapterId);
            Assert.Equal(8, frame.LEN);
            Assert.Equal(1, frame.DATA[2]);

            CanMsg ack = new CanMsg(7);
            CommunicationHandler.buildMsgHeader(ack, 5, CommunicationHandler.MuxDevId.LocalDevId, 0, CommunicationHandler.MuxPdoFrame.CmdEventAction);
            ack.DATA[2] = CommunicationHandler.EventActionAcknowledge;
            ack.DATA[3] = 1;
            ack.LEN = 4;
            // The answer carries four data bytes, so the gateway line checked next lists exactly
            // four.
            Assert.Equal(ComErrCodes.ComOk, ac.Write(ack, null));
            gateway.WaitLine(name + " 685 10 04 00 01");
        }
        finally
        {
            ac.stop();
            ci.Close();
        }
    }
    [Fact]
    public void IxxatResetIsAnsweredAfterAFrameOnTheBus()
    {
        CommunicationIXXATCanNet ci = new CommunicationIXXATCanNet(7, new Connection("127.0.0.1"), 50);
        Assert.Equal(ComErrCodes.ComOk, ci.Open());
        gateway.WaitLine("ixxat open");
        gateway.Give("785 00 00 01 00 00 00 00 00");  // arrives before the answer to the reset
        Thread.Sleep(300);
        // The longer receive timeout gives Reset time to read past the earlier frame to its own
        // answer.
        ci.setReceiveTimeout(3000);
        Assert.Equal(ComErrCodes.ComOk, ci.Reset());
        ci.Close();
    }

    [Fact]
    public void VscomLinkIsClosedWhenTheAdapterRefusesToOpen()
    {
        // an adapter that answers every command with a BELL (error)
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        CommunicationVScomNETCAN ci = new CommunicationVScomNETCAN(7, new Connection("127.0.0.1"), 50);
        ci.setPort(((IPEndPoint)listener.LocalEndpoint).Port);
        // Open runs on its own thread because it blocks on the handshake the test plays. The loop
        // ends when the adapter class closes the socket. If it never closes, the ten-second
        // receive timeout throws and fails the test.
        new Thread(() => ci.Open()) { IsBackground = true }.Start();
        using (Socket peer = listener.AcceptSocket())
        {
            peer.ReceiveTimeout = 10000;
            byte[] buf = new byte[100];
            while (peer.Receive(buf) > 0)  // ends when the adapter class closes the link
                peer.Send(new byte[] { CommunicationVScomNETCAN.BELL });
        }
        listener.Stop();
    }

    [Fact]
    public void AdapterIsClosedAfterARequestOverABrokenLinkFailed()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        CommunicationSocket ci = new CommunicationSocket(7, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 207);
        Assert.Equal(ComErrCodes.ComOk, ci.Open());
        using (Socket peer = listener.AcceptSocket())
        {
            peer.LingerState = new LingerOption(true, 0);  // the link is reset
        }
        Thread.Sleep(300);
        AdapterCommunication ac = new AdapterCommunication(ci, new CommunicationHandler(), this, 7, null);
        // The requests go over the reset link, and the test requires that the adapter reports
        // closed after them and closeAll.
        ac.broadcastRequestData(CommunicationHandler.MuxPdoFrame.RequestAllData);
        ac.broadcastRequestData(CommunicationHandler.MuxPdoFrame.RequestAllData);
        ac.closeAll();
        Assert.False(ci.IsOpen());
        listener.Stop();
    }
}
