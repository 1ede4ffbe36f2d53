/*
 * Keeps the viewer's per-user preferences through ApplicationSettingsBase: a gateway address and
 * several on/off switches. Each property reads and writes the base indexer under a name string
 * that must match a declared setting, or the lookup throws SettingsPropertyNotFoundException.
 */
using System.Configuration;

namespace AWGViewer.Properties
{
    /// <summary>The viewer's user settings.</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Wrapped by Synchronized so the single shared instance, reached through Default, can be
        /// used from several threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default text is converted to the property type; once a user value has been saved, it
        /// is used instead.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string IpGateway1
        {
            get { return (string)this["IpGateway1"]; }
            set { this["IpGateway1"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AlarmSound
        {
            get { return (bool)this["AlarmSound"]; }
            set { this["AlarmSound"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Touch
        {
            get { return (bool)this["Touch"]; }
            set { this["Touch"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EventTargetCurve
        {
            get { return (bool)this["EventTargetCurve"]; }
            set { this["EventTargetCurve"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ExplorerTargetCurve
        {
            get { return (bool)this["ExplorerTargetCurve"]; }
            set { this["ExplorerTargetCurve"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CallUpgrade
        {
            get { return (bool)this["CallUpgrade"]; }
            set { this["CallUpgrade"] = value; }
        }
    }
}
