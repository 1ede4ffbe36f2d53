/*
 * Holds one history record: timestamp, code, device address, event bit, suppressed flag, an
 * optional slave device and five parameter bytes. A record is built either from these values, with
 * unset ones defaulting to zero or false, or by parsing a binary record at an offset. toByteArray
 * writes back the same layout the binary constructor reads. toText and toCanMsg turn the record
 * into a text line or a CanMsg for transfer.
 */
using System;
using ElteBex;

namespace ElteBex
{
    public class HistoryEntry
    {
        /// <summary>
        /// This is stored as 16 bits in the binary form, low byte first.
        /// </summary>
        private EASHistoryEntryCodes code;
        private DateTime dateTime;
        private int eventBit;
        private bool suppressed;
        private DeviceAddress devAddr;
        private byte slaveAdapterId;
        private byte slaveMac;
        private byte para1;
        private byte para2;
        private byte para3;
        private byte para4;
        private byte para5;


        // Codes for History
        public enum EASHistoryEntryCodes
        {
            /// <summary>
            /// The state mask covers bits 8-11, where the four state values sit, and the system
            /// code mask covers the low byte.
            /// </summary>
            HistoryEntryEventStateMask    = 0xf00,
            HistoryEntryEventAppeared     = 0x100,
            HistoryEntryEventSuppressed   = 0x200,
            HistoryEntryEventAcknowledged = 0x400,
            HistoryEntryEventDisappeared  = 0x800,
            HistoryEntrySystemCodeMask    = 0x0ff,
            HistoryEntryLogin             = 0,
            HistoryEntryLogout            = 1,
            HistoryEntryAutoLogout        = 2,
            HistoryEntryMode              = 3,
            HistoryEntryPassword          = 4,
            HistoryEntryParameter         = 5,
            HistoryEntryBootup            = 6,
            HistoryEntryDate              = 7,
            HistoryEntryTime              = 8,
            HistoryEntryDeviceActivation  = 9,
            HistoryEntryDeviceDeactivation= 10,
            HistoryEntryHistoryDeleted    = 11,
            HistoryEntryConfigurationEvent= 12,
            HistoryEntryParaTemp          = 13,
            HistoryEntryEventAppearedM    = 16,
            HistoryEntryEventSuppressedM  = 32,
            HistoryEntryEventAcknowledgedM= 64,
            HistoryEntryParameterM0       = 80,
            HistoryEntryParameterM1       = 81,
            HistoryEntryParameterM2       = 82,
            HistoryEntryParameterM3       = 83,
            HistoryEntryParaTempM0        =208,
            HistoryEntryEventDisappearedM =128,
            HistoryEntryBootupServer      = 240,
            HistoryEntryHistoryInvalid    = 254
        };

        // Codes for configuration history event
        public enum EASHistoryConfigurationCodes : byte
        {
            HistoryEntryConfCommissioning     = 0,
            HistoryEntryConfSlaveActualization= 1,
            HistoryEntryConfReplacement       = 2,
            HistoryEntryConfMacChg            = 3,
            HistoryEntryConfLocationChg       = 4,
            HistoryEntryConfParameter         = 5,
            HistoryEntryConfMax               = 6
        }

        /// <summary>
        /// The shorter constructors all chain to the full one with eventBit 0, suppressed false, no
        /// slave (slaveAdapterId and slaveMac 0), and zero for any parameter not given.
        /// </summary>
        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime,
                            byte para1, byte para2, byte para3, byte para4, byte para5) :
            this(devAddr, code, dateTime, 0, false, 0, 0, para1, para2, para3, para4, para5)
        {
        }

        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime,
                            byte para1, byte para2, byte para3, byte para4) :
            this(devAddr, code, dateTime, 0, false, 0, 0, para1, para2, para3, para4, 0)
        {
        }
        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime,
                            byte para1, byte para2, byte para3) :
            this(devAddr, code, dateTime, 0, false, 0, 0, para1, para2, para3, 0, 0)
        {
        }

        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime,
                            byte para1, byte para2) :
            this(devAddr, code, dateTime, 0, false, 0, 0, para1, para2, 0, 0, 0)
        {
        }
        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime,
                            byte para1) :
            this(devAddr, code, dateTime, 0, false, 0, 0, para1, 0, 0, 0, 0)
        {
        }
        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime) :
            this(devAddr, code, dateTime, 0, false, 0, 0, 0, 0, 0, 0, 0)
        {
        }
        public HistoryEntry(DeviceAddress devAddr, EASHistoryEntryCodes code, DateTime dateTime,
                            int eventBit, bool suppressed, byte slaveAdapterId, byte slaveMac,
                            byte para1, byte para2, byte para3, byte para4, byte para5)
        {
            this.devAddr        = devAddr;
            this.code           = code;
            this.dateTime       = dateTime;
            this.eventBit       = eventBit;
            this.suppressed     = suppressed;
            this.slaveAdapterId = slaveAdapterId;
            this.slaveMac       = slaveMac;
            this.para1          = para1;
            this.para2          = para2;
            this.para3          = para3;
            this.para4          = para4;
            this.para5          = para5;
        }

        /// <summary>
        /// Binary record layout: bytes 0-6 hold the timestamp, 7-8 the code (low byte first), and
        /// 9-12 the adapter, MAC, device and sensor IDs. Byte 13 is the event bit, 14 the
        /// suppressed flag (nonzero means true), 15-16 the slave adapter and MAC, and 17-21 para1
        /// to para5. The caller must supply at least offset+22 bytes.
        /// </summary>
        public HistoryEntry(byte[] binaryHistoryEntries, int offset)
        {
            dateTime = DateTimeShort.toDateTime(binaryHistoryEntries, offset);
            code = (EASHistoryEntryCodes) (binaryHistoryEntries[offset + 7] + (binaryHistoryEntries[offset + 8] << 8));
            devAddr = new DeviceAddress(binaryHistoryEntries[offset + 9], (uint)binaryHistoryEntries[offset + 10], 
                                        (CommunicationHandler.MuxDevId) binaryHistoryEntries[offset + 11], binaryHistoryEntries[offset + 12]);
            eventBit         = binaryHistoryEntries[offset + 13];
            suppressed       = binaryHistoryEntries[offset + 14] != 0;
            slaveAdapterId   = binaryHistoryEntries[offset + 15];
            slaveMac         = binaryHistoryEntries[offset + 16];
            para1            = binaryHistoryEntries[offset + 17];
            para2            = binaryHistoryEntries[offset + 18];
            para3            = binaryHistoryEntries[offset + 19];
            para4            = binaryHistoryEntries[offset + 20];
            para5            = binaryHistoryEntries[offset + 21];
        }

        /// <summary>
        /// Writes the layout read by the byte-array constructor into a 32-byte array, leaving bytes
        /// 22-31 zero. eventBit and the address fields are truncated to one byte each, so only
        /// values up to 255 survive a round trip.
        /// </summary>
        public byte[] toByteArray()
        {
            byte[] array = new byte[32];
            int offset = 7;

            DateTimeShort.insertByteArray(array, 0, dateTime);
            array[offset++] = (byte) (((int)code) & 0xff);
            array[offset++] = (byte) ((((int)code) >> 8) & 0xff);
            array[offset++] = devAddr.adapterId;
            array[offset++] = (byte) devAddr.macId;
            array[offset++] = (byte) devAddr.devId;
            array[offset++] = (byte)devAddr.sensorId;
            array[offset++] = (byte)eventBit;
            array[offset++] = (byte)(suppressed ? 1 : 0);
            array[offset++] = slaveAdapterId;
            array[offset++] = slaveMac;
            array[offset++] = para1;
            array[offset++] = para2;
            array[offset++] = para3;
            array[offset++] = para4;
            array[offset++] = para5;

            return array;
        }
        

        /// <summary>
        /// The line uses the current culture's short date and long time, then the history text. The
        /// event text is added only for entries that MuxDevice classifies as events. With a
        /// location interface, the device location is appended, plus the slave's location when
        /// slaveMac is nonzero. The line always ends with CRLF.
        /// </summary>
        public string toText(LocationInterface li)
        {
            MuxDevice.EventType evType = MuxDevice.buildHistoryEventType(this);
            string historyText = dateTime.ToShortDateString() + " " + dateTime.ToLongTimeString() + " " + MuxDevice.getHistoryText(this);
            if (evType != ElteBex.MuxDevice.EventType.HistoryEvent)
            {
                historyText += MuxDevice.buildEventTextLine(suppressed, evType, eventBit, devAddr);
            }
            if (li != null)
            {
                historyText += " - Ortskennung: " + li.getLocation(devAddr);
                if (slaveMac != 0)
                {
                    historyText += " -> " + li.getLocation(new ElteBex.DeviceAddress(slaveAdapterId, slaveMac,
                                                                                                ElteBex.CommunicationHandler.MuxDevId.VirtualDevId, 0));
                }
            }
            return historyText + "\r\n";
        }

        public CanMsg toCanMsg()
        {
            // The constructor receives 0xff, but adapterId is then set to the entry's own adapter.
            CanMsg outCanMsg = new CanMsg(0xff);  // History message
            outCanMsg.adapterId = devAddr.adapterId;
            outCanMsg.dateTime  = dateTime;
            outCanMsg.comType = ComType.ComHistoryMsg;
            outCanMsg.DATA = toByteArray();
            // The payload is always the 32-byte record from toByteArray, so LEN is 32.
            outCanMsg.LEN = (byte)outCanMsg.DATA.Length;
            return outCanMsg;
        }

        /// <summary>
        /// A slaveMac of 0 means no slave device, which is the same test toText uses.
        /// </summary>
        public bool hasSlaveDeviceAddress()
        {
            return slaveMac != 0;
        }

        public byte getPara1()
        {
            return para1;
        }
        public byte getPara2()
        {
            return para2;
        }
        public byte getPara3()
        {
            return para3;
        }
        public byte getPara4()
        {
            return para4;
        }
        public byte getPara5()
        {
            return para5;
        }

        /// <summary>
        /// A new address is built on each call with the virtual device ID and sensor 0, even when
        /// there is no slave, in which case the MAC is 0.
        /// </summary>
        public DeviceAddress getSlaveDeviceAddress()
        {
            return new DeviceAddress(slaveAdapterId, (uint)slaveMac,
                                                            CommunicationHandler.MuxDevId.VirtualDevId, 0);
        }

        public DateTime getDateTime()
        {
            return dateTime;
        }

        public EASHistoryEntryCodes getCode()
        {
            return code;
        }

        public int getCodeInt()
        {
            return (int)code;
        }

        public int getEventBit()
        {
            return eventBit;
        }

        public bool getSuppressed()
        {
            return suppressed;
        }

        public DeviceAddress getDeviceAddress()
        {
            return devAddr;
        }

        public String getLogicalAddress()
        {
            return ElteBex.DeviceAddress.buildLogicalAddress(devAddr);
        }
    }
}
