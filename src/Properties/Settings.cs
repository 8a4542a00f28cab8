/*
 * Stores per-user window size and the UsePW switch through .NET application settings. Each
 * property reads and writes its own key in the settings store and falls back to its
 * DefaultSettingValue when no user value has been stored.
 */
using System.Configuration;

namespace SurveyStats.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that calls from several threads are
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public double frmWidth
        {
            get { return (double)this["frmWidth"]; }
            set { this["frmWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("600")]
        public double frmHeight
        {
            get { return (double)this["frmHeight"]; }
            set { this["frmHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UsePW
        {
            get { return (bool)this["UsePW"]; }
            set { this["UsePW"] = value; }
        }
    }
}
