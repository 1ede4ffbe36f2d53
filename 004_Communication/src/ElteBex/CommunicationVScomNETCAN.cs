using System;
using System.IO;

namespace ElteBex {

    /// <summary>
    /// Client and server side of a TCP link to a VScom NET-CAN adapter. The adapter speaks a
    /// line-based ASCII protocol where each command ends in CR, and BELL can end an error reply.
    /// One instance serves one socket.
    /// </summary>
    public class CommunicationVScomNETCAN : CommunicationInterface {

        public const int vsComPort = 2001;
        public const int SOCKET_TIMEOUT = 45000;
        public const int BELL = (int)'\u0007';

        private const int BUF_SIZE = 10000;
        private const int CAN_MSG_SIZE = 10000;
        private byte[] recvBuffer = new byte[BUF_SIZE];
        private byte[] sendBuffer = new byte[BUF_SIZE];
        private CanMsg[] canMsgArray = new CanMsg[CAN_MSG_SIZE];
        private System.Net.Sockets.Socket socket;
        private int inCanIdx;
        private int outCanIdx;
        private bool open;
        private int usedPort = vsComPort;
        private string ipAddress;
        private byte[] outvalue = new byte[10];
        private byte[] inValue;
        private byte adapterId;
        private byte adapterState;
        private byte lastAdapterState;
        private System.Collections.Generic.List<Char> charList = new System.Collections.Generic.List<Char>();
        private Object readLock = new Object();
        private Object writeLock = new Object();
        private Object sendLock = new Object();


        /// <summary>
        /// Client side: only stores the target, and Open connects later. usedPort starts at
        /// vsComPort unless setPort is called first.
        /// </summary>
        public CommunicationVScomNETCAN(byte adapterId, MuxServerCmd.Connection connection, ulong keepAliveCycleSeconds) {
            this.adapterId = adapterId;
            this.ipAddress = connection.ip;
            lastAdapterState = 0;
            inValue = new byte[12];
            keepAliveCycleSeconds *= 1000;
            if (keepAliveCycleSeconds > 0) {
                inValue[0] = 1;
                for (int i = 0; i < 4; i++) {
                    inValue[i + 4] = (byte)((keepAliveCycleSeconds >> (8 * i)) & 0xff);
                }
                inValue[8] = 1;
            }


        }
        /// <summary>
        /// Server side: wraps an already accepted socket and counts as open at once. No Reset is
        /// sent, and adapterId keeps its default of 0.
        /// </summary>
        public CommunicationVScomNETCAN(System.Net.Sockets.Socket serverSocket) {
            socket = serverSocket;
            open = true;
        }

        public byte getAdapterId() {
            return adapterId;
        }

        public void setPort(int port) {
            usedPort = port;
        }

        public int getPort() {
            return usedPort;
        }

        private void connectionClosed() {
            Console.Out.WriteLine(DateTime.Now + " Force connection closed");
            Close();
        }
        /// <summary>
        /// A null or empty string is not sent and still counts as success. Only the low byte of
        /// each char goes out, so commands must be ASCII and no longer than BUF_SIZE.
        /// </summary>
        private ComErrCodes send(string str) {
            if (str == null || (str.Length == 0)) {
                return ComErrCodes.ComOk;
            }
            try {
                char[] ca = str.ToCharArray();
                int len = ca.Length;
                int sended;
                // sendBuffer is shared, so filling it and sending must happen under one lock.
                lock (sendLock) {
                    for (int i = 0; i < len; i++) {
                        sendBuffer[i] = (byte)(ca[i]);
                    }
                    sended = socket.Send(sendBuffer, len, System.Net.Sockets.SocketFlags.None);
                }
                // A partial send counts as a broken link, so the socket is closed.
                if (sended != len) {
                    Console.Out.WriteLine(DateTime.Now + " send error");
                    connectionClosed();
                    return ComErrCodes.ComConnectionClosed;
                }
                return ComErrCodes.ComOk;
            } catch (Exception e) {
                Console.Out.WriteLine(DateTime.Now + " sendVS " + e);
                if (e is System.Net.Sockets.SocketException) {
                    connectionClosed();
                }
                return ComErrCodes.ComConnectionClosed;
            }
        }

        /// <summary>
        /// Blocks until some bytes arrive, or until ReceiveTimeout on a socket created by Open. The
        /// received bytes are appended to outBuf as chars and may hold a partial or several
        /// commands.
        /// </summary>
        private void read(System.Collections.Generic.List<Char> outBuf) {
            lock (readLock) {
                try {
                    int received = socket.Receive(recvBuffer);
                    // Zero bytes means the peer closed the connection.
                    if (received == 0) {
                        connectionClosed();
                        throw new ComException(ComErrCodes.ComConnectionClosed);
                    }
                    for (int i = 0; i < received; i++) {
                        outBuf.Add((char)(recvBuffer[i]));
                    }
                } catch (ComException e) {
                    throw e;
                } catch (Exception e) {
                    Console.Out.WriteLine(DateTime.Now + " read " + e);
                    // Exceptions that are neither thread aborts nor socket errors become
                    // ArgumentException. Callers therefore see them apart from a closed
                    // connection.
                    if (!(e is System.Threading.ThreadAbortException) && !(e is System.Net.Sockets.SocketException)) {
                        Console.Out.WriteLine(DateTime.Now + " read error");
                        throw new ArgumentException("read error");
                    }
                    if (e is System.Net.Sockets.SocketException) {
                        connectionClosed();
                    }
                    throw new ComException(ComErrCodes.ComConnectionClosed, e);
                }
            }
        }

        /// <summary>
        /// Prefix match: "\r" as expected accepts any answer that starts with CR. A null or empty
        /// expected always passes.
        /// </summary>
        private bool checkReplyString(string cmd, string expected, string answer) {
            bool status = true;
            if (expected != null && !expected.Equals("")) {
                if ((answer == null) || (answer.Length < expected.Length)) {
                    if (answer == null) {
                        Console.Out.WriteLine(DateTime.Now + " Invalid answer");
                    } else {
                        Console.Out.WriteLine(DateTime.Now + " Invalid answer cmd: " + cmd + " answer expected " + expected + " got " + answer);
                    }
                    status = false;
                    return status;
                }
                string answerCut = answer.Substring(0, expected.Length);
                if (!expected.Equals(answerCut)) {
                    Console.Out.WriteLine(DateTime.Now + " Single cmd: " + cmd + " answer expected " + expected + " got " + answer);
                    status = false;
                }
            }
            return status;
        }

        /// <summary>
        /// Returns false both on a read failure (rc not ComOk) and on an unexpected answer. Callers
        /// must check rc to tell the two apart.
        /// </summary>
        private bool checkReply(string cmd, string expected, out string answer, out ComErrCodes rc) {
            rc = getInfoReply(out answer);
            if (rc != ComErrCodes.ComOk) {
                return false;
            }
            return checkReplyString(cmd, expected, answer);
        }

        /// <summary>
        /// Resends cmd until its answer starts with expected, at most 20 times. After that the link
        /// is closed.
        /// </summary>
        private ComErrCodes sendChecked(string cmd, string expected) {
            int retries = 0;
            string answer = "";
            ComErrCodes rc = ComErrCodes.ComOk;
            do {
                // rc here comes from the previous checkReply. A read that lost the connection ends
                // the retries at once.
                if (rc == ComErrCodes.ComConnectionClosed) {
                    return rc;
                }
                rc = send(cmd);
                if (rc == ComErrCodes.ComConnectionClosed) {
                    return rc;
                }
                retries++;
            } while (!checkReply(cmd, expected, out answer, out rc) && (retries < 20));
            // Running out of retries is reported as a closed connection.
            if (retries >= 20) {
                Console.Out.WriteLine(DateTime.Now + " Error cmd: " + cmd + " answer expected " + expected + " got " + answer);
                connectionClosed();
                return ComErrCodes.ComConnectionClosed;
            }
            return ComErrCodes.ComOk;
        }

        /// <summary>
        /// Reads and drops one reply, used to flush pending answers.
        /// </summary>
        private ComErrCodes delReceivedData() {
            string answer;
            return getInfoReply(out answer);
        }

        /// <summary>
        /// Reads until the buffered data ends in CR or BELL; the returned string keeps that
        /// terminator. A timeout or closed link comes back as the error code with an empty str.
        /// </summary>
        private ComErrCodes getInfoReply(out string str) {
            ComErrCodes rc = ComErrCodes.ComOk;
            str = "";
            int idx = 0;
            try {
                read(charList);
                int startCharListCount = idx;
                // Until a terminator is last, idx moves past the buffered count, which makes
                // checkIdx read another chunk.
                while ((charList[charList.Count - 1] != '\r') && (charList[charList.Count - 1] != (char)BELL)) {
                    idx++;
                    checkIdx(charList, idx);
                }
                char[] buf = new char[charList.Count - startCharListCount];
                charList.CopyTo(startCharListCount, buf, 0, buf.Length);
                str = new string(buf);
            } catch (ComException e) {
                rc = e.getComErrCode();
            } finally {
                // charList is shared with the CAN parser, so it is always emptied here and no
                // reply bytes are left to be parsed as frames.
                charList.Clear();
            }
            return rc;
        }

        public ComErrCodes Open() {
            ComErrCodes rc = ComErrCodes.ComOk;
            for (int i = 0; i < sendBuffer.Length; i++) {
                sendBuffer[i] = (byte)' ';
            }
            charList.Clear();

            try {
                socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                socket.ReceiveTimeout = SOCKET_TIMEOUT;
                socket.SendTimeout = SOCKET_TIMEOUT;
                Console.Out.WriteLine(DateTime.Now + " socket created");
                System.Net.IPAddress ipa = System.Net.IPAddress.Parse(ipAddress);
                socket.Connect(ipa, usedPort);
                Console.Out.WriteLine(DateTime.Now + " Connected to " + ipa + ":" + usedPort);
                // The link counts as open only after the adapter has accepted the full Reset
                // sequence.
                rc = Reset();
                if (rc == ComErrCodes.ComOk) {
                    open = true;
                } else {
                    // A failed Reset delays the return by 10 s, so a caller that retries at once
                    // does not reconnect in a tight loop.
                    System.Threading.Thread.Sleep(10000);
                }
            } catch (Exception e) {
                if (!(e is System.Threading.ThreadAbortException)) {
                    Console.Out.WriteLine(DateTime.Now + " Try connect to " + ipAddress + " " + usedPort);
                    Console.Out.WriteLine(DateTime.Now + " " + e);
                    rc = ComErrCodes.ComDriverErr;
                }
            } finally {
                // Any failure, including an exception, releases the socket here.
                if (open == false) {
                    Close();
                }
            }
            return rc;
        }

        public bool IsOpen() {
            return open;
        }

        /// <summary>
        /// Can be called repeatedly. Shutdown or close errors are only logged, and socket is null
        /// afterwards.
        /// </summary>
        public ComErrCodes Close() {
            if (socket != null) {
                open = false;
                try {
                    socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    socket.Close();
                } catch (Exception e) {
                    Console.Out.WriteLine(DateTime.Now + " Close exception: " + e);
                }
            }
            socket = null;
            open = false;
            return ComErrCodes.ComOk;
        }

        /// <summary>
        /// Converts one hex digit in either case, e.g. 'b' or 'B' gives 11. Any other char throws
        /// ArgumentException.
        /// </summary>
        public static byte charToByte(char c) {
            byte b = 0;
            if ((c >= '0') && (c <= '9')) {
                b = (byte)(c - '0');
            } else if ((c >= 'A') && (c <= 'F')) {
                b = (byte)((byte)(10) + (byte)(c - 'A'));
            } else if ((c >= 'a') && (c <= 'f')) {
                b = (byte)((byte)(10) + (byte)(c - 'a'));
            } else {
                Console.Out.WriteLine(DateTime.Now + " invalid digit " + c);
                throw new ArgumentException("invalid digit " + c);
            }
            return b;
        }

        /// <summary>
        /// Ring index for canMsgArray, e.g. 9999 wraps to 0. Equal in and out indices mean empty,
        /// so at most CAN_MSG_SIZE - 1 messages fit.
        /// </summary>
        private int incCanIdx(int idx) {
            return ((idx + 1) % CAN_MSG_SIZE);
        }

        /// <summary>
        /// Returns the oldest queued frame and blocks reading when none is queued. If the frame
        /// carries an error, canOutMsg still holds that frame and rc is its error code.
        /// </summary>
        public ComErrCodes Read(out CanMsg canOutMsg) {
            ComErrCodes rc = ComErrCodes.ComOk;
            canOutMsg = new CanMsg((byte)adapterId);
            try {
                getCanMessage(out canOutMsg);
            } catch (ComException e) {
                rc = e.getComErrCode();
            } catch (Exception e) {
                Console.Out.WriteLine(DateTime.Now + " readVS " + e);
                if (e is System.Net.Sockets.SocketException) {
                    connectionClosed();
                }
                rc = ComErrCodes.ComConnectionClosed;
            } finally {
                // Bytes left in charList belong to a command whose parse failed. They are dropped
                // so the next call starts at a command boundary.
                if (charList.Count > 0) {
                    Console.Out.WriteLine(DateTime.Now + " charList not empty");
                }
                charList.Clear();
            }
            return rc;
        }

        /// <summary>
        /// Blocks, reading more chunks, until buf holds a char at idx. A command split across TCP
        /// reads is completed this way.
        /// </summary>
        private void checkIdx(System.Collections.Generic.List<Char> buf, int idx) {
            while (idx >= buf.Count) {
                read(buf);
            }
        }

        /// <summary>
        /// Parses only when the queue is empty, then decodes every command in the received data
        /// before returning the first frame. On return idx points at each command's terminator.
        /// </summary>
        private void getCanMessage(out CanMsg canOutMsg) {
            int idx = 0;
            while (inCanIdx == outCanIdx) {
                read(charList);
                for (; idx < charList.Count; idx++) {
                    // convert ASCII to binary
                    bool canCmd = false;
                    CanMsg msg = new CanMsg((byte)adapterId);
                    switch (charList[idx]) {
                        // Data frame: 't' is followed by 3 hex ID digits and 'T' by 8, then one
                        // hex length digit, two hex digits per byte, then CR. E.g. "t1232AABB\r"
                        // gives ID 0x123, LEN 2, DATA {0xAA, 0xBB}.
                        case 'T':
                        case 't':
                            canCmd = true;
                            int idByteLen = 0;
                            if (charList[idx] == 't') {
                                msg.MSGTYPE = 1;
                                idByteLen = 3;
                            } else {
                                msg.MSGTYPE = 2;
                                idByteLen = 8;
                            }
                            // 0x08 marks a data frame, 0x04 a remote frame. The low value is 1 for
                            // 't'/'r' and 2 for 'T'/'R'.
                            msg.MSGTYPE |= 0x08;
                            idx++;
                            checkIdx(charList, idx);
                            // workaround bug in CANServer
                            if (charList[idx] == 't') {
                                Console.Out.WriteLine(DateTime.Now + " Found Invalid double t, idx " + idx + " count " + charList.Count);
                                idx++;
                                checkIdx(charList, idx);
                            }
                            for (int i = 0; i < idByteLen; i++) {
                                msg.ID <<= 4;
                                msg.ID += charToByte(charList[idx]);
                                idx++;
                                checkIdx(charList, idx);
                            }
                            msg.LEN += charToByte(charList[idx]);
                            idx++;
                            checkIdx(charList, idx);
                            // LEN comes from one hex digit, so it can exceed DATA.Length.
                            for (int i = 0; i < msg.LEN; i++) {
                                if (i < msg.DATA.Length) {
                                    msg.DATA[i] = charToByte(charList[idx]);
                                    msg.DATA[i] <<= 4;
                                    idx++;
                                    checkIdx(charList, idx);
                                    msg.DATA[i] += charToByte(charList[idx]);
                                    idx++;
                                    checkIdx(charList, idx);
                                } else {
                                    // Excess bytes are still consumed to stay in step with the
                                    // stream, and the frame is marked ComStatusError.
                                    charToByte(charList[idx]);
                                    idx++;
                                    checkIdx(charList, idx);
                                    charToByte(charList[idx]);
                                    idx++;
                                    checkIdx(charList, idx);
                                    msg.err = ComErrCodes.ComStatusError;
                                }
                            }
                            if (charList[idx] != (char)0x0d) {
                                msg.err = ComErrCodes.ComStatusError;
                            }
                            break;
                        case 'R':
                        case 'r':
                            canCmd = true;
                            int idByteLen1 = 0;
                            if (charList[idx] == 'r') {
                                msg.MSGTYPE = 1;
                                idByteLen1 = 3;
                            } else {
                                msg.MSGTYPE = 2;
                                idByteLen1 = 8;
                            }
                            // Remote frame: same ID and length fields as a data frame, but no data
                            // bytes follow.
                            msg.MSGTYPE |= 0x04;
                            idx++;
                            checkIdx(charList, idx);
                            for (int i = 0; i < idByteLen1; i++) {
                                msg.ID <<= 4;
                                msg.ID += charToByte(charList[idx]);
                                idx++;
                                checkIdx(charList, idx);
                            }
                            msg.LEN += charToByte(charList[idx]);
                            idx++;
                            checkIdx(charList, idx);
                            if (charList[idx] != (char)0x0d) {
                                msg.err = ComErrCodes.ComStatusError;
                            }
                            break;
                        case 'Z':
                        case 'z':
                            idx++;
                            checkIdx(charList, idx);
                            if (charList[idx] != (char)0x0d) {
                                msg.err = ComErrCodes.ComStatusError;
                            }
                            break;
                        // Status reply to RequestStatus: two hex digits into adapterState. The
                        // value is only logged when it is nonzero and differs from the last logged
                        // one.
                        case 'F':
                            idx++;
                            checkIdx(charList, idx);
                            adapterState = charToByte(charList[idx]);
                            adapterState <<= 4;
                            idx++;
                            checkIdx(charList, idx);
                            adapterState += charToByte(charList[idx]);
                            if ((adapterState != 0) && (adapterState != lastAdapterState)) {
                                Console.Out.WriteLine(DateTime.Now + " adapterState " + adapterState);
                                lastAdapterState = adapterState;
                            }
                            idx++;
                            checkIdx(charList, idx);
                            if (charList[idx] != (char)0x0d) {
                                msg.err = ComErrCodes.ComStatusError;
                            }
                            break;
                        case (char)0x0d:
                            break;
                        case (char)BELL:
                            break;
                        default:
                            // Unknown command: skip to its CR or BELL. It is not queued.
                            do {
                                idx++;
                                checkIdx(charList, idx);
                            } while ((charList[idx] != (char)0x0d) && (charList[idx] != (char)BELL));
                            msg.err = ComErrCodes.ComWrongAnswer;
                            break;
                    }

                    // Only T/t/R/r frames are queued. Status, 'Z' and terminator-only input are
                    // consumed without a result.
                    if (canCmd) {
                        // enqueue received message
                        canMsgArray[inCanIdx] = msg;
                        inCanIdx = incCanIdx(inCanIdx);
                        // Reaching outCanIdx after an insert would make the full ring look empty,
                        // so the batch is aborted instead.
                        if (inCanIdx == outCanIdx) {
                            Console.Out.WriteLine(DateTime.Now + " CanMsgArray overflow");
                            throw new ArgumentException("CanMsgArray overflow");
                        }
                    }

                    // Each command is expected to end exactly at its own CR.
                    if (charList[idx] != '\r') {
                        Console.Out.WriteLine(DateTime.Now + " CAN cmd without END mark");
                    }
                }
                // end of received can commands
                charList.Clear();
                idx = 0;
            }
            // The batch may have held only non-frame commands, leaving the queue empty.
            if (inCanIdx != outCanIdx) {
                canOutMsg = canMsgArray[outCanIdx];
                outCanIdx = incCanIdx(outCanIdx);
                // The frame is already dequeued, so an erroneous frame is reported once and not
                // retried.
                if (canOutMsg.err != ComErrCodes.ComOk) {
                    throw new ComException(canOutMsg.err);
                }
            } else {
                Console.Out.WriteLine(DateTime.Now + " CanMsg empty");
                throw new ArgumentException("CanMsg empty");
            }
        }

        /// <summary>
        /// Always sends a standard-ID data frame. E.g. ID 0x1A, LEN 2, DATA {0x01, 0xFF} gives
        /// "t01A201FF\r". IDs above 0xFFF produce more than 3 digits, and LEN above 15 more than
        /// one.
        /// </summary>
        public ComErrCodes Write(CanMsg canMsg) {
            lock (writeLock) {
                if (!open) {
                    return ComErrCodes.ComNotOpen;
                }

                // Create output string
                string s = "t";
                s += String.Format("{0,3:X3}", canMsg.ID);
                s += String.Format("{0:X}", canMsg.LEN);
                for (int i = 0; i < canMsg.LEN; i++) {
                    s += String.Format("{0,2:X2}", canMsg.DATA[i]);
                }
                s += "\r";
                return send(s);
            }
        }

        /// <summary>
        /// Sends "C\r" ten times, reading one reply after each, to close the channel and drain
        /// stale replies. A closed link stops it early.
        /// </summary>
        private void closeSave() {
            // correct answer goes unchecked
            ComErrCodes rc = ComErrCodes.ComOk;
            for (int i = 0; i < 10; i++) {
                rc = send("C\r");
                if (rc == ComErrCodes.ComConnectionClosed) {
                    return;
                }
                rc = delReceivedData();
                if (rc == ComErrCodes.ComConnectionClosed) {
                    return;
                }
            }
        }

        /// <summary>
        /// Runs after every connect. The S2, Z0 and O commands must each be answered with a reply
        /// starting with CR before the next is sent. The first failing code is returned.
        /// </summary>
        public ComErrCodes Reset() {
            // try to close channel (BELLs can occur) and delete received data
            closeSave();
            ComErrCodes rc = sendChecked("S2\r", "\r");
            if (rc != ComErrCodes.ComOk) {
                return rc;
            }
            rc = sendChecked("Z0\r", "\r");
            if (rc != ComErrCodes.ComOk) {
                return rc;
            }
            rc = sendChecked("O\r", "\r");
            if (rc != ComErrCodes.ComOk) {
                return rc;
            }
            return rc;
        }

        /// <summary>
        /// The reply comes back as an 'F' command and is consumed by the CAN reader, not here.
        /// </summary>
        public ComErrCodes RequestStatus() {
            return send("F\r");
        }

        /// <summary>
        /// Needs a socket: after Close, socket is null and this throws.
        /// </summary>
        public void setReceiveTimeout(int msec) {
            socket.ReceiveTimeout = msec;
        }

        public void setSendTimeout(int msec) {
            socket.SendTimeout = msec;
        }

        /// <summary>
        /// Serves one client until any exception, e.g. a closed link or an invalid hex digit, and
        /// then returns. Every parsed command is answered with a single CR.
        /// </summary>
        public void HandleServerSide(SocketInterface si) {
            try {
                int idx = 0;
                while (true) {
                    read(charList);
                    for (; idx < charList.Count; idx++) {
                        // convert ASCII to binary
                        bool canCmd = false;
                        CanMsg msg = new CanMsg((byte)adapterId);
                        switch (charList[idx]) {
                            case 'T':
                            case 't':
                                canCmd = true;
                                int idByteLen = 0;
                                if (charList[idx] == 't') {
                                    msg.MSGTYPE = 1;
                                    idByteLen = 3;
                                } else {
                                    msg.MSGTYPE = 2;
                                    idByteLen = 8;
                                }
                                msg.MSGTYPE |= 0x08;
                                idx++;
                                checkIdx(charList, idx);
                                for (int i = 0; i < idByteLen; i++) {
                                    msg.ID <<= 4;
                                    msg.ID += charToByte(charList[idx]);
                                    idx++;
                                    checkIdx(charList, idx);
                                }
                                msg.LEN += charToByte(charList[idx]);
                                idx++;
                                checkIdx(charList, idx);
                                for (int i = 0; i < msg.LEN; i++) {
                                    if (i < msg.DATA.Length) {
                                        msg.DATA[i] = charToByte(charList[idx]);
                                        msg.DATA[i] <<= 4;
                                        idx++;
                                        checkIdx(charList, idx);
                                        msg.DATA[i] += charToByte(charList[idx]);
                                        idx++;
                                        checkIdx(charList, idx);
                                    } else {
                                        charToByte(charList[idx]);
                                        idx++;
                                        checkIdx(charList, idx);
                                        charToByte(charList[idx]);
                                        idx++;
                                        checkIdx(charList, idx);
                                        msg.err = ComErrCodes.ComStatusError;
                                    }
                                }
                                if (charList[idx] != (char)0x0d) {
                                    msg.err = ComErrCodes.ComStatusError;
                                }
                                // Data frames go to si even when marked with an error, and every
                                // frame is passed with 0 as its second argument.
                                si.CanMsgReceived(msg, 0, this);
                                break;
                            // Remote frames are parsed only to stay in step with the stream and
                            // are not passed to si.
                            case 'R':
                            case 'r':
                                canCmd = true;
                                int idByteLen1 = 0;
                                if (charList[idx] == 'r') {
                                    msg.MSGTYPE = 1;
                                    idByteLen1 = 3;
                                } else {
                                    msg.MSGTYPE = 2;
                                    idByteLen1 = 8;
                                }
                                msg.MSGTYPE |= 0x04;
                                idx++;
                                checkIdx(charList, idx);
                                for (int i = 0; i < idByteLen1; i++) {
                                    msg.ID <<= 4;
                                    msg.ID += charToByte(charList[idx]);
                                    idx++;
                                    checkIdx(charList, idx);
                                }
                                msg.LEN += charToByte(charList[idx]);
                                idx++;
                                checkIdx(charList, idx);
                                if (charList[idx] != (char)0x0d) {
                                    msg.err = ComErrCodes.ComStatusError;
                                }
                                break;
                            // Commands with no argument: the next char must be CR.
                            case 'C':
                            case 'c':
                            case 'O':
                            case 'o':
                            case 'F':
                            case 'f':
                                idx++;
                                checkIdx(charList, idx);
                                if (charList[idx] != (char)0x0d) {
                                    msg.err = ComErrCodes.ComStatusError;
                                }
                                break;
                            // Commands with one argument char, which is skipped unchecked. The
                            // char after it must be CR.
                            case 'S':
                            case 's':
                            case 'Z':
                            case 'z':
                                idx++;
                                checkIdx(charList, idx);
                                idx++;
                                checkIdx(charList, idx);
                                if (charList[idx] != (char)0x0d) {
                                    msg.err = ComErrCodes.ComStatusError;
                                }
                                break;
                            case (char)0x0d:
                                break;
                            case (char)BELL:
                                break;
                            default:
                                do {
                                    idx++;
                                    checkIdx(charList, idx);
                                } while ((charList[idx] != (char)0x0d) && (charList[idx] != (char)BELL));
                                msg.err = ComErrCodes.ComWrongAnswer;
                                break;
                        }
                        // 'answer' for success
                        send("\r");

                        if (charList[idx] != '\r') {
                            Console.Out.WriteLine(DateTime.Now + " No END mark at server received cmd");
                        }

                    }
                    // end of received can commands
                    charList.Clear();
                    idx = 0;
                }
            } catch (Exception e) {
                Console.Out.WriteLine(DateTime.Now + " HandleServerSideVS " + e);
            }
        }
    }
}
