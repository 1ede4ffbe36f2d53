/*
 * Identifies a device by adapter, MAC, multiplexer device kind and sensor number, with value
 * equality and hashing so addresses can serve as keys. Factory methods create the fixed unknown
 * and logical-server addresses and derive virtual, local and sensor addresses from an adapter/MAC
 * pair, and matching predicates recognise them. One constructor reads a four-byte binary form and
 * insertByteArray writes it in the same field order. Several string formats render the address for
 * display and logging.
 */
using System;

namespace ElteBex
{
    [Serializable()]
    public class DeviceAddress : IEquatable<DeviceAddress>
    {
        /// <summary>
        /// Layout is adapterId, low byte of macId, devId, then sensorId, one byte each.
        /// </summary>
        public const int DEVICE_ADDRESS_BIN_SIZE = 4;

        public byte adapterId;
        public uint macId;
        public CommunicationHandler.MuxDevId devId;
        public int sensorId;

        public DeviceAddress(byte adapterId, uint macId, CommunicationHandler.MuxDevId devId, int sensorId)
        {
            this.adapterId = adapterId;
            this.macId = macId;
            this.devId = devId;
            this.sensorId = sensorId;
        }

        public DeviceAddress(DeviceAddress deviceAddress)
        {
            this.adapterId = deviceAddress.adapterId;
            this.macId = deviceAddress.macId;
            this.devId = deviceAddress.devId;
            this.sensorId = deviceAddress.sensorId;
        }

        public DeviceAddress(byte[] binaryDeviceAddress, int offset)
        {
            adapterId = binaryDeviceAddress[offset];
            // Only one byte is read per field, so a macId or sensorId above 255 does not survive a
            // round trip through insertByteArray and back.
            macId = binaryDeviceAddress[offset + 1];
            devId = (CommunicationHandler.MuxDevId) (binaryDeviceAddress[offset + 2]);
            sensorId = (int) (binaryDeviceAddress[offset + DEVICE_ADDRESS_BIN_SIZE - 1]);
        }

        public bool Equals(DeviceAddress chkAddr)
        {
            // All four fields must match; a null argument gives false.
            if (chkAddr != null)
            {
                if (adapterId == chkAddr.adapterId &&
                    macId == chkAddr.macId &&
                    devId == chkAddr.devId &&
                    sensorId == chkAddr.sensorId)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Places adapterId from bit 24, macId from bit 16, devId from bit 8 and sensorId in
            // the low byte; adapter 1, MAC 2, a devId of value 0 and sensor 3 give 16777216 +
            // 131072 + 0 + 3 = 16908291. Larger macId or sensorId values overlap neighbouring
            // fields, which changes only hash spread, not equality.
            return (int)(adapterId * 256 * 65536 +
                macId * 65536 +
                (int)devId * 256 + 
                sensorId);
        }

        public override bool Equals(Object obj)
        {
            DeviceAddress devAddr = obj as DeviceAddress;
            return (devAddr != null) && Equals(devAddr);
        }

        public override string ToString()
        {
            return buildLogicalAddress();
        }

        public string ToLogAddrString()
        {
            if (devId == CommunicationHandler.MuxDevId.RssDevId)
            {
                // Sensor addresses print without padding, e.g. "7.1.5"; every other kind prints
                // "mac.0.0".
                return macId + ".1." + sensorId;
            }
            return macId + ".0.0";
        }

        public bool isLogicalServerAddress()
        {
            // Matches exactly what buildLogicalServerAddress creates; adapter 254 with the local
            // kind is the local server instead.
            if (adapterId == 254 && macId == 0 && (int)devId == (int)CommunicationHandler.MuxDevId.VirtualDevId && sensorId == 0)
                return true;
            return false;
        }

        public bool isLocalServerAddress()
        {
            if (adapterId == 254 && macId == 0 && devId == CommunicationHandler.MuxDevId.LocalDevId && sensorId == 0)
                return true;
            return false;
        }

        public bool isUnknownDeviceAddress()
        {
            // Matches exactly what buildUnknownDeviceAddress creates: all numbers zero with the
            // virtual kind.
            if (adapterId == 0 && macId == 0 && (int) devId == (int) CommunicationHandler.MuxDevId.VirtualDevId && sensorId == 0)
                return true;
            return false;
        }

        public static void insertByteArray(byte[] array, int offset, DeviceAddress deviceAddress)
        {
            // macId and sensorId are cast to byte here, keeping only their low 8 bits.
            array[offset] = deviceAddress.adapterId;
            array[offset + 1] = (byte)deviceAddress.macId;
            array[offset + 2] = (byte) deviceAddress.devId;
            array[offset + DEVICE_ADDRESS_BIN_SIZE - 1] = (byte) deviceAddress.sensorId;
        }

        public static DeviceAddress buildUnknownDeviceAddress()
        {
            return new DeviceAddress(0, 0, CommunicationHandler.MuxDevId.VirtualDevId, 0);
        }

        public static DeviceAddress buildLogicalServerAddress()
        {
            return new DeviceAddress(254, 0, CommunicationHandler.MuxDevId.VirtualDevId, 0);
        }

        public static DeviceAddress buildVirtualAddress(DeviceAddress devAddr)
        {
            // Derived addresses keep adapter and MAC and reset sensorId to 0.
            return buildVirtualAddress(devAddr.adapterId, devAddr.macId);
        }

        public static DeviceAddress buildVirtualAddress(byte adapterId, uint macId)
        {
            return new DeviceAddress(adapterId, macId, CommunicationHandler.MuxDevId.VirtualDevId, 0);
        }

        public static DeviceAddress buildLocalAddress(DeviceAddress devAddr)
        {
            return buildLocalAddress(devAddr.adapterId, devAddr.macId);
        }

        public static DeviceAddress buildLocalAddress(byte adapterId, uint macId)
        {
            return new DeviceAddress(adapterId, macId, CommunicationHandler.MuxDevId.LocalDevId, 0);
        }

        public static DeviceAddress buildRssAddress(DeviceAddress devAddr, int sensorId)
        {
            return new DeviceAddress(devAddr.adapterId, devAddr.macId, CommunicationHandler.MuxDevId.RssDevId, sensorId);
        }

        public string buildLogicalAddress()
        {
            return buildLogicalAddress(adapterId, macId, devId, sensorId);
        }

        public static string buildLogicalAddress(DeviceAddress devAddr)
        {
            return buildLogicalAddress(devAddr.adapterId, devAddr.macId, devAddr.devId, devAddr.sensorId);
        }

        static string buildLogicalAddress(byte adapterId, uint macId, CommunicationHandler.MuxDevId devId, int sensorId)
        {
            string str = "b" + adapterId;
            // Adapter 254 renders as "a0". Adapter 3, MAC 7, sensor kind, sensor 5 gives
            // "b3s007.1.05"; a devId outside the three handled kinds leaves just the prefix, e.g.
            // "b3".
            if (adapterId == 254)
                str = "a0";
            string fixedMac = String.Format("{0,3:D3}", macId);

            switch (devId)
            {
                case CommunicationHandler.MuxDevId.VirtualDevId:
                    str = str + "v" + fixedMac + ".0.0";
                    break;
                case CommunicationHandler.MuxDevId.LocalDevId:
                    str = str + "l" + fixedMac + ".0.0";
                    break;
                case CommunicationHandler.MuxDevId.RssDevId:
                    str = str + "s" + fixedMac + ".1." + String.Format("{0,2:D2}", sensorId);
                    break;
            }
            return str;
        }

        public static string buildAdapterMacString(DeviceAddress devAddr)
        {
            // Both parts are zero-padded to three digits, so adapter 3 and MAC 7 give "003007".
            string str = String.Format("{0,3:D3}", devAddr.adapterId);
            string fixedMac = String.Format("{0,3:D3}", devAddr.macId);
            str = str + fixedMac;

            return str;
        }
    }
}
