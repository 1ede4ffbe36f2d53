/*
 * Passes what the server sends from the communication thread to the window thread. Setters store a
 * value or append to a list under one shared lock. Getters return what is pending and reset it, so
 * each item reaches the window once. Options and license keep only their latest value, and the
 * console command keeps the latest one other than CmdNothing.
 */
using System.Collections.Generic;
using static ElteBex.MuxServerCmd;
using static ElteBex.CanClassMsg;

namespace QuabeNex
{
    public delegate void ChangePanelValuesDelegate(PanelValues pv);

    /// <summary>
    /// Mailbox between the GUI link thread and the window: the link thread puts what the
    /// server sent, the window's getters hand it over and clear it.
    /// </summary>
    public class PanelValues
    {
        private object panelLock = new object();
        private Options options;
        private License license;
        private List<StringCmd> stringCmds = new List<StringCmd>();
        private List<ConnectionState> connectionStates = new List<ConnectionState>();
        private List<ScanResult> scanResults = new List<ScanResult>();
        private List<string> msgStrs = new List<string>();
        private List<ConnectionState> clientConnectionStates = new List<ConnectionState>();
        /// <summary>
        /// CmdNothing means no command is pending.
        /// </summary>
        private Form1.ConsoleCmd consoleCmd = Form1.ConsoleCmd.CmdNothing;

        public void setOptions(Options options) { lock (panelLock) this.options = options; }
        public void setLicense(License license) { lock (panelLock) this.license = license; }
        public void addStringCmd(StringCmd strCmd) { lock (panelLock) stringCmds.Add(strCmd); }
        public void addConnectionState(ConnectionState conState) { lock (panelLock) connectionStates.Add(conState); }
        public void addScanResult(ScanResult scanResult) { lock (panelLock) scanResults.Add(scanResult); }
        public void addMsgStr(string msgStr) { lock (panelLock) msgStrs.Add(msgStr); }
        public void addClientConnectionState(ConnectionState conState) { lock (panelLock) clientConnectionStates.Add(conState); }

        /// <summary>A pending command is kept until the window took it.</summary>
        public void setConsoleCmd(Form1.ConsoleCmd consoleCmd)
        {
            lock (panelLock)
            {
                // CmdNothing never clears a pending command; only getConsoleCmd does. Calling
                // setConsoleCmd(CmdCloseProgress) and then setConsoleCmd(CmdNothing) still leaves
                // CmdCloseProgress for the window. Of two real commands set before a read, only
                // the second survives.
                if (consoleCmd != Form1.ConsoleCmd.CmdNothing)
                    this.consoleCmd = consoleCmd;
            }
        }

        /// <summary>
        /// A second call returns null until setOptions runs again; getLicense behaves the same way.
        /// </summary>
        public Options getOptions() { lock (panelLock) { Options o = options; options = null; return o; } }
        public License getLicense() { lock (panelLock) { License l = license; license = null; return l; } }
        public List<StringCmd> getStringCmd() { return take(ref stringCmds); }
        public List<ConnectionState> getConnectionState() { return take(ref connectionStates); }
        public List<ScanResult> getScanResult() { return take(ref scanResults); }
        public List<string> getMsgStr() { return take(ref msgStrs); }
        public List<ConnectionState> getClientConnectionState() { return take(ref clientConnectionStates); }

        public Form1.ConsoleCmd getConsoleCmd()
        {
            lock (panelLock)
            {
                Form1.ConsoleCmd cmd = consoleCmd;
                consoleCmd = Form1.ConsoleCmd.CmdNothing;
                return cmd;
            }
        }

        /// <summary>
        /// Returns the filled list itself and installs a new one under the lock the add methods
        /// use. No item is lost or handed over twice when adds run concurrently. When nothing is
        /// pending, it returns null rather than an empty list.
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
