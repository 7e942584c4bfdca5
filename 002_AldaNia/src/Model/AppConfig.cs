using System;
using System.Configuration;

namespace AldaNia.Model
{
    /// <summary>
    /// Reads the program's settings from the appSettings of App.config.
    /// </summary>
    public static class AppConfig
    {
        private static string Read(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? string.Empty;
        }

        /// <summary>
        /// True when the web API methods that need a login ask the user for one.
        /// </summary>
        public static bool ReadNeedLogin()
        {
            return bool.TryParse(Read("NeedLogin"), out var needLogin) && needLogin;
        }

        /// <summary>
        /// The base address of the back end's web API.
        /// </summary>
        public static string ReadWebApiBaseUrl()
        {
            return Read("WebApiBaseUrl");
        }

        /// <summary>
        /// True when boardConfig is one of the Sapporo board configurations listed, comma-separated,
        /// in SapporoBoardConfigs (decimal, or hex with 0x).
        /// </summary>
        public static bool IsSapporo(uint boardConfig)
        {
            foreach (string item in Read("SapporoBoardConfigs").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                uint listed = item.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? Convert.ToUInt32(item.Substring(2), 16)
                    : uint.Parse(item);
                if (listed == boardConfig)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
