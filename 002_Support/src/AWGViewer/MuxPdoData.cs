/*
 * Keeps the latest decoded state of one bus device, built from fixed-length frames whose payload
 * starts at index 2. That state covers event and suppressed-event bitmaps, a state byte, location
 * text, firmware version and target flags, sensor process, threshold and maximum values, and
 * per-adapter slave MAC and remote-event bitmasks. Every setter checks the frame length first, and
 * on a mismatch it logs through invalidLen and leaves the stored state untouched. A device can own
 * child objects for its sensors in rssDevices and can point to virtAwgRksDev, to which some
 * queries delegate. isInitialized combines the receipt flags that the setters raise, and
 * buildActEventsTypes folds the event bits into per-type flags for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteBex;

namespace AWGViewer
{
    public class MuxPdoData : ICloneable
    {
        /// <summary>
        /// Per-event-type flags, filled only by buildActEventsTypes. They stay all false until that
        /// method runs.
        /// </summary>
        private bool[] actEventsTypes = new bool[(int)MuxDevice.EventType.NrEventTypes];

        public enum MuxPdoDataType
        {
            MuxPdoData = 1,
            HistoryData,
        }

        /// <summary>
        /// Starts as HistoryData. setMuxPdoDataType can raise it to MuxPdoData but never lower it
        /// back.
        /// </summary>
        private MuxPdoData.MuxPdoDataType muxPdoDataType = MuxPdoDataType.HistoryData;

        /// <summary>
        /// Sensor children, keyed by the string from DeviceAddress.buildLogicalAddress.
        /// getRssMuxPdo and isSensorOf look them up here.
        /// </summary>
        public SortedDictionary<string, MuxPdoData> rssDevices = new SortedDictionary<string, MuxPdoData>();

        public List<MuxPdoData> remoteAwgRksDevices = new List<MuxPdoData>();

        public List<MuxPdoData> uncontrolledDevices = new List<MuxPdoData>();

        /// <summary>
        /// When this is set, isVdSModeActive answers from this object instead of its own flags, and
        /// isInitialized reads its firmware version.
        /// </summary>
        public MuxPdoData virtAwgRksDev = null;

        /// <summary>
        /// The state byte from StateOutput2. Bit value 1 is read by isActive, and bit value 16 is
        /// mirrored into event bit 56.
        /// </summary>
        private byte state;

        /// <summary>
        /// Bitmasks per slave adapter id, written by setDictData and tested bit by bit in
        /// isSlaveMac.
        /// </summary>
        private Dictionary<byte, byte[]> slaveDeviceMacs;
        /// <summary>
        /// Set only when a VirtualSlave frame carries a nonzero byte. Once set, it stays true for
        /// the object's lifetime, and clearData does not reset it.
        /// </summary>
        private bool hasSlaves = false;
        private Dictionary<byte, byte[]>[] localManagedRemoteEvents;

        public MuxPdoData(DeviceAddress devAddr)
        {
            slaveDeviceMacs = new Dictionary<byte, byte[]>();
            // Ten dictionaries, indexed by the numeric value of LocalManagedRemoteEventTypes. All
            // of them are created up front so that later lookups never meet a null slot.
            localManagedRemoteEvents = new Dictionary<byte, byte[]>[10];
            for (int i = 0; i < localManagedRemoteEvents.Length; i++)
                localManagedRemoteEvents[i] = new Dictionary<byte, byte[]>();
            this.devAddr = devAddr;
        }

        /// <summary>
        /// Empties the dictionaries only. Receipt flags, events, location and version data keep
        /// their values.
        /// </summary>
        public void clearData()
        {
            MuxCreatorDevice.clearDict(slaveDeviceMacs);
            for (int i = 0; i < localManagedRemoteEvents.Length; i++)
                MuxCreatorDevice.clearDict(localManagedRemoteEvents[i]);
        }
        /// <summary>
        /// Clones share the events, suppressedEvents and eventShorts arrays, the dictionaries and
        /// the child collections with the original, so a change made through either one shows in
        /// both.
        /// </summary>
        public object Clone()
        {
            // Create a shallow copy of the current Object
            MuxPdoData clonedObject = this.MemberwiseClone() as MuxPdoData;
            return clonedObject;
        }

        public string getFirmwareVersion()
        {
            return firmwareVersion;
        }

        /// <summary>
        /// Delegates to virtAwgRksDev when one is set. Otherwise it tests the target-flag bit with
        /// value 2 from the version frame, which is 0 until setVersion has run.
        /// </summary>
        public bool isVdSModeActive()
        {
            if (virtAwgRksDev != null)
                return virtAwgRksDev.isVdSModeActive();
            return (targetFlags & 2) != 0;
        }
        public ushort getEasBusTimeout()
        {
            return heartbeatTimeout;
        }
        private byte firmwareVersionMajor = 0;
        private byte firmwareVersionMinor = 0;
        private byte targetFlags = 0;
        private bool targetFlagsReceived = false;
        private byte rssHardwareType = 0;
        private byte rssCustomerCode = 0;
        private byte rssDeviceType = 0;
        private short temperatureThresholdMin = 0;
        private short temperatureThresholdMax = 0;
        private ushort heartbeatTimeout = 0;

        private bool LastMasterMalfunctionReceived = false;
        private bool LastRssReceived = false;

        public bool isMaster()
        {
            return hasSlaves;
        }
        public MuxPdoData getRssMuxPdo(DeviceAddress rssAddr)
        {
            MuxPdoData rssMuxPdo = null;
            string logicalAddress = DeviceAddress.buildLogicalAddress(rssAddr);
            if (!rssDevices.TryGetValue(logicalAddress, out rssMuxPdo))
                return null;
            return rssMuxPdo;
        }
        /// <summary>
        /// True only when this object is a sensor (RssDevId), awg is a non-sensor device, and awg's
        /// rssDevices holds this object's logical address. A null awg gives false.
        /// </summary>
        public bool isSensorOf(MuxPdoData awg)
        {
            if (awg == null || awg.getDeviceAddress().devId == CommunicationHandler.MuxDevId.RssDevId || devAddr.devId != CommunicationHandler.MuxDevId.RssDevId)
                return false;
            return awg.getRssMuxPdo(devAddr) != null;
        }
        public bool isTimeMaster()
        {
            return (targetFlags & 4) != 0;
        }
        public byte getRssHardwareType()
        {
            return rssHardwareType;
        }
        public byte getRssCustomerCode()
        {
            return rssCustomerCode;
        }
        public bool isPT100()
        {
            //'O' PT100 special customer code, only for temperature modules
            return rssCustomerCode == 'O';
        }
        /// <summary>
        /// A device type of 0 is read as RsDeviceRss, unless the hardware type is the 0x87 value
        /// that isRsa treats as RSA. In that case the raw 0 is cast to the enum.
        /// </summary>
        public CommunicationHandler.RsDeviceType getRssDeviceType()
        {
            if (rssDeviceType == 0 && rssHardwareType != 0x87)
                return CommunicationHandler.RsDeviceType.RsDeviceRss;
            return (CommunicationHandler.RsDeviceType)rssDeviceType;
        }

        public bool isDeviceType(CommunicationHandler.RsDeviceType devType)
        {
            return getRssDeviceType() == devType;
        }

        /// <summary>
        /// A minimum of 0 and a maximum of 74 are returned when both thresholds are still 0, which
        /// is also the case when setRssConfigData3 never arrived.
        /// </summary>
        public short getTempThresholdMin()
        {
            if (temperatureThresholdMin == 0 && temperatureThresholdMax == 0)
            { //only old rss send temperature threshold data
                return 0;
            }
            return temperatureThresholdMin;
        }
        public short getTempThresholdMax()
        {
            if (temperatureThresholdMin == 0 && temperatureThresholdMax == 0)
            { //only old rss send temperature threshold data
                return 74; //old default
            }
            return temperatureThresholdMax;
        }

        /// <summary>
        /// The PT100 customer code overrides the hardware type derived from the address and target
        /// flags.
        /// </summary>
        public CommunicationHandler.HardwareType getHardwareType()
        {
            if (isPT100())
                return CommunicationHandler.HardwareType.PT100;
            return MuxDevice.getHardwareType(devAddr, targetFlags, targetFlagsReceived);
        }
        public bool isRsa()
        {
            return isRsa(getHardwareType());
        }
        /// <summary>
        /// Checks the hardware type passed in, plus rssHardwareType 0x87. Only an RSS whose sensor
        /// hardware byte is 0x87 counts.
        /// </summary>
        public bool isRsa(CommunicationHandler.HardwareType hwType)
        {
            if (hwType == CommunicationHandler.HardwareType.RSS
                && getRssHardwareType() == 0x87
            )
                return true;
            return false;
        }
        public string getHardwareString()
        {
            CommunicationHandler.HardwareType hwType = this.getHardwareType();
            if (isRsa(hwType))
                return "RSA";
            return MuxDevice.getHardwareString(hwType);
        }
        public string getLogicalAddress()
        {
            return DeviceAddress.buildLogicalAddress(devAddr);
        }
        public DeviceAddress getDeviceAddress()
        {
            return devAddr;
        }
        private bool muxPdoReceived = false;
        public void setMuxPdoReceived()
        {
            muxPdoReceived = true;
        }
        public bool getMuxPdoReceived()
        {
            return muxPdoReceived;
        }

        /// <summary>
        /// Fills events[0..5] from payload bytes 2..7. The devId argument is not read.
        /// </summary>
        public void setStateOutput0(CommunicationHandler.MuxDevId devId, byte[] data, int len)
        {
            if (len != 8)
            {
                invalidLen(len, "StateOutput0");
                return;
            }

            for (int i = 0; i < 6; i++)
            {
                events[i] = data[i + 2];
            }
        }
        /// <summary>
        /// Splits one frame: payload bytes 2..3 go to events[6..7], and bytes 4..7 go to
        /// suppressedEvents[0..3].
        /// </summary>
        public void setStateOutput1(CommunicationHandler.MuxDevId devId, byte[] data, int len)
        {
            if (len != 8)
            {
                invalidLen(len, "StateOutput1");
                return;
            }
            for (int i = 0; i < 2; i++)
            {
                events[i + 6] = data[i + 2];
            }

            for (int i = 0; i < 4; i++)
            {
                suppressedEvents[i] = data[i + 2 + 2];
            }
        }
        private bool stateOutput2Received = false;
        /// <summary>
        /// Completes both bitmaps and derives eventShorts from them. It reads whatever events and
        /// suppressedEvents hold now, so StateOutput0 and StateOutput1 must have arrived first for
        /// the shorts to match the same device snapshot.
        /// </summary>
        public void setStateOutput2(CommunicationHandler.MuxDevId devId, byte[] data, int len)
        {
            if (len != 8)
            {
                invalidLen(len, "StateOutput2");
                return;
            }
            state = data[6];
            stateOutput2Received = true;
            for (int i = 0; i < 4; i++)
            {
                suppressedEvents[i + 4] = data[i + 2];
            }

            // The state byte's bit value 16 is copied into event bit 56, so that flag appears in
            // events like any other event.
            if ((state & 16) != 0)
                MuxDevice.setBitValue(56u, events, true);
            else
                MuxDevice.setBitValue(56u, events, false);

            for (int i = 0; i < 4; i++)
            {
                // Packs byte pairs high byte first. Example: events[0]=0x12 and events[1]=0x34
                // give eventShorts[0]=0x1234. Indices 4..7 come from suppressedEvents in the same
                // way.
                eventShorts[i] = (ushort)(events[2 * i] << 8 | events[2 * i + 1]);
            }
            for (int i = 0; i < 4; i++)
            {
                eventShorts[i + 4] = (ushort)(suppressedEvents[2 * i] << 8 | suppressedEvents[2 * i + 1]);
            }
        }
        public bool isStateOutputReceived()
        {
            return stateOutput2Received;
        }
        public bool isActive()
        {
            return (state & 1) != 0;
        }

        private RssProcessData rssProcessData = new RssProcessData(0, 0, 0);
        /// <summary>
        /// Needs exactly 5 bytes. Temperature is read as a signed byte, so 0xF6 becomes -10.
        /// </summary>
        public void setRssProcessData(DeviceAddress devAddr, byte[] data, int len)
        {
            if (len != 5)
            {
                invalidLen(len, "RssProcessData");
                return;
            }
            rssProcessData.smokeConcentration = data[2];
            rssProcessData.temperature = (sbyte)(data[3]);
            rssProcessData.contamination = data[4];
        }

        /// <summary>
        /// Overwrites only the temperature, with a 16-bit value built from bytes 2 and 3 of an
        /// 8-byte frame. This replaces the 8-bit reading from setRssProcessData.
        /// </summary>
        public void setRssProcessData2(DeviceAddress devAddr, byte[] data, int len)
        {
            if (len != 8)
            {
                invalidLen(len, "RssProcessData2");
                return;
            }
            rssProcessData.temperature = CommunicationUtil.buildShortRegisterValue(data[2],data[3]);
        }

        public RssProcessData getRssProcessData()
        {
            return rssProcessData;
        }

        private RssProcessData rssMaxData = new RssProcessData(0, 0, 0);
        public RssProcessData getRssMaxData()
        {
            return rssMaxData;
        }

        /// <summary>
        /// Accepts 6 or more bytes. LastRssReceived is one of the flags that isInitialized can
        /// require.
        /// </summary>
        public void setRssConfigData2(byte[] data, int len)
        {
            if (len < 6)
            {
                invalidLen(len, "RssConfigData2");
                return;
            }
            rssHardwareType = data[2];
            rssCustomerCode = data[3];
            rssDeviceType = data[4];
            LastRssReceived = true;
        }

        public void setRssConfigData3(byte[] data, int len)
        {
            if (len < 6)
            {
                invalidLen(len, "RssConfigData3");
                return;
            }
            temperatureThresholdMin =  //tauw
            CommunicationUtil.buildShortRegisterValue(data[2], data[3]);
            temperatureThresholdMax =  //t2
            CommunicationUtil.buildShortRegisterValue(data[4], data[5]);
        }

        /// <summary>
        /// Byte 2 selects which single maximum this frame updates. Temperature also needs at least
        /// 6 bytes and contamination at least 7; shorter frames of those kinds change nothing.
        /// </summary>
        public void setRssMaxData(byte[] data, int len)
        {
            if (len < 5)
            {
                invalidLen(len, "RssMaxData");
                return;
            }
            switch (data[2])
            {
                case 0://SmokeConcentration
                    rssMaxData.smokeConcentration = data[3];
                    break;
                case 1://Temperature
                    if (len >= 6)
                        rssMaxData.temperature = CommunicationUtil.buildShortRegisterValue(data[4],data[5]);
                    break;
                case 2://Contamination
                    if (len >= 7)
                        rssMaxData.contamination = data[6];
                    break;
                default:
                    break;
            }
        }

        private RssThresholdData rssThresholdData = new RssThresholdData();
        public void setRssThresholdData2(byte[] data, int len)
        {
            if (len < 6)
            {
                invalidLen(len, "RssThresholdData2");
                return;
            }

            rssThresholdData.TemperatureLevel1 = CommunicationUtil.buildShortRegisterValue(data[2],data[3]);
            rssThresholdData.TemperatureLevel2 = CommunicationUtil.buildShortRegisterValue(data[4],data[5]);
        }

        /// <summary>
        /// Temperature levels are read as signed bytes. A 7-byte frame resets FilterAlgorithm to 0,
        /// and only an 8-byte frame supplies it from byte 7.
        /// </summary>
        public void setRssThresholdData(byte[] data, int len)
        {
            if (len < 7)
            {
                invalidLen(len, "RssThresholdData");
                return;
            }
            rssThresholdData.SmokeConcentrationLevel1 = data[2];
            rssThresholdData.SmokeConcentrationLevel2 = data[3];
            rssThresholdData.TemperatureLevel1 = (sbyte)(data[4]);
            rssThresholdData.TemperatureLevel2 = (sbyte)data[5];
            rssThresholdData.ContaminationLevel1 = data[6];

            if (len == 8)
            {
                rssThresholdData.FilterAlgorithm = data[7];
            }
            else
            {
                rssThresholdData.FilterAlgorithm = 0;
            }
        }

        /// <summary>
        /// Copies the six fields one by one into the held threshold record.
        /// </summary>
        public void setRssThresholdData(RssThresholdData thresholdData)
        {
            rssThresholdData.SmokeConcentrationLevel1 = thresholdData.SmokeConcentrationLevel1;
            rssThresholdData.SmokeConcentrationLevel2 = thresholdData.SmokeConcentrationLevel2;
            rssThresholdData.TemperatureLevel1 = thresholdData.TemperatureLevel1;
            rssThresholdData.TemperatureLevel2 = thresholdData.TemperatureLevel2;
            rssThresholdData.ContaminationLevel1 = thresholdData.ContaminationLevel1;
            rssThresholdData.FilterAlgorithm = thresholdData.FilterAlgorithm;
        }
        public RssThresholdData getRssThresholdData()
        {
            return rssThresholdData;
        }
        /// <summary>
        /// Needs at least 6 bytes. Target flags come from byte 5, and the timeout is read from
        /// bytes 6 and 7.
        /// </summary>
        public void setVersion(CanMsg canMsg)
        {
            if(canMsg.LEN<6)
            {
                invalidLen(canMsg.LEN, "setVersion " );
                return;
            }

            // Builds the text "a.b.c" from bytes 2, 3 and 4, with dots at the odd positions. Bytes
            // 2, 1 and 5 give "2.1.5". Each byte is added to '0', so only values 0 to 9 produce a
            // digit.
            char[] tempFirmware = new char[5];
            for (int i = 0; i < tempFirmware.Length; i++)
            {
                if (i % 2 != 0)
                    tempFirmware[i] = '.';
                else
                    tempFirmware[i] = (char)('0' + CommunicationUtil.getCanByte(canMsg, i / 2 + 2));
            }
            firmwareVersion = new String(tempFirmware);
            firmwareVersionMajor = CommunicationUtil.getCanByte(canMsg, 2);
            firmwareVersionMinor = CommunicationUtil.getCanByte(canMsg, 3);
            targetFlags = CommunicationUtil.getCanByte(canMsg, 5);
            targetFlagsReceived = true;
            // Little-endian: byte 6 is the low byte. Bytes 0xE8 and 0x03 give 1000.
            heartbeatTimeout = (ushort)(CommunicationUtil.getCanByte(canMsg, 6) | (CommunicationUtil.getCanByte(canMsg, 7)<<8));
        }

        /// <summary>
        /// Compares the major version first, then the minor. Example: firmware 2.1 passes a check
        /// for (2,1) and (1,9), but fails a check for (2,2).
        /// </summary>
        public bool isVersionGreaterEqual(byte versionMajor, byte versionMinor)
        {
            if (firmwareVersionMajor > versionMajor)
                return true;
            if (firmwareVersionMajor == versionMajor && firmwareVersionMinor >= versionMinor)
                return true;
            return false;
        }

        /// <summary>
        /// The event type's numeric value must be below 10, the size of localManagedRemoteEvents.
        /// </summary>
        public byte[] getLocalManagedRemoteEvents(CommunicationHandler.LocalManagedRemoteEventTypes eventType, byte slaveAdapterId)
        {
            return MuxCreatorDevice.tryGetByteArray(localManagedRemoteEvents[(int)eventType], slaveAdapterId);
        }

        /// <summary>
        /// Returns false when the adapter has no bitmask yet. Otherwise it tests bit mac of that
        /// bitmask.
        /// </summary>
        public bool isSlaveMac(uint mac, byte slaveAdapterId)
        {
            byte[] bitmask = MuxCreatorDevice.tryGetByteArray(slaveDeviceMacs, slaveAdapterId);
            if (bitmask == null)
                return false;
            return MuxDevice.isBitSet(mac, bitmask);
        }

        /// <summary>
        /// Needs exactly 8 bytes. The frame id selects the target dictionary, and the adapter id
        /// selects the byte array inside it.
        /// </summary>
        public void setDictData(CommunicationHandler.MuxPdoFrame muxId, byte[] data, int len, byte slaveAdapterId)
        {
            if (len != 8)
            {
                invalidLen(len, "DictData" + (int)muxId);
                return;
            }
            Dictionary<byte, byte[]> dict = MuxCreatorDevice.getDict(muxId, slaveDeviceMacs, localManagedRemoteEvents);
            byte[] macDict = MuxCreatorDevice.getByteArray(dict, slaveAdapterId);
            for (int i = 0; i < 6; i++)
            {
                // Three consecutive frame ids fill one 18-byte array, 6 bytes each. A frame whose
                // numeric value is 22 writes offsets 12..17, and one of 23 writes offsets 0..5
                // again.
                macDict[((int)muxId - 20) % 3 * 6 + i] = data[i + 2];
                if (muxId == CommunicationHandler.MuxPdoFrame.VirtualSlave0 || muxId == CommunicationHandler.MuxPdoFrame.VirtualSlave1 || muxId == CommunicationHandler.MuxPdoFrame.VirtualSlave2)
                    if (data[i + 2] != 0)
                        hasSlaves = true;
            }
            // isInitialized requires this flag for master devices.
            if(muxId == MuxCreatorDevice.getLastMasterMalfunction())
            {
                LastMasterMalfunctionReceived = true;
            }
        }

        public byte[] getSlaveAdapterIds()
        {
            return MuxCreatorDevice.getPossibleSlaveAdapterIds(slaveDeviceMacs);
        }

        private int locationComplete = 0;
        private int locationCompleteOnce = 0;

        private DeviceAddress devAddr;

        /// <summary>
        /// 18 characters, filled 6 at a time by location frames 3, 4 and 5.
        /// </summary>
        private char[] location = new char[18];
        private String firmwareVersion = "unknown";
        public void setLocation(CommunicationHandler.MuxPdoFrame muxId, byte[] data, int len)
        {
            if (len != 8)
            {
                invalidLen(len, "Location" + ((int)muxId - 3));
                return;
            }
            int i;
            for (i = 0; i < 6; i++)
            {
                // A frame whose numeric value is 4 writes characters 6..11.
                location[i + ((int)muxId - 3) * 6] = (char)data[i + 2];
            }
            int locationCompleteOld = locationComplete;
            // Each location frame sets its own bit. Frames 3, 4 and 5 together give 0x38, the
            // value that isLocationComplete checks.
            locationComplete |= 1 << (int)muxId;
            locationCompleteOnce |= 1 << (int)muxId;
            // Logs only on the call that first completes the set. A repeated frame leaves the mask
            // unchanged and logs nothing.
            if (locationComplete != locationCompleteOld && isLocationComplete(locationComplete))
                Console.Out.WriteLine(DateTime.Now + " rec loc for " + "" + devAddr);
        }

        public int getLocationComplete()
        {
            return locationComplete;
        }
        private bool isLocationComplete(int locationCompleteVar)
        {
            return locationCompleteVar == 0x38;
        }
        public void bootUp()
        {

        }

        public void setMuxPdoDataType(MuxPdoData.MuxPdoDataType muxPdoDataType)
        {
            // Once data has been marked as live frame data, a later call never turns the object
            // back into history-only.
            if (this.muxPdoDataType == MuxPdoDataType.MuxPdoData)
                return;
            this.muxPdoDataType = muxPdoDataType;
        }
        public bool isOnlyHistoryData()
        {
            return muxPdoDataType == MuxPdoDataType.HistoryData;
        }

        /// <summary>
        /// History-only devices, and devices that have not yet received any frame, count as
        /// initialized. Otherwise the full location is required. Masters also need the last
        /// master-malfunction frame, and sensors with a nonzero sensor id under a virtual device at
        /// firmware 2.1 or newer also need RssConfigData2 with a nonzero customer code.
        /// </summary>
        public bool isInitialized()
        {
            if (muxPdoDataType == MuxPdoDataType.HistoryData) // device only in history list
                return true;
            if (!muxPdoReceived) return true; //device was just added from scan result, so no questions asked
            bool result = isLocationComplete(locationComplete);
            if (!result) Console.Out.WriteLine(DateTime.Now + " no loc for " + "" + devAddr);
            if (isMaster())
            {
                result = result && LastMasterMalfunctionReceived;
            }
            if (devAddr.devId == CommunicationHandler.MuxDevId.RssDevId && devAddr.sensorId != 0
                && virtAwgRksDev != null && virtAwgRksDev.isVersionGreaterEqual(2, 1))
            {
                result = result && LastRssReceived;
            }
            // A customer code of 0 fails the check even when RssConfigData2 has arrived, because
            // that frame can carry 0 in byte 3.
            if (devAddr.devId == CommunicationHandler.MuxDevId.RssDevId && rssCustomerCode == 0
                && devAddr.sensorId != 0
                && virtAwgRksDev != null && virtAwgRksDev.isVersionGreaterEqual(2, 1)
            )
            {
                result = false;
                Console.Out.WriteLine(DateTime.Now + " no rssCustomerCode for " + "" + devAddr);
            }
            if (!result)
                Console.Out.WriteLine(DateTime.Now + " no init for " + "" + devAddr);
            return result;
        }

        public string getLocation()
        {
            // Falls back to the logical address text until all three location frames have arrived
            // at least once.
            if (!isLocationComplete(locationCompleteOnce)) return devAddr.ToLogAddrString();
            return MuxDevice.getStringFromZeroedChars(location);
        }
        private byte[] events = new byte[8];
        public byte[] getEvents()
        {
            return events;
        }

        private ushort[] eventShorts = new ushort[8];
        public ushort[] getEventShorts()
        {
            return eventShorts;
        }
        public bool[] getActEventsTypes()
        {
            return actEventsTypes;
        }
        /// <summary>
        /// Clears all flags, then marks the type of every bit set in either events or
        /// suppressedEvents. A suppressed event still counts as active here.
        /// </summary>
        public void buildActEventsTypes() //local actual events
        {
            for (int i = 0; i < actEventsTypes.Length; i++)
                actEventsTypes[i] = false;
            int eventsBitCount = 8 * 8;
            for (int j = 0; j < eventsBitCount; j++)
            {
                // Bit j lives in byte j/8, lowest bit first. Example: j=10 tests bit 2 of
                // events[1] and of suppressedEvents[1].
                if ((events[j / 8] & (1 << (j % 8))) != 0 || (suppressedEvents[j / 8] & (1 << (j % 8))) != 0)
                {
                    actEventsTypes[(int)(MuxDevice.buildEventType(j))] = true;
                }
            }
        }

        public void buildAllEventsTypes()
        {
            buildActEventsTypes();
        }

        private byte[] suppressedEvents = new byte[8];

        public byte[] getSuppressedEvents()
        {
            return suppressedEvents;
        }

        /// <summary>
        /// Only writes a console line. Each caller itself returns without storing the frame.
        /// </summary>
        public static void invalidLen(int len, String text)
        {
            Console.Out.WriteLine(DateTime.Now + " Invalid mux pdo " + text + " len=" + len);
        }
        /// <summary>
        /// Builds an image index from 0 to 7 as a bit sum: alarm adds 1, malfunction adds 2 and
        /// warning adds 4. A plain Malfunction or Warning counts only while flashOn is false, so
        /// its image alternates. ComMalfunction or CritWarning alone counts steadily. Example:
        /// Alarm plus ComMalfunction gives 3 in both phases.
        /// </summary>
        public static int getAwgImgIdx(MuxPdoData pdoData, bool flashOn)
        {
            int idx = 0;
            bool[] actEventTypes = pdoData.getActEventsTypes();
            if (actEventTypes[(int)MuxDevice.EventType.Alarm]) idx++;
            if ((actEventTypes[(int)MuxDevice.EventType.Malfunction] && !flashOn) || (!actEventTypes[(int)MuxDevice.EventType.Malfunction] && actEventTypes[(int)MuxDevice.EventType.ComMalfunction])) idx += 2;
            if ((actEventTypes[(int)MuxDevice.EventType.Warning] && !flashOn) || (!actEventTypes[(int)MuxDevice.EventType.Warning] && actEventTypes[(int)MuxDevice.EventType.CritWarning])) idx += 4;

            return idx;
        }
    }
}
