/*
 * Reads and writes appSettings entries in an executable's configuration file. Failures are logged
 * through a Log extension and returned as false or an empty string instead of being thrown.
 * GetConfigValue is the exception: it has no catch, so its errors reach the caller.
 */
using System;
using System.Configuration;

namespace Utils
{
    public static class ConfigUtil
    {
        public static string GetConfigValue(string key)
        {
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            return cfa.AppSettings.Settings[key].Value;
        }


        /// <summary>
        /// Updates an existing key or adds a new one, then saves only modified sections. It then
        /// refreshes the cached appSettings section so later reads through
        /// ConfigurationManager.AppSettings see the new value.
        /// </summary>
        public static bool SetConfigValue(string key, string value)
        {
            try
            {
                Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (cfa.AppSettings.Settings[key] != null)
                    cfa.AppSettings.Settings[key].Value = value;
                else
                    cfa.AppSettings.Settings.Add(key, value);
                cfa.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
                return true;
            }
            catch (Exception e)
            {
                e.Log("");
                return false;
            }
        }

        /// <summary>
        /// Get app setting value
        /// </summary>
        public static string GetAppSettingValue(string key)
        {

            try
            {
                // A missing key gives null here; the empty string comes back only when reading
                // throws.
                return ConfigurationManager.AppSettings[key];

            }
            catch (Exception ex)
            {
                ex.Log("");
            }
            return string.Empty;
        }
        public static string GetAppSettingValue( string exePath,string key)
        {

            try
            {
                // Reads the configuration of the executable at exePath. A missing key makes the
                // Value access throw, which is caught and ends as an empty string.
                return ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings[key].Value;

            }
            catch (Exception ex)
            {
                ex.Log("");
            }
            return string.Empty;
        }
    }
}
