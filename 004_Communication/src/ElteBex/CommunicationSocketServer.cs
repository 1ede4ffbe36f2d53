/*
 * Runs a TCP server that accepts clients on a bound address and port. It wraps each accepted
 * socket in a CommunicationInterface chosen by conType and runs that client on its own background
 * thread. clientValues, guarded by clientsLock, lists the live clients. It is shared with the
 * inner ClientSocketSender, which forwards a CAN message to each client and drops any whose Write
 * reports ComConnectionClosed. startServer launches the accept loop, and terminateServerThread
 * stops it, closes the listening socket, aborts the server thread and closes the client
 * connections.
 */
using System;
using System.IO;
using System.Threading;
using ElteBex;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace ElteBex
{
    public class CommunicationSocketServer
    {
        /// <summary>
        /// Handed out by getSenderInterface; broadcasts instead of receiving, so
        /// ConnectionInitialized does nothing.
        /// </summary>
        private class ClientSocketSender : SocketInterface
        {
            /// <summary>
            /// Reused on each call and cleared first; it collects closed clients so they can be
            /// removed after the loop.
            /// </summary>
            private List<ClientValues> errValues = new List<ClientValues>();

            private Object clientsLock;
            private List<ClientValues> clientValues;

            public ClientSocketSender(Object clientsLock, List<ClientValues> clientValues)
            {
                this.clientsLock = clientsLock;
                this.clientValues = clientValues;
            }

            public void ConnectionInitialized(Socket socket, int instanceNr)
            { }

            /// <summary>
            /// Writes under the lock so the list cannot change while it is enumerated.
            /// </summary>
            public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender)
            {
                ComErrCodes rc;
                lock (clientsLock)
                {
                    errValues.Clear();
                    foreach (ClientValues val in clientValues)
                    {
                        rc = val.cs.Write(canMsg);
                        if (rc == ComErrCodes.ComConnectionClosed)
                        {
                            errValues.Add(val);
                        }
                    }
                }
                // Removal happens after the foreach because changing a List while enumerating it
                // throws; removeClient takes the lock again itself.
                foreach (ClientValues val in errValues)
                {
                    removeClient(val, clientValues, clientsLock);
                }
            }
        }

        /// <summary>
        /// A struct, so Remove and Contains match entries by their thread and cs fields; the copy
        /// passed to a client thread still finds its list entry.
        /// </summary>
        private struct ClientValues
        {
            public Thread thread;
            public CommunicationInterface cs;
        }

        private int port;
        private Thread serverThread;
        private Socket canServerSock;
        private ClientSocketSender css;
        private PortInterface portInterface;
        private CommunicationCheckInterface checkInterface;
        private SocketInterface receiver;
        private String portDescription;
        private IPAddress clientIp;
        private Boolean runServer;
        private ConnectionType conType;

        /// <summary>
        /// Also referenced by css, so additions here are visible to the broadcaster.
        /// </summary>
        private List<ClientValues> clientValues = new List<ClientValues>();
        private object clientsLock = new Object();

        public CommunicationSocketServer(IPAddress clientIp, int port, string portDescription, PortInterface portInterface, CommunicationCheckInterface checkInterface, ConnectionType conType)
        {
            this.clientIp = clientIp;
            this.port = port;
            this.portInterface = portInterface;
            this.checkInterface = checkInterface;
            this.portDescription = portDescription;
            this.conType = conType;
            // Passes this instance's lock and list, so both sides guard the same data.
            css = new ClientSocketSender(clientsLock, clientValues);
        }

        public void startServer(SocketInterface receiver)
        {
            this.receiver = receiver;
            runServer = true;
            // Marked as a background thread, so it does not keep the process alive on exit.
            serverThread = new Thread(ServerThread);
            serverThread.Name = "Socket Server Thread " + portDescription;
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        public SocketInterface getSenderInterface()
        {
            return css;
        }

        public int getNrClients()
        {
            int retVal = 0;
            lock (clientsLock)
            {
                retVal = clientValues.Count;
            }
            return retVal;
        }

        /// <summary>
        /// Closes the connection only if its thread is alive and it is open. A null lockObj means
        /// the list is changed without locking, and a null list means nothing is removed.
        /// Exceptions are logged and swallowed.
        /// </summary>
        private static void removeClient(ClientValues val, List<ClientValues> listValues, Object lockObj)
        {
            try
            {
                if (val.thread.IsAlive && val.cs.IsOpen())
                {
                    val.cs.Close();
                }
                if (listValues != null)
                {
                    if (lockObj != null)
                    {
                        lock (lockObj)
                        {
                            listValues.Remove(val);
                        }
                    }
                    else
                    {
                        listValues.Remove(val);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine(DateTime.Now + " removeClient " + e);
            }
        }

        /// <summary>
        /// Passes a null list so entries are closed but not removed, since removing inside this
        /// foreach would break enumeration.
        /// </summary>
        public void forceCloseClients()
        {
            lock (clientsLock)
            {
                foreach (ClientValues val in clientValues)
                {
                    removeClient(val, null, null);
                }
            }
            System.Console.Out.WriteLine(DateTime.Now + "  Client threads terminated");
        }

        public void terminateServerThread()
        {
            // Cleared before the socket is closed, so the failed Accept does not loop back and
            // bind again.
            runServer = false;
            try
            {
                if (canServerSock != null)
                {
                    // Closing the listening socket makes a blocked Accept throw, which ends the
                    // accept loop.
                    canServerSock.Close();
                    canServerSock = null;
                }
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine(DateTime.Now + " terminate " + e);
            }
            try
            {
                // The current-thread check stops the server thread from aborting itself.
                if (serverThread != null && serverThread.IsAlive && Thread.CurrentThread != serverThread)
                {
                    serverThread.Abort();
                    System.Console.Out.WriteLine(DateTime.Now + " Server aborted");
                }
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine(DateTime.Now + " Server abort exception");
                System.Console.Out.WriteLine(DateTime.Now + " " + e);
            }
            try
            {
                forceCloseClients();
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine(DateTime.Now + " Close clients exception");
                System.Console.Out.WriteLine(DateTime.Now + " " + e);
            }
        }

        public void logThreads(String prefix)
        {
            if(serverThread != null)
                System.Console.Out.WriteLine(DateTime.Now + " " + prefix + " serverThread " + serverThread.IsAlive);
        }

        /// <summary>
        /// The outer loop creates, binds and listens on a fresh socket with a backlog of 3. After
        /// any exception it logs, closes the socket and retries at once while runServer stays true.
        /// </summary>
        private void ServerThread()
        {
            Boolean bCanServerSocket;
            Socket canClientSocket;
            ClientValues clientVal;
            CommunicationInterface ci;
            while (runServer)
            {
                // Tells a failure before Bind succeeded, reported as portAlreadyUsed, apart from
                // later errors.
                bCanServerSocket = false;
                try
                {
                    canServerSock = new Socket(AddressFamily.InterNetwork,
                                              SocketType.Stream,
                                              ProtocolType.Tcp);
                    IPEndPoint ep = new IPEndPoint(clientIp, port);

                    canServerSock.Bind(ep);
                    bCanServerSocket = true;

                    canServerSock.Listen(3);
                    while (runServer)
                    {
                        canClientSocket = canServerSock.Accept();
                        clientVal = new ClientValues();

                        // create an instance of the communication interface
                        ci = null;
                        switch (conType)
                        {
                            case ConnectionType.ConnectionSocket:
                                ci = new CommunicationSocket(canClientSocket, 100000, checkInterface);
                                break;
                            case ConnectionType.ConnectionVsCom:
                                ci = new CommunicationVScomNETCAN(canClientSocket);
                                break;
                            default:
                                System.Console.Out.WriteLine(DateTime.Now + " Interface type not supported by CommunicationSocketServer: " + conType);
                                canClientSocket.Close();
                                continue;
                        }
                        // A 6000 ms send timeout is applied to each client.
                        ci.setSendTimeout(6000);

                        // The thread is started and the entry added under one lock, so a broadcast
                        // never sees a half-built entry. The name uses the count before adding:
                        // the third client is "Nr 2", and numbers can repeat after removals.
                        lock (clientsLock)
                        {
                            clientVal.cs = ci;
                            clientVal.thread = new Thread(ClientThread);
                            clientVal.thread.Name = "Client Thread " + portDescription + " Nr " + clientValues.Count;
                            clientVal.thread.IsBackground = true;
                            clientVal.thread.Start(clientVal);
                            clientValues.Add(clientVal);
                        }
                        // Called outside the lock, so the callback cannot block other users of the
                        // list.
                        portInterface.portConnected(ci);
                    }
                }
                catch (Exception e)
                {
                    System.Console.Out.WriteLine(DateTime.Now + " server exception");
                    System.Console.Out.WriteLine(DateTime.Now + " " + e);
                    if (e is SocketException && !bCanServerSocket && portInterface != null)
                    {
                        portInterface.portAlreadyUsed();
                    }
                    // Copied to a local because terminateServerThread may set the field to null at
                    // the same time.
                    Socket serverSock = canServerSock;
                    if (serverSock != null)
                    {
                        serverSock.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Blocks in HandleServerSide for the life of the connection. Afterwards it removes its own
        /// entry unless the thread was aborted.
        /// </summary>
        private void ClientThread(Object clientObject)
        {
            Exception ecc = null;
            ClientValues clientVals = (ClientValues)clientObject;
            try
            {
                clientVals.cs.HandleServerSide(receiver);
            }
            catch (Exception e)
            {
                ecc = e;
                System.Console.Out.WriteLine(DateTime.Now + " ClientThread " + ecc.ToString());
            }
            finally
            {
                if (!(ecc is ThreadAbortException))
                {
                    lock (clientsLock)
                    {
                        if (clientValues.Contains(clientVals))
                        {
                            clientValues.Remove(clientVals);
                        }
                    }
                }
            }
        }
    }
}
