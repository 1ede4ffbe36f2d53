/*
 * Connects the viewer form to CAN traffic through a socket. startCommunication runs an
 * AdapterCommunication loop on a background thread, and frames come back through the decoder
 * interface methods of this class. Decoded frames update MuxPdoData objects kept in a lock-guarded
 * device table, and links between local, RSS, virtual and remote devices are rebuilt as new
 * addresses appear. Event bitmaps are compared with an active event list and a history list to
 * find rows to add or remove. Every change goes through one displayDataChanged method, which fills
 * a single shared PanelValues object and asks the form to apply it; the send methods build command
 * frames and write them with retries.
 */
using System;
using System.Collections.Generic;
using ElteBex;
using System.Threading;

namespace AWGViewer
{
    /// <summary>
    /// Implements the decoder callbacks used by AdapterCommunication. It also keeps all device,
    /// event and connection-error state between frames, so one instance must live from
    /// startCommunication to endCommunication.
    /// </summary>
    public class MuxCommunication :
            CommunicationDecoderInterface
    {
        /// <summary>
        /// Tells devicesChanged how urgently to push the device table to the GUI. Normal only marks
        /// a pending update when something changed, Cycle pushes a pending or fresh change, and
        /// Force always pushes.
        /// </summary>
        public enum DevicesChangdAction
        {
            Normal = 1,
            Cycle,
            Force
        }

        /// <summary>
        /// Gates displayMessage; when false, as initialized here, frames are neither formatted nor
        /// printed.
        /// </summary>
        bool displayCanMsg = false;

        Thread comThread = null;
        CommunicationInterface ci = null;

        /// <summary>
        /// A one-element argument array wrapping pv, built once in the constructor and passed
        /// unchanged to every form.invokeChanges call.
        /// </summary>
        object[] args;
        Form1 form;
        /// <summary>
        /// True while the single LAN connection-error row is shown in the event list, so
        /// setConnectionError adds it only once and resetConnectionError removes it only once.
        /// </summary>
        bool connectionErrorInList = false;
        /// <summary>
        /// All known devices, keyed by the logical address string from
        /// DeviceAddress.buildLogicalAddress and kept sorted by that key. Every read or write goes
        /// through devicesLock because the table is filled from decoded frames and copied or
        /// searched from other methods.
        /// </summary>
        SortedDictionary<string, MuxPdoData> deviceTable = new SortedDictionary<string, MuxPdoData>();
        /// <summary>
        /// The single change container handed to the form; displayDataChanged overwrites its slots
        /// before each invoke, so the form must read them before the next call.
        /// </summary>
        PanelValues pv = new PanelValues();
        /// <summary>
        /// Adapter ids that reported a closed connection and have not yet sent a normal frame
        /// again; the LAN error row is removed only when this list is empty.
        /// </summary>
        List<byte> errAdapterList = new List<byte>();
        /// <summary>
        /// Currently active events, keyed by EventListData.getIdentifier(); a key is present
        /// exactly while the matching bit was last seen set.
        /// </summary>
        Dictionary<string, EventListData> eventList = new Dictionary<string, EventListData>();
        /// <summary>
        /// History events keyed by identifier; entries are only added here, and only
        /// endCommunication clears them.
        /// </summary>
        Dictionary<string, EventListData> historyList = new Dictionary<string, EventListData>();
        string lanConnectionError = "LAN-Verbindung zum Server oder zum CAN-Ethernet-Adapter unterbrochen!";
        /// <summary>
        /// Starts true so that the first displayDataChanged calls pass device, init, termination
        /// and mux data to pv; devicesChanged later sets it to the last computed init state.
        /// </summary>
        bool lastInitialized = true;
        /// <summary>
        /// Set when a device change was seen on a Normal action but not yet shown; the next Cycle
        /// or Force action pushes it and clears the flag.
        /// </summary>
        bool lastUpdateReq = false;
        /// <summary>
        /// Device count at the last GUI push, compared in devicesChanged to detect added devices.
        /// </summary>
        int lastNrDevices = 0;

        /// <summary>
        /// Time of the last Cycle push. A frame decoded more than maxActualizeSpan after it
        /// triggers the next one, so pending device updates reach the GUI at most about every 3
        /// seconds while frames keep arriving.
        /// </summary>
        DateTime lastRequestTime = DateTime.Now;
        TimeSpan maxActualizeSpan = TimeSpan.FromSeconds(3);
        DateTime actRequestTime;

        AdapterCommunication ac = null;

        /// <summary>
        /// Guards deviceTable and lastUpdateReq. lock is re-entrant on the same thread, so nested
        /// getAvailableMuxPdoData calls inside a held lock do not deadlock.
        /// </summary>
        object devicesLock = new object();
    
        /// <summary>
        /// Stores the form and puts pv into args once, so every later invokeChanges sends the same
        /// PanelValues instance.
        /// </summary>
        public MuxCommunication(Form1 form)
        {
            this.form = form;
            args = new object[1];
            args[0] = pv;
        }

        /// <summary>
        /// Opens the socket, wires it to a new AdapterCommunication with this object as decoder,
        /// and starts the read loop. Calling it a second time without
        /// terminateConnectionsAndThreads would leave the earlier thread and socket running.
        /// </summary>
        public void startCommunication()
        {
            // Sent before the thread starts so the GUI shows the uninitialized state before any
            // frame can arrive; lastInitialized is still true here, so the flag reaches pv.
            displayInitialized(false);
            ci = new CommunicationSocket(
                255, // messages to server ADAPTER
                AWGViewer.Properties.Settings.Default.IpGateway1, // configured address of ethernet-can adapter
                CommunicationSocket.MUX_SERVER_PORT,
                130);
            CommunicationHandler ch = new CommunicationHandler();
            ac = new AdapterCommunication(ci, ch, this, 0, null);
            // The false argument turns off a data request on open, and the next call turns on
            // reporting of closed connections; those reports arrive in decodeMessage as
            // ComConnectionClosed and create the LAN error row.
            ac.requestDataWhenOpened(false);
            ac.setReportConnectionClosed(true);
            // Background thread, so it does not keep the process alive when the form exits.
            comThread = new Thread(ac.communicate);
            comThread.Name = "Mux Communication Thread";
            comThread.IsBackground = true;
            comThread.Start();
        }


        /// <summary>
        /// Stops the adapter loop and closes the socket. ac is set to null so a repeated call skips
        /// stop, while ci keeps its reference, so a later sendCanMsg still writes through the
        /// closed object.
        /// </summary>
        public void terminateConnectionsAndThreads()
        {
            if (ac != null)
            {
                ac.stop();
                ac = null;
            }

            if (ci != null)
            {
                ci.Close();
            }

            Console.Out.WriteLine(DateTime.Now + " Threads terminated");
        }

        /// <summary>
        /// Stops communication and drops all event, history and device state so a new
        /// startCommunication builds everything from fresh frames. The device table is cleared
        /// under devicesLock because other threads may still be copying it.
        /// </summary>
        public void endCommunication()
        {
            terminateConnectionsAndThreads();
            eventList.Clear();
            connectionErrorInList = false;
            historyList.Clear();
            lock (devicesLock)
            {
                deviceTable.Clear();
            }
            Console.Out.WriteLine(DateTime.Now + " Clear devices");
        }

        /// <summary>
        /// Prints whether the communication thread is still alive; nothing is printed before
        /// startCommunication has created the thread.
        /// </summary>
        public void logThreads()
        {
            if (comThread != null)
            {
                Console.Out.WriteLine(DateTime.Now + "  comThread " + comThread.IsAlive);
            }
        }

        /// <summary>
        /// Formats one frame for the console: time, hex ID, an error marker, a type tag and the
        /// payload bytes.
        /// </summary>
        private void displayMessage(CanMsg canMsg)
        {
            if (displayCanMsg)
            {
                string msgStr = "";

                msgStr += DateTime.Now + " ";

                // The X2 format gives at least two uppercase hex digits, so ID 26 is printed as
                // 0x1A and ID 5 as 0x05.
                msgStr += "0x" + string.Format("{0,2:X2}", canMsg.ID);

                if (canMsg.err != 0)
                {
                    msgStr += " ComErr";
                }

                if (canMsg.comType == ComType.ComHistoryMsg)
                {
                    msgStr += " Histor";
                }
                else if (canMsg.comType == ComType.ComCmdMsg)
                {
                    msgStr += " Cmd";
                }
                else if (canMsg.comType == ComType.ComClassMsg)
                {
                    msgStr += " Class";
                }

                // Only the first LEN bytes are printed; for LEN 2 with data 5 and 255 the tail is
                // " 05 FF".
                for (int i = 0; i < canMsg.LEN; i++)
                {
                    msgStr += " " + string.Format("{0,2:X2}", canMsg.DATA[i]);
                }

                Console.Out.WriteLine(DateTime.Now + " " + msgStr);
            }
        }

        /// <summary>
        /// entry point for CanMsg Object with PDO_Id MUX_PDO_HISTO if
        /// MUxComType attribute is REGULAR (strings or enums)
        /// or simply to process if MuxComType attribute is MUX_COM_ID_CLASS
        /// </summary>
        /// <param name="canMsg"></param>
        public void decodeHistoryMsg(CanMsg canMsg)
        {
            displayMessage(canMsg);

            // Each history frame becomes one HistoryEntry that addHistoryEvent turns into a
            // history row unless a row with the same identifier already exists.
            addHistoryEvent(new HistoryEntry(canMsg.DATA, 0));
        }

        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {
            displayMessage(canMsg);

            // User-management commands are handed to the form unchanged together with the
            // interface they came from, so the form can answer on the same connection.
            form.decodeUserManagementCmdMsg(canMsg, ci);
        }

        /// <summary>
        /// Builds an object from a class frame and dispatches on its runtime type. Adapter
        /// properties go to the form, while clear, init-values and slave-values commands are
        /// forwarded through displayDataChanged.
        /// </summary>
        public void decodeClassMsg(CanMsg canMsg)
        {
            // A frame that is not a CanClassMsg fails here with InvalidCastException.
            CanClassMsg canClassMsg = (CanClassMsg)canMsg;

            object canObj = null;
            canClassMsg.buildObjectFromClassMsg(out canObj);

            if (canObj is CanClassMsg.AdapterProperties)
            {
                form.addAdapterProperties((CanClassMsg.AdapterProperties)canObj);
            }
            else if (canObj is CanClassMsg.ClearDisplayCmd)
            {
                clearDisplay();
            }
            else if (canObj is CanClassMsg.InitValuesCmd)
            {
                initValues((CanClassMsg.InitValuesCmd)canObj);
            }
            else if (canObj is CanClassMsg.SlaveValuesCmd)
            {
                slaveValues((CanClassMsg.SlaveValuesCmd)canObj);
            }
            else
            {
                // Any other object, including null when building failed, stops decoding with an
                // exception that names the object.
                throw new InvalidOperationException(" invalid class to decode " + canObj);
            }
        }

        /// <summary>
        /// entry point for CanMsg Object with PDO_Id MUX_PDO_INPUT_0 ..2
        /// with row data package ws30.
        /// This function must insure that a transformation in a new
        /// thread context takes place (e.g. using Form.Invoke )
        /// </summary>
        /// <param name="canMsg"></param>
        /// <returns>true if terminate communication</returns>
        public bool decodeMessage(
            DeviceAddress devAddr,
            CommunicationHandler.MuxPdoFrame muxId,
            CanMsg canMsg, ComErrCodes rc)
        {
            // Maintains the connection-error row from the return code, shows a termination text
            // for version or licence errors, and decodes the frame only on ComOk. The return value
            // is true on every path.
            displayMessage(canMsg);

            // A closed connection adds the adapter to errAdapterList and shows the LAN error row
            // once.
            if (rc == ComErrCodes.ComConnectionClosed)
            {
                setConnectionError(canMsg.adapterId);
            }
            else
            {
                // Adapter 254 and the three location frames never clear the error; any other frame
                // proves its adapter is reachable again and removes that adapter from the error
                // list.
                if (canMsg.adapterId != 254 &&
                    muxId != CommunicationHandler.MuxPdoFrame.Location0 &&
                    muxId != CommunicationHandler.MuxPdoFrame.Location1 &&
                    muxId != CommunicationHandler.MuxPdoFrame.Location2)
                {
                    resetConnectionError(canMsg.adapterId);
                }
            }

            // These two codes only set a termination text for the form; processing continues below
            // and the frame is not decoded, because rc is not ComOk.
            switch(rc)
            {
                case ComErrCodes.ComInvalidVersion:
                    terminationTextChanged(
                        "Versionskonflikt: Server Version passt nicht zur Client Version,\n" + 
                        "das Programm wird beendet.\n" + 
                        "Zur Lösung bitte passenden Client aufspielen.");
                break;
                case ComErrCodes.ComNoLicense:
                    terminationTextChanged(
                        "Lizenzen verbraucht: Alle registrierten Client-Lizenzen sind verbraucht,\n" + 
                        "das Programm wird beendet.\n" + 
                        "Bitte Lizenz am Server prüfen oder \n" + 
                        "einen anderen Client beenden oder \n" +
                        "weitere Client-Lizenzen nachlizensieren.");
                break;
            }


            if (rc == ComErrCodes.ComOk)
            {
                decodeCanMessage(canMsg, devAddr, muxId);
            }

            return true;
        }

        /// <summary>
        /// Applies one decoded frame to the device it addresses. The first switch handles frames by
        /// type, the second handles virtual-device diagnosis and RSS frames. At the end a Cycle
        /// device update is triggered when more than maxActualizeSpan has passed since the last
        /// one.
        /// </summary>
        private void decodeCanMessage(CanMsg canMsg, DeviceAddress devAddr,
            CommunicationHandler.MuxPdoFrame muxId)
        {
            // Timestamp compared with lastRequestTime at the end of this method to decide on a
            // Cycle push.
            actRequestTime = DateTime.Now;

            // Gets or creates the device; a new address is added to the table and linked to its
            // masters or slaves before the frame is applied.
            MuxPdoData pdoData = getMuxPdoData(MuxPdoData.MuxPdoDataType.MuxPdoData, devAddr);

            // RssMaxData frames do not mark the device as having received data; every other frame
            // type does.
            if (muxId != CommunicationHandler.MuxPdoFrame.RssMaxData)
            {
                pdoData.setMuxPdoReceived();
            }

            int locationCompleteBefore;

            // The three state frames are stored separately, and only StateOutput2 triggers event
            // evaluation and a GUI update.
            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.StateOutput0:

                    pdoData.setStateOutput0(devAddr.devId, canMsg.DATA, canMsg.LEN);

                    break;

                case CommunicationHandler.MuxPdoFrame.StateOutput1:

                    pdoData.setStateOutput1(devAddr.devId, canMsg.DATA, canMsg.LEN);

                    break;

                case CommunicationHandler.MuxPdoFrame.StateOutput2:

                    pdoData.setStateOutput2(devAddr.devId, canMsg.DATA, canMsg.LEN);

                    // Virtual devices are skipped here; checkEventList would only look at the
                    // locally managed remote bits for them, and those are handled by
                    // checkLocalManagedEvents from the diagnosis frames.
                    if (devAddr.devId != CommunicationHandler.MuxDevId.VirtualDevId)
                    {
                        checkEventList(pdoData, canMsg.dateTime);
                    }
                    // Rebuilds the event types only after the event list has been updated, then
                    // notifies the form with the device and frame id.
                    pdoData.buildAllEventsTypes();

                    muxDataChanged(pdoData, muxId);

                    break;
                case CommunicationHandler.MuxPdoFrame.Location0:
                case CommunicationHandler.MuxPdoFrame.Location1:
                case CommunicationHandler.MuxPdoFrame.Location2:
                    // Completeness is compared before and after the update; only a change in
                    // completeness refreshes the rows of this device and the device list. Partial
                    // location updates that leave it unchanged do neither.
                    locationCompleteBefore = pdoData.getLocationComplete();
                    string locationBefore = pdoData.getLocation();

                    pdoData.setLocation(muxId, canMsg.DATA, canMsg.LEN);

                    if (locationCompleteBefore != pdoData.getLocationComplete())
                    {
                        checkEventListLocation(pdoData);

                        devicesChanged(DevicesChangdAction.Normal);
                    }

                    break;
            }
            // Second dispatch by device kind; frames from any device kind not listed here get only
            // the type handling above.
            switch (devAddr.devId)
            {
                case CommunicationHandler.MuxDevId.VirtualDevId:

                    switch (muxId)
                    {
                        case CommunicationHandler.MuxPdoFrame.VirtualBootUp:

                            pdoData.bootUp();

                            break;
                        case CommunicationHandler.MuxPdoFrame.VirtualVersion:
                            // A version frame changes what the device list shows, so a Normal
                            // device update is requested.
                            pdoData.setVersion(canMsg);

                            devicesChanged(DevicesChangdAction.Normal);

                            break;
                        case CommunicationHandler.MuxPdoFrame.VirtualSlave0:
                        case CommunicationHandler.MuxPdoFrame.VirtualSlave1:
                        case CommunicationHandler.MuxPdoFrame.VirtualSlave2:
                            // Slave data is stored per slave adapter id, which
                            // MuxDevice.getSlaveAdapterId derives from the address and the frame.
                            pdoData.setDictData(muxId, canMsg.DATA, canMsg.LEN,
                                MuxDevice.getSlaveAdapterId(devAddr, canMsg));

                            // Links to slaves are rebuilt only after the third slave frame, so
                            // checkSlaves sees the full slave set.
                            if (muxId == CommunicationHandler.MuxPdoFrame.VirtualSlave2)
                            {
                                checkSlaves(MuxPdoData.MuxPdoDataType.MuxPdoData, pdoData);
                            }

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
                                #region Diagnosis Cases 23 .. 52
                                // Each diagnosis frame is stored per slave adapter. Only the last
                                // frame of each group (the ones ending in 2) starts evaluation, so
                                // it runs once per complete group.
                                pdoData.setDictData(muxId, canMsg.DATA, canMsg.LEN, 
                                    MuxDevice.getSlaveAdapterId(devAddr, canMsg));

                                // Runs before checkLocalManagedEvents so that uncontrolled devices
                                // found in this frame are already in pdoData.uncontrolledDevices
                                // when their events are checked.
                                if (muxId == CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2)
                                {
                                    checkUncontrolledSlaves(muxId, pdoData, MuxDevice.getSlaveAdapterId(devAddr, canMsg));
                                }

                                if (muxId == CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunctionSuppressed2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunction2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualRemoteMasterMalfunctionSuppressed2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunctionSuppressed2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunction2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualInvalidSoftwareMalfunctionSuppressed2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction2 ||
                                    muxId == CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2
                                    )
                                {
                                    checkLocalManagedEvents(pdoData, canMsg.dateTime);
                                }

                                // When the frame matches the one MuxCreatorDevice reports as the
                                // last master malfunction frame, a device update is requested as
                                // well.
                                if (muxId == MuxCreatorDevice.getLastMasterMalfunction())
                                {
                                    devicesChanged(DevicesChangdAction.Normal);
                                }

                                #endregion Diagnosis Cases 23 .. 52
                            
                                break;
                        default:

                            break;
                    }


                    break;
                case CommunicationHandler.MuxDevId.RssDevId:
                    switch (muxId)
                    {
                        case CommunicationHandler.MuxPdoFrame.RssProcessData:
                            pdoData.setRssProcessData(devAddr, canMsg.DATA, canMsg.LEN);
                            muxDataChanged(pdoData, muxId);
                            break;
                        case CommunicationHandler.MuxPdoFrame.RssProcessData2:
                            pdoData.setRssProcessData2(devAddr, canMsg.DATA, canMsg.LEN);
                            muxDataChanged(pdoData, muxId);
                            break;
                        case CommunicationHandler.MuxPdoFrame.RssThresholdData:
                            pdoData.setRssThresholdData(canMsg.DATA, canMsg.LEN);
                            muxDataChanged(pdoData, muxId);
                            break;
                        case CommunicationHandler.MuxPdoFrame.RssThresholdData2:
                            pdoData.setRssThresholdData2(canMsg.DATA, canMsg.LEN);
                            muxDataChanged(pdoData, muxId);
                            break;
                        case CommunicationHandler.MuxPdoFrame.RssConfigData2:
                            pdoData.setRssConfigData2(canMsg.DATA, canMsg.LEN);
                            devicesChanged(DevicesChangdAction.Normal);
                            break;
                        case CommunicationHandler.MuxPdoFrame.RssConfigData3:
                            pdoData.setRssConfigData3(canMsg.DATA, canMsg.LEN);
                            break;
                        case CommunicationHandler.MuxPdoFrame.RssMaxData:
                            pdoData.setRssMaxData(canMsg.DATA, canMsg.LEN);
                            muxDataChanged(pdoData, muxId);
                            break;
                    }
                    break;
            }

            // The span is measured between decoded frames, so with no traffic no Cycle push
            // happens. Example: last push at 10:00:00 and a frame at 10:00:04 give 4 s > 3 s, so
            // the update runs and 10:00:04 becomes the new reference.
            if (actRequestTime - lastRequestTime > maxActualizeSpan)
            {
                devicesChanged(DevicesChangdAction.Cycle);
                lastRequestTime = actRequestTime;
            }
        }

        /// <summary>
        /// Writes one frame through ci, retrying on a non-ComOk result. Failures and exceptions are
        /// only logged, so callers never learn whether the frame was sent.
        /// </summary>
        private void sendCanMsg(CanMsg canMsg)
        {
            try
            {
                int i = 0;
                // displayMessage runs after every attempt, so a frame that is retried is printed
                // once per try.
                while (true)
                {
                    ComErrCodes rc = ci.Write(canMsg);

                    displayMessage(canMsg);

                    if (rc == ComErrCodes.ComOk)
                    {
                        break;
                    }
                    // The check follows a failed write, so the 12th failed write (i = 11) gives
                    // up: 12 attempts and 11 one-second pauses, during which the calling thread is
                    // blocked for about 11 seconds.
                    if (i > 10)
                    {
                        Console.Out.WriteLine(DateTime.Now + " Cannot send can msg after " + i + " tries, rc " + rc);
                        return;
                    }
                    Thread.Sleep(1000);
                    i++;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a null or closed ci, ends the send and is only
                // written to the console.
                Console.Out.WriteLine(DateTime.Now + " send can msg exception " + e);
            }
        }

        /// <summary>
        /// Sends an event action frame for one event of a device: byte 2 holds the suppress flag,
        /// byte 3 the event bit, and byte 4 the slave MAC, or 0 when the event has no slave.
        /// </summary>
        public void sendEventAction(bool suppress, EventListData eventListdata, MuxPdoData muxPdoData)
        {
            // prepare can message
            CanMsg canMsg = new CanMsg(muxPdoData.getDeviceAddress().adapterId);

            CommunicationHandler.buildMsgHeader(canMsg,
                muxPdoData.getDeviceAddress().macId,
                muxPdoData.getDeviceAddress().devId,
                muxPdoData.getDeviceAddress().sensorId,
                CommunicationHandler.MuxPdoFrame.CmdEventAction);

            // Five bytes are sent; bytes 0 and 1 are not written in this method.
            canMsg.LEN = 5;

            if (suppress)
            {
                canMsg.DATA[2] = 1;
            }
            else
            {
                canMsg.DATA[2] = 0;
            }

            // The cast keeps only the low 8 bits of the event bit number.
            canMsg.DATA[3] = (byte)eventListdata.EventBit;

            MuxPdoData slave = eventListdata.getSlavePdoData();

            uint slaveDevAddr = 0;

            if(slave != null)
            {
                slaveDevAddr = slave.getDeviceAddress().macId;

                // The slave's adapter id is attached only when the master sits on adapter 254, so
                // the frame can be routed to the slave's adapter.
                if(muxPdoData.getDeviceAddress().adapterId == 254)
                {
                    canMsg.slaveAdapterId = slave.getDeviceAddress().adapterId;
                }
            }

            // Only the low byte of the slave MAC fits here; 0 stands for no slave.
            canMsg.DATA[4] = (byte) slaveDevAddr;

            // send can message
            sendCanMsg(canMsg);
        }

        /// <summary>
        /// Sends slave positions as a class message; the slave-property list is sent empty.
        /// </summary>
        public void sendSlavePositions(List<SlavePositions> slavePosList)
        {
            sendCanMsg(MuxServerCmd.buildClassMsg(
                    new CanClassMsg.SlaveValuesCmd(new List<SlaveProps>(), slavePosList)));
        }

        /// <summary>
        /// Wraps the command type and device address in a class message and sends it.
        /// </summary>
        public void sendDevAddrCmd(CanClassMsg.DevAddrCmdType cmdType, DeviceAddress devAddr)
        {
            sendCanMsg(MuxServerCmd.buildClassMsg(
                new CanClassMsg.DevAddrCmd(cmdType, devAddr)));
        }

        private void resetMaxValues()
        {
        }

        /// <summary>
        /// Sends an activate or deactivate flag in byte 2 of a CmdDeactivation frame. A virtual
        /// device is redirected to the local device at the same address, and the call is dropped
        /// with a log line when that local device is not in the table.
        /// </summary>
        public void sendActivateAction(bool activate, MuxPdoData muxPdoData)
        {
            // prepare can message
            CanMsg canMsg = new CanMsg(muxPdoData.getDeviceAddress().adapterId); // CAN_ID_RX

            if (muxPdoData.getDeviceAddress().devId == CommunicationHandler.MuxDevId.VirtualDevId)
            {
                // A copy is changed so the virtual device's own address stays untouched.
                DeviceAddress devAddr = new DeviceAddress(muxPdoData.getDeviceAddress());
                devAddr.devId = CommunicationHandler.MuxDevId.LocalDevId;

                muxPdoData = getAvailableMuxPdoData(devAddr);

                if (muxPdoData == null)
                {
                    Console.Out.WriteLine(DateTime.Now + " found mux == null in active, ignored");
                    return;
                }
            }

            CommunicationHandler.buildMsgHeader(canMsg,
                muxPdoData.getDeviceAddress().macId,
                muxPdoData.getDeviceAddress().devId,
                muxPdoData.getDeviceAddress().sensorId,
                CommunicationHandler.MuxPdoFrame.CmdDeactivation);

            // Three bytes: bytes 0 and 1 are not written here, and byte 2 is 1 to activate or 0 to
            // deactivate.
            canMsg.LEN = 3;

            // compute values
            if (activate)
            {
                canMsg.DATA[2] = 1;
            }
            else
            {
                canMsg.DATA[2] = 0;
            }

            // send can message
            sendCanMsg(canMsg);
        }

        /// <summary>
        /// Sends thresholds in one of two layouts. PT100 devices get two 16-bit temperature levels
        /// in a RssConfigData3 frame; other devices get smoke, temperature, contamination and
        /// filter values, one byte each, in a RssThresholdData frame.
        /// </summary>
        public void sendThresholds(RssThresholdData thresholdData, MuxPdoData muxPdoData)
        {
            // prepare can message
            CanMsg canMsg = new CanMsg(muxPdoData.getDeviceAddress().adapterId); // CAN_ID_RX

            if (muxPdoData.isPT100())
            {
                CommunicationHandler.buildMsgHeader(canMsg,
                    muxPdoData.getDeviceAddress().macId,
                    muxPdoData.getDeviceAddress().devId,
                    muxPdoData.getDeviceAddress().sensorId,
                    CommunicationHandler.MuxPdoFrame.RssConfigData3);

                canMsg.LEN = 6;

                // Each level takes two bytes, at offsets 2 and 4, which gives LEN 6.
                CommunicationUtil.buildBytesFromRegisterValue(canMsg.DATA, 2, (ushort)thresholdData.TemperatureLevel1);
                CommunicationUtil.buildBytesFromRegisterValue(canMsg.DATA, 4, (ushort)thresholdData.TemperatureLevel2);
            }
            else
            {
                CommunicationHandler.buildMsgHeader(canMsg,
                    muxPdoData.getDeviceAddress().macId,
                    muxPdoData.getDeviceAddress().devId,
                    muxPdoData.getDeviceAddress().sensorId,
                    CommunicationHandler.MuxPdoFrame.RssThresholdData);

                canMsg.DATA[2] = thresholdData.SmokeConcentrationLevel1;
                canMsg.DATA[3] = thresholdData.SmokeConcentrationLevel2;
                // The temperature levels are cast to byte, so only their low 8 bits are sent,
                // unlike the 16-bit PT100 layout.
                canMsg.DATA[4] = (byte)thresholdData.TemperatureLevel1;
                canMsg.DATA[5] = (byte)thresholdData.TemperatureLevel2;
                canMsg.DATA[6] = thresholdData.ContaminationLevel1;
                canMsg.DATA[7] = thresholdData.FilterAlgorithm;

                canMsg.LEN = 8;
            }

            // send can message
            sendCanMsg(canMsg);
        }

        /// <summary>
        /// Sends a two-value frame whose type is chosen by the caller; each supported type carries
        /// its own pair of threshold values in bytes 2 and 3.
        /// </summary>
        public void sendThresholds(CommunicationHandler.MuxPdoFrame muxId, RssThresholdData thresholdData, MuxPdoData muxPdoData)
        {
            // prepare can message
            CanMsg canMsg = new CanMsg(muxPdoData.getDeviceAddress().adapterId);

            CommunicationHandler.buildMsgHeader(canMsg,
                muxPdoData.getDeviceAddress().macId,
                muxPdoData.getDeviceAddress().devId,
                muxPdoData.getDeviceAddress().sensorId,
                muxId);
            // For any other frame type bytes 2 and 3 are not set here, yet the frame is still sent
            // with LEN 4.
            switch (muxId)
            {
                case CommunicationHandler.MuxPdoFrame.RssConfigData2:

                    canMsg.DATA[2] = thresholdData.SmokeConcentrationLevel1;
                    canMsg.DATA[3] = thresholdData.SmokeConcentrationLevel2;
                    break;

                case CommunicationHandler.MuxPdoFrame.RssConfigData3:

                    canMsg.DATA[2] = (byte)thresholdData.TemperatureLevel1;
                    canMsg.DATA[3] = (byte)thresholdData.TemperatureLevel2;
                    break;

                case CommunicationHandler.MuxPdoFrame.RssThresholdData2:

                    canMsg.DATA[2] = thresholdData.ContaminationLevel1;
                    canMsg.DATA[3] = thresholdData.FilterAlgorithm;
                    break;
            }
            canMsg.LEN = 4;

            // send can message
            sendCanMsg(canMsg);
        }

        /// <summary>
        /// Turns one history entry into a history row, creating HistoryData devices for the master
        /// and for the slave when one exists. An identifier that is already stored is ignored, so a
        /// repeated frame adds no second row.
        /// </summary>
        private void addHistoryEvent(HistoryEntry historyEntry)
        {
            List<EventListData> historyAddList = new List<EventListData>();
            bool eventChanged = false;

            MuxPdoData pdoData = null;
            MuxPdoData slavePdoData = null;

            // getMuxPdoData also sets the data type of an existing device, so a device already in
            // the table is switched to HistoryData here.
            pdoData = getMuxPdoData(MuxPdoData.MuxPdoDataType.HistoryData, historyEntry.getDeviceAddress());

            if (historyEntry.hasSlaveDeviceAddress())
            {
                slavePdoData = getMuxPdoData(MuxPdoData.MuxPdoDataType.HistoryData, historyEntry.getSlaveDeviceAddress());
            }

            EventListData evData = new EventListData(
                historyEntry.getEventBit(),
                historyEntry.getSuppressed(),
                historyEntry.getDateTime(),
                pdoData,
                slavePdoData,
                historyEntry);

            // historyList only grows; a new identifier is recorded and sent to the form as a
            // one-element add list.
            if (!historyList.ContainsKey(evData.getIdentifier()))
            {
                eventChanged = true;
                historyList.Add(evData.getIdentifier(), evData);
                historyAddList.Add(evData);
            }

            if (eventChanged)
            {
                historyDataChanged(historyAddList);
            }
        }

        /// <summary>
        /// Re-evaluates the locally managed remote events of one virtual master for every remote
        /// slave and every uncontrolled device, and sends a single combined add/remove update when
        /// anything changed.
        /// </summary>
        private void checkLocalManagedEvents(
            MuxPdoData pdoData, DateTime dateTime)
        {
            List<EventListData> addList = new List<EventListData>();
            List<EventListData> removeList = new List<EventListData>();

            bool eventChanged = false;

            // Remote slaves are checked for every event type from CommunicationMalfunction up to
            // VirtualUncontrolledDeviceMalfunctionSuppressed, following the enum order.
            foreach (MuxPdoData slave in pdoData.remoteAwgRksDevices)
            {
                for (CommunicationHandler.LocalManagedRemoteEventTypes lmret = CommunicationHandler.LocalManagedRemoteEventTypes.CommunicationMalfunction;
                    lmret <= CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunctionSuppressed;
                    lmret++)
                {
                    // The ternary keeps eventChanged true once it was set, without skipping the
                    // check, so every type is still evaluated and added to the lists.
                    eventChanged = checkLocalManagedEventsForSlave(
                        pdoData, dateTime, slave,
                        lmret, addList, removeList) ? true : eventChanged;
                }
            }

            // Uncontrolled devices are checked only for the types from
            // VirtualUncontrolledDeviceMalfunction up to the same upper bound.
            foreach (MuxPdoData uncontrolled in pdoData.uncontrolledDevices)
            {
                for (CommunicationHandler.LocalManagedRemoteEventTypes lmret = CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunction;
                    lmret <= CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunctionSuppressed;
                    lmret++)
                {
                    eventChanged = checkLocalManagedEventsForSlave(
                        pdoData, dateTime, uncontrolled,
                        lmret, addList, removeList) ? true : eventChanged;
                }
            }

            if (eventChanged)
            {
                displayDataChanged(addList, removeList);
            }
        }

        /// <summary>
        /// Decides whether one event type is active for one slave and brings eventList in line with
        /// it, recording the change in addList or removeList. It returns true only when the stored
        /// state changed.
        /// </summary>
        private bool checkLocalManagedEventsForSlave(
            MuxPdoData pdoData, DateTime dateTime,
            MuxPdoData slave,
            CommunicationHandler.LocalManagedRemoteEventTypes lmret,
            List<EventListData> addList, List<EventListData> removeList)
        {
            bool suppressed = false;
            bool eventChanged = false;

            // Odd enum values are the suppressed variants: a type with value 5 gives 5 % 2 = 1 and
            // is treated as suppressed, while value 4 is not.
            if ((int)lmret % 2 != 0)
            {
                suppressed = true;
            }

            EventListData evData = new EventListData(
                (int)CommunicationHandler.getEvent(lmret), 
                suppressed,
                dateTime, pdoData, 
                slave, null); // no history data

            // The bitmap is looked up per slave adapter; the bit tested is the slave's MAC.
            byte[] lmevents = pdoData.getLocalManagedRemoteEvents(lmret, slave.getDeviceAddress().adapterId);
            bool eventSet = false;

            // A missing bitmap counts as not set, so an event stored earlier is removed.
            if (lmevents != null 
                && MuxDevice.isBitSet(slave.getDeviceAddress().macId, lmevents))
            {
                eventSet = true;
            }

            // The comparison only fires on a transition. Present and set, or absent and clear,
            // change nothing; set but absent is added, and present but clear is removed.
            if (eventList.ContainsKey(evData.getIdentifier()) != eventSet)
            {
                eventChanged = true;

                if (eventSet)
                {
                    eventList.Add(evData.getIdentifier(), evData);

                    addList.Add(evData);

                    Console.Out.WriteLine(DateTime.Now + " Added lm event bit=" + evData.EventBit +
                        " ort=" + evData.getLocation() +
                        " addr=" + evData.LogicalAddress +
                        " slave " + slave.getDeviceAddress().macId);
                }
                else
                {
                    // The remove list gets the newly built object, not the stored one, so the form
                    // must match rows by content or identifier.
                    eventList.Remove(evData.getIdentifier());

                    removeList.Add(evData);

                    Console.Out.WriteLine(DateTime.Now + " Removed lm event bit=" + evData.EventBit +
                        " ort=" + evData.getLocation() + 
                        " addr=" + evData.LogicalAddress +
                        " slave " + slave.getDeviceAddress().macId);
                }
            }

            return eventChanged;
        }

        /// <summary>
        /// update eventlist if one of the 16 location byte 
        /// is changed (see EVENT_BIT_LOCATION_CHANGED) 
        /// </summary>
        /// <param name="pdoData"></param>
        private void checkEventListLocation(MuxPdoData pdoData)
        {
            // Every active or history row that refers to the device, as master or as slave, is
            // removed and then added again after invalidateRow, so the form redraws it with the
            // new location.
            List<EventListData> addList = new List<EventListData>();
            List<EventListData> removeList = new List<EventListData>();

            bool eventChanged = false;
            EventListData ev;

            foreach (KeyValuePair<String, EventListData> pair in eventList)
            {
                ev = pair.Value;

                if(pdoData.Equals(ev.getMuxPdoData()) ||
                    pdoData.Equals(ev.getSlavePdoData()))
                {
                    removeList.Add(ev);
                    // The same object goes into both lists; the form processes removals and
                    // additions from this single update.
                    ev.invalidateRow();
                    addList.Add(ev);

                    eventChanged = true;
                }
            }

            if (eventChanged)
            {
                displayDataChanged(addList, removeList);
            }

            {
                List<EventListData> historyAddList = new List<EventListData>();
                List<EventListData> historyRemoveList = new List<EventListData>();

                bool historyEventChanged = false;

                // History rows get the same remove-and-re-add treatment, sent as a separate
                // history update.
                foreach (KeyValuePair<String, EventListData> pair in historyList)
                {
                    ev = pair.Value;

                    if(pdoData.Equals(ev.getMuxPdoData()) ||
                        pdoData.Equals(ev.getSlavePdoData()))
                    {
                        historyRemoveList.Add(ev);
                        ev.invalidateRow();
                        historyAddList.Add(ev);

                        historyEventChanged = true;
                    }
                }

                if (historyEventChanged)
                {
                    historyDataChanged(historyAddList, historyRemoveList);
                }
            }

        }

        /// <summary>
        /// Compares a device's event bitmaps with eventList: first the normal bitmap, then the
        /// suppressed one, 64 bits each. It adds events whose bit became set, removes those whose
        /// bit became clear, and sends one combined update.
        /// </summary>
        private void checkEventList(
            MuxPdoData pdoData, DateTime dateTime)
        {
            byte[] events;
            bool suppressed;

            List<EventListData> addList = new List<EventListData>();
            List<EventListData> removeList = new List<EventListData>();

            CommunicationHandler.MuxDevId devId = pdoData.getDeviceAddress().devId;

            bool eventChanged = false;
            // Pass 0 reads the normal events and pass 1 the suppressed events, so the same bit
            // number can be active once in each state.
            for (int j = 0; j < 2; j++)
            {
                if (j == 0)
                {
                    events = pdoData.getEvents();
                    suppressed = false;
                }
                else
                {
                    events = pdoData.getSuppressedEvents();
                    suppressed = true;
                }

                // Both bitmaps must hold at least 8 bytes; 64 bits are read from them.
                for (int i = 0; i < 64; i++)
                {
                    bool eventSet = false;
                    
                    // Non-virtual devices check all 64 bits; virtual devices check only bits that
                    // CommunicationHandler marks as locally managed remote events.
                    if (devId != CommunicationHandler.MuxDevId.VirtualDevId
                        || CommunicationHandler.isLocalManagedRemoteEvent(
                        (CommunicationHandler.eZENSANIAEvents)(int)(Byte)i)
                        )
                    {
                        // Bit i is bit i % 8 of byte i / 8; for i = 13 that is events[1] & 0x20.
                        if ((events[i / 8] & (1 << (i % 8))) != 0)
                        {
                            eventSet = true;
                        }

                        EventListData evData = new EventListData(
                            i, suppressed, 
                            dateTime, pdoData, null, null); // no slave and history data
                
                        // event was set or reset
                        if (eventList.ContainsKey(evData.getIdentifier()) != eventSet)
                        {
                            eventChanged = true;

                            if (eventSet)
                            {
                                eventList.Add(evData.getIdentifier(), evData);

                                addList.Add(evData);

                                Console.Out.WriteLine(DateTime.Now + " Added event bit=" + evData.EventBit +
                                    " ort=" + evData.getLocation() +
                                    " addr=" + evData.LogicalAddress);
                            }
                            else
                            {
                                // As with locally managed events, the removed entry is a new
                                // object with the same identifier, not the stored one.
                                eventList.Remove(evData.getIdentifier());

                                removeList.Add(evData);

                                Console.Out.WriteLine(DateTime.Now + " Removed event bit=" + evData.EventBit +
                                    " ort=" + evData.getLocation() +
                                    " addr=" + evData.LogicalAddress);
                            }
                        }
                    }
                }
            }

            if (eventChanged)
            {
                displayDataChanged(addList, removeList);
            }
        }

        /// <summary>
        /// Records the failing adapter and shows one LAN error row, however many adapters fail.
        /// </summary>
        private void setConnectionError(byte adapterId)
        {
            // Ids 254 and 255 are never recorded, so an error from them leaves the list empty and
            // the next normal frame from any other adapter clears the row.
            if (!errAdapterList.Contains(adapterId) 
                && adapterId < 255
                && adapterId < 254)
            {
                errAdapterList.Add(adapterId);
            }

            // The row is built with the fixed text and sent once; later errors only extend
            // errAdapterList.
            if (!connectionErrorInList)
            {
                EventListData evData = new EventListData(
                    lanConnectionError, MuxDevice.EventType.ComMalfunction);

                List<EventListData> addList = new List<EventListData>();
                addList.Add(evData);

                displayDataChanged(addList, null);

                connectionErrorInList = true;
            }
        }
        /// <summary>
        /// Removes the adapter from the error list and removes the LAN error row once no failing
        /// adapter remains. Example: adapters 3 and 7 fail, giving the list {3, 7}; a frame from 3
        /// leaves {7} and the row stays, and a frame from 7 empties the list and removes the row.
        /// </summary>
        private void resetConnectionError(byte adapterId)
        {
            if (connectionErrorInList)
            {
                if (errAdapterList.Contains(adapterId))
                {
                    errAdapterList.Remove(adapterId);
                }

                if (errAdapterList.Count <= 0)
                {
                    EventListData evData = new EventListData(
                        lanConnectionError, MuxDevice.EventType.ComMalfunction);

                    List<EventListData> removeList = new List<EventListData>();
                    removeList.Add(evData);

                    // The row is removed through a new object with the same text, as in the add
                    // path.
                    displayDataChanged(null, removeList);

                    connectionErrorInList = false;
                }
            }
        }

        /// <summary>
        /// Returns the device stored at this address, or null when it is not in the table; it never
        /// creates one.
        /// </summary>
        public MuxPdoData getAvailableMuxPdoData(DeviceAddress devAddr)
        {
            MuxPdoData pdoData = null;
            String key = DeviceAddress.buildLogicalAddress(devAddr);
            // Only logs an address with MAC 0, sensor 0 and the virtual device id on an adapter
            // other than 254; the lookup still runs.
            if (devAddr.adapterId != 254 && 
                devAddr.macId == 0 && 
                devAddr.devId == CommunicationHandler.MuxDevId.VirtualDevId &&
                devAddr.sensorId == 0)
            {
                Console.Out.WriteLine(DateTime.Now + " found null device");
            }
            lock (devicesLock)
            {
                deviceTable.TryGetValue(key, out pdoData);
            }
            return pdoData;
        }

        /// <summary>
        /// Returns the device at this address, creating and registering it when absent. It also
        /// sets the data type on every call, so the last caller decides whether a device counts as
        /// diagnosis or history data.
        /// </summary>
        private MuxPdoData getMuxPdoData(MuxPdoData.MuxPdoDataType dataType, DeviceAddress devAddr)
        {
            // value berechnen und ablegen
            MuxPdoData pdoData = getAvailableMuxPdoData(devAddr);

            // neues s30d objekt anlegen
            if (pdoData == null)
            {
                // New devices are added to the table before checkSlaves runs, so the link search
                // below can find them.
                pdoData = new MuxPdoData(devAddr);
                pdoData.setMuxPdoDataType(dataType);

                String key = DeviceAddress.buildLogicalAddress(devAddr);
                lock (devicesLock)
                {
                    deviceTable.Add(key, pdoData);
                }

                // Links the new device to its virtual master or to its slaves; for virtual and RSS
                // devices this can create more devices and request a Normal device update.
                checkSlaves(dataType, pdoData);
            }
            else
            {
                pdoData.setMuxPdoDataType(dataType);
            }

            return pdoData;
        }

        /// <summary>
        /// every new devices entry is accepted until 
        /// wsmaster and all his slaves (vwsmaster, rss)
        /// are initialized.
        /// notification of gui only after request has been pressed
        /// (Flag lastUpdateReq is true)
        /// </summary>
        /// <param name="action">action triggering or requested</param>
        public void devicesChanged(DevicesChangdAction action)
        {
            // Decides whether the device table is pushed to the GUI. It copies the table, computes
            // whether every device is initialized, detects a change in init state or device count,
            // and applies the DevicesChangdAction rules.
            SortedDictionary<string, MuxPdoData> deviceCopy;
            bool init = true;
            bool updateGui = false;
            bool newDevice = false;
            int nrDevices = 0;
            int virtDevices = 0;
            int localDevices = 0;
            int rssDevices = 0;
            // Working on a copy keeps the lock short and lets the copy be handed to the form while
            // the table keeps changing.
            lock (devicesLock)
            {
                deviceCopy = new SortedDictionary<string, MuxPdoData>(deviceTable);
            }
            nrDevices = deviceCopy.Count;
            foreach (KeyValuePair<String, MuxPdoData> pair in deviceCopy)
            {
                // Counting stops at the first uninitialized device, so the per-kind counts are
                // complete only when init stays true, which is the only case in which they are
                // logged.
                if (!pair.Value.isInitialized())
                {
                    init = false;
                    break;
                }
                DeviceAddress devAddr = pair.Value.getDeviceAddress();
                if (devAddr.devId == CommunicationHandler.MuxDevId.VirtualDevId)
                {
                    virtDevices++;
                }
                else if (devAddr.devId == CommunicationHandler.MuxDevId.LocalDevId)
                {
                    localDevices++;
                }
                else if (devAddr.devId == CommunicationHandler.MuxDevId.RssDevId)
                {
                    rssDevices++;
                }
            }

            // A change is any flip of the init state or of the device count. A device replaced at
            // the same count with the same init state is not detected.
            if (lastInitialized != init || lastNrDevices != nrDevices)
            {
                newDevice = true;
            }

            lock (devicesLock)
            {
                // Cycle pushes when an update is pending or something just changed, and Force
                // always pushes. Normal only marks the change as pending, to be shown by the next
                // Cycle. Example: the count goes from 4 to 5 on Normal, so lastUpdateReq is set;
                // the next Cycle sees it, pushes, and clears it.
                if ((action == DevicesChangdAction.Cycle && (lastUpdateReq || newDevice)) ||
                    action == DevicesChangdAction.Force)
                {
                    updateGui = true;
                    lastUpdateReq = false;
                }
                else if (newDevice)
                {
                    lastUpdateReq = true;
                }
            }

            if (init && newDevice)
            {
                if (updateGui)
                {
                    Console.Out.WriteLine(DateTime.Now + " init done for " +
                        virtDevices + " virt devices " + localDevices + " local devices " +
                        rssDevices + " rss devices");
                }
            }

            if (updateGui)
            {
                // displayDataChanged forwards devices and the init flag only while lastInitialized
                // is true, so it is forced to true for this call and then set to the real init
                // state.
                lastInitialized = true;
                displayDevicesChanged(deviceCopy, init);
                // After an uninitialized push, later device, termination and mux-event data are
                // not forwarded until a push with init true happens.
                lastInitialized = init;
                lastNrDevices = nrDevices;
            }

        }

        /// <summary>
        /// check lmRE that a slave was detected
        /// first time. the slave is marked as uncontroll
        /// and will be displayed.
        /// </summary>
        /// <param name="muxId">pdo number for lmRE</param>
        /// <param name="pdoData">device for lmRE</param>
        /// <param name="slaveAdapterId">adapter</param>
        private void checkUncontrolledSlaves(
            CommunicationHandler.MuxPdoFrame muxId, 
            MuxPdoData pdoData, byte slaveAdapterId)
        {
            // Selects the suppressed or unsuppressed bitmap to match the frame.
            CommunicationHandler.LocalManagedRemoteEventTypes lmret = 
                CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunction;

            if (muxId == CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunctionSuppressed2)
            {
                lmret = CommunicationHandler.LocalManagedRemoteEventTypes.VirtualUncontrolledDeviceMalfunctionSuppressed;
            }

            byte[] lmEventData = pdoData.getLocalManagedRemoteEvents(lmret, slaveAdapterId);
            // Every MAC from 0 up to MUX_PDO_MAX_MAC whose bit is set gets a virtual device on the
            // slave adapter, created if absent, and is recorded once in the master's
            // uncontrolledDevices.
            for (uint slaveMac = 0; slaveMac <= CommunicationHandler.MUX_PDO_MAX_MAC; slaveMac++)
            {
                if (MuxDevice.isBitSet(slaveMac, lmEventData))
                {
                    MuxPdoData slaveData = 
                        getMuxPdoData(MuxPdoData.MuxPdoDataType.MuxPdoData, 
                        new DeviceAddress(slaveAdapterId, 
                            slaveMac, CommunicationHandler.MuxDevId.VirtualDevId, 0));

                    // The Contains check keeps each device in the list only once when the same
                    // bitmap arrives again.
                    if (!pdoData.uncontrolledDevices.Contains(slaveData))
                    {
                        pdoData.uncontrolledDevices.Add(slaveData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns, creating it if needed, the virtual device for the address that
        /// DeviceAddress.buildVirtualAddress derives from this device.
        /// </summary>
        private MuxPdoData getVirtualDevice(
            MuxPdoData.MuxPdoDataType dataType, MuxPdoData pdoData)
        {
            // Creating the virtual device here runs checkSlaves for it, which can link further
            // devices.
            DeviceAddress virtWsMasterDevAddr = DeviceAddress.buildVirtualAddress(pdoData.getDeviceAddress());

            return getMuxPdoData(dataType, virtWsMasterDevAddr);
        }

        /// <summary>
        /// check if a wsmaster has slaves (rss, virtwsmasters)
        /// or is a slave (virt wsmaster, rss)
        /// Devices are returned as MuxPdoData (with attribute flags
        /// MuxType)
        /// </summary>
        /// <param name="dataType">diagnosis or history data</param>
        /// <param name="pdoData">device possibly with slaves</param>
        /// devices are added and exposed to gui, not returned in list
        private void checkSlaves(MuxPdoData.MuxPdoDataType dataType, MuxPdoData pdoData)
        {
            // Builds the links of one device according to its device id. Local devices point to
            // their virtual device, and RSS devices also register with it. Virtual devices collect
            // matching RSS devices and their remote slave devices, and are added to other virtual
            // devices that list them as slaves.
            switch (pdoData.getDeviceAddress().devId)
            {

                // Devices with any other id get no links.
                default: // pdoData is a master, search local devices or rss

                    break;

                case CommunicationHandler.MuxDevId.LocalDevId:
                    // generate representing master

                    pdoData.virtAwgRksDev = getVirtualDevice(dataType, pdoData);

                    break;
                case CommunicationHandler.MuxDevId.RssDevId:
                    // generate representing master 

                    pdoData.virtAwgRksDev = getVirtualDevice(dataType, pdoData);

                    // add rss device id (virtWsMasterDevAddr == wsMasterDevAddr)
                    String rssLogicalAddr = DeviceAddress.buildLogicalAddress(pdoData.getDeviceAddress());

                    // The RSS device is registered only once in its virtual device, keyed by its
                    // own logical address.
                    MuxPdoData rssInVirt;
                    if (!pdoData.virtAwgRksDev.rssDevices.TryGetValue(rssLogicalAddr, out rssInVirt))
                    {
                        pdoData.virtAwgRksDev.rssDevices.Add(rssLogicalAddr, pdoData);
                    }

                    // A new RSS device changes the device list, so a Normal update is requested.
                    devicesChanged(DevicesChangdAction.Normal);
                    break;
                case CommunicationHandler.MuxDevId.VirtualDevId:
                    // slave check

                    lock (devicesLock)
                    {
                        // Only links existing entries while holding the lock; no device is created
                        // inside this loop, because adding to deviceTable while it is being
                        // enumerated would throw.
                        foreach (KeyValuePair<String, MuxPdoData> pair in deviceTable)
                        {
                            MuxPdoData pdoDataInTable = pair.Value;

                            String rssLogicalAddress = DeviceAddress.buildLogicalAddress(pdoDataInTable.getDeviceAddress());

                            // check associated rss    
                            if (pdoDataInTable.getDeviceAddress().adapterId == pdoData.getDeviceAddress().adapterId &&
                                pdoDataInTable.getDeviceAddress().devId == CommunicationHandler.MuxDevId.RssDevId &&
                                pdoDataInTable.getDeviceAddress().macId == pdoData.getDeviceAddress().macId)
                            {
                                // An RSS device on the same adapter with the same MAC belongs to
                                // this virtual device; the link is set in both directions.
                                MuxPdoData rssFromTable;
                                if (!pdoData.rssDevices.TryGetValue(rssLogicalAddress, out rssFromTable))
                                {
                                    pdoData.rssDevices.Add(rssLogicalAddress, pdoDataInTable);
                                }
                                pdoDataInTable.virtAwgRksDev = pdoData;
                            }

                            // check all slaves of pdodata
                            if (pdoDataInTable.getDeviceAddress().adapterId == pdoData.getDeviceAddress().adapterId &&
                                pdoDataInTable.getDeviceAddress().devId == CommunicationHandler.MuxDevId.VirtualDevId &&
                                pdoDataInTable.isSlaveMac(pdoData.getDeviceAddress().macId, pdoData.getDeviceAddress().adapterId) &&
                                !pdoDataInTable.remoteAwgRksDevices.Contains(pdoData))
                            {
                                // Another virtual device on the same adapter that lists this MAC
                                // as a slave gets this device in its remote list, once.
                                pdoDataInTable.remoteAwgRksDevices.Add(pdoData);
                            }
                        }
                    }

                    // check all masters of pdoData
                    byte[] slaveAdapterIds = pdoData.getSlaveAdapterIds();
                    // Devices are created here, after the lock is released. Every slave adapter id
                    // is checked for MACs 1 up to MUX_PDO_MAX_MAC.
                    for (int idx = 0; idx < slaveAdapterIds.Length; idx++)
                    {
                        for (uint i = 1; i <= CommunicationHandler.MUX_PDO_MAX_MAC; i++)
                        {
                            if (pdoData.isSlaveMac(i, slaveAdapterIds[idx]))
                            {
                                DeviceAddress devAddr = new DeviceAddress(slaveAdapterIds[idx], i,
                                        CommunicationHandler.MuxDevId.VirtualDevId, 0);

                                // A newly created remote device runs checkSlaves itself, so links
                                // are built recursively across the whole slave graph.
                                MuxPdoData remotePdoData = getMuxPdoData(MuxPdoData.MuxPdoDataType.MuxPdoData, devAddr);

                                if (!pdoData.remoteAwgRksDevices.Contains(remotePdoData))
                                {
                                    pdoData.remoteAwgRksDevices.Add(remotePdoData);
                                }
                            }
                        }
                    }

                    // Requests a Normal device update; it is shown on the next Cycle or Force.
                    devicesChanged(DevicesChangdAction.Normal);

                    break;
            }
        }

        /// <summary>
        /// Forwards a slave-values command so the form receives it without any other change.
        /// </summary>
        private void slaveValues(CanClassMsg.SlaveValuesCmd slaveValuesCmd)
        {
            displayDataChanged(null, null, null, null, null, null,
                null, 0, null, false, null, slaveValuesCmd);
        }

        /// <summary>
        /// Forwards an init-values command in the same way.
        /// </summary>
        private void initValues(CanClassMsg.InitValuesCmd initValuesCmd)
        {
            displayDataChanged(null, null, null, null, null, null,
                null, 0, null, false, initValuesCmd, null);
        }

        /// <summary>
        /// Sets only the clear-display flag, which always causes an invoke.
        /// </summary>
        private void clearDisplay()
        {
            displayDataChanged(null, null, null, null, null, null,
                null, 0, null, true, null, null);
        }

        /// <summary>
        /// Sends history rows to add, with nothing to remove.
        /// </summary>
        private void historyDataChanged(List<EventListData> historyAddList)
        {
            displayDataChanged(null, null,
                null, null, historyAddList, null,
                null, 0, null, false, null, null);
        }

        /// <summary>
        /// Sends both history add and remove lists, used when rows are rebuilt after a location
        /// change.
        /// </summary>
        private void historyDataChanged(List<EventListData> historyAddList,
            List<EventListData> historyRemoveList)
        {
            displayDataChanged(null, null,
                null, null, historyAddList, historyRemoveList,
                null, 0, null, false, null, null);
        }

        /// <summary>
        /// memory change notification
        /// </summary>
        /// <param name="changedMuxData">memory with changed values</param>
        public void muxDataChanged(MuxPdoData changedMuxData, CommunicationHandler.MuxPdoFrame muxId)
        {
            // The device and frame id reach pv only while lastInitialized is true; otherwise this
            // call sends nothing.
            displayDataChanged(null, null, null, null, null, null,
                changedMuxData, muxId, null, false, null, null);
        }

        /// <summary>
        /// Sends a copy of the device table together with the init flag.
        /// </summary>
        private void displayDevicesChanged(SortedDictionary<String, MuxPdoData> devices,
            bool initialized)
        {
            displayDataChanged(devices, null, null, initialized,
                null, null, null, 0, null, false, null, null);
        }

        /// <summary>
        /// Sends only the init flag; used before the communication thread starts.
        /// </summary>
        private void displayInitialized(bool initialized)
        {
            displayDataChanged(null, null, null, initialized,
                null, null, null, 0, null, false, null, null);
        }

        /// <summary>
        /// Sets the text the form shows before terminating; like device data, it reaches pv only
        /// while lastInitialized is true.
        /// </summary>
        private void terminationTextChanged(string terminationText)
        {
            displayDataChanged(null, null, null, null,
                null, null, null, 0, terminationText, false, null, null);
        }

        /// <summary>
        /// Sends active-event additions and removals; either list may be null.
        /// </summary>
        private void displayDataChanged(
            List<EventListData> addList, List<EventListData> removeList)
        {
            displayDataChanged(null, addList, removeList, null,
                null, null, null, 0, null, false, null, null);
        }

        /// <summary>
        /// invoke changes with copy of current memory for wsmaster, rss, virtwsmaster, local wsmaster
        /// </summary>
        private void displayDataChanged(
            SortedDictionary<String, MuxPdoData> devices,
            List<EventListData> addList, List<EventListData> removeList,
            bool? initialized, 
            List<EventListData> historyAddList, List<EventListData> historyRemoveList,
            MuxPdoData changedMuxData, 
            CommunicationHandler.MuxPdoFrame muxId,
            string terminationText, bool clearDisplay,
            CanClassMsg.InitValuesCmd initValuesCmd,
            CanClassMsg.SlaveValuesCmd slaveValuesCmd)
        {
            // Every wrapper ends here. Non-null lists and commands are always copied into pv and
            // force an invoke. Devices, init flag, termination text and mux event are copied only
            // while lastInitialized is true, and then an invoke happens even when nothing else was
            // set.
            bool invoke = false;

            // A null list leaves the previous value in pv untouched, so the form must not assume
            // every slot was refreshed.
            if (addList != null)
            {
                pv.setAddList(addList);
                invoke = true;
            }
            if (removeList != null)
            {
                pv.setRemoveList(removeList);
                invoke = true;
            }

            if (historyAddList != null)
            {
                pv.setHistoryAddList(historyAddList);
                invoke = true;
            }
            if (historyRemoveList != null)
            {
                pv.setHistoryRemoveList(historyRemoveList);
                invoke = true;
            }
            if (initValuesCmd != null)
            {
                pv.setInitValuesCmd(initValuesCmd);
                invoke = true;
            }
            if (slaveValuesCmd != null)
            {
                pv.setSlaveValuesCmd(slaveValuesCmd);
                invoke = true;
            }
            if (clearDisplay)
            {
                pv.setClearDisplay();
                invoke = true;
            }
            // The nullable bool separates "no change" (null) from an explicit true or false.
            if (lastInitialized)
            {
                if (devices != null)
                {
                    pv.setDevices(devices);
                }
                if (initialized != null)
                {
                    pv.setInitialized(initialized);
                }
                if (terminationText != null)
                {
                    pv.setTerminationText(terminationText);
                }
                if (changedMuxData != null)
                {
                    pv.setMuxEvent(changedMuxData, muxId);
                }
            }
            // When lastInitialized is false and only device, init, termination or mux data was
            // given, the form is not invoked at all.
            if (invoke || lastInitialized)
            {
                // The same args array and pv object are passed every time; the form receives the
                // shared instance, not a snapshot.
                form.invokeChanges(args);
            }
        }
    }
}
