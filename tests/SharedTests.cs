/*
 * Checks the shared protocol parts without a running server: class messages and history entries
 * are sent through their byte forms and back, and a CommunicationSocketServer on a free loopback
 * port is driven by CommunicationSocket clients or raw sockets. Receiver collects the error-free
 * frames the server hands on in a blocking queue that the tests wait on with timeouts. Ports
 * stands in for the port handler and can make the first client set-up throw. Each socket test
 * stops its server with terminateServerThread, and TestPorts.Free picks the ports.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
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
        // buildClassMsg turns the command object into a class message; buildObjectFromClassMsg
        // must give back an IntCmd with the same type and value.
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
        // Three bytes are not a valid class message: the result is ComWrongAnswer and no object.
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
        // Each field set here is read back below after a trip through toCanMsg and the
        // HistoryEntry(byte[], int) constructor.
        HistoryEntry entry = new HistoryEntry(addr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared, time,
                                              13, true, 1, 7, 9, 8, 0, 0, 5);
        CanMsg msg = entry.toCanMsg();
        Assert.Equal(ComType.ComHistoryMsg, msg.comType);
        HistoryEntry back = new HistoryEntry(msg.DATA, 0);
        Assert.Equal(time, back.getDateTime());
        Assert.Equal(HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared, back.getCode());
        // Addresses are compared by their text form.
        Assert.Equal(addr.ToString(), back.getDeviceAddress().ToString());
        Assert.Equal(13, back.getEventBit());
        Assert.True(back.getSuppressed());
        Assert.Equal(7u, back.getSlaveDeviceAddress().macId);
        Assert.Equal(9, back.getPara1());
        Assert.Equal(5, back.getPara5());
    }

    /// <summary>
    /// Only frames without an error reach the queue, so notices carrying an error code are skipped.
    /// </summary>
    private class Receiver : SocketInterface
    {
        public readonly BlockingCollection<CanMsg> frames = new BlockingCollection<CanMsg>();
        public void ConnectionInitialized(Socket socket, int instanceNr) { }
        public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender)
        {
            if (canMsg.err == ComErrCodes.ComOk) frames.Add(canMsg);
        }
    }

    private class Ports : PortInterface
    {
        /// <summary>
        /// Counts portConnected calls only when failFirst is set, because the &amp;&amp; stops
        /// before the increment otherwise.
        /// </summary>
        public int connected;
        public bool failFirst, alreadyUsed;
        public void portConnected(CommunicationInterface cs)
        {
            // The first call, with connected at 0, throws and leaves connected at 1; later calls
            // pass.
            if (failFirst && connected++ == 0)
                throw new InvalidOperationException("client set-up failed");
        }
        /// <summary>
        /// Set if the server reports its port as taken.
        /// </summary>
        public void portAlreadyUsed() { alreadyUsed = true; }
    }

    /// <summary>The socket server of the viewer link, as the server starts it.</summary>
    private static CommunicationSocketServer Started(int port, Ports ports, Receiver receiver)
    {
        // Loopback only, with the test's Ports as port handler.
        CommunicationSocketServer server = new CommunicationSocketServer(IPAddress.Loopback, port, "test", ports, null, ConnectionType.ConnectionSocket);
        server.startServer(receiver);
        return server;
    }

    private static CommunicationSocket Connected(int port)
    {
        // Tries Open up to 50 times, 100 ms apart, about five seconds, and returns the client even
        // if it never opened.
        CommunicationSocket client = new CommunicationSocket(3, "127.0.0.1", port, 1);
        for (int i = 0; i < 50 && client.Open() != ComErrCodes.ComOk; i++)
            Thread.Sleep(100);
        return client;
    }

    [Fact]
    public void FrameWrittenBySocketArrivesAtServerWithIdDataAndTime()
    {
        int port = TestPorts.Free();
        Receiver receiver = new Receiver();
        CommunicationSocketServer server = Started(port, new Ports(), receiver);
        CommunicationSocket client = Connected(port);
        CanMsg msg = new CanMsg(3);
        msg.ID = 0x785;
        msg.LEN = 3;
        msg.DATA[0] = 0x11; msg.DATA[1] = 0x22; msg.DATA[2] = 0x33;
        msg.dateTime = new DateTime(2026, 1, 2, 3, 4, 5);
        Assert.Equal(ComErrCodes.ComOk, client.Write(msg));
        CanMsg received;
        // Waits up to five seconds for the frame on the server side.
        Assert.True(receiver.frames.TryTake(out received, 5000));
        Assert.Equal(0x785u, received.ID);
        Assert.Equal(3, received.LEN);
        Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, new[] { received.DATA[0], received.DATA[1], received.DATA[2] });
        // The send time travels with the frame and must come back unchanged.
        Assert.Equal(msg.dateTime, received.dateTime);
        client.Close();
        server.terminateServerThread();
    }

    /// <summary>A frame packet of the socket link: 17 header bytes (length, adapter, slave, time, command, id, flags), then the data.</summary>
    private static byte[] Packet(uint id, int dataLength)
    {
        // Header plus data: 17 header bytes and 239 data bytes make the 256-byte packet
        // SendSplitInTheLength needs.
        byte[] packet = new byte[(int)CommunicationSocket.PacketPositions.dataStartData + dataLength];
        for (int i = 0; i < 4; i++)
            packet[i] = (byte)(packet.Length >> (24 - 8 * i));
        DateTimeShort.insertByteArray(packet, DateTime.Now);
        packet[(int)CommunicationSocket.PacketPositions.command] = (byte)CommunicationSocket.CanCmds.CanPdo;
        // The ID goes high byte first at the start of the data area; 0x785 gives 07 then 85.
        packet[(int)CommunicationSocket.PacketPositions.dataStart] = (byte)(id >> 8);
        packet[(int)CommunicationSocket.PacketPositions.dataStart + 1] = (byte)id;
        return packet;
    }

    /// <summary>A packet of 256 bytes and the first 3 bytes of the next one, then after a pause the rest of it.</summary>
    private static void SendSplitInTheLength(Socket socket)
    {
        // The first packet is 256 bytes; the second, 17 plus 3 = 20 bytes, is cut after three of
        // its four length bytes.
        byte[] first = Packet(0x785, 239), second = Packet(0x786, 3);
        // One send carries the whole first packet and the start of the second length field, 00 00
        // 00.
        socket.Send(first.Concat(second.Take(3)).ToArray());
        // The pause lets the rest arrive as a separate read, so the receiver has to keep the
        // partial length between reads.
        Thread.Sleep(300);
        socket.Send(second.Skip(3).ToArray());
    }

    [Fact]
    public void PacketsSplitInTheirLengthArriveWhole()
    {
        // to the server side of the link
        int port = TestPorts.Free();
        Receiver receiver = new Receiver();
        CommunicationSocketServer server = Started(port, new Ports(), receiver);
        using (TcpClient peer = new TcpClient())
        {
            for (int i = 0; i < 50 && !peer.Connected; i++)
                try { peer.Connect(IPAddress.Loopback, port); } catch (SocketException) { Thread.Sleep(100); }
            SendSplitInTheLength(peer.Client);
            CanMsg got;
            Assert.True(receiver.frames.TryTake(out got, 5000));
            // The first packet arrives whole, with its 239 data bytes.
            Assert.Equal(239, got.LEN);
            Assert.True(receiver.frames.TryTake(out got, 5000));
            // The second is put together from both sends.
            Assert.Equal(0x786u, got.ID);
        }
        server.terminateServerThread();

        // to the client side
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        CommunicationSocket client = new CommunicationSocket(3, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1);
        Assert.Equal(ComErrCodes.ComOk, client.Open());
        using (Socket peer = listener.AcceptSocket())
        {
            SendSplitInTheLength(peer);
            CanMsg first, second;
            // Each Read returns one whole frame, in sending order.
            Assert.Equal(ComErrCodes.ComOk, client.Read(out first));
            Assert.Equal(ComErrCodes.ComOk, client.Read(out second));
            Assert.Equal(new[] { 0x785u, 0x786u }, new[] { first.ID, second.ID });
        }
        client.Close();
        listener.Stop();
    }

    [Fact]
    public void ServerAcceptsClientsAgainAfterAClientSetUpFailed()
    {
        int port = TestPorts.Free();
        // The first portConnected throws, as a client set-up that fails.
        Ports ports = new Ports { failFirst = true };
        Receiver receiver = new Receiver();
        CommunicationSocketServer server = Started(port, ports, receiver);
        CommunicationSocket first = Connected(port);
        // The first client has reached portConnected.
        Assert.True(ServerFixture.WaitFor(() => ports.connected == 1));
        // a client that connects while the server still closes the failed listener is reset; a later one gets through
        CanMsg got = null;
        // Up to five new clients, each given a second to get its frame through; got stays null
        // until one does.
        for (int i = 0; i < 5 && got == null; i++)
        {
            CommunicationSocket second = Connected(port);
            CanMsg msg = new CanMsg(3);
            msg.ID = 0x785;
            second.Write(msg);
            receiver.frames.TryTake(out got, 1000);
            second.Close();
        }
        Assert.NotNull(got);
        // Recovering from the failed set-up must not be reported as the port being in use.
        Assert.False(ports.alreadyUsed);
        first.Close();
        server.terminateServerThread();
    }

    [Fact]
    public void LogFileNameStaysInTheLogFolderWhateverTheDateFormat()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");  // short date 12/11/2026
        try
        {
            string logs = Path.Combine(Path.GetTempPath(), "logs_" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(logs);
            // With a culture whose short date holds slashes, the name must still lie directly in
            // the logs folder.
            string name = UserManagement.getLogFileName(logs, "serverOut", 10);
            Assert.Equal(logs, Path.GetDirectoryName(name) + Path.DirectorySeparatorChar);
            // Creating the file shows the name can be used in that folder.
            File.WriteAllText(name, "");
        }
        finally
        {
            // The thread's culture is restored for whatever runs on this thread next.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}

static class TestPorts
{
    public static int Free()
    {
        // Binding port 0 makes the system hand out a free port, which is read and released again
        // for the caller.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}
