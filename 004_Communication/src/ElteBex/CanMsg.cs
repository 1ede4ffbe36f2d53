using System;

namespace ElteBex
{
    /// <summary>
    /// One CAN frame (or a history, command or class message) as it travels between
    /// the adapters, the server and its clients.
    /// </summary>
    public class CanMsg
    {
        public const int CAN_DATA_SIZE = 8;

        // positions of a command message in DATA
        public const int CMD_POS = 0;
        public const int NR_BYTE_POS = 1;
        public const int STATUS_POS = 2;

        public const byte MSG_LOGIN_LOGOUT = 1;

        public uint ID;
        public int LEN;
        public byte[] DATA = new byte[CAN_DATA_SIZE];
        public byte MSGTYPE;
        public ComType comType = ComType.ComCanMsg;
        public ComErrCodes err = ComErrCodes.ComOk;
        public byte adapterId;
        public byte slaveAdapterId;
        public DateTime dateTime = DateTime.Now;

        public CanMsg()
        {
        }

        public CanMsg(byte adapterId)
        {
            this.adapterId = adapterId;
        }

        public CanMsg(CanMsg canMsg)
        {
            ID = canMsg.ID;
            LEN = canMsg.LEN;
            DATA = (byte[])canMsg.DATA.Clone();
            MSGTYPE = canMsg.MSGTYPE;
            comType = canMsg.comType;
            err = canMsg.err;
            adapterId = canMsg.adapterId;
            slaveAdapterId = canMsg.slaveAdapterId;
            dateTime = canMsg.dateTime;
        }
    }
}
