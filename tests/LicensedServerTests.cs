/*
 * Builds, for each test, a licensed server in-process: a ServerMaster that reads a devices file
 * stored just before, a MessageCache wired to a viewer socket server on a free loopback port, and
 * the test class itself as port handler and adapter sender. Frames are fed in as if from an
 * adapter through CommunicationHandler.messageReceived. What the cache sends out is checked either
 * on a TestLink viewer or in toAdapters, which CanMsgReceived fills under a lock. The constructor
 * must finish wiring the cache before startServer, since portConnected replays cached messages to
 * each new viewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ElteBex;
using QuabeNex;
using Xunit;
using static ElteBex.MuxServerCmd;

/// <summary>
/// What the licence unlocks, started behind the check: the server's parts joined as
/// MuxSrv.StartThread joins them, with a License as MuxSrv builds it after the check.
/// </summary>
public class LicensedServerTests : PortInterface, SocketInterface
{
    private readonly ServerMaster serverMaster;
    private readonly MessageCache cache;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own viewer port and server.
    /// </summary>
    private readonly int viewerPort = TestPorts.Free();
    /// <summary>
    /// Frames the server sends toward adapters; both the adder in CanMsgReceived and the reader in
    /// the master check test lock it.
    /// </summary>
    private readonly List<CanMsg> toAdapters = new List<CanMsg>();
    private readonly SocketInterface css;

    public LicensedServerTests()
    {
        // Only the limits the wiring reads are set; showCurve and storeCurveData keep the values
        // of a new License.
        License license = new License();
        license.licenseAvailable = true;
        license.maxClientInstances = 2;
        license.maxAdapterInstances = 1;
        license.maxAwgInstances = 4;
        string config = Path.Combine(Path.GetTempPath(), "mmo_" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
        // This first ServerMaster on the same config folder only writes the devices file: location
        // "Werk A" and one slave at virtual address 0/5, which the tests later expect as the
        // server's location and slave map.
        ServerMaster scan = new ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, license.maxAwgInstances, 0);
        scan.storeDevicesFile(scan.getDevFileName(), "Werk A",
            new List<SlaveProps> { new SlaveProps(DeviceAddress.buildVirtualAddress(0, 5), "Halle 1", false) });
        // the server starts with the stored scan, as MuxSrv does
        serverMaster = new ServerMaster(DeviceAddress.buildLogicalServerAddress(), "1.0.0.0", config, license.maxAwgInstances, 0);
        // 126 reappears in MasterCheckRegistersTheServerAtItsSlaves as the offset from
        // MUX_DP_START_ID of the registration frame.
        serverMaster.setDpSrcMacId(126);
        // This class is the PortInterface, so each accepted viewer goes through portConnected.
        CommunicationSocketServer viewers = new CommunicationSocketServer(IPAddress.Loopback, viewerPort, "", this, null, ConnectionType.ConnectionSocket);
        css = viewers.getSenderInterface();
        // Frames meant for adapters come back to CanMsgReceived below.
        serverMaster.setAdapterSender(this);
        cache = new MessageCache(css, css, this, new MailHandling(new Options(8)), serverMaster, false,
                                 license.showCurve, license.storeCurveData, 7, 5, 300, license.maxAwgInstances, "", config);
        // Started last: a viewer accepted earlier would reach portConnected while cache is still
        // null.
        viewers.startServer(this);
    }

    /// <summary>
    /// Replays the cache's last frames to each new viewer; the second link in
    /// SlaveFramesReachViewersAndNewViewersGetTheLastOnes relies on this.
    /// </summary>
    public void portConnected(CommunicationInterface cs) { cache.sendCachedMessages(cs); }
    public void portAlreadyUsed() { }
    public void ConnectionInitialized(Socket socket, int instanceNr) { }
    public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender) { lock (toAdapters) toAdapters.Add(canMsg); }

    /// <summary>
    /// Builds a state-output PDO frame from the given slave MAC with the event bits in data byte 2
    /// and a length of 8; StateFrame(5, 1) sets the lowest event bit for slave 5.
    /// </summary>
    private static CanMsg StateFrame(uint mac, byte events)
    {
        CanMsg frame = new CanMsg(0);
        CommunicationHandler.buildMsgHeader(frame, mac, CommunicationHandler.MuxDevId.LocalDevId, 0, CommunicationHandler.MuxPdoFrame.StateOutput0);
        CommunicationHandler.setMsgDataHeader(frame);
        frame.DATA[2] = events;
        frame.LEN = 8;
        return frame;
    }

    private void FromAdapter(CanMsg frame)
    {
        // A fresh handler routes the frame into the cache as received without error, the way an
        // adapter's frames arrive.
        new CommunicationHandler().messageReceived(frame, ComErrCodes.ComOk, null, cache, null);
    }

    [Fact]
    public void SlaveFramesReachViewersAndNewViewersGetTheLastOnes()
    {
        using (TestLink viewer = new TestLink(viewerPort))
        {
            FromAdapter(StateFrame(9, 1));  // not a slave of this server
            FromAdapter(StateFrame(5, 1));
            // Next skips other frames until the history entry for MAC 5, so the order of the waits
            // matters; what it passes over is kept only in seen.
            HistoryEntry entry = new HistoryEntry(viewer.Next<CanMsg>(m => m.comType == ComType.ComHistoryMsg
                && new HistoryEntry(m.DATA, 0).getDeviceAddress().macId == 5).DATA, 0);
            Assert.Equal(HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared, entry.getCode());
            // The frame itself is forwarded too, with ID 1920 plus the MAC and the event byte
            // unchanged.
            viewer.Next<CanMsg>(m => m.ID == 1920 + 5 && m.DATA[2] == 1 && m.DATA[0] == 0x10);
            // seen holds everything the waits passed over, so this checks MAC 9 was dropped up to
            // the point the frames for MAC 5 arrived.
            Assert.DoesNotContain(viewer.seen, o => o is CanMsg && ((CanMsg)o).ID == 1920 + 9);
        }
        using (TestLink later = new TestLink(viewerPort))
        {
            // A link opened after the events gets the frame from the cache, not live.
            later.Next<CanMsg>(m => m.ID == 1920 + 5 && m.DATA[2] == 1 && m.DATA[0] == 0x10);
        }
    }

    [Fact]
    public void NewViewerGetsTheServersLocationAndSlaveMap()
    {
        using (TestLink viewer = new TestLink(viewerPort))
        {
            // Rebuilds the header of a server frame of the given kind for the server's own address
            // and waits for a viewer frame with the same ID and first two data bytes.
            Func<CommunicationHandler.MuxPdoFrame, CanMsg> serverFrame = muxId =>
            {
                CanMsg header = new CanMsg(0);
                CommunicationHandler.buildMsgHeader(header, serverMaster.getDeviceAddress(), muxId);
                CommunicationHandler.setMsgDataHeader(header);
                return viewer.Next<CanMsg>(m => m.ID == header.ID && m.DATA[0] == header.DATA[0] && m.DATA[1] == header.DATA[1]);
            };
            // Data bytes 2 to 7 carry the location: six bytes, the length of "Werk A".
            Assert.Equal("Werk A", System.Text.Encoding.ASCII.GetString(serverFrame(CommunicationHandler.MuxPdoFrame.Location0).DATA, 2, 6));
            // Bytes from 2 on form a bitmap of virtual slaves; bit 5 must be set for the one slave
            // stored at start.
            Assert.True(MuxDevice.getBitValue(5, serverFrame(CommunicationHandler.MuxPdoFrame.VirtualSlave0).DATA.Skip(2).ToArray()));
        }
    }

    [Fact]
    public void MasterCheckRegistersTheServerAtItsSlaves()
    {
        cache.operateMasterChecks();
        lock (toAdapters)
        {
            // Single fails on none or on several, so exactly one registration may go out.
            CanMsg register = toAdapters.Single(m => m.ID == CommunicationHandler.MUX_DP_START_ID + 126);
            // Byte 0 is the slave's MAC.
            Assert.Equal(5, register.DATA[0]);
            // The command is little-endian in bytes 2 and 3.
            Assert.Equal((int)CommunicationHandler.DPFrame.PacketCmdMasterInitSlave, register.DATA[2] | register.DATA[3] << 8);
        }
    }
    [Fact]
    public void ServerCommandFromAViewerRunsOnceWhateverTheAdapters()
    {
        // the receiver of the viewers' frames as MuxSrv builds it, with two adapters
        AdapterCommunication[] adapters = { new AdapterCommunication(new CommunicationPeak(0), new CommunicationHandler(), cache, 0, null),
                                            new AdapterCommunication(new CommunicationPeak(1), new CommunicationHandler(), cache, 1, null) };
        // The receiver is a private nested type of MuxSrv, made by reflection with both adapters,
        // the server master and the viewer sender.
        SocketInterface fromViewers = (SocketInterface)Activator.CreateInstance(
            typeof(MuxSrv).GetNestedType("ClientSocketReceiver", BindingFlags.NonPublic), adapters, serverMaster, null, css);
        CanMsg ack = new CanMsg(254);
        CommunicationHandler.buildMsgHeader(ack, serverMaster.getDeviceAddress(), CommunicationHandler.MuxPdoFrame.CmdEventAction);
        ack.DATA[2] = CommunicationHandler.EventActionAcknowledge;
        ack.DATA[3] = (byte)CommunicationHandler.eZENSANIAEvents.EventCommunicationMalfunction;
        ack.LEN = 5;
        // The acknowledgement is addressed to the server itself; with two adapters in the
        // receiver, the history must still show it once.
        fromViewers.CanMsgReceived(ack, 0, null);
        string history = Path.GetTempFileName();
        cache.storeHistory(history);
        // Exactly one history line may hold the acknowledgement text.
        Assert.Single(File.ReadAllLines(history), l => l.Contains("Bestaetigt"));
    }
}
