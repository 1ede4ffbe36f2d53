/*
 * Links the console to the server through a CommunicationSocketClient and implements the decoder
 * callbacks that client invokes. Class messages are rebuilt into objects and handed to
 * Form1.panelChanged in the argument slot for their type, with every other slot null. Command
 * messages go to the form's user management. Outgoing messages go through the client's sender.
 */
using System;
using ElteBex;
using static ElteBex.MuxServerCmd;
using static ElteBex.CanClassMsg;

namespace QuabeNex
{
    /// <summary>
    /// The console's link to the server on 127.0.0.1:8326: turns what the server sends into
    /// Form1.panelChanged calls and sends the console's commands.
    /// </summary>
    public class GuiCommunication : CommunicationDecoderInterface
    {
        private Form1 form;
        private MuxGuiActionsInterface guiActions;
        private CommunicationSocketClient client;

        public GuiCommunication(Form1 form, MuxGuiActionsInterface guiActions, AdapterCommunication.ConnectionStateChange csc)
        {
            this.form = form;
            this.guiActions = guiActions;
            // Passes itself as the decoder, so the client calls the decode methods of this object
            // for what it receives.
            client = new CommunicationSocketClient(this, csc);
        }

        public ComErrCodes sendCanMsg(CanMsg canMsg)
        {
            return client.getSender().Write(canMsg);
        }

        public CommunicationInterface getSender()
        {
            return client.getSender();
        }

        public void endCommunication()
        {
            client.terminate();
        }

        public void decodeClassMsg(CanMsg canMsg)
        {
            object obj;
            // The message must really be a CanClassMsg, or the cast throws InvalidCastException. A
            // message whose object cannot be rebuilt is dropped without notice.
            if (((CanClassMsg)canMsg).buildObjectFromClassMsg(out obj) != ComErrCodes.ComOk)
                return;
            // Object types that are not matched, and Cmd objects of other command types, are
            // ignored. A scan result closes the progress dialog only when it is a new scan. An
            // OthersScanning command closes it and shows a fixed text saying a scan is already
            // running.
            Form1.ConsoleCmd none = Form1.ConsoleCmd.CmdNothing;
            if (obj is Options)
                form.panelChanged((Options)obj, null, null, null, null, null, null, none);
            else if (obj is License)
            {
                // The license is passed to the panel even when missing; licenseMissing is then
                // called with an empty text.
                form.panelChanged(null, (License)obj, null, null, null, null, null, none);
                if (!((License)obj).licenseAvailable)
                    guiActions.licenseMissing("");
            }
            else if (obj is StringCmd)
                form.panelChanged(null, null, (StringCmd)obj, null, null, null, null, none);
            else if (obj is ConnectionState)
                form.panelChanged(null, null, null, (ConnectionState)obj, null, null, null, none);
            else if (obj is ScanResult)
                form.panelChanged(null, null, null, null, (ScanResult)obj, null, null,
                    ((ScanResult)obj).scanType == ScanType.NewScan ? Form1.ConsoleCmd.CmdCloseProgress : none);
            else if (obj is Cmd && ((Cmd)obj).cmdType == CanClassMsg.CmdType.OthersScanning)
                form.panelChanged(null, null, null, null, null, "Es läuft bereits ein Scan", null, Form1.ConsoleCmd.CmdCloseProgress);
        }

        public void decodeCmdMsg(CanMsg canMsg, CommunicationInterface ci)
        {
            // The sender ci is passed along with the message.
            form.getUserManagement().decodeCmdMsg(canMsg, ci);
        }

        public bool decodeMessage(DeviceAddress devAddr, CommunicationHandler.MuxPdoFrame muxId, CanMsg canMsg, ComErrCodes rc)
        {
            return true;
        }

        public void decodeHistoryMsg(CanMsg canMsg)
        {
        }
    }
}
