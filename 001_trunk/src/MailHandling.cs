/*
 * Mails each history message that arrives while the mail option is active. CanMsgReceived filters
 * the frame, turns its data into text on the calling thread and hands the SMTP send to a
 * background thread, so the caller does not wait for the mail server. A failed send is caught and
 * written to the console. send builds a fresh client and message from the MailCmd settings on each
 * call and disposes both afterwards.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;

using ElteBex;
using static ElteBex.MuxServerCmd;

namespace QuabeNex
{
    /// <summary>
    /// Mails each history entry the HistoryBuilder hands on, while the mail option is active.
    /// </summary>
    public class MailHandling : SocketInterface
    {
        private Options options;

        public MailHandling(Options options)
        {
            this.options = options;
        }

        public void ConnectionInitialized(Socket socket, int instanceNr)
        {
        }

        public void CanMsgReceived(CanMsg canMsg, int instanceNr, CommunicationInterface sender)
        {
            MailCmd mail = options.mail;
            if (!mail.mailActive || canMsg.comType != ComType.ComHistoryMsg)
                return;
            // The text is built here, before the thread starts, so the thread only uses this
            // string and the MailCmd taken above.
            string text = new HistoryEntry(canMsg.DATA, 0).toText(null);
            Thread mailThread = new Thread(delegate ()
            {
                try
                {
                    send("MMO Historie", text, mail);
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(DateTime.Now + " mail " + ex);
                }
            });
            // A background thread does not keep the process alive at exit, so a mail still being
            // sent may be dropped then.
            mailThread.IsBackground = true;
            mailThread.Start();
        }

        public static void send(string subject, string body, MailCmd mail)
        {
            using (SmtpClient client = new SmtpClient(mail.smtpServer))
            using (MailMessage message = new MailMessage(mail.ownMail, mail.receiverMail, subject, body))
            {
                client.EnableSsl = mail.sslMail;
                // Credentials are only set when a user name is given; an empty name sends without
                // authentication.
                if (mail.serverUserName.Length > 0)
                    client.Credentials = new NetworkCredential(mail.serverUserName, mail.serverPassword);
                client.Send(message);
            }
        }

        public static bool IsMailAddress(string address)
        {
            try
            {
                // A string with a display name and angle brackets parses, but its Address part
                // differs from the whole input, so it is rejected just like unparsable text.
                return new MailAddress(address).Address == address;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
