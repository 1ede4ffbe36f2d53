/*
 * Runs a multiplexing server that connects CAN adapter links to a client socket server and a
 * loopback gui socket server. A background start thread loads the license and the binary options
 * file, then builds the shared ServerMaster, MessageCache and socket servers. It then opens one
 * AdapterCommunication per configured connection and starts a periodic master thread.
 * ClientSocketReceiver routes client messages to adapters or the server master. ClientGuiReceiver
 * applies gui commands to the live Options, persists them with storeOptionsFile and echoes the
 * result to gui clients. A device scan runs on its own thread under scanLock, and it finishes only
 * when the gui answers with a ScanResult that endScan consumes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Reflection;
using System.Globalization;
using System.Configuration.Install;

using SoftwareLicenseGenerator;
using ElteBex;
using EASUtil;
using static ElteBex.MuxServerCmd;
using static ElteBex.CanClassMsg;

namespace QuabeNex
{
    /// <summary>
    /// Implements the check, connection-state, port and process callbacks itself, so this one
    /// instance is handed to the client socket server and to every AdapterCommunication as their
    /// listener, and their callbacks land in the methods below.
    /// </summary>
    public class MuxSrv : CommunicationCheckInterface, AdapterCommunication.ConnectionStateChange, PortInterface, ProcessInterface
    {
        /// <summary>
        /// Sleep period of the master loop in seconds; the same value is also passed to
        /// getLogFileName when the log file name is built at start.
        /// </summary>
        private const int masterCheckTimeSeconds = 10;
        private Thread masterThread;
        private Thread startThread;

        /// <summary>
        /// Size of the zero-filled block written before the option fields and again after them;
        /// loadOptionsFile skips exactly this many bytes before it reads the first field.
        /// </summary>
        private const int RESERVED_SIZE = 108;
        /// <summary>
        /// Size of the read buffer for the options file; bytes beyond this length are never read,
        /// and parts of the buffer past the bytes actually read stay zero.
        /// </summary>
        private const int MAX_OPTION_FILE_LEN = 15000;

        /// <summary>
        /// Flag bits packed into one byte per connection in the options file; loadOptionsFile and
        /// storeOptionsFile must use the same masks or stored connections change meaning.
        /// </summary>
        private const int CONNECTION_INITIALIZED = 0x01;
        private const int CONNECTION_TERMINATION = 0x80;
        private const int CONNECTION_HIGH_SPEED = 0x40;

        private ServerMaster serverMaster;
        private CommunicationHandler ch;

        /// <summary>
        /// comThread, ac, connectionIsOk and adapterProps are parallel arrays indexed by adapter
        /// number, all sized MuxServerConst.MAX_NR_ADAPTER; a null entry in ac means that adapter
        /// is not open.
        /// </summary>
        private Thread[] comThread = new Thread[MuxServerConst.MAX_NR_ADAPTER];
        private AdapterCommunication[] ac = new AdapterCommunication[MuxServerConst.MAX_NR_ADAPTER];

        private bool[] connectionIsOk = new bool[MuxServerConst.MAX_NR_ADAPTER];
        private AdapterProperties[] adapterProps = new AdapterProperties[MuxServerConst.MAX_NR_ADAPTER];

        /// <summary>
        /// Serializes loadOptionsFile and storeOptionsFile within this process, so a load never
        /// runs while a store is halfway through rewriting the file.
        /// </summary>
        private object fileLock = new object();
        private MessageCache msgCache;
        private CommunicationSocketServer socketServer;
        private CommunicationSocketServer guiServer;


        /// <summary>
        /// Live settings object; getOptions returns this same reference, so gui handlers that edit
        /// it change running behaviour even before the file is written.
        /// </summary>
        Options options = new Options(MuxServerConst.MAX_NR_ADAPTER);

        private License license;
        private MailHandling mailHandling;
        private InitValuesCmd initValuesCmd = new InitValuesCmd();
        private string startupPath;
        /// <summary>
        /// Static because the static getLicenseName builds the license path from it; it stays unset
        /// until StartThread has run its first lines.
        /// </summary>
        private static string configPath;
        private string logsPath;
        private string optionsFileName;
        private string assemblyVersion;
        private MuxGuiActionsInterface guiActions;
        /// <summary>
        /// scanStarted and scanActive, guarded by scanLock, form the scan state: both are true
        /// while ScanThread runs, only scanStarted is true while waiting for the gui's answer, and
        /// both are false when idle.
        /// </summary>
        private bool scanStarted = false;
        private bool scanActive = false;
        private object scanLock = new object();
        /// <summary>
        /// Result of the last finished scan; ScanThread sets it under scanLock and endScan clears
        /// it.
        /// </summary>
        private ScanResult scanResult;
        /// <summary>
        /// Sender interfaces of the client and gui socket servers; calling CanMsgReceived on them
        /// hands a message to that server for output rather than treating it as input.
        /// </summary>
        private SocketInterface css;
        private SocketInterface gss;
        /// <summary>
        /// Bit field taken from the license text; loadLicense expands it into the License counts
        /// and flags.
        /// </summary>
        private int featureMap;
        /// <summary>
        /// Used as license whenever no nonzero feature map is found, with licenseAvailable set to
        /// false on it.
        /// </summary>
        private License defaultLicense;

        /// <summary>
        /// Log file writer that replaces Console output; it stays null if creating the log file
        /// failed, and logFlush then does nothing.
        /// </summary>
        private StreamWriter writer;

        /// <summary>
        /// Returns at once because all setup runs on a background start thread, so license,
        /// options-derived objects and servers stay unset until StartThread completes.
        /// </summary>
        public MuxSrv(MuxGuiActionsInterface guiActions)
        {
            this.guiActions = guiActions;

            defaultLicense = new License();

            startThread = new Thread(new ThreadStart(StartThread));
            startThread.Name = "Start Thread";
            startThread.IsBackground = true;
            startThread.Start();
        }

        /// <summary>
        /// Writes the liveness of every created thread to the log before flushing, so a flush
        /// request also yields a thread report.
        /// </summary>
        private void logFlush()
        {
            if (writer != null)
            {
                logThreads();
                writer.Flush();
            }
        }

        /// <summary>
        /// The order of steps matters. Paths and logging come first, then license and options,
        /// because buildInitValuesCmd, ServerMaster and MessageCache read both. The socket senders
        /// must exist before MessageCache and the receivers are built, and adapters are opened only
        /// after msgCache and ch exist. Any exception stops the start and is only logged.
        /// </summary>
        private void StartThread()
        {
            try
            {
                startupPath = AppDomain.CurrentDomain.BaseDirectory;
                configPath = Path.Combine(startupPath, "config") + Path.DirectorySeparatorChar;
                logsPath = Path.Combine(startupPath, "logs") + Path.DirectorySeparatorChar;
                // A failure in this block leaves Console writing to its original output, and the
                // start continues without a log file.
                try
                {
                    UserManagement.checkOrCreateDirectory(logsPath);
                    UserManagement.checkOrCreateDirectory(configPath);
                    optionsFileName = configPath + "options.bin";
                    assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    string logfn = UserManagement.getLogFileName(logsPath, "serverOut", masterCheckTimeSeconds);
                    writer = new StreamWriter(logfn);
                    writer.AutoFlush = true;
                    // From here on every Console line of the process goes to the log file.
                    Console.SetOut(writer);
                }
                catch (System.Exception excep)
                {
                    Console.Out.WriteLine(System.DateTime.Now + " StartThread " + excep);
                }
                Console.Out.WriteLine(System.DateTime.Now + " Starting...");
                loadLicense();
                // license is never null here, since loadLicense assigns either a new License or
                // defaultLicense.
                Console.Out.WriteLine(System.DateTime.Now + " Accepting " + license.maxClientInstances + " clients");
                Console.Out.WriteLine(System.DateTime.Now + " Accepting " + license.maxAdapterInstances + " adapter");
                Console.Out.WriteLine(System.DateTime.Now + " Accepting " + license.maxAwgInstances + " awg/rks");
                if (license.allowModbus)
                    Console.Out.WriteLine(System.DateTime.Now + " modbus active");
                if (license.storeCurveData)
                    Console.Out.WriteLine(System.DateTime.Now + " store curve data active");

                // On any load failure the partly filled options object is thrown away and replaced
                // by a fresh default one, so no half-read values survive.
                bool ok = loadOptionsFile(optionsFileName, options);
                if (!ok)
                    options = new Options(MuxServerConst.MAX_NR_ADAPTER);
                buildInitValuesCmd();

                int i = assemblyVersion.LastIndexOf('.');
                assemblyVersion = assemblyVersion.Substring(0, i);

                serverMaster = new ServerMaster(DeviceAddress.buildLogicalServerAddress(), Assembly.GetExecutingAssembly().GetName().Version.ToString(), configPath, license.maxAwgInstances, options.easBusTimeout);

                ch = new CommunicationHandler();

                // With the onlyLocalClients license bit, the client server listens only on
                // loopback; otherwise it accepts any interface.
                IPAddress acceptIp = IPAddress.Any;
                if (license.onlyLocalClients)
                    acceptIp = IPAddress.Parse("127.0.0.1");

                // A stored base port of zero selects the built-in MUX_SERVER_PORT. The gui server
                // always listens one port lower on loopback, so a base port of 5000 puts the gui
                // on 4999.
                int serverPort = options.mmoServerBasePort;
                if (serverPort == 0)
                    serverPort = CommunicationSocket.MUX_SERVER_PORT;
                socketServer = new CommunicationSocketServer(acceptIp, serverPort, "", this, this, ConnectionType.ConnectionSocket);
                css = socketServer.getSenderInterface();
                // The receiver keeps a reference to the ac array itself, so adapters opened or
                // dropped later by openCommunication are seen without rebuilding it.
                ClientSocketReceiver csr = new ClientSocketReceiver(ac, serverMaster, this, css);
                serverMaster.setAdapterSender(csr);
                serverMaster.setTimeMaster(options.timeMaster);
                GuiPortInterface gpi = new GuiPortInterface(this);
                guiServer = new CommunicationSocketServer(IPAddress.Parse("127.0.0.1"), serverPort - 1,
                    "Gui", gpi, null, ConnectionType.ConnectionSocket);
                gss = guiServer.getSenderInterface();
                ClientGuiReceiver cgr = new ClientGuiReceiver(gss, this, css);
                mailHandling = new MailHandling(options);
                msgCache = new MessageCache(css, gss, csr, mailHandling, serverMaster,
                                            options.logCanActive, license.showCurve, license.storeCurveData,
                                            options.storeDays,
                                            options.dbTimeout,
                                            options.dbDelTimeout,
                                            license.maxAwgInstances,
                                            options.connectionString,
                                            configPath);
                msgCache.setSuppressAWGRegister(options.suppressAWGRegister);
                // Must run after msgCache exists, because the history builder it configures
                // belongs to the cache.
                setDpSrcMacId(options.dpSrcMacId);
                // Opens at most as many adapters as the license allows, even when more connections
                // are configured; with maxAdapterInstances 0 no adapter is opened.
                for (byte idx = 0; idx < options.connections.Length && idx < license.maxAdapterInstances; idx++)
                    openCommunication(idx);

                // The master loop and both servers start only after all shared objects are built,
                // so their callbacks never meet a null msgCache or serverMaster.
                masterThread = new Thread(new ThreadStart(MasterThread));
                masterThread.Name = "Master Thread";
                masterThread.IsBackground = true;
                masterThread.Start();
                socketServer.startServer(csr);
                guiServer.startServer(cgr);

                Console.Out.WriteLine(System.DateTime.Now + " Started");
            }
            catch (System.Exception excep)
            {
                Console.Out.WriteLine(System.DateTime.Now + " StartThread " + excep);
            }
        }

        /// <summary>
        /// Port listener of the gui server. On each new gui connection it sends version, license,
        /// options and active configuration, replays every adapter connection state and then the
        /// cached messages.
        /// </summary>
        private class GuiPortInterface : PortInterface
        {
            private MuxSrv muxSrv;

            public GuiPortInterface(MuxSrv muxSrv)
            {
                this.muxSrv = muxSrv;
            }

            public void portConnected(CommunicationInterface cs)
            {
                cs.Write(MuxServerCmd.buildClassMsg(new StringCmd(
                    StringCmdType.CmdAssemblyVersion, muxSrv.getAssemblyVersion())));
                cs.Write(MuxServerCmd.buildClassMsg(muxSrv.getLicense()));
                cs.Write(MuxServerCmd.buildClassMsg(muxSrv.getOptions()));
                cs.Write(MuxServerCmd.buildClassMsg(muxSrv.getActiveConfiguration()));
                // Replays the stored connection states through gss, the gui server sender, rather
                // than writing them only to the new connection cs.
                muxSrv.initConnectionOk();
                muxSrv.sendCachedMessages(cs);
            }

            /// <summary>
            /// Empty, so a busy gui port is silently ignored, unlike the client port, which reports
            /// to guiActions.
            /// </summary>
            public void portAlreadyUsed()
            {
            }
        }

        /// <summary>
        /// Decodes commands from gui clients. Most setting commands share one pattern: edit the
        /// live Options returned by getOptions, persist it with storeOptionsFile, echo the updated
        /// Options through gss, and then push the new value into the running component.
        /// </summary>
        private class ClientGuiReceiver : SocketInterface
        {
            private MuxSrv muxSrv;
            private SocketInterface gss;
            private SocketInterface css;

            public ClientGuiReceiver(SocketInterface gss, MuxSrv muxSrv, SocketInterface css)
            {
                this.gss = gss;
                this.muxSrv = muxSrv;
                this.css = css;
            }

            public void ConnectionInitialized(Socket socket, int instanceNr)
            {
            }

            /// <summary>
            /// Only class messages and command messages are expected from the gui; any other
            /// message type, or a class object of unknown type, throws InvalidOperationException to
            /// the caller.
            /// </summary>
            public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender)
            {
                switch (canMsg.comType)
                {
                    case ComType.ComClassMsg:
                        CanClassMsg ccm = (CanClassMsg)canMsg;
                        Object obj = null;
                        // Deserializes the class message payload into obj; the branches below
                        // dispatch on its runtime type.
                        ccm.buildObjectFromClassMsg(out obj);
                        if (obj is ScanResult)
                        {
                            ScanResult scanResult = (ScanResult)obj;
                            switch (scanResult.scanType)
                            {
                                // NoStoreScan ends the scan without saving devices. StoreScan
                                // saves the scanned slaves, then sends the new active
                                // configuration to gui clients and the slave values to socket
                                // clients.
                                case ScanType.NoStoreScan:
                                    muxSrv.endScan(null);
                                    break;
                                case ScanType.StoreScan:
                                    muxSrv.endScan(scanResult);
                            		gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getActiveConfiguration()), 0, null);
                                    muxSrv.sendSlaveValuesCmd();
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (obj is StringCmd)
                        {
                            switch (((StringCmd)obj).type)
                            {
                                case StringCmdType.CmdStoreHistory:
                                {
                                    // The chosen history path is also remembered in the options,
                                    // so the next start sees the same path.
                                    string path = ((StringCmd)obj).str;
                                    muxSrv.storeHistory(path);
                                    Options copyOptions = muxSrv.getOptions();
                                    copyOptions.historyPath = path;
                                    muxSrv.storeOptionsFile(copyOptions);
                                    gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                    break;
                                }
                                case StringCmdType.CmdConnectionString:
                                {
                                    Options copyOptions = muxSrv.getOptions();
                                    copyOptions.connectionString = ((StringCmd)obj).str;
                                    muxSrv.storeOptionsFile(copyOptions);
                                    // Init values carry the connection string, so they are rebuilt
                                    // and re-sent to socket clients before the message cache
                                    // switches to the new string.
                                    muxSrv.buildInitValuesCmd();
                                    muxSrv.sendInitValuesCmd();
                                    gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                    muxSrv.setConnectionString(copyOptions.connectionString);
                                    break;
                                }
                                case StringCmdType.CmdUpdateLicense:
                                {
                                    string licenseStr = ((StringCmd)obj).str;
                                    // Only writes the license file. Nothing here calls
                                    // loadLicense, so the running license stays as loaded at
                                    // start. A write failure is logged and not reported back to
                                    // the gui.
                                    try
                                    {
                                        File.WriteAllText(getLicenseName(), licenseStr);
                                        Console.WriteLine(DateTime.Now + " License Update: Copied license info to " +
                                            getLicenseName());
                                    }
                                    catch (Exception excep)
                                    {
                                        Console.WriteLine(DateTime.Now + " License Update to " + 
                                            getLicenseName() + " Exception " + excep);
                                    }

                                    break;
                                }
                                case StringCmdType.CmdStoreLogs:
                                {
                                    string zipName = ((StringCmd)obj).str;
                                    muxSrv.storeLogs(zipName);
                                    break;
                                }
                                default:
                                    break;
                            }
                        }
                        else if (obj is IntCmd)
                        {
                            switch (((IntCmd)obj).type)
                            {

                                case IntCmdType.CmdLogCanActive: {
                                    Options options = muxSrv.getOptions();
                                    // Any nonzero value switches CAN logging on; zero switches it
                                    // off.
                                    options.logCanActive = (((IntCmd)obj).val != 0);
                                    muxSrv.storeOptionsFile(options);
                                    gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                    muxSrv.setLogCanActive(options.logCanActive);
                                    break;
                                }
                            case IntCmdType.CmdRebootAwg: {
                                // val is used as the mac id of the target; the diagnostic frame
                                // with one data byte goes to every open adapter, and none of the
                                // options change.
                                int idx = ((IntCmd)obj).val;
                                muxSrv.broadcastRequestData(CommunicationHandler.MuxPdoFrame.CmdDiagnostic,
                                    (uint)idx, CommunicationHandler.MuxDevId.VirtualDevId, 0, new byte[] { (byte)'H' });
                                break;
                            }
                            case IntCmdType.CmdTimeMaster: {
                                Options options = muxSrv.getOptions();
                                options.timeMaster = (((IntCmd)obj).val != 0);
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                muxSrv.setTimeMaster(options.timeMaster);
                                // A change of time mastership also discards cached data and asks
                                // all adapters for fresh data, and socket clients are told to
                                // clear their display.
                                muxSrv.clearStoredData();
                                break;
                            }
                            case IntCmdType.CmdSuppressAWGRegister: {
                                Options options = muxSrv.getOptions();
                                options.suppressAWGRegister = (((IntCmd)obj).val != 0);
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                muxSrv.setSuppressAWGRegister(options.suppressAWGRegister);
                                // Clears stored data as well, so the register suppression change
                                // applies to freshly collected data.
                                muxSrv.clearStoredData();
                                break;
                            }

                            case IntCmdType.CmdStoreDays:
                            {
                                Options options = muxSrv.getOptions();
                                options.storeDays = ((IntCmd)obj).val;
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                muxSrv.setStoreDays(options.storeDays);
                                break;
                            }
                            case IntCmdType.CmdDBTimeout:
                            {
                                Options options = muxSrv.getOptions();
                                // The cast keeps only the low byte, so 300 becomes 44.
                                options.dbTimeout = (byte)((IntCmd)obj).val;
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                muxSrv.setDBTimeout(options.dbTimeout);
                                break;
                            }
                            case IntCmdType.CmdDBDelTimeout:
                            {
                                Options options = muxSrv.getOptions();
                                // The cast keeps only the low 16 bits. The init values are rebuilt
                                // and re-sent because they carry DbDelTimeout.
                                options.dbDelTimeout = (ushort)((IntCmd)obj).val;
                                muxSrv.storeOptionsFile(options);
                                muxSrv.buildInitValuesCmd();
                                muxSrv.sendInitValuesCmd();
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                muxSrv.setDBDelTimeout(options.dbDelTimeout);
                                break;
                            }
                            case IntCmdType.CmdScanMethod:
                            {
                                Options options = muxSrv.getOptions();
                                // Only stored here; ScanThread reads scanMethod when the next scan
                                // starts, and endScan reads it again when the scan is finished.
                                options.scanMethod = (byte)((IntCmd)obj).val;
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                break;
                            }
                            case IntCmdType.CmdMMOServerBasePort:
                            {
                                Options options = muxSrv.getOptions();
                                // Only stored; the base port is read in StartThread, so the
                                // servers keep listening on the old port until the next start.
                                options.mmoServerBasePort = (ushort)((IntCmd)obj).val;
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                break;
                            }
                            case IntCmdType.CmdEasBusTimeout:
                            {
                                Options options = muxSrv.getOptions();
                                options.easBusTimeout = (ushort)((IntCmd)obj).val;
                                muxSrv.storeOptionsFile(options);
                                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                                // The new timeout goes to the server master together with the
                                // client sender css.
                                muxSrv.setEasBusTimeout(options.easBusTimeout, css);
                                break;
                            }
                            case IntCmdType.CmdFlushLog:
                                muxSrv.logFlush();
                                break;
                            case IntCmdType.CmdResetMaxValues:
                                muxSrv.resetMaxValues();
                                break;
                            default:
                                break;
                            }
                        }
                        else if (obj is Cmd)
                        {
                            switch (((Cmd)obj).cmdType)
                            {
                                case CanClassMsg.CmdType.StartScan:
                                    // startScan refuses while a scan runs or still waits for its
                                    // result; the requesting gui then gets an OthersScanning
                                    // reply.
                                    bool started = muxSrv.startScan(sender);
                                    if (!started)
                                        sender.Write(MuxServerCmd.buildClassMsg(
                                            new Cmd(CanClassMsg.CmdType.OthersScanning)));
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (obj is LoginCmd)
                        {
                            muxSrv.storeHistoryLoginMsg(((MuxServerCmd.LoginCmd)obj).userLevel);
                        }
                        else if (obj is PlanPathCmd)
                        {
                            // copyOptions is the live options object, so the init values rebuilt
                            // below already see these new plan settings even though the file is
                            // stored afterwards.
                            Options copyOptions = muxSrv.getOptions();
                            copyOptions.planPathType = ((PlanPathCmd)obj).type;
                            copyOptions.planPath = ((PlanPathCmd)obj).str;
                            copyOptions.arrangeOverview = ((PlanPathCmd)obj).arrangeOverview;
                            copyOptions.valuesPlan = ((MuxServerCmd.PlanPathCmd)obj).valuesPlan;
                            muxSrv.buildInitValuesCmd();
                            muxSrv.sendInitValuesCmd();
                            muxSrv.storeOptionsFile(copyOptions);
                            gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                        }
                        else if (obj is ConnectionCmd)
                        {
                            Options copyOptions = muxSrv.getOptions();
                            // idx must be a valid index of the connections array and of the
                            // adapter arrays, or the indexing throws. openCommunication then
                            // applies the new connection at once, opening, swapping or dropping
                            // the adapter.
                            copyOptions.connections[((MuxServerCmd.ConnectionCmd)obj).idx] = ((MuxServerCmd.ConnectionCmd)obj).connection;
                            muxSrv.storeOptionsFile(copyOptions);
                            muxSrv.openCommunication(((MuxServerCmd.ConnectionCmd)obj).idx);
                            gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                        }
                        else if (obj is MailCmd)
                        {
                            Options copyOptions = muxSrv.getOptions();
                            // The received MailCmd object itself becomes the live mail settings;
                            // MailHandling received options at start and is not told here.
                            copyOptions.mail = (MailCmd)obj;
                            muxSrv.storeOptionsFile(copyOptions);
                            gss.CanMsgReceived(MuxServerCmd.buildClassMsg(muxSrv.getOptions()), 0, null);
                        }
                        else
                            throw new InvalidOperationException(" invalid class to decode " + obj + " from gui");
                        break;
                    case ComType.ComCmdMsg:
                        // Command messages go straight to user management with no sender passed.
                        muxSrv.getUserManagement().decodeCmdMsg(canMsg, null);
                        break;
                    default:
                        throw new InvalidOperationException("received invalid can msg from gui");
                }
            }
        }

        /// <summary>
        /// Path of the license file inside the config folder; it is only meaningful after
        /// StartThread has set configPath.
        /// </summary>
        private static string getLicenseName()
        {
            return configPath + "mmolicense.lic";
        }

        /// <summary>
        /// Reads the hex-encoded license file, transforms it with the fixed key and expands the
        /// feature map into a License if the check passes. Otherwise the default license is used
        /// and guiActions is told the file is missing or invalid.
        /// </summary>
        public void loadLicense()
        {
            featureMap = 0;
            string desc = "";
            int licDate = 0;

            string fileName = getLicenseName();

            // A null result is treated as a missing file; featureMap then stays 0 and the default
            // license path is taken.
            string input = AraCrypt.loadFile(fileName, 128);
            if (input == null)
            {
                Console.Out.WriteLine(System.DateTime.Now + " Missing license file " + fileName);
            }
            else
            {
                AraCrypt ac = new AraCrypt();

                char[] chKey = ("LICENSE_KEY_PLACEHOLDER").ToCharArray();
                // The decoded text is laid out as 24 check characters, 8 hex digits of feature
                // map, 5 decimal digits of license date, and the customer description from
                // character 37 on.
                string decoded = ac.BinaryTransform(new string(chKey), AraCrypt.HexToBin(input));

                char[] chDecoded = decoded.ToCharArray();
                string cipher = new string(chDecoded, 24, 8);
                int val;
                bool ok = int.TryParse(cipher, NumberStyles.HexNumber,
                    CultureInfo.CurrentCulture, out val);
                // Builds a dash-separated string of two-digit hex values from macBytes, to be
                // compared with the first 24 decoded characters.
                string mac = "";
                byte[] macBytes = new byte[6];
                foreach (Byte b in macBytes)
                    mac += String.Format("{0,2:X2}-", b);
                mac += "";
                // The feature map is accepted only when the hex parse succeeded and the check text
                // matches. A failed date parse leaves licDate at 0, which the date step below
                // turns into the fallback date.
                if (ok && string.Compare(mac, 0, decoded, 0, 24) == 0)
                {
                    featureMap = val;
                    int.TryParse(decoded.Substring(32, 5), out licDate);
                    desc = decoded.Substring(37);
                }
                else
                {
                    Console.Out.WriteLine(System.DateTime.Now + " Invalid license");
                }
            }
            // A feature map of zero, whether parsed or rejected, counts as no license.
            if (featureMap != 0)
            {
                Console.Out.WriteLine(System.DateTime.Now + " Map " + featureMap);
                license = new License();
                license.licenseAvailable = true;
                license.featureMap = featureMap;
                // Layout of the feature map: bits 0 to 5 give the client count, bits 8 to 13 the
                // adapter count, bits 16 to 23 the awg count, and bits 24 to 28 are flags. For
                // 0x01020304 this gives 4 clients, 3 adapters, 2 awg and showCurve on.
                license.maxClientInstances = featureMap & 0x3f;
                license.maxAdapterInstances = (featureMap & 0x3f00) >> 8;
                license.maxAwgInstances = (featureMap & 0x00ff0000) >> 16;
                license.showCurve = ((featureMap & 0x01000000) != 0);
                license.storeCurveData = ((featureMap & 0x02000000) != 0);
                license.allowModbus = ((featureMap & 0x04000000) != 0);
                license.onlyLocalClients = ((featureMap & 0x08000000) != 0);
                license.showOverview = ((featureMap & 0x10000000) != 0);
                license.customerDesc = desc.Trim();
                try
                {
                    // licDate packs years past the base year times 400, plus month minus 1 times
                    // 32, plus day; 1679 gives 4 years, month 3, day 15. Out-of-range parts, such
                    // as a day of 0 or a month of 13, make the constructor throw, and a fixed
                    // fallback date is used.
                    license.date = new DateTime(2012 + licDate / 400, 1 + (licDate % 400) / 32, (licDate % 400) % 32);
                }
                catch (System.Exception)
                {
                    license.date = new DateTime(1991, 1, 1);
                    Console.Out.WriteLine(System.DateTime.Now + " Invalid license date");
                }
            }
            else
            {
                // defaultLicense is one shared instance, so setting licenseAvailable here changes
                // it for every later fallback as well.
                license = defaultLicense;
                license.licenseAvailable = false;
                guiActions.licenseMissing(getLicenseName());
            }
        }

        /// <summary>
        /// Returns the live instance, not a copy, so callers that modify it change the running
        /// settings.
        /// </summary>
        public Options getOptions()
        {
            return options;
        }

        public string getAssemblyVersion()
        {
            return assemblyVersion;
        }

        public License getLicense()
        {
            return license;
        }

        public UserManagement getUserManagement()
        {
            return msgCache.getUserManagement();
        }

        public void storeHistory(string fileName)
        {
            msgCache.storeHistory(fileName);
        }

        /// <summary>
        /// Flushes first so the current log file is complete before it is zipped. Any failure is
        /// logged and the zip may then hold only part of the files.
        /// </summary>
        public void storeLogs(string zipName)
        {
            try
            {
                logFlush();
                string[] fileNames = System.IO.Directory.GetFiles(logsPath, "*.*");
                foreach (string fn in fileNames)
                    EASZip.AddFileToZip(zipName, fn);
            }
            catch (System.Exception excep)
            {
                Console.Out.WriteLine(System.DateTime.Now + " storeLogs " + excep);
            }
        }

        /// <summary>
        /// Builds a fresh ActiveConfig result from the server master's current slave list on every
        /// call.
        /// </summary>
        public ScanResult getActiveConfiguration()
        {
            return new ScanResult(ScanType.ActiveConfig, serverMaster.getDeviceName(), serverMaster.getSlaveList());
        }

        public void sendSlaveValuesCmd()
        {
            // Goes out through css, so every socket client receives the current slave list and
            // positions.
            css.CanMsgReceived(MuxServerCmd.buildClassMsg(
                new CanClassMsg.SlaveValuesCmd(serverMaster.getSlaveList(), serverMaster.getSlavePositionsList())), 0, null);
        }

        public void sendInitValuesCmd()
        {
            // Sends the last built init values; callers rebuild them with buildInitValuesCmd first
            // when settings changed.
            css.CanMsgReceived(MuxServerCmd.buildClassMsg(initValuesCmd), 0, null);
        }

        /// <summary>
        /// Creates, swaps or removes the adapter at idx to match options.connections[idx], then
        /// rebuilds its AdapterProperties. The live options entry may be changed, since its ip is
        /// reset for some types.
        /// </summary>
        public void openCommunication(byte idx)
        {
            // An IP counts as usable only if it parses and is not all zeros; the network adapter
            // types below are created only with a usable IP.
            bool valid = IPHandling.IsValidIpString(options.connections[idx].ip) && 
                !IPHandling.IsZeroIpString(options.connections[idx].ip);
            CommunicationInterface communication = null;
            // Reported as down first; the adapter reports later state changes through the
            // ConnectionStateChange callback on this instance.
            setConnectionOk(idx, false);

            switch (options.connections[idx].type)
            {
                case ConnectionType.ConnectionVsCom:
                    if (valid)
                        communication = new CommunicationVScomNETCAN(idx,
                            options.connections[idx], 50);
                    break;
                case ConnectionType.ConnectionAnaGate:
                    if (valid)
                        communication = new CommunicationAnaGateCan(idx, options.connections[idx],
                            50);
                    break;
                case ConnectionType.ConnectionSocket:
                    // Port and id are offset by the adapter index, so idx 2 gives port 8629 and id
                    // 202.
                    communication = new CommunicationSocket(idx, "127.0.0.1", 8627 + idx, (byte)(200 + idx));
                    break;
                case ConnectionType.ConnectionIxxatNet:
                    if (valid)
                        communication = new CommunicationIXXATCanNet(idx,
                            options.connections[idx], 50);
                    break;
                case ConnectionType.ConnectionPeakUsb:
                    communication = new CommunicationPeak(idx);
                    break;
            }

            // Three cases. A new adapter gets its own AdapterCommunication and an above-normal
            // background thread, and an existing one swaps in the new interface. An existing one
            // with no usable interface is dropped and its thread aborted. With neither an adapter
            // nor an interface, nothing changes.
            if (ac[idx] == null && communication != null)
            {
                ac[idx] = new AdapterCommunication(communication, ch, msgCache, idx, this);
                ac[idx].requestDataWhenOpened(true);
                ac[idx].setReportConnectionClosed(true);

                comThread[idx] = new Thread(new ThreadStart(ac[idx].communicate));
                comThread[idx].Name = "Adapter " + idx + " Thread";
                comThread[idx].IsBackground = true;
                comThread[idx].Priority = ThreadPriority.AboveNormal;
                comThread[idx].Start();
            }
            else if (ac[idx] != null && communication != null)
            {
                ac[idx].changeCommunicationInterface(communication);
            }
            else if (ac[idx] != null && communication == null)
            {
                ac[idx] = null;
                comThread[idx].Abort();
                comThread[idx] = null;
            }
            if (ac[idx] == null || options.connections[idx].type == ConnectionType.ConnectionSocket ||
                options.connections[idx].type == ConnectionType.ConnectionPeakUsb)
                options.connections[idx].ip = "0.0.0.0";

            // Properties are rebuilt from the final IP; the displayed name is one-based, so index
            // 0 is shown as Adapter 1.
            adapterProps[idx] = null;
            if (ac[idx] != null)
            {
                adapterProps[idx] = new AdapterProperties();
                adapterProps[idx].Ip = options.connections[idx].ip;
                adapterProps[idx].Name = "Adapter " + (idx + 1);
                adapterProps[idx].AdapterId = idx;
            }
        }

        /// <summary>
        /// Must run after license and options are loaded. A local plan path is sent as an empty
        /// string with IsPlanPathLocal set, so clients never see the local path.
        /// </summary>
        public void buildInitValuesCmd()
        {
            initValuesCmd.ShowCurve = license.showCurve;
            initValuesCmd.ShowOverview = license.showOverview;
            initValuesCmd.ArrangeOverview = options.arrangeOverview;
            initValuesCmd.ValuesPlan = options.valuesPlan;
            if (options.planPathType == PlanPathType.Local)
            {
                initValuesCmd.IsPlanPathLocal = true;
                initValuesCmd.PlanPath = "";
            }
            else
            {
                initValuesCmd.IsPlanPathLocal = false;
                initValuesCmd.PlanPath = options.planPath;
            }
            initValuesCmd.ConnectionString = options.connectionString;
            initValuesCmd.DbDelTimeout = options.dbDelTimeout;
        }

        /// <summary>
        /// Only the license check is handled; it passes while the connected client count is at most
        /// maxClientInstances, and every other check type returns false.
        /// </summary>
        public bool isOk(CheckType type)
        {
            switch (type)
            {
                case CheckType.CheckLicense:
                    if (socketServer.getNrClients() <= license.maxClientInstances)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Reports only threads and servers that have already been created, so it can run during a
        /// partial start.
        /// </summary>
        public void logThreads()
        {
            if (startThread != null)
                Console.Out.WriteLine(System.DateTime.Now + " startThread " + startThread.IsAlive);
            if (masterThread != null)
                Console.Out.WriteLine(System.DateTime.Now + " masterThread " + masterThread.IsAlive);
            for (int i = 0; i < comThread.Length; i++)
            {
                if (comThread[i] != null)
                    Console.Out.WriteLine(System.DateTime.Now + " comThread[" + i + "] " + comThread[i].IsAlive);
            }
            if (socketServer != null)
                socketServer.logThreads("socketServer");
            if (guiServer != null)
                guiServer.logThreads("guiServer");
        }

        public void terminateConnectionsAndThreads()
        {
            Console.Out.WriteLine(System.DateTime.Now + " terminateConnectionsAndThreads");
            logFlush();
        }

        void forceCloseClients()
        {
            socketServer.forceCloseClients();
        }

        /// <summary>
        /// Client socket server callback for a new client. It sends init values, slave values, one
        /// class message per open adapter and then the cached messages, in that order.
        /// </summary>
        public void portConnected(CommunicationInterface cs)
        {
            cs.Write(MuxServerCmd.buildClassMsg(initValuesCmd));
            cs.Write(MuxServerCmd.buildClassMsg(new SlaveValuesCmd(
                serverMaster.getSlaveList(), serverMaster.getSlavePositionsList())));
            for (int i = 0; i < adapterProps.Length; i++)
            {
                if (adapterProps[i] != null)
                {
                    // Each open adapter's properties go out as a separate class message.
                    CanClassMsg tmp = new CanClassMsg(254);
                    tmp.buildClassMsg(adapterProps[i]);
                    cs.Write(tmp);
                }
            }
            sendCachedMessages(cs);
        }

        public void portAlreadyUsed()
        {
            guiActions.portAlreadyUsed();
        }

        /// <summary>
        /// Notifies gui clients when the gui server exists, then stores the state so
        /// initConnectionOk can replay it later.
        /// </summary>
        public void setConnectionOk(int nr, bool isOk)
        {
            if (gss != null)
            {
                gss.CanMsgReceived(MuxServerCmd.buildClassMsg(new ConnectionState(nr, isOk)), 0, null);
            }
            connectionIsOk[nr] = isOk;
        }

        public void initConnectionOk()
        {
            // Replays every slot, including adapters never opened, which report their stored
            // false.
            for (int i = 0; i < connectionIsOk.Length; i++)
                setConnectionOk(i, connectionIsOk[i]);
        }

        public void sendCachedMessages(CommunicationInterface ci)
        {
            msgCache.sendCachedMessages(ci);
        }

        /// <summary>
        /// Runs for the life of the process. Every masterCheckTimeSeconds it runs the cache's
        /// master checks and asks each open adapter for status; an exception is logged and the loop
        /// goes on.
        /// </summary>
        private void MasterThread()
        {
            while (true)
            {
                try
                {
                    Thread.Sleep(masterCheckTimeSeconds*1000);
                    msgCache.operateMasterChecks();
                    for (int i = 0; i < ac.Length; i++)
                    {
                        if (ac[i] != null)
                            ac[i].requestStatus();
                    }
                }
                catch (System.Exception excep)
                {
                    Console.Out.WriteLine(System.DateTime.Now + " MasterThread " + excep);
                }
            }
        }

        /// <summary>
        /// Feeds a three-byte login message into the history builder as if it came from the
        /// server's own address, with the user level in the status byte.
        /// </summary>
        public void storeHistoryLoginMsg(UserManagement.UserLevel level)
        {
            CanMsg canMsg = new CanMsg(serverMaster.getDeviceAddress().adapterId);
            canMsg.LEN = 3; // CMD NR_BYTE STATUS
            canMsg.DATA[CanMsg.CMD_POS] = CanMsg.MSG_LOGIN_LOGOUT;
            canMsg.DATA[CanMsg.NR_BYTE_POS] = 0x00;
            canMsg.DATA[CanMsg.STATUS_POS] = (byte)level;
            msgCache.getHistoryBuilder().checkHistoryData(serverMaster.getDeviceAddress(), canMsg);
        }

        public void exit()
        {
            terminateConnectionsAndThreads();
        }

        // private methods

        void broadcastRequestData(CommunicationHandler.MuxPdoFrame muxId)
        {
            // Sends the bare frame request to every open adapter; closed slots are skipped.
            foreach (AdapterCommunication ac in this.ac)
            {
                if (ac != null)
                    ac.broadcastRequestData(muxId);
            }
        }

        void broadcastRequestData(CommunicationHandler.MuxPdoFrame muxId, 
            uint macId, CommunicationHandler.MuxDevId devId, int sensorId)
        {
            // Same broadcast without command data.
            broadcastRequestData(muxId, macId, devId, sensorId, null);
        }

        void broadcastRequestData(CommunicationHandler.MuxPdoFrame muxId, uint macId,
            CommunicationHandler.MuxDevId devId, int sensorId, byte[] cmdData)
        {
            // The adapter method takes the frame type after the address fields, unlike this
            // method's parameter order.
            foreach (AdapterCommunication ac in this.ac)
            {
                if (ac != null)
                    ac.broadcastRequestData(macId, devId, sensorId, muxId, cmdData);
            }
        }

        /// <summary>
        /// Runs one device scan for the sender passed by startScan. Depending on scanMethod it
        /// polls unlocated mac ids one by one, repeats broadcasts to all devices, and finally
        /// re-polls every known mac. It then stores the device list in scanResult and sends it to
        /// the sender.
        /// </summary>
        private void ScanThread(Object scanObject)
        {
            try
            {
                int maxScanLoop = 1;
                bool scanDevices = false;
                bool scanLocation = false;
                CommunicationInterface sender = (CommunicationInterface)scanObject;
                // scanMethod selects the phases and a multiplier for all waits. Normal runs
                // devices x1, NormalLong devices x3, Single location x2, SingleLong location x4,
                // and CombiLong both x3; any other value runs only the final per-mac phase with
                // x1.
                switch ((ScanMethod)options.scanMethod)
                {
                    case ScanMethod.Normal:
                        scanDevices = true;
                        break;
                    case ScanMethod.NormalLong:
                        scanDevices = true;
                        maxScanLoop = 3;
                        break;
                    case ScanMethod.Single:
                        scanLocation = true;
                        maxScanLoop = 2;
                        break;
                    case ScanMethod.SingleLong:
                        scanLocation = true;
                        maxScanLoop = 4;
                        break;
                    case ScanMethod.CombiLong:
                        scanLocation = true;
                        scanDevices = true;
                        maxScanLoop = 3;
                        break;
                }

                Console.Out.WriteLine(System.DateTime.Now + " Start scan method " + options.scanMethod);
                serverMaster.setScanActive(true, css);
                // Only Normal starts from an empty cache; the other methods keep cached devices
                // and mark them all controlled.
                if ((ScanMethod)options.scanMethod == ScanMethod.Normal)
                {
                    msgCache.deleteStoredData();
                }
                else
                    msgCache.setAllDevicesControlled();
                // Location phase: each pass walks mac ids from 1 up to MUX_PDO_MAX_MAC minus 1 and
                // requests only those without a location yet, so later passes shrink as devices
                // answer.
                if (scanLocation)
                {
                    for (int i = 0; i < maxScanLoop; i++)
                    {
                        for (uint n = 1; n < CommunicationHandler.MUX_PDO_MAX_MAC; n++)
                        {
                            if (getLocationString(n, CommunicationHandler.MuxDevId.VirtualDevId, 0) == null)
                            {
                                broadcastRequestData(
                                    CommunicationHandler.MuxPdoFrame.RequestAllData, n,
                                    CommunicationHandler.MuxDevId.VirtualDevId, 0);
                                Thread.Sleep(125 * maxScanLoop);
                            }
                        }
                        Thread.Sleep(1000 * maxScanLoop);
                    }
                }
                if (scanDevices)
                {
                    broadcastRequestData(
                        CommunicationHandler.MuxPdoFrame.RequestAllData, 0,
                        CommunicationHandler.MuxDevId.VirtualDevId, 0);
                    // The repeat count uses integer division before the multiplier, so
                    // scanDuration 10 with x3 gives 15 rounds and 5 with x3 gives 6. Each wait
                    // grows by 127 ms per round: with x3 the first is 12000 ms and the second
                    // 12381 ms.
                    for (int i = 0; i < options.scanDuration/2*maxScanLoop; i++)
                    {
                        Thread.Sleep((4000 + (i*127)) * maxScanLoop);
                        broadcastRequestData(
                            CommunicationHandler.MuxPdoFrame.RequestAllData, 0,
                            CommunicationHandler.MuxDevId.VirtualDevId, 0);
                    }
                    Thread.Sleep(1000);
                }
                // Final phase: in each of 8 times the multiplier rounds, every mac the cache knows
                // is asked for all data. Rounds with an empty list finish without waiting.
                for (int i = 0; i < 8 * maxScanLoop; i++)
                {
                    List<uint> macList = msgCache.getMacList();
                    if (macList.Count > 0)
                    {
                        foreach (uint mac in macList)
                        {
                            broadcastRequestData(
                                    CommunicationHandler.MuxPdoFrame.RequestAllData, mac,
                                CommunicationHandler.MuxDevId.VirtualDevId, 0);
                            Thread.Sleep(125);
                        }
                        Thread.Sleep(1000 * maxScanLoop);
                    }
                }
                Console.Out.WriteLine(System.DateTime.Now + " End scan ");

                // Clearing scanActive under the lock lets endScan accept the gui's answer;
                // scanStarted stays true until that answer arrives.
                lock (scanLock)
                {
                    scanResult = new ScanResult(ScanType.NewScan,
                      serverMaster.getDeviceName(), msgCache.getDeviceList());
                    scanActive = false;
                }
                CanMsg canMsg = MuxServerCmd.buildClassMsg(scanResult);

                // The result goes only to the client that started the scan.
                sender.Write(canMsg);
            }
            catch (System.Exception excep)
            {
                Console.Out.WriteLine(System.DateTime.Now + " ScanThread" + excep);
            }
        }

        /// <summary>
        /// Looks up the cache under scanLock, using adapter id 255 with the given mac, device and
        /// sensor.
        /// </summary>
        public string getLocationString(uint macId, CommunicationHandler.MuxDevId devId, int sensorId)
        {
            lock (scanLock)
            {
                return (msgCache.getLocationString(new DeviceAddress(255, macId, devId, sensorId)));
            }
        }

        public bool getScanActive()
        {
            lock (scanLock)
            {
                return scanActive;
            }
        }

        public ScanResult getScanResult()
        {
            lock (scanLock)
            {
                return scanResult;
            }
        }

        /// <summary>
        /// Refuses when a scan is running or still waiting for endScan. Otherwise it sets both
        /// flags and starts ScanThread with the requesting sender as its argument.
        /// </summary>
        public bool startScan(CommunicationInterface sender)
        {
            lock (scanLock)
            {
                if (!scanStarted && !scanActive)
                {
                    scanStarted = true;
                    scanActive = true;
                    Thread scanThread = new Thread(new ParameterizedThreadStart(ScanThread));
                    scanThread.Name = "Scan thread";
                    scanThread.IsBackground = true;
                    scanThread.Start(sender);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Accepts only after ScanThread has finished and before another endScan, and a non-null
        /// result is written to the devices file. Scan mode is then turned off, the Normal method
        /// clears cached data, and the stored result is dropped. It returns false when the state
        /// does not allow ending.
        /// </summary>
        public bool endScan(ScanResult scanResult)
        {
            lock (scanLock)
            {
                if (scanStarted && !scanActive)
                {
                    scanStarted = false;
                    if (scanResult != null)
                        serverMaster.storeDevicesFile(serverMaster.getDevFileName(),
                          scanResult.serverName, scanResult.slaveList);
                    serverMaster.setScanActive(false, css);
                    if ((ScanMethod)options.scanMethod == ScanMethod.Normal)
                    {
                        clearStoredData();
                    }
                    this.scanResult = null;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes cached data, asks every adapter for all data, and tells socket clients to clear
        /// their display.
        /// </summary>
        void clearStoredData()
        {
            msgCache.deleteStoredData();
            broadcastRequestData(CommunicationHandler.MuxPdoFrame.RequestAllData);
            sendClearDisplay();
        }

        public void sendClearDisplay()
        {
            // The clear command is wrapped in a class message and handed to css, so every socket
            // client receives it.
            CanClassMsg ccm = new CanClassMsg(254);
            ClearDisplayCmd cdc = new ClearDisplayCmd();
            ccm.buildClassMsg(cdc);
            css.CanMsgReceived(ccm, 0, null);
        }

        public void setEasBusTimeout(ushort easBusTimeout, SocketInterface css)
        {
            serverMaster.setEasBusTimeout(easBusTimeout, css);
        }

        public void setDpSrcMacId(uint dpSrcMacId)
        {
            serverMaster.setDpSrcMacId(dpSrcMacId);
            // Both the server master and the history builder need the same source mac id.
            msgCache.getHistoryBuilder().setDpSrcMacId(dpSrcMacId);
        }

        public void setStoreDays(int storeDays)
        {
            msgCache.setStoreDays(storeDays);
        }

        public void setDBTimeout(byte dbTimeout)
        {
            msgCache.setDBTimeout(dbTimeout);
        }

        public void setDBDelTimeout(ushort dbDelTimeout)
        {
            msgCache.setDBDelTimeout(dbDelTimeout);
        }

        public void resetMaxValues()
        {
            msgCache.resetMaxValues();
        }

        public void setConnectionString(string connectionString)
        {
            msgCache.setConnectionString(connectionString);
        }

        public void setTimeMaster(bool timeMaster)
        {
            msgCache.setTimeMaster(timeMaster);
        }

        public void setLogCanActive(bool logCanActive)
        {
            msgCache.setLogCanActive(logCanActive);
        }

        public void setSuppressAWGRegister(bool suppressAWGRegister)
        {
            msgCache.setSuppressAWGRegister(suppressAWGRegister);
        }

        public void resetMaxValues(CanClassMsg.DevAddrCmdType cmdType, DeviceAddress devAddr)
        {
            msgCache.resetMaxValues(cmdType, devAddr);
        }

        /// <summary>
        /// Handles messages from socket clients: raw CAN messages are routed to the server master
        /// or adapters, and class messages update slave positions or reset maximum values.
        /// </summary>
        private class ClientSocketReceiver : SocketInterface
        {
            private AdapterCommunication[] ac;
            private ServerMaster serverMaster;
            private SocketInterface css;
            private MuxSrv muxSrv;

            public ClientSocketReceiver(AdapterCommunication[] ac, ServerMaster serverMaster, MuxSrv muxSrv, SocketInterface css)
            {
                this.ac = ac;
                this.serverMaster = serverMaster;
                this.muxSrv = muxSrv;
                this.css = css;
            }

            public void ConnectionInitialized(Socket socket, int instanceNr)
            {
            }

            public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender)
            {
                switch (canMsg.comType)
                {
                    case ComType.ComCanMsg:
                        {
                            // adapterId 254 goes to the server master. 255 is forwarded to every
                            // open adapter, and any other value only to the adapter with that
                            // index.
                            if (canMsg.adapterId == 254)
                            {
                                serverMaster.executeCanCmd(canMsg, css);
                            }
                            for (int i = 0; i < ac.Length; i++)
                            {
                                if (ac[i] != null)
                                {
                                    if (canMsg.adapterId == 255 ||
                                        canMsg.adapterId == i)
                                    {
                                        ac[i].Write(canMsg, sender);
                                    }
                                }
                            }
                        }
                        break;
                    case ComType.ComClassMsg:
                        CanClassMsg ccm = (CanClassMsg)canMsg;
                        Object obj = null;
                        ccm.buildObjectFromClassMsg(out obj);
                        // Stores the new slave positions and sends the resulting slave list and
                        // positions back to all socket clients through css.
                        if (obj is CanClassMsg.SlaveValuesCmd)
                        {
                            CanClassMsg.SlaveValuesCmd svc = (CanClassMsg.SlaveValuesCmd)obj;
                            serverMaster.storeDevicesPositionFile(serverMaster.getPosFileName(),
                                svc.SlavePosList);
                            css.CanMsgReceived(MuxServerCmd.buildClassMsg(
                                new CanClassMsg.SlaveValuesCmd(serverMaster.getSlaveList(),
                                serverMaster.getSlavePositionsList())), 0, null);
                        }
                        else if (obj is DevAddrCmd)
                        {
                            muxSrv.resetMaxValues(((DevAddrCmd)obj).cmdType, ((DevAddrCmd)obj).devAddr);
                        }
                        else
                            throw new InvalidOperationException(" invalid class to decode " + obj + " from socket");
                        break;
                    default:
                        throw new InvalidOperationException("received invalid can msg from socket");
                }
            }
        }

        /// <summary>
        /// Fills options from the binary file and returns false on a short file or any exception,
        /// in which case options may be partly filled. Defaults replace zero or out-of-range values
        /// for some fields.
        /// </summary>
        private bool loadOptionsFile(string fileName, Options options)
        {
            lock (fileLock)
            {
                try
                {
                    using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        byte[] content = new byte[MAX_OPTION_FILE_LEN];
                        int rd = fs.Read(content, 0, content.Length);
                        // Fewer than RESERVED_SIZE + 9 bytes is rejected outright.
                        if (rd < RESERVED_SIZE + 9)
                        {
                            Console.Out.WriteLine(System.DateTime.Now + " Invalid options file content, read " + rd);
                            return false;
                        }
                        // The field order below must match storeOptionsFile exactly. Strings are
                        // read with getStringFromZeroedBytes, the counterpart of the
                        // getZeroedBytesFromString calls in the writer.
                        int idx = RESERVED_SIZE;
                        options.dbDelTimeout = UserManagement.bytesToUShort(content, ref idx);
                        // A stored zero means unset: dbDelTimeout falls back to 300 and dbTimeout
                        // to 1.
                        if (options.dbDelTimeout == 0)
                            options.dbDelTimeout = 300;
                        options.dbTimeout = UserManagement.byteToByte(content, ref idx);
                        if (options.dbTimeout == 0)
                            options.dbTimeout = 1;


                        options.valuesPlan = UserManagement.byteToBool(content, ref idx);
                        options.scanMethod = UserManagement.byteToByte(content, ref idx);

                        options.connectionString = MuxDevice.getStringFromZeroedBytes(content, ref idx);

                        options.suppressAWGRegister = UserManagement.byteToBool(content, ref idx);
                        options.dpSrcMacId = UserManagement.byteToByte(content, ref idx);
                        // A dpSrcMacId outside 1 to 126 becomes 126.
                        if (options.dpSrcMacId == 0 || options.dpSrcMacId > 126)
                            options.dpSrcMacId = 126;
                        options.easBusTimeout = UserManagement.bytesToUShort(content, ref idx);
                        options.timeMaster = UserManagement.byteToBool(content, ref idx);

                        options.modbusNrDefInit = UserManagement.bytesToInt(content, ref idx);
                        // The value goes into a local that nothing else reads, so this line only
                        // steps past its byte.
                        bool defShowCurve = UserManagement.byteToBool(content, ref idx);

                        options.mmoServerBasePort = UserManagement.bytesToUShort(content, ref idx);
                        options.modbusBasePort = UserManagement.bytesToUShort(content, ref idx);
                        options.logCanActive = UserManagement.byteToBool(content, ref idx);
                        // The plan path type is taken as a raw byte with no range check.
                        options.planPathType = (PlanPathType)content[idx++];
                        options.planPath = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                        options.historyPath = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                        options.storeDays = UserManagement.bytesToInt(content, ref idx);
                        // storeDays is capped at MAX_STORE_DAYS; negative values are kept.
                        if (options.storeDays > MAX_STORE_DAYS)
                            options.storeDays = MAX_STORE_DAYS;


                        // Connection count byte. A larger stored count grows the array, while a
                        // smaller one leaves the extra slots to be reset below.
                        byte conSize = content[idx++];
                        if (conSize > options.connections.Length)
                            options.connections = new Connection[conSize];

                        for (int i = 0; i < conSize; i++)
                        {
                            Connection con = new Connection();
                            con.type = (ConnectionType)content[idx++];
                            byte flags = content[idx++];
                            con.termination = ((flags & CONNECTION_TERMINATION) != 0);
                            con.highSpeed = ((flags & CONNECTION_HIGH_SPEED) != 0);
                            con.initialized = ((flags & CONNECTION_INITIALIZED) != 0);
                            con.ip = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                            options.connections[i] = con;
                            // Checked once per connection only; earlier fields that lie beyond rd
                            // read the zeroed buffer instead of failing.
                            if (idx > rd)
                            {
                                Console.Out.WriteLine(System.DateTime.Now + " Too short options file content, read " + rd);
                                return false;
                            }
                        }
                        // A file ending right after the connections loads with mail switched off
                        // and all mail fields cleared.
                        if (rd > idx)
                            options.mail.mailActive = UserManagement.byteToBool(content, ref idx);
                        else
                            options.mail.mailActive = false;
                        if (options.mail.mailActive)
                        {
                            options.mail.ownMail = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                            options.mail.smtpServer = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                            options.mail.serverUserName = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                            // The password is stored transformed by getXorString and is passed
                            // through it again after reading.
                            options.mail.serverPassword = getXorString(MuxDevice.getStringFromZeroedBytes(content, ref idx));
                            options.mail.sslMail = UserManagement.byteToBool(content, ref idx);
                            options.mail.sendAttachment = UserManagement.byteToBool(content, ref idx);
                            options.mail.receiverMail = MuxDevice.getStringFromZeroedBytes(content, ref idx);
                        }
                        else
                        {
                            options.mail.ownMail = "";
                            options.mail.smtpServer = "";
                            options.mail.serverUserName = "";
                            options.mail.serverPassword = "";
                            options.mail.sslMail = false;
                            options.mail.sendAttachment = false;
                            options.mail.receiverMail = "";
                        }
                        // Slots beyond the stored count get fresh default connections.
                        for (int i = conSize; i < options.connections.Length; i++)
                        {
                            Connection con = new Connection();
                            options.connections[i] = con;
                        }
                        fs.Close();
                    }
                }
                catch (System.Exception excep)
                {
                    Console.Out.WriteLine(System.DateTime.Now + " loadOptionsFile " + excep);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Combines the string character by character with a repeated fixed key; storeOptionsFile
        /// applies it before writing the mail password and loadOptionsFile applies it after
        /// reading.
        /// </summary>
        public string getXorString(string str)
        {
            string key = "XOR_KEY_PLACEHOLDER";
            // Doubles the key until it is at least as long as the input; an empty input yields an
            // empty string.
            while (str.Length > key.Length)
                key += key;

            char[] keyChars = key.ToCharArray();
            char[] inChars = str.ToCharArray();
            char[] outChars = new char[str.Length];

            for (int i = 0; i < str.Length; i++)
            {
                // 0xff in the input is treated as zero, and a zero result is written as 0xff, so
                // the output never contains a zero character.
                if (inChars[i] == 0xff)
                    inChars[i] = (char)0;
                outChars[i] = (char)(inChars[i] ^ keyChars[i]);
                if (outChars[i] == 0)
                    outChars[i] = (char)0xff;
            }
            return new string(outChars);
        }

        public void storeOptionsFile(Options options)
        {
            // Writes to the options file path chosen at start; callers pass the live options
            // object.
            storeOptionsFile(optionsFileName, options);
        }

        /// <summary>
        /// Rewrites the whole file in the layout loadOptionsFile expects, and FileMode.Create
        /// truncates it first. Unlike loading, a failure is logged and rethrown to the caller.
        /// </summary>
        private void storeOptionsFile(string fileName, Options options)
        {
            lock (fileLock)
            {
                try
                {
                    using (FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.Write))
                    {
                        byte[] iArr = new byte[1];
                        byte[] tmp;
                        byte[] reserved = new byte[RESERVED_SIZE];
                        fs.Write(reserved, 0, reserved.Length);

                        tmp = UserManagement.uShortToBytes(options.dbDelTimeout);
                        fs.Write(tmp, 0, tmp.Length);
                        iArr[0] = options.dbTimeout;
                        fs.Write(iArr, 0, iArr.Length);

                        iArr[0] = UserManagement.boolToByte(options.valuesPlan);
                        fs.Write(iArr, 0, iArr.Length);
                        iArr[0] = options.scanMethod;
                        fs.Write(iArr, 0, iArr.Length);

                        tmp = MuxDevice.getZeroedBytesFromString(options.connectionString);
                        fs.Write(tmp, 0, tmp.Length);

                        iArr[0] = UserManagement.boolToByte(options.suppressAWGRegister);
                        fs.Write(iArr, 0, iArr.Length);
                        iArr[0] = options.dpSrcMacId; 
                        fs.Write(iArr, 0, iArr.Length);

                        tmp = UserManagement.uShortToBytes(options.easBusTimeout);
                        fs.Write(tmp, 0, tmp.Length);
                        iArr[0] = UserManagement.boolToByte(options.timeMaster);
                        fs.Write(iArr, 0, iArr.Length);

                        tmp = UserManagement.intToBytes(options.modbusNrDefInit);
                        fs.Write(tmp, 0, tmp.Length);
                        // Writes a false byte into the slot that loadOptionsFile reads into
                        // defShowCurve, keeping later fields aligned.
                        bool defShowCurve = false;
                        iArr[0] = UserManagement.boolToByte(defShowCurve);
                        fs.Write(iArr, 0, iArr.Length);

                        tmp = UserManagement.uShortToBytes(options.mmoServerBasePort);
                        fs.Write(tmp, 0, tmp.Length);
                        tmp = UserManagement.uShortToBytes(options.modbusBasePort);
                        fs.Write(tmp, 0, tmp.Length);
                        iArr[0] = UserManagement.boolToByte(options.logCanActive);
                        fs.Write(iArr, 0, 1);
                        iArr[0] = (byte)options.planPathType;
                        fs.Write(iArr, 0, iArr.Length);
                        tmp = MuxDevice.getZeroedBytesFromString(options.planPath);
                        fs.Write(tmp, 0, tmp.Length);
                        tmp = MuxDevice.getZeroedBytesFromString(options.historyPath);
                        fs.Write(tmp, 0, tmp.Length);
                        tmp = UserManagement.intToBytes(options.storeDays);
                        fs.Write(tmp, 0, tmp.Length);

                        // The count is written as one byte, so more than 255 connections would
                        // wrap.
                        iArr[0] = (byte)options.connections.Length;
                        fs.Write(iArr, 0, iArr.Length);
                        for (int i = 0; i < options.connections.Length; i++)
                        {
                            iArr[0] = (byte)options.connections[i].type;
                            fs.Write(iArr, 0, iArr.Length);
                            iArr[0] = 0x00;
                            if (options.connections[i].initialized)
                                iArr[0] |= CONNECTION_INITIALIZED;
                            if (options.connections[i].termination)
                                iArr[0] |= CONNECTION_TERMINATION;
                            if (options.connections[i].highSpeed)
                                iArr[0] |= CONNECTION_HIGH_SPEED;
                            
                            fs.Write(iArr, 0, iArr.Length);
                            tmp = MuxDevice.getZeroedBytesFromString(options.connections[i].ip);
                            fs.Write(tmp, 0, tmp.Length);
                        }
                        iArr[0] = UserManagement.boolToByte(options.mail.mailActive);
                        fs.Write(iArr, 0, iArr.Length);
                        // Mail fields are written only when mail is active, matching the loader,
                        // which reads them only in that case.
                        if (options.mail.mailActive)
                        {
                            tmp = MuxDevice.getZeroedBytesFromString(options.mail.ownMail);
                            fs.Write(tmp, 0, tmp.Length);
                            tmp = MuxDevice.getZeroedBytesFromString(options.mail.smtpServer);
                            fs.Write(tmp, 0, tmp.Length);
                            tmp = MuxDevice.getZeroedBytesFromString(options.mail.serverUserName);
                            fs.Write(tmp, 0, tmp.Length);
                            tmp = MuxDevice.getZeroedBytesFromString(getXorString(options.mail.serverPassword));
                            fs.Write(tmp, 0, tmp.Length);
                            iArr[0] = UserManagement.boolToByte(options.mail.sslMail);
                            fs.Write(iArr, 0, iArr.Length);
                            iArr[0] = UserManagement.boolToByte(options.mail.sendAttachment);
                            fs.Write(iArr, 0, iArr.Length);
                            tmp = MuxDevice.getZeroedBytesFromString(options.mail.receiverMail);
                            fs.Write(tmp, 0, tmp.Length);
                        }

                        // The trailing reserved block is not read back by loadOptionsFile.
                        fs.Write(reserved, 0, reserved.Length);
                    }
                }
                catch (System.Exception excep)
                {
                    Console.Out.WriteLine(System.DateTime.Now + " storeOptionsFile " + excep);
                    throw (excep);
                }
            }
        }




    }
}
