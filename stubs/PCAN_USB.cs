// Stand-in for PEAK's PCAN_USB driver wrapper (a device driver these machines lack).
// A plain stand-in: no USB adapter is behind it, so Init, Write, Close and ResetClient
// succeed, and Read waits briefly and reports an empty receive queue.
using System.Threading;

public static class PCAN_USB
{
    public const uint ERR_OK = 0x0000;
    public const uint ERR_QRCVEMPTY = 0x0020;

    public struct TPCANMsg
    {
        public uint ID;
        public byte MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    public static uint Init(ushort baudrate, int canType)
    {
        return ERR_OK;
    }

    public static uint Close()
    {
        return ERR_OK;
    }

    public static uint Read(out TPCANMsg msg)
    {
        msg = new TPCANMsg { DATA = new byte[8] };
        Thread.Sleep(100);
        return ERR_QRCVEMPTY;
    }

    public static uint Write(ref TPCANMsg msg)
    {
        return ERR_OK;
    }

    public static uint ResetClient()
    {
        return ERR_OK;
    }
}
