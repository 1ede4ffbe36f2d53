/*
 * Holds the state of one multiplexed CAN device, made up of a local device and nrRss sensor
 * sub-devices, and encodes that state into CAN frames. Setters and event handlers change the byte
 * arrays and dictionaries, then call buildMuxPdo, which builds one frame per mux id and either
 * hands it to a SocketInterface or appends it to sendMsgs under sendLock. sendStoredMessages and
 * sendNextMessage later drain that queue to the given interfaces and to the listeners. Commands
 * enter through executeCanCmd under receiveLock and end by rebuilding and flushing frames. As time
 * master, a daily timer also emits timestamp frames.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;

namespace ElteBex
{
    public class MuxCreatorDevice : SqlConnectionInterface
    {

        /// <summary>
        /// Indexes the second level of each events row and of the arrays that getDictArray and
        /// getEventArray return. NrEventBaseTypes is not a slot but the count, 3, used to size
        /// those arrays.
        /// </summary>
        public enum EventTypes
        {
            Events,
            SuppressedEvents,
            ActualEvents,
            NrEventBaseTypes
        }

        /// <summary>
        /// Callback that executeCanCmd uses, when one is passed, to drop a slave device after an
        /// acknowledgement of the uncontrolled-device event.
        /// </summary>
        public interface DeviceRemoveInterface
        {
            void removeDevice(DeviceAddress devAddr);
        }

        private DeviceAddress devAddr;
        protected String devName = "unknown";
        private int nrRss;
        /// <summary>
        /// When true, buildBootMuxIds also builds frames for sensor 0; otherwise it starts at
        /// sensor 1.
        /// </summary>
        private bool hasRsa;
        /// <summary>
        /// Parsed into three version bytes of the device's RssThresholdData frame; buildMuxPdo
        /// needs it to contain at least three dots.
        /// </summary>
        private String assemblyVersion;
        /// <summary>
        /// Raw stored value; getEasBusTimeout raises anything below 120 to 120 before it is
        /// encoded.
        /// </summary>
        private ushort easBusTimeout;

        /// <summary>
        /// Slaves listed here get their presence bit set by initSlaves. They also get their own
        /// Location frames when buildMuxPdo(array) builds location frames for an address whose
        /// devId is 0.
        /// </summary>
        protected List<SlaveProps> slaveList = new List<SlaveProps>();
        protected List<SlavePositions> slavePosList = new List<SlavePositions>();

        // these values are presented at the mux pdo
        // if a different value is added also insert it in the methods below
        private byte[][][] events;
        /// <summary>
        /// One 3-byte row per sensor id 0..nrRss, indexed directly by sensorId; the constructor
        /// fills each row with 2, 3, 4.
        /// </summary>
        private byte[][] processVals;
        /// <summary>
        /// One 6-byte row per sensor id; rows start as 25, 28, 31, 34, 37, 0 until executeCanCmd or
        /// setThresholdVals overwrite them.
        /// </summary>
        private byte[][] thresholdVals;
        /// <summary>
        /// Slave presence bits keyed by slave adapter id. Each value is an 18-byte array from
        /// getByteArray in which bit number macId marks one slave, and it is sent as three 6-byte
        /// VirtualSlave frames.
        /// </summary>
        private Dictionary<byte, byte[]> slaveDeviceMacs;
        /// <summary>
        /// Fifteen dictionaries indexed by LocalManagedRemoteEventTypes value, each keyed by slave
        /// adapter id and holding 18-byte bit arrays like slaveDeviceMacs. getDict picks one of
        /// them directly; getDictArray picks an events/suppressed/actual triple.
        /// </summary>
        private Dictionary<byte, byte[]>[] localManagedRemoteEvents;

        /// <summary>
        /// Bit field sent in the StateOutput2 frame: setStateValue sets 1 for active, 16 for
        /// service and 32 for master.
        /// </summary>
        private byte status;
        private byte specificStatus;
        /// <summary>
        /// Mirrors of the status bits; setStateValue compares against them so a frame is only
        /// rebuilt on a real change.
        /// </summary>
        private bool service;
        private bool active;
        private bool master;

        /// <summary>
        /// Changed only through setTimeMaster; it gates timestamp sending and sets bit 0x04 in the
        /// device's RssThresholdData frame.
        /// </summary>
        private bool timeMaster;
        /// <summary>
        /// Exists only while timeMaster is true; setTimeMaster creates and disposes it.
        /// </summary>
        private System.Threading.Timer dayTimer;
        private System.Threading.TimerCallback timerDelegate;
        /// <summary>
        /// Receiver of timestamp frames; sendTimeStampMsg sends nothing while it is null.
        /// </summary>
        private SocketInterface adapterSender;
        /// <summary>
        /// Set by the first flush through sendStoredMessages(SocketInterface) that sends a
        /// timestamp; nothing in this class clears it again.
        /// </summary>
        private bool firstTimeMsgSend;

        /// <summary>
        /// Selects RssProcessData2 instead of RssProcessData for sensors, changes the
        /// RssConfigData2 bytes and sets bit 0x08 in the device's RssThresholdData frame.
        /// </summary>
        private bool tks;

        // objects to presorve thread safety
        private object sendLock = new object();
        /// <summary>
        /// Serializes executeCanCmd calls. sendLock separately guards sendMsgs, so code that only
        /// takes sendLock is not held up for the whole length of a running command.
        /// </summary>
        private object receiveLock = new object();
        /// <summary>
        /// Queue of built frames in build order; every access to it in this class takes sendLock.
        /// </summary>
        private List<CanMsg> sendMsgs = new List<CanMsg>();


        /// <summary>
        /// Listeners are called synchronously and in registration order by the fire methods.
        /// </summary>
        private List<MuxCreatorMessageInterface> msgListener = new List<MuxCreatorMessageInterface>();

        /// <summary>
        /// Only stored and returned by this class.
        /// </summary>
        private uint dpSrcMacId;
        /// <summary>
        /// Prepended to sensor names in Location frames, so prefix "A" and sensor 2 give "ARSS2".
        /// </summary>
        private String rssPrefix = "";

        /// <summary>
        /// Allocates every state array up front from nrRss. events gets 2 + nrRss + 1 rows because
        /// getDevIdx maps virtual to 0, local to 1 and sensor s to 2 + s; for example nrRss = 2
        /// gives 5 rows, with sensor 2 at index 4. Only the timer callback is created here; the
        /// timer itself is created by setTimeMaster(true).
        /// </summary>
        public MuxCreatorDevice(DeviceAddress devAddr, int nrRss, bool hasRsa, String assemblyVersion)
        {
            this.devAddr = devAddr;
            this.nrRss = nrRss;
            this.hasRsa = hasRsa;
            this.assemblyVersion = assemblyVersion;

            events = new byte[2 + nrRss + 1][][];
            for (int i = 0; i < events.Length; i++)
            {
                events[i] = new byte[(int)EventTypes.NrEventBaseTypes][];
                for (int j = 0; j < events[i].Length; j++)
                {
                    // Each event array has eight bytes: StateOutput0 sends bytes 0-5 of Events and
                    // StateOutput1 sends bytes 6-7.
                    events[i][j] = new byte[8];
                }
            }

            processVals = new byte[nrRss + 1][];
            for (int i = 0; i < processVals.Length; i++)
            {
                processVals[i] = new byte[3];
                for (int j = 0; j < processVals[i].Length; j++)
                {
                    processVals[i][j] = (byte)(j + 2);
                }
            }

            thresholdVals = new byte[nrRss + 1][];
            for (int i = 0; i < thresholdVals.Length; i++)
            {
                thresholdVals[i] = new byte[6];
                // The loop stops one short of the row length, so the sixth byte stays 0; j = 0..4
                // gives 25, 28, 31, 34, 37.
                for (int j = 0; j < thresholdVals[i].Length - 1; j++)
                {
                    thresholdVals[i][j] = (byte)(3 * j + 25);
                }
            }

            slaveDeviceMacs = new Dictionary<byte, byte[]>();
            // The array index is the LocalManagedRemoteEventTypes value, as used by getDict and
            // getDictArray.
            localManagedRemoteEvents = new Dictionary<byte, byte[]>[15];
            for (int i = 0; i < localManagedRemoteEvents.Length; i++)
            {
                localManagedRemoteEvents[i] = new Dictionary<byte, byte[]>();
            }

            timerDelegate = new TimerCallback(sendTimeStamp);
        }

        /// <summary>
        /// Name used in Location frames of the virtual and local addresses; changing it queues no
        /// frame.
        /// </summary>
        public void setDeviceName(String devName) { this.devName = devName; }
        public String getDeviceName() { return devName; }

        public DeviceAddress getDeviceAddress() { return devAddr; }

        /// <summary>
        /// Used only for timestamp frames; queued frames go out through the interfaces passed to
        /// sendStoredMessages.
        /// </summary>
        public void setAdapterSender(SocketInterface adapterSender)
        {
            this.adapterSender = adapterSender;
        }

        /// <summary>
        /// Only a change of the flag creates or disposes the timer. A timestamp send is attempted
        /// on every call, and sendTimeStampMsg skips it when the flag ends up false.
        /// </summary>
        public void setTimeMaster(bool timeMaster)
        {
            if (timeMaster != this.timeMaster)
            {
                if (timeMaster)
                {
                    dayTimer = new Timer(timerDelegate);
                    DateTime now = DateTime.Now;
                    TimeSpan startTime;
                    // The first tick is scheduled for the next 04:00 local time, then every 24
                    // hours. At 10:00 the wait is 28 h - 10 h = 18 h; at 01:30 it is 4 h - 1.5 h =
                    // 2.5 h. At exactly 04:00 the else branch gives a wait of zero, so the timer
                    // fires at once.
                    if (now.TimeOfDay > TimeSpan.FromHours(4))
                    {
                        startTime = TimeSpan.FromHours(28) - now.TimeOfDay; // 4 Uhr nicht gewesen
                    }
                    else
                    {
                        startTime = TimeSpan.FromHours(4) - now.TimeOfDay; // nächster 4 Uhr Timer
                    }
                    dayTimer.Change(startTime, TimeSpan.FromDays(1));
                }
                else
                {
                    if (dayTimer != null)
                    {
                        dayTimer.Dispose();
                        dayTimer = null;
                    }
                }
            }
            this.timeMaster = timeMaster;
            sendTimeStampMsg();
        }

        public bool getTimeMaster() { return timeMaster; }

        /// <summary>
        /// Builds a 6-byte frame with ID 256 and hands it to adapterSender instead of queueing it.
        /// Bytes 0-3 hold milliseconds since local midnight and bytes 4-5 hold a day count, both
        /// least significant byte first.
        /// </summary>
        public void sendTimeStampMsg()
        {
            if (!timeMaster) return;

            // The frame is created for adapter 255 rather than for devAddr's adapter.
            CanMsg canMsg = new CanMsg((byte)255);
            DateTime now = DateTime.Now;

            // This fits in 4 bytes because a day has at most 86,400,000 ms. For example 01:00
            // gives 3,600,000 = 0x0036EE80, sent as 80 EE 36 00.
            uint ms = (uint)now.TimeOfDay.TotalMilliseconds;

            // Adds 365 for each whole year from 1984 up to the year before the current one, plus
            // one for each leap year, then adds the 1-based DayOfYear. In the base year the count
            // therefore equals DayOfYear. Only the low 16 bits are sent.
            int days = 0;
            for (int i = 1984; i < now.Year; i++)
            {
                days += 365;
                if (DateTime.IsLeapYear(i))
                {
                    days++;
                }
            }
            days += now.DayOfYear;

            for (int i = 0; i < 4; i++)
            {
                canMsg.DATA[i] = (byte)(ms >> i * 8);
            }

            for (int i = 0; i < 2; i++)
            {
                canMsg.DATA[4 + i] = (byte)(days >> i * 8);
            }

            canMsg.LEN = 6;
            canMsg.ID = 256;

            if (adapterSender != null)
            {
                adapterSender.CanMsgReceived(canMsg, 0, null);
            }
        }

        /// <summary>
        /// Stores the flag, then queues rebuilt frames whose content depends on it: the device's
        /// own RssThresholdData frame with its 0x08 flag, and for sensors 1..nrRss the process
        /// frame of the selected variant, the threshold frame and RssConfigData2. Sensor 0 is not
        /// rebuilt here.
        /// </summary>
        public void setTKS(bool tks)
        {
            this.tks = tks;

            // rebuild pdos
            buildMuxPdo(getDeviceAddress(), CommunicationHandler.MuxPdoFrame.RssThresholdData, 0, null);

            for (int i = 1; i <= nrRss; i++)
            {
                DeviceAddress rssDevAddr = DeviceAddress.buildRssAddress(devAddr, i);
                if (tks)
                {
                    buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssProcessData2));
                }
                else
                {
                    buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssProcessData));
                }
                buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssThresholdData));
                buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssConfigData2));

            }
        }
        public bool getTKS() { return tks; }


        /// <summary>
        /// TimerCallback target for dayTimer, which ignores the state object. It runs on a
        /// thread-pool thread, outside receiveLock and sendLock.
        /// </summary>
        public void sendTimeStamp(Object obj)
        {
            sendTimeStampMsg();
        }

        /// <summary>
        /// Listeners can be added but not removed, and a listener added twice is called twice.
        /// </summary>
        public void addMessageListener(MuxCreatorMessageInterface mcmi)
        {
            msgListener.Add(mcmi);
        }

        /// <summary>
        /// Passes the new and previous byte arrays together with a range so each listener can
        /// compare them; callers clone the old array before changing it.
        /// </summary>
        private void fireCheckEventBytes(byte[] events, byte[] lastEvents, int start, int end, CommunicationHandler.MuxPdoFrame muxId,
                     DeviceAddress devAddr, DateTime dateTime, byte slaveAdapterId)
        {
            foreach (MuxCreatorMessageInterface mci in msgListener)
            {
                mci.checkEventBytes(events, lastEvents, start, end, muxId, devAddr, dateTime, slaveAdapterId);
            }
        }

        public void fireCheckHistoryData(DeviceAddress devAddr, CanMsg canMsg)
        {
            foreach (MuxCreatorMessageInterface mci in msgListener)
            {
                mci.checkHistoryData(devAddr, canMsg);
            }
        }

        /// <summary>
        /// Called once per frame while sendStoredMessages drains the queue, still inside sendLock.
        /// </summary>
        public void fireSendCanMsg(CanMsg canMsg)
        {
            foreach (MuxCreatorMessageInterface mci in msgListener)
            {
                mci.sendCanMsg(canMsg);
            }
        }

        /// <summary>
        /// Zeroes every event array and every dictionary value but keeps the dictionary keys, so
        /// each known slave adapter id still gets frames. initSlaves runs between the two clears
        /// and sets the presence bits of slaveList again; through setDictValues this queues
        /// VirtualSlave frames for bits that flip back to 1. No other frames are rebuilt here.
        /// </summary>
        public void deleteActualData()
        {

            // empty actual data
            for (int i = 0; i < events.Length; i++)
            {
                for (int j = 0; j < events[i].Length; j++)
                {
                    for (int k = 0; k < events[i][j].Length; k++)
                    {
                        events[i][j][k] = 0;
                    }
                }
            }

            foreach (KeyValuePair<byte, byte[]> kvp in slaveDeviceMacs)
            {
                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    kvp.Value[i] = 0;
                }
            }
            initSlaves();

            for (int i = 0; i < localManagedRemoteEvents.Length; i++)
            {
                foreach (KeyValuePair<byte, byte[]> kvp in localManagedRemoteEvents[i])
                {
                    for (int j = 0; j < kvp.Value.Length; j++)
                    {
                        kvp.Value[j] = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Returns null when there is no entry; unlike getByteArray it never adds one.
        /// </summary>
        public static byte[] tryGetByteArray(Dictionary<byte, byte[]> dict, byte slaveAdapterId)
        {
            byte[] values = null;
            dict.TryGetValue(slaveAdapterId, out values);
            return values;
        }


        /// <summary>
        /// On first use, creates a zeroed 18-byte entry (three frames of 6 data bytes each, as
        /// buildDictValues reads them). Because the new key stays in the dictionary,
        /// buildMuxPdo(array) from then on also builds a frame for this adapter id.
        /// </summary>
        public static byte[] getByteArray(Dictionary<byte, byte[]> dict, byte slaveAdapterId)
        {
            byte[] values = tryGetByteArray(dict, slaveAdapterId);
            if (values == null)
            {
                values = new byte[18];
                dict.Add(slaveAdapterId, values);
            }
            return values;
        }

        /// <summary>
        /// Returns the keys in the dictionary's enumeration order. An empty dictionary gives an
        /// empty array, which buildMuxPdo(array) turns into one frame for adapter 0.
        /// </summary>
        public static byte[] getPossibleSlaveAdapterIds(Dictionary<byte, byte[]> dict)
        {
            byte[] possibleIds = new byte[dict.Count];
            int i = 0;
            foreach (KeyValuePair<byte, byte[]> kvp in dict)
            {
                possibleIds[i++] = kvp.Key;
            }
            return possibleIds;
        }

        /// <summary>
        /// getLocalManagedEventType runs before the switch, so an id outside the local-managed
        /// groups throws. Suppressed ids pass that call but fall to default and return null. For a
        /// non-suppressed group whose type value is offset, events come from that index, suppressed
        /// from offset + 1 and actual from offset / 2 + 10; an offset of 2 would give 2, 3 and 11.
        /// </summary>
        private Dictionary<byte, byte[]>[] getDictArray(CommunicationHandler.MuxPdoFrame muxId, Dictionary<byte, byte[]>[] localManagedRemoteEvents)
        {
            Dictionary<byte, byte[]>[] dictArray = new Dictionary<byte, byte[]>[(int)EventTypes.NrEventBaseTypes];
            int offset = (int)getLocalManagedEventType(muxId);
            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2:

                    dictArray[(int)EventTypes.Events] = localManagedRemoteEvents[offset];
                    dictArray[(int)EventTypes.SuppressedEvents] = localManagedRemoteEvents[offset + 1];
                    dictArray[(int)EventTypes.ActualEvents] = localManagedRemoteEvents[offset / 2 + 10];
                    return dictArray;
                default:
                    return null;
            }

        }

        /// <summary>
        /// Maps the three frames of each group, numbered 0 to 2, to one type value; any other frame
        /// id throws InvalidOperationException.
        /// </summary>
        public static CommunicationHandler.LocalManagedRemoteEventTypes getLocalManagedEventType(CommunicationHandler.MuxPdoFrame muxId)
        {

            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.CommunicationMalfunction;
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.CommunicationMalfunctionSuppressed;
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.RemoteMasterMalfunction;
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.RemoteMasterMalfunctionSuppressed;
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUnknownDeviceMalfunction;
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUnknownDeviceMalfunctionSuppressed;
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.VirtualInvalidSoftwareMalfunction;
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.VirtualInvalidSoftwareMalfunctionSuppressed;
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunction;
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2:
                    return CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunctionSuppressed;
                default:
                    throw new InvalidOperationException("Invalid MuxId " + muxId);
            }
        }

        /// <summary>
        /// Returns slaveDeviceMacs for VirtualSlave frames, the type's dictionary for every
        /// local-managed frame (suppressed or not), and null for anything else. buildMuxPdo(array)
        /// relies on that null to build a single frame without an adapter id.
        /// </summary>
        public static Dictionary<byte, byte[]> getDict(CommunicationHandler.MuxPdoFrame muxId, Dictionary<byte, byte[]> slaveDeviceMacs,
                                 Dictionary<byte, byte[]>[] localManagedRemoteEvents)
        {
            Dictionary<byte, byte[]> dict = null;

            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.VirtualSlave0:
                case CommunicationHandler.MuxPdoFrame.VirtualSlave1:
                case CommunicationHandler.MuxPdoFrame.VirtualSlave2:
                    dict = slaveDeviceMacs;
                    break;
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2:
                    dict = localManagedRemoteEvents[(int)getLocalManagedEventType(muxId)];
                    break;
            }
            return dict;
        }

        /// <summary>
        /// Zeroes the bit arrays in place and keeps every key.
        /// </summary>
        public static void clearDict(Dictionary<byte, byte[]> dict)
        {
            foreach (KeyValuePair<byte, byte[]> kvp in dict)
            {
                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    kvp.Value[i] = 0;
                }
            }
        }

        /// <summary>
        /// Returns a fixed frame id and reads no state.
        /// </summary>
        public static CommunicationHandler.MuxPdoFrame getLastMasterMalfunction()
        {
            return CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2;
        }

        /// <summary>
        /// Drops the queued frames without sending them.
        /// </summary>
        protected void clearStoredMuxIds()
        {
            lock (sendLock)
            {
                sendMsgs.Clear();
            }
        }

        public static int getDevIdx(DeviceAddress devAddr)
        {
            return getDevIdx(devAddr.devId, devAddr.sensorId);
        }

        /// <summary>
        /// Maps a device to its row in events: virtual 0, local 1, sensor s at 2 + s, so sensor 3
        /// maps to 5. Any other devId throws, and the result is not checked against the array
        /// length.
        /// </summary>
        public static int getDevIdx(CommunicationHandler.MuxDevId devId, int sensorId)
        {
            switch (devId)
            {
                case CommunicationHandler.MuxDevId.VirtualDevId:
                    return 0;
                case CommunicationHandler.MuxDevId.LocalDevId:
                    return 1;
                case CommunicationHandler.MuxDevId.RssDevId:
                    return 2 + sensorId;
                default:
                    throw new InvalidOperationException("Invalid devId " + devId);
            }
        }

        /// <summary>
        /// The previous Events bytes are cloned first because EventHandler.eventBitChanged updates
        /// the arrays in place. When it returns true, listeners get the old and new bytes and the
        /// device's state frames are queued; when it returns false, nothing is queued.
        /// </summary>
        public void eventValueChanged(DeviceAddress devAddr, CommunicationHandler.eZENSANIAEvents evt, bool value)
        {
            int idx = getDevIdx(devAddr);

            byte[] oldActual = CloneArray(events[idx][(int)EventTypes.Events]);
            // StateOutput0 names the state group; getMuxId turns it into the array of frames
            // rebuilt below.
            CommunicationHandler.MuxPdoFrame muxId = CommunicationHandler.MuxPdoFrame.StateOutput0;
            if (EventHandler.eventBitChanged((byte)evt, value, events[idx][(int)EventTypes.ActualEvents],
                 events[idx][(int)EventTypes.Events], events[idx][(int)EventTypes.SuppressedEvents]))
            {
                fireCheckEventBytes(events[idx][(int)EventTypes.Events], oldActual, 0, oldActual.Length, muxId, devAddr, DateTime.Now, 0);

                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(muxId));
            }
        }

        /// <summary>
        /// Recomputes the virtual row's Events as the bitwise OR of the local device and sensors
        /// 1..nrRss, then queues the virtual state frames; for example local 0x01 and sensor 1 0x04
        /// give 0x05 in that byte. Sensor 0 is not included, and the virtual row's suppressed and
        /// actual arrays are left unchanged.
        /// </summary>
        public void buildVirtualEvents(DeviceAddress devAddr)
        {
            int idx = getDevIdx(DeviceAddress.buildVirtualAddress(devAddr));
            // The array is cleared first so that a bit which is off in every source also ends up
            // off here.
            byte[] virtualEvents = events[idx][(int)EventTypes.Events]; ;

            // set virtual slave to 0
            for (int i = 0; i < virtualEvents.Length; i++)
            {
                virtualEvents[i] = 0;
            }

            // or all events
            byte[] actualEvents;
            for (int d = 0; d <= nrRss; d++)
            {
                if (d == 0) // master device
                {
                    actualEvents = events[getDevIdx(DeviceAddress.buildLocalAddress(devAddr))][(int)EventTypes.Events];
                }
                else // rss device
                {
                    actualEvents = events[getDevIdx(DeviceAddress.buildRssAddress(devAddr, d))][(int)EventTypes.Events];
                }
                for (int i = 0; i < virtualEvents.Length; i++)
                {
                    virtualEvents[i] |= actualEvents[i];
                }
            }
            buildMuxPdo(DeviceAddress.buildVirtualAddress(devAddr), CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));

        }

        /// <summary>
        /// Picks the events/suppressed/actual triple for the frame's type and returns each one's
        /// 18-byte array for the address's adapter id, creating absent entries. muxId must be a
        /// non-suppressed local-managed frame, because getDictArray returns null for suppressed
        /// ones.
        /// </summary>
        private byte[][] getEventArray(CommunicationHandler.MuxPdoFrame muxId, DeviceAddress devAddr)
        {
            Dictionary<byte, byte[]>[] dictArray = getDictArray(muxId, localManagedRemoteEvents);
            byte[][] eventArray = new byte[dictArray.Length][];
            for (int i = 0; i < eventArray.Length; i++)
            {
                eventArray[i] = getByteArray(dictArray[i], devAddr.adapterId);
            }

            return eventArray;

        }

        /// <summary>
        /// Uses the slave's macId as the bit number inside the arrays kept for the slave's adapter
        /// id. Listeners are told this device's own address plus the slave adapter id, and the
        /// frames queued belong to this device, not to the slave.
        /// </summary>
        public void localManagedEventValueChanged(DeviceAddress slaveDevAddr, CommunicationHandler.MuxPdoFrame muxId, bool value)
        {
            byte[][] dictEvents = getEventArray(muxId, slaveDevAddr);
            byte[] oldActual = CloneArray(dictEvents[(int)EventTypes.Events]);
            if (EventHandler.eventBitChanged(slaveDevAddr.macId, value, dictEvents[(int)EventTypes.ActualEvents],
                 dictEvents[(int)EventTypes.Events], dictEvents[(int)EventTypes.SuppressedEvents]))
            {
                fireCheckEventBytes(dictEvents[(int)EventTypes.Events], oldActual, 0, oldActual.Length, muxId, devAddr, DateTime.Now, slaveDevAddr.adapterId);
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(muxId));

                System.Console.Out.WriteLine(System.DateTime.Now + " Slave " + slaveDevAddr + " " + muxId + " " + value);
            }
        }

        /// <summary>
        /// Sets or clears bit macId in the entry for the address's adapter id and queues this
        /// device's frames only when the bit changes. muxId must be a frame that getDict maps to a
        /// dictionary.
        /// </summary>
        public void setDictValues(DeviceAddress dictDevAddr, CommunicationHandler.MuxPdoFrame muxId, bool value)
        {
            Dictionary<byte, byte[]> dict = getDict(muxId, slaveDeviceMacs, localManagedRemoteEvents);
            byte[] values = getByteArray(dict, dictDevAddr.adapterId);
            if (MuxDevice.getBitValue(dictDevAddr.macId, values) != value)
            {
                MuxDevice.setBitValue(dictDevAddr.macId, values, value);
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(muxId));
            }
        }

        /// <summary>
        /// Updates the field through ref and the matching status bit together; with status 0x21
        /// (active and master), setService(true) gives 0x31. Only the service flag 16 rebuilds the
        /// state frames of the local address; the other flags rebuild the device's own state
        /// frames.
        /// </summary>
        public void setStateValue(byte flag, ref bool actVal, bool newVal)
        {
            if (actVal != newVal)
            {
                actVal = newVal;
                if (newVal)
                {
                    status |= flag;
                }
                else
                {
                    status = (byte)(status & ~flag);
                }
                DeviceAddress stateDevAddr = devAddr;
                if (flag == 16)
                {
                    stateDevAddr = DeviceAddress.buildLocalAddress(devAddr);
                }
                buildMuxPdo(stateDevAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));

            }
        }

        public void setActive(bool val)
        {
            setStateValue(1, ref active, val);
        }

        public void setMaster(bool val)
        {
            setStateValue(32, ref master, val);
        }

        public void setService(bool val)
        {
            setStateValue(16, ref service, val);
        }

        /// <summary>
        /// Queues the complete frame set in a fixed order: state and location frames of the device
        /// and its local address, the device's RssThresholdData frame, the per-sensor frames, and,
        /// if master, the slave and malfunction dictionary frames.
        /// </summary>
        public void buildBootMuxIds()
        {
            // build all dynamic statewords
            buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));
            buildMuxPdo(DeviceAddress.buildLocalAddress(devAddr), CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));

            // build Pdo Configuration
            buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));
            buildMuxPdo(DeviceAddress.buildLocalAddress(devAddr), CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));

            // build RSS Threshold data
            buildMuxPdo(devAddr, CommunicationHandler.MuxPdoFrame.RssThresholdData, 0, null);

            // Sensor 0 is included only when hasRsa is set, and then it only gets Location0 and
            // RssConfigData2 frames. Sensors 1..nrRss get state, location, process, threshold and
            // config frames.
            int currentRss = 1; // skip rss0
            if (hasRsa)
            {
                currentRss = 0;
            }
            for (int i = currentRss; i <= nrRss; i++)
            {
                DeviceAddress rssDevAddr = DeviceAddress.buildRssAddress(devAddr, i);
                if (i > 0)
                {
                    buildMuxPdo(rssDevAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));
                    buildMuxPdo(rssDevAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));
                    if (tks)
                    {
                        buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssProcessData2));
                    }
                    else
                    {
                        buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssProcessData));
                    }
                    buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssThresholdData));
                }
                else
                {
                    buildMuxPdo(rssDevAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));
                }
                buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssConfigData2));
            }

            // The master flag comes from setMaster; a device that is not master queues no
            // dictionary frames here, whatever the dictionaries hold.
            if (master)
            {
                // build dynamic mci fields
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualSlave0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0));
                buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed0));

            }
        }

        public void buildBootStateOutputMuxIds()
        {
            // build all dynamic statewords
            buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));
            buildMuxPdo(DeviceAddress.buildLocalAddress(devAddr), CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));
        }

        public void buildBootLocationMuxIds()
        {
            // build Pdo Configuration
            buildMuxPdo(devAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));
            buildMuxPdo(DeviceAddress.buildLocalAddress(devAddr), CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));
        }

        /// <summary>
        /// Virtual overload without a removal callback, so an uncontrolled-device acknowledgement
        /// removes no device.
        /// </summary>
        public virtual void executeCanCmd(CanMsg canMsg, SocketInterface css)
        {
            executeCanCmd(canMsg, css, null);
        }

        /// <summary>
        /// Decodes the target address and mux id, ignores commands for another adapter or for
        /// another macId (macId 0 is accepted as well), and dispatches on the mux id. The whole
        /// command runs under receiveLock, so commands are handled one at a time.
        /// </summary>
        public void executeCanCmd(CanMsg canMsg, SocketInterface css, DeviceRemoveInterface dri)
        {


            lock (receiveLock)
            {

                System.Console.Out.WriteLine(System.DateTime.Now + " Received server command");

                CommunicationHandler.MuxPdoFrame muxId = CommunicationHandler.MuxPdoFrame.StateOutput0;
                // A null address means the message did not decode as a mux command, and it is
                // dropped.
                DeviceAddress msgDevAddr = CommunicationHandler.getMuxId(canMsg, ref muxId, CommunicationHandler.MUX_CMD_START_ID);

                if (msgDevAddr == null)
                {
                    return;
                }

                if (msgDevAddr.adapterId != devAddr.adapterId)
                {
                    return;
                }

                if (msgDevAddr.macId != devAddr.macId && msgDevAddr.macId != 0)
                {
                    return;
                }

                switch (muxId)
                {
                    // Acknowledge/suppress command: byte 2 chooses acknowledge (0) or suppress
                    // (1), and byte 3 gives the event. For local-managed events and uncontrolled
                    // devices, byte 4 gives the slave macId. With fewer than 4 bytes, or any other
                    // byte 2 value, handling ends without history or state changes.
                    case CommunicationHandler.MuxPdoFrame.Location1:
                        if (canMsg.LEN < 4)
                        {
                            System.Console.Out.WriteLine(System.DateTime.Now + " CmdEventAction without action");
                            break;
                        }
                        bool suppress = false;

                        HistoryEntry.EASHistoryEntryCodes histCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAcknowledgedM; //hardcoded ack

                        byte b = CommunicationUtil.getCanByte(canMsg, 2);
                        switch (b) // Acknowledge on/off
                        {
                            case (byte)0:

                                System.Console.Out.WriteLine(System.DateTime.Now + " Acknowledge ");
                                histCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAcknowledgedM;
                                break;
                            case (byte)1:
                                System.Console.Out.WriteLine(System.DateTime.Now + " Suppress ");
                                histCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventSuppressedM;    // See HistoryEntry
                                suppress = true;
                                break;

                            default:
                                return;
                        }
                        CommunicationHandler.eZENSANIAEvents evt = (CommunicationHandler.eZENSANIAEvents)CommunicationUtil.getCanByte(canMsg, 3);


                        // automatic removal of device
                        switch (evt)
                        {
                            // An uncontrolled device named in byte 4 has its bit cleared and is
                            // removed through dri before the event itself is processed; without
                            // dri, nothing is cleared or removed.
                            case CommunicationHandler.eZENSANIAEvents.EventUncontrolledDevice:
                                System.Console.Out.WriteLine(System.DateTime.Now + " Uncontrolled device ");
                                if (dri != null)
                                {
                                    DeviceAddress uncontrolledDevAddr
                                        = new DeviceAddress(canMsg.slaveAdapterId, CommunicationUtil.getCanByte(canMsg, 4),
                                                            CommunicationHandler.MuxDevId.VirtualDevId, 0);
                                    localManagedEventValueChanged(uncontrolledDevAddr, CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0, false);
                                    dri.removeDevice(uncontrolledDevAddr);
                                }
                                break;
                        }

                        // Listeners get a copy with byte 2 replaced by the history code, so the
                        // received message keeps its raw flag.
                        CanMsg tempCanMsg = new CanMsg(canMsg);
                        tempCanMsg.DATA[2] = (byte)histCode;
                        fireCheckHistoryData(msgDevAddr, tempCanMsg);

                        byte[][] dictEvents = null;
                        CommunicationHandler.MuxPdoFrame[] muxIds;
                        uint devMacId;
                        // Local-managed events are tracked per slave in the dictionaries, with the
                        // slave macId as the bit number. Other events use the addressed device's
                        // row, with the event number as the bit number.
                        if (CommunicationHandler.isLocalManagedRemoteEvent(evt))
                        {
                            CommunicationHandler.LocalManagedRemoteEventTypes eventType = CommunicationHandler.getEventType(evt);
                            muxIds = CommunicationHandler.getMuxId(eventType);
                            // The address is built only to carry the slave adapter id;
                            // getEventArray reads nothing else from it.
                            dictEvents = getEventArray(muxIds[(int)EventTypes.Events], new DeviceAddress(canMsg.slaveAdapterId,
                                                       CommunicationUtil.getCanByte(canMsg, 4),
                                                       CommunicationHandler.MuxDevId.VirtualDevId, 0));
                            devMacId = CommunicationUtil.getCanByte(canMsg, 4);
                        }
                        else
                        {
                            muxIds = CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0);
                            int msgDevIdx = getDevIdx(msgDevAddr);
                            // getDevIdx already throws for unknown devIds; this check catches a
                            // sensor index beyond the events rows.
                            if (msgDevIdx < 0 || msgDevIdx >= events.Length)
                            {
                                System.Console.Out.WriteLine(System.DateTime.Now + " Unknown device index " + msgDevIdx);
                                break;
                            }
                            dictEvents = getEventArray(msgDevIdx);
                            devMacId = (byte)evt;
                        }

                        // Both arrays are cloned because eventAction may change event and
                        // suppressed bits, and each is reported to listeners against its own old
                        // copy.
                        byte[] oldActual = CloneArray(dictEvents[(int)EventTypes.Events]);
                        byte[] oldSuppressed = CloneArray(dictEvents[(int)EventTypes.SuppressedEvents]);

                        if (EventHandler.eventAction(devMacId, suppress, dictEvents[(int)EventTypes.ActualEvents],
                                                     dictEvents[(int)EventTypes.Events], dictEvents[(int)EventTypes.SuppressedEvents]))
                        {
                            fireCheckEventBytes(dictEvents[(int)EventTypes.Events], oldActual, 0, oldActual.Length, muxIds[(int)EventTypes.Events], msgDevAddr, DateTime.Now, canMsg.slaveAdapterId);
                            // The suppressed bytes are reported under the id three above the
                            // events frame, as buildSuppressId computes it.
                            fireCheckEventBytes(dictEvents[(int)EventTypes.SuppressedEvents], oldSuppressed, 0, oldActual.Length, buildSuppressId(muxIds[(int)EventTypes.Events]), msgDevAddr, DateTime.Now, canMsg.slaveAdapterId);

                            // buildSuppressIds rewrites muxIds in place, so the second buildMuxPdo
                            // call queues the suppressed frames after the events frames.
                            buildMuxPdo(msgDevAddr, muxIds);
                            buildSuppressIds(muxIds);
                            buildMuxPdo(msgDevAddr, muxIds);
                        }

                        // Without a socket, the rebuilt frames stay queued for a later flush.
                        if (css == null)
                        {
                            break;
                        }
                        sendStoredMessages(css);
                        System.Console.Out.WriteLine(System.DateTime.Now + " done ");
                        break;
                    case CommunicationHandler.MuxPdoFrame.StateOutput0:
                        // Request-all is handled only for devId 0. The queue is emptied first, so
                        // frames built before this request are not sent together with the fresh
                        // full set.
                        if (msgDevAddr.devId != 0)
                        {
                            break;
                        }
                        System.Console.Out.WriteLine(System.DateTime.Now + " Request All ");
                        clearStoredMuxIds();
                        buildBootMuxIds();
                        break;
                    case CommunicationHandler.MuxPdoFrame.Location0:
                        System.Console.Out.WriteLine(System.DateTime.Now + " Request Config");
                        // macId 0 asks for the location frames of the device and its local
                        // address; any other macId asks only for the addressed device's frames.
                        if (msgDevAddr.macId == 0)
                        {
                            buildBootLocationMuxIds();
                        }
                        else
                        {
                            buildMuxPdo(msgDevAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.Location0));

                        }
                        break;
                    case CommunicationHandler.MuxPdoFrame.StateOutput1:
                        System.Console.Out.WriteLine(System.DateTime.Now + " Request State");
                        if (msgDevAddr.macId == 0)
                        {
                            buildBootStateOutputMuxIds();
                        }
                        else
                        {
                            // The index is checked before building, so a sensorId beyond nrRss is
                            // logged here instead of reaching buildMuxPdo.
                            int stateDevIdx = getDevIdx(msgDevAddr);
                            if (stateDevIdx < 0 || stateDevIdx >= events.Length)
                            {
                                System.Console.Out.WriteLine(System.DateTime.Now + " Unknown device index " + stateDevIdx);
                                break;
                            }
                            buildMuxPdo(msgDevAddr, CommunicationHandler.getMuxId(CommunicationHandler.MuxPdoFrame.StateOutput0));

                        }
                        break;
                    case CommunicationHandler.MuxPdoFrame.RssThresholdData:
                        System.Console.Out.WriteLine(System.DateTime.Now + " RssThresholdData ");

                        // Stores CAN bytes 2-6 as the first five threshold bytes of the addressed
                        // sensor and keeps the sixth byte. No frame is queued, so the new values
                        // only go out with the next threshold rebuild.
                        if (msgDevAddr.sensorId < 0 || msgDevAddr.sensorId >= thresholdVals.Length)
                        {
                            System.Console.Out.WriteLine(System.DateTime.Now + " Unknown sensor " + msgDevAddr.sensorId);
                            break;
                        }
                        for (int i = 0; i < 5; i++)
                        {
                            thresholdVals[msgDevAddr.sensorId][i] = CommunicationUtil.getCanByte(canMsg, 2 + i);
                        }
                        break;

                    default:
                        System.Console.Out.WriteLine(System.DateTime.Now + " Unknown cmd");
                        break;
                }
            }


        }

        /// <summary>
        /// Element-by-element copy used to keep a before-image for listener comparisons.
        /// </summary>
        public static byte[] CloneArray(byte[] array)
        {
            byte[] clonedArray = new byte[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                clonedArray[i] = array[i];
            }
            return clonedArray;
        }


        /// <summary>
        /// Returns the live arrays of the row, not copies, so changes made through the result
        /// change events directly.
        /// </summary>
        private byte[][] getEventArray(int devIdx)
        {

            byte[][] eventArray = new byte[(int)EventTypes.NrEventBaseTypes][];
            eventArray[(int)EventTypes.Events] = events[devIdx][(int)EventTypes.Events];
            eventArray[(int)EventTypes.SuppressedEvents] = events[devIdx][(int)EventTypes.SuppressedEvents];
            eventArray[(int)EventTypes.ActualEvents] = events[devIdx][(int)EventTypes.ActualEvents];
            return eventArray;

        }

        /// <summary>
        /// Drains the whole queue under sendLock: each frame is written to ci when given, delivered
        /// to si when given, then passed to the listeners. A non-zero write result stops the loop,
        /// and the queue is emptied afterwards in either case.
        /// </summary>
        private void sendStoredMessages(CommunicationInterface ci, SocketInterface si)
        {
            lock (sendLock)
            {
                foreach (CanMsg canMsg in sendMsgs)
                {
                    if (ci != null)
                    {
                        ComErrCodes res = ci.Write(canMsg);
                        if (res != 0)
                        {
                            break;
                        }
                    }
                    if (si != null)
                    {
                        si.CanMsgReceived(canMsg, 0, null);
                    }
                    fireSendCanMsg(canMsg);
                }
                sendMsgs.Clear();
            }
        }
        public void sendStoredMessages(CommunicationInterface ci)
        {
            sendStoredMessages(ci, null);
        }

        /// <summary>
        /// On the first flush as time master, a timestamp is sent first, through adapterSender
        /// rather than si.
        /// </summary>
        public void sendStoredMessages(SocketInterface si)
        {
            if (timeMaster && !firstTimeMsgSend)
            {
                sendTimeStampMsg();
                firstTimeMsgSend = true;
            }
            sendStoredMessages(null, si);
        }

        /// <summary>
        /// Returns a copy, or null for sensor ids outside 1..nrRss, so sensor 0's row cannot be
        /// read here.
        /// </summary>
        public byte[] getProcessVals(int sensorId)
        {
            if (sensorId < 1 || sensorId > nrRss)
            {
                return null;
            }
            byte[] tempVals = new byte[processVals[sensorId].Length];
            for (int i = 0; i < processVals[sensorId].Length; i++)
            {
                tempVals[i] = processVals[sensorId][i];
            }
            return tempVals;
        }

        /// <summary>
        /// Copies as many bytes as both arrays hold, so a short vals leaves the remaining bytes
        /// unchanged and extra bytes are ignored. It then queues the process frame variant selected
        /// by tks.
        /// </summary>
        public void setProcessVals(int sensorId, byte[] vals)
        {

            for (int i = 0; i < processVals[sensorId].Length && i < vals.Length; i++)
            {
                processVals[sensorId][i] = vals[i];
            }
            DeviceAddress rssDevAddr = DeviceAddress.buildRssAddress(devAddr, sensorId);
            if (tks)
            {
                buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssProcessData2));
            }
            else
            {
                buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssProcessData));
            }
        }

        /// <summary>
        /// Same rule as getProcessVals: a copy for sensors 1..nrRss, null otherwise.
        /// </summary>
        public byte[] getThresholdVals(int sensorId)
        {
            if (sensorId < 1 || sensorId > nrRss)
            {
                return null;
            }
            byte[] tempVals = new byte[thresholdVals[sensorId].Length];
            for (int i = 0; i < thresholdVals[sensorId].Length; i++)
            {
                tempVals[i] = thresholdVals[sensorId][i];
            }
            return tempVals;
        }

        /// <summary>
        /// Copies up to the shorter length and queues only the sensor's threshold frame.
        /// </summary>
        public void setThresholdVals(int sensorId, byte[] vals)
        {

            for (int i = 0; i < thresholdVals[sensorId].Length && i < vals.Length; i++)
            {
                thresholdVals[sensorId][i] = vals[i];
            }
            DeviceAddress rssDevAddr = DeviceAddress.buildRssAddress(devAddr, sensorId);
            buildMuxPdo(rssDevAddr, CommunicationHandler.getSingleMuxId(CommunicationHandler.MuxPdoFrame.RssThresholdData));
        }

        /// <summary>
        /// Sends at most the oldest queued frame, removes it and returns true; returns false when
        /// the queue is empty. Unlike the full flush, it does not check the write result and does
        /// not call the listeners.
        /// </summary>
        private bool sendNextMessage(CommunicationInterface ci, SocketInterface si)
        {
            lock (sendLock)
            {
                if (sendMsgs.Count > 0)
                {
                    CanMsg canMsg = sendMsgs[0];
                    if (ci != null)
                    {
                        ci.Write(canMsg);
                    }
                    if (si != null)
                    {
                        si.CanMsgReceived(canMsg, 0, null);
                    }
                    sendMsgs.Remove(canMsg);
                    return true;
                }
            }
            return false;
        }

        protected bool sendNextMessage(CommunicationInterface ci)
        {
            return sendNextMessage(ci, null);
        }

        protected bool sendNextMessage(SocketInterface si)
        {
            return sendNextMessage(null, si);
        }


        /// <summary>
        /// The two data-header bytes count toward LEN, so a 6-byte payload gives LEN 8.
        /// </summary>
        private void setMuxLen(CanMsg canMsg, byte len)
        {
            canMsg.LEN = (byte)(2 + len);
        }

        private void buildDictValues(CanMsg canMsg, CommunicationHandler.MuxPdoFrame muxId, byte slaveAdapterId)
        {
            setMuxLen(canMsg, 6);
            // The frame id selects a 6-byte slice of the 18-byte array at ((id - 20) % 3) * 6, so
            // ids with values 20, 21 and 22 read bytes 0-5, 6-11 and 12-17.
            int dataOffset = 6 * (((int)muxId - 20) % 3);
            Dictionary<byte, byte[]> dict = getDict(muxId, slaveDeviceMacs, localManagedRemoteEvents);
            byte[] values = getByteArray(dict, slaveAdapterId);
            Array.Copy(values, dataOffset, canMsg.DATA, 2, 6);
        }

        /// <summary>
        /// Sets the presence bit of every listed slave; setDictValues queues frames only for bits
        /// that were not already set.
        /// </summary>
        public void initSlaves()
        {
            foreach (SlaveProps slave in slaveList)
            {
                // add slave to slave map
                setDictValues(slave.getDeviceAddress(), CommunicationHandler.MuxPdoFrame.VirtualSlave0, true);
            }
        }

        public void buildMuxPdo(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, byte slaveAdapterId,
                                SlaveProps slaveProps)
        {
            buildMuxPdo(devAddr, muxId, slaveAdapterId, slaveProps, null);
        }

        /// <summary>
        /// Encodes one frame for devAddr and muxId; with si it is delivered at once, otherwise it
        /// is appended to sendMsgs. slaveAdapterId selects the dictionary entry for dictionary
        /// frames, and slaveProps makes location frames use a slave's name and address.
        /// </summary>
        public void buildMuxPdo(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, byte slaveAdapterId,
                                SlaveProps slaveProps, SocketInterface si)
        {

            CanMsg canMsg = new CanMsg(devAddr.adapterId);
            CommunicationHandler.setSlaveAdapterId(canMsg, slaveAdapterId);


            CommunicationHandler.buildMsgHeader(canMsg, devAddr, muxId);

            CommunicationHandler.setMsgDataHeader(canMsg);

            // Computed before any branch, so an unknown devId throws even for frames that do not
            // use the index.
            int devIdx = getDevIdx(devAddr);

            int offset = 0;
            // Sensor-specific frames are built and delivered here and return early. Other mux ids
            // for a sensor address, such as state or location frames, fall through to the general
            // switch.
            if (devAddr.devId == CommunicationHandler.MuxDevId.RssDevId)
            {
                switch (muxId)
                {
                    case CommunicationHandler.MuxPdoFrame.RssProcessData:
                    case CommunicationHandler.MuxPdoFrame.RssProcessData2:
                    case CommunicationHandler.MuxPdoFrame.RssConfigData2:
                    case CommunicationHandler.MuxPdoFrame.RssThresholdData:

                        switch (muxId)
                        {
                            case CommunicationHandler.MuxPdoFrame.RssProcessData:
                                setMuxLen(canMsg, 3);
                                Array.Copy(processVals[devAddr.sensorId], 0, canMsg.DATA, 2, 3);
                                break;
                            case CommunicationHandler.MuxPdoFrame.RssProcessData2:
                                setMuxLen(canMsg, 6);
                                // This variant sends only the middle one of the three process
                                // values.
                                canMsg.DATA[2 + 0] = processVals[devAddr.sensorId][1];
                                canMsg.DATA[2 + 1] = 0;
                                canMsg.DATA[2 + 2] = 0;
                                break;

                            case CommunicationHandler.MuxPdoFrame.RssThresholdData:
                                setMuxLen(canMsg, 6);
                                Array.Copy(thresholdVals[devAddr.sensorId], 0, canMsg.DATA, 2, 6);
                                break;
                            case CommunicationHandler.MuxPdoFrame.RssConfigData2:
                                setMuxLen(canMsg, 6);
                                // The three config bytes are fixed constants that depend on tks
                                // and on whether the address is sensor 0.
                                if (tks) // gearbox device
                                {
                                    canMsg.DATA[2 + 0] = 0;
                                    canMsg.DATA[2 + 1] = 79;
                                    canMsg.DATA[2 + 2] = 2;
                                }
                                else
                                {
                                    if (devAddr.sensorId == 0)  // standard rss 
                                    {
                                        canMsg.DATA[2 + 0] = 135;
                                        canMsg.DATA[2 + 1] = 1;
                                        canMsg.DATA[2 + 2] = 0;
                                    }
                                    else
                                    {
                                        canMsg.DATA[2 + 0] = 137;
                                        canMsg.DATA[2 + 1] = 2;
                                        canMsg.DATA[2 + 2] = 1; // Kupplungswinkel
                                    }
                                }
                                break;
                        }
                        // Sensor frames follow the same delivery rule as the general path:
                        // straight to si when given, otherwise into the queue.
                        if (si != null)
                        {
                            si.CanMsgReceived(canMsg, 0, null);
                        }
                        else
                        {
                            lock (sendLock)
                            {
                                sendMsgs.Add(canMsg);
                            }
                        }
                        return;
                }
            }
            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.StateOutput0:
                    setMuxLen(canMsg, 6);
                    // The state frames split the 8 Events bytes and 8 Suppressed bytes across
                    // three frames: StateOutput0 carries Events 0-5; StateOutput1 carries Events
                    // 6-7 and Suppressed 0-3; StateOutput2 carries Suppressed 4-7 plus status and
                    // specificStatus.
                    Array.Copy(events[devIdx][(int)EventTypes.Events], 0, canMsg.DATA, 2, 6);
                    break;
                case CommunicationHandler.MuxPdoFrame.StateOutput1:
                    setMuxLen(canMsg, 6);
                    Array.Copy(events[devIdx][(int)EventTypes.Events], 6, canMsg.DATA, 2, 2);
                    Array.Copy(events[devIdx][(int)EventTypes.SuppressedEvents], 0, canMsg.DATA, 4, 4);
                    break;
                case CommunicationHandler.MuxPdoFrame.StateOutput2:
                    setMuxLen(canMsg, 6);
                    Array.Copy(events[devIdx][(int)EventTypes.SuppressedEvents], 4, canMsg.DATA, 2, 4);
                    canMsg.DATA[6] = status;
                    canMsg.DATA[7] = specificStatus;
                    break;

                case CommunicationHandler.MuxPdoFrame.Location0:
                case CommunicationHandler.MuxPdoFrame.Location1:
                case CommunicationHandler.MuxPdoFrame.Location2:
                    setMuxLen(canMsg, 6);
                    // Without slaveProps, names come from devName for virtual and local addresses
                    // and from rssPrefix + "RSS" + sensorId for sensors.
                    char[] devNameArray = new char[0];
                    if (slaveProps == null)
                    {
                        switch (devAddr.devId)
                        {
                            case CommunicationHandler.MuxDevId.VirtualDevId:
                            case CommunicationHandler.MuxDevId.LocalDevId:
                                devNameArray = devName.ToCharArray();
                                break;
                            case CommunicationHandler.MuxDevId.RssDevId:
                                string tempString = rssPrefix + "RSS" + devAddr.sensorId;
                                devNameArray = tempString.ToCharArray();
                                break;
                        }
                    }
                    else
                    {
                        // For a slave, the header is rebuilt from the slave's address and the
                        // frame goes out on the slave's adapter.
                        devNameArray = slaveProps.getDeviceName().ToCharArray();
                        CommunicationHandler.buildMsgHeader(canMsg, slaveProps.getDeviceAddress(), muxId);
                        // sync ids override
                        CommunicationHandler.setMsgDataHeader(canMsg);

                        canMsg.adapterId = slaveProps.getDeviceAddress().adapterId;
                    }

                    // Each location frame carries 6 characters at offset = 6 * (id - 3), so ids
                    // with values 3, 4 and 5 carry characters 0-5, 6-11 and 12-17. For a name of 8
                    // characters, id 4 sends the last two characters followed by four zeros. Each
                    // char is cast to byte, which keeps only its low 8 bits.
                    offset = 6 * ((int)muxId - 3);
                    for (int i = offset; i < offset + 6; i++)
                    {
                        canMsg.DATA[2 + i - offset] = (byte)((i < devNameArray.Length) ? devNameArray[i] : 0);
                    }
                    break;
                case CommunicationHandler.MuxPdoFrame.RssThresholdData:
                    setMuxLen(canMsg, 6);
                    int pos = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        int nextPoint = assemblyVersion.IndexOf('.', pos);
                        string substr = assemblyVersion.Substring(pos, nextPoint - pos);
                        byte subversion = 0;
                        Byte.TryParse(substr, out subversion);
                        canMsg.DATA[2 + i] = subversion;
                        pos = nextPoint + 1;
                    }
                    // Flag byte: 0x04 when time master, 0x08 when tks, all other bits 0.
                    canMsg.DATA[2 + 3] = 0x00;
                    if (timeMaster)
                    {
                        canMsg.DATA[2 + 3] |= 0x04;
                    }
                    if (tks)
                    {
                        canMsg.DATA[2 + 3] |= 0x08;
                    }
                    // The timeout is sent least significant byte first; 300 = 0x012C is sent as 2C
                    // 01.
                    canMsg.DATA[2 + 4] = (byte)(getEasBusTimeout());
                    canMsg.DATA[2 + 5] = (byte)(getEasBusTimeout() >> 8);
                    break;
                case CommunicationHandler.MuxPdoFrame.VirtualHeartBeat:
                    // Moves the ID that buildMsgHeader set down by 1920 - 1793 + 1 = 128.
                    canMsg.ID = canMsg.ID - 1920u + 1793u - 1u;
                    setMuxLen(canMsg, 4);
                    canMsg.DATA[2] = 127;
                    break;
                case CommunicationHandler.MuxPdoFrame.VirtualSlave0:
                case CommunicationHandler.MuxPdoFrame.VirtualSlave1:
                case CommunicationHandler.MuxPdoFrame.VirtualSlave2:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed0:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed1:
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2:
                    // Dictionary frames use slaveAdapterId to choose the entry; getByteArray
                    // creates a zeroed one if the id is absent.
                    buildDictValues(canMsg, muxId, slaveAdapterId);
                    break;
                // Any other id throws, so callers may only pass ids handled above.
                default:

                    throw new InvalidOperationException("Unknown mux pdo " + (int)muxId);
            }

            if (si != null)
            {
                si.CanMsgReceived(canMsg, 0, null);
            }
            else
            {
                lock (sendLock)
                {
                    sendMsgs.Add(canMsg);
                }
            }

        }

        public void setRssPrefix(String rssPrefix)
        {
            this.rssPrefix = rssPrefix;
        }

        /// <summary>
        /// Adds 3 to the frame value, so a value of 23 gives 26; callers use it to go from an
        /// events frame to the matching suppressed frame.
        /// </summary>
        public CommunicationHandler.MuxPdoFrame buildSuppressId(CommunicationHandler.MuxPdoFrame muxId)
        {
            return (CommunicationHandler.MuxPdoFrame)((int)muxId + 3);
        }

        /// <summary>
        /// Rewrites the given array in place instead of returning a new one.
        /// </summary>
        public void buildSuppressIds(CommunicationHandler.MuxPdoFrame[] muxIds)
        {
            for (int i = 0; i < muxIds.Length; i++)
            {
                muxIds[i] = buildSuppressId(muxIds[i]);

            }
        }

        /// <summary>
        /// Mulitplexer function for the CAN messages this function triggers rebuild of the stored packet
        /// </summary>
        /// <param name="devAddr"></param>
        /// <param name="muxIds"></param>
        public void buildMuxPdo(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame[] muxIds)
        {
            // A frame without a dictionary gets one frame for adapter 0; when devId is 0 and the
            // id is a location frame, one frame per slave in slaveList comes before it. A
            // dictionary frame gets one frame per stored adapter id, or a single frame for adapter
            // 0 when the dictionary is empty.
            for (int i = 0; i < muxIds.Length; i++)
            {
                Dictionary<byte, byte[]> dict = getDict(muxIds[i], slaveDeviceMacs, localManagedRemoteEvents);

                if (dict == null)
                {
                    if (devAddr.devId == 0)
                    {
                        if (muxIds[i] == CommunicationHandler.MuxPdoFrame.Location0 || muxIds[i] == CommunicationHandler.MuxPdoFrame.Location1 || muxIds[i] == CommunicationHandler.MuxPdoFrame.Location2)
                        {
                            foreach (SlaveProps slave in slaveList)
                            {
                                buildMuxPdo(devAddr, muxIds[i], 0, slave);
                            }
                        }
                    }
                    buildMuxPdo(devAddr, muxIds[i], 0, null);
                }
                else
                {
                    byte[] possibleSlaveAdapterIds = getPossibleSlaveAdapterIds(dict);
                    if (possibleSlaveAdapterIds.Length == 0)
                    {
                        buildMuxPdo(devAddr, muxIds[i], 0, null);
                    }
                    else
                    {
                        for (int j = 0; j < possibleSlaveAdapterIds.Length; j++)
                        {
                            buildMuxPdo(devAddr, muxIds[i], possibleSlaveAdapterIds[j], null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues the device's RssThresholdData frame, which carries the timeout, and flushes the
        /// queue when css is given.
        /// </summary>
        public void setEasBusTimeout(ushort easBusTimeout, SocketInterface css)
        {
            this.easBusTimeout = easBusTimeout;
            buildMuxPdo(devAddr, CommunicationHandler.MuxPdoFrame.RssThresholdData, 0, null);
            if (css != null)
            {
                sendStoredMessages(css);
            }
        }

        /// <summary>
        /// Enforces a minimum of 120: a stored 0 returns 120, while 300 returns 300.
        /// </summary>
        public ushort getEasBusTimeout()
        {
            if (easBusTimeout < 120)
            {
                return 120;
            }
            return easBusTimeout;
        }

        public void setDpSrcMacId(uint dpSrcMacId)
        {
            this.dpSrcMacId = dpSrcMacId;
        }

        public uint getDpSrcMacId()
        {
            return dpSrcMacId;
        }

        /// <summary>
        /// Does nothing here; it is virtual so a derived class can override it.
        /// </summary>
        public virtual void sqlServerError(bool active)
        {

        }

        /// <summary>
        /// Does nothing here; it is virtual so a derived class can override it.
        /// </summary>
        public virtual void adapterError(bool active)
        {

        }

        /// <summary>
        /// Does nothing here; it is virtual so a derived class can override it.
        /// </summary>
        public virtual void sqlTimeoutError(bool active)
        {

        }
    }
}
