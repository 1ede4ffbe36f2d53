/*
 * Keeps one MacDevice per adapter and MAC, stored in adapterMacIds under macLock and created the
 * first time a frame or query names that pair. Each new entry is announced to serverMaster, whose
 * answer decides whether frames for it are processed. Successfully received mux frames are handed
 * to the matching MacDevice, which calls back into requestValues and sendDPMessage to send frames
 * through adapterSender. The location, state-output and heartbeat timeouts are held under
 * timeoutLock and raised to a very large value while a scan is active. The query methods build
 * location strings and device lists from the stored entries for the server side.
 */
using System;
using System.Collections.Generic;
using ElteBex;
using System.Threading;

namespace QuabeNex
{
    /// <summary>
    /// Of the decoder interface methods, only decodeMessage does any work; the history, curve,
    /// command and class decoders are empty.
    /// </summary>
    public class DeviceController : CommunicationDecoderInterface, LocationInterface
    {



        /// <summary>
        /// Pause in milliseconds after every frame sent by requestValues and sendDPMessage, because
        /// Thread.Sleep takes milliseconds.
        /// </summary>
        private static int SLEEP_TIME_BETWEEN_MUX_PDO = 20;
        
        /// <summary>
        /// Compared with TotalSeconds in MacDevice, so both values are in seconds; setScanActive
        /// switches them between 20 and 3000000.
        /// </summary>
        private int locationTimeout = 20;
        private int stateOutputTimeout = 20;
        /// <summary>
        /// Guards scanActive and the two timeouts; MacDevice reads them while macLock is held, so
        /// the shown lock order is macLock first, then timeoutLock.
        /// </summary>
        private object timeoutLock = new object();

        private bool scanActive = false;

        /// <summary>
        /// Key is the adapter-plus-MAC string from buildAdapterMacString; getDeviceList and
        /// getMacList enumerate it in key order.
        /// </summary>
        private SortedDictionary<String, MacDevice> adapterMacIds = new SortedDictionary<string, MacDevice>();

        private SocketInterface adapterSender;
        private ServerMaster serverMaster;
        /// <summary>
        /// Limit on MacDevice entries: getMacDevice reports to serverMaster when it is exceeded,
        /// and getDeviceList returns at most this many located devices.
        /// </summary>
        private int maxAwgInstances;

        private Object macLock = new Object();

        private DateTime locationCheckTime;

        /// <summary>
        /// While true, neither checkMasterRegistered nor MacDevice.virtualMasterRequest sends a
        /// master registration; it is read and written without a lock.
        /// </summary>
        private bool suppressAWGRegister = false;

        public DeviceController(SocketInterface adapterSender, ServerMaster serverMaster, int maxAwgInstances)
        {
            this.adapterSender = adapterSender;
            this.serverMaster = serverMaster;
            this.maxAwgInstances = maxAwgInstances;
            locationCheckTime = DateTime.Now + TimeSpan.FromSeconds(20);
        }



        /// <summary>
        /// A frame with any error code returns true without touching the map; otherwise the
        /// MacDevice is created if needed and its result is returned, which is false while that
        /// MacDevice is not controlled.
        /// </summary>
        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            lock (macLock)
            {
                bool retVal = true;
                if (rc != ComErrCodes.ComOk)
                {
                    // no need to process
                    return retVal;
                }
                // getMacDevice can add to the dictionary, so it must run inside macLock.
                MacDevice macDevice = getMacDevice(devAddr);
                retVal = macDevice.decodeMessage(devAddr, muxId, canMsg, rc);
                return retVal;
            }
        }

        public void decodeHistoryMsg(CanMsg canMsg)
        {
        }

        public void decodeCurveMsg(CanMsg canMsg)
        {
        }

        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {
        }

        public void decodeClassMsg(CanMsg canMsg)
        {
        }

        

        /// <summary>
        /// An unknown key is a no-op; a frame or query for the same adapter and MAC later creates a
        /// fresh MacDevice and announces it to serverMaster again.
        /// </summary>
        public void removeMacDevice(DeviceAddress devAddr)
        {
            MacDevice macDevice;
            string macKey = DeviceAddress.buildAdapterMacString(devAddr);
            lock (macLock)
            {
                if (adapterMacIds.TryGetValue(macKey, out macDevice))
                {
                    adapterMacIds.Remove(macKey);
                }
            }
        }

        /// <summary>
        /// Callers must hold macLock. On a new key the entry is added before serverMaster.newDevice
        /// is asked, and its answer sets the controlled flag. The entry is kept even past the
        /// limit: with maxAwgInstances 4, the fifth new key calls tooMuchAwg, and so does each
        /// further new key.
        /// </summary>
        private MacDevice getMacDevice(DeviceAddress devAddr)
        {
            MacDevice macDevice;
            string macKey = DeviceAddress.buildAdapterMacString(devAddr);
            if (!adapterMacIds.TryGetValue(macKey, out macDevice))
            {
                macDevice = new MacDevice(devAddr.adapterId, devAddr.macId, this);
                adapterMacIds.Add(macKey, macDevice);

                DeviceAddress virtAddr = DeviceAddress.buildVirtualAddress(devAddr);
                bool newDevice = serverMaster.newDevice(virtAddr);
                macDevice.setControlled(newDevice);
                if (adapterMacIds.Count > maxAwgInstances)
                {
                    serverMaster.tooMuchAwg();
                }
            }
            return macDevice;
        }

        // reload all stored data
        public void deleteStoredData()
        {
            // Drops every MacDevice with all of its MuxDevice state; entries are rebuilt from the
            // next frames, and each one is announced to serverMaster again.
            Console.Out.WriteLine(DateTime.Now + " Clear devices");
            lock (macLock)
            {
                adapterMacIds.Clear();
            }
        }

        public void setAllDevicesControlled()
        {
            Console.Out.WriteLine(DateTime.Now + " Control all devices");
            lock (macLock)
            {
                // Affects only the current entries; a MacDevice created later takes its flag from
                // serverMaster.newDevice.
                foreach (KeyValuePair<string, MacDevice> entry in adapterMacIds)
                {
                    entry.Value.setControlled(true);
                }
            }
        }

        public ServerMaster getServerMaster()
        {
            return serverMaster;
        }

        // check if all slaves received location, otherwise request location
        // return true, if all received
        public bool checkLocationsReceived(DeviceAddress devAddr)
        {
            lock (macLock)
            {
                // This can create the entry; a fresh MacDevice has no MuxDevices, so the check
                // returns true.
                MacDevice macDevice = getMacDevice(devAddr);
                bool result = macDevice.checkAllLocationsReceived();
                return result;
            }
        }

        public void checkCompleteStateOutputsReceived(DeviceAddress devAddr)
        {
            lock (macLock)
            {
                MacDevice macDevice = getMacDevice(devAddr);
                macDevice.checkCompleteStateOutputsReceived();
            }
        }

        /// <summary>
        /// Looks up without creating. Fewer than two MuxDevices under a known MAC triggers a
        /// RequestAllData frame; an unknown MAC does nothing.
        /// </summary>
        public void checkSlaveReceived(DeviceAddress devAddr)
        {
            MacDevice macDevice;
            string macKey = DeviceAddress.buildAdapterMacString(devAddr);
            if (adapterMacIds.TryGetValue(macKey, out macDevice))
            {
                if (macDevice.getDevicesCount() < 2)
                {
                    // miss slave found an answered from all devices
                    requestValues(devAddr, CommunicationHandler.MuxPdoFrame.RequestAllData);
                }
            }
        }

        public void setScanActive(bool scanActive)
        {
            lock (timeoutLock)
            {
                this.scanActive = scanActive;
                // 3000000 seconds is about 34.7 days, so during a scan no location or state-output
                // re-requests fire and heartbeats do not time out.
                if (scanActive)
                {
                    locationTimeout = 3000000;
                    stateOutputTimeout = 3000000;
                }
                else
                {
                    // back to normal timeout
                    locationTimeout = 20;
                    stateOutputTimeout = 20;
                }
            }
        }

        public int getLocationTimeout()
        {
            lock (timeoutLock)
            {
                return locationTimeout;
            }
        }

        /// <summary>
        /// This value is also read as seconds in MacDevice.isHeartbeatOk. Outside a scan it comes
        /// from serverMaster each time it is called.
        /// </summary>
        public int getHeartBeatTimeout()
        {
            lock (timeoutLock)
            {
                if (scanActive)
                {
                    return 3000000;
                }
                else
                {
                    return serverMaster.getEasBusTimeout();
                }
            }
        }

        public int getStateOutputTimeout()
        {
            lock (timeoutLock)
            {
                return stateOutputTimeout;
            }
        }

        public bool isHeartbeatOk(DeviceAddress slaveAddr)
        {
            lock (macLock)
            {
                // This may create the entry. A new MacDevice starts its heartbeat clock at the
                // first check, so the first call for an address returns true.
                MacDevice macDevice = getMacDevice(slaveAddr);
                return macDevice.isHeartbeatOk();
            }
        }

        /// <summary>
        /// Each call re-sends the master registration until the virtual device has answered with
        /// StateOutput2 after the last registration.
        /// </summary>
        public void checkMasterRegistered(DeviceAddress slaveAddr)
        {
            if (suppressAWGRegister == true)
            {
                return;
            }
            lock (macLock)
            {
                MacDevice macDevice = getMacDevice(slaveAddr);
                macDevice.checkMasterRegistered(slaveAddr);
            }
        }

        /// <summary>
        /// request values from device
        /// </summary>
        /// <param name="reqAddr">destination address</param>
        /// <param name="reqId">mux id</param>
        public void requestValues(DeviceAddress reqAddr, CommunicationHandler.MuxPdoFrame reqId)
        {
            // The message is built with the target's MAC, device and sensor ids and a length of 2,
            // then passed to adapterSender.CanMsgReceived. The lock is reentrant, so MacDevice
            // paths that already hold macLock can call this; they still hold it during the sleep
            // that follows.
            CanMsg msg;
            lock (macLock)
            {
                msg = new CanMsg(reqAddr.adapterId);
                CommunicationHandler.buildMsgHeader(msg, reqAddr.macId, reqAddr.devId,
                    reqAddr.sensorId, reqId);
                msg.LEN = 2;

                Console.Out.WriteLine(DateTime.Now + " Req mac " + reqAddr + " " + reqId);
                adapterSender.CanMsgReceived(msg, 0, null);
            }

            // wait to give AWGs time
            Thread.Sleep(SLEEP_TIME_BETWEEN_MUX_PDO);

        }

        public void sendDPMessage(DeviceAddress addr, CommunicationHandler.DPFrame dpFrame)
        {
            CanMsg msg;
            lock (macLock)
            {
                msg = new CanMsg(addr.adapterId);
                // The source MAC comes from serverMaster, the destination from addr.macId; devId
                // and sensorId of addr are not used.
                CommunicationHandler.buildDPMsgHeader(msg, serverMaster.getDpSrcMacId(), addr.macId,
                    dpFrame);
                adapterSender.CanMsgReceived(msg, 0, null);
            }
            // wait to give AWGs time
            Thread.Sleep(SLEEP_TIME_BETWEEN_MUX_PDO);
        }

        /// <summary>
        /// set as master to AWG
        /// </summary>
        /// <param name="addr"></param>
        public void registerServerAsMaster(DeviceAddress addr)
        {
            // Sends PacketCmdMasterInitSlave. MacDevice sets its own registration flags before it
            // calls this.
            sendDPMessage(addr, CommunicationHandler.DPFrame.PacketCmdMasterInitSlave);
        }

        /// <summary>
        /// acknowledge state output from slave
        /// </summary>
        /// <param name="addr"></param>
        public void acknowledgeStateOutput(DeviceAddress addr)
        {
            // Sends PacketClassAck. MacDevice calls this for every StateOutput2 received from a
            // virtual device.
            sendDPMessage(addr, CommunicationHandler.DPFrame.PacketClassAck);
        }

        public uint getSrcMacId()
        {
            return serverMaster.getDpSrcMacId();
        }

        /// <summary>
        /// Writes each adapter index from 0 to MAX_NR_ADAPTER - 1 into devAddr.adapterId and
        /// returns the location string of the first adapter that has the MAC and the exact
        /// MuxDevice. That string may itself be null. The map is read without macLock.
        /// </summary>
        public string getLocationString(DeviceAddress devAddr)
        {
            MacDevice macDevice = null;
            for (byte i = 0; i < MuxServerConst.MAX_NR_ADAPTER; i++)
            {
                devAddr.adapterId = i;
                String adapterMacString = DeviceAddress.buildAdapterMacString(devAddr);
                if (adapterMacIds.TryGetValue(adapterMacString, out macDevice))
                {
                    if (macDevice == null)
                    {
                        Console.Out.WriteLine(DateTime.Now + " macDevice == null");
                    }
                    MuxDevice device = macDevice.getMuxDevice(devAddr);
                    if (device != null)
                    {
                        return device.getLocationString();
                    }
                }
            }
            return null;
        }

        // build list of ip slaves
        public List<SlaveProps> getDeviceList()
        {
            // Each MacDevice is looked up by its local address, and getLocationDevice falls back
            // to the virtual one. Only devices with a location string are counted. With
            // maxAwgInstances 2 and three located devices, the third raises count to 3 and the
            // loop stops with two entries.
            List<SlaveProps> result = new List<SlaveProps>();
            int count = 0;
            lock (macLock)
            {
                foreach (KeyValuePair<string, MacDevice> entry in adapterMacIds)
                {
                    DeviceAddress addr = DeviceAddress.buildLocalAddress(entry.Value.getAdapterId(), entry.Value.getMacId());
                    MuxDevice device = entry.Value.getLocationDevice(addr);
                    String locationString = null;
                    if (device != null)
                    {
                        locationString = device.getLocationString();
                        if (locationString != null)
                        {
                            count++;
                            if (count > maxAwgInstances)
                            {
                                break;
                            }

                            DeviceAddress virtAddr = DeviceAddress.buildVirtualAddress(entry.Value.getAdapterId(), entry.Value.getMacId());
                            // The entry carries the virtual address for the adapter and MAC, not
                            // the address of the device where the location was found.
                            SlaveProps slaveProps = new SlaveProps(virtAddr, locationString, false);
                        
                            slaveProps.setHardwareType(device.getHardwareType());

                            result.Add(slaveProps);
                        }
                        else
                        {
                            Console.Out.WriteLine(DateTime.Now + " Device without location " + device.getDeviceAddress().buildLogicalAddress()
                                + " " + device.wasReceived(CommunicationHandler.MuxPdoFrame.Location0)
                                + " " + device.wasReceived(CommunicationHandler.MuxPdoFrame.Location1)
                                + " " + device.wasReceived(CommunicationHandler.MuxPdoFrame.Location2));
                        }
                    }
                    else
                    {
                        Console.Out.WriteLine(DateTime.Now + " found Null Device " + addr);
                    }
                }
            }
            return result;
        }

        public List<UInt32> getMacList() {
            
            // Collects the MACs whose device exists but has no location string yet; MACs with no
            // device at all are only logged.
            List<UInt32> result = new List<uint>();
            lock (macLock)
            {
                foreach (KeyValuePair<string, MacDevice> entry in adapterMacIds)
                {
                    DeviceAddress addr = DeviceAddress.buildLocalAddress(entry.Value.getAdapterId(), entry.Value.getMacId());
                    MuxDevice device = entry.Value.getLocationDevice(addr);
                    String locationString = null;
                    if (device != null)
                    {
                        locationString = device.getLocationString();
                        if (locationString == null)
                        {
                            result.Add(entry.Value.getMacId());
                        }
                    }
                    else
                    {
                        Console.Out.WriteLine(DateTime.Now + " found mac Null Device " + addr);
                    }
                }
            }
            return result;
        }

        /** @see com.ZENSANIA.canCommunication.LocationInterface#getLocation(com.ZENSANIA.canCommunication.DeviceAddress) */
        public string getLocation(DeviceAddress devAddr)
        {
            // The server's own logical address resolves to its device name without touching the
            // map.
            if (devAddr.isLogicalServerAddress())
            {
                return serverMaster.getDeviceName();
            }
            MacDevice macDevice = null;
            String macKey = DeviceAddress.buildAdapterMacString(devAddr);
            if (adapterMacIds.TryGetValue(macKey, out macDevice))
            {
                MuxDevice muxDevice = macDevice.getMuxDevice(devAddr);
                if (muxDevice == null)
                {
                    // The MAC is known but this device id has not been seen: the result is the
                    // text "unerreichbar" followed by the log address.
                    return "unerreichbar " + devAddr.ToLogAddrString();
                }
                String locationString = muxDevice.getLocationString();
                if (locationString == null)
                {
                    return DeviceAddress.buildLogicalAddress(devAddr);
                }
                else
                {
                    return locationString;
                }

            }
            else // we haven't heard yet about this device
            {
                return DeviceAddress.buildLogicalAddress(devAddr);
            }
        }
        /**
	 * get the name of the adapter the device is connected to
	 *
	 * @param devAddr
	 * @return
	 */
        public string getLocationName(DeviceAddress devAddr)
        {
            // Any exception during the lookup is logged and returns null, the same as an unknown
            // MAC.
            try
            {
                MacDevice macDevice = null;
                String macKey = DeviceAddress.buildAdapterMacString(devAddr);
                if (adapterMacIds.TryGetValue(macKey, out macDevice))
                {
                    if (macDevice == null)
                    {
                        Console.Out.WriteLine(DateTime.Now + " macDevice == null");
                    }
                    MuxDevice device = macDevice.getMuxDevice(devAddr);
                    if (device == null)
                    {
                        Console.Out.WriteLine(DateTime.Now + " device == null");
                    }
                    return device.getLocationString();
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " getLocationName " + ex);
                return null;
            }
        }

    
        public void setSuppressAWGRegister(bool suppressAWGRegister)
        {
            this.suppressAWGRegister = suppressAWGRegister;
        }

        public bool getSuppressAWGRegister() 
        {
            return suppressAWGRegister;
        }


    }
}
