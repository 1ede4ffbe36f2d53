/*
 * Passes changes from the communication side to the window thread. Set methods store or append
 * under one shared lock; get methods return what is pending and reset it, so each change is
 * delivered once. Single-value slots keep only the latest value, while list slots grow until
 * taken. A removal that arrives before its pending addition was taken cancels that addition, and
 * the removal is still queued.
 */
using System.Collections.Generic;
using ElteBex;
using static ElteBex.CanClassMsg;

namespace AWGViewer
{
    public delegate void ChangePanelValuesDelegate(PanelValues pv);

    /// <summary>A changed device and the frame that changed it.</summary>
    public class MuxEvent
    {
        public MuxPdoData changedMuxData;
        public CommunicationHandler.MuxPdoFrame muxId;

        public MuxEvent(MuxPdoData changedMuxData, CommunicationHandler.MuxPdoFrame muxId)
        {
            this.changedMuxData = changedMuxData;
            this.muxId = muxId;
        }
    }

    /// <summary>
    /// Mailbox between the communication thread and the window: MuxCommunication puts the
    /// changes, Form1.ChangePanelValues takes them (each getter hands over and clears).
    /// </summary>
    public class PanelValues
    {
        private object panelLock = new object();
        private SortedDictionary<string, MuxPdoData> devices;
        private List<EventListData> addList = new List<EventListData>();
        private List<EventListData> removeList = new List<EventListData>();
        private List<EventListData> historyAddList = new List<EventListData>();
        private List<EventListData> historyRemoveList = new List<EventListData>();
        /// <summary>
        /// Null means nothing new, and getInitialized resets it to null after reading. A call to
        /// setInitialized(null) therefore looks the same to the window as no report at all.
        /// </summary>
        private bool? initialized;
        private string terminationText;
        private List<MuxEvent> muxEvents = new List<MuxEvent>();
        /// <summary>
        /// One-shot flag: setClearDisplay raises it and the first getClearDisplay lowers it again.
        /// </summary>
        private bool clearDisplay;
        private InitValuesCmd initValuesCmd;
        private SlaveValuesCmd slaveValuesCmd;

        /// <summary>
        /// Replaces rather than merges, so a second call before getDevices drops the earlier
        /// dictionary. The same dictionary object reaches the getter, not a copy.
        /// </summary>
        public void setDevices(SortedDictionary<string, MuxPdoData> devices) { lock (panelLock) this.devices = devices; }
        public void setAddList(List<EventListData> list) { lock (panelLock) addList.AddRange(list); }
        public void setHistoryAddList(List<EventListData> list) { lock (panelLock) historyAddList.AddRange(list); }
        public void setInitialized(bool? initialized) { lock (panelLock) this.initialized = initialized; }
        public void setTerminationText(string terminationText) { lock (panelLock) this.terminationText = terminationText; }
        public void setMuxEvent(MuxPdoData changedMuxData, CommunicationHandler.MuxPdoFrame muxId) { lock (panelLock) muxEvents.Add(new MuxEvent(changedMuxData, muxId)); }
        public void setClearDisplay() { lock (panelLock) clearDisplay = true; }
        public void setInitValuesCmd(InitValuesCmd initValuesCmd) { lock (panelLock) this.initValuesCmd = initValuesCmd; }
        public void setSlaveValuesCmd(SlaveValuesCmd slaveValuesCmd) { lock (panelLock) this.slaveValuesCmd = slaveValuesCmd; }

        /// <summary>What is removed before the window took its addition is not added.</summary>
        public void setRemoveList(List<EventListData> list) { lock (panelLock) removePending(addList, removeList, list); }
        public void setHistoryRemoveList(List<EventListData> list) { lock (panelLock) removePending(historyAddList, historyRemoveList, list); }

        /// <summary>
        /// Additions still pending are matched to the new removals by getIdentifier(). Example:
        /// adds holds A and B and list holds B and C. Afterwards adds holds only A, and removes
        /// gains B and C, so the window still gets a removal for B although it never saw B added.
        /// </summary>
        private static void removePending(List<EventListData> adds, List<EventListData> removes, List<EventListData> list)
        {
            foreach (EventListData ev in list)
                adds.RemoveAll(a => a.getIdentifier() == ev.getIdentifier());
            removes.AddRange(list);
        }

        /// <summary>
        /// A second call returns null until setDevices runs again.
        /// </summary>
        public SortedDictionary<string, MuxPdoData> getDevices() { lock (panelLock) { var d = devices; devices = null; return d; } }
        public List<EventListData> getAddList() { return take(ref addList); }
        public List<EventListData> getRemoveList() { return take(ref removeList); }
        public List<EventListData> getHistoryAddList() { return take(ref historyAddList); }
        public List<EventListData> getHistoryRemoveList() { return take(ref historyRemoveList); }
        public List<MuxEvent> getMuxEvents() { return take(ref muxEvents); }
        public bool? getInitialized() { lock (panelLock) { bool? i = initialized; initialized = null; return i; } }
        public string getTerminationText() { lock (panelLock) { string t = terminationText; terminationText = null; return t; } }
        public bool getClearDisplay() { lock (panelLock) { bool c = clearDisplay; clearDisplay = false; return c; } }
        public InitValuesCmd getInitValuesCmd() { lock (panelLock) { var c = initValuesCmd; initValuesCmd = null; return c; } }
        public SlaveValuesCmd getSlaveValuesCmd() { lock (panelLock) { var c = slaveValuesCmd; slaveValuesCmd = null; return c; } }

        /// <summary>
        /// Swaps in a fresh list under the same lock as the setters, so the caller owns the
        /// returned list and later additions go to the new one. An empty queue gives null, not an
        /// empty list.
        /// </summary>
        private List<T> take<T>(ref List<T> list)
        {
            lock (panelLock)
            {
                if (list.Count == 0)
                    return null;
                List<T> taken = list;
                list = new List<T>();
                return taken;
            }
        }
    }
}
