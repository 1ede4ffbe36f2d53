/*
 * Drives a CAN gateway over TCP with a line-based ASCII protocol. Open connects, then sends reset,
 * init, filter and start commands, checking the info replies. Write formats one CanMsg as an "M"
 * line. Read parses incoming lines into a ring buffer and hands out one message per call. Received
 * bytes collect in charList, which is cleared after each use, and checkIdx blocks on further reads
 * whenever parsing runs past the data received so far. Read, Write, Reset and the timeout setters
 * need a successful Open first.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ElteBex {
	
	public class CommunicationIXXATCanNet : CommunicationInterface {

		public const int ixxatPort = 19227;
        public const int SOCKET_TIMEOUT = 300000;

		private const int BUF_SIZE = 10000;
		private const int CAN_MSG_SIZE = 10000;
		private byte[] recvBuffer = new byte[BUF_SIZE];
		private byte[] sendBuffer = new byte[BUF_SIZE];

		private Socket socket;

		/// <summary>
		/// Ring buffer: inCanIdx is the next slot to fill, outCanIdx the next to hand out, and
		/// equal indices mean empty. Equality reached right after a write counts as overflow, so at
		/// most 9999 messages can wait.
		/// </summary>
		private CanMsg[] canMsgArray = new CanMsg[CAN_MSG_SIZE];
		private int inCanIdx;
		private int outCanIdx;
		private byte[] outvalue = new byte[10];

		private List<char> charList = new List<char>();

		private bool open = false;
		private string ipAddress;

		private byte[] inValue;
		private byte adapterId;

		/// <summary>
		/// Lays out inValue after the conversion to milliseconds: byte 0 is the on flag, bytes 4 to
		/// 7 hold the time in little-endian order, and byte 8 is the interval. For 2 seconds, 2000
		/// = 0x07D0 gives D0 07 00 00. A cycle of 0 leaves all bytes zero.
		/// </summary>
		public CommunicationIXXATCanNet(byte adapterId, MuxServerCmd.Connection connection, ulong keepAliveCycleSeconds) {
			this.adapterId = adapterId;
			ipAddress = connection.ip;
            inValue = new byte[12];

            keepAliveCycleSeconds *= 1000; // convert seconds to milliseconds
            if (keepAliveCycleSeconds > 0) {
                inValue[0] = 1;                                   // on or off
                for (int i = 0; i < 4; i++)
                {
                    inValue[i + 4] = (byte)((keepAliveCycleSeconds >> (8*i)) & 0xff); // keep-alive time.
                }
                inValue[8] = 1;                                       // interval between keep-alive messages. 
            }
		}

        public byte getAdapterId() {
			return adapterId;
		}

		/// <summary>
		/// Keeps only the low byte of each char, and the string may not exceed BUF_SIZE characters.
		/// A short send is reported by throwing, not by returning a code.
		/// </summary>
		private ComErrCodes send(string str) {
			char[] charArr = str.ToCharArray();
            int byteCount = charArr.Length;
            int i;
		    for (i = 0; i < byteCount; i++) {
				sendBuffer[i] = (byte)charArr[i];
			}
            int sendByteCount = socket.Send(sendBuffer, byteCount, SocketFlags.None);
			if (sendByteCount == byteCount) {
				return ComErrCodes.ComOk;
			}
			Console.Out.WriteLine(DateTime.Now + " send error");
			throw new ArgumentException("send error");
		}

		/// <summary>
		/// One Receive's bytes are appended as chars. Zero bytes, a SocketException (timeouts
		/// included) or a ThreadAbortException become ComConnectionClosed; any other failure
		/// becomes ArgumentException.
		/// </summary>
		private void read(List<char> outBuf) {
			try {
                int recvByteCount = socket.Receive(recvBuffer);
				if (recvByteCount == 0) {
					throw new ComException(ComErrCodes.ComConnectionClosed);
				}
				for (int i = 0; i < recvByteCount; i++) {
					outBuf.Add((char)recvBuffer[i]);
				}
			}
			catch (ComException e) {
				throw e;
			}
			catch (Exception e) {
				Console.Out.WriteLine(DateTime.Now + " " + e);
				if (((e is ThreadAbortException) == false) && ((e is SocketException) == false)) {
					Console.Out.WriteLine(DateTime.Now + " read error");
					throw new ArgumentException("read error");
				} else {
					throw new ComException(ComErrCodes.ComConnectionClosed, e);
				}
			}
		}

		/// <summary>
		/// Checks only that answer starts with expected; a null or empty expected accepts anything.
		/// An answer shorter than expected makes Substring throw.
		/// </summary>
		private void checkReply(string answer, string expected) {
			if ((expected != null) && (expected.Equals("") == false)) {
				string answerSubStr = answer.Substring(0, expected.Length);
				if (expected.Equals(answerSubStr) == false) {
					Console.Out.WriteLine(DateTime.Now + " expected " + expected + " got " + answer);
					throw new ArgumentException("expected " + expected + " got " + answer);
				}
			}
		}

		/// <summary>
		/// Skips whole lines until one starts with 'I' and returns that line including its '\n'.
		/// For "M 1SD 5 \r\nI OK\r\n" it returns "I OK\r\n". Anything after that line is dropped by
		/// the finally block. Only ComException is turned into a return code; other exceptions
		/// reach the caller.
		/// </summary>
		private ComErrCodes getInfoReply(out string str) {
			ComErrCodes rc = ComErrCodes.ComOk;
			str = "";
			int idx = 0;
			try {
				read(charList);
				while (charList[idx] != 'I') {
					while (charList[idx] != '\n') {
						idx++;
						checkIdx(charList, idx);
                    }
					idx++;
					checkIdx(charList, idx);
				}
				int idxStart = idx;
				while (charList[idx] != '\n') {
					idx++;
					checkIdx(charList, idx);
				}
				char[] charArr = new char[idx - idxStart + 1];
				charList.CopyTo(idxStart, charArr, 0, charArr.Length);
                str = new string(charArr);
			}
			catch (ComException e) {
				rc = e.getComErrCode();
			}
			finally {
				charList.Clear();
			}
			return rc;
		}

		/// <summary>
		/// Any failure while connecting or during the command sequence closes the socket and
		/// returns ComDriverErr, an unparsable IP string included. A ThreadAbortException also
		/// closes the socket but leaves the result at ComOk. The reply to the filter command is
		/// read but not compared.
		/// </summary>
		public ComErrCodes Open() {
			ComErrCodes rc = ComErrCodes.ComOk;
            for (int i = 0; i < BUF_SIZE; i++) {
                sendBuffer[i] = (byte)' ';
            }
			charList.Clear();
			try {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.ReceiveTimeout = SOCKET_TIMEOUT;
                socket.SendTimeout = SOCKET_TIMEOUT;
				Console.Out.WriteLine(DateTime.Now + " socket created");
                IPAddress ipAddress = IPAddress.Parse(this.ipAddress);
                socket.Connect(ipAddress, ixxatPort);
				Console.Out.WriteLine(DateTime.Now + " Connected");
				open = true;

				send("c reset\r\n");
				getInfoReply(out string str);
				checkReply(str, "I OK");
				send("c init 50\r\n");
				getInfoReply(out str);
				checkReply(str, "I OK");
				send("c filter disable\r\n");
				getInfoReply(out str);
				send("c start\r\n");
				getInfoReply(out str);
				checkReply(str, "I OK");
			}
			catch (Exception e) {
				if (!(e is ThreadAbortException)) {
					Console.Out.WriteLine(DateTime.Now + " Try connect to " + ipAddress + " " + ixxatPort);
					Console.Out.WriteLine(DateTime.Now + " " + e);
					rc = ComErrCodes.ComDriverErr;
				}
				Close();
			}
			return rc;
		}

		public bool IsOpen() {
			return open;
		}

		public ComErrCodes Close() {
			if (socket != null) {
				try {
					socket.Close();
				} catch (SocketException e) {
					Console.Out.WriteLine(DateTime.Now + " Socket exception: " + e);
				}
			}
            socket = null;
			open = false;
			return ComErrCodes.ComOk;
		}

		/// <summary>
		/// Hex digit in either case to its value: 'b' gives 11. Any other character throws, which
		/// Read reports as ComConnectionClosed.
		/// </summary>
		public static byte charToByte(char c) {
			byte val = 0;
			if ((c >= '0') && (c <= '9')) {
				val = (byte)(c - '0');
			}
			else if ((c >= 'A') && (c <= 'F')) {
				val = (byte)(10 + (byte)(c - 'A'));
			}
			else if ((c >= 'a') && (c <= 'f')) {
				val = (byte)(10 + (byte)(c - 'a'));
			}
			else {
				Console.Out.WriteLine(DateTime.Now + " invalid digit " + c);
				throw new ArgumentException("invalid digit " + c);
			}
			return val;
		}

		private int incCanIdx(int idx) {
			return (idx + 1) % CAN_MSG_SIZE;
		}

		/// <summary>
		/// A ComException yields its own code, including the one raised for a queued message whose
		/// err is set. Any other exception, such as a buffer overflow or a bad hex digit, yields
		/// ComConnectionClosed.
		/// </summary>
		public ComErrCodes Read(out CanMsg canOutMsg) {
			ComErrCodes rc = ComErrCodes.ComOk;
			canOutMsg = new CanMsg(adapterId);
			try {
				getCanMessage(out canOutMsg);
			}
			catch (ComException e) {
				rc = e.getComErrCode();
			}
			catch (Exception e) {
				Console.Out.WriteLine(DateTime.Now + " " + e);
				rc = ComErrCodes.ComConnectionClosed;
			}
			finally {
				charList.Clear();
			}
			return rc;
		}

		/// <summary>
		/// Each read adds at least one byte or throws, so this loop either reaches idx or passes on
		/// ComConnectionClosed.
		/// </summary>
		private void checkIdx(List<char> buf, int idx)
		{
			while (idx >= buf.Count) {
				read(buf);
			}
		}

		/** Parses received data and put it into canMsgArray */
		private void getCanMessage(out CanMsg canOutMsg) {
			// A new chunk is parsed only when the buffer is empty, and each line becomes one
			// CanMsg, error lines included. At the end of a line the inner idx++ steps from '\r'
			// to '\n' and the loop increment moves on, so lines are expected to end with "\r\n".
			int idx = 0;
			if (inCanIdx == outCanIdx) {
				read(charList);
				for (; idx < charList.Count; idx++) {
					CanMsg msg = new CanMsg(adapterId);
					switch (charList[idx]) {
						case 'M': {
							// Skips "M " and then ORs the type letters S, E, D and R into MSGTYPE
							// until a space, ignoring digits.
							idx += 2;
							checkIdx(charList, idx);
							while (charList[idx] != ' ') {
								if ((charList[idx] >= '0') && (charList[idx] <= '9')) {
                                    // unique message number, not evaluated
								}
								else {
									switch (charList[idx]) {
										case 'S': msg.MSGTYPE |= MsgType.MSGTYPE_STANDARD;
										break;
										case 'E': msg.MSGTYPE |= MsgType.MSGTYPE_EXTENDED;
										break;
										case 'D': msg.MSGTYPE |= MsgType.MSGTYPE_DATA;
										break;
										case 'R': msg.MSGTYPE |= MsgType.MSGTYPE_RTR;
										break;
										default:
											while ((charList[idx] != '\r') && (charList[idx] != '\n')) {
												idx++;
												checkIdx(charList, idx);
											}
                                            msg.err = ComErrCodes.ComWrongAnswer;
                                            break;
									}
								}
								idx++;
								checkIdx(charList, idx);
							}
							idx++;
							checkIdx(charList, idx);
							// The ID is accumulated as hex: "1A3" gives 0x1A3 = 419.
							while (charList[idx] != ' ') {
								msg.ID *= 16u;
								msg.ID += charToByte(charList[idx]);
								idx++;
								checkIdx(charList, idx);
							}
							idx++;
							checkIdx(charList, idx);
							// Each space closes one data byte and advances LEN, so "0A 1B \r"
							// gives DATA[0] = 0x0A, DATA[1] = 0x1B and LEN = 2.
							while ((charList[idx] != '\r') && (charList[idx] != '\n')) {
								if (charList[idx] == ' ') {
									msg.LEN++;
								}
								else {
									msg.DATA[msg.LEN] *= 16;
									msg.DATA[msg.LEN] += charToByte(charList[idx]);
								}
								idx++;
								checkIdx(charList, idx);
							}
							break;
						}
						case 'E': {
							idx += 2;
							checkIdx(charList, idx);
							byte status = 0;
							while (charList[idx] != ' ') {
								status *= 16;
								status += charToByte(charList[idx]);
								idx++;
								checkIdx(charList, idx);
							}
							idx++;
							checkIdx(charList, idx);
							string strStatus = "";
							while ((charList[idx] != '\r') && (charList[idx] != '\n')) {
								strStatus += charList[idx];
								idx++;
								checkIdx(charList, idx);
							}
							msg.err = ComErrCodes.ComStatusError;
							break;
						}
						default: {
							while ((charList[idx] != '\r') && (charList[idx] != '\n')) {
								idx++;
								checkIdx(charList, idx);
							}
							msg.err = ComErrCodes.ComWrongAnswer;
							break;
						}
					}
					canMsgArray[inCanIdx] = msg;
					inCanIdx = incCanIdx(inCanIdx);
					if (inCanIdx == outCanIdx) {
						Console.Out.WriteLine(DateTime.Now + " CanMsgArray overflow");
						throw new ArgumentException("CanMsgArray overflow");
					}
					idx++;
					checkIdx(charList, idx);
				}
				charList.Clear();
			}
			// A message flagged with an error is still removed from the buffer before its code is
			// thrown.
			if (inCanIdx != outCanIdx) {
				canOutMsg = canMsgArray[outCanIdx];
				outCanIdx = incCanIdx(outCanIdx);
				if (canOutMsg.err != 0) {
					throw new ComException(canOutMsg.err);
				}
			}
			else {
				Console.Out.WriteLine(DateTime.Now + " CanMsg empty");
				throw new ArgumentException("CanMsg empty");
			}
		}

		/** Send a CAN message. */
		public ComErrCodes Write(CanMsg canMsg) {
			// LEN 2, ID 0x123 and bytes 0xAB, 0x01 give "M SD2 0123 AB 01 \r\n". The type is
			// written as SD whatever MSGTYPE holds.
			string str = "M SD";
			str += string.Format("{0:X} ", canMsg.LEN);
			str += string.Format("{0,4:X4} ", canMsg.ID);
			for (int i = 0; i < canMsg.LEN; i++) {
				str += string.Format("{0,2:X2} ", canMsg.DATA[i]);
			}
			str += "\r\n";
			return send(str);
		}

		/** Check the current Com status
		  */
		public ComErrCodes RequestStatus() {
			return ComErrCodes.ComOk;
		}

        public ComErrCodes Reset()
        {
            // Returns ComDriverErr for any failure, including a socket that is not open or a reply
            // that does not start with "I OK".
            ComErrCodes rc = ComErrCodes.ComOk;
            try
            {
                send("c reset\r\n");
                getInfoReply(out string str);
                checkReply(str, "I OK");
            }
            catch (Exception)
            {
                rc = ComErrCodes.ComDriverErr;
            }
            return rc;
        }

        public void setReceiveTimeout(int msec) {
            socket.ReceiveTimeout = msec;
		}

        public void setSendTimeout(int msec) {
            socket.SendTimeout = msec;
		}

		/** Do nothing */
		public void HandleServerSide(SocketInterface si) {
		}
	}
}
