using System;
using System.Runtime.InteropServices;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Conversions between the program's values and their text or byte forms.
    /// </summary>
    public static class DataConverter
    {
        /// <summary>
        /// The name of an enum value (its number when the value has no name).
        /// </summary>
        /// <param name="value">The enum value</param>
        /// <returns>The name of the value</returns>
        public static string EnumName(Enum value)
        {
            return Enum.GetName(value.GetType(), value) ?? value.ToString();
        }

        /// <summary>
        /// The marshalled bytes of a struct, in its declared layout (a packed sequential struct gives
        /// its wire form).
        /// </summary>
        /// <param name="obj">The struct</param>
        /// <returns>Marshal.SizeOf(obj) bytes</returns>
        public static byte[] TypeToByte<T>(T obj) where T : struct
        {
            int size = Marshal.SizeOf(obj);
            var bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        /// <summary>
        /// The hub host name (the HostName value) of an IoT hub connection string
        /// "HostName=...;SharedAccessKeyName=...;SharedAccessKey=..."; empty when it has none.
        /// </summary>
        /// <param name="connectionString">The IoT hub connection string</param>
        /// <returns>The HostName value</returns>
        public static string IotUriFromConnectionString(string connectionString)
        {
            foreach (var part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim().Equals("HostName", StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(equals + 1).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The IoT hub connection string of a hub host name and one of its shared access policies.
        /// </summary>
        /// <param name="iotHubUrl">The hub host name</param>
        /// <param name="keyName">The shared access policy name</param>
        /// <param name="key">The policy's key</param>
        /// <returns>"HostName=iotHubUrl;SharedAccessKeyName=keyName;SharedAccessKey=key"</returns>
        public static string MakeIotConnectonString(string iotHubUrl, string keyName, string key)
        {
            return $"HostName={iotHubUrl};SharedAccessKeyName={keyName};SharedAccessKey={key}";
        }
    }
}
