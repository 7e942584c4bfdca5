/*
 * Acts as one IoT Hub device, identified by a device id and symmetric key, sending device-to-cloud
 * messages and receiving cloud-to-device messages. Each send or receive runs a full cycle under
 * deviceLock: Connect creates a DeviceClient over MQTT, the operation blocks until done, and
 * Disconnect disposes the client in a finally block, so no client outlives one call. The string,
 * JSON and Bravo-typed overloads all funnel into the byte-array SendAsync. Failures are logged,
 * reported to ValidationMonitor when it is running, and rethrown to the caller.
 */
using System;
using System.Text;
using Microsoft.Azure.Devices.Client;
using TransportType = Microsoft.Azure.Devices.Client.TransportType;
using Newtonsoft.Json;
using AldaNia.Model;
using AldaNia.SeriLog;

namespace AldaNia.ConnectivityModel
{
    public class IoTClientImpersonator
    {
        public string DeviceName { get; private set; }
        public string IoTHubUri { get; private set; }
        public string DeviceKey { get; private set; }
        public DeviceClient DeviceClient { get; private set; }
        private readonly IDWLogger _logger;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; it records whether DeviceClient holds an
        /// undisposed client, not whether the hub link is up.
        /// </summary>
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Shared by SendAsync and Receive so two threads cannot interleave their connect, use and
        /// dispose steps on the single DeviceClient property.
        /// </summary>
        private readonly Object deviceLock = new object();
        public IoTClientImpersonator(IDWLogger logger, string iotHubUri, string uniqueId, string deviceKey)
        {
            IoTHubUri = iotHubUri;
            DeviceName = uniqueId;
            DeviceKey = deviceKey;
            IsConnected = false;
            _logger = logger;
        }

        /// <summary>
        /// Disposes only when a client is held, so calls after the first do nothing; the result is
        /// true in every case.
        /// </summary>
        public Boolean Disconnect()
        {
            if (IsConnected)
            {
                DeviceClient.Dispose();
                IsConnected = false;
            }

            return true;
        }

        public Boolean Connect()
        {
            try
            {
                if (!IsConnected)
                {
                    // A call made while already connected skips this and keeps the existing
                    // client.
                    DeviceClient = DeviceClient.Create(IoTHubUri, new DeviceAuthenticationWithRegistrySymmetricKey(DeviceName, DeviceKey), TransportType.Mqtt);
                    IsConnected = true;
                }

                // Logged on every call that does not throw, including calls that found a client
                // already created.
                _logger.LogInfo($"Device {DeviceName} Connected to IOTHub {IoTHubUri}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception connecting device {DeviceName} to IoTHub {IoTHubUri}, Exception: {ex}");
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(IoTClientImpersonator)}.{nameof(Connect)}", ValidationType.IoTConnection, ValidationResult.UnexpectedException, new[] { "IoTHubUri", "DeviceName", "DeviceKey" }, new object[] { IoTHubUri, DeviceName, DeviceKey }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }

                throw;
            }

            return IsConnected;
        }


        void AssertConnection()
        {
            if (!IsConnected)
            {
                throw new DeviceNotConnectedException(DeviceName);
            }
        }

        public void SendAsync(string messageId, byte[] byteArray)
        {
            var message = new Message(byteArray);
            message.ContentEncoding = "utf-16";
            message.MessageId = messageId;

            try
            {
                lock (deviceLock)
                {
                    // Connect sits inside the lock and the send inside try/finally, so the client
                    // is disposed even when the send throws, and the next call starts from a fresh
                    // client.
                    Connect();
                    try
                    {
                        // Blocks until the send task completes, so the method returns only after
                        // the hub call has finished or thrown.
                        DeviceClient.SendEventAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    finally
                    {
                        Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception sending to IoTHub {IoTHubUri} as device {DeviceName} Exception: {ex}");
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(IoTClientImpersonator)}.{nameof(SendAsync)}", ValidationType.IoTSend, ValidationResult.UnexpectedException, new[] { "IoTHubUri", "DeviceName", "DeviceKey", "message" }, new object[] { IoTHubUri, DeviceName, DeviceKey, message }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }
                throw;
            }

            _logger.LogInfo($"Device {DeviceName} sent a message to IOTHub {IoTHubUri}");
        }


        public void SendAsync(string messageId, string jsonData)
        {
            // ASCII encoding gives one byte per character; characters outside ASCII are replaced
            // by '?' before sending.
            SendAsync(messageId, ASCIIEncoding.ASCII.GetBytes(jsonData));
        }


        public void SendBravoTiaAsync(string messageId, d2cMsg_Bravotia bravoTia)
        {
            // Serializes with Json.NET defaults, then sends the text through the ASCII string
            // overload.
            SendAsync(messageId, JsonConvert.SerializeObject(bravoTia));
        }


        public void Send(string messageId, byte[] byteArray)
        {
            SendAsync(messageId, byteArray);
        }


        public void Send(string messageId, string jsonData)
        {
            SendAsync(messageId, jsonData);

        }

        /// <summary>
        /// Sends the bytes from DataConverter rather than JSON, so the payload differs from what
        /// SendBravoTiaAsync sends for the same object.
        /// </summary>
        public void SendBravoTia(string messageId, d2cMsg_Bravotia bravoTia)
        {
            Send(messageId, DataConverter.TypeToByte(bravoTia));

        }

        public Message Receive()
        {
            Message message = null;
            try
            {
                lock (deviceLock)
                {
                    Connect();
                    try
                    {
                        // The configured value is taken as milliseconds, so 5000 gives a
                        // five-second wait; when nothing arrives in that time the result is null
                        // and the method returns null.
                        message = DeviceClient.ReceiveAsync(new TimeSpan(0, 0, 0, 0, AppConfig.ReadDeviceReceiveTimeoutInMS())).ConfigureAwait(false).GetAwaiter().GetResult();

                        if (null != message)
                        {
                            // Completing tells the hub to remove the message from the device
                            // queue; it happens on the same client that received it, before the
                            // finally disposes that client.
                            DeviceClient.CompleteAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                        }
                    }
                    finally
                    {
                        Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception receiving from IoTHub {IoTHubUri} as device {DeviceName} Exception: {ex}");
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(IoTClientImpersonator)}.{nameof(Receive)}", ValidationType.IoTReceive, ValidationResult.UnexpectedException, new[] { "IoTHubUri", "DeviceName", "DeviceKey" }, new object[] { IoTHubUri, DeviceName, DeviceKey }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }
                throw;
            }

            return message;
        }
    }
}
