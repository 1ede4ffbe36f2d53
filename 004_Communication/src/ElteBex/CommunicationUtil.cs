/*
 * Helpers for CAN traffic: printing a frame's ID and payload in hex, reading payload bytes with a
 * length check, packing and unpacking 16-bit register values as two bytes with the low byte first,
 * testing whether a 16-bit value fits a signed byte, and naming a connection type.
 */
using System;

namespace ElteBex
{
    public static class CommunicationUtil
    {
        static public void displayMessage(CanMsg canMsg)
        {
            // The ID is written as at least two uppercase hex digits, and wider IDs print all
            // their digits; only the first LEN entries of DATA follow.
            string msgString = "0x" + String.Format("{0,2:X2}", canMsg.ID);

            for (int i = 0; i < canMsg.LEN; i++)
            {
                msgString += " " + String.Format("{0,2:X2}", canMsg.DATA[i]);
            }

			Console.Out.WriteLine(DateTime.Now + " " + msgString);
        }

		static public byte getCanByte(CanMsg canMsg, int idx)
		{
			// Indexes at or past LEN read as 0 and DATA is not touched.
			if (idx >= canMsg.LEN)
				return 0;
			else
				return canMsg.DATA[idx];
		}

        static public ushort buildRegisterValue(byte b1, byte b2)
        {
            // b1 is the low byte: (0x34, 0x12) gives 0x1234.
            return ((ushort)(b1 | (b2 << 8)));
        }

        static public short buildShortRegisterValue(byte b1, byte b2)
        {
            // The same bits read as signed: (0xFF, 0xFF) gives -1.
            return (short)(buildRegisterValue(b1, b2));
        }
        
        static public void buildBytesFromRegisterValue(byte[] bytes, int offset, ushort registerValue)
        {
            bytes[offset] = (byte) registerValue;
            bytes[offset+1] = (byte) (registerValue >> 8);
        }

        static public void buildBytesFromRegisterValue(byte[] bytes, int offset, short registerValue)
        {
            buildBytesFromRegisterValue(bytes, offset, (ushort) registerValue);
        }

        static public bool isSByteValue(ushort val)
        {
            // The value is reinterpreted as signed, so 0xFF80 becomes -128 and passes, while
            // 0x0080 stays 128 and fails.
            short sval = (short)val;
            if (sval < SByte.MinValue || sval > SByte.MaxValue)
                return false;
            return true;
        }

        static public bool isSByteValue(short val)
        {
            return CommunicationUtil.isSByteValue((ushort)val);
        }

        public static string getConnectionTypeString(ConnectionType type)
        {
            switch (type)
            {
                case (ConnectionType.ConnectionVsCom):
                    return "VScom NET-CAN";
                case (ConnectionType.ConnectionAnaGate):
                    return "AnaGate CAN uno";
                case (ConnectionType.ConnectionSocket):
                    return "Socket";
                case (ConnectionType.ConnectionIxxatNet):
                    return "Ixxat Net";
                case (ConnectionType.ConnectionPeakUsb):
                    return "Peak Usb";
                case (ConnectionType.ConnectionNone):
                    return "None";
                default:
                    return "Unknown";
            }
        }
    }
}
