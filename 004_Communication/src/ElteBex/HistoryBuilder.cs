/*
 * Keeps a persistent ring buffer of up to MAX_HISTORY_ENTRIES device history records and builds
 * new records from decoded CAN frames. decodeMessage sorts each frame. State-output and virtual
 * malfunction frames are compared bit by bit with the previous frame of the same device and frame
 * id, giving event appeared/disappeared records. Threshold frames are compared byte- or
 * register-wise, giving parameter records. HistoryData frames reported by the device are mapped
 * onto the same builders. Every record goes through addHistoryEntry, which writes its fixed-size
 * slot in history.hst, appends a line to a yearly text log, stores it in memory and forwards it as
 * a CanMsg to the client and mail senders. historyLock guards loading, slot writes and deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ElteBex
{
    /// <summary>
    /// Receives decoded frames through the decoder interface. The per-device last-frame cache in
    /// devices and the ring buffer are its two pieces of state.
    /// </summary>
    public class HistoryBuilder:CommunicationDecoderInterface, MuxCreatorMessageInterface
    {
        /// <summary>
        /// Ring capacity; slot indices run 0..4999 and wrap through incEntry/decEntry.
        /// </summary>
        public const int MAX_HISTORY_ENTRIES = 5000;
        /// <summary>
        /// Bytes per record in history.hst, so a full file is 5000 * 32 = 160000 bytes and slot n
        /// starts at byte n * 32.
        /// </summary>
        private const int HISTORY_ENTRY_SIZE = 32;

        /// <summary>
        /// Taken by loadHistoryFile, storeHistory (for its snapshot), storeHistoryFile and
        /// deleteStoredData; the nested lock taken when loading writes the bootup record re-enters
        /// on the same thread.
        /// </summary>
        private object historyLock = new object();

        /// <summary>
        /// One MuxDevice per logical address string, created lazily by getMuxDevice; it holds the
        /// last frame per frame id and the version used by sendsHistoryEvents.
        /// </summary>
        private Dictionary<string, MuxDevice> devices = new Dictionary<string, MuxDevice>();
        /// <summary>
        /// Slot index to record; the keys mirror the slot positions in history.hst.
        /// </summary>
        private Dictionary<int, HistoryEntry> historyEntries = new Dictionary<int, HistoryEntry>();
        private SocketInterface clientSender, mailSender;
        private LocationInterface li;
        /// <summary>
        /// Next slot to write; once all 5000 slots are used it is also the slot of the oldest
        /// record.
        /// </summary>
        private int actHistoryEntry;
        private string historyFileName = "";
        /// <summary>
        /// Prefixed directly to file names, so it needs a trailing directory separator.
        /// </summary>
        private string path;
        private bool suppressAWGRegister;

        private uint dpSrcMacId;

        public HistoryBuilder(SocketInterface clientSender, SocketInterface mailSender, string path, LocationInterface li)
        {
            // The senders are assigned before loadHistoryFile, because loading appends a server
            // bootup record that is immediately sent through both of them.
            this.clientSender = clientSender;
            this.mailSender = mailSender;
            this.path = path;
            this.li = li;

            UserManagement.checkOrCreateDirectory(path);

            // actHistoryEntry is still 0 here, which loadHistoryFile relies on to place the loaded
            // records at slots 0..n-1.
            historyFileName = path + "history.hst";
            loadHistoryFile(historyFileName);
        }

        private void loadHistoryFile(string fileName)
        {
            // Rebuilds the in-memory ring from history.hst, creating the file if absent, and then
            // appends a server bootup record.
            lock (historyLock)
            {
                using (System.IO.FileStream fileStream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // The buffer holds exactly one full file; integer division drops a trailing
                    // partial record, e.g. 100 bytes give 3 records.
                    byte[] buffer = new byte[MAX_HISTORY_ENTRIES * HISTORY_ENTRY_SIZE];
                    int numBytes = fileStream.Read(buffer, 0, buffer.Length);
                    int readCount = numBytes / HISTORY_ENTRY_SIZE;
                    if (readCount > 0)
                    {
                        for (int i = 0; i < readCount; i++)
                        {
                            // insertHistoryEntry advances actHistoryEntry from 0, so record i
                            // lands in slot i; with 5000 records it wraps back to 0.
                            HistoryEntry historyEntry = new HistoryEntry(buffer, i * HISTORY_ENTRY_SIZE);
                            insertHistoryEntry(historyEntry);
                        }

                        // Example: 120 records read leaves actHistoryEntry at 120, the first
                        // unused slot.
                        if (readCount < MAX_HISTORY_ENTRIES)
                        {
                            // file was not full
                            // actHistoryEntry points to next free location
                            actHistoryEntry = readCount;
                        }
                        else
                        {
                            // file was full
                            // find newest entry
                            int oldest = 0;
                            // Despite the variable name, the loop keeps the slot with the latest
                            // timestamp (first one on ties). The slot after it holds the oldest
                            // record. Example: newest in slot 1234 gives actHistoryEntry 1235, and
                            // slot 4999 wraps to 0.
                            DateTime dtOldest = historyEntries[oldest].getDateTime();
                            for (int i = 1; i < readCount; i++)
                            {
                                DateTime dt = historyEntries[i].getDateTime();
                                if (dt > dtOldest)
                                {
                                    dtOldest = dt;
                                    oldest = i;
                                }
                            }
                            // overwrite oldest next
                            actHistoryEntry = incEntry(oldest);
                        }
                    }

                    fileStream.Close();
                    // Runs after the read stream is closed. It goes through addHistoryEntry, so it
                    // writes the next slot, appends to the text log and is sent to clients and
                    // mail like any other record.
                    buildHistorySystemEntry(DeviceAddress.buildLogicalServerAddress(), HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootupServer, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Writes every held record as text, newest first, into fileName; errors are printed to the
        /// console and not thrown.
        /// </summary>
        public void storeHistory(string fileName)
        {
            Dictionary<int, HistoryEntry> local = null;
            int entryNr = 0;
            lock (historyLock)
            {
                // Snapshots the ring and the newest slot under the lock, so the slow text building
                // runs without holding it.
                local = new Dictionary<int, HistoryEntry>(historyEntries);
                // decEntry(actHistoryEntry) is the newest record. Example: actHistoryEntry 3 with
                // 3 records walks slots 2, 1, 0; a full ring with actHistoryEntry 10 walks 9..0,
                // then 4999..10.
                entryNr = decEntry(actHistoryEntry);
            }

            string text = "";
            for (int i = 0; i < local.Count; i++)
            {
                text += local[entryNr].toText(li);
                entryNr = decEntry(entryNr);
            }

            try
            {
                File.WriteAllText(fileName, text);
            } catch(Exception e)
            {
                Console.Out.WriteLine(string.Concat(DateTime.Now, " ", e));
            }
        }
 
        /// <summary>
        /// Overwrites slot entryNr of the binary file in place and appends the record's text to
        /// History_&lt;year&gt;.txt, using the record's own year. Any I/O error is printed and
        /// swallowed, so the caller still updates memory and sends the message.
        /// </summary>
        private void storeHistoryFile(string fileName, string path, int entryNr, HistoryEntry historyEntry)
        {
            lock (historyLock)
            {
                // store history binary file
                try
                {
                    using (System.IO.FileStream fileStream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        // Seeking to entryNr * 32 makes the file position match the ring slot;
                        // OpenOrCreate keeps the other slots intact.
                        fileStream.Seek(entryNr * HISTORY_ENTRY_SIZE, SeekOrigin.Begin);
                        byte[] buffer = historyEntry.toByteArray();
                        fileStream.Write(buffer, 0, buffer.Length);
                        fileStream.Close();
                    }
                    // store history text file
                    string logFileName = path + "History_" + (historyEntry.getDateTime().Year) + ".txt";
                    File.AppendAllText(logFileName, historyEntry.toText(li));
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(string.Concat(DateTime.Now, " ", e));
                }
            }
        }

        /// <summary>
        /// Stores into the current slot and advances it, replacing whatever record was there once
        /// the ring is full. It takes no lock of its own; while loading it runs under the lock held
        /// by loadHistoryFile.
        /// </summary>
        private void insertHistoryEntry(HistoryEntry historyEntry)
        {
            historyEntries[actHistoryEntry] = historyEntry;
            actHistoryEntry = incEntry(actHistoryEntry);
        }
        /// <summary>
        /// Common sink for every new record.
        /// </summary>
        private void addHistoryEntry(HistoryEntry historyEntry)
        {
            // add to binary file
            storeHistoryFile(historyFileName, path, actHistoryEntry, historyEntry);
            // update ringbuffer
            insertHistoryEntry(historyEntry);
            // send CanMsg to clients
            CanMsg canMsgOut = historyEntry.toCanMsg();
            // The same CanMsg instance goes to both senders, with 0 and null as the remaining
            // arguments.
            clientSender.CanMsgReceived(canMsgOut, 0, null);
            // send CanMsg to mail
            mailSender.CanMsgReceived(canMsgOut, 0, null);
        }

        /// <summary>
        /// Returns the cached device for the address's logical form, creating and registering an
        /// empty one on first use, so it never returns null.
        /// </summary>
        private MuxDevice getMuxDevice(DeviceAddress devAddr)
        {
            MuxDevice record;
            string id = DeviceAddress.buildLogicalAddress(devAddr);
            if (!devices.TryGetValue(id, out record))
            {
                record = new MuxDevice(devAddr);
                devices.Add(id, record);
            }
            return record;
        }
        /// <summary>
        /// Looks up the record of the virtual address derived from devAddr.
        /// </summary>
        private MuxDevice getVirtualMuxDevice(DeviceAddress devAddr)
        {
            return getMuxDevice(DeviceAddress.buildVirtualAddress(devAddr));
        }
        /// <summary>
        /// Returns the previous frame for this device and frame id. If none was seen, it returns a
        /// new CanMsg(255) with the current frame's LEN, so callers can compare the same byte
        /// range.
        /// </summary>
        private CanMsg getLastCanMsg(MuxDevice muxDevice, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg)
        {
            CanMsg lastCanMsg;
            if (muxDevice.wasReceived(muxId))
            {
                lastCanMsg = muxDevice.getReceivedMsg(muxId);
            }
            else
            {
                lastCanMsg = new CanMsg(255);
                lastCanMsg.LEN = canMsg.LEN;
            }
            return lastCanMsg;
        }

        /// <summary>
        /// Compares a threshold frame with the previous one and logs changes, then always stores
        /// the frame as the new baseline. The first frame per device and frame id only seeds the
        /// baseline and logs nothing.
        /// </summary>
        private void checkThresholds(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg)
        {
            MuxDevice muxDevice = getMuxDevice(devAddr);
            if (muxDevice.wasReceived(muxId))
            {
                CanMsg lastCanMsg = getLastCanMsg(muxDevice, muxId, canMsg);
                // LEN 6 carries two 16-bit registers at bytes 2-3 and 4-5. Each changed register
                // yields one parameter record: register number, new two bytes, old two bytes.
                if(canMsg.LEN==6)
                {
                    for (int regNr = 0; regNr <= 1; regNr++)
                    {
                        short val = CommunicationUtil.buildShortRegisterValue(canMsg.DATA[2*regNr + 2], canMsg.DATA[2*regNr + 3]);
                        short lastVal = CommunicationUtil.buildShortRegisterValue(lastCanMsg.DATA[2 * regNr + 2], lastCanMsg.DATA[2 * regNr + 3]);
                        if (val != lastVal)
                        {
                            buildHistorySystemEntry(devAddr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameter, canMsg.dateTime,
                                                (byte)regNr, CommunicationUtil.getCanByte(canMsg, 2*regNr + 2), CommunicationUtil.getCanByte(canMsg, 2*regNr + 3), CommunicationUtil.getCanByte(lastCanMsg, 2*regNr + 2), CommunicationUtil.getCanByte(lastCanMsg, 2*regNr + 3));
                        }
                    }

                }
                else
                {
                    // Otherwise bytes 2..7 are compared one by one. Example: byte 4 going from
                    // 0x10 to 0x12 logs byte number 4, new 0x12 and old 0x10.
                    for (int byteNr = 2; byteNr <= 7; byteNr++)
                    {
                        if (CommunicationUtil.getCanByte(canMsg, byteNr) != CommunicationUtil.getCanByte(lastCanMsg, byteNr))
                        {
                            buildHistorySystemEntry(devAddr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameter, canMsg.dateTime,
                                                (byte)byteNr, CommunicationUtil.getCanByte(canMsg, byteNr), CommunicationUtil.getCanByte(lastCanMsg, byteNr));
                        }
                    }
                }
            }
            muxDevice.receivedMuxId(muxId, canMsg);
        }
        /// <summary>
        /// Walks bytes start..end-1 and reports every bit that differs from lastEvents. A set bit
        /// is an appearance, a cleared bit a disappearance. Byte positions are passed relative to
        /// start. Example: start 2, events[3]=0x05, lastEvents[3]=0x01 reports bit 2 of relative
        /// byte 1 as appeared.
        /// </summary>
        public void checkEventBytes(byte[] events, byte[] lastEvents,  int start, int end, CommunicationHandler.MuxPdoFrame muxId,
                                             DeviceAddress devAddr, DateTime dateTime, byte slaveAdapterId)
        {
            for (int byteNr = start; byteNr < end; byteNr++)
            {
                if (events[byteNr] != lastEvents[byteNr])
                {
                    for (int bitNr = 0; bitNr < 8; bitNr++)
                    {
                        byte bitMask = (byte)(1 << bitNr);
                        if ((events[byteNr] & bitMask) != (lastEvents[byteNr] & bitMask))
                        {
                            HistoryEntry.EASHistoryEntryCodes historyEntryCode;
                            // value has changed since lastWrite
                            if ((events[byteNr] & bitMask) > 0)
                            {
                                // event appeared
                                historyEntryCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared;
                            }
                            else
                            {
                                // event disappeared
                                historyEntryCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventDisappeared;
                            }

                            // Frames handled as locally managed carry the slave adapter id; the
                            // others pass the masked bit value, which eventChanged uses for the
                            // mode record.
                            if (CommunicationHandler.isLocalManagedEventMuxId(muxId))
                            {
                                localManagedEventChanged(devAddr, dateTime, historyEntryCode, muxId, byteNr - start, bitNr, slaveAdapterId);
                            }
                            else
                            {
                                eventChanged(devAddr, dateTime, historyEntryCode, muxId, byteNr - start, bitNr, (byte)(events[byteNr] & bitMask));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Byte 2 of a HistoryData frame carries the record code and bytes 3..7 its parameters.
        /// </summary>
        public void checkHistoryData(DeviceAddress devAddr, CanMsg canMsg)
        {
            HistoryEntry.EASHistoryEntryCodes historyEntryCode = (HistoryEntry.EASHistoryEntryCodes)CommunicationUtil.getCanByte(canMsg, 2);
            byte slaveAdapterId = MuxDevice.getSlaveAdapterId(devAddr, canMsg);
            // The ...M variants of the four event codes are folded onto the plain codes before
            // dispatch.
            switch(historyEntryCode)
            {
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppearedM:        historyEntryCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventDisappearedM:     historyEntryCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventDisappeared; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAcknowledgedM:    historyEntryCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAcknowledged; break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventSuppressedM:      historyEntryCode = HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventSuppressed; break;
            }
            switch (historyEntryCode)
            {
                // Device-reported parameter changes are rebuilt as a synthetic threshold frame and
                // passed through checkThresholds. They therefore produce the same parameter
                // records, but only after a first baseline exists for that frame id.
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameter:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM0:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM1:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM2:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameterM3:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParaTemp:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryParaTempM0:
                    CanMsg canMsgThr = new CanMsg(255);
                    if (historyEntryCode == HistoryEntry.EASHistoryEntryCodes.HistoryEntryParaTemp || historyEntryCode == HistoryEntry.EASHistoryEntryCodes.HistoryEntryParaTempM0)
                    {
                        // Temperature parameters: input bytes 4..7 become DATA[2..5], giving the
                        // two-register LEN 6 layout compared under RssThresholdData2.
                        for (int i = 2; i < 6; i++)
                        {
                            canMsgThr.DATA[i] = CommunicationUtil.getCanByte(canMsg, i + 2);
                        }
                        canMsgThr.LEN = 6;
                        checkThresholds(devAddr, CommunicationHandler.MuxPdoFrame.RssThresholdData2, canMsgThr);
                    }
                    else
                    {
                        // Other parameters: input bytes 5,6 go to DATA[2..3], bytes 3,4 to
                        // DATA[4..5] and byte 7 to DATA[6], compared under RssThresholdData.
                        canMsgThr.DATA[2] = CommunicationUtil.getCanByte(canMsg, 5);
                        canMsgThr.DATA[3] = CommunicationUtil.getCanByte(canMsg, 6);
                        canMsgThr.DATA[4] = CommunicationUtil.getCanByte(canMsg, 3);
                        canMsgThr.DATA[5] = CommunicationUtil.getCanByte(canMsg, 4);
                        canMsgThr.DATA[6] = CommunicationUtil.getCanByte(canMsg, 7);
                        canMsgThr.DATA[7] = 0;
                        // DATA[7] is 0 for the plain parameter code; for the other parameter codes
                        // it is the code's numeric value minus 80.
                        if(historyEntryCode!=HistoryEntry.EASHistoryEntryCodes.HistoryEntryParameter)
                            canMsgThr.DATA[7] = (byte)((int)historyEntryCode - 80);
                        canMsgThr.LEN = 8;
                        checkThresholds(devAddr, CommunicationHandler.MuxPdoFrame.RssThresholdData, canMsgThr);
                    } 
                    break;
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAppeared:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventSuppressed:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventAcknowledged:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryEventDisappeared:
                    // Byte 3 is the event number. Byte 4 is read as a device number only for
                    // locally managed remote events, otherwise 0 is used.
                    CommunicationHandler.eZENSANIAEvents eventNr = (CommunicationHandler.eZENSANIAEvents)CommunicationUtil.getCanByte(canMsg, 3);
                    byte devNr = 0;
                    if (CommunicationHandler.isLocalManagedRemoteEvent(eventNr))
                        devNr = CommunicationUtil.getCanByte(canMsg, 4);
                    // fromAwgHistory is true, so these records are kept even when the device
                    // reports its own history events.
                    buildHistoryEventEntry(devAddr, historyEntryCode, canMsg.dateTime, (byte)eventNr, false, slaveAdapterId, devNr, true);
                    break;
                // Mode and bootup codes reported by the device are dropped here. This server
                // creates its own mode and bootup records elsewhere.
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryMode:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootup:
                case HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootupServer:
                    break;
                default:
                    // Any other code is logged as a system record with bytes 3..7 as its five
                    // parameters.
                    buildHistorySystemEntry(devAddr, historyEntryCode, canMsg.dateTime,
                                            CommunicationUtil.getCanByte(canMsg, 3), CommunicationUtil.getCanByte(canMsg, 4),
                                            CommunicationUtil.getCanByte(canMsg, 5), CommunicationUtil.getCanByte(canMsg, 6),
                                            CommunicationUtil.getCanByte(canMsg, 7));
                    break;
            }
        }
        /// <summary>
        /// True when the virtual device record reports version 2.1 or higher. virtualVersion stores
        /// the version on the record of the address it is given; in decodeMessage that is a virtual
        /// device's own address.
        /// </summary>
        public bool sendsHistoryEvents(DeviceAddress devAddr)
        {
            MuxDevice muxDevice = getVirtualMuxDevice(devAddr);
            return muxDevice.isVersionGreaterEqual(2, 1);
        }
        public void virtualVersion(DeviceAddress devAddr, CanMsg canMsg)
        {
            MuxDevice muxDevice = getMuxDevice(devAddr);
            muxDevice.setVersion(canMsg);
        }

        /// <summary>
        /// Intentionally does nothing here.
        /// </summary>
        public void sendCanMsg(CanMsg canMsg)
        { }

        /// <summary>
        /// Runs the bitwise comparison over DATA[2..LEN-1] against the previous frame, or against
        /// the fallback from getLastCanMsg, then stores this frame as the new baseline.
        /// </summary>
        void checkEvents(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg)
        {
            MuxDevice muxDevice = getMuxDevice(devAddr);

            // get last CanMsg
            CanMsg lastCanMsg = getLastCanMsg(muxDevice, muxId, canMsg);

            checkEventBytes(canMsg.DATA, lastCanMsg.DATA,
                                     2, canMsg.LEN, 
                                    muxId, devAddr, canMsg.dateTime,
                                    MuxDevice.getSlaveAdapterId(devAddr, canMsg));
            muxDevice.receivedMuxId(muxId, canMsg);
        }
        private int incEntry(int entryNr)
        {
            // Example: incEntry(4999) is 0.
            return (entryNr + 1) % MAX_HISTORY_ENTRIES;
        }
        private int decEntry(int entryNr)
        {
            // Adding MAX_HISTORY_ENTRIES keeps the operand non-negative, so decEntry(0) is 4999
            // instead of -1.
            return (entryNr + MAX_HISTORY_ENTRIES - 1) % MAX_HISTORY_ENTRIES;
        }

        /// <summary>
        /// Replays the held records, oldest first, as CanMsgs to one connection. It stops at the
        /// first write that does not return ComOk. The ring is copied without taking historyLock.
        /// </summary>
        public void sendCachedMessages(CommunicationInterface ci)
        {
            Dictionary<int, HistoryEntry> local = new Dictionary<int, HistoryEntry>(historyEntries);
            
            int entryNr = 0;
            // When the ring is not full, the records sit in slots 0..Count-1, so replay starts at
            // 0.
            if (local.Count == MAX_HISTORY_ENTRIES)
            {
                // buffer is full
                // actHistoryEntry is oldest History Entry
                entryNr = actHistoryEntry; 
            }

            for (int i = 0; i < local.Count; i++)
            {
                CanMsg historyCanMsg = local[entryNr].toCanMsg();
                ComErrCodes rc = ci.Write(historyCanMsg);
                if (rc != ComErrCodes.ComOk)
                    break;
                entryNr = incEntry(entryNr);
            }
        }

        /// <summary>
        /// Maps a changed state bit to an event number. Frames from the virtual device id are
        /// ignored. Records flagged suppressed here are discarded by buildHistoryEventEntry, so
        /// only StateOutput0 and the first two bytes of StateOutput1 are stored as events.
        /// </summary>
        private void eventChanged(DeviceAddress devAddr, DateTime dateTime, 
                                        HistoryEntry.EASHistoryEntryCodes entryCode, 
                                        CommunicationHandler.MuxPdoFrame muxId, int byteNr, int bitNr, byte val)
        {
            if (devAddr.devId == CommunicationHandler.MuxDevId.VirtualDevId)
                return;
            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.StateOutput0:
                    // Event number is bitNr + 8 * byteNr, so relative byte 2, bit 5 gives event
                    // 21.
                    buildHistoryEventEntry(devAddr, entryCode, dateTime, bitNr + 8 * byteNr, false, 0, 0, false);
                    break;
                case CommunicationHandler.MuxPdoFrame.Location0:
                    buildHistoryEventEntry(devAddr, entryCode, dateTime, bitNr + 8 * byteNr, true, 0, 0, false);
                    break;
                case CommunicationHandler.MuxPdoFrame.StateOutput1:
                    if (byteNr < 2)
                    {
                        // Bytes 0 and 1 of StateOutput1 continue after StateOutput0 as events
                        // 48..63, e.g. byte 1, bit 0 gives 56.
                        buildHistoryEventEntry(devAddr, entryCode, dateTime, bitNr + 8 * (byteNr + 6), false, 0, 0, false);
                    }
                    else
                    {
                        buildHistoryEventEntry(devAddr, entryCode, dateTime, bitNr + 8 * (byteNr - 2), true, 0, 0, false); 
                    }
                    break;
                case CommunicationHandler.MuxPdoFrame.StateOutput2:
                    if (byteNr < 4)
                    {
                        buildHistoryEventEntry(devAddr, entryCode, dateTime, bitNr + 8 * (byteNr + 4), true, 0, 0, false);
                    }
                    else if (byteNr == 4 && bitNr == 4)
                    {
                        buildHistorySystemEntry(devAddr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryMode, dateTime, val);
                    }
                    break;
            }
        }
        /// <summary>
        /// Turns a changed bit of a locally managed malfunction frame into an event record. The
        /// event number depends on the frame family and the bit position gives the slave number.
        /// </summary>
        private void localManagedEventChanged(DeviceAddress devAddr, DateTime dateTime,
                                              HistoryEntry.EASHistoryEntryCodes entryCode,
                                              CommunicationHandler.MuxPdoFrame muxId, int byteNr, int bitNr, byte slaveAdapterId)
        {
            bool suppressed = CommunicationHandler.isSuppressedLocalManagedEvent(muxId);

            int eventBit=0;
            // Families without a case leave eventBit at 0.
            switch (CommunicationHandler.getBaseLocalManagedMuxId(muxId))
            {
                case CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0:
                    eventBit = 13;
                break;
                case CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction0:
                    eventBit = 19;
                break;
                case CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0:
                    eventBit = 20;
                break;
                case CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction0:
                    eventBit = 21;
                break;
                case CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0:
                    eventBit = 23;
                break;
            }
            // The three frames of a family add 0, 8 or 16 via ((int)muxId - 23) % 3. Example:
            // byteNr 1, bitNr 3 and a remainder of 2 give 3 + 8 + 16 = 27.
            byte slaveMac = (byte)(bitNr +8*byteNr + 8*(((int)muxId - 23) % 3));
            buildHistoryEventEntry(devAddr, entryCode, dateTime, eventBit, suppressed, slaveAdapterId, slaveMac, false); 
        }

        /// <summary>
        /// The five overloads differ only in how many parameter bytes they pass to HistoryEntry (5,
        /// 3, 2, 1 or 0). Each appends one record through addHistoryEntry.
        /// </summary>
        private void buildHistorySystemEntry(DeviceAddress devAddr,
                                             HistoryEntry.EASHistoryEntryCodes entryCode,
                                             DateTime dateTime, byte para1, byte para2, byte para3,
                                             byte para4, byte para5)
        {
            HistoryEntry historyEntry = new HistoryEntry(devAddr, entryCode, dateTime, para1, para2, para3, para4, para5);
            addHistoryEntry(historyEntry);
        }
        private void buildHistorySystemEntry(DeviceAddress devAddr,
                                            HistoryEntry.EASHistoryEntryCodes entryCode,
                                            DateTime dateTime,
                                            byte para1, byte para2, byte para3)
        {
            HistoryEntry historyEntry = new HistoryEntry(devAddr, entryCode, dateTime, para1, para2, para3);
            addHistoryEntry(historyEntry);
        }
        private void buildHistorySystemEntry(DeviceAddress devAddr,
                                            HistoryEntry.EASHistoryEntryCodes entryCode,
                                            DateTime dateTime,
                                            byte para1, byte para2)
        {
            HistoryEntry historyEntry = new HistoryEntry(devAddr, entryCode, dateTime, para1, para2);
            addHistoryEntry(historyEntry);
        }
        private void buildHistorySystemEntry(DeviceAddress devAddr,
                                            HistoryEntry.EASHistoryEntryCodes entryCode,
                                            DateTime dateTime,
                                            byte para1)
        {
            HistoryEntry historyEntry = new HistoryEntry(devAddr, entryCode, dateTime, para1);
            addHistoryEntry(historyEntry);
        }
        private void buildHistorySystemEntry(DeviceAddress devAddr,
                                            HistoryEntry.EASHistoryEntryCodes entryCode,
                                            DateTime dateTime)
        {
            HistoryEntry historyEntry = new HistoryEntry(devAddr, entryCode, dateTime);
            addHistoryEntry(historyEntry);
        }
        /// <summary>
        /// Creates an event record unless it is flagged suppressed. Records from device HistoryData
        /// frames are always kept. Records derived from state bits are kept only while the device's
        /// virtual record is below version 2.1, so for newer devices only the HistoryData path
        /// records events.
        /// </summary>
        private void buildHistoryEventEntry(DeviceAddress devAddr, HistoryEntry.EASHistoryEntryCodes entryCode, DateTime dateTime,
                                                   int eventBit, bool suppressed, byte slaveAdapterId, byte slaveMac, bool fromAwgHistory)
        {
            // do not store appearances of suppressed events
            if (suppressed)
                return;
            if (fromAwgHistory || !sendsHistoryEvents(devAddr))
            {
                HistoryEntry historyEntry = new HistoryEntry(devAddr, entryCode, dateTime, eventBit, suppressed, slaveAdapterId, slaveMac, 0,0,0,0,0);
                addHistoryEntry(historyEntry);
            }
        }

        
        /// <summary>
        /// Entry point for every decoded frame. Frames with an error code are ignored. It returns
        /// true in every path.
        /// </summary>
        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            if (rc != ComErrCodes.ComOk)
                return true;

            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.StateOutput0:
                case CommunicationHandler.MuxPdoFrame.StateOutput1:
                case CommunicationHandler.MuxPdoFrame.StateOutput2:
                    checkEvents(devAddr, muxId, canMsg);
                    break;
                case CommunicationHandler.MuxPdoFrame.HistoryData:
                    checkHistoryData(devAddr, canMsg);
                    break;
                case CommunicationHandler.MuxPdoFrame.Location0:
                case CommunicationHandler.MuxPdoFrame.Location2:
                // Location0 and Location2 share the default path, so they only act through the
                // device-id dispatch below.
                default:
                    switch (devAddr.devId)
                    {
                        case CommunicationHandler.MuxDevId.VirtualDevId:
                            switch (muxId)
                            {
                                case CommunicationHandler.MuxPdoFrame.RssProcessData:
                                    buildHistorySystemEntry(devAddr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootup, canMsg.dateTime);
                                    // Logs a bootup record for the virtual device and then
                                    // notifies its record.
                                    getMuxDevice(devAddr).virtualBootUp();// virtual MasterDevice bootup detected
                                    break;
                                case CommunicationHandler.MuxPdoFrame.VirtualMasterRequest:
                                    // suppressAWGRegister and dpSrcMacId come from the setters
                                    // below. A bootup record is written only when
                                    // virtualMasterRequest returns true.
                                    if (getMuxDevice(devAddr).virtualMasterRequest(this.suppressAWGRegister, this.dpSrcMacId, canMsg))     // virtual MasterDevice bootup requested
                                        buildHistorySystemEntry(devAddr, HistoryEntry.EASHistoryEntryCodes.HistoryEntryBootup, canMsg.dateTime);
                                    break;
                                case CommunicationHandler.MuxPdoFrame.RssThresholdData:
                                    virtualVersion(devAddr, canMsg);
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
                                    // These malfunction frames take the locally managed path in
                                    // checkEventBytes whenever isLocalManagedEventMuxId accepts
                                    // them.
                                    checkEvents(devAddr, muxId, canMsg);
                                    break;
                            }
                            break;
                        case CommunicationHandler.MuxDevId.RssDevId:
                            switch (muxId)
                            {
                                case CommunicationHandler.MuxPdoFrame.RssThresholdData:
                                case CommunicationHandler.MuxPdoFrame.RssThresholdData2:
                                    // Devices that report their own history only refresh the
                                    // cached frame, so the baseline stays current for the
                                    // synthetic frames built in checkHistoryData.
                                    if (!sendsHistoryEvents(devAddr))
                                    {
                                        checkThresholds(devAddr, muxId, canMsg);
                                    }
                                    else
                                    {
                                        getMuxDevice(devAddr).receivedMuxId(muxId, canMsg);
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// These decoder callbacks are intentionally left empty.
        /// </summary>
        public void decodeHistoryMsg(CanMsg canMsg){}
        public void decodeCurveMsg(CanMsg canMsg){}
        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci){}
        public void decodeClassMsg(CanMsg canMsg){}

        /// <summary>
        /// Under the lock, forgets all devices and records, deletes history.hst and reloads.
        /// Reloading recreates an empty file whose first record, in slot 0, is a new server bootup
        /// record, which is also sent out.
        /// </summary>
        public void deleteStoredData()
        {
            lock (historyLock)
            {
                devices.Clear();
                historyEntries.Clear();
                // Must be 0 before the reload, because loading places records starting at
                // actHistoryEntry.
                actHistoryEntry = 0;

                File.Delete(historyFileName);
                loadHistoryFile(historyFileName);
            }
        }

        /// <summary>
        /// Read on each VirtualMasterRequest frame and passed to virtualMasterRequest.
        /// </summary>
        public void setSuppressAWGRegister(bool suppressAWGRegister)
        {
            this.suppressAWGRegister = suppressAWGRegister;
        }

        /// <summary>
        /// Passed unchanged to virtualMasterRequest together with the flag above.
        /// </summary>
        public void setDpSrcMacId(uint dpSrcMacId)
        {
            this.dpSrcMacId = dpSrcMacId;
        }
    }
}
