/*
 * Builds the tray icon's menu with entries to reopen the window, toggle autostart and close the
 * window. A double click on the icon also reopens the window. After each change, the autostart
 * check mark is read back from Autostart rather than set from the request.
 */
using System;
using System.Windows.Forms;
using ElteBex;

namespace AWGViewer
{
    /// <summary>The menu of the viewer's tray icon: restore the window, autostart, exit.</summary>
    public class TrayContextMenuStrip : ContextMenuStrip
    {
        private Form form;
        private ToolStripMenuItem autoStartItem = new ToolStripMenuItem("Autostart");
        /// <summary>
        /// Set by each handleAutoStart call; before the first one, clicks use the enum's default
        /// value.
        /// </summary>
        private Autostart.RegPathType regPath;

        public TrayContextMenuStrip(Form form, NotifyIcon notifyIcon)
        {
            this.form = form;
            Items.Add("Öffnen", null, delegate { recoverApplication(); });
            // regPath is read when the item is clicked, not when the handler is wired, so the
            // latest handleAutoStart path applies.
            autoStartItem.Click += delegate { handleAutoStart(!autoStartItem.Checked, regPath); };
            Items.Add(autoStartItem);
            Items.Add("Beenden", null, delegate { form.Close(); });
            notifyIcon.DoubleClick += delegate { recoverApplication(); };
        }

        /// <summary>Shows whether the viewer starts with the user's session.</summary>
        public void handleAutoStart(Autostart.RegPathType regPath)
        {
            this.regPath = regPath;
            autoStartItem.Checked = Autostart.isRegisteredForAutostart(regPath);
        }

        public void handleAutoStart(bool autoStart, Autostart.RegPathType regPath)
        {
            this.regPath = regPath;
            Autostart.checkAutoStart(autoStart, regPath);
            // Rereads the registration, so the check mark shows what Autostart reports even if the
            // change did not take effect.
            autoStartItem.Checked = Autostart.isRegisteredForAutostart(regPath);
        }

        /// <summary>Brings the window back from the tray or the task bar.</summary>
        public void recoverApplication()
        {
            // Show comes first so a hidden window becomes visible; a minimized one is then
            // restored before Activate brings it to the front.
            form.Show();
            if (form.WindowState == FormWindowState.Minimized)
                form.WindowState = FormWindowState.Normal;
            form.Activate();
        }
    }
}
