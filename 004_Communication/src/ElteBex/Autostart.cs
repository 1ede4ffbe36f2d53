/*
 * Keeps a value under the Windows Run key of HKCU or HKLM in line with a wanted autostart setting.
 * checkAutoStart reads the value named after the executable's file name and writes or deletes it
 * only when its presence differs from the wanted flag. The value data is always the full
 * executable path. A missing Run key counts as not registered, and registering then does nothing.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ElteBex
{
    public class Autostart
    {
        public enum RegPathType
        {
            CurrentUser,
            LocalMachine,
        }

        private const string AUTOSTART_REGISTRY_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// Keeps the text after the last backslash, e.g. "C:\Apps\Tool.exe" gives "Tool.exe"; with
        /// no backslash LastIndexOf returns -1 and the whole path is kept.
        /// </summary>
        public static String getExecutableName()
        {
            String exname = Application.ExecutablePath;
            int pos = exname.LastIndexOf('\\');
            String retVal = exname.Substring(pos + 1);
            return retVal;
        }

        private static RegistryKey getRegistrykey(RegPathType type)
        {
            switch (type)
            {
                case RegPathType.LocalMachine: return Registry.LocalMachine;
                case RegPathType.CurrentUser: return Registry.CurrentUser;
                // Only reached when an undefined number is cast to RegPathType.
                default: throw new InvalidOperationException("Invalid RegPathType " + type);
            }
        }

        private static void registerForAutostart(bool bRegister, RegPathType regPathType)
        {
            String app = getExecutableName();
            registerForAutostart(bRegister, app, regPathType);
        }

        private static void registerForAutostart(bool bRegister, String applicationName, RegPathType regPathType)
        {
            // Opened writable; the using block disposes only the subkey, not the shared hive root.
            using (RegistryKey rkApp = getRegistrykey(regPathType).OpenSubKey(AUTOSTART_REGISTRY_KEY, true))
            {
                if (rkApp != null)
                {
                    if (bRegister)
                    {
                        rkApp.SetValue(applicationName, Application.ExecutablePath, RegistryValueKind.String);
                    }
                    else
                    {
                        // Passing false means an absent value is not an error.
                        rkApp.DeleteValue(applicationName, false);
                    }
                }
            }
        }

        public static bool isRegisteredForAutostart(RegPathType regPathType)
        {
            String app = getExecutableName();
            return isRegisteredForAutostart(app, regPathType);
        }

        private static bool isRegisteredForAutostart(String applicationName, RegPathType regPathType)
        {
            Object o = null;
            using (RegistryKey rkApp = getRegistrykey(regPathType).OpenSubKey(AUTOSTART_REGISTRY_KEY, false))
            {
                if (rkApp != null)
                {
                    o = rkApp.GetValue(applicationName);
                }
            }
            // Any stored value, even an empty string, counts as registered.
            return o != null;
        }

        public static void checkAutoStart(bool autoStart, RegPathType regPathType)
        {
            // Writing only on a mismatch leaves the registry untouched when it already matches.
            if (isRegisteredForAutostart(regPathType) != autoStart)
            {
                registerForAutostart(autoStart, regPathType);
            }
        }
    }
}
