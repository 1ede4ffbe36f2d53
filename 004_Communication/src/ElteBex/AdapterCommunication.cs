/*
 * Runs the receive loop for one CAN adapter and sends request frames to it. communicate() keeps
 * calling Open on the CommunicationInterface while it reports itself closed. Once open, it reads
 * one message per pass and hands it, with its return code, to the CommunicationHandler together
 * with the decoder, until stop() clears the run flag. The result of the last open is kept in
 * openrc and is read by getOpenrc, requestStatus and closeAll. The broadcastRequestData overloads
 * build a frame with CommunicationHandler.buildMsgHeader and write it with retries. Write either
 * sends a message to the adapter or delivers it locally through the handler.
 */
using System;
using System.Threading;


namespace ElteBex
{
    public class AdapterCommunication
    {

        /// <summary>
        /// Callback that receives the adapter number and whether its connection works; it is called
        /// after each open attempt and when a read reports a closed connection.
        /// </summary>
        public interface ConnectionStateChange
        {
            void setConnectionOk(int nr, bool isOk);
        }

        //******** public constants **************
        public const int CanExpirationSeconds = 300;
        //*******************************************************************************


        // *************** members ******************
        CommunicationInterface ci;
        /// <summary>
        /// Receives every message read and every connection problem; cdi is passed along to it for
        /// decoding.
        /// </summary>
        CommunicationHandler ch;
        CommunicationDecoderInterface cdi;

        // distinguishes the individual CAN adapters
        int instance;

        /// <summary>
        /// Optional; every call through it is guarded against null.
        /// </summary>
        ConnectionStateChange csc;



        /// <summary>
        /// Result of the most recent Open call; changeCommunicationInterface leaves it unchanged
        /// until the loop makes the next open attempt.
        /// </summary>
        ComErrCodes openrc;

        /// <summary>
        /// When set, each successful open sends a StateOutput0 broadcast request.
        /// </summary>
        bool requestDataAtOpen;
        /// <summary>
        /// When set, a failed open also feeds a synthetic ComConnectionClosed message to the
        /// decoder.
        /// </summary>
        bool reportConnectionClosed;
        /// <summary>
        /// Cleared by stop(); communicate() checks it once per loop pass and again after each read.
        /// </summary>
        bool run = true;

        //*******************************************************************************





        //************** methods *******************

        public AdapterCommunication(CommunicationInterface ci, CommunicationHandler ch, CommunicationDecoderInterface cdi,
                                  int instance, ConnectionStateChange csc)
        {
            this.ci = ci;
            this.ch = ch;
            this.cdi = cdi;
            this.instance = instance;
            this.csc = csc;
        }


        /// <summary>
        /// Closes the current interface before replacing it; the receive loop picks up the new one
        /// on its next pass and opens it if it reports itself closed.
        /// </summary>
        public void changeCommunicationInterface(CommunicationInterface ci)
        {

            //  close the old interface - if open..
            this.ci.Close();

            this.ci = ci;

        }

        public void requestDataWhenOpened(bool requestDataAtOpen)
        {

            this.requestDataAtOpen = requestDataAtOpen;
        }

        public void setReportConnectionClosed(bool reportConnectionClosed)
        {
            this.reportConnectionClosed = reportConnectionClosed;
        }


        public ComErrCodes getOpenrc()
        {
            return openrc;
        }


        /// <summary>
        /// Called from communicate() whenever the interface is not open. On failure it reports the
        /// problem and sleeps one second, so a missing adapter is retried about once per second
        /// rather than in a tight loop.
        /// </summary>
        private void openConnection()
        {


            //  open the interface..
            openrc = ci.Open();

            if (csc != null)
            {
                csc.setConnectionOk(instance, (openrc == ComErrCodes.ComOk));
            }


            if (openrc == ComErrCodes.ComOk)
            {
                //if device table is filled on startup, application data should be requested
                if (this.requestDataAtOpen)
                { 
                    broadcastRequestData(CommunicationHandler.MuxPdoFrame.StateOutput0);
                }
            }
            else
            {
                //  handle the connection problem
                handleConnectionProblem();
                
                // after a connection problem, sleep a short period..
                Thread.Sleep(1000);
            }
        }


        public void stop()
        {
            run = false;
        }


        /// <summary>
        /// Does not return until stop() is called, so the calling thread is occupied for the
        /// adapter's whole lifetime. Any exception is written to the console and the loop continues
        /// with the next pass.
        /// </summary>
        public void communicate()
        {


            while (run)
            {


                try
                {
                    if (!ci.IsOpen())
                    {


                        openConnection();

                    }
                    else
                    {

                        CanMsg canMsg;

                        ComErrCodes rc = ci.Read(out canMsg);


                        // A stop() during Read drops the message just read instead of dispatching
                        // it.
                        if (run)
                        {
                            ch.messageReceived(canMsg,
                                              rc, ci, cdi, null);
                            // The handler still receives the ComConnectionClosed code first; the
                            // callback then marks this adapter as down.
                            if (rc == ComErrCodes.ComConnectionClosed && csc != null)
                            {
                                csc.setConnectionOk(instance, false);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(System.DateTime.Now + " communicate " + ex);
                }
            }
        }


        /// <summary>
        /// Returns ComConnectionClosed at once when the interface is closed. The payload is copied
        /// from DATA[2] onward, so LEN is 2 plus its length; for example, a 3-byte cmdData gives
        /// LEN 5 and fills DATA[2] to DATA[4].
        /// </summary>
        public static ComErrCodes broadcastRequestData(CommunicationInterface ci, UInt32 macId, CommunicationHandler.MuxDevId devId,
                                                     int sensorId, CommunicationHandler.MuxPdoFrame muxId, byte[] cmdData)
        {

            // if there is no open com interface, return false..
            if (!ci.IsOpen())
            {
                return ComErrCodes.ComConnectionClosed;
            }

            CanMsg canMsg = new CanMsg(ci.getAdapterId());
            // build the MAC ID
            CommunicationHandler.buildMsgHeader(canMsg, macId, devId, sensorId, muxId);

            if (cmdData != null)
            {
                for (int i = 0; i < cmdData.Length; i++)
                {
                    canMsg.DATA[i + 2] = cmdData[i];
                }
                canMsg.LEN = 2 + cmdData.Length;
            }
            else
            {
                canMsg.LEN = 2;
            }


            // Writes up to 10 times, because attempt is tested before it is incremented and takes
            // the values 0 to 9. Every error other than ComConnectionClosed waits one second, so a
            // stuck adapter delays the caller about 10 seconds before ComConnectionClosed is
            // returned.
            int maxAttempts = 10;
            int attempt = 0;
            try
            {
                while (attempt++ < maxAttempts)
                {

                    ComErrCodes rc = ci.Write(canMsg);
                    if (rc == ComErrCodes.ComOk)
                    {
                        Console.Out.WriteLine(System.DateTime.Now + " Request mac " + macId + " mux " + muxId);
                        return rc;
                    }
                    else
                    {
                        if (rc == ComErrCodes.ComConnectionClosed)
                        {
                            return rc;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(System.DateTime.Now + " initialize connection exception " + ex);
                // An exception from Write is reported as ComWrongAnswer rather than as a
                // connection code.
                return ComErrCodes.ComWrongAnswer;
            }

            return ComErrCodes.ComConnectionClosed;
        }


        /// <summary>
        /// Uses macId 0, VirtualDevId and sensor 0 on the current interface; this overload and the
        /// two below discard the result code.
        /// </summary>
        public void broadcastRequestData(CommunicationHandler.MuxPdoFrame muxId)
        {
            broadcastRequestData(ci, 0, CommunicationHandler.MuxDevId.VirtualDevId, 0, muxId, null);
        }

        public void broadcastRequestData(UInt32 macId, CommunicationHandler.MuxDevId devId, int sensorId, CommunicationHandler.MuxPdoFrame muxId)
        {
            broadcastRequestData(ci, macId, devId, sensorId, muxId, null);
        }

        public void broadcastRequestData(UInt32 macId, CommunicationHandler.MuxDevId devId, int sensorId, CommunicationHandler.MuxPdoFrame muxId, byte[] cmdData)
        {
            broadcastRequestData(ci, macId, devId, sensorId, muxId, cmdData);
        }


        /// <summary>
        /// Tells the handler about the failed interface and, when reportConnectionClosed is set,
        /// passes the decoder a message for an unknown device address whose err is
        /// ComConnectionClosed.
        /// </summary>
        private void handleConnectionProblem()
        {

            // inform about the problem
            ch.connectionProblem(ci);

            // report connection closed message on sender and recevier side
            CanMsg canMsg = new CanMsg(ci.getAdapterId());
            if (reportConnectionClosed)
            {
                canMsg.err = ComErrCodes.ComConnectionClosed;
                cdi.decodeMessage(DeviceAddress.buildUnknownDeviceAddress(), CommunicationHandler.MuxPdoFrame.StateOutput0, canMsg, canMsg.err);
            }
        }


        //  close all
        public void closeAll()
        {
            // Closes only when the last open succeeded; an interface that never opened is left
            // alone.
            if (openrc == ComErrCodes.ComOk)
            {
                ci.Close();
            }
        }

        /// <summary>
        /// Issues a write to the CAN adapter. If the msg-type is localOnly, 
        /// the message is not send to the adatper, but to the internal message handlers.
        /// If the passed sender is != null, the sender is notified.
        /// 
        /// The action and dataFormat values of the CAN-msg are ignored, when the message type
        /// is local only. Command messages, set datafield etc. can only be used from the remote side.
        /// </summary>
        /// <param name="canMsg"></param>
        /// <param name="sender"></param>
        public ComErrCodes Write(CanMsg canMsg, CommunicationInterface sender)
        {

            // Only ComCanMsg reaches the adapter; any other comType goes to the handler as if it
            // had been received with ComOk, and sender is passed along.
            if (canMsg.comType == ComType.ComCanMsg)
            {
                ComErrCodes rc = ci.Write(canMsg);
                return rc;
            }
            else
            {
                ch.messageReceived(canMsg, ComErrCodes.ComOk, ci, cdi, sender);
                return ComErrCodes.ComOk;
            }
        }

        /// <summary>
        /// Queries the adapter only when the interface is open and the last open succeeded. If it
        /// is open but the last open failed, that failure code is returned; if it is closed, the
        /// result is ComConnectionClosed.
        /// </summary>
        public ComErrCodes requestStatus()
        {
            if (ci.IsOpen())
            {
                if (openrc == ComErrCodes.ComOk)
                {
                    return ci.RequestStatus();
                }
                else
                {
                    return openrc;
                }
            } 
            else
            {
                return ComErrCodes.ComConnectionClosed;
            }
        }
        







        //*******************************************************************************
    }
}
