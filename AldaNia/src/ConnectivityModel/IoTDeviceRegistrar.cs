/*
 * Registers devices with an IoT Hub and reads their registry records through the service SDK's
 * RegistryManager, returning each device's id, hub URI and both symmetric keys as an
 * IotDeviceInfo. The registrar builds the RegistryManager and the hub URI once from a connection
 * string, and each lookup then blocks on the async registry call. CreateDevice and GetDeviceInfo
 * log, report to ValidationMonitor when it is running and rethrow failures, while IsDevicePresent
 * logs and reports but answers false.
 */
using AldaNia.SeriLog;
using System;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Result of a registration or lookup; all four values are fixed at construction.
    /// </summary>
    public class IotDeviceInfo
    {
        public string DeviceId { get; private set; }
        public string PrimaryKey { get; private set; }
        public string SecondaryKey { get; private set; }
        public string IoTHubUri { get; private set; }

        public IotDeviceInfo(string deviceId, string iotHubUri, string primaryKey, string secondaryKey)
        {
            DeviceId = deviceId;
            IoTHubUri = iotHubUri;
            PrimaryKey = primaryKey;
            SecondaryKey = secondaryKey;
        }

        public override string ToString()
        {
            return $"Device ID={DeviceId}, Device Key= {PrimaryKey}";
        }
    }

    /// <summary>
    /// The device registrar class has the logic to register an IoT device with an IOT Hub
    /// </summary>
    public class IoTDeviceRegistrar
    {
        readonly string iotHubUri;
        private Microsoft.Azure.Devices.RegistryManager registryManager;
        public string IoTConnectionString { get; private set; }
        private readonly IDWLogger _logger;
        public IoTDeviceRegistrar(IDWLogger logger, string iotConnectionString)
        {
            _logger = logger;
            IoTConnectionString = iotConnectionString;
            // The registry client and the URI placed in results are both derived from this one
            // connection string.
            registryManager = Microsoft.Azure.Devices.RegistryManager.CreateFromConnectionString(iotConnectionString);
            iotHubUri = DataConverter.IotUriFromConnectionString(iotConnectionString);
        }

        public IotDeviceInfo CreateDevice(string deviceId)
        {
            Microsoft.Azure.Devices.Device device = null;
            try
            {
                // Blocking on Result means a registry failure arrives as an AggregateException
                // wrapping the service error, and that wrapper is what gets logged and rethrown.
                device = registryManager.AddDeviceAsync(new Microsoft.Azure.Devices.Device(deviceId)).Result;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception registering device {deviceId} with IoTHub {iotHubUri}, Exception: {ex}");
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(IoTDeviceRegistrar)}.{nameof(CreateDevice)}", ValidationType.IoTRegisterDevice, ValidationResult.UnexpectedException, new[] { "iotHubUri", "deviceId" }, new object[] { iotHubUri, deviceId }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }

                throw;
            }

            // The keys are read from the device the registry returned, since the request device
            // sets none.
            return new IotDeviceInfo(deviceId, iotHubUri, device.Authentication.SymmetricKey.PrimaryKey, device.Authentication.SymmetricKey.SecondaryKey);
        }
        public bool IsDevicePresent(string deviceId)
        {
            bool present = false;
            try
            {
                // For an id the registry does not know the result is null and reading its
                // Authentication throws, so the catch turns an unregistered id into false; a
                // device with an empty primary key also gives false.
                var device = registryManager.GetDeviceAsync(deviceId).Result;
                if (!string.IsNullOrEmpty(device.Authentication.SymmetricKey.PrimaryKey))
                {
                    present = true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception getting device key (IsDevicePresent) for {deviceId} from IoTHub {iotHubUri}, Exception: {ex}");
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(IoTDeviceRegistrar)}.{nameof(IsDevicePresent)}", ValidationType.IoTGetDeviceKey, ValidationResult.UnexpectedException, new[] { "iotHubUri", "deviceId" }, new object[] { iotHubUri, deviceId }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }
            }
            // Lookup failures never escape; each is logged and reported, then folded into the
            // false result.
            return present;
        }
        /// <summary>
        /// Lookup failures, and a device id the hub has not registered, are logged, reported and
        /// rethrown.
        /// </summary>
        public IotDeviceInfo GetDeviceInfo(string deviceId)
        {
            Microsoft.Azure.Devices.Device device = null;
            try
            {
                // The null-coalescing throw gives an unregistered id its own ValbeliaException,
                // which then passes through the same catch as transport errors.
                device = registryManager.GetDeviceAsync(deviceId).Result ?? throw new ValbeliaException($"Device {deviceId} is not registered with IoTHub {iotHubUri}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception getting device key for {deviceId} from IoTHub {iotHubUri}, Exception: {ex}");
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(IoTDeviceRegistrar)}.{nameof(GetDeviceInfo)}", ValidationType.IoTGetDeviceKey, ValidationResult.UnexpectedException, new[] { "iotHubUri", "deviceId" }, new object[] { iotHubUri, deviceId }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }

                throw;
            }
            return new IotDeviceInfo(deviceId, iotHubUri, device.Authentication.SymmetricKey.PrimaryKey, device.Authentication.SymmetricKey.SecondaryKey);
        }
    }
}
