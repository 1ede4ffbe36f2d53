/*
 * Receives every decoded adapter frame and lets the device controller decide whether it belongs to
 * this server. Accepted frames go on to the history builder and the optional curve builder. The
 * newest frame per logical address and mux id is cached, and the frame is forwarded to the client
 * socket interface. The constructor builds these parts and registers them with the server master.
 * When a client connects, sendCachedMessages replays the cached frames and then the stored state
 * of each part. cacheLock guards the cache and is held only while copying or changing it, never
 * while writing to a client.
 */
using System;
using System.Collections.Generic;

using ElteBex;

namespace QuabeNex
{
    /// <summary>
    /// The decoder of all adapter messages: joins the device controller, the history,
    /// the user management and the curve store, relays the adapters' frames to the
    /// clients and keeps the last frame of each device for clients that connect later.
    /// </summary>
    public class MessageCache : CommunicationDecoderInterface
    {
        private SocketInterface css;
        private ServerMaster serverMaster;
        private DeviceController deviceController;
        private HistoryBuilder historyBuilder;
        private UserManagement userManagement;
        private CurveBuilder curveBuilder;
        private bool logCanActive;

        /// <summary>
        /// Key example: logical address "A" and mux id M give "A/M". Each device and frame kind
        /// keeps one entry, and a newer frame replaces the older one. The sorted map replays in key
        /// order.
        /// </summary>
        private SortedDictionary<string, CanMsg> lastMessages = new SortedDictionary<string, CanMsg>();
        private object cacheLock = new object();

        /// <summary>
        /// curveBuilder stays null unless storeCurveData is set. Every member that uses it checks
        /// for null, so the curve settings below do nothing in that case.
        /// </summary>
        public MessageCache(SocketInterface css, SocketInterface gss, SocketInterface adapterSender, MailHandling mailHandling,
                            ServerMaster serverMaster, bool logCanActive, bool showCurve, bool storeCurveData,
                            int storeDays, byte dbTimeout, ushort dbDelTimeout, int maxAwgInstances,
                            string connectionString, string configPath)
        {
            this.css = css;
            this.serverMaster = serverMaster;
            this.logCanActive = logCanActive;

            // The device controller is built first because the history builder takes it as an
            // argument.
            deviceController = new DeviceController(adapterSender, serverMaster, maxAwgInstances);
            serverMaster.setDeviceController(deviceController);
            historyBuilder = new HistoryBuilder(css, mailHandling, configPath, deviceController);
            serverMaster.addMessageListener(historyBuilder);
            userManagement = new UserManagement(UserManagement.Useage.ServerSide,
                                                new List<SocketInterface> { css, gss }, configPath);
            if (storeCurveData)
                curveBuilder = new CurveBuilder(css, connectionString, storeCurveData, storeDays,
                                                dbTimeout, dbDelTimeout, serverMaster, false);
        }

        /// <summary>
        /// A frame with an error code is reported as handled and goes no further. False is returned
        /// only when the device controller rejects the frame. It runs first, so the history, curves
        /// and cache only see frames of this server's devices.
        /// </summary>
        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            if (rc != ComErrCodes.ComOk)
                return true;
            if (logCanActive)
                CommunicationUtil.displayMessage(canMsg);
            if (!deviceController.decodeMessage(devAddr, muxId, canMsg, rc))
                return false; // not a device of this server
            historyBuilder.decodeMessage(devAddr, muxId, canMsg, rc);
            if (curveBuilder != null)
                curveBuilder.decodeMessage(devAddr, muxId, canMsg, rc);
            lock (cacheLock)
            {
                lastMessages[DeviceAddress.buildLogicalAddress(devAddr) + "/" + muxId] = canMsg;
            }
            // Forwarded with instance number 0 and no sender.
            css.CanMsgReceived(canMsg, 0, null);
            return true;
        }

        public void decodeHistoryMsg(CanMsg canMsg)
        {
        }

        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {
            userManagement.decodeCmdMsg(canMsg, ci);
        }

        public void decodeClassMsg(CanMsg canMsg)
        {
        }

        /// <summary>
        /// The cache is copied under the lock so slow client writes do not block decoding. The
        /// first failed write ends the replay, so the server master, history, users and curves then
        /// send nothing to this client.
        /// </summary>
        public void sendCachedMessages(CommunicationInterface ci)
        {
            List<CanMsg> cached;
            lock (cacheLock)
            {
                cached = new List<CanMsg>(lastMessages.Values);
            }
            foreach (CanMsg canMsg in cached)
            {
                if (ci.Write(canMsg) != ComErrCodes.ComOk)
                    return;
            }
            serverMaster.sendStoredMessages(css); // pending changes reach every client
            // The boot mux ids are rebuilt between the two sends, so the new client gets the
            // stored messages as they are after the rebuild.
            serverMaster.buildBootMuxIds();
            serverMaster.sendStoredMessages(ci);
            historyBuilder.sendCachedMessages(ci);
            userManagement.sendCachedMessages(ci);
            if (curveBuilder != null)
                curveBuilder.sendCachedMessages(ci);
        }

        public void operateMasterChecks()
        {
            serverMaster.operateMasterChecks(css);
        }

        /// <summary>
        /// Clears the frame cache, the device controller's data and the curve data. The history
        /// builder keeps its entries.
        /// </summary>
        public void deleteStoredData()
        {
            lock (cacheLock)
            {
                lastMessages.Clear();
            }
            deviceController.deleteStoredData();
            if (curveBuilder != null)
                curveBuilder.deleteStoredData();
        }

        public void setAllDevicesControlled()
        {
            deviceController.setAllDevicesControlled();
        }

        public List<SlaveProps> getDeviceList()
        {
            return deviceController.getDeviceList();
        }

        public List<uint> getMacList()
        {
            return deviceController.getMacList();
        }

        public string getLocationString(DeviceAddress devAddr)
        {
            return deviceController.getLocationString(devAddr);
        }

        public HistoryBuilder getHistoryBuilder()
        {
            return historyBuilder;
        }

        public UserManagement getUserManagement()
        {
            return userManagement;
        }

        public void storeHistory(string fileName)
        {
            historyBuilder.storeHistory(fileName);
        }

        /// <summary>
        /// Both parts get the same flag, so device control and history agree on whether AWG
        /// registration is suppressed.
        /// </summary>
        public void setSuppressAWGRegister(bool suppressAWGRegister)
        {
            deviceController.setSuppressAWGRegister(suppressAWGRegister);
            historyBuilder.setSuppressAWGRegister(suppressAWGRegister);
        }

        public void setTimeMaster(bool timeMaster)
        {
            serverMaster.setTimeMaster(timeMaster);
        }

        /// <summary>
        /// decodeMessage reads this flag for every frame, so the change applies from the next frame
        /// on.
        /// </summary>
        public void setLogCanActive(bool logCanActive)
        {
            this.logCanActive = logCanActive;
        }

        public void setStoreDays(int storeDays)
        {
            if (curveBuilder != null)
                curveBuilder.setStoreDays(storeDays);
        }

        public void setDBTimeout(byte dbTimeout)
        {
            if (curveBuilder != null)
                curveBuilder.setDBTimeout(dbTimeout);
        }

        public void setDBDelTimeout(ushort dbDelTimeout)
        {
            if (curveBuilder != null)
                curveBuilder.setDBDelTimeout(dbDelTimeout);
        }

        public void setConnectionString(string connectionString)
        {
            if (curveBuilder != null)
                curveBuilder.changeConnectionString(connectionString);
        }

        public void resetMaxValues()
        {
            if (curveBuilder != null)
                curveBuilder.resetMaxValues();
        }

        public void resetMaxValues(CanClassMsg.DevAddrCmdType cmdType, DeviceAddress devAddr)
        {
            if (curveBuilder != null)
                curveBuilder.resetMaxValues(cmdType, devAddr);
        }
    }
}
