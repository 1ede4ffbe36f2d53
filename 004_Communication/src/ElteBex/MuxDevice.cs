/*
 * Holds the state of one device on a multiplexed CAN link, built up from the mux PDO frames it
 * sends. Callers record each frame with receivedMuxId and then pass the message to the matching
 * setter (setLocation, setVersion, setStateOutputTime and the others), which decode bytes into
 * fields and log some first arrivals once. setLocation relies on the three location frames having
 * been recorded first, and the hardware type depends on the target flags that setVersion stores.
 * Static helpers do bit access in byte arrays and null-terminated string conversion, and turn
 * event bits and history entries into German display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ElteBex
{
    /// <summary>
    /// class for access to data from muxing devices in a convenient manner
    /// </summary>
    public class MuxDevice
    {
        /// <summary>
        /// buildEventType only produces Alarm through Warning and Event, and buildHistoryEventType
        /// adds HistoryEvent; NrEventTypes, as the last member, has the value 7, the count of the
        /// members before it.
        /// </summary>
        public enum EventType
        {
            Alarm,
            ComMalfunction,
            Malfunction,
            CritWarning,
            Warning,
            Event,
            HistoryEvent,
            NrEventTypes
        }

        private DeviceAddress devAddr;

        /// <summary>
        /// Lists each frame that has arrived at least once, with no duplicates, because
        /// receivedMuxId checks before adding.
        /// </summary>
        private List<CommunicationHandler.MuxPdoFrame> receivedMuxIds = new List<CommunicationHandler.MuxPdoFrame>();
        private DateTime locationTime;
        private bool locationReceived;
        /// <summary>
        /// Eighteen chars, filled six at a time from three frames; setLocation writes a frame at
        /// offset (muxId - 3) * 6, so a frame with numeric value 3 fills indices 0–5 and value 5
        /// fills 12–17.
        /// </summary>
        private char[] location = new char[6 * 3];

        /// <summary>
        /// Filled from message bytes 2..4; isVersionGreaterEqual compares only the first two
        /// entries.
        /// </summary>
        private byte[] version = new byte[3];

        private byte targetFlags;
        private bool targetFlagsReceived;
        private UInt16 heartbeatTimeout;

        /// <summary>
        /// Starts true, so the first matching request in virtualMasterRequest only registers and
        /// does not report success; virtualBootUp sets it true again.
        /// </summary>
        private bool booted = true;

        /// <summary>
        /// Indexed by the numeric value of the state-output frame; all entries start at
        /// DateTime.MinValue to mean no frame seen yet.
        /// </summary>
        private DateTime[] stateOutputTime = new DateTime[3];
        /// <summary>
        /// Cleared whenever a new state-output time is stored; only setStateOutputTimeChecked sets
        /// it back.
        /// </summary>
        private bool stateOutputTimeChecked;

        private bool srcRegistered;

        private bool LastMasterMalfunctionReceived;

        private bool LastRssReceived;

        private bool HasSlaves;

        /// <summary>
        /// Keeps only the latest message per frame, because each store overwrites the entry.
        /// </summary>
        private Dictionary<CommunicationHandler.MuxPdoFrame, CanMsg> muxMsgs = new Dictionary<CommunicationHandler.MuxPdoFrame, CanMsg>();

        private MuxDevice virtDev;

        public MuxDevice(DeviceAddress devAddr)
        {
            this.devAddr = devAddr;
            this.locationTime = DateTime.MinValue;

            for (int i = 0; i < this.stateOutputTime.Length; i++)
            {
                this.stateOutputTime[i] = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Adapter id 254 is the same value getHardwareType maps to SRV; for such an address the
        /// slave adapter id comes from the message, otherwise from the address. Example: adapterId
        /// 3 returns 3 whatever the message holds.
        /// </summary>
        public static byte getSlaveAdapterId(DeviceAddress devAddr, CanMsg canMsg)
        {
            return (devAddr.adapterId == 254 ? canMsg.slaveAdapterId : devAddr.adapterId);
        }

        /// <summary>
        /// Bit n sits in byte n / 8 at position n % 8; bit 10 uses byte 1 with mask 0x04. There is
        /// no bounds check, so a bit past the array end throws IndexOutOfRangeException.
        /// </summary>
        public static void setBitValue(uint bit, byte[] bytes, bool value)
        {
            if (value)
            {
                bytes[bit / 8] |= (byte)(1 << (int)(bit % 8));
            }
            else
            {
                bytes[bit / 8] &= (byte)~(1 << (int)(bit % 8));
            }
        }

        /// <summary>
        /// Same bit layout as setBitValue; a null array throws here, whereas isBitSet returns false
        /// for null.
        /// </summary>
        public static bool getBitValue(uint bit, byte[] bytes)
        {
            return ((bytes[bit / 8] & (1 << (int)(bit % 8))) != 0 ? true : false);
        }

        public static bool isBitSet(uint bit, byte[] bytes)
        {
            return (bytes != null && (bytes[bit / 8] & (1 << (int)(bit % 8))) != 0 ? true : false);
        }

        public void receivedMuxId(CommunicationHandler.MuxPdoFrame muxId)
        {
            if (!receivedMuxIds.Contains(muxId)) receivedMuxIds.Add(muxId);
        }

        /// <summary>
        /// Records the frame as received and replaces any earlier message stored for it.
        /// </summary>
        public void receivedMuxId(CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg)
        {
            receivedMuxId(muxId);
            this.muxMsgs[muxId] = canMsg;
        }

        public bool wasReceived(CommunicationHandler.MuxPdoFrame muxId)
        {
            return receivedMuxIds.Contains(muxId);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException if no message was stored for the
        /// frame, and that includes frames recorded only through the one-argument receivedMuxId.
        /// </summary>
        public CanMsg getReceivedMsg(CommunicationHandler.MuxPdoFrame muxId)
        {
            return muxMsgs[muxId];
        }

        public DeviceAddress getDeviceAddress()
        {
            return devAddr;
        }

        public void setLocationTime(DateTime locationTime)
        {
            this.locationTime = locationTime;
        }

        /// <summary>
        /// With booted true, the next matching request in virtualMasterRequest again only registers
        /// and returns false.
        /// </summary>
        public void virtualBootUp()
        {
            this.booted = true;
        }

        /// <summary>
        /// Returns true only when the source is found after a message that lacked it, with no
        /// boot-up since. Trace: first match gives false (booted is true) and sets registered; a
        /// further match gives false; a message without the id clears registered; the next match
        /// returns true.
        /// </summary>
        public bool virtualMasterRequest(bool suppressAWGRegister, UInt32 srcMacId, CanMsg canMsg)
        {
            bool requestSuccessful = false;

            if (suppressAWGRegister)
            {
                return requestSuccessful;
            }

            // Compares message bytes 2..7 with srcMacId; since these are single bytes, a srcMacId
            // above 255 never matches.
            for (int i = 0; i < 6; i++)
            {
                if (CommunicationUtil.getCanByte(canMsg, i + 2) == srcMacId)
                {
                    if (!srcRegistered && !booted)
                    {
                        requestSuccessful = true;
                    }

                    srcRegistered = true;
                    booted = false;

                    return requestSuccessful;
                }
            }

            // Reached only when none of the six bytes matched, so a later matching message can
            // succeed again.
            srcRegistered = false;
            return requestSuccessful;
        }

        /// <summary>
        /// Reads from startIdx up to the first zero byte and moves startIdx past that terminator,
        /// so calls in a row read strings that follow one another. Example: bytes 'A','B',0,'C',0
        /// from index 0 give "AB" and leave startIdx at 3. With no zero before the end of the
        /// array, it throws IndexOutOfRangeException.
        /// </summary>
        public static string getStringFromZeroedBytes(byte[] bytes, ref int startIdx)
        {
            List<char> chars = new List<char>();
            int idx = startIdx;
            for (; bytes[idx] != 0; idx++)
            {
                chars.Add((char)bytes[idx]);
            }
            startIdx += (chars.Count + 1); // remaining null-chars

            return getStringFromZeroedChars(chars.ToArray());
        }

        /// <summary>
        /// Returns the chars before the first zero, or the whole array if none is zero; an empty or
        /// leading-zero array gives an empty string.
        /// </summary>
        public static string getStringFromZeroedChars(char[] chars)
        {
            int idx = 0;
            for (; ((idx < chars.Length) && (chars[idx] != (char)0)); idx++)
                ;
            char[] str = new char[idx];
            for (int i = 0; i < idx; i++)
            {
                str[i] = chars[i];
            }
            return new string(str);
        }

        /// <summary>
        /// Each char is cast to a byte, keeping only its low 8 bits, and a zero terminator is
        /// appended, so "AB" becomes three bytes. It reverses getStringFromZeroedBytes for chars up
        /// to 0xFF that are not zero.
        /// </summary>
        public static byte[] getZeroedBytesFromString(string str)
        {
            char[] chars = str.ToCharArray();
            byte[] bytes = new byte[chars.Length + 1];
            for (int i = 0; i < chars.Length; i++)
            {
                bytes[i] = (byte)chars[i];
            }
            bytes[chars.Length] = (byte)0;
            return bytes;
        }

        /// <summary>
        /// Copies message bytes 2..7 into this frame's slot of the location buffer; the devAddr
        /// parameter is used only in the log line.
        /// </summary>
        public void setLocation(CanMsg canMsg, CommunicationHandler.MuxPdoFrame muxId, DeviceAddress devAddr)
        {
            for (int i = 0; i < 6; i++)
            {
                location[i + ((int)muxId - 3) * 6] = (char)CommunicationUtil.getCanByte(canMsg, i + 2);
            }

            // Completion is checked against the received-frame list, not the buffer, so the frames
            // must already be recorded through receivedMuxId. The flag then stays set and the log
            // line is written once.
            if (!locationReceived &&
                 wasReceived(CommunicationHandler.MuxPdoFrame.Location0) &&
                 wasReceived(CommunicationHandler.MuxPdoFrame.Location1) &&
                 wasReceived(CommunicationHandler.MuxPdoFrame.Location2))
            {
                locationReceived = true;
                Console.Out.WriteLine(DateTime.Now + " location " + devAddr.ToString() + " :" + getLocationString());
            }
        }

        public bool wasLocationReceived()
        {
            return locationReceived;
        }

        public bool wasTargetFlagsReceived()
        {
            return targetFlagsReceived;
        }

        /// <summary>
        /// Null until all three location frames have arrived; after that the text ends at the first
        /// zero char in the buffer.
        /// </summary>
        public string getLocationString()
        {
            return (wasLocationReceived() ? getStringFromZeroedChars(location) : null);
        }

        public DateTime getLocationTime()
        {
            return locationTime;
        }

        public void setLastRssReceived()
        {
            if (!LastRssReceived)
            {
                Console.Out.WriteLine(DateTime.Now + " LastRssReceived " + devAddr.ToString());
                LastRssReceived = true;
            }
        }

        public bool getLastRssReceived()
        {
            return this.LastRssReceived;
        }

        /// <summary>
        /// Only the frame equal to MuxCreatorDevice.getLastMasterMalfunction() sets the flag; other
        /// frames are ignored, and the log is written once.
        /// </summary>
        public void setLastMasterMalfunctionReceived(CommunicationHandler.MuxPdoFrame muxId)
        {
            if (muxId == MuxCreatorDevice.getLastMasterMalfunction())
            {
                if (!LastMasterMalfunctionReceived)
                {
                    Console.Out.WriteLine(DateTime.Now + " LastMasterMalfunctionReceived " + devAddr.ToString());
                    LastMasterMalfunctionReceived = true;
                }
            }
        }

        public void setVirtDev(MuxDevice virtDev)
        {
            this.virtDev = virtDev;
        }

        public MuxDevice getVirtDev()
        {
            return this.virtDev;
        }

        public bool getLastMasterMalfunctionReceived()
        {
            return this.LastMasterMalfunctionReceived;
        }

        public void setHasSlaves()
        {
            this.HasSlaves = true;
        }

        public bool getHasSlaves()
        {
            return this.HasSlaves;
        }

        public void setVersion(CanMsg canMsg)
        {
            // Messages with LEN below 5 leave version, flags and timeout unchanged.
            if (canMsg.LEN >= 5) // version and target flags available
            {
                for (int i = 0; i < this.version.Length; i++)
                {
                    this.version[i] = CommunicationUtil.getCanByte(canMsg, i + 2);
                }
                this.targetFlags = CommunicationUtil.getCanByte(canMsg, 5);

                if (!targetFlagsReceived)
                {
                    Console.Out.WriteLine(DateTime.Now + " targetFlagsReceived " + devAddr.ToString());
                    targetFlagsReceived = true;
                }

                // Little-endian: byte 6 is the low byte and byte 7 the high byte, so 0x10 and 0x27
                // give 0x2710 = 10000.
                this.heartbeatTimeout = (UInt16)((UInt32)CommunicationUtil.getCanByte(canMsg, 6) | ((UInt32)CommunicationUtil.getCanByte(canMsg, 7) << 8));
            }
        }

        /// <summary>
        /// Major first, then minor; the third version byte is ignored. Example: version 2.5 against
        /// (2,3) gives true and against (3,0) gives false.
        /// </summary>
        public bool isVersionGreaterEqual(byte versionMajor, byte versionMinor)
        {
            return (version[0] > versionMajor || (version[0] == versionMajor && version[1] >= versionMinor));
        }

        /// <summary>
        /// Checked in order: adapter 254 gives SRV, then the RSS device id gives RSS, then the
        /// target flags; before flags arrive the result is UNKNOWN.
        /// </summary>
        public static CommunicationHandler.HardwareType getHardwareType(DeviceAddress devAddr, byte targetFlags, bool targetFlagsReceived)
        {
            if (devAddr.adapterId == 254)
            {
                return CommunicationHandler.HardwareType.SRV;
            }
            else if (devAddr.devId == CommunicationHandler.MuxDevId.RssDevId)
            {
                return CommunicationHandler.HardwareType.RSS;
            }
            else if (targetFlagsReceived)
            {
                // Bit 0 wins over bit 3, so flags 0x09 give AWG, 0x08 gives TKS and 0x00 gives
                // RKS. PT100 is never returned here.
                return (((targetFlags & 0x01) != 0) ? CommunicationHandler.HardwareType.AWG : (((targetFlags & 0x08) != 0) ? CommunicationHandler.HardwareType.TKS : CommunicationHandler.HardwareType.RKS));
            }
            else
            {
                return CommunicationHandler.HardwareType.UNKNOWN;
            }
        }

        public static string getHardwareString(CommunicationHandler.HardwareType hardwareType)
        {
            switch (hardwareType)
            {
                case CommunicationHandler.HardwareType.AWG: return "AWG"; 
                case CommunicationHandler.HardwareType.RKS: return "RKS"; 
                case CommunicationHandler.HardwareType.RSS: return "RSS";
                case CommunicationHandler.HardwareType.TKS: return "TKS"; 
                case CommunicationHandler.HardwareType.PT100: return "PT100";
                case CommunicationHandler.HardwareType.SRV: return "SRV";
                default: return "Unknown/Invalid";
            }
        }

        public CommunicationHandler.HardwareType getHardwareType()
        {
            return getHardwareType(this.devAddr, this.targetFlags, this.targetFlagsReceived);
        }

        /// <summary>
        /// Both bounds are inclusive; a frame outside them throws InvalidOperationException.
        /// </summary>
        private void checkMuxId(CommunicationHandler.MuxPdoFrame muxId, CommunicationHandler.MuxPdoFrame muxIdMin, CommunicationHandler.MuxPdoFrame muxIdMax)
        {
            if (muxId < muxIdMin || muxId > muxIdMax)
            {
                throw new InvalidOperationException("Invalid StateOutput " + muxId);
            }
        }

        /// <summary>
        /// Storing a new time clears the checked flag so that a consumer looks at the times again.
        /// </summary>
        public void setStateOutputTime(DateTime stateOutputTime, CommunicationHandler.MuxPdoFrame muxId)
        {
            checkMuxId(muxId, CommunicationHandler.MuxPdoFrame.StateOutput0, CommunicationHandler.MuxPdoFrame.StateOutput2);

            this.stateOutputTime[(int)muxId] = stateOutputTime;
            this.stateOutputTimeChecked = false;
        }

        public bool getStateOutputTimeChecked()
        {
            return this.stateOutputTimeChecked;
        }

        public void setStateOutputTimeChecked(bool val)
        {
            this.stateOutputTimeChecked = val;
        }

        /// <summary>
        /// Returns the internal array itself, so writes by the caller change this device's state.
        /// </summary>
        public DateTime[] getStateOutputTime()
        {
            return this.stateOutputTime;
        }

        /// <summary>
        /// Entries whose code has any of bits 8–11 set (mask 0x0F00) are classified by their event
        /// bit, for example code 0x0203; all others, such as 0x0003, become HistoryEvent.
        /// </summary>
        public static EventType buildHistoryEventType(HistoryEntry historyEntry)
        {
            EventType eventType = EventType.HistoryEvent;
            const int eventMask = 0x0F00;
            int eventVal = historyEntry.getCodeInt();
            if ((eventVal & eventMask) != 0)
            {
                eventType = buildEventType(historyEntry.getEventBit());
            }
            else
            {
                eventType = EventType.HistoryEvent;
            }
            return eventType;
        }

        /// <summary>
        /// Ranges: bits below 8 give Alarm, 8–23 give Malfunction except bit 13 (ComMalfunction),
        /// 24–31 give CritWarning, 32–39 give Warning, and 40 and above give Event. Negative bits
        /// fall into Alarm.
        /// </summary>
        public static EventType buildEventType(int eventBit)
        {
            EventType eventType = EventType.Event;
            if (eventBit < 8)
            {
                eventType = EventType.Alarm;
            }
            else if (eventBit < 24)
            {
                if (eventBit == 13)
                {
                    eventType = EventType.ComMalfunction;
                }
                else
                {
                    eventType = EventType.Malfunction;
                }
            }
            else if (eventBit < 32)
            {
                eventType = EventType.CritWarning;
            }
            else if (eventBit < 40)
            {
                eventType = EventType.Warning;
            }
            return eventType;
        }

        /// <summary>
        /// Each text ends with a space so that bit text can follow it. Both malfunction kinds share
        /// one text, and HistoryEvent, Event and NrEventTypes fall to the default.
        /// </summary>
        public static string getEventText(EventType eventType)
        {
            string eventText = "";
            switch (eventType)
            {
                case EventType.Alarm: eventText += "Alarm "; break;
                case EventType.ComMalfunction: eventText += "Störung "; break;
                case EventType.Malfunction: eventText += "Störung "; break;
                case EventType.CritWarning: eventText += "kritische Warnung "; break;
                case EventType.Warning: eventText += "Warnung "; break;
                default: eventText += "Meldung "; break;
            }
            return eventText;
        }

        /// <summary>
        /// Values 0..3 name the filter levels; anything else reads as unknown.
        /// </summary>
        public static string getFilterAlgorithmText(byte filterAlgorithm)
        {
            switch (filterAlgorithm)
            {
                case 0: return "aus";
                case 1: return "niedrig";
                case 2: return "mittel";
                case 3: return "hoch";
                default: return "unbekannt";
            }
        }

        /// <summary>
        /// A null entry or an unhandled code gives an empty string.
        /// </summary>
        public static string getHistoryText(HistoryEntry historyEntry)
        {
            string code = "";
            if (historyEntry == null)
            {
                return code;
            }
            switch (historyEntry.getCode())
            {
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryLogin:
                    {
                        code = "Login ";
                        byte level = historyEntry.getPara1();
                        // A login level above 2 leaves just "Login ".
                        switch (level)
                        {
                            case 0: code += "Guest"; break;
                            case 1: code += "Operator"; break;
                            case 2: code += "Service"; break;
                        }
                    }
                    break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryLogout: code = "Logout"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryMode:
                    {
                        code = "Modus ";
                        byte para1 = historyEntry.getPara1();
                        if (para1 == 0)
                        {
                            code += "Normal";
                        }
                        else
                        {
                            code += "Service";
                        }
                    }
                    break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryPassword: code = "Passwort"; break;
                // Para1 selects the label. For 7 the old (para3) and new (para2) filter settings
                // are shown; for 0 and 1 the old value is built from para4/para5 and the new one
                // from para2/para3. Every other para1, including 4 and 5, which share the
                // temperature labels, shows para3 -> para2 as single bytes.
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameter:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM0:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM1:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM2:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM3:
                    {
                        code = "Schwellwert ";
                        byte paraCode = historyEntry.getPara1();
                        switch (paraCode)
                        {
                            case 2:
                                code += "Rauchkonzentration Schwelle1: ";
                                break;
                            case 3:
                                code += "Rauchkonzentration Schwelle2: ";
                                break;
                            case 0:
                            case 4:
                                code += "Temperatur Schwelle1: ";
                                break;
                            case 1:
                            case 5:
                                code += "Temperatur Schwelle2: ";
                                break;
                            case 6:
                                code += "Verschmutzung Schwelle1: ";
                                break;
                            case 7:
                                code += "Filter Algorithmus: ";
                                break;
                        }
                        if (historyEntry.getPara1() == 7)
                        {
                            code += getFilterAlgorithmText(historyEntry.getPara3()) + " -> " + getFilterAlgorithmText(historyEntry.getPara2());
                        }
                        else if (historyEntry.getPara1() < 2)
                        {
                            code += CommunicationUtil.buildShortRegisterValue(historyEntry.getPara4(), historyEntry.getPara5()) + " -> " +
                                    CommunicationUtil.buildShortRegisterValue(historyEntry.getPara2(), historyEntry.getPara3());
                        }
                        else
                        {
                            code += historyEntry.getPara3() + " -> " +
                                    historyEntry.getPara2();
                        }
                    }
                    break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootup: code = "Bootup"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryDate: code = "Datum"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryTime: code = "Uhrzeit"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryDeviceActivation: code = "Aktivierung"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryDeviceDeactivation: code = "Deaktivierung"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryHistoryDeleted: code = "Historie geloescht"; break;

                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryConfigurationEvent:
                    {
                        // Default text, replaced when para1 is a known sub-code 0..4.
                        code = "Konfiguration geändert";
                        byte paraCode = historyEntry.getPara1();
                        switch (paraCode)
                        {
                            case 0: code = "Inbetriebnahme"; break;
                            case 1: code = "Aktualisierung Slaves"; break;
                            case 2: code = "Hardwaretausch"; break;
                            case 3: code = "Adresse geändert"; break;
                            case 4: code = "Ort geändert"; break;
                        }
                    }
                    break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryHistoryInvalid: code = "Eintrag ungueltig"; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootupServer: code = "Bootup Server"; break;

                // These texts end with a colon and space, so text added after them reads as one
                // line.
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared: code = "Aufgetreten: "; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventSuppressed: code = "Unterdrueckt: "; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAcknowledged: code = "Bestaetigt: "; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventDisappeared: code = "Verschwunden: "; break;
            }
            return code;
        }

        /// <summary>
        /// Builds an optional suppressed prefix, then the category text, then the bit text from
        /// CommunicationHandler; for example, a suppressed Warning gives "Unterdrueckt Warnung "
        /// followed by the bit text.
        /// </summary>
        public static string buildEventTextLine(bool suppressed, EventType eventType, int eventBit, DeviceAddress devAddr)
        {
            StringBuilder sb = new StringBuilder();
            if (suppressed)
            {
                sb.Append("Unterdrueckt ");
            }
            sb.Append(getEventText(eventType));
            sb.Append(CommunicationHandler.getEventBitText(eventBit, devAddr));

            return sb.ToString();
        }
    }
}
