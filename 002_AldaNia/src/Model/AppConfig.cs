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
        /// The base address of the SendGrid API (SendGrid's own when the setting is absent).
        /// </summary>
        public static string ReadSendGridHost()
        {
            var host = Read("SendGridHost");
            return host.Length > 0 ? host : "https://api.sendgrid.com";
        }
    }
}
