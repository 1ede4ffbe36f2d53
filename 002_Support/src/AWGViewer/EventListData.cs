/*
 * Holds one line for the event and history tables and builds its DataRow. A line is one of three
 * kinds, set by the constructor and the fields it fills: a device event with an event bit and no
 * history entry, a history entry, or a text from the viewer with an unknown device address. The
 * kind decides the identifier, location, text and which actions apply. Icons are small solid
 * squares per event type, built once as in-memory icon data and shared by all lines under a lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using ElteBex;
using static ElteBex.CanClassMsg;

namespace AWGViewer
{
    /// <summary>
    /// One line of the event table (Meldungen) or the history table (Historie): an event bit of
    /// a device, a history entry or a message of the viewer itself.
    /// </summary>
    public class EventListData
    {
        /// <summary>
        /// Shared by all instances; getIcon locks it while reading and adding.
        /// </summary>
        private static Dictionary<MuxDevice.EventType, Icon> icons = new Dictionary<MuxDevice.EventType, Icon>();

        /// <summary>
        /// Stays -1 for text lines, which the text constructor leaves unset.
        /// </summary>
        private int eventBit = -1;
        private bool suppressed;
        private DateTime dateTime;
        private MuxPdoData muxPdoData;
        private MuxPdoData slavePdoData;
        private HistoryEntry historyEntry;
        private string text;
        private MuxDevice.EventType eventType;
        /// <summary>
        /// Reused by getDataRow while it belongs to the same table.
        /// </summary>
        private DataRow row;

        public EventListData(int eventBit, bool suppressed, DateTime dateTime, MuxPdoData muxPdoData,
                             MuxPdoData slavePdoData, HistoryEntry historyEntry)
        {
            this.eventBit = eventBit;
            this.suppressed = suppressed;
            this.dateTime = dateTime;
            this.muxPdoData = muxPdoData;
            this.slavePdoData = slavePdoData;
            this.historyEntry = historyEntry;
            // A history entry sets the event type; otherwise the event bit does.
            eventType = historyEntry != null ? MuxDevice.buildHistoryEventType(historyEntry) : MuxDevice.buildEventType(eventBit);
        }

        public EventListData(string text, MuxDevice.EventType eventType)
        {
            this.text = text;
            this.eventType = eventType;
            dateTime = DateTime.Now;
            // Text lines get an unknown device address so LogicalAddress and getMuxPdoData still
            // have an object to work on.
            muxPdoData = new MuxPdoData(DeviceAddress.buildUnknownDeviceAddress());
        }

        public int EventBit
        {
            get { return eventBit; }
        }

        public string LogicalAddress
        {
            get { return muxPdoData.getLogicalAddress(); }
        }

        /// <summary>
        /// A text line's id is its text, so equal texts share one id. A device event gives
        /// "logical/5/False", plus the slave's address when one is set. History entries add their
        /// code and ticks, so the same entry at another time gets its own id.
        /// </summary>
        public string getIdentifier()
        {
            if (text != null)
                return text;
            string id = LogicalAddress + "/" + eventBit + "/" + suppressed;
            if (slavePdoData != null)
                id += "/" + slavePdoData.getLogicalAddress();
            if (historyEntry != null)
                id += "/" + historyEntry.getCodeInt() + "/" + dateTime.Ticks;
            return id;
        }

        public string getLocation()
        {
            if (text != null)
                return "";
            string location = muxPdoData.getLocation();
            if (slavePdoData != null)
                location += " -> " + slavePdoData.getLocation();
            return location;
        }

        public string getEventText()
        {
            if (text != null)
                return text;
            DeviceAddress devAddr = muxPdoData.getDeviceAddress();
            if (historyEntry == null)
                return MuxDevice.buildEventTextLine(suppressed, eventType, eventBit, devAddr);
            string historyText = MuxDevice.getHistoryText(historyEntry);
            // For history entries whose type is not the plain history event, the event line is
            // appended, using the entry's own suppressed flag.
            if (eventType != MuxDevice.EventType.HistoryEvent)
                historyText += MuxDevice.buildEventTextLine(historyEntry.getSuppressed(), eventType, eventBit, devAddr);
            return historyText;
        }

        /// <summary>The table row of this line; built anew after invalidateRow.</summary>
        public DataRow getDataRow(DataTable dataTable, List<AdapterProperties> adapterProps)
        {
            // A different table or a prior invalidateRow leads to a new row; otherwise the cached
            // one is returned unchanged.
            if (row != null && row.Table == dataTable)
                return row;
            row = dataTable.NewRow();
            string location = getLocation();
            // The adapter name is prefixed only when more than one adapter is known and the line
            // belongs to a device. If no adapter has a matching id, the location stays as it is.
            if (text == null && adapterProps.Count > 1)
            {
                AdapterProperties adapter = adapterProps.Find(a => a.AdapterId == muxPdoData.getDeviceAddress().adapterId);
                if (adapter != null)
                    location = adapter.Name + ": " + location;
            }
            row[(int)EventTable.DataIndexes.icon] = getIcon(eventType);
            row[(int)EventTable.DataIndexes.text] = getEventText();
            row[(int)EventTable.DataIndexes.location] = location;
            row[(int)EventTable.DataIndexes.dateTime] = dateTime;
            row[(int)EventTable.DataIndexes.bit] = eventBit;
            row[(int)EventTable.DataIndexes.typeIdx] = (int)eventType;
            row[(int)EventTable.DataIndexes.logicalAddress] = LogicalAddress;
            row[(int)EventTable.DataIndexes.mux] = muxPdoData;
            // The row holds this object, so code working on the table can reach the line behind a
            // row.
            row[(int)EventTable.DataIndexes.data] = this;
            return row;
        }

        public void invalidateRow()
        {
            row = null;
        }

        public bool getSuppressed()
        {
            return suppressed;
        }

        public MuxDevice.EventType getEventType()
        {
            return eventType;
        }

        public DateTime getDateTime()
        {
            return dateTime;
        }

        public MuxPdoData getMuxPdoData()
        {
            return muxPdoData;
        }

        public MuxPdoData getSlavePdoData()
        {
            return slavePdoData;
        }

        /// <summary>Events of a device can be acknowledged and suppressed here, unless the device runs in VdS mode.</summary>
        public bool hasAcknowledgeAndSuppress(bool vdsModeActive)
        {
            // Only device events qualify; text lines and history entries never do.
            return text == null && historyEntry == null && !vdsModeActive;
        }

        public bool hasToDevice()
        {
            return text == null;
        }

        public static Color getColor(MuxDevice.EventType eventType)
        {
            switch (eventType)
            {
                case MuxDevice.EventType.Alarm: return Color.Red;
                case MuxDevice.EventType.ComMalfunction: return Color.OrangeRed;
                case MuxDevice.EventType.Malfunction: return Color.Orange;
                case MuxDevice.EventType.CritWarning: return Color.Red;
                case MuxDevice.EventType.Warning: return Color.DarkOrange;
                default: return Color.Black;
            }
        }

        /// <summary>A plain square of the event type's color.</summary>
        private static Icon getIcon(MuxDevice.EventType eventType)
        {
            lock (icons)
            {
                Icon icon;
                if (!icons.TryGetValue(eventType, out icon))
                {
                    // Plain and history events share one colour; other types take getColor, which
                    // gives black for anything unlisted.
                    Color color = eventType == MuxDevice.EventType.HistoryEvent || eventType == MuxDevice.EventType.Event
                                  ? Color.SteelBlue : getColor(eventType);
                    const int size = 16;
                    MemoryStream ico = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(ico);
                    // Builds a one-image 32-bit icon in memory: icon header and one directory
                    // entry, then the bitmap header, pixels and mask.
                    w.Write((short)0); w.Write((short)1); w.Write((short)1);
                    w.Write((byte)size); w.Write((byte)size); w.Write((short)0); w.Write((short)1); w.Write((short)32);
                    // Image data size: 40 header bytes + 16*16*4 pixel bytes + 16*4 mask bytes =
                    // 1128.
                    w.Write(40 + size * size * 4 + size * 4); w.Write(22);
                    // The height is written doubled because the icon bitmap counts colour and mask
                    // rows together.
                    w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
                    w.Write(0); w.Write(size * size * 4 + size * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                    for (int i = 0; i < size * size; i++)
                        w.Write(color.ToArgb() | unchecked((int)0xFF000000));
                    // The mask, 16 rows of 4 bytes, is all zero.
                    w.Write(new byte[size * 4]);
                    // Rewound so Icon reads from the start of the data.
                    ico.Position = 0;
                    icon = new Icon(ico);
                    icons.Add(eventType, icon);
                }
                return icon;
            }
        }
    }
}
