/*
 * Main window of a client that shows events, history, a device tree and per-device values, all fed
 * by a MuxCommunication object. Other threads call invokeChanges, which runs ChangePanelValues on
 * the UI thread with one PanelValues batch. That method updates the event and history tables, the
 * LEDs, the banner, the tab layout, the overview buttons and the device tree, then passes each
 * changed-data event to displayActTreeMuxPdoData. The MuxPdoData in the selected tree node's Tag
 * is the state that the Values, Plan, Curve and Explorer sub-tabs read; threshold edits are
 * compared with it and sent back through communication on Ok. Load assigns UpdatePanel and the LED
 * handler before it starts communication.
 */
using ElteBex;
using static ElteBex.CanClassMsg;
using EASUtil;
using EASWindowsFormsControlLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using MuxDevId = ElteBex.CommunicationHandler.MuxDevId;
using MuxPdoFrame = ElteBex.CommunicationHandler.MuxPdoFrame;
using RsDeviceType = ElteBex.CommunicationHandler.RsDeviceType;
using HardwareType = ElteBex.CommunicationHandler.HardwareType;


namespace AWGViewer
{
    /// <summary>
    /// Also serves as the SqlConnectionInterface handed to CurveHelper and CurveBuilder, which
    /// report SQL connection and timeout problems through sqlServerError and sqlTimeoutError.
    /// </summary>
    public class Form1 : Form, SqlConnectionInterface
    {
        /// <summary>
        /// Groups of value-panel controls that activateControls shows or hides together: labels
        /// shared by smoke and temperature sensors, smoke-only controls, temperature-only controls,
        /// and the unit labels for firmware, VdS, master and bus timeout.
        /// </summary>
        private List<Control> rssControlsBase = new List<Control>();
        private List<Control> rssControlsSmoke = new List<Control>();
        private List<Control> rssControlsTemp = new List<Control>();
        private List<Control> awgRksControls = new List<Control>();
        /// <summary>
        /// Captions of the button columns added to the tables in Load; the same names mark the
        /// cells whose Enabled state ChangePanelValues sets.
        /// </summary>
        public const string ackStr = "Bestätigen";
        public const string supStr = "Unterdrücken";
        public const string todStr = "Zum Gerät";
        /// <summary>
        /// Banner text shown while communication starts and whenever a batch reports that values
        /// are not initialized yet.
        /// </summary>
        public const string initializeString = "Auslesen...";
        public const int RSS_TEMP_MAX = 75;
        /// <summary>
        /// Client-side user store, used for operator login checks and for decoding user-management
        /// command messages.
        /// </summary>
        private UserManagement userManagement = new UserManagement(UserManagement.Useage.ClientSide, null, null);
        private const Autostart.RegPathType regPath = Autostart.RegPathType.CurrentUser;
        /// <summary>
        /// Plans folder next to the executable, with a trailing separator so that getPlanPath
        /// callers can append file names directly.
        /// </summary>
        private string defaultPlanPath = Path.Combine(Application.StartupPath, "plans") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Assigned in Load to ChangePanelValues; invokeChanges marshals every batch through it.
        /// </summary>
        private ChangePanelValuesDelegate UpdatePanel;
        /// <summary>
        /// Each EventTable owns one grid and exposes its DataTable; ChangePanelValues and the click
        /// handler read row cells by EventTable.DataIndexes.
        /// </summary>
        private EventTable eventTable;
        private EventTable historyTable;
        private EventTable explorerTable;
        private DataTable dtEvent;
        private DataTable dtHistory;
        private DataTable dtExplorer;
        /// <summary>
        /// Banner background from the designer, captured in Load and restored when the top event
        /// type has no colour of its own or values are still being read.
        /// </summary>
        private Color textBackColor;
        /// <summary>
        /// Starts at NotInitialized, the enum's default, so the first activateControls(None) call
        /// in Load is not skipped by the equality check.
        /// </summary>
        private DeviceControlsType actDeviceControlsType;
        private string logsPath;
        private MuxCommunication communication;
        private EventSound sound = new EventSound();
        /// <summary>
        /// Node selected before the current one; AfterSelect checks it for unsaved edits before
        /// showing the new node. Cleared whenever the tree is rebuilt.
        /// </summary>
        private MuxPdoData lastSelectedTreeNodeData;
        /// <summary>
        /// Drives the four header LEDs; its timer also clocks the flashing of the overview buttons
        /// through AwgLedTick.
        /// </summary>
        private LedHandler ledHandler;
        private System.Windows.Forms.Timer ledTimer;
        /// <summary>
        /// Filled by addAdapterProperties from the communication side and read by
        /// EventListData.getDataRow in ChangePanelValues, both under serverValsLock.
        /// </summary>
        private List<AdapterProperties> adapterProps = new List<AdapterProperties>();
        private object serverValsLock = new object();
        /// <summary>
        /// Server-supplied settings (curve, overview, plan path, arrange mode, database); holds
        /// constructor defaults until the first InitValuesCmd batch replaces it.
        /// </summary>
        private InitValuesCmd initValuesCmd;
        /// <summary>
        /// Overview devices and their stored positions; starts empty and is replaced by
        /// SlaveValuesCmd batches.
        /// </summary>
        private SlaveValuesCmd slaveValuesCmd;
        /// <summary>
        /// In touch mode the node-property tab headers are doubled once, on the first switch to the
        /// Properties tab.
        /// </summary>
        private bool firstPropSelect = true;
        /// <summary>
        /// Last initialized flag from a batch; initValues enables the editors only while it is
        /// true.
        /// </summary>
        private bool valuesInitialized;
        private ToolTip toolTip;
        /// <summary>
        /// One draggable button per overview device, keyed by address; displayOverviewAWGs creates,
        /// moves and removes them.
        /// </summary>
        private Dictionary<DeviceAddress, Button> overviewAWGs = new Dictionary<DeviceAddress, Button>();
        /// <summary>
        /// Counts devices placed on the fallback grid during one displayOverviewAWGs pass; reset at
        /// its start.
        /// </summary>
        private int unknownOverviewAWGIdx;
        private PictureBoxUtil pbu = new PictureBoxUtil();
        /// <summary>
        /// Flips on each LED timer tick while the overview tab is shown, choosing between the two
        /// images of a flashing state.
        /// </summary>
        private bool flashOn;
        /// <summary>
        /// Created on the first InitValuesCmd, since it needs the server's connection string; later
        /// batches only change that string.
        /// </summary>
        private CurveBuilder curveBuilder;
        private CurveHelper curveHelper;
        /// <summary>
        /// Log file that replaces Console.Out for the whole process.
        /// </summary>
        private System.IO.StreamWriter writer;
        /// <summary>
        /// Cursor position inside a button at mouse-down, used as the grab offset while dragging.
        /// </summary>
        private Point dragStart;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridViewEvent;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.TabControl tabControlMain;
        private System.Windows.Forms.TabPage tabPageEvents;
        private System.Windows.Forms.TabPage tabPageProperties;
        private System.Windows.Forms.TreeView treeViewDevices;
        private System.Windows.Forms.ImageList imageListTreeIcons;
        private System.Windows.Forms.GroupBox groupBoxHeader;
        private EventTextBox textBoxEventMessage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TabPage tabPageHistory;
        private System.Windows.Forms.DataGridView dataGridViewHistory;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelOkCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.PictureBox pictureBoxEASIcon;
        private System.Windows.Forms.TabControl tabControlNodeProperties;
        private System.Windows.Forms.TabPage tabPageValues;
        private System.Windows.Forms.TabPage tabPagePlan;
        private System.Windows.Forms.PictureBox pictureBoxPlan;
        private System.Windows.Forms.TabPage tabPageCurve;
        private System.Windows.Forms.Button buttonTimeForward;
        private System.Windows.Forms.Button buttonTimeBack;
        private System.Windows.Forms.Label labelTimeSpan;
        private System.Windows.Forms.ComboBox comboBoxTimeSpan;
        private System.Windows.Forms.Label labelLeds;
        private EASWindowsFormsControlLibrary.Led ledAlarm;
        private EASWindowsFormsControlLibrary.Led ledWarning;
        private EASWindowsFormsControlLibrary.Led ledMalfunction;
        private EASWindowsFormsControlLibrary.Led ledOperation;
        private System.Windows.Forms.Label labelAlarm;
        private System.Windows.Forms.Label labelWarning;
        private System.Windows.Forms.Label labelMalfunction;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuOptions;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItemExit;
        private System.Windows.Forms.ToolStripMenuItem infoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.Button buttonPdf;
        private System.Windows.Forms.TabPage tabPageOverview;
        private System.Windows.Forms.Panel panelOverview;
        private System.Windows.Forms.PictureBox pictureBoxOverview;
        private System.Windows.Forms.ImageList imageListAwg;
        private System.Windows.Forms.Button buttonStoreOverview;
        private System.Windows.Forms.Panel panelCurveNavigation;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartCurve;
        private System.Windows.Forms.ComboBox comboBoxTimeFormat;
        private System.Windows.Forms.TextBox textBoxCursorX;
        private System.Windows.Forms.TabPage tabPageExplorer;
        private System.Windows.Forms.DataGridView dataGridViewExplorer;
        private System.Windows.Forms.Panel panelResetMax;
        private System.Windows.Forms.Button buttonResetMax;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton printToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton hilfeToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton exportCsvToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem excelExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem storeLocationsToolStripMenuItem;
        private System.Windows.Forms.Panel panelValues;
        private System.Windows.Forms.Label labelDeviceType;
        private System.Windows.Forms.Label labelEasBusTimeoutVal;
        private System.Windows.Forms.Label labelEasBusTimeout;
        private System.Windows.Forms.ComboBox comboBoxFilterAlgorithm;
        private System.Windows.Forms.Label labelFilter;
        private System.Windows.Forms.Label labelVerUnit;
        private System.Windows.Forms.Label labelTempUnit;
        private System.Windows.Forms.Label labelRkUnit;
        private System.Windows.Forms.TextBox textBoxContaThreshold1;
        private System.Windows.Forms.TextBox textBoxTempThreshold2;
        private System.Windows.Forms.TextBox textBoxTempThreshold1;
        private System.Windows.Forms.TextBox textBoxSmokeThreshold2;
        private System.Windows.Forms.TextBox textBoxSmokeThreshold1;
        private System.Windows.Forms.Label labelThreshold2;
        private System.Windows.Forms.Label labelThreshold1;
        private System.Windows.Forms.CheckBox checkBoxDeviceActive;
        private System.Windows.Forms.Label labelTimeMasterVal;
        private System.Windows.Forms.Label labelTimeMaster;
        private System.Windows.Forms.Label labelSmokeConcentration;
        private System.Windows.Forms.Label labelVer;
        private System.Windows.Forms.Label labelTemp;
        private System.Windows.Forms.Label labelRk;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelFirmwareVersion;
        private System.Windows.Forms.Label labelVds;
        private System.Windows.Forms.Label labelMaster;
        private System.Windows.Forms.Label labelContamination;
        private System.Windows.Forms.Label labelMasterVal;
        private System.Windows.Forms.Label labelTemperature;
        private System.Windows.Forms.Label labelVdSVal;
        private System.Windows.Forms.PictureBox pictureBoxValuesPlan;
        private System.Windows.Forms.CheckBox checkBoxShowContamination;
        private System.Windows.Forms.CheckBox checkBoxShowTemperature;
        private System.Windows.Forms.CheckBox checkBoxShowSmoke;
        private System.Windows.Forms.ToolStripMenuItem geräteAktualisierenToolStripMenuItem;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.Button buttonResetMaxAll;
        private System.Windows.Forms.Label labelDBTime;

        /// <summary>
        /// Passed to setTabState: active adds a page to a TabControl, inactive removes it.
        /// </summary>
        private enum TabState
        {
            active,
            inactive
        };
        /// <summary>
        /// Which value-panel layout is shown; activateControls switches to it and caches it in
        /// actDeviceControlsType.
        /// </summary>
        private enum DeviceControlsType
        {
            NotInitialized,
            None,
            RssSmokeTemp,
            RssSmoke,
            RssTemp,
            RssRsa,
            AwgRks
        };
        /// <summary>
        /// Why displayOverviewAWGs runs; only init applies the stored window size, the others only
        /// reposition buttons.
        /// </summary>
        private enum DisplayReason
        {
            init = 1,
            sizeChanged,
            actualize
        };

        /// <summary>
        /// Logging is set up first so that all later Console output, including errors from
        /// construction, lands in the log file. Tables and communication are created before
        /// InitializeComponent; the tray menu needs notifyIcon1 and so comes after it.
        /// </summary>
        public Form1()
        {
            // GetDirectoryName takes the parent of the common application-data folder, so the logs
            // folder sits beside it rather than inside it.
            logsPath = Path.Combine(Path.GetDirectoryName(Application.CommonAppDataPath), "logs") + Path.DirectorySeparatorChar;
            UserManagement.checkOrCreateDirectory(logsPath);
            try
            {
                string logfile = UserManagement.getLogFileName(logsPath, "viewerOut", 6);
                writer = new StreamWriter(logfile);
                // AutoFlush writes every line at once, so the log is complete even if the process
                // ends abruptly.
                writer.AutoFlush = true;
                Console.SetOut(writer);
                Console.Out.WriteLine(DateTime.Now + " started MMO client");
            }
            catch (Exception e)
            {
                // If the log file can't be opened, the error goes to the previous Console.Out and
                // the form still starts.
                Console.Out.WriteLine(DateTime.Now + " " + e);
            }

            toolTip = new ToolTip();
            eventTable = new EventTable("Event", "Meldungen");
            dtEvent = eventTable.getDataTable();
            historyTable = new EventTable("History", "Historie");
            dtHistory = historyTable.getDataTable();
            explorerTable = new EventTable("Explorer", "Explorer");
            dtExplorer = explorerTable.getDataTable();
            communication = new MuxCommunication(this);
            InitializeComponent();
            notifyIcon1.ContextMenuStrip = new TrayContextMenuStrip(this, notifyIcon1);
            initValuesCmd = new InitValuesCmd(true, "", false, false, false, false, "", 300);
            slaveValuesCmd = new SlaveValuesCmd(new List<SlaveProps>(), new List<SlavePositions>());
            // Entries are added in enum order from no to bigAverage, so a combo index equals the
            // filter byte value; initThresholds, wasModified and performOkAction depend on that.
            for (byte i = (byte)FilterAlgorithm.no; i <= (byte)FilterAlgorithm.bigAverage; i++)
            {
                comboBoxFilterAlgorithm.Items.Add(MuxDevice.getFilterAlgorithmText(i));
            }
            // CurveHelper drives the chart, span selector, cursor box and series check boxes; the
            // database delete timeout starts from the defaults in initValuesCmd.
            curveHelper = new CurveHelper(chartCurve, comboBoxTimeSpan, textBoxCursorX,
                    checkBoxShowSmoke, checkBoxShowTemperature, checkBoxShowContamination, this, labelDBTime);
            curveHelper.setDbDelTimeout(initValuesCmd.DbDelTimeout);
        }

        /// <summary>
        /// In arrange mode clicks are ignored, so that releasing a dragged button does not
        /// navigate; otherwise the device whose button was clicked opens on its Explorer sub-tab.
        /// </summary>
        private void AWGButton_Click(System.Object sender, System.EventArgs e)
        {
            if (!initValuesCmd.ArrangeOverview)
            {
                Button b = (Button)sender;
                foreach (KeyValuePair<DeviceAddress, Button> kv in overviewAWGs)
                {
                    if (b.Equals(kv.Value))
                    {
                        switchToPropertyNode(kv.Key, tabPageExplorer);
                    }
                }
            }
        }
        /// <summary>
        /// Stores where inside the button the drag began.
        /// </summary>
        private void Button_MouseDown(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            dragStart = e.Location;
        }

        /// <summary>
        /// Mouse coordinates are relative to the button, so adding the offset from the grab point
        /// keeps that point under the cursor. Example: grabbed at (10,5), cursor now at (14,5), so
        /// the button moves 4 pixels right. Buttons move only in arrange mode with the left button
        /// held.
        /// </summary>
        private void Button_MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Button b = (Button)sender;
            if (((e.Button & MouseButtons.Left) != 0) & initValuesCmd.ArrangeOverview)
            {
                b.Location = new Point(b.Location.X + e.X - dragStart.X, b.Location.Y + e.Y - dragStart.Y);
            }
        }

        /// <summary>
        /// Sorts the value-panel controls into the groups that activateControls toggles, and limits
        /// entry length: two characters for smoke and contamination thresholds, three for
        /// temperatures so that values like -20 or 120 fit.
        /// </summary>
        private void initControls()
        {
            rssControlsSmoke.Add(labelSmokeConcentration);
            rssControlsSmoke.Add(labelRk);
            rssControlsSmoke.Add(labelRkUnit);
            rssControlsTemp.Add(labelTemperature);
            rssControlsTemp.Add(labelTemp);
            rssControlsTemp.Add(labelTempUnit);
            rssControlsSmoke.Add(labelContamination);
            rssControlsSmoke.Add(labelVer);
            rssControlsSmoke.Add(labelVerUnit);
            rssControlsBase.Add(labelThreshold1);
            rssControlsBase.Add(labelThreshold2);
            rssControlsSmoke.Add(textBoxSmokeThreshold1);
            rssControlsSmoke.Add(textBoxSmokeThreshold2);
            rssControlsTemp.Add(textBoxTempThreshold1);
            rssControlsTemp.Add(textBoxTempThreshold2);
            rssControlsSmoke.Add(textBoxContaThreshold1);
            rssControlsSmoke.Add(labelFilter);
            rssControlsSmoke.Add(comboBoxFilterAlgorithm);

            awgRksControls.Add(labelVersion);
            awgRksControls.Add(labelFirmwareVersion);
            awgRksControls.Add(labelVds);
            awgRksControls.Add(labelVdSVal);
            awgRksControls.Add(labelMaster);
            awgRksControls.Add(labelMasterVal);
            awgRksControls.Add(labelTimeMaster);
            awgRksControls.Add(labelTimeMasterVal);
            awgRksControls.Add(labelEasBusTimeout);
            awgRksControls.Add(labelEasBusTimeoutVal);

            textBoxSmokeThreshold1.MaxLength = 2;
            textBoxSmokeThreshold2.MaxLength = 2;
            textBoxTempThreshold1.MaxLength = 3;
            textBoxTempThreshold2.MaxLength = 3;
            textBoxContaThreshold1.MaxLength = 2;
            // Loads the overview picture and places the buttons with the plan path known at this
            // point.
            checkOverviewPlan();
        }

        private void setControlsVisible(List<Control> controls, bool visible)
        {
            foreach (Control c in controls)
            {
                c.Visible = visible;
            }
        }

        /// <summary>
        /// A page counts as shown when it is in the TabControl's Controls; this form hides tab
        /// pages by removing them.
        /// </summary>
        private bool isTabActive(Control.ControlCollection cc, TabPage tp)
        {
            return cc.Contains(tp);
        }
        /// <summary>
        /// Does nothing when the page is already in the wanted state. Controls.Add appends, so the
        /// order of activate calls sets the tab order; ChangePanelValues relies on this to put the
        /// overview first.
        /// </summary>
        private void setTabState(Control.ControlCollection cc, TabPage tp, TabState state)
        {
            if (cc.Contains(tp))
            {
                if (state == TabState.inactive)
                {
                    cc.Remove(tp);
                }
            }
            else
            {
                if (state == TabState.active)
                {
                    cc.Add(tp);
                }
            }
        }

        /// <summary>
        /// Returns at once when the layout type is unchanged, so visibility and tabs are only
        /// rebuilt on a change of device kind.
        /// </summary>
        private void activateControls(DeviceControlsType type)
        {
            if (type == actDeviceControlsType)
                return;
            actDeviceControlsType = type;
            switch (type)
            {
                case DeviceControlsType.None:
                    setControlsVisible(rssControlsBase, false);
                    setControlsVisible(rssControlsTemp, false);
                    setControlsVisible(rssControlsSmoke, false);
                    setControlsVisible(awgRksControls, false);

                    setTabState(tabControlNodeProperties.Controls, tabPageExplorer, TabState.inactive);
                    setTabState(tabControlNodeProperties.Controls, tabPageValues, TabState.inactive);
                    setTabState(tabControlNodeProperties.Controls, tabPagePlan, TabState.inactive);
                    setTabState(tabControlNodeProperties.Controls, tabPageCurve, TabState.inactive);
                    break;
                // The three sensor layouts share the base labels and differ only in which of the
                // smoke and temperature groups are visible.
                case DeviceControlsType.RssSmokeTemp:
                case DeviceControlsType.RssSmoke:
                case DeviceControlsType.RssTemp:
                    setControlsVisible(rssControlsBase, true);
                    switch (type)
                    {
                        case DeviceControlsType.RssSmokeTemp:
                            setControlsVisible(rssControlsSmoke, true);
                            setControlsVisible(rssControlsTemp, true);
                            break;
                        case DeviceControlsType.RssSmoke:
                            setControlsVisible(rssControlsSmoke, true);
                            setControlsVisible(rssControlsTemp, false);
                            break;
                        case DeviceControlsType.RssTemp:
                            setControlsVisible(rssControlsSmoke, false);
                            setControlsVisible(rssControlsTemp, true);
                            break;
                    }
                    setControlsVisible(awgRksControls, false);

                    // Sensors have no Explorer page; Curve is present only when the server enables
                    // curves.
                    setTabState(tabControlNodeProperties.Controls, tabPageExplorer, TabState.inactive);
                    setTabState(tabControlNodeProperties.Controls, tabPageValues, TabState.active);
                    setTabState(tabControlNodeProperties.Controls, tabPagePlan, TabState.active);
                    if (initValuesCmd.ShowCurve)
                    {
                        setTabState(tabControlNodeProperties.Controls, tabPageCurve, TabState.active);
                    }
                    else
                    {
                        setTabState(tabControlNodeProperties.Controls, tabPageCurve, TabState.inactive);
                    }
                    break;
                // RSA sensors get the Values and Plan pages but no measurement controls, curve or
                // explorer.
                case DeviceControlsType.RssRsa:
                    setControlsVisible(rssControlsBase, false);
                    setControlsVisible(rssControlsTemp, false);
                    setControlsVisible(rssControlsSmoke, false);
                    setControlsVisible(awgRksControls, false);

                    setTabState(tabControlNodeProperties.Controls, tabPageCurve, TabState.inactive);
                    setTabState(tabControlNodeProperties.Controls, tabPageExplorer, TabState.inactive);
                    setTabState(tabControlNodeProperties.Controls, tabPageValues, TabState.active);
                    setTabState(tabControlNodeProperties.Controls, tabPagePlan, TabState.active);
                    break;
                case DeviceControlsType.AwgRks:
                    setControlsVisible(rssControlsBase, false);
                    setControlsVisible(rssControlsTemp, false);
                    setControlsVisible(rssControlsSmoke, false);
                    setControlsVisible(awgRksControls, true);

                    // With curves enabled, Values and Plan are removed before Explorer is added
                    // and then re-added, giving the order Explorer, Values, Plan. Without curves
                    // Explorer is removed and Values and Plan keep their places.
                    setTabState(tabControlNodeProperties.Controls, tabPageCurve, TabState.inactive);
                    if (initValuesCmd.ShowCurve)
                    {
                        setTabState(tabControlNodeProperties.Controls, tabPageValues, TabState.inactive);
                        setTabState(tabControlNodeProperties.Controls, tabPagePlan, TabState.inactive);
                        setTabState(tabControlNodeProperties.Controls, tabPageExplorer, TabState.active);
                    }
                    else
                    {
                        setTabState(tabControlNodeProperties.Controls, tabPageExplorer, TabState.inactive);
                    }
                    setTabState(tabControlNodeProperties.Controls, tabPageValues, TabState.active);
                    setTabState(tabControlNodeProperties.Controls, tabPagePlan, TabState.active);
                    break;
            }
            if (tabControlNodeProperties.SelectedTab != null)
                tabControlNodeProperties.SelectedTab.Show(); // Mono leaves hidden the page that moves up when the selected one is removed
        }

        /// <summary>
        /// Shows a flag as the German words for active or inactive.
        /// </summary>
        private void setActiveText(Label label, bool active)
        {
            if (active)
                label.Text = "aktiv";
            else
                label.Text = "inaktiv";
        }

        /// <summary>
        /// Runs once when the form is shown; sets up settings, LEDs, tray, tables and layout, then
        /// starts communication.
        /// </summary>
        private void AWGViewer_Load(object sender, EventArgs e)
        {
            // Settings.Upgrade copies earlier stored user settings; clearing CallUpgrade and
            // saving makes this happen once.
            if (Properties.Settings.Default.CallUpgrade)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.CallUpgrade = false;
                Properties.Settings.Default.Save();
            }

            // The handler's timer drives the header LEDs; AwgLedTick hooks the same timer to flash
            // the overview buttons.
            ledHandler = new LedHandler(ledOperation, ledMalfunction, ledWarning, ledAlarm);
            ledTimer = ledHandler.getTimer();
            ledTimer.Tick += new System.EventHandler(AwgLedTick);

            notifyIcon1.Text = this.Text;
            ((TrayContextMenuStrip)notifyIcon1.ContextMenuStrip).handleAutoStart(regPath);
            initControls();
            // Must be set before initiateConnectionsAndThreads, since incoming batches are
            // marshalled through this delegate.
            UpdatePanel = new ChangePanelValuesDelegate(this.ChangePanelValues);

            eventTable.init(EventTable.TableType.Event, dataGridViewEvent, Properties.Settings.Default.Touch);
            eventTable.addTableButton(ackStr, "AcknowledgeButtons", (int)EventTable.DataIndexes.acknowledge);
            eventTable.addTableButton(supStr, "SuppressButtons", (int)EventTable.DataIndexes.suppress);
            eventTable.addTableButton(todStr, "ToDeviceButtons", (int)EventTable.DataIndexes.device);

            historyTable.init(EventTable.TableType.History, dataGridViewHistory, Properties.Settings.Default.Touch);
            // The history button column is registered under index 4 here, and
            // dataGridViewEvent_CellContentClick recognises history clicks by the same 4; both
            // must agree.
            historyTable.addTableButton(todStr, "ToDeviceButtons", 4);

            explorerTable.init(EventTable.TableType.Explorer, dataGridViewExplorer, Properties.Settings.Default.Touch);
            explorerTable.addTableButton(todStr, "ToDeviceButtons", (int)EventTable.DataIndexes.explorerDevice);

            // Starts with no device panel and no property sub-tabs; the first real selection
            // brings them in.
            activateControls(DeviceControlsType.None);
            textBackColor = textBoxEventMessage.BackColor;

            // Touch mode doubles the heights of tree rows, Ok and Cancel buttons and main tab
            // headers.
            if (Properties.Settings.Default.Touch)
            {
                treeViewDevices.ItemHeight *= 2;
                flowLayoutPanelOkCancel.Height += buttonOk.Height;
                buttonOk.Height *= 2;
                buttonCancel.Height *= 2;
                tabControlMain.ItemSize = new Size(tabControlMain.ItemSize.Width, tabControlMain.ItemSize.Height * 2);
            }
            initCurve();
            initiateConnectionsAndThreads();
            // Until the server sends an InitValuesCmd only the Events tab is shown;
            // ChangePanelValues then adds History, Properties and possibly the overview.
            setTabState(tabControlMain.Controls, tabPageOverview, TabState.inactive);
            setTabState(tabControlMain.Controls, tabPageEvents, TabState.active);
            setTabState(tabControlMain.Controls, tabPageHistory, TabState.inactive);
            setTabState(tabControlMain.Controls, tabPageProperties, TabState.inactive);
            tabControlMain.SelectedTab.Show(); // Mono leaves hidden the page that moves up when the selected one is removed

            this.AutoScroll = true;
        }

        /// <summary>
        /// Puts the reading text in the banner, then starts communication, whose batches replace
        /// it.
        /// </summary>
        private void initiateConnectionsAndThreads()
        {
            textBoxEventMessage.Text = initializeString;
            communication.startCommunication();
        }

        private void terminateConnectionsAndThreads()
        {
            communication.terminateConnectionsAndThreads();
        }

        /// <summary>
        /// Stops communication and empties the three tables and the tree; the display call with no
        /// data and no selection turns the property panel back to None.
        /// </summary>
        private void reInitializeConnectionsAndThreads()
        {
            communication.endCommunication();
            eventTable.Clear();
            historyTable.Clear();
            explorerTable.Clear();
            treeViewDevices.Nodes.Clear();
            lastSelectedTreeNodeData = null;
            displayActTreeMuxPdoData(null, 0, false);
        }

        /// <summary>
        /// Stops communication threads when the window closes, whatever the reason for closing.
        /// </summary>
        private void AWGViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            terminateConnectionsAndThreads();
        }

        /// <summary>
        /// Called from communication threads; Control.Invoke runs ChangePanelValues on the UI
        /// thread and blocks the caller until it returns. args holds the delegate's arguments, the
        /// PanelValues batch.
        /// </summary>
        public void invokeChanges(Object[] args)
        {
            this.dataGridViewEvent.Invoke(this.UpdatePanel, args);
        }
        /// <summary>
        /// Data of the selected tree node whichever tab is showing; null when nothing is selected.
        /// </summary>
        private MuxPdoData getActTreeMuxPdoData()
        {
            if (treeViewDevices.SelectedNode != null)
            {
                return (MuxPdoData)treeViewDevices.SelectedNode.Tag;
            }
            return null;
        }

        /// <summary>
        /// Same as getActTreeMuxPdoData but null unless the Properties tab is in front, so it tells
        /// what is actually on screen.
        /// </summary>
        private MuxPdoData getActDisplayMuxPdoData()
        {
            if ((tabControlMain.SelectedTab == tabPageProperties) && (treeViewDevices.SelectedNode != null))
            {
                return (MuxPdoData)treeViewDevices.SelectedNode.Tag;
            }
            return null;
        }
        /// <summary>
        /// Refreshes the property panel. A null changedMuxData means a full refresh after a
        /// selection change, tab change or tree rebuild; otherwise muxId names the frame that
        /// changed. selectionChanged triggers reloads that are not needed for plain updates.
        /// </summary>
        private void displayActTreeMuxPdoData(MuxPdoData changedMuxData, MuxPdoFrame muxId, bool selectionChanged)
        {
            MuxPdoData actDisplayMuxPdoData = getActDisplayMuxPdoData();
            if (actDisplayMuxPdoData == null)
            {
                // With the Properties tab hidden, the editors for the selected node are still kept
                // in step, so they hold current values when the tab is opened.
                if (getActTreeMuxPdoData() != null)
                {
                    if ((muxId == MuxPdoFrame.RssThresholdData) || (muxId == MuxPdoFrame.RssThresholdData2))
                    {
                        initThresholds();
                    }
                    if ((muxId == MuxPdoFrame.StateOutput2) || (changedMuxData == null))
                    {
                        initValues();
                    }
                }
            }

            //*** not displayed ***
            if ((changedMuxData != null) && ((changedMuxData != actDisplayMuxPdoData) &&
                                             (!changedMuxData.isSensorOf(actDisplayMuxPdoData))))
            {
                // Updates for a device that is neither the one shown nor one of its sensors are
                // dropped.
                return;
            }
            //**** not relevant tab active
            if (changedMuxData != null)
            {
                // Drops updates the open sub-tab can't show: the plan never changes on events, the
                // curve only takes process data, the values page only state, threshold and process
                // frames. Explorer passes every frame.
                if (((tabControlNodeProperties.SelectedTab == tabPagePlan)) ||
                   ((tabControlNodeProperties.SelectedTab == tabPageCurve) && ((muxId != MuxPdoFrame.RssProcessData) && muxId != MuxPdoFrame.RssProcessData2)) ||
                   ((tabControlNodeProperties.SelectedTab == tabPageValues) && ((muxId != MuxPdoFrame.StateOutput2) &&
                                                                                (muxId != MuxPdoFrame.RssThresholdData) &&
                                                                                (muxId != MuxPdoFrame.RssThresholdData2) &&
                                                                                (muxId != MuxPdoFrame.RssProcessData) &&
                                                                                (muxId != MuxPdoFrame.RssProcessData2))))
                {
                    return;
                }
            }
            //*** display is possible here

            if (actDisplayMuxPdoData != null)
            {
                // State-output frames and full refreshes reload the active check box, device type
                // text and editor enable state.
                if ((muxId == MuxPdoFrame.StateOutput2) || (changedMuxData == null))
                {
                    initValues();
                }

                DeviceAddress devAddr = actDisplayMuxPdoData.getDeviceAddress();
                labelLocation.Text = actDisplayMuxPdoData.getLocation();

                // Sensor branch: picks the layout by sensor type, with smoke plus temperature as
                // the fallback for any other type.
                if (devAddr.devId == MuxDevId.RssDevId)
                {
                    if (selectionChanged)
                    {
                        initThresholds();
                    }

                    RsDeviceType deviceType = actDisplayMuxPdoData.getRssDeviceType();
                    switch (deviceType)
                    {
                        case RsDeviceType.RsDeviceRsSmoke:
                            activateControls(DeviceControlsType.RssSmoke);
                            break;
                        case RsDeviceType.RsDeviceRsThermo:
                            activateControls(DeviceControlsType.RssTemp);
                            break;
                        case RsDeviceType.RsDeviceRsa:
                            activateControls(DeviceControlsType.RssRsa);
                            break;
                        default:
                            activateControls(DeviceControlsType.RssSmokeTemp);
                            break;
                    }
                    RssProcessData rssData = actDisplayMuxPdoData.getRssProcessData();
                    RssThresholdData rssThresholdData = actDisplayMuxPdoData.getRssThresholdData();
                    labelSmokeConcentration.Text = actDisplayMuxPdoData.getRssProcessData().smokeConcentration + "";
                    // Each reading is coloured against the device's own two levels by
                    // EventTable.getValueColor.
                    labelSmokeConcentration.ForeColor = EventTable.getValueColor(rssData.smokeConcentration,
                        rssThresholdData.SmokeConcentrationLevel1, rssThresholdData.SmokeConcentrationLevel2);

                    labelTemperature.Text = actDisplayMuxPdoData.getRssProcessData().temperature + "";
                    labelTemperature.ForeColor = EventTable.getValueColor(rssData.temperature,
                        rssThresholdData.TemperatureLevel1, rssThresholdData.TemperatureLevel2);

                    labelContamination.Text = actDisplayMuxPdoData.getRssProcessData().contamination + "";
                    labelContamination.ForeColor = EventTable.getValueColor(rssData.contamination,
                        rssThresholdData.ContaminationLevel1, 101);

                    // Threshold and state frames reload the editors, overwriting any text the user
                    // has typed for this device.
                    switch (muxId)
                    {
                        case MuxPdoFrame.StateOutput2:
                        case MuxPdoFrame.RssThresholdData:
                        case MuxPdoFrame.RssThresholdData2:
                            initThresholds();
                            break;
                        default:
                            break;
                    }
                    // A newly selected sensor on the Curve page gets an empty chart, its location
                    // as title, and a fresh load.
                    if (selectionChanged)
                    {
                        if (tabControlNodeProperties.SelectedTab == tabPageCurve)
                        {
                            curveHelper.clearCurve();
                            setCurveTitle();
                            showCurve();
                        }
                    }
                    // Firmware is read from the parent unit, found through the virtual address
                    // built from the sensor address; below 2.1 the filter selector is hidden.
                    DeviceAddress virt = DeviceAddress.buildVirtualAddress(devAddr);
                    MuxPdoData muxPdoData = communication.getAvailableMuxPdoData(virt);
                    if (!muxPdoData.isVersionGreaterEqual(2, 1))
                    {
                        labelFilter.Visible = false;
                        comboBoxFilterAlgorithm.Visible = false;
                    }
                }
                else
                {
                    // Unit branch: shows firmware, VdS and master flags; time master and bus
                    // timeout need firmware 2.1 or later.
                    activateControls(DeviceControlsType.AwgRks);

                    labelVersion.Text = actDisplayMuxPdoData.getFirmwareVersion();
                    setActiveText(labelVdSVal, actDisplayMuxPdoData.isVdSModeActive());
                    setActiveText(labelMasterVal, actDisplayMuxPdoData.isMaster());
                    if (actDisplayMuxPdoData.isVersionGreaterEqual(2, 1))
                    {
                        labelTimeMaster.Visible = true;
                        labelTimeMasterVal.Visible = true;
                        setActiveText(labelTimeMasterVal, actDisplayMuxPdoData.isTimeMaster());
                        // Bus timeout is shown only on the master unit.
                        labelEasBusTimeout.Visible = actDisplayMuxPdoData.isMaster();
                        labelEasBusTimeoutVal.Visible = actDisplayMuxPdoData.isMaster();
                        // A timeout of 0 shows the default heartbeat timeout instead. Example: 0
                        // gives the default constant followed by " [s]", 30 gives "30 [s]".
                        if (actDisplayMuxPdoData.getEasBusTimeout() == 0)
                        {
                            labelEasBusTimeoutVal.Text = CommunicationHandler.HEART_BEAT_DEFAULT_TIMEOUT + "";

                        }
                        else
                        {
                            labelEasBusTimeoutVal.Text = actDisplayMuxPdoData.getEasBusTimeout() + "";
                        }
                        labelEasBusTimeoutVal.Text += " [s]";
                    }
                    else
                    {
                        labelTimeMaster.Visible = false;
                        labelTimeMasterVal.Visible = false;
                        labelEasBusTimeout.Visible = false;
                        labelEasBusTimeoutVal.Visible = false;
                    }
                    //** explorer ***
                    if ((tabControlNodeProperties.SelectedTab == tabPageExplorer))
                    {
                        if (selectionChanged)
                        {
                            explorerTable.Clear();
                            explorerTable.setTKS(actDisplayMuxPdoData.getHardwareType() == HardwareType.TKS);
                            foreach (KeyValuePair<string, MuxPdoData> kv in actDisplayMuxPdoData.rssDevices)
                            {
                                if (!kv.Value.isRsa())
                                {
                                    ExplorerData e = new ExplorerData(kv.Value);
                                    explorerTable.addPerSensor(e.getDataRow(dtExplorer));
                                }
                            }
                        }
                        else
                        {
                            if (changedMuxData.isSensorOf(actDisplayMuxPdoData))
                            {
                                DeviceAddress changed = (DeviceAddress)changedMuxData.getDeviceAddress();
                                MuxPdoData rssData = actDisplayMuxPdoData.getRssMuxPdo(changed);
                                if (rssData != null)
                                {
                                    if (!rssData.isRsa())
                                    {
                                        ExplorerData e = new ExplorerData(rssData);
                                        explorerTable.replacePerSensor(e.getDataRow(dtExplorer));
                                    }
                                }
                            }
                        }
                    }
                    //** explorer ***
                }
            }
            else
            {
                // No device on screen, so no layout and no property sub-tabs.
                activateControls(DeviceControlsType.None);
            }
        }

        /// <summary>
        /// Checks the previous node for unsaved edits before displaying the new one, because the
        /// display call reloads the editors from the new node and would discard the typed values.
        /// </summary>
        private void treeViewDevices_AfterSelect(object sender, TreeViewEventArgs e)
        {
            MuxPdoData muxPdoData = (MuxPdoData)e.Node.Tag;
            Console.Out.WriteLine(DateTime.Now + " TreeSelection " + muxPdoData.getLogicalAddress());
            if (lastSelectedTreeNodeData != null)
            {
                checkValueChanged(lastSelectedTreeNodeData);
            }

            displayActTreeMuxPdoData(null, 0, true);
            lastSelectedTreeNodeData = muxPdoData;
            checkPlan();
            checkMenuToolbar();
        }
        /// <summary>
        /// Applies one batch from the communication side. Each part may be null, meaning nothing of
        /// that kind changed. Order: event rows, history rows, banner and LEDs, settings, overview
        /// devices, termination, device tree, change events, then a possible full restart.
        /// </summary>
        private void ChangePanelValues(PanelValues pv)
        {
            SortedDictionary<string, MuxPdoData> devices = pv.getDevices();
            List<EventListData> removeList = pv.getRemoveList();
            List<EventListData> addList = pv.getAddList();
            List<EventListData> historyAddList = pv.getHistoryAddList();
            List<EventListData> historyRemoveList = pv.getHistoryRemoveList();
            bool? initialized = pv.getInitialized();
            string terminate = pv.getTerminationText();
            List<MuxEvent> muxEvents = pv.getMuxEvents();
            bool clear = pv.getClearDisplay();
            InitValuesCmd setInitValuesCmd = pv.getInitValuesCmd();
            SlaveValuesCmd setSlaveValuesCmd = pv.getSlaveValuesCmd();
            try
            {
                // Removals come first, so a batch that moves an event is applied in order.
                if (removeList != null)
                {
                    lock (serverValsLock)
                    {
                        foreach (EventListData tl in removeList)
                        {
                            // The row is built from the event data only to identify it;
                            // eventTable.Remove finds and deletes the matching entry.
                            DataRow dr = tl.getDataRow(dtEvent, adapterProps);
                            eventTable.Remove(dr);
                        }
                    }
                }
                if (addList != null)
                {
                    try
                    {
                        lock (serverValsLock)
                        {
                            bool actualizeTrayIcon = false;
                            foreach (EventListData el in addList)
                            {
                                DataRow dr = el.getDataRow(dtEvent, adapterProps);
                                // addPerEventBit returns the grid row index, used to set which
                                // buttons in that row can be clicked: acknowledge and suppress
                                // depend on the event and the device's VdS mode, To-device on the
                                // event.
                                int idx = eventTable.addPerEventBit(dr);
                                MuxPdoData av = (MuxPdoData)dr[(int)EventTable.DataIndexes.mux];
                                EventListData ev = (EventListData)dr[(int)EventTable.DataIndexes.data];
                                DataGridViewDisableButtonCell ack = (DataGridViewDisableButtonCell)dataGridViewEvent.Rows[idx].Cells["AcknowledgeButtons"];
                                ack.Enabled = ev.hasAcknowledgeAndSuppress(av.isVdSModeActive());
                                DataGridViewDisableButtonCell sup = (DataGridViewDisableButtonCell)dataGridViewEvent.Rows[idx].Cells["SuppressButtons"];
                                sup.Enabled = ev.hasAcknowledgeAndSuppress(av.isVdSModeActive());
                                DataGridViewDisableButtonCell dev = (DataGridViewDisableButtonCell)dataGridViewEvent.Rows[idx].Cells["ToDeviceButtons"];
                                dev.Enabled = ev.hasToDevice();
                                actualizeTrayIcon = true;
                            }
                            // Once per batch with new events, not per event, the tray menu's
                            // recoverApplication is called.
                            if (actualizeTrayIcon)
                            {
                                ((TrayContextMenuStrip)notifyIcon1.ContextMenuStrip).recoverApplication();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }

                if (historyRemoveList != null)
                {
                    lock (serverValsLock)
                    {
                        foreach (EventListData tl in historyRemoveList)
                        {
                            DataRow dr = tl.getDataRow(dtHistory, adapterProps);
                            historyTable.Remove(dr);
                        }
                    }
                }
                if (historyAddList != null)
                {
                    try
                    {
                        lock (serverValsLock)
                        {
                            foreach (EventListData el in historyAddList)
                            {
                                // History rows are added by time; the table is then capped at 5000
                                // entries and its highest row selected.
                                DataRow dr = el.getDataRow(dtHistory, adapterProps);
                                int idx = historyTable.addPerTime(dr);
                                DataGridViewDisableButtonCell ack = (DataGridViewDisableButtonCell)dataGridViewHistory.Rows[idx].Cells["ToDeviceButtons"];
                                ack.Enabled = true;
                            }
                            historyTable.limitEntries(5000);
                            historyTable.selectHighestRow();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Out.WriteLine(DateTime.Now + " history " + e);
                        throw e;
                    }
                }
                // The first unsuppressed row in table order decides the banner and tray icon;
                // every row, suppressed or not, marks its type for the LEDs. Example: rows
                // [suppressed alarm, warning] give a yellow warning banner while both alarm and
                // warning flags go to the LEDs.
                int actSelectRow = -1;
                bool[] eventTypes = new bool[(int)MuxDevice.EventType.NrEventTypes];
                for (int i = 0; i < dtEvent.Rows.Count; i++)
                {
                    EventListData elem = (EventListData)dtEvent.Rows[i][(int)EventTable.DataIndexes.data];
                    if ((!elem.getSuppressed()) && (actSelectRow == -1))
                    {
                        actSelectRow = i;
                    }
                    eventTypes[(int)elem.getEventType()] = true;
                }
                ledHandler.newLedState(eventTypes);
                bool soundActive = false;
                if (actSelectRow >= 0)
                {
                    notifyIcon1.Icon = (Icon)dtEvent.Rows[actSelectRow][(int)EventTable.DataIndexes.icon];
                    switch ((int)dtEvent.Rows[actSelectRow][(int)EventTable.DataIndexes.typeIdx])
                    {
                        // Only an alarm at the head can start the sound, and only with the
                        // alarm-sound setting on.
                        case (int)MuxDevice.EventType.Alarm:
                            textBoxEventMessage.BackColor = Color.Red;
                            if (Properties.Settings.Default.AlarmSound)
                            {
                                soundActive = true;
                            }
                            break;
                        case (int)MuxDevice.EventType.Warning:
                        case (int)MuxDevice.EventType.Event:
                            textBoxEventMessage.BackColor = Color.Yellow;
                            break;
                        case (int)MuxDevice.EventType.ComMalfunction:
                            textBoxEventMessage.BackColor = Color.OrangeRed;
                            break;
                        case (int)MuxDevice.EventType.Malfunction:
                            textBoxEventMessage.BackColor = Color.Orange;
                            break;
                        // Any other type keeps the form icon and the designer banner colour.
                        default:
                            notifyIcon1.Icon = this.Icon;
                            textBoxEventMessage.BackColor = textBackColor;
                            break;
                    }
                    textBoxEventMessage.Text = MuxDevice.getEventText((MuxDevice.EventType)dtEvent.Rows[actSelectRow][(int)EventTable.DataIndexes.typeIdx]);
                }
                else
                {
                    notifyIcon1.Icon = this.Icon;
                    textBoxEventMessage.BackColor = Color.Green;
                    textBoxEventMessage.ForeColor = Color.Black;
                    textBoxEventMessage.Text = "Keine aktiven Meldungen";
                }
                // Sound is started or stopped on every batch, so it ends as soon as no alarm heads
                // the list.
                if (soundActive)
                {
                    sound.play();
                }
                else
                {
                    sound.stop();
                }
                // While values are not initialized the banner shows the reading text; a green
                // background is replaced by the designer colour with gray text, but event colours
                // stay.
                if (initialized != null)
                {
                    valuesInitialized = (bool)initialized;
                    if (!(bool)initialized)
                    {
                        textBoxEventMessage.Text = initializeString;
                        if (textBoxEventMessage.BackColor == Color.Green)
                        {
                            textBoxEventMessage.BackColor = textBackColor;
                            textBoxEventMessage.ForeColor = Color.Gray;

                        }
                    }
                }
                // The first server settings reveal the History and Properties tabs, which Load
                // removed.
                if (setInitValuesCmd != null)
                {
                    this.initValuesCmd = setInitValuesCmd;
                    if (!isTabActive(tabControlMain.Controls, tabPageHistory))
                    {
                        setTabState(tabControlMain.Controls, tabPageHistory, TabState.active);
                        setTabState(tabControlMain.Controls, tabPageProperties, TabState.active);
                    }
                    if (!setInitValuesCmd.ShowOverview)
                    {
                        setTabState(tabControlMain.Controls, tabPageOverview, TabState.inactive);
                    }
                    else if (!isTabActive(tabControlMain.Controls, tabPageOverview))
                    {
                        setTabState(tabControlMain.Controls, tabPageEvents, TabState.inactive);
                        setTabState(tabControlMain.Controls, tabPageHistory, TabState.inactive);
                        setTabState(tabControlMain.Controls, tabPageProperties, TabState.inactive);

                        setTabState(tabControlMain.Controls, tabPageOverview, TabState.active);
                        setTabState(tabControlMain.Controls, tabPageEvents, TabState.active);
                        setTabState(tabControlMain.Controls, tabPageHistory, TabState.active);
                        setTabState(tabControlMain.Controls, tabPageProperties, TabState.active);
                        tabControlMain.SelectedTab = tabPageOverview;
                        checkMenuToolbar();
                    }

                    // The store-positions button is shown only in arrange mode.
                    buttonStoreOverview.Visible = setInitValuesCmd.ArrangeOverview;
                    // The curve builder is created on the first settings batch; later batches only
                    // update its connection string.
                    if (curveBuilder == null)
                    {
                        curveBuilder = new CurveBuilder(null, setInitValuesCmd.ConnectionString,
                                setInitValuesCmd.ShowCurve, 0, 0,
                                setInitValuesCmd.DbDelTimeout, this, true);
                        curveHelper.setCurveBuilder(curveBuilder);
                    }
                    curveBuilder.changeConnectionString(setInitValuesCmd.ConnectionString);
                    // The plan path may have changed, so the overview picture is reloaded and the
                    // buttons placed again.
                    checkOverviewPlan();
                    curveHelper.setDbDelTimeout(setInitValuesCmd.DbDelTimeout);
                }
                // New overview device data resizes the window from the stored size and places the
                // buttons.
                if (setSlaveValuesCmd != null)
                {
                    this.slaveValuesCmd = setSlaveValuesCmd;
                    displayOverviewAWGs(DisplayReason.init);
                }
                // A non-empty termination text brings the window back, shows the text as an error
                // and closes the form.
                if ((terminate != null) && (terminate.Length > 0))
                {
                    ((TrayContextMenuStrip)notifyIcon1.ContextMenuStrip).recoverApplication();
                    MessageBox.Show(this, terminate, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                }

                // Rebuilds the tree from scratch: only unit entries with live data become top
                // nodes, and each unit's sensors with live data become its children.
                if (devices != null)
                {
                    treeViewDevices.Nodes.Clear();
                    lastSelectedTreeNodeData = null;
                    foreach (KeyValuePair<string, MuxPdoData> kv in devices)
                    {
                        if ((kv.Value.getDeviceAddress().devId == MuxDevId.VirtualDevId) && (!kv.Value.isOnlyHistoryData()))
                        {
                            DeviceAddress awgDevAddr = (DeviceAddress)kv.Value.getDeviceAddress();
                            // The address is padded to three digits with leading zeros. Example:
                            // macId 7 gives "[007] " followed by the hardware string.
                            string awgName = "[" + String.Format("{0,3:D3}", awgDevAddr.macId) + "] " + kv.Value.getHardwareString();
                            string awgLoc = ": ";
                            TreeNode awgTreeNode = treeViewDevices.Nodes.Add(awgName + awgLoc + kv.Value.getLocation());
                            awgTreeNode.Tag = kv.Value;
                            awgTreeNode.ImageKey = kv.Value.getHardwareString();
                            awgTreeNode.SelectedImageKey = kv.Value.getHardwareString();
                            if (kv.Value.isMaster())
                            {
                                // setOverviewMaster changes only buttons that already exist.
                                setOverviewMaster(awgDevAddr, true);
                            }
                            foreach (KeyValuePair<string, MuxPdoData> kv2 in kv.Value.rssDevices)
                            {
                                MuxPdoData muxData = kv2.Value;
                                DeviceAddress rssDevAddr = (DeviceAddress)muxData.getDeviceAddress();
                                string rssTypeStr = muxData.getHardwareString();
                                if (!muxData.isOnlyHistoryData())
                                {
                                    // Sensor ids are padded to two digits. The insert position is
                                    // the sensor id capped at the current child count, e.g. sensor
                                    // 5 with two children already present goes to index 2, the
                                    // end.
                                    string rssName = "[" + String.Format("{0,2:D2}", rssDevAddr.sensorId) + "] " + rssTypeStr;
                                    TreeNode rssTreeNode = awgTreeNode.Nodes.Insert(Math.Min(rssDevAddr.sensorId, awgTreeNode.Nodes.Count), rssName + awgLoc + muxData.getLocation());
                                    rssTreeNode.Tag = muxData;
                                    rssTreeNode.ImageKey = rssTypeStr;
                                    rssTreeNode.SelectedImageKey = rssTypeStr;
                                }
                            }
                        }
                        // Runs after each unit is added; with the tree just cleared no node is
                        // selected, so the property panel falls back to None.
                        displayActTreeMuxPdoData(null, 0, false);
                    }
                    devices = null;
                    Console.Out.WriteLine(DateTime.Now + " Actualized tree");
                }
                // Each change event is routed separately, so the filtering in
                // displayActTreeMuxPdoData applies per frame.
                if (muxEvents != null)
                {
                    foreach (MuxEvent e in muxEvents)
                    {
                        displayActTreeMuxPdoData(e.changedMuxData, e.muxId, false);
                    }
                }
                // A clear request restarts communication and empties every view.
                if (clear)
                {
                   reInitializeDisplay();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Stops and restarts communication, emptying tables and tree in between.
        /// </summary>
        public void reInitializeDisplay()
        {
            reInitializeConnectionsAndThreads();
            initiateConnectionsAndThreads();
        }

        /// <summary>
        /// Depth-first search that returns the first node, parent before children, whose adapter,
        /// mac and sensor ids match; the device id part of the address is not compared.
        /// </summary>
        private TreeNode getNode(TreeNodeCollection nodes, DeviceAddress devAddr)
        {
            foreach (TreeNode tn in nodes)
            {
                if ((devAddr.adapterId == ((MuxPdoData)tn.Tag).getDeviceAddress().adapterId) && (devAddr.macId == ((MuxPdoData)tn.Tag).getDeviceAddress().macId) && (devAddr.sensorId == ((MuxPdoData)tn.Tag).getDeviceAddress().sensorId))
                {
                    return tn;
                }
                if (tn.Nodes != null)
                {
                    TreeNode found = getNode(tn.Nodes, devAddr);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public void decodeUserManagementCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {
            userManagement.decodeCmdMsg(canMsg, ci);
        }

        /// <summary>
        /// Null is ignored; the lock keeps the list stable while ChangePanelValues builds rows from
        /// it.
        /// </summary>
        public void addAdapterProperties(AdapterProperties ap)
        {
            if (ap != null)
            {
                lock (serverValsLock)
                {
                    adapterProps.Add(ap);
                }
            }
        }

        /// <summary>
        /// Local flag set: the plans folder beside the program; otherwise the server's path as
        /// given, which must end with a separator because callers append file names by string
        /// concatenation.
        /// </summary>
        private string getPlanPath()
        {
            string path = defaultPlanPath;
            if (!initValuesCmd.IsPlanPathLocal)
            {
                path = initValuesCmd.PlanPath;
            }
            return path;
        }

        /// <summary>
        /// Shared by the event, history and explorer grids. The column Tag holds the data index of
        /// a button column, -1 for other columns; negative row indexes are header clicks and are
        /// ignored.
        /// </summary>
        private void dataGridViewEvent_CellContentClick(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataGridView dataGridView = (DataGridView)sender;
                int index = dataGridView.Columns[e.ColumnIndex].Tag is int ? (int)dataGridView.Columns[e.ColumnIndex].Tag : -1;
                DataRow row = ((DataRowView)dataGridView.Rows[e.RowIndex].DataBoundItem).Row;
                Console.Out.WriteLine(DateTime.Now + " CellClick button column: " + index);
                if (dataGridView.Equals(dataGridViewEvent))
                {
                    // Acknowledge and suppress need an operator login; suppress sends the same
                    // action with its flag set.
                    if ((index == (int)EventTable.DataIndexes.acknowledge) || (index == (int)EventTable.DataIndexes.suppress))
                    {
                        Console.Out.WriteLine(DateTime.Now + " " + row[(int)EventTable.DataIndexes.text]);
                        if (LoginDialog.isUserLoggedIn(UserManagement.UserLevel.UserOperator, userManagement, this, Properties.Settings.Default.Touch))
                        {
                            MuxPdoData availableMuxPdoData = (MuxPdoData)row[(int)EventTable.DataIndexes.mux];
                            EventListData eventData = (EventListData)row[(int)EventTable.DataIndexes.data];
                            bool ackAndSuppr = false;
                            if (index == (int)EventTable.DataIndexes.suppress)
                            {
                                ackAndSuppr = true;
                            }
                            communication.sendEventAction(ackAndSuppr, eventData, availableMuxPdoData);
                        }
                    }
                }
                // To-device buttons: the event and history grids keep the device in the mux cell,
                // the explorer in its own cell.
                if ((dataGridView.Equals(dataGridViewHistory) && (index == 4)) ||
                    (dataGridView.Equals(dataGridViewEvent) && (index == (int)EventTable.DataIndexes.device)) ||
                    (dataGridView.Equals(dataGridViewExplorer) && (index == (int)EventTable.DataIndexes.explorerDevice)))
                {
                    MuxPdoData availableMuxPdoData = null;
                    if (dataGridView.Equals(dataGridViewEvent))
                    {
                        availableMuxPdoData = (MuxPdoData)row[(int)EventTable.DataIndexes.mux];
                    }
                    if (dataGridView.Equals(dataGridViewHistory))
                    {
                        availableMuxPdoData = (MuxPdoData)row[(int)EventTable.DataIndexes.mux];
                    }
                    if (dataGridView.Equals(dataGridViewExplorer))
                    {
                        availableMuxPdoData = (MuxPdoData)row[(int)EventTable.DataIndexes.explorerMux];
                    }
                    DeviceAddress devAddr = availableMuxPdoData.getDeviceAddress();
                    // Sensors open on the Curve page when the setting for that grid asks for it;
                    // all other cases go to the Values page.
                    if (devAddr.devId == MuxDevId.RssDevId)
                    {
                        if ((dataGridView.Equals(dataGridViewEvent) && Properties.Settings.Default.EventTargetCurve) ||
                            (dataGridView.Equals(dataGridViewHistory) && Properties.Settings.Default.EventTargetCurve) ||
                            (dataGridView.Equals(dataGridViewExplorer) && Properties.Settings.Default.ExplorerTargetCurve))
                        {
                            switchToPropertyNode(devAddr, tabPageCurve);
                            return;
                        }
                    }
                    switchToPropertyNode(devAddr, tabPageValues);
                }
            }
        }

        /// <summary>
        /// Selects the Properties tab first, then the node, then the sub-tab, each firing its
        /// change handler. If the wanted sub-tab is not present, such as Curve with curves
        /// disabled, the current one stays.
        /// </summary>
        private void switchToPropertyNode(DeviceAddress devAddr, TabPage tabPage)
        {
            TreeNode tn = getNode(treeViewDevices.Nodes, devAddr);
            if (tn != null)
            {
                tabControlMain.SelectedTab = tabPageProperties;
                treeViewDevices.SelectedNode = tn;
                tn.Expand();
                if ((tabPage != null) && (tabControlNodeProperties.Controls.Contains(tabPage)))
                {
                    tabControlNodeProperties.SelectedTab = tabPage;
                }
            }
        }

        /// <summary>
        /// Null checks the selected node. Yes tries to save, and reverts the editors if saving
        /// fails; No reverts; closing the box leaves the edits in place.
        /// </summary>
        private void checkValueChanged(MuxPdoData actTreeMuxPdoData)
        {
            //** check unsaved data of last selected node ***
            if (wasUserValueChanged(actTreeMuxPdoData))
            {
                DialogResult result = MessageBox.Show(this, "Werte wurden verändert." + "\n\n" + "Aktuelle Änderungen speichern?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                switch (result)
                {
                    case DialogResult.Yes:
                        if (!performOkAction(actTreeMuxPdoData))
                        {
                            performCancelAction();
                        }
                        break;
                    case DialogResult.No:
                        performCancelAction();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Base path of the selected device's plan files, without extension: plan folder plus the
        /// device location. Example: location "Hall 2" gives the plans folder followed by "Hall 2".
        /// Null unless the Plan or Values page is showing and the folder exists.
        /// </summary>
        private string getLocationNamePath()
        {
            MuxPdoData availableMuxPdoData = getActTreeMuxPdoData();
            if ((tabControlMain.SelectedTab == tabPageProperties))
            {
                if ((tabControlNodeProperties.SelectedTab == tabPagePlan) ||
                    (tabControlNodeProperties.SelectedTab == tabPageValues))
                {
                    {
                        if ((availableMuxPdoData != null) && Directory.Exists(getPlanPath()))
                        {
                            return getPlanPath() + availableMuxPdoData.getLocation();
                        }
                    }
                }
            }
            return null;
        }

        private void setCurveTitle()
        {
            MuxPdoData amd = getActTreeMuxPdoData();
            if (tabControlMain.SelectedTab == tabPageProperties)
            {
                if (tabControlNodeProperties.SelectedTab == tabPageCurve)
                {
                    if (amd != null)
                    {
                        curveHelper.setTitle(amd.getLocation());
                    }
                }
            }
        }

        /// <summary>
        /// A .jpg is preferred over a .bmp; the Values page shows the same picture only when the
        /// server enables it there. The PDF button depends only on whether a .pdf with the same
        /// base exists.
        /// </summary>
        private void checkPlan()
        {
            string imgBase = getLocationNamePath();
            if (imgBase != null)
            {
                string jpgFile = imgBase + ".jpg";
                string bmpFile = imgBase + ".bmp";
                string pdfFile = imgBase + ".pdf";
                pictureBoxValuesPlan.SizeMode = PictureBoxSizeMode.Zoom;
                try
                {
                    if (File.Exists(jpgFile))
                    {
                        pictureBoxPlan.Load(jpgFile);
                        pictureBoxPlan.Visible = true;
                        if (initValuesCmd.ValuesPlan)
                        {
                            pictureBoxValuesPlan.Load(jpgFile);
                            pictureBoxValuesPlan.Visible = true;
                        }
                        else
                        {
                            pictureBoxValuesPlan.Visible = false;
                        }
                    }
                    else if (File.Exists(bmpFile))
                    {
                        pictureBoxPlan.Load(bmpFile);
                        pictureBoxPlan.Visible = true;
                        if (initValuesCmd.ValuesPlan)
                        {
                            pictureBoxValuesPlan.Load(bmpFile);
                            pictureBoxValuesPlan.Visible = true;
                        }
                        else
                        {
                            pictureBoxValuesPlan.Visible = false;
                        }
                    }
                    else
                    {
                        pictureBoxPlan.Visible = false;
                        pictureBoxValuesPlan.Visible = false;
                    }
                    if (File.Exists(pdfFile))
                    {
                        buttonPdf.Enabled = true;
                    }
                    else
                    {
                        buttonPdf.Enabled = false;
                    }
                }
                catch (Exception e)
                {
                    // A file that can't be read hides the plan picture; other errors are rethrown.
                    if (e is System.IO.IOException)
                    {
                        Console.Out.WriteLine(DateTime.Now + " file " + jpgFile + " / " + bmpFile + " not found");
                        pictureBoxPlan.Visible = false;
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
            else
            {
                pictureBoxPlan.Visible = false;
                pictureBoxValuesPlan.Visible = false;
                buttonPdf.Enabled = false;
            }
        }

        /// <summary>
        /// Loads the first of the four overview picture names that exists in the plan folder, then
        /// repositions the buttons, because their coordinates depend on whether a picture is shown.
        /// </summary>
        private void checkOverviewPlan()
        {
            string[] overviewPaths = {"BaseOverviewAreaPicture.jpg", "BaseOverviewAreaPicture.bmp", "Overview.jpg", "Overview.bmp" };
            string[] imgPaths = new string[overviewPaths.Length];
            for(int i = 0; i < overviewPaths.Length; i++)
            {
                imgPaths[i] = getPlanPath() + overviewPaths[i];
            }
            pictureBoxOverview.Visible = false;
            try
            {
                for (int i = 0; i < overviewPaths.Length; i++)
                {
                    if (File.Exists(imgPaths[i]))
                    {
                        pictureBoxOverview.Load(imgPaths[i]);
                        pictureBoxOverview.Visible = true;
                        break;
                    }
                }
                displayOverviewAWGs(DisplayReason.actualize);
            }
            catch (Exception e)
            {
                if (e is System.IO.IOException)
                {
                    Console.Out.WriteLine(DateTime.Now + " file " + imgPaths[0] + " / " + imgPaths[1] + " / " + imgPaths[2] + " / " + imgPaths[3] + " not found");
                    pictureBoxOverview.Visible = false;
                }
                else
                {
                    throw e;
                }
            }
        }
        private void resetCurveValues()
        {
            curveHelper.resetCurveValues();
        }

        /// <summary>
        /// Export works only on a curve; printing works on the tables and on the curve, plan and
        /// explorer pages. Plan and overview printing stay off while no picture is shown, so the
        /// pictures are reloaded here first.
        /// </summary>
        private void checkMenuToolbar()
        {
            if ((tabControlMain.SelectedTab == tabPageProperties) && (treeViewDevices.SelectedNode != null) &&
                (tabControlNodeProperties.SelectedTab == tabPageCurve))
            {
                excelExportToolStripMenuItem.Enabled = true;
                exportCsvToolStripButton.Enabled = true;
            }
            else
            {
                excelExportToolStripMenuItem.Enabled = false;
                exportCsvToolStripButton.Enabled = false;
            }
            if ((tabControlMain.SelectedTab == tabPageEvents) ||
                (tabControlMain.SelectedTab == tabPageHistory) ||
                (tabControlMain.SelectedTab == tabPageOverview) ||
                ((tabControlMain.SelectedTab == tabPageProperties) && (treeViewDevices.SelectedNode != null) &&
                ((tabControlNodeProperties.SelectedTab == tabPageCurve) ||
                (tabControlNodeProperties.SelectedTab == tabPagePlan) ||
                (tabControlNodeProperties.SelectedTab == tabPageExplorer))))
            {
                printToolStripButton.Enabled = true;
                printToolStripMenuItem.Enabled = true;
                printPreviewToolStripMenuItem.Enabled = true;
                if (tabControlNodeProperties.SelectedTab == tabPagePlan)
                {
                    checkPlan();
                }
                if (tabControlMain.SelectedTab == tabPageOverview)
                {
                    checkOverviewPlan();
                }
                if ((tabControlMain.SelectedTab == tabPageProperties) && (((treeViewDevices.SelectedNode == null) ||
                    (tabControlNodeProperties.SelectedTab == tabPagePlan)) && !pictureBoxPlan.Visible) ||
                    (tabControlMain.SelectedTab == tabPageOverview) && !pictureBoxOverview.Visible)
                {
                    printToolStripButton.Enabled = false;
                    printToolStripMenuItem.Enabled = false;
                    printPreviewToolStripMenuItem.Enabled = false;
                }
            }
            else
            {
                printToolStripButton.Enabled = false;
                printToolStripMenuItem.Enabled = false;
                printPreviewToolStripMenuItem.Enabled = false;
            }
        }
        /// <summary>
        /// Unsaved edits are checked on every main tab change. On the Properties tab the panel is
        /// fully refreshed, and in touch mode the sub-tab headers are doubled the first time.
        /// </summary>
        private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            Console.Out.WriteLine(DateTime.Now + " New Main selection " + tabControlMain.SelectedIndex);
            checkValueChanged(null);
            if (tabControlMain.SelectedTab == tabPageProperties)
            {
                if (Properties.Settings.Default.Touch && firstPropSelect)
                {
                    firstPropSelect = false;
                    tabControlNodeProperties.ItemSize = new Size(tabControlNodeProperties.ItemSize.Width, tabControlNodeProperties.ItemSize.Height * 2);
                }
                displayActTreeMuxPdoData(null, 0, true);
                checkPlan();
            }
            else if (tabControlMain.SelectedTab == tabPageOverview)
            {
                checkOverviewPlan();
            }
            resetCurveValues();
            checkMenuToolbar();
        }

        /// <summary>
        /// Order matters: the plan and title are refreshed before the curve values are reset, and
        /// the Curve page then starts at its default span.
        /// </summary>
        private void tabControlNodeProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            Console.Out.WriteLine(DateTime.Now + " New node tab selection " + tabControlNodeProperties.SelectedIndex);
            checkValueChanged(null);
            checkPlan();
            setCurveTitle();
            resetCurveValues();
            if (tabControlNodeProperties.SelectedTab == tabPageCurve)
            {
                curveHelper.resetTimeSpan();
                showCurve();
            }
            checkMenuToolbar();
        }

        /// <summary>
        /// Keeps the event grid without a highlighted row.
        /// </summary>
        private void dataGridViewEvent_SelectionChanged(System.Object sender, System.EventArgs e)
        {
            dataGridViewEvent.ClearSelection();
        }

        private void setThresholdEnableState(bool enabled)
        {
            textBoxSmokeThreshold1.Enabled = enabled;
            textBoxSmokeThreshold2.Enabled = enabled;
            textBoxTempThreshold1.Enabled = enabled;
            textBoxTempThreshold2.Enabled = enabled;
            textBoxContaThreshold1.Enabled = enabled;
            comboBoxFilterAlgorithm.Enabled = enabled;
        }

        /// <summary>
        /// Display name of a device. Sensor details need parent firmware 2.1 or later; below that
        /// the text is just "RSS". PT100 shows its range, e.g. min -20 and max 120 give "PT100:
        /// -20°C..120°C". Unlisted sensor codes are appended to an unknown-switch text.
        /// </summary>
        private string getDeviceTypeText(MuxPdoData muxPdoData)
        {
            HardwareType hardwareType = muxPdoData.getHardwareType();
            switch (hardwareType)
            {
                case HardwareType.AWG:
                    return "SECURUS 90-AWG-05";
                case HardwareType.RKS:
                    return "SECURUS 90-RKS-05";
                case HardwareType.SRV:
                    return "SECURUS 90-MMO-09 Server";
                case HardwareType.TKS:
                    return "SECURUS 90-TKS-11";
                case HardwareType.PT100:
                    return "PT100:    " + muxPdoData.getTempThresholdMin() + "°C.." +
                            muxPdoData.getTempThresholdMax() + "°C";
                case HardwareType.RSS:
                    DeviceAddress availableMacAddr = DeviceAddress.buildVirtualAddress(muxPdoData.getDeviceAddress());
                    if (!communication.getAvailableMuxPdoData(availableMacAddr).isVersionGreaterEqual(2, 1))
                    {
                        return "RSS";
                    }
                    switch (muxPdoData.getRssHardwareType())
                    {
                        case 128:
                            return "ORS 142";
                        case 129:
                            return "ORS 142 K";
                        case 130:
                            return "ORS 142 OE";
                        case 131:
                            return "ORS 142 S";
                        case 132:
                            return "ORS 142 W";
                        case 133:
                            return "ORS 144 K";
                        case 134:
                            return "TDS 247";
                        case 135:
                            return "RSA";
                        case 136:
                            return "ORS 142 Ex";
                        case 137:
                            return "SECURUS 90-RSS-03";
                        case 141:
                            return "ORS 210";
                        case 142:
                            return "ORS 220";
                        case 143:
                            return "ORS 142 Rail NC";
                        case 144:
                            return "ORS 142 Rail NO";
                        case 145:
                            return "ORS 142 Rail NC MC";
                        case 146:
                            return "ORS 142 Rail NO MC";
                        default:
                            return "Unbekannter Rauchschalter " + muxPdoData.getRssHardwareType();
                    }
                default:
                    return "Unbekanntes Gerät";
            }
        }

        /// <summary>
        /// The active check box can be edited only once values are initialized, the device is not
        /// in VdS mode, its adapter id is not 254 and its state output has arrived. Thresholds can
        /// be edited once the state output has arrived and values are initialized.
        /// </summary>
        private void initValues()
        {
            MuxPdoData actTreeMuxPdoData = getActTreeMuxPdoData();
            if (actTreeMuxPdoData != null)
            {
                checkBoxDeviceActive.Checked = actTreeMuxPdoData.isActive();
                labelDeviceType.Text = getDeviceTypeText(actTreeMuxPdoData);

                if ((!valuesInitialized) || (actTreeMuxPdoData.isVdSModeActive()) || (actTreeMuxPdoData.getDeviceAddress().adapterId == 254) || (!actTreeMuxPdoData.isStateOutputReceived()))
                {
                    checkBoxDeviceActive.Enabled = false;
                }
                else
                {
                    checkBoxDeviceActive.Enabled = true;
                }
                setThresholdEnableState((actTreeMuxPdoData.isStateOutputReceived()) && valuesInitialized);
            }
        }
        /// <summary>
        /// Each overload compares an editor with the device value; the one used follows the field's
        /// type. Text that doesn't parse turns into the parser's fallback (255, -127 or -222),
        /// which counts as a change unless it equals the stored value. Example: an empty smoke box
        /// reads 255 against a stored 30, so it is modified.
        /// </summary>
        private bool wasModified(ComboBox cb, byte val)
        {
            if (cb.SelectedIndex != val)
            {
                return true;
            }
            return false;
        }
        private bool wasModified(TextBox tb, byte val)
        {
            if (val != getByteValue(tb.Text))
            {
                return true;
            }
            return false;
        }
        private bool wasModified(TextBox tb, sbyte val)
        {
            if (val != getSbyteValue(tb.Text))
            {
                return true;
            }
            return false;
        }
        private bool wasModified(TextBox tb, short val)
        {
            if (val != getShortValue(tb.Text))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the stored thresholds into the editors; the filter index equals the byte value
        /// because of the order the combo was filled in.
        /// </summary>
        private void initThresholds()
        {
            MuxPdoData actTreeMuxPdoData = getActTreeMuxPdoData();
            if (actTreeMuxPdoData != null)
            {
                textBoxSmokeThreshold1.Text = actTreeMuxPdoData.getRssThresholdData().SmokeConcentrationLevel1 + "";
                textBoxSmokeThreshold2.Text = actTreeMuxPdoData.getRssThresholdData().SmokeConcentrationLevel2 + "";
                textBoxTempThreshold1.Text = actTreeMuxPdoData.getRssThresholdData().TemperatureLevel1 + "";
                textBoxTempThreshold2.Text = actTreeMuxPdoData.getRssThresholdData().TemperatureLevel2 + "";
                textBoxContaThreshold1.Text = actTreeMuxPdoData.getRssThresholdData().ContaminationLevel1 + "";
                comboBoxFilterAlgorithm.SelectedIndex = actTreeMuxPdoData.getRssThresholdData().FilterAlgorithm;
            }
        }
        /// <summary>
        /// Returns 255 and logs the exception when the text is not a byte, e.g. empty, "300" or
        /// "-1".
        /// </summary>
        private byte getByteValue(string str)
        {
            byte value = byte.MaxValue;
            try
            {
                value = byte.Parse(str);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " " + e);
            }
            return value;
        }
        /// <summary>
        /// Fallback is sbyte.MinValue + 1, that is -127.
        /// </summary>
        private sbyte getSbyteValue(string str)
        {
            sbyte value = sbyte.MinValue+1;
            try
            {
                value = sbyte.Parse(str);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " " + e);
            }
            return value;
        }
        /// <summary>
        /// Fallback is -222 when the text is not a short.
        /// </summary>
        private short getShortValue(string str)
        {
            short value = -222;
            try
            {
                value = short.Parse(str);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " " + e);
            }
            return value;
        }

        /// <summary>
        /// Turns a combo index into a byte, mapping anything above maxByte to 0. Example: index 2
        /// with max 4 gives 2, index 7 gives 0.
        /// </summary>
        private byte getByteValue(int idx, byte maxByte)
        {
            if (idx <= maxByte)
            {
                return (byte)idx;
            }
            return 0;
        }
        /// <summary>
        /// Only sensors have thresholds, so units always report false; null checks the selected
        /// node.
        /// </summary>
        private bool wasThresholdModified(MuxPdoData actTreeMuxPdoData)
        {
            if (actTreeMuxPdoData == null) actTreeMuxPdoData = getActTreeMuxPdoData();
            if ((actTreeMuxPdoData != null) && (actTreeMuxPdoData.getDeviceAddress().devId == MuxDevId.RssDevId))
            {
                if (wasModified(textBoxSmokeThreshold1, actTreeMuxPdoData.getRssThresholdData().SmokeConcentrationLevel1) ||
                    wasModified(textBoxSmokeThreshold2, actTreeMuxPdoData.getRssThresholdData().SmokeConcentrationLevel2) ||
                    wasModified(textBoxTempThreshold1, actTreeMuxPdoData.getRssThresholdData().TemperatureLevel1) ||
                    wasModified(textBoxTempThreshold2, actTreeMuxPdoData.getRssThresholdData().TemperatureLevel2) ||
                    wasModified(textBoxContaThreshold1, actTreeMuxPdoData.getRssThresholdData().ContaminationLevel1) ||
                    wasModified(comboBoxFilterAlgorithm, actTreeMuxPdoData.getRssThresholdData().FilterAlgorithm)
                    )
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Compares the active check box with the device's active flag; null checks the selected
        /// node.
        /// </summary>
        private bool wasDeactivationModified(MuxPdoData actTreeMuxPdoData)
        {
            if (actTreeMuxPdoData == null) actTreeMuxPdoData = getActTreeMuxPdoData();
            if ((actTreeMuxPdoData != null))
            {
                if (checkBoxDeviceActive.Checked != actTreeMuxPdoData.isActive())
                {
                    return true;
                }
            }
            return false;
        }
        private bool wasUserValueChanged(MuxPdoData actTreeMuxPdoData)
        {
            return wasDeactivationModified(actTreeMuxPdoData) || wasThresholdModified(actTreeMuxPdoData);
        }
        /// <summary>
        /// Validates, asks for a login, then sends what changed. Any validation failure shows a
        /// message, reloads the editors from the device and returns false; a refused login returns
        /// false with the edits kept. Units skip the threshold checks.
        /// </summary>
        private bool performOkAction(MuxPdoData actTreeMuxPdoData)
        {
            if (actTreeMuxPdoData == null) actTreeMuxPdoData = getActTreeMuxPdoData();
            if ((actTreeMuxPdoData != null) && (actTreeMuxPdoData.getDeviceAddress().devId == MuxDevId.RssDevId))
            {
                byte parsed;
                // Smoke and contamination boxes must hold a byte; the parsed value itself is not
                // used.
                if (!byte.TryParse(textBoxSmokeThreshold1.Text, out parsed) || !byte.TryParse(textBoxSmokeThreshold2.Text, out parsed) ||
                    !byte.TryParse(textBoxContaThreshold1.Text, out parsed))
                {
                    MessageBox.Show(this, "Wert muss zwischen 0 und 255 liegen" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    performCancelAction();
                    return false;
                }
                // && binds tighter than ||: the smoke pair is checked for combined and smoke-only
                // sensors, the temperature pair for combined and thermo-only sensors. Example:
                // smoke thresholds 40 and 30 are rejected because the first is not below the
                // second.
                if (((actTreeMuxPdoData.isDeviceType(RsDeviceType.RsDeviceRss)) ||
                     (actTreeMuxPdoData.isDeviceType(RsDeviceType.RsDeviceRsSmoke))) &&
                    (getByteValue(textBoxSmokeThreshold1.Text) >= getByteValue(textBoxSmokeThreshold2.Text)) ||
                    (((actTreeMuxPdoData.isDeviceType(RsDeviceType.RsDeviceRss)) ||
                      (actTreeMuxPdoData.isDeviceType(RsDeviceType.RsDeviceRsThermo))) &&
                     (getShortValue(textBoxTempThreshold1.Text) >= getShortValue(textBoxTempThreshold2.Text))))
                {
                    MessageBox.Show(this, "Schwelle1 muss kleiner sein als Schwelle2" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    performCancelAction();
                    return false;
                }
                // Both temperatures must lie within the device's range, maximum checked before
                // minimum. Example: range -20..75 with Schwelle2 at 80 reports the maximum.
                if ((actTreeMuxPdoData.isDeviceType(RsDeviceType.RsDeviceRsThermo) ||
                    (actTreeMuxPdoData.isDeviceType(RsDeviceType.RsDeviceRss))))
                {
                    if (getShortValue(textBoxTempThreshold2.Text) > (actTreeMuxPdoData.getTempThresholdMax()))
                    {
                        MessageBox.Show(this, "Schwelle2 muss kleiner gleich " + actTreeMuxPdoData.getTempThresholdMax() + " sein" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        performCancelAction();
                        return false;
                    }
                    if (getShortValue(textBoxTempThreshold1.Text) > (actTreeMuxPdoData.getTempThresholdMax()))
                    {
                        MessageBox.Show(this, "Schwelle1 muss kleiner gleich " + actTreeMuxPdoData.getTempThresholdMax() + " sein" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        performCancelAction();
                        return false;
                    }
                    if (getShortValue(textBoxTempThreshold2.Text) < (actTreeMuxPdoData.getTempThresholdMin()))
                    {
                        MessageBox.Show(this, "Schwelle2 muss groesser gleich " + actTreeMuxPdoData.getTempThresholdMin() + " sein" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        performCancelAction();
                        return false;
                    }
                    if (getShortValue(textBoxTempThreshold1.Text) < (actTreeMuxPdoData.getTempThresholdMin()))
                    {
                        MessageBox.Show(this, "Schwelle1 muss groesser gleich " + actTreeMuxPdoData.getTempThresholdMin() + " sein" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        performCancelAction();
                        return false;
                    }
                }
            }
            if (!LoginDialog.isUserLoggedIn(UserManagement.UserLevel.UserOperator, userManagement, this, Properties.Settings.Default.Touch))
            {
                return false;
            }
            // The local threshold copy is updated before sending, so later checks compare with the
            // new values.
            if (actTreeMuxPdoData != null)
            {
                if (wasUserValueChanged(actTreeMuxPdoData))
                {
                    if (wasDeactivationModified(actTreeMuxPdoData))
                    {
                        communication.sendActivateAction(checkBoxDeviceActive.Checked, actTreeMuxPdoData);
                    }
                    if (wasThresholdModified(actTreeMuxPdoData))
                    {
                        RssThresholdData thresholdData = new RssThresholdData();
                        thresholdData.SmokeConcentrationLevel1 = getByteValue(textBoxSmokeThreshold1.Text);
                        thresholdData.SmokeConcentrationLevel2 = getByteValue(textBoxSmokeThreshold2.Text);
                        thresholdData.TemperatureLevel1 = getShortValue(textBoxTempThreshold1.Text);
                        thresholdData.TemperatureLevel2 = getShortValue(textBoxTempThreshold2.Text);
                        thresholdData.ContaminationLevel1 = getByteValue(textBoxContaThreshold1.Text);
                        thresholdData.FilterAlgorithm = getByteValue(comboBoxFilterAlgorithm.SelectedIndex,
                            (byte)FilterAlgorithm.bigAverage);
                        actTreeMuxPdoData.setRssThresholdData(thresholdData);
                        communication.sendThresholds(thresholdData, actTreeMuxPdoData);
                    }
                }
            }
            return true;
        }
        private void buttonOk_Click(System.Object sender, System.EventArgs e)
        {
            performOkAction(null);
        }

        /// <summary>
        /// Reloads the active flag, enable states and thresholds from the selected node, discarding
        /// typed values.
        /// </summary>
        private void performCancelAction()
        {
            initValues();
            initThresholds();
        }

        private void buttonCancel_Click(System.Object sender, System.EventArgs e)
        {
            performCancelAction();
        }

        /// <summary>
        /// Lets one minus sign through when the box has none yet; the validating handler then
        /// rejects a minus that is not at the start. All other keys go to the digit filter.
        /// </summary>
        private void signedNumber_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if ((e.KeyChar == '-') && (!((TextBox)sender).Text.Contains("-")))
            {
            }
            else
            {
                number_KeyPress(sender, e);
            }
        }

        /// <summary>
        /// Accepts digits and backspace (char 8); every other key is marked handled, so it never
        /// reaches the box.
        /// </summary>
        private void number_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case (char)8:
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    break;
                default:
                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// Checks the shown device's range, rejecting a minus not at the start. Text that doesn't
        /// parse becomes -222 and fails whenever the device minimum is above that. On failure the
        /// editors are reloaded and Cancel keeps focus in the box.
        /// </summary>
        private void signedTempTextBox_Validating(System.Object sender, CancelEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            short value = getShortValue(text);
            MuxPdoData actTreeMuxPdoData = getActDisplayMuxPdoData();
            if (actTreeMuxPdoData != null)
            {
                if ((text.Contains("-") && !text.StartsWith("-")) || (value < actTreeMuxPdoData.getTempThresholdMin()) || (value > actTreeMuxPdoData.getTempThresholdMax()))
                {
                    MessageBox.Show(this, "Wert muss zwischen " + actTreeMuxPdoData.getTempThresholdMin() + " und " + actTreeMuxPdoData.getTempThresholdMax() + " liegen" + "\n\n" + "Aktion NICHT durchgeführt!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    performCancelAction();
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// A new span clears zoom and cursor and lets the helper round the time window before
        /// redrawing.
        /// </summary>
        private void comboBoxTimeSpan_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            curveHelper.resetZoom();
            curveHelper.resetCursor();
            curveHelper.checkRoundUp();
            showCurve();
        }

        /// <summary>
        /// Going back needs the device address and PT100 flag so the helper can fetch older data;
        /// forward doesn't.
        /// </summary>
        private void buttonTimeBack_Click(System.Object sender, System.EventArgs e)
        {
            MuxPdoData actTreeMuxPdoData = getActTreeMuxPdoData();
            if (actTreeMuxPdoData != null)
            {
                curveHelper.backward(actTreeMuxPdoData.isPT100(), actTreeMuxPdoData.getDeviceAddress());
                showCurve();
            }
        }

        private void buttonTimeForward_Click(System.Object sender, System.EventArgs e)
        {
            curveHelper.foreward();
            showCurve();
        }

        private void exitToolStripMenuItemExit_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }

        private void showInfoDialog()
        {
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            System.Object[] copyright = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            int pos = version.LastIndexOf('.');
            version = version.Substring(0, pos);
            MessageBox.Show(this.Text + "   Version " + version + "\n" + (((AssemblyCopyrightAttribute)copyright[0]).Copyright), "Info über " + this.Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void infoToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            showInfoDialog();
        }
        /// <summary>
        /// Each setting is saved only when it changed. A new gateway address restarts
        /// communication. A touch change is saved and the form closes after two seconds, since
        /// touch sizes are applied only at Load and on the first Properties selection.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            PropertiesDialog pd = new PropertiesDialog();
            pd.setIpAddress(Properties.Settings.Default.IpGateway1);
            bool autoStart = Autostart.isRegisteredForAutostart(regPath);
            pd.setAutoStart(autoStart);
            pd.setAlarmSound(Properties.Settings.Default.AlarmSound);
            pd.setTouch(Properties.Settings.Default.Touch);
            pd.setShowCurve(initValuesCmd.ShowCurve);
            pd.setEventTargetCurve(Properties.Settings.Default.EventTargetCurve);
            pd.setExplorerTargetCurve(Properties.Settings.Default.ExplorerTargetCurve);
            if (pd.ShowDialog(this) == DialogResult.OK)
            {
                if (!Properties.Settings.Default.IpGateway1.Equals(pd.getIpAddress()))
                {
                    Properties.Settings.Default.IpGateway1 = pd.getIpAddress();
                    Properties.Settings.Default.Save();
                    reInitializeDisplay();
                }
                if (autoStart != pd.getAutoStart())
                {
                    autoStart = pd.getAutoStart();
                    ((TrayContextMenuStrip)notifyIcon1.ContextMenuStrip).handleAutoStart(autoStart, regPath);
                }
                if (Properties.Settings.Default.AlarmSound != pd.getAlarmSound())
                {
                    Properties.Settings.Default.AlarmSound = pd.getAlarmSound();
                    Properties.Settings.Default.Save();
                }
                if (Properties.Settings.Default.Touch != pd.getTouch())
                {
                    Properties.Settings.Default.Touch = pd.getTouch();
                    Properties.Settings.Default.Save();
                    Thread.Sleep(2000);
                    Close();
                }
                if (Properties.Settings.Default.EventTargetCurve != pd.getEventTargetCurve())
                {
                    Properties.Settings.Default.EventTargetCurve = pd.getEventTargetCurve();
                    Properties.Settings.Default.Save();
                }
                if (Properties.Settings.Default.ExplorerTargetCurve != pd.getExplorerTargetCurve())
                {
                    Properties.Settings.Default.ExplorerTargetCurve = pd.getExplorerTargetCurve();
                    Properties.Settings.Default.Save();
                }
            }
        }

        private void text_Click(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Clicking the operation LED acknowledges every event row, after an operator login,
        /// sending one action per row 50 ms apart.
        /// </summary>
        private void operation_Click(System.Object sender, System.EventArgs e)
        {
            Console.Out.WriteLine("Operation click (Acknowledge all)");
            if (LoginDialog.isUserLoggedIn(UserManagement.UserLevel.UserOperator, userManagement, this, Properties.Settings.Default.Touch))
            {
                for (int i = 0; i < dtEvent.Rows.Count; i++)
                {
                    MuxPdoData availableMuxPdoData = (MuxPdoData)dtEvent.Rows[i][(int)EventTable.DataIndexes.mux];
                    EventListData eventData = (EventListData)dtEvent.Rows[i][(int)EventTable.DataIndexes.data];
                    Console.Out.WriteLine("Ack " + ((DeviceAddress)availableMuxPdoData.getDeviceAddress()).ToString() + " " + eventData.getEventText());
                    communication.sendEventAction(false, eventData, availableMuxPdoData);
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Opens the selected device's PDF plan with the system's handler; failures are only
        /// logged.
        /// </summary>
        private void buttonPdf_Click(object sender, EventArgs e)
        {
            string imgBase = getLocationNamePath();
            if (imgBase != null)
            {
                string pdfFile = imgBase + ".pdf";
                try
                {
                    if (File.Exists(pdfFile))
                    {
                        ProcessStartInfo psi = new ProcessStartInfo(pdfFile);
                        psi.UseShellExecute = true;
                        if (Environment.OSVersion.Platform == PlatformID.Unix) // Mono's shell execute hands no document to xdg-open
                            psi = new ProcessStartInfo("xdg-open", "\"" + pdfFile + "\"");
                        Process.Start(psi);
                    }
                }
                catch (Exception exp)
                {
                    Console.Out.WriteLine(DateTime.Now + " " + exp);
                }
            }
        }

        /// <summary>
        /// New overview button: first AWG image as zoomed background, smaller font, and click and
        /// drag handlers. Position, size and text come later from initOverviewAwg.
        /// </summary>
        private Button buildOverviewAwgButton()
        {
            Button buttonAwg = new Button();
            buttonAwg.ImageIndex = 0;
            buttonAwg.ImageList = null;
            buttonAwg.BackgroundImage = imageListAwg.Images[0];
            buttonAwg.BackgroundImageLayout = ImageLayout.Zoom;
            buttonAwg.Location = new Point(0, 0);
            buttonAwg.Name = "";
            buttonAwg.Text = "";
            buttonAwg.Size = new Size(130, 40);
            buttonAwg.UseVisualStyleBackColor = true;
            buttonAwg.Font = new Font(buttonAwg.Font.Name, buttonAwg.Font.Size * (float)3 / (float)4);
            buttonAwg.Click += new System.EventHandler(AWGButton_Click);
            buttonAwg.MouseDown += new System.Windows.Forms.MouseEventHandler(Button_MouseDown);
            buttonAwg.MouseMove += new System.Windows.Forms.MouseEventHandler(Button_MouseMove);
            return buttonAwg;
        }
        /// <summary>
        /// The name gets a line break and spaces, giving a second text line, and doubles as text
        /// and tooltip. Size is the background image times scale, e.g. a 130×40 image at 0.5 gives
        /// 65×20.
        /// </summary>
        private void initOverviewAwg(Button buttonAwg, String location, int x, int y, double scale)
        {
            buttonAwg.Location = new Point(x, y);
            buttonAwg.Name = location + "\r\n   ";
            buttonAwg.Text = buttonAwg.Name;
            buttonAwg.Width = (int)(buttonAwg.BackgroundImage.Width * scale);
            buttonAwg.Height = (int)(buttonAwg.BackgroundImage.Height * scale);
            toolTip.SetToolTip(buttonAwg, buttonAwg.Name);
        }

        /// <summary>
        /// Uses the stored position when one exists. For the unknown address that entry holds the
        /// saved window size; without one it yields (0,0). Other devices go on a grid of eight
        /// rows, 140 pixels per column and 50 per row from (20,20); e.g. index 9 gives column 1,
        /// row 1, that is (160,70).
        /// </summary>
        private void getSlavePosition(DeviceAddress devAddr, double scale, out int x, out int y)
        {
            foreach (SlavePositions sp in slaveValuesCmd.SlavePosList)
            {
                if (sp.getDeviceAddress().Equals(devAddr))
                {
                    x = sp.getPosX();
                    y = sp.getPosY();
                    return;
                }
            }
            if (devAddr.isUnknownDeviceAddress())
            {
                x = 0;
                y = 0;
                return;
            }
            if (pictureBoxOverview.Visible)
            {
                // positions on the picture are kept relative to its centre and scaled by scale/100
                x = (int)((20 + unknownOverviewAWGIdx / 8 * 140 - pictureBoxOverview.ClientSize.Width / 2) * 100 / scale);
                y = (int)((20 + unknownOverviewAWGIdx % 8 * 50 - pictureBoxOverview.ClientSize.Height / 2) * 100 / scale);
            }
            else
            {
                x = 20 + unknownOverviewAWGIdx / 8 * 140;
                y = 20 + unknownOverviewAWGIdx % 8 * 50;
            }
            unknownOverviewAWGIdx++;
        }

        /// <summary>
        /// Gives a master's button a 2-pixel orange flat border, once; missing buttons are skipped.
        /// </summary>
        private void setOverviewMaster(DeviceAddress devAddr, bool isMaster)
        {
            Button b;
            if (isMaster && overviewAWGs.ContainsKey(devAddr) &&
                overviewAWGs.TryGetValue(devAddr, out b) && b.FlatStyle != FlatStyle.Flat)
            {
                b.FlatStyle = FlatStyle.Flat;
                b.FlatAppearance.BorderColor = Color.Orange;
                b.FlatAppearance.BorderSize = 2;
            }
        }
        /// <summary>
        /// Runs only with overview enabled and both settings present. It sizes the window on init,
        /// works out the picture zoom and button size, places one button per device and removes
        /// buttons of devices no longer listed.
        /// </summary>
        private void displayOverviewAWGs(DisplayReason reason)
        {
            if ((slaveValuesCmd != null) && (initValuesCmd != null) && initValuesCmd.ShowOverview)
            {
                unknownOverviewAWGIdx = 0;
                int x, y;
                double scale = 1;
                Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                int screenX = r.Width;
                int screenY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                if (reason == DisplayReason.init)
                {
                    // The unknown-address entry holds the stored window size. If it exceeds the
                    // working area, both sides shrink by the smaller ratio. Example: 2400×900 on a
                    // 1920×1040 area gives 0.8 and 1.16, so 0.8, and the window becomes 1920×720.
                    getSlavePosition(DeviceAddress.buildUnknownDeviceAddress(), scale, out x, out y);
                    if ((x != 0) && (y != 0))
                    {
                        if ((x > screenX) || (y > screenY))
                        {
                            double rx = (double)screenX / (double)x;
                            double ry = (double)screenY / (double)y;
                            if (rx <= ry)
                            {
                                scale = rx;
                            }
                            else
                            {
                                scale = ry;
                            }
                        }
                    }
                    if ((x != 0) && (y != 0))
                    {
                        this.Width = (int)(x * scale);
                        this.Height = (int)(y * scale);
                    }
                }
                scale = 1;
                double scalePicture = 1;
                // scale is the zoom of the picture in its box: the smaller of the box-to-image
                // ratios. Example: a 2000×1000 image in a 1000×400 box gives 0.5 and 0.4, so 0.4.
                if (pictureBoxOverview.Visible)
                {
                    int wi = pictureBoxOverview.Image.Width;
                    int hi = pictureBoxOverview.Image.Height;
                    if (wi != pictureBoxOverview.ClientSize.Width ||
                        hi != pictureBoxOverview.ClientSize.Height)
                    {
                        double rx = (double)pictureBoxOverview.ClientSize.Width / (double)wi;
                        double ry = (double)pictureBoxOverview.ClientSize.Height / (double)hi;
                        if (rx <= ry)
                        {
                            scale = rx;
                        }
                        else
                        {
                            scale = ry;
                        }
                    }
                    scalePicture = 1;
                    // maxx and maxy are the picture sizes the box could reach on a full screen.
                    // Below that, buttons shrink by the smaller box-to-screen ratio times 1.8,
                    // capped at 1; e.g. a 960×540 box on a 1920×1080 screen gives 0.9.
                    int maxx = screenX - (this.Width - pictureBoxOverview.ClientSize.Width);
                    int maxy = screenY - (this.Height - pictureBoxOverview.ClientSize.Height);

                    if ((pictureBoxOverview.ClientSize.Width != maxx) ||
                        (pictureBoxOverview.ClientSize.Height != maxy))
                    {
                        double rx = (double)pictureBoxOverview.ClientSize.Width / (double)screenX;
                        double ry = (double)pictureBoxOverview.ClientSize.Height / (double)screenY;
                        if (rx <= ry)
                        {
                            scalePicture = rx;
                        }
                        else
                        {
                            scalePicture = ry;
                        }
                        scalePicture *= 1.8;
                        if (scalePicture > 1) scalePicture = 1;
                    }
                }

                foreach (SlaveProps sp in slaveValuesCmd.SlaveList)
                {
                    DeviceAddress devAddr = sp.getDeviceAddress();
                    Button buttonAwg;
                    if (overviewAWGs.ContainsKey(devAddr))
                    {
                        overviewAWGs.TryGetValue(devAddr, out buttonAwg);
                    }
                    else
                    {
                        buttonAwg = buildOverviewAwgButton();
                        overviewAWGs.Add(devAddr, buttonAwg);
                        panelOverview.Controls.Add(buttonAwg);
                        buttonAwg.BringToFront();
                    }
                    getSlavePosition(devAddr, scale, out x, out y);
                    int xpos = x;
                    int ypos = y;
                    // Stored offsets are from the picture centre in hundredths of an image pixel;
                    // times scale/100 plus the box centre gives panel pixels, and 0.5 rounds to
                    // nearest.
                    if (pictureBoxOverview.Visible)
                    {
                        xpos = (int)(0.5 + pictureBoxOverview.Location.X + pictureBoxOverview.ClientSize.Width / 2.0 + x * scale / 100.0);
                        ypos = (int)(0.5 + pictureBoxOverview.Location.Y + pictureBoxOverview.ClientSize.Height / 2.0 + y * scale / 100.0);
                    }
                    // Keeps at least 10 pixels of each button inside the panel, e.g. x 1200 in a
                    // 996-wide panel becomes 986; a panel narrower than 10 gives 0.
                    if (xpos < 0 || (xpos + 10) > panelOverview.Width)
                    {
                        if (xpos < 0)
                        {
                            xpos = 0;
                        }
                        else
                        {
                            xpos = panelOverview.Width - 10;
                        }
                        if (xpos < 0)
                        {
                            xpos = 0;
                        }
                    }
                    if (ypos < 0 || (ypos + 10) > panelOverview.Height)
                    {
                        if (ypos < 0)
                        {
                            ypos = 0;
                        }
                        else
                        {
                            ypos = panelOverview.Height - 10;
                        }
                        if (ypos < 0)
                        {
                            ypos = 0;
                        }
                    }
                    initOverviewAwg(buttonAwg, sp.getDeviceName(), xpos, ypos, scalePicture);
                }
                {
                    // Removed devices are collected first, because the dictionary can't change
                    // while it is being enumerated.
                    List<DeviceAddress> removeAWGs = new List<DeviceAddress>();
                    foreach (KeyValuePair<DeviceAddress, Button> kv in overviewAWGs)
                    {
                        bool found = false;
                        foreach (SlaveProps sp in slaveValuesCmd.SlaveList)
                        {
                            if (sp.getDeviceAddress().Equals(kv.Key))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            panelOverview.Controls.Remove(kv.Value);
                            removeAWGs.Add(kv.Key);
                        }
                    }
                    foreach (DeviceAddress da in removeAWGs)
                    {
                        overviewAWGs.Remove(da);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of the placement in displayOverviewAWGs. Example: a button at x 600 over a
        /// picture at 0 with width 1000 and zoom 0.4 stores (600-500)*100/0.4 = 25000, which
        /// placement turns back into 500 + 25000*0.4/100 = 600. The first entry under the unknown
        /// address holds the window size.
        /// </summary>
        private void storeSlavePositions()
        {
            double scale = 1;
            if (pictureBoxOverview.Visible)
            {
                int wi = pictureBoxOverview.Image.Width;
                int hi = pictureBoxOverview.Image.Height;
                if (wi != pictureBoxOverview.ClientSize.Width ||
                    hi != pictureBoxOverview.ClientSize.Height)
                {
                    double rx = (double)pictureBoxOverview.ClientSize.Width / (double)wi;
                    double ry = (double)pictureBoxOverview.ClientSize.Height / (double)hi;
                    if (rx <= ry)
                    {
                        scale = rx;
                    }
                    else
                    {
                        scale = ry;
                    }
                }
            }
            List<SlavePositions> slavePositions = new List<SlavePositions>();
            slavePositions.Add(new SlavePositions(DeviceAddress.buildUnknownDeviceAddress(), Size.Width, Size.Height));
            foreach (KeyValuePair<DeviceAddress, Button> kv in overviewAWGs)
            {
                int x = kv.Value.Location.X;
                int y = kv.Value.Location.Y;
                if (pictureBoxOverview.Visible)
                {
                    x = (int)((kv.Value.Location.X - pictureBoxOverview.Location.X - pictureBoxOverview.ClientSize.Width / 2.0) * 100.0 / scale);
                    y = (int)((kv.Value.Location.Y - pictureBoxOverview.Location.Y - pictureBoxOverview.ClientSize.Height / 2.0) * 100.0 / scale);
                }
                slavePositions.Add(new SlavePositions(kv.Key, x, y));
            }
            communication.sendSlavePositions(slavePositions);
        }

        private void buttonStoreOverview_Click(object sender, EventArgs e)
        {
            storeSlavePositions();
        }

        /// <summary>
        /// Both variants need a selected node; "all" addresses the logical server instead of the
        /// node.
        /// </summary>
        private void resetMax(bool all)
        {
            MuxPdoData actTreeMuxPdoData = getActTreeMuxPdoData();
            if (actTreeMuxPdoData != null)
            {
                if (all)
                {
                    communication.sendDevAddrCmd(DevAddrCmdType.ResetMaxValues,
                        DeviceAddress.buildLogicalServerAddress());
                }
                else
                {
                    communication.sendDevAddrCmd(DevAddrCmdType.ResetMaxValues,
                        actTreeMuxPdoData.getDeviceAddress());
                }
            }
        }
        private void buttonResetMax_Click(object sender, EventArgs e)
        {
            resetMax(false);
        }

        private void buttonResetMaxAll_Click(object sender, EventArgs e)
        {
            resetMax(true);
        }

        /// <summary>
        /// Runs on the LED timer but changes buttons only while the overview is in front. Each tick
        /// flips the flash phase, so devices whose image index depends on it alternate images;
        /// masters also get an orange-red background.
        /// </summary>
        private void AwgLedTick(System.Object sender, System.EventArgs e)
        {
            if (tabControlMain.SelectedTab == tabPageOverview)
            {
                flashOn = !flashOn;
                foreach (KeyValuePair<DeviceAddress, Button> kv in overviewAWGs)
                {
                    MuxPdoData availableMuxPdoData = communication.getAvailableMuxPdoData(kv.Key);
                    if (availableMuxPdoData != null)
                    {
                        int imageIdx = MuxPdoData.getAwgImgIdx(availableMuxPdoData, flashOn);
                        kv.Value.BackgroundImage = imageListAwg.Images[imageIdx];
                        if (availableMuxPdoData.isMaster())
                        {
                            kv.Value.BackColor = Color.OrangeRed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Standard .NET date and time format strings for the hidden format selector; selecting the
        /// first one fires its handler, which sets the chart axis format.
        /// </summary>
        private void initCurve()
        {
            comboBoxTimeFormat.Items.Add("G");
            comboBoxTimeFormat.Items.Add("g");
            comboBoxTimeFormat.Items.Add("t");
            comboBoxTimeFormat.Items.Add("T");
            comboBoxTimeFormat.Items.Add("d");
            comboBoxTimeFormat.Items.Add("dd");
            comboBoxTimeFormat.Items.Add("ddd");
            comboBoxTimeFormat.Items.Add("dddd");
            comboBoxTimeFormat.Items.Add("D");
            comboBoxTimeFormat.Items.Add("f");
            comboBoxTimeFormat.Items.Add("F");
            comboBoxTimeFormat.Items.Add("m");
            comboBoxTimeFormat.Items.Add("M");
            comboBoxTimeFormat.Items.Add("MM");
            comboBoxTimeFormat.Items.Add("MMM");
            comboBoxTimeFormat.Items.Add("MMMM");
            comboBoxTimeFormat.SelectedIndex = 0;
            curveHelper.initChart();
        }

        private void showCurve()
        {
            MuxPdoData actTreeMuxPdoData = getActTreeMuxPdoData();
            if (actTreeMuxPdoData != null)
            {
                curveHelper.showCurve(actTreeMuxPdoData.getDeviceAddress(), actTreeMuxPdoData.isPT100());
            }
        }

        /// <summary>
        /// Shown only when the flag reports an error.
        /// </summary>
        public void sqlServerError(bool isError)
        {
            if (isError)
            {
                MessageBox.Show(this, "Error connecting to SQL server", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void sqlTimeoutError(bool isError)
        {
            if (isError)
            {
                MessageBox.Show(this, "SQL timeout error", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void comboBoxTimeFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Applies the chosen format to the time axis labels.
            chartCurve.ChartAreas[0].AxisX.LabelStyle.Format = (string)comboBoxTimeFormat.SelectedItem;
            chartCurve.ChartAreas[0].AxisX.IntervalOffsetType = DateTimeIntervalType.Seconds;
        }

        /// <summary>
        /// Prints, or previews, whatever is in front: curve, explorer table or plan on the
        /// Properties tab, otherwise events, history or the overview with its buttons. Other pages
        /// print nothing.
        /// </summary>
        private void printContent(bool preview)
        {
            if (tabControlMain.SelectedTab == tabPageProperties)
            {
                MuxPdoData actTreeMuxPdoData = getActTreeMuxPdoData();
                if (tabControlNodeProperties.SelectedTab == tabPageCurve)
                {
                    curveHelper.printChart(preview);
                    return;
                }
                if (tabControlNodeProperties.SelectedTab == tabPageExplorer)
                {
                    if (preview)
                    {
                        explorerTable.PrintPreview();
                    }
                    else
                    {
                        explorerTable.Print(true);
                    }
                    return;
                }
                if (tabControlNodeProperties.SelectedTab == tabPagePlan)
                {
                    string devtype = "";
                    if (actTreeMuxPdoData != null)
                    {
                        devtype = actTreeMuxPdoData.getLocation();
                    }
                    // The plan page is titled "Lageplan" plus the device location and uses the
                    // chart title font.
                    pbu.setPictureBox(this.pictureBoxPlan, "Lageplan " + devtype, this.chartCurve.Titles[0].Font);
                    if (preview)
                    {
                        pbu.PrintPreview();
                    }
                    else
                    {
                        pbu.Print(true);
                    }
                    return;
                }
            }
            else
            {
                if (tabControlMain.SelectedTab == tabPageEvents)
                {
                    if (preview)
                    {
                        eventTable.PrintPreview();
                    }
                    else
                    {
                        eventTable.Print(true);
                    }
                    return;
                }
                if (tabControlMain.SelectedTab == tabPageHistory)
                {
                    if (preview)
                    {
                        historyTable.PrintPreview();
                    }
                    else
                    {
                        historyTable.Print(true);
                    }
                    return;
                }
                if (tabControlMain.SelectedTab == tabPageOverview)
                {
                    pbu.setPictureBox(this.pictureBoxOverview, "Übersicht", this.chartCurve.Titles[0].Font, overviewAWGs);
                    if (preview)
                    {
                        pbu.PrintPreview();
                    }
                    else
                    {
                        pbu.Print(true);
                    }
                }
            }
        }
        private void printToolStripButton_Click(object sender, EventArgs e)
        {
            printContent(false);
        }

        private void helpToolStripButton_Click(object sender, EventArgs e)
        {
            showInfoDialog();
        }

        private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            printContent(true);
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            printContent(false);
        }

        /// <summary>
        /// Exports only from the Curve page and only when the chart has series.
        /// </summary>
        private void exportCsv()
        {
            if (tabControlMain.SelectedTab == tabPageProperties)
            {
                getActTreeMuxPdoData();
                if ((tabControlNodeProperties.SelectedTab == tabPageCurve) &&
                    (chartCurve.Series.Count > 0))
                {
                    CsvExport.export(chartCurve);
                    return;
                }
            }
        }

        private void toolStripButtonExportCsv_Click(object sender, EventArgs e)
        {
            exportCsv();
        }

        private void excelExportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            exportCsv();
        }

        /// <summary>
        /// Returns whether the location was seen before and records it when not, so the first
        /// occurrence is unmarked and later ones are marked. Example: A, B, A marks only the third.
        /// </summary>
        private bool isInList(List<string> locations, string location)
        {
            if (locations.Contains(location))
            {
                return true;
            }
            else
            {
                locations.Add(location);
                return false;
            }
        }

        /// <summary>
        /// Writes each unit with its padded mac id and each of its sensors, indented, including
        /// sensors the tree leaves out. Units and sensors share one location list, so a sensor
        /// repeating any earlier location is marked too.
        /// </summary>
        private void storeLocationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] datfile;
            datfile = CsvExport.selectFile("Securus-Konfiguration", "txt files (*.txt)|*.txt");
            if (datfile != null)
            {
                try
                {
                    List<string> locations = new List<string>();
                    bool multikey = false;
                    string mulstr = "";

                    StreamWriter writer = File.CreateText(datfile[0]);

                    foreach (TreeNode tn in treeViewDevices.Nodes)
                    {
                        MuxPdoData muxdata = (MuxPdoData)tn.Tag;
                        mulstr = "";
                        if (isInList(locations, muxdata.getLocation()))
                        {
                            multikey = true;
                            mulstr = "  MEHRFACH!";
                        }
                        writer.WriteLine(muxdata.getHardwareString() + " " + String.Format("{0,3:D3}", muxdata.getDeviceAddress().macId) + " " + muxdata.getLocation() + mulstr);

                        foreach (KeyValuePair<string, MuxPdoData> kv in muxdata.rssDevices)
                        {
                            MuxPdoData muxsensor = kv.Value;
                            mulstr = "";
                            if (isInList(locations, muxsensor.getLocation()))
                            {
                                multikey = true;
                                mulstr = "  MEHRFACH!";
                            }
                            writer.WriteLine("  " + muxsensor.getHardwareString() + " " + String.Format("{0,3:D3}", muxsensor.getDeviceAddress().sensorId) + " " + muxsensor.getLocation() + mulstr);
                        }
                    }
                    writer.Close();
                    if (multikey)
                    {
                        MessageBox.Show(this, "Mehrfach vorhandene Ortskennungen (mit Schlüsselwort MEHRFACH! markiert), bitte prüfen. ", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    locations.Clear();
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Forces the communication side to resend the device list.
        /// </summary>
        private void actualizeDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
           communication.devicesChanged(MuxCommunication.DevicesChangdAction.Force);
        }

        /// <summary>
        /// Buttons depend on the picture size, so every resize repositions them.
        /// </summary>
        private void form_SizeChanged(object sender, System.EventArgs e)
        {
            displayOverviewAWGs(DisplayReason.sizeChanged);
        }
        /// <summary>
        /// Lets communication log its thread states, then flushes the log so the file is complete.
        /// </summary>
        private void logFlush()
        {
            if(writer != null)
            {
                communication.logThreads();
                writer.Flush();
            }
        }
        /// <summary>
        /// After a target is chosen, flushes the current log and adds every file of the logs folder
        /// to the chosen zip; errors are shown and logged.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "zip files (*.zip)|*.zip";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.AddExtension = true;
            saveFileDialog.AutoUpgradeEnabled = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.CreatePrompt = false;
            saveFileDialog.DefaultExt = "zip";
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ShowHelp = false;
            saveFileDialog.SupportMultiDottedExtensions = true;
            saveFileDialog.Title = "Geben Sie die Log-Zip-Datei vor";
            DialogResult res = saveFileDialog.ShowDialog(this);
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    logFlush();
                    string[] files = Directory.GetFiles(logsPath, "*.*");
                    foreach (string fn in files)
                    {
                       EASZip.AddFileToZip(saveFileDialog.FileName, fn);
                    }
                }
                catch (Exception exp)
                {
                    MessageBox.Show(this, exp.Message, "Log speichern", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Console.Out.WriteLine(DateTime.Now + " " + exp);
                }
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which holds the tray icon and image lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out all controls and wires their handlers; the three grids share one
        /// click handler. Called from the constructor after the tables exist, and Load reorders the
        /// main tabs afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.dataGridViewEvent = new System.Windows.Forms.DataGridView();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.tabPageOverview = new System.Windows.Forms.TabPage();
            this.panelOverview = new System.Windows.Forms.Panel();
            this.pictureBoxOverview = new System.Windows.Forms.PictureBox();
            this.tabPageEvents = new System.Windows.Forms.TabPage();
            this.tabPageHistory = new System.Windows.Forms.TabPage();
            this.dataGridViewHistory = new System.Windows.Forms.DataGridView();
            this.tabPageProperties = new System.Windows.Forms.TabPage();
            this.tabControlNodeProperties = new System.Windows.Forms.TabControl();
            this.tabPageExplorer = new System.Windows.Forms.TabPage();
            this.dataGridViewExplorer = new System.Windows.Forms.DataGridView();
            this.panelResetMax = new System.Windows.Forms.Panel();
            this.buttonResetMaxAll = new System.Windows.Forms.Button();
            this.buttonResetMax = new System.Windows.Forms.Button();
            this.tabPageValues = new System.Windows.Forms.TabPage();
            this.pictureBoxValuesPlan = new System.Windows.Forms.PictureBox();
            this.panelValues = new System.Windows.Forms.Panel();
            this.labelLocation = new System.Windows.Forms.Label();
            this.labelDeviceType = new System.Windows.Forms.Label();
            this.labelEasBusTimeoutVal = new System.Windows.Forms.Label();
            this.labelEasBusTimeout = new System.Windows.Forms.Label();
            this.comboBoxFilterAlgorithm = new System.Windows.Forms.ComboBox();
            this.labelFilter = new System.Windows.Forms.Label();
            this.labelVerUnit = new System.Windows.Forms.Label();
            this.labelTempUnit = new System.Windows.Forms.Label();
            this.labelRkUnit = new System.Windows.Forms.Label();
            this.textBoxContaThreshold1 = new System.Windows.Forms.TextBox();
            this.textBoxTempThreshold2 = new System.Windows.Forms.TextBox();
            this.textBoxTempThreshold1 = new System.Windows.Forms.TextBox();
            this.textBoxSmokeThreshold2 = new System.Windows.Forms.TextBox();
            this.textBoxSmokeThreshold1 = new System.Windows.Forms.TextBox();
            this.labelThreshold2 = new System.Windows.Forms.Label();
            this.labelThreshold1 = new System.Windows.Forms.Label();
            this.checkBoxDeviceActive = new System.Windows.Forms.CheckBox();
            this.labelTimeMasterVal = new System.Windows.Forms.Label();
            this.labelTimeMaster = new System.Windows.Forms.Label();
            this.labelSmokeConcentration = new System.Windows.Forms.Label();
            this.labelVer = new System.Windows.Forms.Label();
            this.labelTemp = new System.Windows.Forms.Label();
            this.labelRk = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelFirmwareVersion = new System.Windows.Forms.Label();
            this.labelVds = new System.Windows.Forms.Label();
            this.labelMaster = new System.Windows.Forms.Label();
            this.labelContamination = new System.Windows.Forms.Label();
            this.labelMasterVal = new System.Windows.Forms.Label();
            this.labelTemperature = new System.Windows.Forms.Label();
            this.labelVdSVal = new System.Windows.Forms.Label();
            this.tabPagePlan = new System.Windows.Forms.TabPage();
            this.buttonPdf = new System.Windows.Forms.Button();
            this.pictureBoxPlan = new System.Windows.Forms.PictureBox();
            this.tabPageCurve = new System.Windows.Forms.TabPage();
            this.chartCurve = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.panelCurveNavigation = new System.Windows.Forms.Panel();
            this.labelDBTime = new System.Windows.Forms.Label();
            this.checkBoxShowContamination = new System.Windows.Forms.CheckBox();
            this.checkBoxShowTemperature = new System.Windows.Forms.CheckBox();
            this.checkBoxShowSmoke = new System.Windows.Forms.CheckBox();
            this.textBoxCursorX = new System.Windows.Forms.TextBox();
            this.comboBoxTimeFormat = new System.Windows.Forms.ComboBox();
            this.buttonTimeBack = new System.Windows.Forms.Button();
            this.comboBoxTimeSpan = new System.Windows.Forms.ComboBox();
            this.buttonTimeForward = new System.Windows.Forms.Button();
            this.labelTimeSpan = new System.Windows.Forms.Label();
            this.flowLayoutPanelOkCancel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.treeViewDevices = new System.Windows.Forms.TreeView();
            this.imageListTreeIcons = new System.Windows.Forms.ImageList(this.components);
            this.imageListAwg = new System.Windows.Forms.ImageList(this.components);
            this.groupBoxHeader = new System.Windows.Forms.GroupBox();
            this.buttonStoreOverview = new System.Windows.Forms.Button();
            this.labelAlarm = new System.Windows.Forms.Label();
            this.labelWarning = new System.Windows.Forms.Label();
            this.labelMalfunction = new System.Windows.Forms.Label();
            this.labelLeds = new System.Windows.Forms.Label();
            this.ledAlarm = new EASWindowsFormsControlLibrary.Led();
            this.ledWarning = new EASWindowsFormsControlLibrary.Led();
            this.ledMalfunction = new EASWindowsFormsControlLibrary.Led();
            this.ledOperation = new EASWindowsFormsControlLibrary.Led();
            this.pictureBoxEASIcon = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.printToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exportCsvToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.hilfeToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.excelExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.storeLocationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.geräteAktualisierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.infoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textBoxEventMessage = new EventTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewEvent)).BeginInit();
            this.tabControlMain.SuspendLayout();
            this.tabPageOverview.SuspendLayout();
            this.panelOverview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxOverview)).BeginInit();
            this.tabPageEvents.SuspendLayout();
            this.tabPageHistory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewHistory)).BeginInit();
            this.tabPageProperties.SuspendLayout();
            this.tabControlNodeProperties.SuspendLayout();
            this.tabPageExplorer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExplorer)).BeginInit();
            this.panelResetMax.SuspendLayout();
            this.tabPageValues.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxValuesPlan)).BeginInit();
            this.panelValues.SuspendLayout();
            this.tabPagePlan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlan)).BeginInit();
            this.tabPageCurve.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartCurve)).BeginInit();
            this.panelCurveNavigation.SuspendLayout();
            this.flowLayoutPanelOkCancel.SuspendLayout();
            this.groupBoxHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEASIcon)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewEvent
            // 
            this.dataGridViewEvent.AllowUserToAddRows = false;
            this.dataGridViewEvent.AllowUserToDeleteRows = false;
            this.dataGridViewEvent.AllowUserToOrderColumns = true;
            this.dataGridViewEvent.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewEvent.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewEvent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewEvent.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewEvent.Name = "dataGridViewEvent";
            this.dataGridViewEvent.ReadOnly = true;
            this.dataGridViewEvent.RowTemplate.Height = 24;
            this.dataGridViewEvent.Size = new System.Drawing.Size(994, 352);
            this.dataGridViewEvent.TabIndex = 1;
            this.dataGridViewEvent.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewEvent_CellContentClick);
            this.dataGridViewEvent.SelectionChanged += new System.EventHandler(this.dataGridViewEvent_SelectionChanged);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipText = "ToolTipText";
            this.notifyIcon1.BalloonTipTitle = "ToolTip";
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "AWGViewer";
            this.notifyIcon1.Visible = true;
            // 
            // tabControlMain
            // 
            this.tabControlMain.Controls.Add(this.tabPageOverview);
            this.tabControlMain.Controls.Add(this.tabPageEvents);
            this.tabControlMain.Controls.Add(this.tabPageHistory);
            this.tabControlMain.Controls.Add(this.tabPageProperties);
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlMain.Location = new System.Drawing.Point(0, 127);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(1008, 384);
            this.tabControlMain.TabIndex = 0;
            this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMain_SelectedIndexChanged);
            // 
            // tabPageOverview
            // 
            this.tabPageOverview.Controls.Add(this.panelOverview);
            this.tabPageOverview.Location = new System.Drawing.Point(4, 22);
            this.tabPageOverview.Margin = new System.Windows.Forms.Padding(2);
            this.tabPageOverview.Name = "tabPageOverview";
            this.tabPageOverview.Padding = new System.Windows.Forms.Padding(2);
            this.tabPageOverview.Size = new System.Drawing.Size(1000, 358);
            this.tabPageOverview.TabIndex = 3;
            this.tabPageOverview.Text = "Übersicht";
            this.tabPageOverview.UseVisualStyleBackColor = true;
            // 
            // panelOverview
            // 
            this.panelOverview.Controls.Add(this.pictureBoxOverview);
            this.panelOverview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelOverview.Location = new System.Drawing.Point(2, 2);
            this.panelOverview.Margin = new System.Windows.Forms.Padding(2);
            this.panelOverview.Name = "panelOverview";
            this.panelOverview.Size = new System.Drawing.Size(996, 354);
            this.panelOverview.TabIndex = 0;
            // 
            // pictureBoxOverview
            // 
            this.pictureBoxOverview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxOverview.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxOverview.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBoxOverview.Name = "pictureBoxOverview";
            this.pictureBoxOverview.Size = new System.Drawing.Size(996, 354);
            this.pictureBoxOverview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxOverview.TabIndex = 0;
            this.pictureBoxOverview.TabStop = false;
            // 
            // tabPageEvents
            // 
            this.tabPageEvents.Controls.Add(this.dataGridViewEvent);
            this.tabPageEvents.Location = new System.Drawing.Point(4, 22);
            this.tabPageEvents.Name = "tabPageEvents";
            this.tabPageEvents.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageEvents.Size = new System.Drawing.Size(1000, 358);
            this.tabPageEvents.TabIndex = 0;
            this.tabPageEvents.Text = "Meldungen";
            this.tabPageEvents.UseVisualStyleBackColor = true;
            // 
            // tabPageHistory
            // 
            this.tabPageHistory.Controls.Add(this.dataGridViewHistory);
            this.tabPageHistory.Location = new System.Drawing.Point(4, 22);
            this.tabPageHistory.Name = "tabPageHistory";
            this.tabPageHistory.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHistory.Size = new System.Drawing.Size(1000, 358);
            this.tabPageHistory.TabIndex = 2;
            this.tabPageHistory.Text = "Historie";
            this.tabPageHistory.UseVisualStyleBackColor = true;
            // 
            // dataGridViewHistory
            // 
            this.dataGridViewHistory.AllowUserToAddRows = false;
            this.dataGridViewHistory.AllowUserToDeleteRows = false;
            this.dataGridViewHistory.AllowUserToOrderColumns = true;
            this.dataGridViewHistory.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewHistory.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewHistory.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewHistory.Name = "dataGridViewHistory";
            this.dataGridViewHistory.ReadOnly = true;
            this.dataGridViewHistory.RowTemplate.Height = 24;
            this.dataGridViewHistory.Size = new System.Drawing.Size(994, 352);
            this.dataGridViewHistory.TabIndex = 0;
            this.dataGridViewHistory.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewEvent_CellContentClick);
            // 
            // tabPageProperties
            // 
            this.tabPageProperties.Controls.Add(this.tabControlNodeProperties);
            this.tabPageProperties.Controls.Add(this.flowLayoutPanelOkCancel);
            this.tabPageProperties.Controls.Add(this.treeViewDevices);
            this.tabPageProperties.Location = new System.Drawing.Point(4, 22);
            this.tabPageProperties.Name = "tabPageProperties";
            this.tabPageProperties.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageProperties.Size = new System.Drawing.Size(1000, 358);
            this.tabPageProperties.TabIndex = 1;
            this.tabPageProperties.Text = "Eigenschaften";
            this.tabPageProperties.UseVisualStyleBackColor = true;
            // 
            // tabControlNodeProperties
            // 
            this.tabControlNodeProperties.Controls.Add(this.tabPageExplorer);
            this.tabControlNodeProperties.Controls.Add(this.tabPageValues);
            this.tabControlNodeProperties.Controls.Add(this.tabPagePlan);
            this.tabControlNodeProperties.Controls.Add(this.tabPageCurve);
            this.tabControlNodeProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlNodeProperties.Location = new System.Drawing.Point(234, 3);
            this.tabControlNodeProperties.Name = "tabControlNodeProperties";
            this.tabControlNodeProperties.SelectedIndex = 0;
            this.tabControlNodeProperties.Size = new System.Drawing.Size(763, 318);
            this.tabControlNodeProperties.TabIndex = 1;
            this.tabControlNodeProperties.SelectedIndexChanged += new System.EventHandler(this.tabControlNodeProperties_SelectedIndexChanged);
            // 
            // tabPageExplorer
            // 
            this.tabPageExplorer.Controls.Add(this.dataGridViewExplorer);
            this.tabPageExplorer.Controls.Add(this.panelResetMax);
            this.tabPageExplorer.Location = new System.Drawing.Point(4, 22);
            this.tabPageExplorer.Margin = new System.Windows.Forms.Padding(2);
            this.tabPageExplorer.Name = "tabPageExplorer";
            this.tabPageExplorer.Padding = new System.Windows.Forms.Padding(2);
            this.tabPageExplorer.Size = new System.Drawing.Size(755, 292);
            this.tabPageExplorer.TabIndex = 4;
            this.tabPageExplorer.Text = "Explorer";
            this.tabPageExplorer.UseVisualStyleBackColor = true;
            // 
            // dataGridViewExplorer
            // 
            this.dataGridViewExplorer.AllowUserToAddRows = false;
            this.dataGridViewExplorer.AllowUserToDeleteRows = false;
            this.dataGridViewExplorer.AllowUserToOrderColumns = true;
            this.dataGridViewExplorer.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewExplorer.Location = new System.Drawing.Point(2, 2);
            this.dataGridViewExplorer.Margin = new System.Windows.Forms.Padding(2);
            this.dataGridViewExplorer.Name = "dataGridViewExplorer";
            this.dataGridViewExplorer.ReadOnly = true;
            this.dataGridViewExplorer.RowTemplate.Height = 24;
            this.dataGridViewExplorer.Size = new System.Drawing.Size(751, 249);
            this.dataGridViewExplorer.TabIndex = 0;
            this.dataGridViewExplorer.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewEvent_CellContentClick);
            // 
            // panelResetMax
            // 
            this.panelResetMax.Controls.Add(this.buttonResetMaxAll);
            this.panelResetMax.Controls.Add(this.buttonResetMax);
            this.panelResetMax.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelResetMax.Location = new System.Drawing.Point(2, 251);
            this.panelResetMax.Margin = new System.Windows.Forms.Padding(2);
            this.panelResetMax.Name = "panelResetMax";
            this.panelResetMax.Size = new System.Drawing.Size(751, 39);
            this.panelResetMax.TabIndex = 12;
            // 
            // buttonResetMaxAll
            // 
            this.buttonResetMaxAll.Location = new System.Drawing.Point(385, 2);
            this.buttonResetMaxAll.Margin = new System.Windows.Forms.Padding(2);
            this.buttonResetMaxAll.Name = "buttonResetMaxAll";
            this.buttonResetMaxAll.Size = new System.Drawing.Size(121, 35);
            this.buttonResetMaxAll.TabIndex = 12;
            this.buttonResetMaxAll.Text = "ALLE Max-Werte rücksetzen";
            this.buttonResetMaxAll.UseVisualStyleBackColor = true;
            this.buttonResetMaxAll.Click += new System.EventHandler(this.buttonResetMaxAll_Click);
            // 
            // buttonResetMax
            // 
            this.buttonResetMax.Location = new System.Drawing.Point(201, 2);
            this.buttonResetMax.Margin = new System.Windows.Forms.Padding(2);
            this.buttonResetMax.Name = "buttonResetMax";
            this.buttonResetMax.Size = new System.Drawing.Size(121, 35);
            this.buttonResetMax.TabIndex = 11;
            this.buttonResetMax.Text = "Max-Werte aus Tabelle rücksetzen";
            this.buttonResetMax.UseVisualStyleBackColor = true;
            this.buttonResetMax.Click += new System.EventHandler(this.buttonResetMax_Click);
            // 
            // tabPageValues
            // 
            this.tabPageValues.Controls.Add(this.pictureBoxValuesPlan);
            this.tabPageValues.Controls.Add(this.panelValues);
            this.tabPageValues.Location = new System.Drawing.Point(4, 22);
            this.tabPageValues.Name = "tabPageValues";
            this.tabPageValues.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageValues.Size = new System.Drawing.Size(755, 292);
            this.tabPageValues.TabIndex = 0;
            this.tabPageValues.Text = "Werte";
            this.tabPageValues.UseVisualStyleBackColor = true;
            // 
            // pictureBoxValuesPlan
            // 
            this.pictureBoxValuesPlan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxValuesPlan.Location = new System.Drawing.Point(3, 227);
            this.pictureBoxValuesPlan.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBoxValuesPlan.Name = "pictureBoxValuesPlan";
            this.pictureBoxValuesPlan.Size = new System.Drawing.Size(749, 62);
            this.pictureBoxValuesPlan.TabIndex = 34;
            this.pictureBoxValuesPlan.TabStop = false;
            // 
            // panelValues
            // 
            this.panelValues.Controls.Add(this.labelLocation);
            this.panelValues.Controls.Add(this.labelDeviceType);
            this.panelValues.Controls.Add(this.labelEasBusTimeoutVal);
            this.panelValues.Controls.Add(this.labelEasBusTimeout);
            this.panelValues.Controls.Add(this.comboBoxFilterAlgorithm);
            this.panelValues.Controls.Add(this.labelFilter);
            this.panelValues.Controls.Add(this.labelVerUnit);
            this.panelValues.Controls.Add(this.labelTempUnit);
            this.panelValues.Controls.Add(this.labelRkUnit);
            this.panelValues.Controls.Add(this.textBoxContaThreshold1);
            this.panelValues.Controls.Add(this.textBoxTempThreshold2);
            this.panelValues.Controls.Add(this.textBoxTempThreshold1);
            this.panelValues.Controls.Add(this.textBoxSmokeThreshold2);
            this.panelValues.Controls.Add(this.textBoxSmokeThreshold1);
            this.panelValues.Controls.Add(this.labelThreshold2);
            this.panelValues.Controls.Add(this.labelThreshold1);
            this.panelValues.Controls.Add(this.checkBoxDeviceActive);
            this.panelValues.Controls.Add(this.labelTimeMasterVal);
            this.panelValues.Controls.Add(this.labelTimeMaster);
            this.panelValues.Controls.Add(this.labelSmokeConcentration);
            this.panelValues.Controls.Add(this.labelVer);
            this.panelValues.Controls.Add(this.labelTemp);
            this.panelValues.Controls.Add(this.labelRk);
            this.panelValues.Controls.Add(this.labelVersion);
            this.panelValues.Controls.Add(this.labelFirmwareVersion);
            this.panelValues.Controls.Add(this.labelVds);
            this.panelValues.Controls.Add(this.labelMaster);
            this.panelValues.Controls.Add(this.labelContamination);
            this.panelValues.Controls.Add(this.labelMasterVal);
            this.panelValues.Controls.Add(this.labelTemperature);
            this.panelValues.Controls.Add(this.labelVdSVal);
            this.panelValues.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelValues.Location = new System.Drawing.Point(3, 3);
            this.panelValues.Margin = new System.Windows.Forms.Padding(2);
            this.panelValues.Name = "panelValues";
            this.panelValues.Size = new System.Drawing.Size(749, 224);
            this.panelValues.TabIndex = 33;
            // 
            // labelLocation
            // 
            this.labelLocation.AutoSize = true;
            this.labelLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLocation.Location = new System.Drawing.Point(323, 8);
            this.labelLocation.Name = "labelLocation";
            this.labelLocation.Size = new System.Drawing.Size(63, 16);
            this.labelLocation.TabIndex = 63;
            this.labelLocation.Text = "location";
            // 
            // labelDeviceType
            // 
            this.labelDeviceType.AutoSize = true;
            this.labelDeviceType.Location = new System.Drawing.Point(18, 10);
            this.labelDeviceType.Name = "labelDeviceType";
            this.labelDeviceType.Size = new System.Drawing.Size(83, 13);
            this.labelDeviceType.TabIndex = 62;
            this.labelDeviceType.Text = "SECURUSType";
            // 
            // labelEasBusTimeoutVal
            // 
            this.labelEasBusTimeoutVal.AutoSize = true;
            this.labelEasBusTimeoutVal.Location = new System.Drawing.Point(164, 201);
            this.labelEasBusTimeoutVal.Name = "labelEasBusTimeoutVal";
            this.labelEasBusTimeoutVal.Size = new System.Drawing.Size(25, 13);
            this.labelEasBusTimeoutVal.TabIndex = 61;
            this.labelEasBusTimeoutVal.Text = "120";
            // 
            // labelEasBusTimeout
            // 
            this.labelEasBusTimeout.AutoSize = true;
            this.labelEasBusTimeout.Location = new System.Drawing.Point(18, 201);
            this.labelEasBusTimeout.Name = "labelEasBusTimeout";
            this.labelEasBusTimeout.Size = new System.Drawing.Size(90, 13);
            this.labelEasBusTimeout.TabIndex = 60;
            this.labelEasBusTimeout.Text = "EAS-Bus Timeout";
            // 
            // comboBoxFilterAlgorithm
            // 
            this.comboBoxFilterAlgorithm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFilterAlgorithm.FormattingEnabled = true;
            this.comboBoxFilterAlgorithm.Location = new System.Drawing.Point(467, 67);
            this.comboBoxFilterAlgorithm.Name = "comboBoxFilterAlgorithm";
            this.comboBoxFilterAlgorithm.Size = new System.Drawing.Size(62, 21);
            this.comboBoxFilterAlgorithm.TabIndex = 59;
            // 
            // labelFilter
            // 
            this.labelFilter.AutoSize = true;
            this.labelFilter.Location = new System.Drawing.Point(464, 37);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(47, 13);
            this.labelFilter.TabIndex = 58;
            this.labelFilter.Text = "Glättung";
            // 
            // labelVerUnit
            // 
            this.labelVerUnit.AutoSize = true;
            this.labelVerUnit.Location = new System.Drawing.Point(410, 135);
            this.labelVerUnit.Name = "labelVerUnit";
            this.labelVerUnit.Size = new System.Drawing.Size(15, 13);
            this.labelVerUnit.TabIndex = 57;
            this.labelVerUnit.Text = "%";
            // 
            // labelTempUnit
            // 
            this.labelTempUnit.AutoSize = true;
            this.labelTempUnit.Location = new System.Drawing.Point(410, 102);
            this.labelTempUnit.Name = "labelTempUnit";
            this.labelTempUnit.Size = new System.Drawing.Size(18, 13);
            this.labelTempUnit.TabIndex = 56;
            this.labelTempUnit.Text = "°C";
            // 
            // labelRkUnit
            // 
            this.labelRkUnit.AutoSize = true;
            this.labelRkUnit.Location = new System.Drawing.Point(410, 71);
            this.labelRkUnit.Name = "labelRkUnit";
            this.labelRkUnit.Size = new System.Drawing.Size(15, 13);
            this.labelRkUnit.TabIndex = 55;
            this.labelRkUnit.Text = "%";
            // 
            // textBoxContaThreshold1
            // 
            this.textBoxContaThreshold1.Location = new System.Drawing.Point(240, 132);
            this.textBoxContaThreshold1.Name = "textBoxContaThreshold1";
            this.textBoxContaThreshold1.Size = new System.Drawing.Size(51, 20);
            this.textBoxContaThreshold1.TabIndex = 54;
            this.textBoxContaThreshold1.Click += new System.EventHandler(this.text_Click);
            // 
            // textBoxTempThreshold2
            // 
            this.textBoxTempThreshold2.Location = new System.Drawing.Point(326, 98);
            this.textBoxTempThreshold2.Name = "textBoxTempThreshold2";
            this.textBoxTempThreshold2.Size = new System.Drawing.Size(51, 20);
            this.textBoxTempThreshold2.TabIndex = 53;
            this.textBoxTempThreshold2.Click += new System.EventHandler(this.text_Click);
            // 
            // textBoxTempThreshold1
            // 
            this.textBoxTempThreshold1.Location = new System.Drawing.Point(240, 98);
            this.textBoxTempThreshold1.Name = "textBoxTempThreshold1";
            this.textBoxTempThreshold1.Size = new System.Drawing.Size(51, 20);
            this.textBoxTempThreshold1.TabIndex = 52;
            this.textBoxTempThreshold1.Click += new System.EventHandler(this.text_Click);
            // 
            // textBoxSmokeThreshold2
            // 
            this.textBoxSmokeThreshold2.Location = new System.Drawing.Point(326, 67);
            this.textBoxSmokeThreshold2.Name = "textBoxSmokeThreshold2";
            this.textBoxSmokeThreshold2.Size = new System.Drawing.Size(51, 20);
            this.textBoxSmokeThreshold2.TabIndex = 51;
            this.textBoxSmokeThreshold2.Click += new System.EventHandler(this.text_Click);
            // 
            // textBoxSmokeThreshold1
            // 
            this.textBoxSmokeThreshold1.Location = new System.Drawing.Point(240, 67);
            this.textBoxSmokeThreshold1.Name = "textBoxSmokeThreshold1";
            this.textBoxSmokeThreshold1.Size = new System.Drawing.Size(51, 20);
            this.textBoxSmokeThreshold1.TabIndex = 50;
            this.textBoxSmokeThreshold1.Click += new System.EventHandler(this.text_Click);
            // 
            // labelThreshold2
            // 
            this.labelThreshold2.AutoSize = true;
            this.labelThreshold2.Location = new System.Drawing.Point(323, 39);
            this.labelThreshold2.Name = "labelThreshold2";
            this.labelThreshold2.Size = new System.Drawing.Size(59, 13);
            this.labelThreshold2.TabIndex = 49;
            this.labelThreshold2.Text = "Schwelle 2";
            // 
            // labelThreshold1
            // 
            this.labelThreshold1.AutoSize = true;
            this.labelThreshold1.Location = new System.Drawing.Point(237, 39);
            this.labelThreshold1.Name = "labelThreshold1";
            this.labelThreshold1.Size = new System.Drawing.Size(59, 13);
            this.labelThreshold1.TabIndex = 48;
            this.labelThreshold1.Text = "Schwelle 1";
            // 
            // checkBoxDeviceActive
            // 
            this.checkBoxDeviceActive.AutoSize = true;
            this.checkBoxDeviceActive.Location = new System.Drawing.Point(21, 37);
            this.checkBoxDeviceActive.Name = "checkBoxDeviceActive";
            this.checkBoxDeviceActive.Size = new System.Drawing.Size(92, 17);
            this.checkBoxDeviceActive.TabIndex = 47;
            this.checkBoxDeviceActive.Text = "Gerät aktiviert";
            this.checkBoxDeviceActive.UseVisualStyleBackColor = true;
            // 
            // labelTimeMasterVal
            // 
            this.labelTimeMasterVal.AutoSize = true;
            this.labelTimeMasterVal.Location = new System.Drawing.Point(164, 167);
            this.labelTimeMasterVal.Name = "labelTimeMasterVal";
            this.labelTimeMasterVal.Size = new System.Drawing.Size(38, 13);
            this.labelTimeMasterVal.TabIndex = 46;
            this.labelTimeMasterVal.Text = "inaktiv";
            // 
            // labelTimeMaster
            // 
            this.labelTimeMaster.AutoSize = true;
            this.labelTimeMaster.Location = new System.Drawing.Point(18, 167);
            this.labelTimeMaster.Name = "labelTimeMaster";
            this.labelTimeMaster.Size = new System.Drawing.Size(60, 13);
            this.labelTimeMaster.TabIndex = 45;
            this.labelTimeMaster.Text = "Zeit Master";
            // 
            // labelSmokeConcentration
            // 
            this.labelSmokeConcentration.AutoSize = true;
            this.labelSmokeConcentration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSmokeConcentration.Location = new System.Drawing.Point(164, 71);
            this.labelSmokeConcentration.Name = "labelSmokeConcentration";
            this.labelSmokeConcentration.Size = new System.Drawing.Size(28, 13);
            this.labelSmokeConcentration.TabIndex = 36;
            this.labelSmokeConcentration.Text = "110";
            // 
            // labelVer
            // 
            this.labelVer.AutoSize = true;
            this.labelVer.Location = new System.Drawing.Point(18, 135);
            this.labelVer.Name = "labelVer";
            this.labelVer.Size = new System.Drawing.Size(80, 13);
            this.labelVer.TabIndex = 35;
            this.labelVer.Text = "Verschmutzung";
            // 
            // labelTemp
            // 
            this.labelTemp.AutoSize = true;
            this.labelTemp.Location = new System.Drawing.Point(18, 102);
            this.labelTemp.Name = "labelTemp";
            this.labelTemp.Size = new System.Drawing.Size(61, 13);
            this.labelTemp.TabIndex = 34;
            this.labelTemp.Text = "Temperatur";
            // 
            // labelRk
            // 
            this.labelRk.AutoSize = true;
            this.labelRk.Location = new System.Drawing.Point(18, 71);
            this.labelRk.Name = "labelRk";
            this.labelRk.Size = new System.Drawing.Size(103, 13);
            this.labelRk.TabIndex = 33;
            this.labelRk.Text = "Rauchkonzentration";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(164, 71);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(35, 13);
            this.labelVersion.TabIndex = 39;
            this.labelVersion.Text = "2.0.xx";
            // 
            // labelFirmwareVersion
            // 
            this.labelFirmwareVersion.AutoSize = true;
            this.labelFirmwareVersion.Location = new System.Drawing.Point(18, 70);
            this.labelFirmwareVersion.Name = "labelFirmwareVersion";
            this.labelFirmwareVersion.Size = new System.Drawing.Size(87, 13);
            this.labelFirmwareVersion.TabIndex = 40;
            this.labelFirmwareVersion.Text = "Version Firmware";
            // 
            // labelVds
            // 
            this.labelVds.AutoSize = true;
            this.labelVds.Location = new System.Drawing.Point(18, 101);
            this.labelVds.Name = "labelVds";
            this.labelVds.Size = new System.Drawing.Size(62, 13);
            this.labelVds.TabIndex = 41;
            this.labelVds.Text = "VdS Modus";
            // 
            // labelMaster
            // 
            this.labelMaster.AutoSize = true;
            this.labelMaster.Location = new System.Drawing.Point(18, 134);
            this.labelMaster.Name = "labelMaster";
            this.labelMaster.Size = new System.Drawing.Size(74, 13);
            this.labelMaster.TabIndex = 43;
            this.labelMaster.Text = "Master Modus";
            // 
            // labelContamination
            // 
            this.labelContamination.AutoSize = true;
            this.labelContamination.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelContamination.Location = new System.Drawing.Point(164, 135);
            this.labelContamination.Name = "labelContamination";
            this.labelContamination.Size = new System.Drawing.Size(28, 13);
            this.labelContamination.TabIndex = 38;
            this.labelContamination.Text = "100";
            // 
            // labelMasterVal
            // 
            this.labelMasterVal.AutoSize = true;
            this.labelMasterVal.Location = new System.Drawing.Point(164, 135);
            this.labelMasterVal.Name = "labelMasterVal";
            this.labelMasterVal.Size = new System.Drawing.Size(38, 13);
            this.labelMasterVal.TabIndex = 44;
            this.labelMasterVal.Text = "inaktiv";
            // 
            // labelTemperature
            // 
            this.labelTemperature.AutoSize = true;
            this.labelTemperature.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTemperature.Location = new System.Drawing.Point(164, 102);
            this.labelTemperature.Name = "labelTemperature";
            this.labelTemperature.Size = new System.Drawing.Size(21, 13);
            this.labelTemperature.TabIndex = 37;
            this.labelTemperature.Text = "12";
            // 
            // labelVdSVal
            // 
            this.labelVdSVal.AutoSize = true;
            this.labelVdSVal.Location = new System.Drawing.Point(164, 102);
            this.labelVdSVal.Name = "labelVdSVal";
            this.labelVdSVal.Size = new System.Drawing.Size(38, 13);
            this.labelVdSVal.TabIndex = 42;
            this.labelVdSVal.Text = "inaktiv";
            // 
            // tabPagePlan
            // 
            this.tabPagePlan.Controls.Add(this.buttonPdf);
            this.tabPagePlan.Controls.Add(this.pictureBoxPlan);
            this.tabPagePlan.Location = new System.Drawing.Point(4, 22);
            this.tabPagePlan.Name = "tabPagePlan";
            this.tabPagePlan.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePlan.Size = new System.Drawing.Size(755, 292);
            this.tabPagePlan.TabIndex = 3;
            this.tabPagePlan.Text = "Lageplan";
            this.tabPagePlan.UseVisualStyleBackColor = true;
            // 
            // buttonPdf
            // 
            this.buttonPdf.Location = new System.Drawing.Point(164, 6);
            this.buttonPdf.Name = "buttonPdf";
            this.buttonPdf.Size = new System.Drawing.Size(90, 23);
            this.buttonPdf.TabIndex = 1;
            this.buttonPdf.Text = "PDF öffnen";
            this.buttonPdf.UseVisualStyleBackColor = true;
            this.buttonPdf.Click += new System.EventHandler(this.buttonPdf_Click);
            // 
            // pictureBoxPlan
            // 
            this.pictureBoxPlan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxPlan.Location = new System.Drawing.Point(3, 3);
            this.pictureBoxPlan.Name = "pictureBoxPlan";
            this.pictureBoxPlan.Size = new System.Drawing.Size(749, 286);
            this.pictureBoxPlan.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxPlan.TabIndex = 0;
            this.pictureBoxPlan.TabStop = false;
            // 
            // tabPageCurve
            // 
            this.tabPageCurve.Controls.Add(this.chartCurve);
            this.tabPageCurve.Controls.Add(this.panelCurveNavigation);
            this.tabPageCurve.Location = new System.Drawing.Point(4, 22);
            this.tabPageCurve.Name = "tabPageCurve";
            this.tabPageCurve.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCurve.Size = new System.Drawing.Size(755, 292);
            this.tabPageCurve.TabIndex = 2;
            this.tabPageCurve.Text = "Verlauf";
            this.tabPageCurve.UseVisualStyleBackColor = true;
            // 
            // chartCurve
            // 
            chartArea1.Name = "ChartArea1";
            this.chartCurve.ChartAreas.Add(chartArea1);
            this.chartCurve.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.chartCurve.Legends.Add(legend1);
            this.chartCurve.Location = new System.Drawing.Point(3, 60);
            this.chartCurve.Margin = new System.Windows.Forms.Padding(2);
            this.chartCurve.Name = "chartCurve";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chartCurve.Series.Add(series1);
            this.chartCurve.Size = new System.Drawing.Size(749, 229);
            this.chartCurve.TabIndex = 7;
            this.chartCurve.Text = "chartCurve";
            // 
            // panelCurveNavigation
            // 
            this.panelCurveNavigation.Controls.Add(this.labelDBTime);
            this.panelCurveNavigation.Controls.Add(this.checkBoxShowContamination);
            this.panelCurveNavigation.Controls.Add(this.checkBoxShowTemperature);
            this.panelCurveNavigation.Controls.Add(this.checkBoxShowSmoke);
            this.panelCurveNavigation.Controls.Add(this.textBoxCursorX);
            this.panelCurveNavigation.Controls.Add(this.comboBoxTimeFormat);
            this.panelCurveNavigation.Controls.Add(this.buttonTimeBack);
            this.panelCurveNavigation.Controls.Add(this.comboBoxTimeSpan);
            this.panelCurveNavigation.Controls.Add(this.buttonTimeForward);
            this.panelCurveNavigation.Controls.Add(this.labelTimeSpan);
            this.panelCurveNavigation.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelCurveNavigation.Location = new System.Drawing.Point(3, 3);
            this.panelCurveNavigation.Margin = new System.Windows.Forms.Padding(2);
            this.panelCurveNavigation.Name = "panelCurveNavigation";
            this.panelCurveNavigation.Size = new System.Drawing.Size(749, 57);
            this.panelCurveNavigation.TabIndex = 6;
            // 
            // labelDBTime
            // 
            this.labelDBTime.AutoSize = true;
            this.labelDBTime.Location = new System.Drawing.Point(687, 14);
            this.labelDBTime.Name = "labelDBTime";
            this.labelDBTime.Size = new System.Drawing.Size(21, 13);
            this.labelDBTime.TabIndex = 35;
            this.labelDBTime.Text = "0 s";
            // 
            // checkBoxShowContamination
            // 
            this.checkBoxShowContamination.AutoSize = true;
            this.checkBoxShowContamination.Location = new System.Drawing.Point(522, 36);
            this.checkBoxShowContamination.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxShowContamination.Name = "checkBoxShowContamination";
            this.checkBoxShowContamination.Size = new System.Drawing.Size(99, 17);
            this.checkBoxShowContamination.TabIndex = 34;
            this.checkBoxShowContamination.Text = "Verschmutzung";
            this.checkBoxShowContamination.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowTemperature
            // 
            this.checkBoxShowTemperature.AutoSize = true;
            this.checkBoxShowTemperature.Location = new System.Drawing.Point(522, 20);
            this.checkBoxShowTemperature.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxShowTemperature.Name = "checkBoxShowTemperature";
            this.checkBoxShowTemperature.Size = new System.Drawing.Size(80, 17);
            this.checkBoxShowTemperature.TabIndex = 33;
            this.checkBoxShowTemperature.Text = "Temperatur";
            this.checkBoxShowTemperature.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowSmoke
            // 
            this.checkBoxShowSmoke.AutoSize = true;
            this.checkBoxShowSmoke.Location = new System.Drawing.Point(522, 4);
            this.checkBoxShowSmoke.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxShowSmoke.Name = "checkBoxShowSmoke";
            this.checkBoxShowSmoke.Size = new System.Drawing.Size(122, 17);
            this.checkBoxShowSmoke.TabIndex = 32;
            this.checkBoxShowSmoke.Text = "Rauchkonzentration";
            this.checkBoxShowSmoke.UseVisualStyleBackColor = true;
            // 
            // textBoxCursorX
            // 
            this.textBoxCursorX.Location = new System.Drawing.Point(229, 11);
            this.textBoxCursorX.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxCursorX.Name = "textBoxCursorX";
            this.textBoxCursorX.Size = new System.Drawing.Size(90, 20);
            this.textBoxCursorX.TabIndex = 31;
            // 
            // comboBoxTimeFormat
            // 
            this.comboBoxTimeFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTimeFormat.FormattingEnabled = true;
            this.comboBoxTimeFormat.Location = new System.Drawing.Point(786, 11);
            this.comboBoxTimeFormat.Name = "comboBoxTimeFormat";
            this.comboBoxTimeFormat.Size = new System.Drawing.Size(24, 21);
            this.comboBoxTimeFormat.TabIndex = 30;
            this.comboBoxTimeFormat.Visible = false;
            this.comboBoxTimeFormat.SelectedIndexChanged += new System.EventHandler(this.comboBoxTimeFormat_SelectedIndexChanged);
            // 
            // buttonTimeBack
            // 
            this.buttonTimeBack.Location = new System.Drawing.Point(340, 9);
            this.buttonTimeBack.Name = "buttonTimeBack";
            this.buttonTimeBack.Size = new System.Drawing.Size(75, 23);
            this.buttonTimeBack.TabIndex = 3;
            this.buttonTimeBack.Text = "Zurück";
            this.buttonTimeBack.UseVisualStyleBackColor = true;
            this.buttonTimeBack.Click += new System.EventHandler(this.buttonTimeBack_Click);
            // 
            // comboBoxTimeSpan
            // 
            this.comboBoxTimeSpan.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTimeSpan.FormattingEnabled = true;
            this.comboBoxTimeSpan.Location = new System.Drawing.Point(84, 11);
            this.comboBoxTimeSpan.Name = "comboBoxTimeSpan";
            this.comboBoxTimeSpan.Size = new System.Drawing.Size(121, 21);
            this.comboBoxTimeSpan.TabIndex = 1;
            this.comboBoxTimeSpan.SelectedIndexChanged += new System.EventHandler(this.comboBoxTimeSpan_SelectedIndexChanged);
            // 
            // buttonTimeForward
            // 
            this.buttonTimeForward.Location = new System.Drawing.Point(422, 8);
            this.buttonTimeForward.Name = "buttonTimeForward";
            this.buttonTimeForward.Size = new System.Drawing.Size(75, 23);
            this.buttonTimeForward.TabIndex = 4;
            this.buttonTimeForward.Text = "Vorwärts";
            this.buttonTimeForward.UseVisualStyleBackColor = true;
            this.buttonTimeForward.Click += new System.EventHandler(this.buttonTimeForward_Click);
            // 
            // labelTimeSpan
            // 
            this.labelTimeSpan.AutoSize = true;
            this.labelTimeSpan.Location = new System.Drawing.Point(10, 14);
            this.labelTimeSpan.Name = "labelTimeSpan";
            this.labelTimeSpan.Size = new System.Drawing.Size(60, 13);
            this.labelTimeSpan.TabIndex = 2;
            this.labelTimeSpan.Text = "Zeitbereich";
            // 
            // flowLayoutPanelOkCancel
            // 
            this.flowLayoutPanelOkCancel.Controls.Add(this.buttonOk);
            this.flowLayoutPanelOkCancel.Controls.Add(this.buttonCancel);
            this.flowLayoutPanelOkCancel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanelOkCancel.Location = new System.Drawing.Point(234, 321);
            this.flowLayoutPanelOkCancel.Name = "flowLayoutPanelOkCancel";
            this.flowLayoutPanelOkCancel.Size = new System.Drawing.Size(763, 34);
            this.flowLayoutPanelOkCancel.TabIndex = 2;
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(3, 3);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(84, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // treeViewDevices
            // 
            this.treeViewDevices.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeViewDevices.HideSelection = false;
            this.treeViewDevices.ImageIndex = 0;
            this.treeViewDevices.ImageList = this.imageListTreeIcons;
            this.treeViewDevices.Location = new System.Drawing.Point(3, 3);
            this.treeViewDevices.Name = "treeViewDevices";
            this.treeViewDevices.SelectedImageIndex = 0;
            this.treeViewDevices.Size = new System.Drawing.Size(231, 352);
            this.treeViewDevices.TabIndex = 0;
            this.treeViewDevices.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDevices_AfterSelect);
            // 
            // imageListTreeIcons
            // 
            this.imageListTreeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTreeIcons.ImageStream")));
            this.imageListTreeIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTreeIcons.Images.SetKeyName(0, "AWG");
            this.imageListTreeIcons.Images.SetKeyName(1, "RKS");
            this.imageListTreeIcons.Images.SetKeyName(2, "RSS");
            this.imageListTreeIcons.Images.SetKeyName(3, "SRV");
            this.imageListTreeIcons.Images.SetKeyName(4, "TKS");
            this.imageListTreeIcons.Images.SetKeyName(5, "Pt100");
            this.imageListTreeIcons.Images.SetKeyName(6, "RSA");
            // 
            // imageListAwg
            // 
            this.imageListAwg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListAwg.ImageStream")));
            this.imageListAwg.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListAwg.Images.SetKeyName(0, "rks_3.jpg");
            this.imageListAwg.Images.SetKeyName(1, "rks_3aws.jpg");
            this.imageListAwg.Images.SetKeyName(2, "rks_3w.jpg");
            this.imageListAwg.Images.SetKeyName(3, "rks_3a.jpg");
            this.imageListAwg.Images.SetKeyName(4, "rks_3as.jpg");
            this.imageListAwg.Images.SetKeyName(5, "rks_3aw.jpg");
            this.imageListAwg.Images.SetKeyName(6, "rks_3s.jpg");
            this.imageListAwg.Images.SetKeyName(7, "rks_3ws.jpg");
            // 
            // groupBoxHeader
            // 
            this.groupBoxHeader.Controls.Add(this.buttonStoreOverview);
            this.groupBoxHeader.Controls.Add(this.textBoxEventMessage);
            this.groupBoxHeader.Controls.Add(this.labelAlarm);
            this.groupBoxHeader.Controls.Add(this.labelWarning);
            this.groupBoxHeader.Controls.Add(this.labelMalfunction);
            this.groupBoxHeader.Controls.Add(this.labelLeds);
            this.groupBoxHeader.Controls.Add(this.ledAlarm);
            this.groupBoxHeader.Controls.Add(this.ledWarning);
            this.groupBoxHeader.Controls.Add(this.ledMalfunction);
            this.groupBoxHeader.Controls.Add(this.ledOperation);
            this.groupBoxHeader.Controls.Add(this.pictureBoxEASIcon);
            this.groupBoxHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxHeader.Location = new System.Drawing.Point(3, 47);
            this.groupBoxHeader.Name = "groupBoxHeader";
            this.groupBoxHeader.Size = new System.Drawing.Size(1006, 77);
            this.groupBoxHeader.TabIndex = 0;
            this.groupBoxHeader.TabStop = false;
            // 
            // buttonStoreOverview
            // 
            this.buttonStoreOverview.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonStoreOverview.Location = new System.Drawing.Point(776, 16);
            this.buttonStoreOverview.Margin = new System.Windows.Forms.Padding(2);
            this.buttonStoreOverview.Name = "buttonStoreOverview";
            this.buttonStoreOverview.Size = new System.Drawing.Size(77, 50);
            this.buttonStoreOverview.TabIndex = 10;
            this.buttonStoreOverview.Text = "Positionen speichern";
            this.buttonStoreOverview.UseVisualStyleBackColor = true;
            this.buttonStoreOverview.Visible = false;
            this.buttonStoreOverview.Click += new System.EventHandler(this.buttonStoreOverview_Click);
            // 
            // labelAlarm
            // 
            this.labelAlarm.AutoSize = true;
            this.labelAlarm.Location = new System.Drawing.Point(187, 53);
            this.labelAlarm.Name = "labelAlarm";
            this.labelAlarm.Size = new System.Drawing.Size(33, 13);
            this.labelAlarm.TabIndex = 9;
            this.labelAlarm.Text = "Alarm";
            // 
            // labelWarning
            // 
            this.labelWarning.AutoSize = true;
            this.labelWarning.Location = new System.Drawing.Point(128, 53);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Size = new System.Drawing.Size(51, 13);
            this.labelWarning.TabIndex = 8;
            this.labelWarning.Text = "Warnung";
            // 
            // labelMalfunction
            // 
            this.labelMalfunction.AutoSize = true;
            this.labelMalfunction.Location = new System.Drawing.Point(69, 53);
            this.labelMalfunction.Name = "labelMalfunction";
            this.labelMalfunction.Size = new System.Drawing.Size(44, 13);
            this.labelMalfunction.TabIndex = 7;
            this.labelMalfunction.Text = "Störung";
            // 
            // labelLeds
            // 
            this.labelLeds.AutoSize = true;
            this.labelLeds.Location = new System.Drawing.Point(10, 53);
            this.labelLeds.Name = "labelLeds";
            this.labelLeds.Size = new System.Drawing.Size(40, 13);
            this.labelLeds.TabIndex = 6;
            this.labelLeds.Text = "Betrieb";
            // 
            // ledAlarm
            // 
            this.ledAlarm.BackColor = System.Drawing.Color.Transparent;
            this.ledAlarm.ColorOff = System.Drawing.SystemColors.Control;
            this.ledAlarm.ColorOn = System.Drawing.Color.Red;
            this.ledAlarm.FlashIntervals = "500";
            this.ledAlarm.Location = new System.Drawing.Point(190, 18);
            this.ledAlarm.Name = "ledAlarm";
            this.ledAlarm.Size = new System.Drawing.Size(32, 32);
            this.ledAlarm.TabIndex = 5;
            // 
            // ledWarning
            // 
            this.ledWarning.BackColor = System.Drawing.Color.Transparent;
            this.ledWarning.ColorOff = System.Drawing.SystemColors.Control;
            this.ledWarning.ColorOn = System.Drawing.Color.Orange;
            this.ledWarning.FlashIntervals = "500";
            this.ledWarning.Location = new System.Drawing.Point(131, 18);
            this.ledWarning.Name = "ledWarning";
            this.ledWarning.Size = new System.Drawing.Size(32, 32);
            this.ledWarning.TabIndex = 4;
            // 
            // ledMalfunction
            // 
            this.ledMalfunction.BackColor = System.Drawing.Color.Transparent;
            this.ledMalfunction.ColorOff = System.Drawing.SystemColors.Control;
            this.ledMalfunction.ColorOn = System.Drawing.Color.Yellow;
            this.ledMalfunction.FlashIntervals = "500";
            this.ledMalfunction.Location = new System.Drawing.Point(72, 18);
            this.ledMalfunction.Name = "ledMalfunction";
            this.ledMalfunction.Size = new System.Drawing.Size(32, 32);
            this.ledMalfunction.TabIndex = 3;
            // 
            // ledOperation
            // 
            this.ledOperation.BackColor = System.Drawing.Color.Transparent;
            this.ledOperation.ColorOff = System.Drawing.SystemColors.Control;
            this.ledOperation.ColorOn = System.Drawing.Color.Green;
            this.ledOperation.FlashIntervals = "500";
            this.ledOperation.Location = new System.Drawing.Point(13, 18);
            this.ledOperation.Name = "ledOperation";
            this.ledOperation.Size = new System.Drawing.Size(32, 32);
            this.ledOperation.TabIndex = 2;
            this.ledOperation.Click += new System.EventHandler(this.operation_Click);
            // 
            // pictureBoxEASIcon
            // 
            this.pictureBoxEASIcon.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBoxEASIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxEASIcon.Image")));
            this.pictureBoxEASIcon.Location = new System.Drawing.Point(853, 16);
            this.pictureBoxEASIcon.Name = "pictureBoxEASIcon";
            this.pictureBoxEASIcon.Size = new System.Drawing.Size(150, 58);
            this.pictureBoxEASIcon.TabIndex = 1;
            this.pictureBoxEASIcon.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.tableLayoutPanel1.Controls.Add(this.groupBoxHeader, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.menuStrip1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1008, 127);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripButton,
            this.toolStripSeparator,
            this.toolStripSeparator1,
            this.exportCsvToolStripButton,
            this.hilfeToolStripButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1012, 20);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // printToolStripButton
            // 
            this.printToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.printToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("printToolStripButton.Image")));
            this.printToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.printToolStripButton.Name = "printToolStripButton";
            this.printToolStripButton.Size = new System.Drawing.Size(23, 17);
            this.printToolStripButton.Text = "&Drucken";
            this.printToolStripButton.Click += new System.EventHandler(this.printToolStripButton_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 20);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 20);
            // 
            // exportCsvToolStripButton
            // 
            this.exportCsvToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportCsvToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("exportCsvToolStripButton.Image")));
            this.exportCsvToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportCsvToolStripButton.Name = "exportCsvToolStripButton";
            this.exportCsvToolStripButton.Size = new System.Drawing.Size(23, 17);
            this.exportCsvToolStripButton.Text = "toolStripButtonExportCsv";
            this.exportCsvToolStripButton.Click += new System.EventHandler(this.toolStripButtonExportCsv_Click);
            // 
            // hilfeToolStripButton
            // 
            this.hilfeToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.hilfeToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("hilfeToolStripButton.Image")));
            this.hilfeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.hilfeToolStripButton.Name = "hilfeToolStripButton";
            this.hilfeToolStripButton.Size = new System.Drawing.Size(23, 17);
            this.hilfeToolStripButton.Text = "Hi&lfe";
            this.hilfeToolStripButton.Click += new System.EventHandler(this.helpToolStripButton_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolStripMenuOptions,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1012, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItemExit,
            this.printPreviewToolStripMenuItem,
            this.printToolStripMenuItem,
            this.excelExportToolStripMenuItem,
            this.storeLocationsToolStripMenuItem,
            this.toolStripMenuItem1});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.fileToolStripMenuItem.Text = "Datei";
            // 
            // exitToolStripMenuItemExit
            // 
            this.exitToolStripMenuItemExit.Name = "exitToolStripMenuItemExit";
            this.exitToolStripMenuItemExit.Size = new System.Drawing.Size(222, 22);
            this.exitToolStripMenuItemExit.Text = "Beenden";
            this.exitToolStripMenuItemExit.Click += new System.EventHandler(this.exitToolStripMenuItemExit_Click);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            this.printPreviewToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.printPreviewToolStripMenuItem.Text = "Druckvorschau ...";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.printPreviewToolStripMenuItem_Click);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.printToolStripMenuItem.Text = "Drucken ...";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // excelExportToolStripMenuItem
            // 
            this.excelExportToolStripMenuItem.Name = "excelExportToolStripMenuItem";
            this.excelExportToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.excelExportToolStripMenuItem.Text = "Excel Export ...";
            this.excelExportToolStripMenuItem.Click += new System.EventHandler(this.excelExportToolStripMenuItem_Click);
            // 
            // storeLocationsToolStripMenuItem
            // 
            this.storeLocationsToolStripMenuItem.Name = "storeLocationsToolStripMenuItem";
            this.storeLocationsToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.storeLocationsToolStripMenuItem.Text = "Ortskennungen speichern ...";
            this.storeLocationsToolStripMenuItem.Click += new System.EventHandler(this.storeLocationsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(222, 22);
            this.toolStripMenuItem1.Text = "Logs speichern ...";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // toolStripMenuOptions
            // 
            this.toolStripMenuOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem,
            this.geräteAktualisierenToolStripMenuItem});
            this.toolStripMenuOptions.Name = "toolStripMenuOptions";
            this.toolStripMenuOptions.Size = new System.Drawing.Size(90, 20);
            this.toolStripMenuOptions.Text = "Einstellungen";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.optionsToolStripMenuItem.Text = "Optionen ...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // geräteAktualisierenToolStripMenuItem
            // 
            this.geräteAktualisierenToolStripMenuItem.Name = "geräteAktualisierenToolStripMenuItem";
            this.geräteAktualisierenToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.geräteAktualisierenToolStripMenuItem.Text = "Geräte aktualisieren";
            this.geräteAktualisierenToolStripMenuItem.Click += new System.EventHandler(this.actualizeDeviceToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(24, 20);
            this.aboutToolStripMenuItem.Text = "?";
            // 
            // infoToolStripMenuItem
            // 
            this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            this.infoToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.infoToolStripMenuItem.Text = "Info ...";
            this.infoToolStripMenuItem.Click += new System.EventHandler(this.infoToolStripMenuItem_Click);
            // 
            // textBoxEventMessage
            // 
            this.textBoxEventMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxEventMessage.Enabled = false;
            this.textBoxEventMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxEventMessage.Location = new System.Drawing.Point(236, 16);
            this.textBoxEventMessage.Multiline = true;
            this.textBoxEventMessage.Name = "textBoxEventMessage";
            this.textBoxEventMessage.Size = new System.Drawing.Size(610, 50);
            this.textBoxEventMessage.TabIndex = 0;
            this.textBoxEventMessage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // Form1
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 511);
            this.Controls.Add(this.tabControlMain);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "SECURUS 90-MMO-09 Client";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AWGViewer_FormClosing);
            this.Load += new System.EventHandler(this.AWGViewer_Load);
            this.SizeChanged += new System.EventHandler(this.form_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewEvent)).EndInit();
            this.tabControlMain.ResumeLayout(false);
            this.tabPageOverview.ResumeLayout(false);
            this.panelOverview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxOverview)).EndInit();
            this.tabPageEvents.ResumeLayout(false);
            this.tabPageHistory.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewHistory)).EndInit();
            this.tabPageProperties.ResumeLayout(false);
            this.tabControlNodeProperties.ResumeLayout(false);
            this.tabPageExplorer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExplorer)).EndInit();
            this.panelResetMax.ResumeLayout(false);
            this.tabPageValues.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxValuesPlan)).EndInit();
            this.panelValues.ResumeLayout(false);
            this.panelValues.PerformLayout();
            this.tabPagePlan.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlan)).EndInit();
            this.tabPageCurve.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartCurve)).EndInit();
            this.panelCurveNavigation.ResumeLayout(false);
            this.panelCurveNavigation.PerformLayout();
            this.flowLayoutPanelOkCancel.ResumeLayout(false);
            this.groupBoxHeader.ResumeLayout(false);
            this.groupBoxHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEASIcon)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
