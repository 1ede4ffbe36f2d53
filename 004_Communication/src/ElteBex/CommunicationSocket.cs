/*
 * Frames CAN messages over a TCP socket as length-prefixed binary packets and decodes them on
 * receipt. It serves either a connecting client (Open, then Read and Write) or a connection that
 * is already established (HandleServerSide). Every packet starts with a 4-byte big-endian total
 * length, then adapter and slave-adapter bytes, a timestamp, a command byte, a 2-byte CAN id, a
 * flags byte and the payload from offset 17 on; send builds it and Read and HandleServerSide parse
 * it. Both parsers accumulate partial receives and shift the leftover bytes of a following packet
 * to the buffer start. Read queues decoded messages in a ring array, so one receive that yields
 * several packets serves several Read calls.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ElteBex
{
    public class CommunicationSocket : CommunicationInterface
    {
        private Socket socket;
        /// <summary>
        /// Sent as the first byte of the version reply to CanInit and compared byte for byte by
        /// checkVersion, so a peer with any other value is rejected.
        /// </summary>
        private const int INTERFACE_VERSION = 8;
        private const int CAN_PORT_BASE = 8000;
        /// <summary>
        /// Capacity of rcvBuffer and restBuffer used by Read; a packet whose length field exceeds
        /// it is rejected as a protocol violation.
        /// </summary>
        private const int BUF_SIZE = 100000;
        /// <summary>
        /// Ring size of canMsgArray; a full ring is detected as the write index catching the read
        /// index, so at most 79999 messages can be pending.
        /// </summary>
        private const int CAN_MSG_SIZE = 80000;
        public const int MUX_SERVER_PORT = 8327;
        public const int MUX_SERVER_STEP = 300;

        /// <summary>
        /// Byte offsets inside a packet. Bytes 6 to 12 hold the timestamp handled by DateTimeShort;
        /// dataStart, dataStart+1 and dataStart+2 are the CAN id high byte, low byte and a flags
        /// byte, so the payload begins at 17, which is also the smallest valid packet length.
        /// </summary>
        public enum PacketPositions
        {
            length = 0,
            adapterStart = 4,
            slaveAdapterStart = 5,
            timeStart = 6,
            command = 13,
            dataStart = 14,
            dataStartData = 17
        }

        /// <summary>
        /// Values of the command byte at offset 13; a packet with a command not handled by a parser
        /// is consumed and dropped.
        /// </summary>
        public enum CanCmds
        {
            CanInit = 1,
            CanPdo = 2,
            CanConnectionClosed = 3,
            CanHistory = 4,
            CanCmd = 6,
            CanInterfaceVersion = 7,
            CanClass = 8
        };

        /// <summary>
        /// Index within the version payload where the server reports the license check;
        /// checkVersion tests its low bit.
        /// </summary>
        private const int LICENSE_IDX     = 3;
        private const int LICENSE_OK      = 0;
        private const int LICENSE_ERR     = 1;

        /// <summary>
        /// Expected version payload; HandleServerSide sends a copy with the license byte filled in,
        /// and checkVersion requires an exact match.
        /// </summary>
        private byte[] version = { INTERFACE_VERSION, 0, 0, 0, 0, 0 };

        // inCanIdx points at the next free position,
        // outCanIdx points at the next position to be read.

        private int inCanIdx;
        private int outCanIdx;
        /// <summary>
        /// Number of bytes of an incomplete packet already held at the start of rcvBuffer; kept
        /// across Read calls so a packet split over several receives is completed later.
        /// </summary>
        private int offset;
        /// <summary>
        /// Bytes not yet parsed, counted from offset; after a packet is consumed it becomes the
        /// number of leftover bytes that belong to following packets.
        /// </summary>
        private int bytesRcvd = 0;
        private bool open = false;

        private byte[] rcvBuffer = new byte[BUF_SIZE];
        /// <summary>
        /// Scratch area used to move leftover bytes to the front of rcvBuffer.
        /// </summary>
        private byte[] restBuffer = new byte[BUF_SIZE];
        private CanMsg[] canMsgArray = new CanMsg[CAN_MSG_SIZE];
        /// <summary>
        /// One-element array so it can be sent directly as the CanInit payload; on the server side
        /// it is overwritten with the number the client announced.
        /// </summary>
        private byte[] instanceNr;

        private int port;
        private string ipAddress;
        private byte adapterId;
        /// <summary>
        /// Size of the buffers HandleServerSide allocates; only the constructors taking a socket
        /// change it.
        /// </summary>
        private int bufSize = 10000;
        /// <summary>
        /// Connection attempts Open makes; lowered to 1 after the first successful connect.
        /// </summary>
        private int nrOpenTrys;
        private CommunicationCheckInterface checkInterface;

        /// <summary>
        /// Client for the local host at CAN_PORT_BASE (8000) with no license check.
        /// </summary>
        public CommunicationSocket(byte adapterId, byte instanceNr) : this(adapterId,"127.0.0.1", CAN_PORT_BASE, instanceNr, null)
        {
        }

        public CommunicationSocket(byte adapterId, string ipAddress, int port, byte instanceNr)
            : this(adapterId, ipAddress, port, instanceNr, null)
        {
        }

        /// <summary>
        /// Stores the connection target only; no socket exists until Open, so the timeout setters
        /// must not be called before it.
        /// </summary>
        public CommunicationSocket(byte adapterId, string ipAddress, int port, byte instanceNr, CommunicationCheckInterface checkInterface)
        {
            this.adapterId = adapterId;
            this.instanceNr = new byte[] { instanceNr };
            this.ipAddress = ipAddress;
            this.port = port;
            this.checkInterface = checkInterface;
            nrOpenTrys = 2;
        }

        public CommunicationSocket(Socket serverSocket, int bufSize) : this(serverSocket, bufSize, null)
        {
        }

        /// <summary>
        /// Wraps a socket that is already connected, so it counts as open at once; the instance
        /// number stays 0 until the client's CanInit arrives.
        /// </summary>
        public CommunicationSocket(Socket serverSocket, int bufSize, CommunicationCheckInterface checkInterface)
        {
            this.socket = serverSocket;
            this.open = true;
            this.bufSize = bufSize;
            this.checkInterface = checkInterface;
            this.instanceNr = new byte[] { 0 };
        }

        public byte getAdapterId()
        {
            return adapterId;
        }

        /// <summary>
        /// Timeout in milliseconds; a receive that runs out makes Read return ComTimeout.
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
        /// This method provides the server side functionality of a multiplexer instance.
        /// </summary>
        /// <param name="si"></param>
        public void HandleServerSide(SocketInterface si)
        {
            // Local buffers sized by bufSize; restBuffer here hides the field of the same name.
            byte[] buf = new byte[bufSize];
            byte[] restBuffer = new byte[bufSize];

            try
            {
                try
                {
                    int received;
                    int bufOffset = 0;
                    Array.Clear(buf, 0, buf.Length);
                    // Each receive appends after the bufOffset bytes kept from an incomplete
                    // packet. The loop ends when the peer closes (Receive returns 0) or an
                    // exception leaves it, and either way the socket is then closed with a
                    // 2-second linger.
                    while ((received = socket.Receive(buf, bufOffset, buf.Length - bufOffset, SocketFlags.None)) > 0)
                    {
                        bool rcvOk = false;
                        while (!rcvOk)
                        {
                            // The length field is decoded before it is known that 4 bytes are
                            // present, so the checks below only trust it once at least 4 bytes are
                            // buffered.
                            int length = buf[(int)PacketPositions.length] * 256 * 256 * 256 + buf[(int)PacketPositions.length + 1] * 256 * 256 +
                                    buf[(int)PacketPositions.length + 2] * 256 + buf[(int)PacketPositions.length + 3];
                            // A length below 17 or above the buffer size could never be parsed, so
                            // the connection is dropped through the catch below.
                            if (received + bufOffset >= 4 && (length < (int)PacketPositions.dataStartData || length > buf.Length))
                            {
                                throw new ProtocolViolationException("Invalid packet length " + length);
                            }
                            // Example: with 10 bytes buffered and a length of 25, bufOffset
                            // becomes 10 and the next receive fills from index 10.
                            if (received + bufOffset < 4 || length > received + bufOffset)	// we need more packets to build a CAN-message
                            {
                                bufOffset = received + bufOffset;
                                rcvOk = true;
                            }
                            else
                            {
                                byte[] tempMsg;
                                CanMsg canMsg;
                                switch (buf[(int)PacketPositions.command])
                                {
                                    // The client's first packet: its first payload byte becomes
                                    // the instance number passed with every later message, and the
                                    // reply carries the version plus, when a check interface is
                                    // set, the license result at index 3.
                                    case (int)CanCmds.CanInit: {
                                        instanceNr[0] = buf[(int)PacketPositions.dataStartData];
                                        si.ConnectionInitialized(socket, instanceNr[0]);
                                        tempMsg = MuxCreatorDevice.CloneArray(version);
                                        if (checkInterface != null)
                                        {
                                            tempMsg[LICENSE_IDX] = (byte)(checkInterface.isOk(CheckType.CheckLicense) ? LICENSE_OK : LICENSE_ERR);
                                        }
                                        send(CanCmds.CanInterfaceVersion, 0u, 0, tempMsg, tempMsg.Length, DateTime.Now, adapterId, 0);
                                        break;
                                    }
                                    case (int)CanCmds.CanPdo:
                                    case (int)CanCmds.CanHistory:
                                    case (int)CanCmds.CanCmd: {
                                        canMsg = new CanMsg(buf[(int)PacketPositions.adapterStart]);
                                        buildCanMsg(canMsg, buf, length);
                                        // The current packet always sits at index 0 after
                                        // repositioning, so the timestamp is decoded from the
                                        // buffer start.
                                        canMsg.dateTime = DateTimeShort.toDateTime(buf);
                                        si.CanMsgReceived(canMsg, instanceNr[0], this);
                                        break;
                                    }
                                    case (int)CanCmds.CanClass: {
                                        canMsg = new CanClassMsg(buf[(int)PacketPositions.adapterStart]);
                                        buildClassMsg(canMsg, buf, length);
                                        canMsg.dateTime = DateTimeShort.toDateTime(buf);
                                        si.CanMsgReceived(canMsg, instanceNr[0], this);
                                        break;
                                    }
                                    case (int)CanCmds.CanConnectionClosed: {
                                        canMsg = new CanMsg(buf[(int)PacketPositions.adapterStart]);
                                        canMsg.err = ComErrCodes.ComConnectionClosed;
                                        canMsg.dateTime = DateTimeShort.toDateTime(buf);
                                        // No sender is passed along with a closing notice.
                                        si.CanMsgReceived(canMsg, instanceNr[0], null);
                                        break;
                                    }
                                }
                                // received now counts only the bytes after this packet. Example:
                                // 30 bytes holding a 25-byte packet leave 5, which are moved to
                                // index 0 and parsed again by the inner loop.
                                received = received + bufOffset - length;
                                bufOffset = 0;
                                if (received == 0)
                                {
                                    rcvOk = true;
                                }
                                else
                                {
                                    Array.Copy(buf, length, restBuffer, 0, received);
                                    Array.Copy(restBuffer, buf, received);	// repositioning the rest of the packets
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(DateTime.Now + " client Exception \r\n" + e);
                }
            }
            finally
            {
                Close(2);
            }
        }

        /// <summary>
        /// Connects with up to nrOpenTrys attempts on the same socket and, once connected, sends
        /// CanInit carrying the instance number, returning that send's result. A bad address or
        /// failure on every attempt gives ComConnectionClosed.
        /// </summary>
        public ComErrCodes Open()
        {
            ComErrCodes errCode = ComErrCodes.ComOk;
            try
            {
                //Die Parameter besagen folgendes: IPv4 socket, stream socket, TCP protocol
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ipAddress = IPAddress.Parse(this.ipAddress);
                for (int i = 0; i < nrOpenTrys; i++)
                {
                    try
                    {
                        socket.Connect(ipAddress, port);
                        open = true;
                        nrOpenTrys = 1;
						return send(CanCmds.CanInit, 0U, 0, instanceNr, instanceNr.Length, DateTime.Now, adapterId, 0);	
                    }
                    catch (SocketException ex)
					{ 
                        Console.Out.WriteLine(DateTime.Now + " Open " + ex);
                        errCode = ComErrCodes.ComConnectionClosed;
                    }
				}
            }
            catch (Exception ex)
			{
                Console.Out.WriteLine(DateTime.Now + " Open " + ex);
                errCode = ComErrCodes.ComConnectionClosed;
            }
			return errCode;
        }

        public bool IsOpen()
        {
            return open;
        }

        public ComErrCodes Close()
        {
            return Close(0);
        }

        /// <summary>
        /// A non-zero timeout is passed to Socket.Close, which then waits up to that many seconds
        /// for queued data to go out; open is cleared first so send refuses further writes.
        /// </summary>
        public ComErrCodes Close(int timeout)
        {
	        open = false;
	        if (socket != null)
				if (timeout != 0)
					socket.Close(timeout);
				else
					socket.Close();
		    return ComErrCodes.ComOk;
        }

        /// <summary>
        /// Returns the next queued message, receiving and parsing packets only while the queue is
        /// empty. The returned code is the message's own err, so a version mismatch or a relayed
        /// closing notice comes back as an error together with a message; socket failures return a
        /// message built with 0xFF and a code chosen from the exception.
        /// </summary>
        public ComErrCodes Read(out CanMsg canOutMsg)
        {
            CanMsg canMsg;
            // Starts true only to enter the loop. Inside, it turns true when a receive was parsed
            // with no bytes left, so the outer loop receives again if that produced nothing
            // queued, for example after an accepted version reply.
            bool connectionClosed = true;

            while (connectionClosed && inCanIdx == outCanIdx)
            {
                connectionClosed = false;
                try
                {
                    // Stays in this receive loop until all received bytes are parsed exactly;
                    // Receive returning 0 means the peer closed and leaves connectionClosed false.
                    while (!connectionClosed && (bytesRcvd = socket.Receive(rcvBuffer, offset, rcvBuffer.Length - offset, SocketFlags.None)) > 0)
                    {
                        bool rcvOk = false;
                        while (!rcvOk)
                        {
                            int length = rcvBuffer[(int)PacketPositions.length] * 256 * 256 * 256 + rcvBuffer[(int)PacketPositions.length + 1] * 256 * 256 +
                                    rcvBuffer[(int)PacketPositions.length + 2] * 256 + rcvBuffer[(int)PacketPositions.length + 3];
                            if (bytesRcvd + offset >= 4 && (length < (int)PacketPositions.dataStartData || length > rcvBuffer.Length))
                            {
                                // Buffered bytes are discarded so a later Read does not start
                                // parsing from the bad data.
                                offset = 0;
                                throw new ProtocolViolationException("Invalid packet length " + length);
                            }
                            if (bytesRcvd + offset < 4 || length > bytesRcvd + offset)	// we need more packets to build a CAN-message
                            {
                                offset = bytesRcvd + offset;
                                rcvOk = true;
                                break;
                            }
                            switch (rcvBuffer[(int)PacketPositions.command])
                            {
                                case (int)CanCmds.CanPdo:
                                case (int)CanCmds.CanConnectionClosed:
                                case (int)CanCmds.CanHistory:
                                case (int)CanCmds.CanCmd: { 
                                    canMsg = new CanMsg((byte)(rcvBuffer[(int)PacketPositions.adapterStart]));
                                    // Data packets are decoded, while a closing notice carries
                                    // only the error and the timestamp.
                                    if (rcvBuffer[(int)PacketPositions.command] == (int)CanCmds.CanPdo ||
                                        rcvBuffer[(int)PacketPositions.command] == (int)CanCmds.CanHistory ||
                                        rcvBuffer[(int)PacketPositions.command] == (int)CanCmds.CanCmd)
                                    {
                                        buildCanMsg(canMsg, rcvBuffer, length);
                                        canMsg.dateTime = DateTimeShort.toDateTime(rcvBuffer);
                                    }
                                    else
                                    {
                                        canMsg.err = ComErrCodes.ComConnectionClosed;
                                        canMsg.dateTime = DateTimeShort.toDateTime(rcvBuffer);	
                                    }
				                    addCanMsg(canMsg); // for coming reads
                                    break;
                                }
                                case (int)CanCmds.CanInterfaceVersion:
						        {
							        canMsg = new CanMsg((byte)(rcvBuffer[(int)PacketPositions.adapterStart]));
                                    // A matching version is consumed silently; only a mismatch or
                                    // a license failure is queued for the caller.
                                    ComErrCodes checkVersionResult = checkVersion(rcvBuffer, length);
						            if (checkVersionResult != ComErrCodes.ComOk) {
							            canMsg.err = checkVersionResult;
						                addCanMsg(canMsg);
						            }
						            break;
						        }
                                case (int)CanCmds.CanClass: {
							        canMsg = new CanClassMsg((byte)(rcvBuffer[(int)PacketPositions.adapterStart]));
						            buildClassMsg(canMsg, rcvBuffer, length);
                                    addCanMsg(canMsg);
                                    break;
							    }
                                default: {
                                    break;
                                }
                            }
                            // Same leftover handling as HandleServerSide: bytesRcvd becomes the
                            // number of bytes after this packet.
                            bytesRcvd = bytesRcvd - length + offset;
                            offset = 0;
                            if (bytesRcvd == 0)
                            {
                                // The buffer is now empty, so the receive loop is left and queued
                                // messages can be returned instead of blocking on another receive.
                                connectionClosed = true;
                                break;
                            }
                            else
                            {
                                Array.Copy(rcvBuffer, length, restBuffer, 0, bytesRcvd);
                                Array.Copy(restBuffer, rcvBuffer, bytesRcvd);	// repositioning the rest of the packets
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " Read " + ex);
                    // Non-socket exceptions include the packet-length violation and a ring
                    // overflow from addCanMsg, both reported as a closed connection.
                    if (!(ex is SocketException)) {
                        canOutMsg = new CanMsg(0xFF);
                        return ComErrCodes.ComConnectionClosed;
                    }
                    else if(((SocketException)ex).SocketErrorCode == SocketError.TimedOut) {
                        canOutMsg = new CanMsg(0xFF);
                        return ComErrCodes.ComTimeout;
                    } else if ( 
                        ((SocketException)ex).SocketErrorCode == SocketError.ConnectionAborted || 
                        ((SocketException)ex).SocketErrorCode == SocketError.ConnectionRefused || 
                        ((SocketException)ex).SocketErrorCode == SocketError.ConnectionReset) {
                        canOutMsg = new CanMsg(0xFF);
                        return ComErrCodes.ComConnectionClosed;
                    } else {
                        canOutMsg = new CanMsg(0xFF);
                        return ComErrCodes.ComOther;
                    }                
				}
            }

            // Reached when Receive returned 0 with nothing queued, meaning the peer has closed.
            if (!connectionClosed && bytesRcvd == 0 && inCanIdx == outCanIdx)
            {
                canOutMsg = new CanMsg(0xFF);
                return ComErrCodes.ComConnectionClosed;
            }

            if (inCanIdx != outCanIdx)
            {
                canOutMsg = canMsgArray[outCanIdx];
                outCanIdx = incCanIdx(outCanIdx);
				
                return canOutMsg.err;
            }
		
            Console.Out.WriteLine(DateTime.Now + " CanMsg empty");
            throw new ArgumentException("CanMsg empty");
        }

        /// <summary>
        /// Appends to the ring; if the write index then meets the read index the ring is full and
        /// an exception is thrown, which Read turns into ComConnectionClosed.
        /// </summary>
        private void addCanMsg(CanMsg canMsg)
        {
            canMsgArray[inCanIdx] = canMsg;
            inCanIdx = incCanIdx(inCanIdx);
            if (inCanIdx == outCanIdx)
            {
                Console.Out.WriteLine(DateTime.Now + " CanMsgArray overflow");
                throw new ArgumentException("CanMsgArray overflow");
            }
        }

        private bool isEqual (byte[] version, byte[] checkVersion) {

				if (version.Length != checkVersion.Length) {
					return false;
				}
				for (int i = 0; i < version.Length; i++) {
					if (version [i] != checkVersion [i]) {
						return false;
					}
				}
				return true;
		}

        /// <summary>
        /// Copies the payload from offset 17 and compares it with version. Example: a reply of
        /// {8,0,0,1,0,0} differs and has bit 0 of byte 3 set, so it yields ComNoLicense, while
        /// {7,0,0,0,0,0} yields ComInvalidVersion.
        /// </summary>
        private ComErrCodes checkVersion(byte[] rcvBuffer, int length) 
        {
            int len = length - (int)PacketPositions.dataStartData;
			byte[] checkVersion = new byte[len];

			for (int i = 0; i < len; i++) {
				checkVersion[i] = rcvBuffer[(int)PacketPositions.dataStartData + i];
			}

			if (this.isEqual(version, checkVersion))
				return ComErrCodes.ComOk;
			else if ((checkVersion[LICENSE_IDX] & LICENSE_ERR) == LICENSE_ERR)
			    return ComErrCodes.ComNoLicense;
            else
				return ComErrCodes.ComInvalidVersion;
        }

        /// <summary>
        /// Converts the wire flags byte to MSGTYPE bits: 64 set gives 4, else 8; 128 set gives 2,
        /// else 1. Example: flags 0xC0 produce MSGTYPE 6, and flags 0x00 produce 9.
        /// </summary>
        private void buildCanMsg(CanMsg canMsg, byte[] rcvBuffer, int length)
        {
            canMsg.err = ComErrCodes.ComOk;
            canMsg.slaveAdapterId = rcvBuffer[(int)PacketPositions.slaveAdapterStart];
            canMsg.ID = (uint)(rcvBuffer[(int)PacketPositions.dataStart] << 8 |
                        rcvBuffer[(int)PacketPositions.dataStart + 1]);
            canMsg.MSGTYPE = 0;

            if ((rcvBuffer[(int)PacketPositions.dataStart + 2] & 64) != 0)
            {   // REMOTE/DATA
                canMsg.MSGTYPE |= 4;
            }
            else
            {
                canMsg.MSGTYPE |= 8;
            }

            if ((rcvBuffer[(int)PacketPositions.dataStart + 2] & 128) != 0)
            {   // EXTENDED/STANDARD
                canMsg.MSGTYPE |= 2;
            }
            else
            {
                canMsg.MSGTYPE |= 1;
            }

            // DATA is only grown, never shrunk, so LEN rather than DATA.Length gives the payload
            // size; comType is set only for history and command packets.
            canMsg.LEN = length - (int)PacketPositions.dataStartData;
            if (canMsg.LEN > canMsg.DATA.Length)
                canMsg.DATA = new byte[canMsg.LEN];
            switch ((int)rcvBuffer[(int)PacketPositions.command])
            {
                case (int)CanCmds.CanHistory: {
                    canMsg.comType = ComType.ComHistoryMsg;
                    break;
                }
                case (int)CanCmds.CanCmd: {
                    canMsg.comType = ComType.ComCmdMsg;
                    break;
                }
            }
            for (int i = 0; i < canMsg.LEN; i++)
            {
                canMsg.DATA[i] = rcvBuffer[(int)PacketPositions.dataStartData + i];
            }
        }

        /// <summary>
        /// Class messages keep the flags byte unchanged as MSGTYPE and always get a DATA array of
        /// exactly the payload size; LEN is not set here.
        /// </summary>
        private void buildClassMsg(CanMsg canMsg, byte[] rcvBuffer, int length)
        {
            canMsg.err = ComErrCodes.ComOk;
            canMsg.slaveAdapterId = rcvBuffer[(int)PacketPositions.slaveAdapterStart];
            canMsg.ID = (uint)(rcvBuffer[(int)PacketPositions.dataStart] << 8 |
                rcvBuffer[(int)PacketPositions.dataStart + 1]);
            canMsg.MSGTYPE = rcvBuffer[(int)PacketPositions.dataStart + 2];
            int len = length - (int)PacketPositions.dataStartData;
            canMsg.DATA = new byte[len];
            for (int i = 0; i < len; i++)
            {
                canMsg.DATA[i] = rcvBuffer[(int)PacketPositions.dataStartData + i];
            }
        }

        /// <summary>
        /// Maps MSGTYPE bit 4 to flag 64 and bit 2 to flag 128 while keeping the original bits, so
        /// MSGTYPE 6 is sent as 0xC6; buildCanMsg on the receiving side reads only the two high
        /// bits. The command follows comType with CanPdo as default, and a message whose err is
        /// ComConnectionClosed is sent as CanConnectionClosed instead.
        /// </summary>
        public ComErrCodes Write(CanMsg canMsg)
        {
            byte MSG_TYPE = canMsg.MSGTYPE;

            if ((canMsg.MSGTYPE & 4) != 0)
            {   // REMOTE/DATA
                MSG_TYPE |= 64;
            }

            if ((canMsg.MSGTYPE & 2) != 0)
            {   // EXTENDED/STANDARD
                MSG_TYPE |= 128;
            }
            CanCmds cmdType = CanCmds.CanPdo;
            switch (canMsg.comType)
            {
                case ComType.ComHistoryMsg: {
                    cmdType = CanCmds.CanHistory;
                    break;
                }
                case ComType.ComCmdMsg: {
                    cmdType = CanCmds.CanCmd;
                    break;
                }
                case ComType.ComClassMsg: {
                    cmdType = CanCmds.CanClass;
                    break;
                }
                case ComType.ComCanMsg: {
                    break;
                }
            }
            if (canMsg.err == ComErrCodes.ComConnectionClosed) {
                cmdType = CanCmds.CanConnectionClosed;
            }
            return send(cmdType,
                 canMsg.ID, MSG_TYPE , canMsg.DATA, canMsg.LEN, canMsg.dateTime, canMsg.adapterId, canMsg.slaveAdapterId);
        }

        public ComErrCodes RequestStatus()
        {
            return ComErrCodes.ComOk;
        }

        public ComErrCodes Reset()
        {
            return ComErrCodes.ComOk;
        }

		/// <summary>
		/// Builds one packet of 17 + len bytes and writes it with one Send call. Example: 8 data
		/// bytes give a length field of 00 00 00 19 (25). Returns ComConnectionClosed when not open
		/// or when Send throws, and ComDriverErr when fewer bytes than the packet were sent.
		/// </summary>
		private ComErrCodes send(CanCmds cmd, uint cobId, byte byFF, byte[] buf, int len, DateTime dateTime, byte adapterId, byte slaveAdapterId)
        {
            if (!open)
            {
                return ComErrCodes.ComConnectionClosed;
            }
            int pos = (int)PacketPositions.dataStartData;
            byte[] packet = new byte[pos + len];
            packet[(int)PacketPositions.length] = (byte)(packet.Length >> 24);
            packet[(int)PacketPositions.length+1] = (byte)(packet.Length >> 16);
            packet[(int)PacketPositions.length+2] = (byte)(packet.Length >> 8);
            packet[(int)PacketPositions.length+3] = (byte)(packet.Length);
            packet[(int)PacketPositions.adapterStart] = adapterId;
            packet[(int)PacketPositions.slaveAdapterStart] = slaveAdapterId;
			DateTimeShort.insertByteArray(packet,dateTime);
            packet[(int)PacketPositions.command] = (byte)cmd;
            packet[(int)PacketPositions.dataStart] = (byte)(cobId >> 8);
            packet[(int)PacketPositions.dataStart + 1] = ((byte)cobId);
            packet[(int)PacketPositions.dataStart + 2] = byFF;
            for (int i = 0; i < len; i++)
            {
                packet[(int)PacketPositions.dataStartData + i] = buf[i];
            }

            try
            {
                int sentBytes = socket.Send(packet);
				if (sentBytes == packet.Length)
					return ComErrCodes.ComOk;
				else
					return ComErrCodes.ComDriverErr;
            }
			catch (System.ObjectDisposedException ex) { 
                Console.Out.WriteLine(DateTime.Now + " send " + ex );
                return ComErrCodes.ComConnectionClosed;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(DateTime.Now + " send " + ex );
                return ComErrCodes.ComConnectionClosed;
			}
        }

        /// <summary>
        /// Advances a ring index, wrapping 79999 back to 0.
        /// </summary>
        private int incCanIdx(int idx)
        {
            return (++idx % CAN_MSG_SIZE);
        }
    }
}
