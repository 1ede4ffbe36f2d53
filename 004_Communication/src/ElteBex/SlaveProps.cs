/*
 * Serializable record for one device. Its address, name and notChecked flag are fixed at
 * construction. Its hardware type and heartbeat error flag start as UNKNOWN and false and change
 * only through their setters, so a reader sees the defaults until a setter is called.
 */
using ElteBex;
using System;

namespace ElteBex
{
    [Serializable]
    public class SlaveProps
    {
        private DeviceAddress devAddr;
        private String devName;
        private bool notChecked;
        /// <summary>
        /// Stays UNKNOWN until setHardwareType is called.
        /// </summary>
        private CommunicationHandler.HardwareType hardwareType = CommunicationHandler.HardwareType.UNKNOWN;
        private bool heartbeatError = false;

        public SlaveProps(DeviceAddress devAddr, String devName, bool notChecked)
        {
            this.devAddr = devAddr;
            this.devName = devName;
            this.notChecked = notChecked;
        }

        public DeviceAddress getDeviceAddress()
        {
            return devAddr;
        }

        public String getDeviceName()
        {
            return devName;
        }

        public bool getNotChecked()
        {
            return notChecked;
        }

        public void setHardwareType(CommunicationHandler.HardwareType hardwareType)
        {
            this.hardwareType = hardwareType;
        }

        public CommunicationHandler.HardwareType getHardwareType()
        {
            return hardwareType;
        }

        public void setHeartbeatError(bool heartbeatError)
        {
            this.heartbeatError = heartbeatError;
        }

        public bool getHeartbeatError()
        {
            return heartbeatError;
        }
    }
}
