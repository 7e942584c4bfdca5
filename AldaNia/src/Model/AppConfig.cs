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
        /// The tech data mapping file (CSV: MEAS_ID, MEAS_NAME, SCALE, UNIT, DESCRIPTION); a relative
        /// path is taken beside the program.
        /// </summary>
        public static string ReadBravoTiaMappingFile()
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, Read("BravoTiaMappingFile"));
        }

        /// <summary>
        /// The validation monitor's constraints file (CSV: ValidationType, ValidationResult, Action,
        /// ActionData, RecurrenceCount, ResetEachRecurrence); a relative path is taken beside the program.
        /// </summary>
        public static string ReadValidationConstraintsFile()
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, Read("ValidationConstraintsFile"));
        }

        /// <summary>
        /// The text of the DHCP server's xml settings file, named by DHCPServerXmlFile relative to
        /// the program's folder.
        /// </summary>
        public static string ReadDHCPServerXmlFile()
        {
            return System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, Read("DHCPServerXmlFile")));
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

        /// <summary>
        /// The base address of the SendGrid API (SendGrid's own when the setting is absent).
        /// </summary>
        public static string ReadSendGridHost()
        {
            var host = Read("SendGridHost");
            return host.Length > 0 ? host : "https://api.sendgrid.com";
        }

        /// <summary>
        /// How long one receive from the IoT hub waits for a cloud-to-device message, in milliseconds.
        /// </summary>
        public static int ReadDeviceReceiveTimeoutInMS()
        {
            return int.Parse(Read("DeviceReceiveTimeoutInMS"));
        }

        /// <summary>
        /// The unique id (hex) the Cloud Connection Test uses as its device on the relay and the IoT hub.
        /// </summary>
        public static string ReadDeviceID()
        {
            return Read("DeviceID");
        }

        /// <summary>
        /// The NTP server the Cloud Connection Test queries (host, or host:port).
        /// </summary>
        public static string ReadNTPServerURL()
        {
            return Read("NTPServerURL");
        }

        /// <summary>
        /// The base address of the time API.
        /// </summary>
        public static string ReadTimeAPIBaseURL()
        {
            return Read("TimeAPIBaseURL");
        }

        /// <summary>
        /// The path of the time API's method, relative to its base address.
        /// </summary>
        public static string ReadTimeAPIMethod()
        {
            return Read("TimeAPIMethod");
        }

        /// <summary>
        /// The address of the blob storage file the Cloud Connection Test downloads.
        /// </summary>
        public static string ReadBlobTestUrl()
        {
            return Read("BlobTestUrl");
        }

        /// <summary>
        /// The name of the web-socket relay server (its azurewebsites.net host name).
        /// </summary>
        public static string ReadWebSocketServerName()
        {
            return Read("WebSocketServerName");
        }

        /// <summary>
        /// How many times in all a web-socket connect is tried.
        /// </summary>
        public static int ReadWebSocketRetryCount()
        {
            return int.Parse(Read("WebSocketRetryCount"));
        }

        /// <summary>
        /// The pause between web-socket connect tries, in milliseconds.
        /// </summary>
        public static int ReadWebSocketRetrySleepInMS()
        {
            return int.Parse(Read("WebSocketRetrySleepInMS"));
        }

        /// <summary>
        /// The wait after sending AssocSystem before the second handshake, in milliseconds.
        /// </summary>
        public static int ReadPostAssocSystemValidationWaitInMS()
        {
            return int.Parse(Read("PostAssocSystemValidationWaitInMS"));
        }

        /// <summary>
        /// The interval of the loop that waits for the relay's poke, in milliseconds.
        /// </summary>
        public static int ReadPokeWaitLoopIntervalInMS()
        {
            return int.Parse(Read("PokeWaitLoopIntervalInMS"));
        }

        /// <summary>
        /// How long in all the relay's poke is waited for, in milliseconds.
        /// </summary>
        public static int ReadPokeTotalWaitInMS()
        {
            return int.Parse(Read("PokeTotalWaitInMS"));
        }

        /// <summary>
        /// The physical ports the serial engine is set up with, comma-separated in
        /// SerialEnginePhysicalPorts; empty when the setting names none.
        /// </summary>
        public static string[] ReadSerialEnginePhysicalPorts()
        {
            return Read("SerialEnginePhysicalPorts").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Milliseconds between two rounds of port polling (and of upload progress), from
        /// PortsPollingIntervalInMS; 1000 when it is not set.
        /// </summary>
        public static int ReadPortsPollingIntervalInMS()
        {
            return int.TryParse(Read("PortsPollingIntervalInMS"), out var interval) && interval > 0 ? interval : 1000;
        }

        /// <summary>
        /// The serial engine's register definition file (SerialEngineRegXml), relative to the program;
        /// empty when not set.
        /// </summary>
        public static string ReadSerialEngineRegXml()
        {
            var file = Read("SerialEngineRegXml");
            return file.Length == 0 ? file : System.IO.Path.Combine(AppContext.BaseDirectory, file);
        }

        /// <summary>
        /// The serial engine's debug settings file (SerialEngineDebugXml), relative to the program;
        /// empty when not set.
        /// </summary>
        public static string ReadSerialEngineDebugXml()
        {
            var file = Read("SerialEngineDebugXml");
            return file.Length == 0 ? file : System.IO.Path.Combine(AppContext.BaseDirectory, file);
        }

        /// <summary>
        /// Setting keys of the image downloads, read with ReadAppConfig: the blob storage folder of
        /// the image versions, the config server's secure (per unit) and unsecure config addresses,
        /// and its unsecure port config address.
        /// </summary>
        public const string CLOUDBASEURL = "CloudBaseUrl";
        public const string BASESECURECONFIGIMAGEURL = "BaseSecureConfigImageUrl";
        public const string BASEUNSECURECONFIGIMAGEURL = "BaseUnsecureConfigImageUrl";
        public const string BASEUNSECUREPORTCONFIGIMAGEURL = "BaseUnsecurePortConfigImageUrl";

        /// <summary>
        /// The setting of the given key; empty when absent.
        /// </summary>
        public static string ReadAppConfig(string key)
        {
            return Read(key);
        }

        /// <summary>
        /// The SAS query (from "?") appended to a blob address to download it.
        /// </summary>
        public static string ReadDownloadSAS()
        {
            return Read("DownloadSAS");
        }
    }
}
