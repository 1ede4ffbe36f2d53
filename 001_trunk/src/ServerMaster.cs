/*
 * Keeps the master's list of slave devices and their X/Y positions, stored in two binary files
 * under a given directory and loaded in the constructor. It monitors the slaves through a
 * DeviceController and raises malfunction events for unknown devices, wrong locations, lost
 * heartbeats, and SQL or adapter errors. The controller must be set with setDeviceController
 * before CheckHeartbeats, checkMasterRegistered or removeDevice run, because they call it without
 * a null check. While scanActive is true, newDevice accepts every address and the periodic checks
 * return early. fileLock serializes all file reads and writes.
 */
using System;
using System.IO;

using ElteBex;

namespace QuabeNex
{
    /// <summary>
    /// Device Mux Server
    /// </summary>
    public class ServerMaster : MuxCreatorDevice, MuxCreatorDevice.DeviceRemoveInterface
    {
        private String devFileName = "notInitialized";
        private String posFileName = "notInitialized";
        /// <summary>
        /// Result of the previous CheckHeartbeats pass; it is used only to log when the combined
        /// location state changes.
        /// </summary>
        private bool allLocationsOk = true;
        /// <summary>
        /// Size of the single buffer each load reads into; one Read call fills at most this many
        /// bytes.
        /// </summary>
        private const int MAX_DEVICES_FILE_LEN = 15000;
        /// <summary>
        /// Zero padding written after every slave record and skipped on load; the position file
        /// uses the next constant the same way.
        /// </summary>
        private const int SLAVE_PROP_RESERVED_SIZE = 31;
        private const int SLAVE_POS_RESERVED_SIZE = 32;
        private DeviceController deviceController;
        private object fileLock = new object();
        /// <summary>
        /// Caps how many entries are loaded: maxAwgInstances slave records and maxAwgInstances+1
        /// position records.
        /// </summary>
        private int maxAwgInstances;
        private bool scanActive;

        /// <summary>
        /// path is joined by plain concatenation, so it needs a trailing separator: "C:\data\"
        /// gives "C:\data\devices.bin".
        /// </summary>
        public ServerMaster(DeviceAddress devAddr, String assemblyVersion, String path, int maxAwgInstances, ushort easBusTimeout)
            : base(devAddr, 0, false, assemblyVersion)
        {
            this.maxAwgInstances = maxAwgInstances;
            setEasBusTimeout(easBusTimeout, null);
            UserManagement.checkOrCreateDirectory(path);
            devFileName = path + "devices.bin";
            posFileName = path + "devpos.bin";
            setMaster(true);
            setActive(true);
            // The position file and initSlaves are used only when a valid devices file exists;
            // otherwise the server keeps an empty slave list and the default name. The position
            // load's result is ignored.
            if (loadDevicesFile(devFileName)) // Device names already stored?
            {
                loadDevicesPositionFile(posFileName);
                initSlaves();
            }
            else
            {
                setDeviceName("MMOServer");
            }
            clearStoredMuxIds();
        }

        public void setDeviceController(DeviceController deviceController)
        {
            this.deviceController = deviceController;
        }

        public String getDevFileName()
        {
            return (devFileName);
        }

        public String getPosFileName()
        {
            return (posFileName);
        }

        public System.Collections.Generic.List<SlaveProps> getSlaveList()
        {
            return (slaveList);
        }

        public System.Collections.Generic.List<SlavePositions> getSlavePositionsList()
        {
            return (slavePosList);
        }

        /// <summary>
        /// Besides setting the flag, passes it to setService and flushes stored messages to css
        /// right away.
        /// </summary>
        public void setScanActive(bool scanActive, SocketInterface css)
        {
            this.scanActive = scanActive;
            setService(scanActive); // don't forward messages to clients
            sendStoredMessages(css); 
        }

        public bool getScanActive()
        {
            return (scanActive);
        }

        /// <summary>
        /// Returns true during a scan or when the address matches a configured slave by Equals.
        /// Otherwise it logs the address, raises the uncontrolled-device malfunction on it and
        /// returns false.
        /// </summary>
        public bool newDevice(DeviceAddress newDevAddr)
        {
            if (scanActive)
            {
                return (true);
            }
            foreach (SlaveProps slaveProps in slaveList)
            {
                if (slaveProps.getDeviceAddress().Equals(newDevAddr))
                {
                    return (true);
                }
            }
            Console.Out.WriteLine(System.DateTime.Now + " found non slave device: " + newDevAddr);
            localManagedEventValueChanged(newDevAddr, CommunicationHandler.MuxPdoFrame.VirtualUncontrolledDeviceMalfunction0, true);
            return (false);
        }

        /// <summary>
        /// Raised on the local address derived from this master's own address, as are the SQL and
        /// adapter events below.
        /// </summary>
        public void tooMuchAwg()
        {
            Console.Out.WriteLine(System.DateTime.Now + " Too much AWG/RKS");
            eventValueChanged(DeviceAddress.buildLocalAddress(getDeviceAddress()), CommunicationHandler.eZENSANIAEvents.EventNoAwgLicense, true);
        }

        public override void sqlServerError(bool errorActive)
        {
            // Prints the inverted flag, so "True" here means the connection is up; the next lines
            // repeat this in words.
            Console.Out.WriteLine(System.DateTime.Now + " Connect to SQL server is " + !errorActive);
            if (errorActive)
            {
                Console.Out.WriteLine(System.DateTime.Now + " Connect to SQL server is NOT available");
            }
            else
            {
                Console.Out.WriteLine(System.DateTime.Now + " Connect to SQL server is available");
            }
            eventValueChanged(DeviceAddress.buildLocalAddress(getDeviceAddress()), CommunicationHandler.eZENSANIAEvents.EventSQLConnectionError, errorActive);
        }
        public override void adapterError(bool active)
        {
            Console.Out.WriteLine(System.DateTime.Now + " Connect to Adapter is " + !active);
            eventValueChanged(DeviceAddress.buildLocalAddress(getDeviceAddress()), CommunicationHandler.eZENSANIAEvents.EventAdapterConnectionMalfunction, active);
        }
        public override void sqlTimeoutError(bool active)
        {
            Console.Out.WriteLine(System.DateTime.Now + " SQL timeout is " + active);
            eventValueChanged(DeviceAddress.buildLocalAddress(getDeviceAddress()), CommunicationHandler.eZENSANIAEvents.EventRsDeviceTimeoutMalfunction, active);
        }

        /// <summary>
        /// Only the first slave with a matching address is compared. An unknown address is ignored.
        /// A name mismatch sets the unknown-device malfunction for that slave, and a match clears
        /// it.
        /// </summary>
        public void checkLocationString(DeviceAddress slaveDevAddr, String slaveLocation)
        {
            if (scanActive)
            {
                return;
            }
            foreach (SlaveProps slaveProps in slaveList)
            {
                if (slaveProps.getDeviceAddress().Equals(slaveDevAddr))
                {
                    if (!slaveProps.getDeviceName().Equals(slaveLocation))
                    {
                        Console.Out.WriteLine(System.DateTime.Now + " found wrong slave location: " + slaveLocation + " instead " + slaveProps.getDeviceName() + " " + slaveDevAddr);
                        localManagedEventValueChanged(slaveDevAddr, CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0, true);
                    }
                    else
                    {
                        localManagedEventValueChanged(slaveDevAddr, CommunicationHandler.MuxPdoFrame.VirtualUnknownDeviceMalfunction0, false);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Order is heartbeats, master registration, then stored messages. checkMasterRegistered
        /// has no scan check of its own, so this early return is what skips it during a scan.
        /// </summary>
        public void operateMasterChecks(SocketInterface clientSender)
        {
            if (scanActive)
            {
                return;
            }
            CheckHeartbeats();
            checkMasterRegistered();
            sendStoredMessages(clientSender);
        }

        /// <summary>
        /// Per slave, events are raised only when the heartbeat state differs from the flag stored
        /// on the slave, so a steady failure is reported once.
        /// </summary>
        public void CheckHeartbeats()
        {
            if (scanActive)
            {
                return;
            }

            bool allLocationsOkNew = true;
            foreach (SlaveProps slaveProps in slaveList)
            {
                bool error = !deviceController.isHeartbeatOk(slaveProps.getDeviceAddress());
                if (error != slaveProps.getHeartbeatError())
                {
                    localManagedEventValueChanged(
                        slaveProps.getDeviceAddress(),
                        CommunicationHandler.MuxPdoFrame.VirtualCommunicationMalfunction0, error);
                    // Evaluated before setHeartbeatError below, so the other-slaves test excludes
                    // this slave's old flag. Example: A and B both failing, then B recovers. The
                    // master event is sent as true because A is still flagged. When A later
                    // recovers, no other slave is flagged, so false is sent.
                    eventValueChanged(getDeviceAddress(),
                        CommunicationHandler.eZENSANIAEvents.EventCommunicationMalfunction,
                        error || slaveList.Exists(other => other != slaveProps && other.getHeartbeatError()));
                    slaveProps.setHeartbeatError(error);
                    if (!error) // Rising Edge
                    {
                        // After a recovery, location values are requested again from that slave.
                        deviceController.requestValues(slaveProps.getDeviceAddress(), CommunicationHandler.MuxPdoFrame.Location0);
                    }
                }
                // Location and complete-state checks run only for slaves with a good heartbeat;
                // checkSlaveReceived runs for every slave.
                if (!error)
                {
                    // Because && short-circuits, once one slave reports false,
                    // checkLocationsReceived is not called for the remaining slaves in this pass.
                    allLocationsOkNew = allLocationsOkNew && deviceController.checkLocationsReceived(slaveProps.getDeviceAddress());
                    deviceController.checkCompleteStateOutputsReceived(slaveProps.getDeviceAddress());
                }
                deviceController.checkSlaveReceived(slaveProps.getDeviceAddress());
            }
            // Only the change is logged; nothing else reads allLocationsOk here.
            if (allLocationsOk != allLocationsOkNew)
            {
                Console.Out.WriteLine(DateTime.Now + " allLocationsOk: " + allLocationsOkNew);
                allLocationsOk = allLocationsOkNew;
            }
        }

        public void checkMasterRegistered()
        {
            foreach (SlaveProps slaveProps in slaveList)
            {
                deviceController.checkMasterRegistered(slaveProps.getDeviceAddress());
            }
        }

        public void removeDevice(DeviceAddress devAddr)
        {
            deviceController.removeMacDevice(devAddr);
        }

        public override void executeCanCmd(CanMsg canMsg, SocketInterface css)
        {
            base.executeCanCmd(canMsg, css, this);
        }

        /// <summary>
        /// The format is a 2-byte big-endian slave count, a zero-terminated server name, then per
        /// slave an address of DEVICE_ADDRESS_BIN_SIZE bytes, a zero-terminated name, one
        /// notChecked byte and 31 reserved bytes. Any exception, such as a missing file, returns
        /// false.
        /// </summary>
        private bool loadDevicesFile(String fileName)
        {
            lock (fileLock)
            {
                try
                {
                    using (FileStream fsRead = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        Byte[] fileReadBuffer = new Byte[MAX_DEVICES_FILE_LEN];
                        int readLength = fsRead.Read(fileReadBuffer, 0, fileReadBuffer.Length);
                        // The last byte read must be 0; storeDevicesFile writes zero padding after
                        // each record. On this early return, slaveList is not cleared.
                        if (readLength < 3 || fileReadBuffer[readLength - 1] != 0)
                        {
                            Console.Out.WriteLine(DateTime.Now + " Invalid devices file content, read " + readLength);
                            return (false);
                        }
                        int idx = 0;
                        // High byte first: bytes 0x01, 0x02 give 258 slaves.
                        int numSlaves = fileReadBuffer[idx++] * 256;
                        numSlaves += fileReadBuffer[idx++];
                        // Sets this server's own name field; the loop's devName below is a
                        // separate local.
                        devName = MuxDevice.getStringFromZeroedBytes(fileReadBuffer, ref idx);
                        // read device names:
                        slaveList.Clear();
                        // Records beyond maxAwgInstances are not read, even if the count is
                        // larger.
                        for (int i = 0; i < numSlaves && i < maxAwgInstances; i++)
                        {
                            DeviceAddress devAddr = new DeviceAddress(fileReadBuffer, idx);
                            idx += DeviceAddress.DEVICE_ADDRESS_BIN_SIZE;
                            String devName = MuxDevice.getStringFromZeroedBytes(fileReadBuffer, ref idx);
                            bool notChecked = UserManagement.byteToBool(fileReadBuffer, ref idx);

                            idx += SLAVE_PROP_RESERVED_SIZE;
                            slaveList.Add(new SlaveProps(devAddr, devName, notChecked));
                        }
                        fsRead.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " loadDevicesFile " + ex);
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Writes the format loadDevicesFile reads. FileMode.Create replaces any existing file.
        /// Errors are logged and rethrown, unlike the loads, which return false.
        /// </summary>
        public void storeDevicesFile(String fileName, String serverName, System.Collections.Generic.List<SlaveProps> slaveList)
        {
            lock (fileLock)
            {
                try
                {
                    using (FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.Write))
                    {
                        Byte[] convBuff = new Byte[2];
                        int len = slaveList.Count;
                        // Only the low 16 bits of the count are kept: 300 slaves gives 0x01, 0x2C.
                        convBuff[0] = (Byte)((len & 0xff00) >> 8);
                        convBuff[1] = (Byte)(len & 0xff);
                        fs.Write(convBuff, 0, convBuff.Length);
                        convBuff = MuxDevice.getZeroedBytesFromString(serverName);
                        fs.Write(convBuff, 0, convBuff.Length);
                        Byte[] tempConvBuff = new Byte[DeviceAddress.DEVICE_ADDRESS_BIN_SIZE];
                        // A new array is all zeros, so each record ends in zero bytes, which
                        // satisfies the load's last-byte check.
                        Byte[] reservedBuffer = new Byte[SLAVE_PROP_RESERVED_SIZE];
                        foreach (SlaveProps slaveProps in slaveList)
                        {
                            DeviceAddress.insertByteArray(tempConvBuff, 0, slaveProps.getDeviceAddress());
                            fs.Write(tempConvBuff, 0, tempConvBuff.Length);
                            convBuff = MuxDevice.getZeroedBytesFromString(slaveProps.getDeviceName());
                            fs.Write(convBuff, 0, convBuff.Length);
                            Byte[] notCheckedBuff = new Byte[1];
                            notCheckedBuff[0] = UserManagement.boolToByte(slaveProps.getNotChecked());
                            fs.Write(notCheckedBuff, 0, notCheckedBuff.Length);
                            fs.Write(reservedBuffer, 0, reservedBuffer.Length);
                        }
                        fs.Close();
                        // Only after every record is written do the server name and list take the
                        // passed values. The list reference itself is stored, so later changes by
                        // the caller to that list show up here.
                        this.devName = serverName;
                        this.slaveList = slaveList;
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " storeDevicesFile " + ex);
                    throw (ex);
                }
            }
        }

        /// <summary>
        /// The format is a 2-byte big-endian count, then per entry an address, posX and posY read
        /// by bytesToInt, and 32 reserved bytes. It has no server name, and it uses the same
        /// validity check and false-on-exception rule as loadDevicesFile.
        /// </summary>
        private bool loadDevicesPositionFile(String fileName)
        {
            lock (fileLock)
            {
                try
                {
                    using (FileStream fsRead = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        Byte[] fileReadBuffer = new Byte[MAX_DEVICES_FILE_LEN];
                        int readLength = fsRead.Read(fileReadBuffer, 0, fileReadBuffer.Length);
                        if (readLength < 3 || fileReadBuffer[readLength - 1] != 0)
                        {
                            Console.Out.WriteLine(DateTime.Now + " Invalid devices file content, read " + readLength);
                            return (false);
                        }
                        int idx = 0;
                        int numSlaves = fileReadBuffer[idx++] * 256;
                        numSlaves += fileReadBuffer[idx++];
                        // read device positions:
                        slavePosList.Clear();
                        for (int i = 0; i < numSlaves && i < maxAwgInstances+1; i++)
                        {
                            DeviceAddress devAddr = new DeviceAddress(fileReadBuffer, idx);
                            idx += DeviceAddress.DEVICE_ADDRESS_BIN_SIZE;
                            int posX = UserManagement.bytesToInt(fileReadBuffer, ref idx);
                            int posY = UserManagement.bytesToInt(fileReadBuffer, ref idx);

                            idx += SLAVE_POS_RESERVED_SIZE;
                            slavePosList.Add(new SlavePositions(devAddr, posX, posY));
                        }
                        fsRead.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " loadDevicesPos " + ex);
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Mirrors loadDevicesPositionFile with zero padding per entry. The passed list reference
        /// replaces slavePosList only after the file is closed. Errors are logged and rethrown.
        /// </summary>
        public void storeDevicesPositionFile(String fileName, System.Collections.Generic.List<SlavePositions> slavePosList)
        {
            lock (fileLock)
            {
                try
                {
                    using (FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.Write))
                    {
                        Byte[] convBuff = new Byte[2];
                        int len = slavePosList.Count;
                        convBuff[0] = (Byte)((len & 0xff00) >> 8);
                        convBuff[1] = (Byte)(len & 0xff);
                        fs.Write(convBuff, 0, convBuff.Length);
                        Byte[] addrBuff = new Byte[DeviceAddress.DEVICE_ADDRESS_BIN_SIZE];
                        Byte[] reservedBuffer = new Byte[SLAVE_POS_RESERVED_SIZE];
                        foreach (SlavePositions slavePositions in slavePosList)
                        {
                            DeviceAddress.insertByteArray(addrBuff, 0, slavePositions.getDeviceAddress());
                            fs.Write(addrBuff, 0, addrBuff.Length);
                            Byte[] tempConvBuff = UserManagement.intToBytes(slavePositions.getPosX());
                            fs.Write(tempConvBuff, 0, tempConvBuff.Length);
                            tempConvBuff = UserManagement.intToBytes(slavePositions.getPosY());
                            fs.Write(tempConvBuff, 0, tempConvBuff.Length);
                            fs.Write(reservedBuffer, 0, reservedBuffer.Length);
                        }
                        fs.Close();
                    }
                    this.slavePosList = slavePosList;
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " storeDevicesPos " + ex);
                    throw (ex);
                }
            }
        }
    }
}
