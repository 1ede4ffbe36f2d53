using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElteBex;
using Xunit;

public class SharedTests
{
    [Fact]
    public void ClassMessageComesBackAsTheObjectSent()
    {
        CanMsg msg = MuxServerCmd.buildClassMsg(new CanClassMsg.IntCmd(CanClassMsg.IntCmdType.CmdStoreDays, 17));
        Assert.Equal(ComType.ComClassMsg, msg.comType);
        object obj;
        Assert.Equal(ComErrCodes.ComOk, ((CanClassMsg)msg).buildObjectFromClassMsg(out obj));
        CanClassMsg.IntCmd cmd = Assert.IsType<CanClassMsg.IntCmd>(obj);
        Assert.Equal(CanClassMsg.IntCmdType.CmdStoreDays, cmd.type);
        Assert.Equal(17, cmd.val);
    }

    [Fact]
    public void BrokenClassMessageIsReportedAsWrongAnswer()
    {
        CanClassMsg msg = new CanClassMsg(0);
        msg.DATA = new byte[] { 1, 2, 3 };
        object obj;
        Assert.Equal(ComErrCodes.ComWrongAnswer, msg.buildObjectFromClassMsg(out obj));
        Assert.Null(obj);
        // an object of a class outside the protocol is not built
        msg = (CanClassMsg)MuxServerCmd.buildClassMsg(new Version(1, 2));
        Assert.Equal(ComErrCodes.ComWrongAnswer, msg.buildObjectFromClassMsg(out obj));
        Assert.Null(obj);
    }

    [Fact]
    public void HistoryEntryKeepsItsFieldsThroughTheByteForm()
    {
        DateTime time = new DateTime(2026, 12, 10, 14, 5, 33);
        DeviceAddress addr = new DeviceAddress(1, 12, CommunicationHandler.MuxDevId.RssDevId, 3);
        HistoryEntry entry = new HistoryEntry(addr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared, time,
                                              13, true, 1, 7, 9, 8, 0, 0, 5);
        CanMsg msg = entry.toCanMsg();
        Assert.Equal(ComType.ComHistoryMsg, msg.comType);
        HistoryEntry back = new HistoryEntry(msg.DATA, 0);
        Assert.Equal(time, back.getDateTime());
        Assert.Equal(HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared, back.getCode());
        Assert.Equal(addr.ToString(), back.getDeviceAddress().ToString());
        Assert.Equal(13, back.getEventBit());
        Assert.True(back.getSuppressed());
        Assert.Equal(7u, back.getSlaveDeviceAddress().macId);
        Assert.Equal(9, back.getPara1());
        Assert.Equal(5, back.getPara5());
    }

    private class Receiver : SocketInterface
    {
        public CanMsg received;
        public readonly ManualResetEvent arrived = new ManualResetEvent(false);
        public void ConnectionInitialized(Socket socket, int instanceNr) { }
        public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender)
        {
            if (canMsg.err == ComErrCodes.ComOk) { received = canMsg; arrived.Set(); }
        }
    }

    private class Ports : PortInterface
    {
        public void portConnected(CommunicationInterface cs) { }
        public void portAlreadyUsed() { }
    }

    [Fact]
    public void FrameWrittenBySocketArrivesAtServerWithIdDataAndTime()
    {
        int port = TestPorts.Free();
        CommunicationSocketServer server = new CommunicationSocketServer(IPAddress.Loopback, port, "test", new Ports(), null, ConnectionType.ConnectionSocket);
        Receiver receiver = new Receiver();
        server.startServer(receiver);
        CommunicationSocket client = new CommunicationSocket(3, "127.0.0.1", port, 1);
        for (int i = 0; i < 50 && client.Open() != ComErrCodes.ComOk; i++)
            Thread.Sleep(100);
        CanMsg msg = new CanMsg(3);
        msg.ID = 0x785;
        msg.LEN = 3;
        msg.DATA[0] = 0x11; msg.DATA[1] = 0x22; msg.DATA[2] = 0x33;
        msg.dateTime = new DateTime(2026, 1, 2, 3, 4, 5);
        Assert.Equal(ComErrCodes.ComOk, client.Write(msg));
        Assert.True(receiver.arrived.WaitOne(5000));
        Assert.Equal(0x785u, receiver.received.ID);
        Assert.Equal(3, receiver.received.LEN);
        Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, new[] { receiver.received.DATA[0], receiver.received.DATA[1], receiver.received.DATA[2] });
        Assert.Equal(msg.dateTime, receiver.received.dateTime);
        client.Close();
        server.terminateServerThread();
    }
}

static class TestPorts
{
    public static int Free()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}
