/*
 * Tracks every MuxDevice seen under one adapter and MAC, keyed by logical address and created from
 * the first frame that names it. decodeMessage records each frame on its device, links non-virtual
 * devices to the virtual device whichever arrives first, and answers certain frames by sending
 * requests, acknowledgements or master registrations through DeviceController. The flags
 * registeredMaster and slaveAnswered carry the master handshake from a registration to the virtual
 * device's StateOutput2. DeviceController repeatedly calls the location, state-output, heartbeat
 * and master-registration checks, which compare stored timestamps against DeviceController's
 * timeouts and re-request what is missing.
 */
using System;
using System.Collections.Generic;
using ElteBex;

namespace QuabeNex
{
    public class MacDevice : CommunicationDecoderInterface
    {
        private byte adapterId;
        private UInt32 macId;
        private DeviceController deviceController;

        /// <summary>
        /// devLock is taken by decodeMessage, getDevicesCount, isHeartbeatOk and
        /// checkMasterRegistered; the lookup and check methods read the dictionary without it.
        /// </summary>
        private Dictionary<String, MuxDevice> devices = new Dictionary<string, MuxDevice>();
        private Object devLock = new Object();
        /// <summary>
        /// MinValue means no heartbeat has arrived and no check has run yet; isHeartbeatOk replaces
        /// it with the time of the first check.
        /// </summary>
        private DateTime lastHeartbeatTime = DateTime.MinValue;

        /// <summary>
        /// registeredMaster is set when this server sends a master registration. slaveAnswered is
        /// reset at each registration and set by a later StateOutput2 from the virtual device.
        /// </summary>
        private bool registeredMaster;
        private bool slaveAnswered;

        private DateTime[] lastStateOutput = new DateTime[]{DateTime.MinValue, 
        DateTime.MinValue, DateTime.MinValue};

        /// <summary>
        /// When false, decodeMessage drops frames and returns false, and checkAllLocationsReceived
        /// reports complete.
        /// </summary>
        private bool controlled = true;

        public MacDevice(byte adapterId, UInt32 macId, DeviceController deviceController)
        {
            this.adapterId = adapterId;
            this.macId = macId;
            this.deviceController = deviceController;
        }

        public byte getAdapterId()
        {
            return adapterId;
        }

        public UInt32 getMacId()
        {
            return macId;
        }

        public void setControlled(bool controlled)
        {
            this.controlled = controlled;
        }

        public bool getControlled()
        {
            return controlled;
        }

        /**
	 * get the mac device. ignore the device id
	 * @param devAddr
	 * @return
	 */
        public MuxDevice getMuxDevice(DeviceAddress devAddr)
        {
            MuxDevice muxDevice = null;
            // Returns null rather than throwing when no device has this logical address.
            String logicalAddress = DeviceAddress.buildLogicalAddress(devAddr);
            if (!devices.TryGetValue(logicalAddress, out muxDevice))
            {
                muxDevice = null;
            }
            return muxDevice;
        }

        /**
         * get the mac device. search for virtual address if it is an integrated AWG
         * @param devAddr
         * @return
         */
        public MuxDevice getLocationDevice(DeviceAddress devAddr) 
        {
            // On a miss the device id is swapped between local and virtual on da, which is built
            // from devAddr, and a second lookup is made; any other device id gets no second try.
            MuxDevice muxDevice = getMuxDevice(devAddr);
            if (muxDevice == null) 
            {
                DeviceAddress da = new DeviceAddress(devAddr);
                // try the other device
                if (da.devId == CommunicationHandler.MuxDevId.LocalDevId) 
                {
                    da.devId = CommunicationHandler.MuxDevId.VirtualDevId;
                    muxDevice = getMuxDevice(da);
                } else if (da.devId == CommunicationHandler.MuxDevId.VirtualDevId) {
                    da.devId = CommunicationHandler.MuxDevId.LocalDevId;
                    muxDevice = getMuxDevice(da);
                }
            }
            return muxDevice;
        }

        public int getDevicesCount() 
        {
            lock (devLock)
            {
                return devices.Count;
            }
        }

        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            lock (devLock)
            {
                // Returns false to signal that the frame was ignored.
                if (!controlled)
                {
                    return controlled;
                }
                MuxDevice device = getMuxDevice(devAddr);
                if (device == null)
                {
                    device = new MuxDevice(devAddr);
                    // Registered under the same logical-address key that getMuxDevice uses, so
                    // later frames find it.
                    devices.Add(DeviceAddress.buildLogicalAddress(devAddr), device);
                    Console.Out.WriteLine(DateTime.Now + " new Device " + devAddr.ToString());
                    // set virtDev in all other devices
                    if (devAddr.devId == CommunicationHandler.MuxDevId.VirtualDevId)
                    {
                        foreach (KeyValuePair<String, MuxDevice> entry in devices)
                        {
                            if (entry.Value.getDeviceAddress().devId != CommunicationHandler.MuxDevId.VirtualDevId)
                            {
                                entry.Value.setVirtDev(device);
                            }
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<String, MuxDevice> entry in devices)
                        {
                            if (entry.Value.getDeviceAddress().devId == CommunicationHandler.MuxDevId.VirtualDevId)
                            {
                                device.setVirtDev(entry.Value);
                            }
                        }
                    }

                }

                // Recorded before the frame type is examined, so frames the switch ignores still
                // count for wasReceived.
                device.receivedMuxId(muxId);
                switch (muxId)
                {
                    case CommunicationHandler.MuxPdoFrame.Location0:
                    case CommunicationHandler.MuxPdoFrame.Location1:
                    case CommunicationHandler.MuxPdoFrame.Location2:
                        device.setLocation(canMsg, muxId, devAddr);
                        device.setLocationTime(DateTime.Now);
                         // Only the third location frame from the virtual device passes a location
                         // string, if one is available, to the server master.
                         if (devAddr.devId == CommunicationHandler.MuxDevId.VirtualDevId
                            && muxId == CommunicationHandler.MuxPdoFrame.Location2) {
	                                String locationString = device.getLocationString();
	                                if (locationString != null) {
		                                deviceController.getServerMaster().checkLocationString(devAddr, locationString);
	                                }
                                }
                        break;
                    case CommunicationHandler.MuxPdoFrame.StateOutput0:
                    case CommunicationHandler.MuxPdoFrame.StateOutput1:
                    case CommunicationHandler.MuxPdoFrame.StateOutput2:
                        // The acknowledgement is sent for every StateOutput2 from the virtual
                        // device, but it completes the handshake only if a registration was sent
                        // earlier.
                        device.setStateOutputTime(DateTime.Now, muxId);
                        if (muxId == CommunicationHandler.MuxPdoFrame.StateOutput2
                            && devAddr.devId == CommunicationHandler.MuxDevId.VirtualDevId)
 {
	                                if (registeredMaster) {
		                                slaveAnswered = true;
	                                }
	                                deviceController.acknowledgeStateOutput(devAddr);
	
                                }
                        break;
                    case CommunicationHandler.MuxPdoFrame.VirtualHeartBeat:
                        // A heartbeat from any device id refreshes the single MAC-wide heartbeat
                        // time.
                        lastHeartbeatTime = DateTime.Now;
                        break;
                    default:
                        // Frames not handled above are interpreted only for virtual and RSS device
                        // ids; all others are ignored.
                        switch (devAddr.devId)
                        {
                            case CommunicationHandler.MuxDevId.VirtualDevId:
                                switch (muxId)
                                {
                                    case CommunicationHandler.MuxPdoFrame.VirtualBootUp:
                                        // A virtual device that boots up is immediately asked for
                                        // its process data.
                                        deviceController.requestValues(devAddr, CommunicationHandler.MuxPdoFrame.RequestProcessData);
                                        break;
                                    case CommunicationHandler.MuxPdoFrame.VirtualMasterRequest:
                                        virtualMasterRequest(devAddr, canMsg);
                                        break;
                                    case CommunicationHandler.MuxPdoFrame.VirtualVersion:
                                        device.setVersion(canMsg);
                                        break;
                                    case CommunicationHandler.MuxPdoFrame.VirtualSlave0:
                                    case CommunicationHandler.MuxPdoFrame.VirtualSlave1:
                                    case CommunicationHandler.MuxPdoFrame.VirtualSlave2:
                                        device.setHasSlaves();
                                        device.setLastMasterMalfunctionReceived(muxId);
                                        break;
                                    default:
                                        // Every other virtual-device frame, including the
                                        // VirtualSlave frames above, counts as a received
                                        // master-malfunction frame.
                                        device.setLastMasterMalfunctionReceived(muxId);
                                        break;
                                }
                                break;
                            case CommunicationHandler.MuxDevId.RssDevId:
                                switch (muxId)
                                {
                                    case CommunicationHandler.MuxPdoFrame.RssProcessData:
                                        device.setLastRssReceived();
                                        break;
                                }
                                break;
                        }
                        break;
                }

                return true;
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

        private void virtualMasterRequest(DeviceAddress devAddr, CanMsg canMsg)
        {
            // While suppression is on, a master request gets no answer at all.
            if (deviceController.getSuppressAWGRegister() == true)
            {
                return;
            }
            // Payload bytes 2 to 7 are compared with the server's source MAC. If, for example,
            // byte 4 matches, the loop returns at i = 2 and nothing is sent, because the server is
            // already listed.
            for (int i = 0; i < 6; i++)
            {
                if (CommunicationUtil.getCanByte(canMsg, i + 2) == deviceController.getSrcMacId())
                {
                    return;
                }
            }
            // Registration is sent before process data is requested, each followed by the 20 ms
            // pause.
            registerServerAsMaster(devAddr);
            deviceController.requestValues(devAddr, CommunicationHandler.MuxPdoFrame.RequestProcessData);
        }

        private void registerServerAsMaster(DeviceAddress devAddr)
        {
            // The flags are set before the frame goes out; with slaveAnswered false,
            // checkMasterRegistered keeps re-sending until StateOutput2 arrives.
            registeredMaster = true;
            slaveAnswered = false;
            deviceController.registerServerAsMaster(devAddr);
        }

        // if all devices were received return true
        // if anyone is missing request location and return false
        public bool checkAllLocationsReceived()
        {
            bool result = true;
            if (controlled == true)
            {
                foreach (KeyValuePair<String, MuxDevice> entry in devices)
                {
                    MuxDevice device = entry.Value;
                    // A device is incomplete when its location is missing, when a virtual device
                    // lacks target flags, when a device with slaves lacks the malfunction frame,
                    // or when an RSS device has no RSS data and its virtual device is version 2.1
                    // or higher.
                    if (device.wasLocationReceived() == false
                        || (device.getDeviceAddress().devId == CommunicationHandler.MuxDevId.VirtualDevId
                        && device.wasTargetFlagsReceived() == false)
                        || (device.getHasSlaves() && device.getLastMasterMalfunctionReceived() == false)
                        || (device.getDeviceAddress().devId == CommunicationHandler.MuxDevId.RssDevId
                        && device.getVirtDev() != null && device.getVirtDev().isVersionGreaterEqual(2, 1)
                        && device.getLastRssReceived() == false))
                    {
                        result = false;
                        DateTime locTime = device.getLocationTime();
                        // The first check only starts the clock, so a device that has never
                        // received a location frame is re-requested one full timeout later, not at
                        // once.
                        if (locTime.Equals(DateTime.MinValue))
                        {
                            locTime = DateTime.Now;
                            device.setLocationTime(locTime);
                        }
                        // Location frames also reset this time in decodeMessage. With a timeout of
                        // 20 s and a stamp at 0, a check at 21 s requests Location0 and restamps,
                        // so the next request comes after 41 s.
                        if ((DateTime.Now - locTime).TotalSeconds > deviceController.getLocationTimeout())
                        {
                            deviceController.requestValues(device.getDeviceAddress(), CommunicationHandler.MuxPdoFrame.Location0);
                            device.setLocationTime(DateTime.Now);
                        }
                    }
                }
            }
            return result;
        }

        public void checkCompleteStateOutputsReceived()
        {
            foreach (KeyValuePair<String, MuxDevice> entry in devices)
            {
                MuxDevice device = entry.Value;
                DateTime currTime = DateTime.Now;
                // Devices already marked complete are skipped; only an incomplete mark lets a
                // device be checked again.
                if (device.getStateOutputTimeChecked() == false)
                {
                    DateTime[] stateTimes = device.getStateOutputTime();
                    DateTime maxTime = DateTime.MinValue;
                    for (int i = 0; i < stateTimes.Length; i++)
                    {
                        if (stateTimes[i] == DateTime.MinValue)
                        {
                            // An unset slot counts as now, which makes the newest time equal now,
                            // so nothing is requested on this call.
                            stateTimes[i] = currTime;
                        }
                        if (stateTimes[i] > maxTime)
                        {
                            maxTime = stateTimes[i];
                        }
                    }
                    TimeSpan diff = currTime - maxTime;
                    // The check acts only once no state output has arrived for longer than the
                    // timeout, then looks for a slot lagging the newest by more than the timeout.
                    // With a timeout of 20, times 0, 5 and 40 checked at 70 give StateOutput1;
                    // times 30, 35 and 40 mark the device complete.
                    if (diff.TotalSeconds > deviceController.getStateOutputTimeout())
                    {
                        bool complete = true;
                        for (int i = 0; i < stateTimes.Length; i++)
                        {
                            diff = maxTime - stateTimes[i];
                            if (diff.TotalSeconds > deviceController.getStateOutputTimeout())
                            {
                                Console.Out.WriteLine(DateTime.Now + " request state outputs for device " + DeviceAddress.buildLogicalAddress(device.getDeviceAddress()));
                                deviceController.requestValues(device.getDeviceAddress(), CommunicationHandler.MuxPdoFrame.StateOutput1);
                                complete = false;
                                break;
                            }
                        }
                        device.setStateOutputTimeChecked(complete);
                    }
                }
            }
        }

        /// <summary>
        /// With a timeout of 30 and a heartbeat at 0 s, the result is true at 30 s and false at 31
        /// s; during a scan the timeout is 3000000.
        /// </summary>
        public bool isHeartbeatOk() {
            lock(devLock) {
                DateTime currTime = DateTime.Now;
                if(lastHeartbeatTime == DateTime.MinValue) 
                {
                    lastHeartbeatTime = currTime;
                }
                if((currTime - lastHeartbeatTime).TotalSeconds > deviceController.getHeartBeatTimeout()) {
                    return false;
                }
                return true;
            }
        }

        public void checkMasterRegistered(DeviceAddress slaveAddr) {
            lock(devLock) {
		        // slaveAnswered starts false, so this also registers a MAC that has never been
		        // registered; the send and its 20 ms pause happen while devLock is held.
		        if(slaveAnswered == false) {
			        registerServerAsMaster(slaveAddr);
		        }
            }
        }
    }

}
