/*
 * Runs the server as a Windows service: OnStart creates a MuxSrv and passes this object as its
 * callback, and OnStop or a port conflict tears it down through stopService. Progress and errors
 * go to the service event log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;

using QuabeNex;
using ElteBex;
using EASUtil;

namespace CylaRa
{
    public class Service1 : ServiceBase, MuxGuiActionsInterface
    {
        private MuxSrv muxSrv;
        private IContainer components;

        public Service1()
        {
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            EventLog.WriteEntry("CALBEMEX 90-MMO-09 Dienst starting", EventLogEntryType.Information);
            // MuxSrv gets this service as its MuxGuiActionsInterface, so it can call
            // portAlreadyUsed and licenseMissing below.
            muxSrv = new MuxSrv(this);
            EventLog.WriteEntry("CALBEMEX 90-MMO-09 Dienst started", EventLogEntryType.Information);
        }

        /// <summary>
        /// Shared by OnStop and portAlreadyUsed. A termination exception is logged, not rethrown.
        /// The reference is cleared in every case, so a second call skips termination and only
        /// logs.
        /// </summary>
        private void stopService()
        {
            try
            {
                if (muxSrv != null)
                {
                    muxSrv.terminateConnectionsAndThreads();
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Error stopping " + ex.ToString(), EventLogEntryType.Error);
            }
            muxSrv = null;
            EventLog.WriteEntry("MMO Service stopped");
        }

        protected override void OnStop()
        {
            stopService();
        }

        public void portAlreadyUsed()
        {
            EventLog.WriteEntry("MMO Service Port already used, deactivating", EventLogEntryType.Error);
            stopService();
        }

        /// <summary>
        /// Only logs the problem; nothing is stopped here.
        /// </summary>
        public void licenseMissing(String fileName)
        {
            EventLog.WriteEntry("Missing/Invalid license " + fileName + ", please retrieve license !!!", EventLogEntryType.Error);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Calbemex MMO Service";
        }
    }
}
