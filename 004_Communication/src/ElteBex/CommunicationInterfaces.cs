/*
 * Declares the contracts that connect CAN transport adapters, the socket server, message decoders
 * and GUI notifications. CommunicationInterface is the adapter side: open, read, write, reset and
 * status calls each report their result as a ComErrCodes value. SocketInterface is the callback
 * side that receives each message together with an instance number and the adapter that sent it.
 * The smaller interfaces report port, license, location and process events to their callers.
 */
using System;
using System.Net.Sockets;

namespace ElteBex
{
    public interface CommunicationCheckInterface
    {
        bool isOk(CheckType type);
    }

    public enum CheckType : int
    {
        CheckLicense = 0,
    }

    public interface CommunicationInterface
    {
        ComErrCodes Open();
        Boolean IsOpen();
        ComErrCodes Close();

        ComErrCodes Read(out CanMsg canMsg);
        ComErrCodes Write(CanMsg canMsg);

        ComErrCodes RequestStatus();
        ComErrCodes Reset();

        byte getAdapterId();

        /// <summary>
        /// CommunicationSocketServer runs this on a dedicated client thread and passes it the
        /// receiver given to startServer; when it returns or throws, that client's entry is
        /// dropped.
        /// </summary>
        void HandleServerSide(SocketInterface si);
        void setReceiveTimeout(int msec);
        void setSendTimeout(int msec);
    }


    public interface SocketInterface
    {
        void ConnectionInitialized(Socket socket, int instanceNr);
        /// <summary>
        /// The socket server's inner sender implements this by writing the message to every
        /// connected client.
        /// </summary>
        void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender);
    }

    public interface LocationInterface
    {
        String getLocation(DeviceAddress devAddr);
        String getLocationName(DeviceAddress devAddr);
    }

    public interface PortInterface
    {
        void portConnected(CommunicationInterface cs);
        void portAlreadyUsed();
    }

    public interface ProcessInterface
    {
        void terminateConnectionsAndThreads();
    }

    /// <summary>
    /// CommunicationSocketServer accepts only ConnectionSocket and ConnectionVsCom; with any other
    /// value it closes each accepted socket.
    /// </summary>
    public enum ConnectionType : byte
    {
        ConnectionVsCom = 0,
        ConnectionAnaGate = 1,
        ConnectionSocket = 2,
        ConnectionIxxatNet = 3,
        ConnectionPeakUsb = 4,
        ConnectionNone = 5,
    }

    public interface MuxGuiActionsInterface
    {
        void portAlreadyUsed();

        void licenseMissing(String fileName);
    }

    public interface CommunicationDecoderInterface
    {
        bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc);
        void decodeHistoryMsg(CanMsg canMsg);
        void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci);
        void decodeClassMsg(CanMsg canMsg);
    }

    public interface MuxCreatorMessageInterface
    {
        void checkEventBytes(Byte[] events, Byte[] lastEvents, int start, int end, CommunicationHandler.MuxPdoFrame muxId, DeviceAddress devAddr, DateTime dateTime, Byte slaveAdapterId);
        void checkHistoryData(DeviceAddress devAddr, CanMsg canMsg);
        void sendCanMsg(CanMsg canMsg);
    }
}
