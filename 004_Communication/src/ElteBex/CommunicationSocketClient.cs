/*
 * Connects to a local multiplexer on port 8326 as adapter 0xFF, instance 130, and runs
 * AdapterCommunication's communicate method on a background thread. It exposes the socket for
 * sending and closes it on terminate.
 */
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;

namespace ElteBex
{
    public class CommunicationSocketClient 
    {
		private CommunicationSocket cs = null;
        private Thread comThread = null;

        public CommunicationSocketClient(CommunicationDecoderInterface cdi, AdapterCommunication.ConnectionStateChange csc)
        {
			cs = new CommunicationSocket(0xFF , "127.0.0.1" , 8326 ,  130);	
			CommunicationHandler comHandler = new CommunicationHandler ();
			AdapterCommunication com = new AdapterCommunication (cs, comHandler, cdi, 0, csc);
        	com.requestDataWhenOpened(false);
        	com.setReportConnectionClosed(true);

        	comThread = new Thread (com.communicate);
        	comThread.Name = "Mux Communication Thread";
        	comThread.IsBackground = true;
        	comThread.Start ();
		}    

        public CommunicationInterface getSender()
        {
            return cs;
        }

        /// <summary>
        /// Closing the socket makes a pending receive on the communication thread fail.
        /// </summary>
        public void terminate()
        {
            if (cs != null)
                cs.Close();
        }
    }
}
