/*
 * Main window of a console that talks to a background service. guiOptions and guiCom report
 * options, license, connection states, scan results and messages through panelChanged, which
 * collects them in the shared PanelValues buffer pv and runs ChangePanelValues on the UI thread
 * with Invoke. ChangePanelValues applies each part to the eight adapter rows, the status boxes and
 * dialogs, and sends a decision back for every new scan. User actions are first checked against
 * the connection flag and the login level, then sent to the service as class messages built by
 * MuxServerCmd and passed to guiCom.sendCanMsg. The local options copy is updated with each change
 * it sends, so the next dialog compares against the new values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElteBex;
using static ElteBex.AdapterCommunication;
using iptb;
using static ElteBex.MuxServerCmd;
using static ElteBex.CanClassMsg;
using ZENSANIAWindowsFormsControlLibrary.PasswordDialog;
using System.IO;
using System.Data.SqlClient;
using ELBENO;
using System.Reflection;

namespace QuabeNex
{
    public partial class Form1 : Form, MuxGuiActionsInterface, ConnectionStateChange
    {
        /// <summary>
        /// Buffer shared between panelChanged and ChangePanelValues: callers add parts to it, and
        /// the UI-thread handler reads them back through the getters.
        /// </summary>
        private PanelValues pv = new PanelValues();
        /// <summary>
        /// Points at ChangePanelValues once Form1_Load has run; panelChanged passes it to
        /// Control.Invoke.
        /// </summary>
        private ChangePanelValuesDelegate UpdatePanel;
        /// <summary>
        /// One-element argument array for Invoke whose only entry is pv, so ChangePanelValues
        /// always receives this same buffer.
        /// </summary>
        private object[] args;
        /// <summary>
        /// Created in the constructor with this form as its callback target, and stopped in both
        /// Form1_FormClosing and exit.
        /// </summary>
        private MuxSrv guiOptions;
        /// <summary>
        /// Channel to the service, created in Form1_Load; every outgoing command goes through its
        /// sendCanMsg.
        /// </summary>
        private GuiCommunication guiCom;
        private UserManagement userManagement;
        /// <summary>
        /// Per-row control arrays indexed by adapter number 0 to MAX_NR_ADAPTER-1. The same index
        /// addresses the label, IP box, change button and type combo of one row, and
        /// ConnectionState.nr indexes into them.
        /// </summary>
        IPTextBox[] ipTextBox = new IPTextBox[MuxServerConst.MAX_NR_ADAPTER];
        Label[] ipLabel = new Label[MuxServerConst.MAX_NR_ADAPTER];
        Button[] ipButton = new Button[MuxServerConst.MAX_NR_ADAPTER];
        ComboBox[] ipType = new ComboBox[MuxServerConst.MAX_NR_ADAPTER];

        /// <summary>
        /// Last options received from the service, edited in place by the dialogs. It is null until
        /// the first options update, and the adapter, options, scan and history actions all read
        /// it.
        /// </summary>
        private Options options = null;
        /// <summary>
        /// Starts as a default License and is replaced by every license update. It limits how many
        /// adapter rows are shown and how many scanned devices may be stored.
        /// </summary>
        private License license = null;
        /// <summary>
        /// Latest result of type ActiveConfig, shown read-only by activeConfigurationClick.
        /// </summary>
        private ScanResult activeConfig = null;
        /// <summary>
        /// Latest NewScan result. Its scanType is rewritten to StoreScan or NoStoreScan before it
        /// is sent back.
        /// </summary>
        private ScanResult newScan = null;
        /// <summary>
        /// Three-state value: null before the first report, then the last reported service
        /// connection. setConnectionOk forwards only changes, and scanNetwork treats null as not
        /// connected.
        /// </summary>
        private bool? clientConnected =null;
        /// <summary>
        /// Mirrors the enabled state set by enableButtons and is what isConnected returns.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Version string taken from the service's CmdAssemblyVersion command; reset to unknownStr
        /// whenever the connection is lost.
        /// </summary>
        private String version = unknownStr;
        private const string unknownStr = "unknown";

        /// <summary>
        /// Progress dialog shown during a scan; closed and cleared when a CmdCloseProgress update
        /// arrives.
        /// </summary>
        private ProgressDialog pd = null;

        /// <summary>
        /// Extra instruction carried with a panel update. Only CmdCloseProgress has an effect in
        /// ChangePanelValues; the others fall into the default branch.
        /// </summary>
        public enum ConsoleCmd
        {
            CmdNothing,
            CmdNoop,
            CmdCloseProgress
        }

        /// <summary>
        /// args binds pv as the sole Invoke argument. license starts as a default instance so the
        /// null check on it in ChangePanelValues passes before any license has arrived.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            args = new object[1];
            args[0] = pv;
            guiOptions = new MuxSrv(this);
            textBoxLicense.Text = "";
            license = new License();
        }

        /// <summary>
        /// Collects the designer's per-row controls into the arrays. The assignments fill indices 0
        /// to 7, so the loops over MAX_NR_ADAPTER rely on it being 8. IP boxes and type combos are
        /// display-only here; they are edited only through IPDialog.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        { 
            ipTextBox[0] = ipTextBox1;
            ipTextBox[1] = ipTextBox2;
            ipTextBox[2] = ipTextBox3;
            ipTextBox[3] = ipTextBox4;
            ipTextBox[4] = ipTextBox5;
            ipTextBox[5] = ipTextBox6;
            ipTextBox[6] = ipTextBox7;
            ipTextBox[7] = ipTextBox8;
            ipLabel[0] = labelAdapter1;
            ipLabel[1] = labelAdapter2;
            ipLabel[2] = labelAdapter3;
            ipLabel[3] = labelAdapter4;
            ipLabel[4] = labelAdapter5;
            ipLabel[5] = labelAdapter6;
            ipLabel[6] = labelAdapter7;
            ipLabel[7] = labelAdapter8;
            ipButton[0] = buttonChangeIp1;
            ipButton[1] = buttonChangeIp2;
            ipButton[2] = buttonChangeIp3;
            ipButton[3] = buttonChangeIp4;
            ipButton[4] = buttonChangeIp5;
            ipButton[5] = buttonChangeIp6;
            ipButton[6] = buttonChangeIp7;
            ipButton[7] = buttonChangeIp8;
            ipType[0] = comboBoxAdapterType1;
            ipType[1] = comboBoxAdapterType2;
            ipType[2] = comboBoxAdapterType3;
            ipType[3] = comboBoxAdapterType4;
            ipType[4] = comboBoxAdapterType5;
            ipType[5] = comboBoxAdapterType6;
            ipType[6] = comboBoxAdapterType7;
            ipType[7] = comboBoxAdapterType8;
            for (int i = 0; i < MuxServerConst.MAX_NR_ADAPTER; i++)
            {
                ipTextBox[i].Enabled = false;
                ipType[i].Enabled = false;
                // Adds one entry per ConnectionType in enum order. ChangePanelValues selects by
                // (int)type, which matches the list position only while the enum values run 0, 1,
                // 2 and so on.
                foreach (ConnectionType type in Enum.GetValues(typeof(ConnectionType)))
                {
                    ipType[i].Items.Add(CommunicationUtil.getConnectionTypeString(type));
                }
            }
            // Set before guiCom is created, so a panelChanged callback from it finds the delegate
            // assigned.
            UpdatePanel = new ChangePanelValuesDelegate(ChangePanelValues);
            // Every row starts hidden; rows appear only when a license update says how many
            // adapters are allowed.
            for (int i = 0; i < MuxServerConst.MAX_NR_ADAPTER; i++)
            {
                setIpVisible(i, false);
            }
            guiCom = new GuiCommunication(this, this, this);
            // Client-side user management; its login state is checked before service-level and
            // operator-level actions.
            userManagement = new UserManagement(UserManagement.Useage.ClientSide, null, null);
        }

        /// <summary>
        /// Shows or hides all four controls of adapter row i together.
        /// </summary>
        private void setIpVisible(int i, bool visible)
        {
            ipLabel[i].Visible = visible;
            ipTextBox[i].Visible = visible;
            ipButton[i].Visible = visible;
            ipType[i].Visible = visible;
        }

        private License getLicense()
        {
            return license;
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. It applies each non-null part of the buffer in a
        /// fixed order: options, license, string commands, adapter states, scan results, messages,
        /// service connection state, then the console command. Any exception stops the remaining
        /// parts and is only written to the console.
        /// </summary>
        private void ChangePanelValues(PanelValues pv)
        {
            try
            {
                Options op = pv.getOptions();
                License li = pv.getLicense();
                List<StringCmd> strCmdList = pv.getStringCmd();
                List<ConnectionState> conStateList = pv.getConnectionState();
                List<ScanResult> scanResultList = pv.getScanResult();
                List<string> msgStrList = pv.getMsgStr();
                List<ConnectionState> clientConStateList = pv.getClientConnectionState();
                ConsoleCmd cmd = pv.getConsoleCmd();

                // Options are copied into the rows only up to the current license limit. Because
                // this runs before the license part, an options update and a license update
                // delivered together use the previous license's limit. Example:
                // maxAdapterInstances 3 fills rows 0 to 2 only.
                if (op != null && license != null)
                {
                    options = op;

                    for (int i = 0; i < MuxServerConst.MAX_NR_ADAPTER && i < license.maxAdapterInstances; i++)
                    {
                        ipTextBox[i].Text = op.connections[i].ip;
                        // SelectedIndex is the enum value cast to int, matching the order in which
                        // Form1_Load filled the combo.
                        ipType[i].SelectedIndex = (int)op.connections[i].type;
                    }
                }

                if (li != null)
                {
                    license = li;
                    // Clamps the licensed adapter count to the row count, then shows the rows
                    // below it and hides the rest. For example, 12 licensed with 8 rows shows all
                    // 8, while 3 licensed shows rows 0 to 2 and hides rows 3 to 7.
                    int num = li.maxAdapterInstances;
                    if (num > MuxServerConst.MAX_NR_ADAPTER)
                        num = MuxServerConst.MAX_NR_ADAPTER;
                    for (int i = 0;i < num; i++)
                    {
                        setIpVisible(i, true);
                    }
                    for (int i = num; i < MuxServerConst.MAX_NR_ADAPTER; i++)
                    {
                        setIpVisible(i, false);
                    }
                    // The license box is shown, in the error color, only while no valid license is
                    // available.
                    if (li.licenseAvailable)
                    {
                        textBoxLicense.BackColor = SystemColors.Control;
                        textBoxLicense.Visible = false;
                    }
                    else
                    {
                        textBoxLicense.Text = "Keine gültige Lizenz";
                        textBoxLicense.BackColor = getErrorBackColor();
                        textBoxLicense.Visible = true;
                    }
                }

                if (strCmdList != null)
                {
                    foreach (StringCmd c in strCmdList)
                    {
                        // Only the assembly version command is handled; other string command types
                        // are ignored.
                        switch (c.type)
                        {
                            case StringCmdType.CmdAssemblyVersion:
                                version = c.str;
                                break;
                        }
                    }
                }

                if (conStateList != null)
                {
                    foreach (ConnectionState conState in conStateList)
                    {
                        // The row color signals adapter health: normal background when ok, error
                        // color otherwise, and buttonConnectionCheck later reads the first row's
                        // color. conState.nr must be a valid row index, or the exception ends this
                        // update.
                        if (conState.isOk)
                        {
                            ipTextBox[conState.nr].BackColor = SystemColors.Control;
                        }
                        else
                        {
                            ipTextBox[conState.nr].BackColor = getErrorBackColor();
                        }
                    }
                } 

                if (scanResultList != null)
                {
                    foreach (ScanResult sr in scanResultList)
                    {
                        switch (sr.scanType)
                        {
                            case ScanType.ActiveConfig:
                                activeConfig = sr;
                                break;
                            case ScanType.NewScan:
                                newScan = sr;
                                // A new scan is refused if any device address appears more than
                                // once; the message names each duplicated MAC id once.
                                List<uint> sameMacIds = checkScanResult(newScan);
                                if (sameMacIds != null && sameMacIds.Count > 0)
                                {
                                    string str = "Folgende MAC-Adressen wurden mehrfach vergeben:\n";
                                    foreach(uint i in sameMacIds)
                                    {
                                        str += i;
                                        str += ",\n";
                                    }
                                    str += "Bitte System so anpassen, dass keine mehrfachen MAC-Adressen mehr benutzt werden.\n";
                                    str += "Scan fehlgeschlagen !";
                                    MessageBox.Show(this, str, "MAC-Adressen mehrfach", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    // Marked NoStoreScan so the service is told not to keep this
                                    // scan; it is still sent back below.
                                    newScan.scanType = ScanType.NoStoreScan;
                                }
                                else
                                {
                                    // The operator reviews the found devices and may edit the
                                    // server name; only OK leads to storing.
                                    InitiationDialog id = new InitiationDialog();
                                    id.initDialog(newScan.serverName, newScan.slaveList, true);
                                    DialogResult dr = id.ShowDialog(this);
                                    if (dr == DialogResult.OK)
                                    {
                                        // More scanned devices than licensed AWG instances also
                                        // blocks storing. For example, 12 found with 10 licensed
                                        // gives NoStoreScan.
                                        if (newScan.slaveList.Count > getLicense().maxAwgInstances)
                                        {
                                            MessageBox.Show(this, sr.slaveList.Count + " AWG/RKS zu überwachen, aber nur " + getLicense().maxAwgInstances + " lizenziert \nbitte zuerst die Anzahl lizensierter AWG/RKS erhöhen", "Änderung", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            newScan.scanType = ScanType.NoStoreScan;
                                        }
                                        else
                                        {
                                            newScan.serverName = id.getServerName();
                                            newScan.scanType = ScanType.StoreScan;
                                        }

                                    }
                                    else
                                    {
                                        newScan.scanType = ScanType.NoStoreScan;
                                    }

                                }
                                // Every NewScan result is returned to the service with its decided
                                // scanType, whichever branch was taken.
                                guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(newScan));
                                break;
                        }
                    }
                }

                if (msgStrList != null)
                {
                    foreach(string str in msgStrList)
                    {
                        // Each queued message opens its own modal error box, one after another.
                        MessageBox.Show(this,str, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                if (clientConStateList != null)
                {
                    // The service connection state drives the whole form. Connected enables the
                    // action buttons; disconnected disables them and forgets the reported version.
                    foreach (ConnectionState conState in clientConStateList)
                    {
                        if (conState.isOk)
                        {
                            textBoxConnection.BackColor = SystemColors.Control;
                            textBoxConnection.Text = "Mit SECURUS 90-MMO-09 Dienst verbunden";
                            enableButtons(true);
                        }
                        else
                        {
                            textBoxConnection.BackColor = getErrorBackColor();
                            textBoxConnection.Text = "Nicht mit SECURUS 90-MMO-09 Dienst verbunden !!!";
                            version = unknownStr;
                            enableButtons(false);
                        }
                    }
                }

                // Closing the progress dialog ends the modal ShowDialog inside scanNetwork, which
                // then restores the buttons.
                switch (cmd)
                {
                    case ConsoleCmd.CmdCloseProgress:
                        if (pd != null)
                        {
                            pd.closeDialog();
                            pd = null;
                        }
                        break;
                    default:
                        break;
                }

            }
            catch (Exception x)
            {
                Console.Out.WriteLine(DateTime.Now + " ChangePanelValues " + x);
            }
        }

        /// <summary>
        /// Light red background used for every error indication on this form.
        /// </summary>
        private Color getErrorBackColor()
        {
            return Color.FromArgb(255, 200, 200);
        }

        /// <summary>
        /// Returns each MAC id that occurs more than once, listed once, in the order its second
        /// occurrence is met; the dictionary remembers the first device per id. Example: ids 5, 7,
        /// 5, 9, 5 give [5]. An empty slave list gives an empty list, never null.
        /// </summary>
        private List<uint> checkScanResult(ScanResult scanResult)
        {
            List<uint> sameMacIds = new List<uint>();
            Dictionary<uint, SlaveProps> dictMacIds = new Dictionary<uint, SlaveProps>();
            foreach (SlaveProps slaveProps in scanResult.slaveList)
            {
                uint macId = slaveProps.getDeviceAddress().macId;
                SlaveProps slave;
                if (dictMacIds.TryGetValue(macId, out slave))
                {
                    if (!sameMacIds.Contains(macId))
                    {
                        sameMacIds.Add(macId);
                    }
                }
                else
                {
                    dictMacIds.Add(macId, slaveProps);
                }
            }
            return sameMacIds;
        }

        /// <summary>
        /// Also records the state in connected, so the enabled buttons and isConnected always
        /// agree. The change-IP buttons of hidden rows are toggled as well.
        /// </summary>
        private void enableButtons(bool enabled)
        {
            connected = enabled;
            buttonSaveHistory.Enabled = enabled;
            buttonScan.Enabled = enabled;
            buttonSaveLogs.Enabled = enabled;
            for (int i = 0; i < ipButton.Length; i++)
            {
                ipButton[i].Enabled = enabled;
            }
        }

        /// <summary>
        /// Stops the service-side threads and the communication channel before the form goes away;
        /// exit does the same on its own shutdown path.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (guiOptions != null)
            {
                guiOptions.terminateConnectionsAndThreads();
            }
            if (guiCom != null)
            {
                guiCom.endCommunication();
            }
        }

        /// <summary>
        /// Forwards a connection report only when it differs from the last one; the first report
        /// always passes because clientConnected starts null. It is passed as a client connection
        /// state, so it updates the service status box, not an adapter row.
        /// </summary>
        public void setConnectionOk(int nr, bool isOk)
        {
            if (!clientConnected.HasValue || clientConnected.Value != isOk)
            {
                clientConnected = isOk;
                panelChanged(null, null, null, null, null, null, new ConnectionState(nr, isOk), ConsoleCmd.CmdNothing);
            }
        }

        /// <summary>
        /// Shows the error, then shuts down through exit.
        /// </summary>
        public void portAlreadyUsed()
        {
            MessageBox.Show("Server-Port schon in Benutzung \nDas Programm wird beendet", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            exit();
        }

        /// <summary>
        /// Only logs. The license box is updated separately, when a license update reaches
        /// ChangePanelValues.
        /// </summary>
        public void licenseMissing(string fileName)
        {
            Console.Out.WriteLine(DateTime.Now + " Missing/Invalid license " + fileName + ", please retrieve license !!!");
        }
        
        public UserManagement getUserManagement()
        {
            return userManagement;
        }

        /// <summary>
        /// Can be called with any mix of null and non-null parts. Each non-null part is stored or
        /// appended in pv, and the console command is always overwritten. ChangePanelValues then
        /// runs on the UI thread through Invoke on ipTextBox1, which blocks the caller until the
        /// handler has finished. Form1_Load must have run first, because UpdatePanel is assigned
        /// there.
        /// </summary>
        public void panelChanged(Options options, License license, StringCmd strCmd, ConnectionState conState, ScanResult scanResult, string msgStr, ConnectionState clientConState, ConsoleCmd consoleCmd)
        {
            if (options != null)
            {
                pv.setOptions(options);
            }
            if (license != null)
            {
                pv.setLicense(license);
            }
            if (strCmd != null)
            {
                pv.addStringCmd(strCmd);
            }
            if (conState != null)
            {
                pv.addConnectionState(conState);
            }
            if (scanResult != null)
            {
                pv.addScanResult(scanResult);
            }
            if (msgStr != null)
            {
                pv.addMsgStr(msgStr);
            }
            if (clientConState != null)
            {
                pv.addClientConnectionState(clientConState);
            }
            pv.setConsoleCmd(consoleCmd);
            ipTextBox1.Invoke(UpdatePanel, args);
        }

        
        /// <summary>
        /// The service level guards adapter, option and scan changes.
        /// </summary>
        private bool isServiceLoggedIn()
        {
            return isUserLoggedIn(UserManagement.UserLevel.UserService);
        }

        /// <summary>
        /// The operator level is used for password changes.
        /// </summary>
        private bool isUserLoggedIn()
        {
            return isUserLoggedIn(UserManagement.UserLevel.UserOperator);
        }

        /// <summary>
        /// Accepts an existing login at the given level. Otherwise it opens the login dialog and,
        /// on success, tells the service about the login with a LoginCmd. Returns false when the
        /// dialog does not report a login.
        /// </summary>
        private bool isUserLoggedIn(UserManagement.UserLevel level)
        {
            if (userManagement.isUserLoggedIn(level))
            {
                return true;
            }
            if (LoginDialog.isUserLoggedIn(level, userManagement, this, false))
            {
                LoginCmd lc = new LoginCmd(level);
                guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(lc));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared handler for the eight change buttons; idx is the zero-based row. It requires a
        /// service login and options already received. Nothing is sent unless the IP, type,
        /// termination or speed differs from the stored values.
        /// </summary>
        private void buttonChangeIp_Click(byte idx)
        {
            if (!isServiceLoggedIn())
                return;

            IPDialog ipd = new IPDialog();
            ipd.initDialog(options, license, idx);
            DialogResult dr = ipd.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                if (!options.connections[idx].ip.Equals(ipd.getIpAddress()) 
                    || options.connections[idx].type != ipd.getConnectionType()
                    || options.connections[idx].termination != ipd.getTermination()
                    || options.connections[idx].highSpeed!= ipd.getHighSpeed())
                {
                    options.connections[idx].ip = ipd.getIpAddress();
                    options.connections[idx].type = ipd.getConnectionType();
                    // An all-zero IP string marks the adapter as not initialized; any other
                    // address marks it as initialized.
                    options.connections[idx].initialized = !IPHandling.IsZeroIpString(options.connections[idx].ip);
                    options.connections[idx].termination = ipd.getTermination();
                    options.connections[idx].highSpeed = ipd.getHighSpeed();
                    ipTextBox[idx].Text = options.connections[idx].ip;
                    // Sends the whole updated connection entry with its row index, so the service
                    // can apply it to that adapter.
                    ConnectionCmd cmd = new ConnectionCmd(options.connections[idx], idx);
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(cmd));
                }
            }
        }

        private void buttonChangeIp1_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(0);
        }

        private void buttonChangeIp2_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(1);
        }

        private void buttonChangeIp3_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(2);
        }

        private void buttonChangeIp4_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(3);
        }

        private void buttonChangeIp5_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(4);
        }

        private void buttonChangeIp6_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(5);
        }

        private void buttonChangeIp7_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(6);
        }

        private void buttonChangeIp8_Click(object sender, EventArgs e)
        {
            buttonChangeIp_Click(7);
        }

        /// <summary>
        /// Same teardown as Form1_FormClosing, followed by Application.Exit.
        /// </summary>
        public void exit()
        {
            if (guiOptions != null)
            {
                guiOptions.terminateConnectionsAndThreads();
            }
            if (guiCom != null)
            {
                guiCom.endCommunication();
            }
            Application.Exit();
        }

        /// <summary>
        /// Asks the service to start a scan, then blocks in a modal progress dialog until
        /// ChangePanelValues closes it on CmdCloseProgress. The duration passed is scanDuration*4/2
        /// in integer arithmetic, so 15 gives 60/2 = 30. Afterwards the buttons are re-enabled only
        /// if the last reported connection is true; null counts as disconnected.
        /// </summary>
        private void scanNetwork()
        {
            Cmd cmd = new Cmd(CanClassMsg.CmdType.StartScan);
            guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(cmd));
            enableButtons(false);
            pd = new ProgressDialog();
            pd.initDialog(this.Text+ " - bitte warten...", "Der ZENSANIA-Bus wird nach vorhandenen Geräten durchsucht.", options.scanDuration*4/2);
            pd.ShowDialog(this);                
            enableButtons(clientConnected == true);
        }

        /// <summary>
        /// Reads the flag kept by enableButtons.
        /// </summary>
        private bool isConnected()
        {
            if (connected)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An operator-level login is enough here. Passwords edited in the dialog are written into
        /// userManagement, whose cached messages are then sent through guiCom's sender.
        /// </summary>
        private void passwordClick()
        {
            if (!isConnected())
                return;
            if (!isUserLoggedIn())
                return;
            PasswordDialog pd = new PasswordDialog();
            pd.initPasswords(userManagement);
                
            if (pd.ShowDialog(this) == DialogResult.OK)
            {
                pd.setPasswords(userManagement);
                userManagement.sendCachedMessages(guiCom.getSender());

            }
        }

        /// <summary>
        /// Requires a connection and a service login. After OK, each changed setting is copied into
        /// options and sent as its own command, so unchanged settings cause no traffic. Plan path
        /// type, path, overview arrangement and values plan travel together in one PlanPathCmd.
        /// </summary>
        private void optionsClick()
        {
            if (!isConnected())
                return;
            if (!isServiceLoggedIn())
                return;
            OptionsDialog od = new OptionsDialog();
            od.initDialog(options, license, guiCom);
            DialogResult dr = od.ShowDialog(this);
            if (dr == DialogResult.OK)
            { 
                if (od.getPlanPathType() != options.planPathType || !od.getPlanPathString().Equals(options.planPath)
                    || od.getArrangeOverview() != options.arrangeOverview || od.getValuesPlan() != options.valuesPlan)
                {
                    options.planPathType = od.getPlanPathType();
                    options.planPath = od.getPlanPathString();
                    options.arrangeOverview = od.getArrangeOverview();
                    options.valuesPlan = od.getValuesPlan();
                    PlanPathCmd cmd = new PlanPathCmd(od.getPlanPathType(), od.getPlanPathString(), od.getArrangeOverview(), od.getValuesPlan());
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(cmd));
                }
                if (od.getEasBusTimeout() != options.easBusTimeout)
                {
                    options.easBusTimeout = od.getEasBusTimeout();
                    IntCmd ic = new IntCmd(IntCmdType.CmdEasBusTimeout, od.getEasBusTimeout());
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getStoreDays() != options.storeDays)
                {
                    options.storeDays = od.getStoreDays();
                    IntCmd ic = new IntCmd(IntCmdType.CmdStoreDays, od.getStoreDays());
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getDBTimeout() != options.dbTimeout)
                {
                    options.dbTimeout = od.getDBTimeout();
                    IntCmd ic = new IntCmd(IntCmdType.CmdDBTimeout, od.getDBTimeout());
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getDBDelTimeout() != options.dbDelTimeout)
                {
                    options.dbDelTimeout = od.getDBDelTimeout();
                    IntCmd ic = new IntCmd(IntCmdType.CmdDBDelTimeout, od.getDBDelTimeout());
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getScanMethod() != options.scanMethod)
                {
                    options.scanMethod = od.getScanMethod();
                    IntCmd ic = new IntCmd(IntCmdType.CmdScanMethod, od.getScanMethod());
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getLogCanActive() != options.logCanActive)
                {
                    options.logCanActive = od.getLogCanActive();
                    // Booleans travel as bytes through UserManagement.boolToByte.
                    IntCmd ic = new IntCmd(IntCmdType.CmdLogCanActive, UserManagement.boolToByte(od.getLogCanActive()));
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getConnectionString() != options.connectionString)
                {
                    options.connectionString = od.getConnectionString();
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(new StringCmd(StringCmdType.CmdConnectionString, od.getConnectionString())));
                }
                if (od.getTimeMaster() != options.timeMaster)
                {
                    options.timeMaster = od.getTimeMaster();
                    IntCmd ic = new IntCmd(IntCmdType.CmdTimeMaster, UserManagement.boolToByte(od.getTimeMaster()));
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                if (od.getSuppressAWGRegister() != options.suppressAWGRegister)
                {
                    options.suppressAWGRegister = od.getSuppressAWGRegister();
                    IntCmd ic = new IntCmd(IntCmdType.CmdSuppressAWGRegister, UserManagement.boolToByte(od.getSuppressAWGRegister()));
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(ic));
                }
                // Mail settings are compared with their own equals method. When they differ, the
                // returned mail command object itself is stored and sent.
                if (!options.mail.equals(od.getMailCmd()))
                {
                    options.mail = od.getMailCmd();
                    guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(options.mail));
                }
            }
        }

        /// <summary>
        /// Read-only view of the license currently held.
        /// </summary>
        private void licenseClick()
        {
            if (!isConnected())
                return;
            LicenseDialog ld = new LicenseDialog();
            ld.initDialog(license);
            ld.ShowDialog(this);
        }

        /// <summary>
        /// Shows the last ActiveConfig scan in a grayed, read-only InitiationDialog; an
        /// ActiveConfig result must have arrived first.
        /// </summary>
        private void activeConfigurationClick()
        {
            if (!isConnected())
                return;
            InitiationDialog gui = new InitiationDialog();
            gui.grayDialog();
            gui.initDialog(activeConfig.serverName, activeConfig.slaveList, false);
            gui.ShowDialog(this); 
        }

        /// <summary>
        /// Requires a service login. With the Normal scan method, the user must confirm that the
        /// history will be deleted, and the maximum values too when the license stores curve data;
        /// any answer but Yes cancels. Other scan methods start without asking.
        /// </summary>
        private void scanClick()
        {
            if (!isServiceLoggedIn())
                return;
            if ((ScanMethod)options.scanMethod == ScanMethod.Normal)
            {
                String str = "";
                if (license.storeCurveData)
                {
                    str = " und der Maximalwerte";
                }
                DialogResult dr =
                MessageBox.Show(this, "Diese Aktion führt zum Löschen der Historie"+str+". Die Historie kann bei Bedarf \nvorab mit \"Historie speichern\" gespeichert werden. Wollen Sie wirklich \ndie Historie löschen?",
                              this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr != DialogResult.Yes)
                    return;
            }
            scanNetwork();
        }

        /// <summary>
        /// Only the chosen file path is sent to the service with CmdStoreHistory; nothing is
        /// written locally here. The dialog starts in the folder of the stored history path when
        /// that path is longer than one character, otherwise at the drive root.
        /// </summary>
        private void saveHistoryClick()
        {
            if (!isConnected())
                return;
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;

            ofd.AddExtension = true;
            ofd.AutoUpgradeEnabled = true;
            ofd.CheckPathExists = true;
            ofd.CreatePrompt = false;
            ofd.DefaultExt = "txt";
            ofd.InitialDirectory = "c:\\";
            ofd.OverwritePrompt = true;
            ofd.ShowHelp = false;
            ofd.SupportMultiDottedExtensions = true;
            ofd.Title = "Geben Sie die Historien-Datei vor";

            if (options.historyPath.Length > 1)
            {
                ofd.InitialDirectory = Path.GetDirectoryName(options.historyPath);
            }
            DialogResult dr = ofd.ShowDialog(this);
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                StringCmd sc = new StringCmd(StringCmdType.CmdStoreHistory, ofd.FileName);
                guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(sc));
            }
        }

        /// <summary>
        /// Works like saveHistoryClick but for a zip file and CmdStoreLogs; the connection flag is
        /// not consulted here.
        /// </summary>
        private void saveLogsClick()
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Filter = "zip files (*.zip)|*.zip";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;

            ofd.AddExtension = true;
            ofd.AutoUpgradeEnabled = true;
            ofd.CheckPathExists = true;
            ofd.CreatePrompt = false;
            ofd.DefaultExt = "zip";
            ofd.OverwritePrompt = true;
            ofd.ShowHelp = false;
            ofd.SupportMultiDottedExtensions = true;
            ofd.Title = "Geben Sie die Log-Zip-Datei vor";

            DialogResult dr = ofd.ShowDialog(this);
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                StringCmd sc = new StringCmd(StringCmdType.CmdStoreLogs, ofd.FileName);
                guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(sc));
            }
        }
 
        private void versionClick()
        {
            if (!isConnected())
                return;
            object[] copyRight = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

            MessageBox.Show(this.Text + "   Version "+ version +"\n"+((AssemblyCopyrightAttribute)copyRight[0]).Copyright, "Info über " + this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void buttonPassword_Click(object sender, EventArgs e)
        {
            passwordClick();
        }

        private void buttonLicense_Click(object sender, EventArgs e)
        {
            licenseClick();
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {
            optionsClick();
        }

        private void buttonScan_Click(object sender, EventArgs e)
        {
            scanClick();
        }

        private void buttonActiveConfiguration_Click(object sender, EventArgs e)
        {
            activeConfigurationClick();
        }

        private void buttonSaveHistory_Click(object sender, EventArgs e)
        {
            saveHistoryClick();

        }

        /// <summary>
        /// Closing the form runs Form1_FormClosing, which shuts down the communication.
        /// </summary>
        private void toolStripMenuItemExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void toolStripMenuItemVersion_Click(object sender, EventArgs e)
        {
            versionClick();
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            optionsClick();
        }

        private void activeconfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            activeConfigurationClick();
        }

        private void passwordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            passwordClick();
        }

        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            licenseClick();
        }

        /// <summary>
        /// Reads the chosen license file as text and sends its content to the service, then
        /// restarts the Windows service by name, waiting up to 90 seconds each for stop and start.
        /// If reading fails, nothing is sent. If the restart fails for any reason, the user is told
        /// to restart the service manually and the console exits.
        /// </summary>
        private void updateLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.AutoUpgradeEnabled = true;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Multiselect = false;
            ofd.InitialDirectory = "";
            ofd.Filter = "license files (*.lic)|*.lic";
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = true;
 
            if(ofd.ShowDialog() == DialogResult.OK)
            {
                string file = ofd.FileNames[0];
                string content;
                try
                {
                    content = System.IO.File.ReadAllText(file);
                }
                catch (Exception x)
                {
                    MessageBox.Show(this, "Fehler beim Lesen der Datei " +file+"\n"+x, "Änderung", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;

                }
                StringCmd sc = new StringCmd(StringCmdType.CmdUpdateLicense, content);
                guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(sc));
                try
                {
                    System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("Calbemex MMO Service");
                    // A service that cannot be stopped, for example one already stopped, is only
                    // started.
                    if (service.CanStop)
                    {
                        service.Stop();
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(90));
                    }
                    service.Start();
                    service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(90));
                    MessageBox.Show(this, "Der Dienst SECURUS 90-MMO-09 Dienst wurde neu gestartet.", "Änderung", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Console.Out.WriteLine(DateTime.Now + " Status " + service.ServiceName + "/" + service.DisplayName + ": " + service.Status);
                }
                catch (Exception x)
                {
                    Console.Out.WriteLine(DateTime.Now + " " + x);
                    MessageBox.Show(this, "Die neue Lizenz wird erst bei einem Neustart des Dienstes übernommen,\nbitte SECURUS 90-MMO-09 Dienst neu starten.\nDiese Anwendung wird jetzt automatisch beendet.", "Änderung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    exit();
                }
            }
        }

        /// <summary>
        /// First asks the service to flush its log, then builds a report. When disconnected, the
        /// license line is replaced by a cannot-check note and the adapter and SQL checks are
        /// skipped. Adapter health is read only from the first row's background color, as set by
        /// ChangePanelValues. The SQL connection is opened from this console with the options
        /// connection string, only when the license stores curve data, and is closed right after.
        /// </summary>
        private void buttonConnectionCheck_Click(object sender, EventArgs e)
        {
            guiCom.sendCanMsg(MuxServerCmd.buildClassMsg(new IntCmd(IntCmdType.CmdFlushLog, 0)));
            string licenseStatus = "";
            if (!license.licenseAvailable)
            {
                licenseStatus = "Keine gültige Lizenz vorhanden !!!\n";
            }
            string serviceStatus = "";
            string adapterStatus = "";
            string sqlStatus = "";
            String errMsg = "";
            if (!isConnected())
            {
                serviceStatus = "Nicht mit "+this.Text+" verbunden !!!\n";
                licenseStatus = "Lizenz kann nicht überprüft werden\n";
            }
            else
            {
                if (ipTextBox[0].BackColor == SystemColors.Control)
                {
                    adapterStatus = "Verbindung zu Adapter: Ok\n";
                }
                else
                {
                    adapterStatus = "Verbindung zu Adapter: Fehler !!!\n";
                }
                if (license.storeCurveData)
                {
                    SqlConnection sqlConnection = SQLAccess.openConnection(options.connectionString, out errMsg);
                    if (sqlConnection != null)
                    {
                        sqlStatus = "Verbindung zur SQL Datenbank: Ok\n";
                    }
                    else
                    {
                        sqlStatus = "Verbindung zur SQL Datenbank: Fehler !!!\n";
                    }
                    SQLAccess.closeConnection(sqlConnection);
                }
            }
            MessageBox.Show(this, licenseStatus + serviceStatus + adapterStatus +sqlStatus, "Verbindungsprüfung", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void buttonSaveLogs_Click(object sender, EventArgs e)
        {
            saveLogsClick();
        }

        private void historieSpeichernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveHistoryClick();
        }

        private void logsSpeichernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveLogsClick();
        }

    }
}
