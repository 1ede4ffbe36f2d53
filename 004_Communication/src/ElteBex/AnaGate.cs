/*
 * Carries CAN traffic over TCP to a CAN gateway on port 5001. AnaGateFrame turns a command code
 * and payload into a frame made of a length field, command, sequence number, payload and an XOR
 * check byte, and it also decodes the header of received frames. CommunicationAnaGateCan owns the
 * socket and one receive buffer that fills up across several reads. Open connects and runs the
 * open-and-configure exchange, Read pulls frames until a CAN data indication arrives and
 * acknowledges it, and Write wraps a CanMsg into a data request. Sends and the shared send buffer
 * are guarded by one lock, and reading by another.
 */
using System.Net.Sockets;
using System.Net;
using System;
using System.IO;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace ElteBex
{
    /// <summary>
    /// decodeFrame keeps its results in instance fields, which getCrcOk and getCmd read back, so an
    /// instance describes only the last frame it decoded.
    /// </summary>
    class AnaGateFrame
    {
        /// <summary>
        /// Each request 0x02nn is answered by 0x81nn with the same low byte. DATA_REQ/DATA_IND and
        /// DATA_CNF/DATA_RSP share values, so a received data indication compares equal to
        /// OP_ANAGATE_CAN_DATA_REQ.
        /// </summary>
        public enum AnaGateCmd : ushort
        {
            OP_ANAGATE_CAN_OPEN_REQ = 0x0201,
            OP_ANAGATE_CAN_OPEN_CNF = 0x8101,

            OP_ANAGATE_CAN_CLOSE_REQ = 0x0202,
            OP_ANAGATE_CAN_CLOSE_CNF = 0x8102,

            OP_ANAGATE_CAN_DATA_REQ = 0x0203,   // Send CAN request
            OP_ANAGATE_CAN_DATA_IND = 0x0203,   // Receive CAN request
            OP_ANAGATE_CAN_DATA_CNF = 0x8103,   // Is the response to a  CAN receive request, the data field is always 1 byte
            OP_ANAGATE_CAN_DATA_RSP = 0x8103,

            OP_ANAGATE_CAN_SET_CONFIG_REQ = 0x0205,
            OP_ANAGATE_CAN_SET_CONFIG_CNF = 0x8105,

            OP_ANAGATE_CAN_GET_CONFIG_REQ = 0x0206,
            OP_ANAGATE_CAN_GET_CONFIG_CNF = 0x8106,

            OP_ANAGATE_CAN_SET_GLOBALS_REQ = 0x0207,
            OP_ANAGATE_CAN_SET_GLOBALS_CNF = 0x8107,

            OP_ANAGATE_CAN_GET_GLOBALS_REQ = 0x0208,
            OP_ANAGATE_CAN_GET_GLOBALS_CNF = 0x8108,

            OP_ANAGATE_CAN_GET_INFO_REQ    = 0x0209,
            OP_ANAGATE_CAN_GET_INFO_CNF    = 0x8109,

            OP_ANAGATE_CAN_SET_TIME_REQ    = 0x020b,
            OP_ANAGATE_CAN_SET_TIME_CNF    = 0x810b,

            OP_ANAGATE_CAN_RESTART_REQ     = 0x020c,
            OP_ANAGATE_CAN_RESTART_CNF     = 0x810c,

            OP_ANAGATE_CAN_SET_FILTER_REQ  = 0x0220,
            OP_ANAGATE_CAN_SET_FILTER_CNF  = 0x8120,
            OP_ANAGATE_CAN_GET_FILTER_REQ  = 0x0221,
            OP_ANAGATE_CAN_GET_FILTER_CNF  = 0x8121,

            OP_ANAGATE_CAN_DIO_WRITE_REQ   = 0x0241,
            OP_ANAGATE_CAN_DIO_WRITE_CNF   = 0x8141,
            OP_ANAGATE_CAN_DIO_READ_REQ    = 0x0240,
            OP_ANAGATE_CAN_DIO_READ_CNF    = 0x8140
        };

        /// <summary>
        /// This is the largest length field accepted from the wire. readAnaCmd stops waiting for
        /// bytes when this is exceeded, and decodeFrame then throws.
        /// </summary>
        public const int MAX_LEN = 80;
        /// <summary>
        /// The counter is static, so every AnaGateFrame instance draws from one sequence. It is
        /// incremented only under the static anaLock and wraps from 65535 to 0 in an unchecked
        /// context.
        /// </summary>
        private static ushort sequenceId = 2;
        private ushort rcvLen;
        private AnaGateCmd rcvCmd;
        private ushort rcvSequenceId;
        private bool rcvCrcOk;
        private static object anaLock = new object();

        public AnaGateFrame()
        {
        }

        /// <summary>
        /// Writes the frame into the caller's buffer and returns how many bytes to send. Bytes 0-1
        /// hold the length, 2-3 the command, 4-5 the sequence number, then the payload and one
        /// check byte. The length field excludes itself, e.g. a 2-byte payload gives 2+2+2+1 = 7, a
        /// check byte at index 8, and a return value of 9. The caller's buffer must hold at least
        /// that many bytes.
        /// </summary>
        public int buildFrame(AnaGateCmd cmd, byte[] data, byte[] frame)
        {
            ushort length;
            byte[] bLength, bCmd, bSequenceId;

            // The lock makes reading and incrementing the shared sequence counter atomic across
            // instances and threads.
            lock(anaLock) {

                if( data == null)
                {
                    length = (ushort) (2+2+1);
                }
                else
                {
                    length = (ushort) (data.Length+2+2+1);
                }
                
                bLength = BitConverter.GetBytes((ushort)length);
                bCmd = BitConverter.GetBytes((ushort)cmd);
                bSequenceId = BitConverter.GetBytes(sequenceId++);
                bLength.CopyTo(frame,0);
                bCmd.CopyTo(frame, 2);
                bSequenceId.CopyTo(frame, 4);
                if( data != null)
                {
                    data.CopyTo(frame,6);
                }
                // The check byte is the last byte of the frame and covers the bytes from 2 through
                // length, i.e. everything after the length field.
                frame[length+1] = getCrc(length, frame);
                return length + 2;
            }
        }

        /// <summary>
        /// Expects a complete frame at the start of rcvBuffer; readAnaCmd makes sure length+2 bytes
        /// are buffered before calling this. A CRC mismatch is only recorded and logged, and the
        /// caller decides what to do via getCrcOk.
        /// </summary>
        public void decodeFrame(byte[] rcvBuffer, int nrReceived)
        {
            byte crc;
            if (nrReceived < 2)
            {
                Console.Out.WriteLine(DateTime.Now + " nrReceveived = " + nrReceived);
                throw new ArgumentException("nrReceveived = " + nrReceived);
            }
            rcvLen = BitConverter.ToUInt16(rcvBuffer, 0);
            // Rejecting oversized lengths here keeps the check-byte index rcvLen+1 inside the
            // frames this class accepts.
            if (rcvLen > MAX_LEN)
            {
                Console.Out.WriteLine(DateTime.Now + " Invalid frame len " + rcvLen);
                throw new ArgumentException("Invalid frame len " + rcvLen);
            }
            rcvCmd = (AnaGateCmd)BitConverter.ToUInt16(rcvBuffer, 2);
            rcvSequenceId = BitConverter.ToUInt16(rcvBuffer, 4);
            crc = getCrc(rcvLen, rcvBuffer);
            if (crc == rcvBuffer[rcvLen + 1])
            {
                rcvCrcOk = true;
            }
            else
            {
                rcvCrcOk = false;
                Console.Out.WriteLine(DateTime.Now + " Invalid CRC, cmd " + rcvCmd);
            }

            // For confirmations, byte 6 is a return code and nonzero values are only logged.
            // Commands not in this list are still decoded, and the caller's loops skip them.
            if (rcvCmd == AnaGateCmd.OP_ANAGATE_CAN_OPEN_CNF || rcvCmd == AnaGateCmd.OP_ANAGATE_CAN_CLOSE_CNF ||
                rcvCmd == AnaGateCmd.OP_ANAGATE_CAN_SET_CONFIG_CNF ||
                rcvCmd == AnaGateCmd.OP_ANAGATE_CAN_SET_GLOBALS_CNF || rcvCmd == AnaGateCmd.OP_ANAGATE_CAN_DATA_CNF ||
                rcvCmd == AnaGateCmd.OP_ANAGATE_CAN_DATA_REQ)
            {
                // In an incoming 0x0203 data indication, byte 6 starts the CAN ID rather than a
                // return code, so it is excluded from the check.
                if (rcvBuffer[6] != (byte) 0 && rcvCmd != AnaGateCmd.OP_ANAGATE_CAN_DATA_REQ)
                {
                    Console.Out.WriteLine(DateTime.Now + " Returncode " + rcvBuffer[6] + " not ok for cmd " + rcvCmd);
                }
            }
            else
            {
                Console.Out.WriteLine(DateTime.Now + " Received unknown cmd " + rcvCmd);
            }
        }

        public bool getCrcOk()
        {
            return rcvCrcOk;
        }

        public AnaGateCmd getCmd()
        {
            return rcvCmd;
        }

        /// <summary>
        /// XOR of bytes 2 through length inclusive, e.g. length 5 XORs bytes 2, 3, 4 and 5, and the
        /// result is stored at index 6.
        /// </summary>
        private byte getCrc(int length, byte[] bytes)
        {
            byte crc;

            crc = bytes[2];
            for (int i = 3; i < length + 1; i++)
            {
                crc ^= bytes[i];
            }
            return crc;
        }
    }

    /// <summary>
    /// Open must succeed before Write is accepted. Read and Reset consume the shared receive buffer
    /// under readLock, while all sends and the shared sendBuffer are guarded by anaLock.
    /// </summary>
    public class CommunicationAnaGateCan : CommunicationInterface
    {
        public const int anaGatePort = 5001;
        public const int SOCKET_TIMEOUT = 45000;
        public const int BELL = 0x07;
        private const int BUF_SIZE = 10000;
        private const int CAN_MSG_SIZE = 10000;

        private Socket socket;
        /// <summary>
        /// Bytes from index 0 up to nrReceived are received but not yet consumed. moveBuffer drops
        /// consumed frames from the front, and read appends after them.
        /// </summary>
        private byte[] recvBuffer = new byte[BUF_SIZE];
        private byte[] sendBuffer = new byte[BUF_SIZE];
        private int nrReceived;
        private bool open;
        private MuxServerCmd.Connection connection;
        private byte adapterId;
        /// <summary>
        /// This single zero byte is the payload of every data confirmation sent back to the
        /// gateway.
        /// </summary>
        private byte[] rspRet = new byte[1];
        /// <summary>
        /// Read preassigns this to its out parameter so that parameter is assigned on every path.
        /// </summary>
        private CanMsg defaultCanOutMsg;

        private AnaGateFrame sndFrame = new AnaGateFrame();
        private AnaGateFrame rcvFrame = new AnaGateFrame();

        /// <summary>
        /// Monitor locks are reentrant, so getCanMessage and OpenOrReset can hold this lock and
        /// still call send, which takes it again.
        /// </summary>
        private object anaLock = new object();
        private object readLock = new object();

        /// <summary>
        /// Only stores settings; no socket exists and no traffic happens until Open.
        /// </summary>
        public CommunicationAnaGateCan(byte adapterId, MuxServerCmd.Connection connection, ulong keepAliveCycleSeconds)
        {
            this.adapterId = adapterId;
            this.connection = connection;
            rspRet[0] = 0;
            defaultCanOutMsg = new CanMsg(adapterId);
        }

        public byte getAdapterId()
        {
            return adapterId;
        }

        /// <summary>
        /// Close clears socket and open before returning, and the fields are reset again afterwards
        /// so the instance reads as closed either way.
        /// </summary>
        private void connectionClosed()
        {
            Console.Out.WriteLine(DateTime.Now + " Force connection closed");
            Close();
            if (socket != null)
            {
                open = false;
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(DateTime.Now + " connectionClosed exception: " + e);
                }
            }
            socket = null;
            open = false;
        }

        /// <summary>
        /// A short send is treated like a lost connection. SocketExceptions close the connection,
        /// while other exceptions only report ComConnectionClosed and leave the socket as it is.
        /// </summary>
        private ComErrCodes send(byte[] buf, int length)
        {
            int sentNow;


            lock (anaLock)
            {
                if (socket == null)
                {
                    return ComErrCodes.ComConnectionClosed;
                }

                try
                {
                    sentNow = socket.Send(buf, length, SocketFlags.None);
                    if (sentNow == length)
                    {
                        return ComErrCodes.ComOk;
                    }
                    else
                    {
                        Console.Out.WriteLine(DateTime.Now + " send error");
                        connectionClosed();
                        return ComErrCodes.ComConnectionClosed;
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(DateTime.Now + " sendAna " + e);
                    if (e is SocketException)
                    {
                        connectionClosed();
                    }
                    return ComErrCodes.ComConnectionClosed;
                }
            }
        }

        /// <summary>
        /// Appends whatever arrives to recvBuffer after the bytes already buffered. A return of 0
        /// means the peer closed the stream.
        /// </summary>
        private void read()
        {
            int newlyReceived;

            try
            {
                newlyReceived = socket.Receive(recvBuffer, nrReceived, recvBuffer.Length - nrReceived, SocketFlags.None);
                if (newlyReceived == 0)
                {
                    connectionClosed();
                    throw new ComException(ComErrCodes.ComConnectionClosed);
                }
                nrReceived += newlyReceived;
            }
            catch (ComException ce)
            {
                throw ce;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " readAna " + e);
                // A SocketException (which also closes the connection) or a thread abort becomes
                // ComException(ComConnectionClosed). Anything else, including the
                // NullReferenceException from a null socket, becomes ArgumentException.
                if (!(e is ThreadAbortException) && !(e is SocketException))
                {
                    Console.Out.WriteLine(DateTime.Now + " read error");
                    throw new ArgumentException("read error");
                }
                if (e is SocketException)
                {
                    connectionClosed();
                }
                throw new ComException(ComErrCodes.ComConnectionClosed, e);
            }
        }

        /// <summary>
        /// Blocks until the 2-byte length and then the whole frame are buffered, decodes it, and
        /// returns its total size for moveBuffer. For example, a length field of 7 waits for 9
        /// bytes and returns 9.
        /// </summary>
        private int readAnaCmd()
        {
            ushort len;

            while (nrReceived < 2)
            {
                read();
            }
            len = BitConverter.ToUInt16(recvBuffer, 0);
            // For a length above MAX_LEN, no further reads happen and decodeFrame throws on the
            // oversized length.
            while (nrReceived < len + 2 && len <= AnaGateFrame.MAX_LEN)
            {
                read();
            }
            rcvFrame.decodeFrame(recvBuffer, nrReceived);
            return len + 2;
        }

        /// <summary>
        /// Discards any old buffered bytes, connects with 45-second send and receive timeouts, and
        /// runs the open/configure exchange. On any exception, the socket is closed and dropped.
        /// </summary>
        public ComErrCodes Open()
        {
            ComErrCodes comResult = ComErrCodes.ComOk;

            nrReceived = 0;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.ReceiveTimeout = SOCKET_TIMEOUT;
                socket.SendTimeout    = SOCKET_TIMEOUT;
                Console.Out.WriteLine(DateTime.Now + " socket created");
                IPAddress ip = IPAddress.Parse(connection.ip);
                socket.Connect(ip, anaGatePort);
                Console.Out.WriteLine(DateTime.Now + " Connected");
                // This runs while open is still false, because send does not check the flag. Write
                // is refused until the exchange finishes.
                OpenOrReset(false);
                open = true;

            }
            catch (Exception e)
            {
                // A ThreadAbortException is not logged and leaves the result at ComOk.
                if (!(e is ThreadAbortException))
                {
                    Console.Out.WriteLine(DateTime.Now + " Try connect to " + connection.ip + ":" + CommunicationAnaGateCan.anaGatePort);
                    Console.Out.WriteLine(DateTime.Now + " " + e);
                    comResult = ComErrCodes.ComDriverErr;
                }
                if (socket != null)
                {
                    socket.Close();
                }
                socket = null;
            }

            return comResult;
        }

        public bool IsOpen()
        {
            return open;
        }

        /// <summary>
        /// Clearing open before sending the close request matters when the send fails:
        /// connectionClosed then calls Close again, finds it already closed, and the recursion
        /// ends. This always returns ComOk.
        /// </summary>
        public ComErrCodes Close()
        {
            int len;

            if (socket != null && open)
            {
                open = false;
                try
                {
                    len = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_CLOSE_REQ, null, sendBuffer);
                    send(sendBuffer, len);
                    if (socket != null)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(DateTime.Now + " Close exception: " + e);
                }
            }
            socket = null;
            open = false;

            return ComErrCodes.ComOk;
        }

        /// <summary>
        /// Returns the next index modulo CAN_MSG_SIZE, e.g. 9999 becomes 0.
        /// </summary>
        private int incCanIdx(int idx)
        {
            return ((idx + 1) % CAN_MSG_SIZE);
        }

        /// <summary>
        /// A ComException passes its code through and keeps the buffered bytes. Any other failure,
        /// such as a bad CRC or data length, reports ComConnectionClosed and throws away all
        /// buffered bytes, since their framing can no longer be trusted.
        /// </summary>
        public ComErrCodes Read(out CanMsg canOutMsg)
        {
            ComErrCodes comResult = ComErrCodes.ComOk;
            canOutMsg = defaultCanOutMsg;

            try
            {
                lock (readLock)
                {
                    getCanMessage(out canOutMsg);
                }
            }
            catch (ComException ce)
            {
                comResult = ce.getComErrCode();
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " ReadAna " + e);
                if (e is SocketException)
                {
                    connectionClosed();
                }
                comResult = ComErrCodes.ComConnectionClosed;
                nrReceived = 0;
                return (comResult);
            }

            return comResult;
        }

        /// <summary>
        /// Reads frames in a loop until a CAN data indication arrives. Any other frame with a valid
        /// CRC, e.g. confirmations of config requests, is consumed and ignored. Each frame is
        /// removed from the buffer after it is processed.
        /// </summary>
        private void getCanMessage(out CanMsg canMsg)
        {
            int len, i, sendLen;
            bool forMe = false;
            canMsg = new CanMsg(adapterId);

            while (!forMe)
            {
                len = readAnaCmd();
                if (rcvFrame.getCrcOk())
                {
                    AnaGateFrame.AnaGateCmd rcvCmd = rcvFrame.getCmd();
                    if (rcvCmd == AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_DATA_REQ)
                    {
                        // Data indication layout: bytes 6-9 are the CAN ID, byte 10 is the flag
                        // byte, and data starts at byte 11.
                        canMsg.ID = BitConverter.ToUInt32(recvBuffer, 6);
                        if ((recvBuffer[10] & 0x01) != 0)
                        {  // extended?
                            canMsg.MSGTYPE = 0x02;
                        }
                        else
                        {
                            canMsg.MSGTYPE = 0x01;
                        }
                        if ((recvBuffer[10] & 0x02) != 0)
                        {  // rtr?
                            canMsg.MSGTYPE |= 0x04;
                        }
                        else
                        {
                            canMsg.MSGTYPE |= 0x08;
                        }
                        // len is the whole frame size, so the fixed overhead is 2+2+2+4+1+1 = 12
                        // bytes. For example, 8 data bytes give a length field of 18, len 20, and
                        // LEN 8. When flag bit 2 is set, 8 further bytes are not counted as data.
                        if ((recvBuffer[10] & 0x04) != 0)
                        {  // error?
                            canMsg.LEN = len - 20;
                        }
                        else
                        {
                            canMsg.LEN = len - 12;
                        }
                        // This keeps the copy below within DATA and within the received frame.
                        if (canMsg.LEN < 0 || canMsg.LEN > canMsg.DATA.Length)
                        {
                            Console.Out.WriteLine(DateTime.Now + " Invalid CAN data len " + canMsg.LEN);
                            throw new ArgumentException("Invalid CAN data len " + canMsg.LEN);
                        }
                        for (i = 0; i < canMsg.LEN; i++)
                        {
                            canMsg.DATA[i] = recvBuffer[11 + i];
                        }
                        forMe = true;
                        // Every received data indication is acknowledged with a DATA_CNF frame
                        // carrying rspRet. The lock keeps Write from overwriting sendBuffer in
                        // between.
                        lock (anaLock)
                        {
                            sendLen = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_DATA_CNF, rspRet, sendBuffer);
                            send(sendBuffer, sendLen);
                        }
                    }
                }
                else
                {
                    Console.Out.WriteLine(DateTime.Now + " Invalid CRC, close connection");
                    // Read turns this exception into ComConnectionClosed and clears the receive
                    // buffer.
                    throw new ArgumentException("Invalid CRC, close connection");
                }
                moveBuffer(len);
            }
        }

        /// <summary>
        /// Sends a data request whose payload is the 4-byte ID, one flag byte and then LEN data
        /// bytes. For example, 3 data bytes give an 8-byte payload, a length field of 13, and 15
        /// bytes on the wire. The send result is returned and no confirmation is awaited.
        /// </summary>
        public ComErrCodes Write(CanMsg canMsg)
        {
            int len, i;
            byte[] bId, canFrame;
            ComErrCodes result;

            if (!open)
            {
                return ComErrCodes.ComNotOpen;
            }

            lock (anaLock)
            {

                canFrame = new byte[canMsg.LEN + 4 + 1];

                bId = BitConverter.GetBytes(canMsg.ID);
                bId.CopyTo(canFrame, 0);
                canFrame[4] = 0;  // CANAL_MSGFLAG_*
                // These are the reverse of the MSGTYPE mapping used in getCanMessage: 0x04 maps to
                // flag 0x02 and 0x02 maps to flag 0x01.
                if ((canMsg.MSGTYPE & 0x04) != 0)
                {  // rtr?
                    canFrame[4] |= 0x02; //CANAL_MSGFLAG_RTR;
                }
                if ((canMsg.MSGTYPE & 0x02) != 0)
                {  // extended?
                    canFrame[4] |= 0x01; // CANAL_MSGFLAG_EXT;
                }
                for (i = 0; i < canMsg.LEN; i++)
                {
                    canFrame[i + 5] = canMsg.DATA[i];
                }
                len = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_DATA_REQ, canFrame, sendBuffer);
                result = send(sendBuffer, len);
            }
            return result;
        }

        /// <summary>
        /// Holding readLock stops Read from consuming frames while OpenOrReset waits for the open
        /// confirmation. The lock order is readLock then anaLock, the same as Read through
        /// getCanMessage.
        /// </summary>
        public ComErrCodes Reset()
        {
            lock (readLock)
            {
                return OpenOrReset(true);
            }
        }

        /// <summary>
        /// Holds anaLock for the whole exchange, including blocking reads, so writes wait until it
        /// finishes. Send results are ignored and this always returns ComOk, while read failures
        /// propagate as exceptions.
        /// </summary>
        private ComErrCodes OpenOrReset(bool reset)
        {
            lock (anaLock)
            {
                ComErrCodes comErr = ComErrCodes.ComOk;
                int len;
                byte[] data;

                if (reset)
                {
                    len = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_CLOSE_REQ, null, sendBuffer);
                    send(sendBuffer, len);
                }
                len = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_OPEN_REQ, null, sendBuffer);
                send(sendBuffer, len);
                // Every frame before the open confirmation is discarded, including CAN data
                // indications, which are not acknowledged.
                do
                {
                    len = readAnaCmd();
                    moveBuffer(len);
                }
                while (rcvFrame.getCmd() != AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_OPEN_CNF);
                // The replies to the config and globals requests are not awaited; getCanMessage
                // later consumes and skips them.
                data = new byte[2];
                data[0] = 1;
                data[1] = 1;
                len = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_SET_CONFIG_REQ, data, sendBuffer);
                send(sendBuffer, len);
                // Globals payload: byte 0 is 0, bytes 1-4 hold the 32-bit value 50000, byte 5 the
                // termination flag, byte 6 the high-speed flag, and byte 7 is 0.
                data = new byte[8];
                data[0] = (byte)0;     // USB_CANAL
                BitConverter.GetBytes(50000u).CopyTo(data, 1);
                if (connection.termination)
                {
                    data[5] = 1;
                }
                else
                {
                    data[5] = 0;
                }
                if (connection.highSpeed)
                {
                    data[6] = (byte)1;
                }
                else
                {
                    data[6] = (byte)0;
                }
                data[7] = 0;           // Also 11 bit ID
                len = sndFrame.buildFrame(AnaGateFrame.AnaGateCmd.OP_ANAGATE_CAN_SET_GLOBALS_REQ, data, sendBuffer);
                send(sendBuffer, len);

                return comErr;
            }
        }

        /// <summary>
        /// Shifts the unconsumed bytes to the front. For example, with nrReceived 25 and len 9, 16
        /// bytes move from index 9 to 0 and nrReceived becomes 16.
        /// </summary>
        private void moveBuffer(int len)
        {
            Array.Copy(recvBuffer, len, recvBuffer, 0, (nrReceived - len));
            nrReceived -= len;
        }

        /// <summary>
        /// Always reports ComOk without contacting the gateway.
        /// </summary>
        public ComErrCodes RequestStatus()
        {
            return ComErrCodes.ComOk;
        }

        /// <summary>
        /// Applies to the current socket only and throws NullReferenceException when no socket
        /// exists. Open sets its own timeouts on each new socket.
        /// </summary>
        public void setReceiveTimeout(int msec)
        {
            socket.ReceiveTimeout = msec;
        }

        public void setSendTimeout(int msec)
        {
            socket.SendTimeout = msec;
        }

        /// <summary>
        /// Nothing is done here for this connection type.
        /// </summary>
        public void HandleServerSide(SocketInterface si)
        {
        }

    }
}
