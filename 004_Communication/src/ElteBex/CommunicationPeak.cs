/*
 * Implements CommunicationInterface over the PCAN_USB driver wrapper for one adapter id. The open
 * flag is set only by a successful Init and cleared on Close, and IsOpen reports it. Read and
 * Write translate between the driver's TPCANMsg and CanMsg, map each message-type bit, and convert
 * nonzero driver codes into ComErrCodes. The timeout setters are not supported and throw.
 */
using System;


namespace ElteBex
{
    /// <summary>
    /// This class implements the dialogue with a PEAK CAN adapter by means of the
    /// PCAN_USB driver functions.
    /// </summary>
    public class CommunicationPeak : CommunicationInterface
    {
        /// <summary>
        /// Set only by a successful Open; Close clears it before calling the driver, so it reads
        /// false even if the driver close fails.
        /// </summary>
        bool open;
        byte adapterId;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationPeak(byte adapterId)
        {
            this.adapterId = adapterId;
        }

        public byte getAdapterId()
        {
            return adapterId;
        }

        /// <summary>
        /// Any nonzero driver return is reported as ComDriverErr; the specific code is not kept.
        /// </summary>
        public ComErrCodes Open()
        {
            //realisation with peak
            uint rc = PCAN_USB.Init(0x472F, 0);
            if (rc == 0)
            {
                open = true;
                return ComErrCodes.ComOk;
            }
            else
            {
                return ComErrCodes.ComDriverErr;
            }
        }

        public bool IsOpen()
        {
            return open;
        }

        public ComErrCodes Close()
        {
            open = false;
            uint rc = PCAN_USB.Close();
            if (rc == 0)
            {
                return ComErrCodes.ComOk;
            }
            else
            {
                return ComErrCodes.ComDriverErr;
            }
        }

        /// <summary>
        /// Length, id and data are copied before the return code is inspected, so canMsg holds the
        /// driver's buffer contents even when the result is ComReceiverEmpty or an error.
        /// </summary>
        public ComErrCodes Read(out CanMsg canMsg)
        {
            canMsg = new CanMsg(adapterId);
            PCAN_USB.TPCANMsg tMsgOut;
            //read with peak:
            uint rc = PCAN_USB.Read(out tMsgOut);
            //set the return values: (length, data, id on canMsg-object)
            canMsg.LEN = tMsgOut.LEN;
            canMsg.ID = tMsgOut.ID;
            for (int i = 0; i < tMsgOut.LEN; i++)
            {
                canMsg.DATA[i] = tMsgOut.DATA[i];
            }

            // Status 0 means success; 0x20, 0x04 and 0x08 map to receiver-empty and the two bus
            // states, and any other value becomes ComDriverErr.
            switch (rc)
            {
                case 0x0020: return ComErrCodes.ComReceiverEmpty;
                case 0x0004: return ComErrCodes.ComBusLight;
                case 0x0008: return ComErrCodes.ComBusHeavy;
                default:
                    return ComErrCodes.ComDriverErr;
                case 0x0000:
                    //messagetypes are the same - we just need to wipe out those bytes which do not appear in can-adapter
                    //0x01 = RemoteFrame
                    if ((tMsgOut.MSGTYPE & 0x02) == 0x00)
                    {
                        // Driver bit 0x02 clear sets 0x09 in MSGTYPE and set gives 0x0A; driver
                        // 0x01 becomes 0x04 and 0x80 stays 0x80. For example, driver type 0x81
                        // yields 0x09|0x04|0x80 = 0x8D, ORed onto whatever the new CanMsg already
                        // held.
                        canMsg.MSGTYPE |= 0x09;
                    }
                    if ((tMsgOut.MSGTYPE & 0x02) == 0x02)
                    {
                        canMsg.MSGTYPE |= 0x0A;
                    }
                    if ((tMsgOut.MSGTYPE & 0x01) != 0)
                    {
                        canMsg.MSGTYPE |= 0x04;
                    }
                    if ((tMsgOut.MSGTYPE & 0x80) != 0)
                    {
                        canMsg.MSGTYPE |= 0x80;
                    } 
                    return ComErrCodes.ComOk;
            }
        }

        /// <summary>
        /// Reverses the Read mapping: both 0x0A bits set become driver 0x02, 0x04 becomes 0x01 and
        /// 0x80 is kept. For example, MSGTYPE 0x8E gives 0x02|0x01|0x80 = 0x83. The DATA array
        /// itself is handed over, and LEN is cut to a byte.
        /// </summary>
        public ComErrCodes Write(CanMsg canMsg)
        {
            PCAN_USB.TPCANMsg pMsgTmp;
            pMsgTmp.DATA = canMsg.DATA;
            pMsgTmp.LEN = (byte)canMsg.LEN;
            pMsgTmp.ID = canMsg.ID;
            pMsgTmp.MSGTYPE = 0x00;
            //let's take over the msgtype of the canMsg-object
            if ((canMsg.MSGTYPE & 0x09) == 0x09)
            {
                pMsgTmp.MSGTYPE = pMsgTmp.MSGTYPE;
            }
            if ((canMsg.MSGTYPE & 0x0A) == 0x0A)
            {
                pMsgTmp.MSGTYPE |= 0x02;
            }
            //inorder to plot (a=0,b=2,ext=80,rmtFrame=1)
            if ((canMsg.MSGTYPE & 0x04) != 0)
            {
                pMsgTmp.MSGTYPE |= 0x01;
            }
            if ((canMsg.MSGTYPE & 0x80) != 0)
            {
                pMsgTmp.MSGTYPE |= 0x80;
            }
            uint rc;
            rc = PCAN_USB.Write(ref pMsgTmp);

            if (rc == 0)
            {
                return ComErrCodes.ComOk;
            }
            else
            {
                return ComErrCodes.ComDriverErr;
            }
        }

        /// <summary>
        /// Always ComOk; the driver is not queried.
        /// </summary>
        public ComErrCodes RequestStatus()
        {
            return ComErrCodes.ComOk;
        }

        public ComErrCodes Reset()
        {
            uint rc = PCAN_USB.ResetClient();
            if (rc == 0)
            {
                return ComErrCodes.ComOk;
            }
            else
            {
                return ComErrCodes.ComDriverErr;
            }

        }

        /// <summary>
        /// Both timeout setters throw InvalidOperationException, so callers cannot use them with
        /// this interface.
        /// </summary>
        public void setReceiveTimeout(int msec)
        {
            throw new InvalidOperationException("Not implemented for Peak interface");
        }

        public void setSendTimeout(int msec)
        {
            throw new InvalidOperationException("Not implemented for Peak interface");
        }

        public void HandleServerSide(SocketInterface si)
        {
            // do nothing.
        }
    }
}
