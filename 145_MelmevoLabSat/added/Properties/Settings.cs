using System.Configuration;

namespace Melmevo.LabSat.Properties
{
    /// <summary>
    /// User settings of the LabSat library.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Gets or sets the ticks of the last day on which a rental unit enabled recording.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public long LastRunDate
        {
            get { return (long)this["LastRunDate"]; }
            set { this["LastRunDate"] = value; }
        }
    }
}
