// Stand-in for Microsoft.Azure.Devices (not served here): RegistryManager, Device,
// AuthenticationMechanism and SymmetricKey, only the members the project calls. The registry is
// the one of the in-memory hub named by the connection string's HostName (see InMemoryIoTHub).
using System;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices
{
    public class SymmetricKey
    {
        public string PrimaryKey { get; set; }
        public string SecondaryKey { get; set; }
    }

    public class AuthenticationMechanism
    {
        public SymmetricKey SymmetricKey { get; set; }
    }

    public class Device
    {
        public string Id { get; private set; }
        public AuthenticationMechanism Authentication { get; set; }

        public Device(string id)
        {
            Id = id;
        }
    }

    public class RegistryManager
    {
        private readonly InMemoryIoTHub _hub;

        private RegistryManager(InMemoryIoTHub hub)
        {
            _hub = hub;
        }

        /// <summary>
        /// Reads the hub from the HostName of a "HostName=...;SharedAccessKeyName=...;SharedAccessKey=..."
        /// connection string; the access key is not checked. ArgumentException when HostName is missing.
        /// </summary>
        public static RegistryManager CreateFromConnectionString(string connectionString)
        {
            string hostName = null;
            foreach (var part in (connectionString ?? string.Empty).Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim().Equals("HostName", StringComparison.OrdinalIgnoreCase))
                {
                    hostName = part.Substring(equals + 1).Trim();
                }
            }
            if (string.IsNullOrEmpty(hostName))
            {
                throw new ArgumentException("The IoT hub connection string has no HostName");
            }
            return new RegistryManager(InMemoryIoTHub.ForHost(hostName));
        }

        /// <summary>
        /// Registers the device with newly generated primary and secondary keys and returns it as
        /// registered; the task faults when the id is empty or already registered.
        /// </summary>
        public Task<Device> AddDeviceAsync(Device device)
        {
            try
            {
                if (device == null || string.IsNullOrEmpty(device.Id))
                {
                    throw new ArgumentException("A device needs an id");
                }
                return Task.FromResult(_hub.AddDevice(device.Id));
            }
            catch (Exception ex)
            {
                return Task.FromException<Device>(ex);
            }
        }

        /// <summary>
        /// The registered device, or null when the hub has no device of that id.
        /// </summary>
        public Task<Device> GetDeviceAsync(string deviceId)
        {
            return Task.FromResult(_hub.GetDevice(deviceId ?? string.Empty));
        }
    }
}
