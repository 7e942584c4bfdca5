// Stand-in for Microsoft.Azure.Devices.Client (not served here): DeviceClient, Message,
// DeviceAuthenticationWithRegistrySymmetricKey and TransportType, only the members the project
// calls. A client talks to the in-memory hub of its host name (see InMemoryIoTHub).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Mqtt
    }

    public class DeviceAuthenticationWithRegistrySymmetricKey
    {
        public string DeviceId { get; private set; }
        public string Key { get; private set; }

        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            DeviceId = deviceId;
            Key = key;
        }
    }

    public class Message
    {
        private readonly byte[] _body;

        public string ContentEncoding { get; set; }
        public string MessageId { get; set; }
        /// <summary>
        /// The body, read from its start on a new message.
        /// </summary>
        public Stream BodyStream { get; private set; }
        internal string LockToken { get; set; }

        public Message(byte[] byteArray)
        {
            _body = byteArray ?? throw new ArgumentNullException(nameof(byteArray));
            BodyStream = new MemoryStream(_body, false);
        }

        internal byte[] GetBody()
        {
            return (byte[])_body.Clone();
        }
    }

    public class DeviceClient : IDisposable
    {
        private readonly InMemoryIoTHub _hub;
        private readonly string _deviceId;
        private bool _disposed;

        private DeviceClient(InMemoryIoTHub hub, string deviceId)
        {
            _hub = hub;
            _deviceId = deviceId;
        }

        /// <summary>
        /// A client for the device on the hub of hostname; like the real client it does not contact
        /// the hub until the first send or receive.
        /// </summary>
        public static DeviceClient Create(string hostname, DeviceAuthenticationWithRegistrySymmetricKey authenticationMethod, TransportType transportType)
        {
            if (authenticationMethod == null || string.IsNullOrEmpty(authenticationMethod.DeviceId))
            {
                throw new ArgumentException("A device client needs a device id");
            }
            return new DeviceClient(InMemoryIoTHub.ForHost(hostname), authenticationMethod.DeviceId);
        }

        /// <summary>
        /// Hands the message to the hub, which keeps it as an event of this device.
        /// </summary>
        public Task SendEventAsync(Message message)
        {
            AssertNotDisposed();
            _hub.ReceiveEvent(_deviceId, message.MessageId, message.ContentEncoding, message.GetBody());
            return Task.CompletedTask;
        }

        /// <summary>
        /// The next cloud-to-device message of this device, or null when none arrives within the
        /// timeout. The message stays queued, held by this client, until CompleteAsync removes it;
        /// Dispose gives held messages back.
        /// </summary>
        public async Task<Message> ReceiveAsync(TimeSpan timeout)
        {
            AssertNotDisposed();
            var next = await _hub.TakeNextAsync(_deviceId, this, timeout).ConfigureAwait(false);
            if (next == null)
            {
                return null;
            }
            return new Message(next.Item2) { MessageId = next.Item1, LockToken = next.Item3 };
        }

        public Task CompleteAsync(Message message)
        {
            AssertNotDisposed();
            _hub.Complete(_deviceId, this, message.LockToken);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _hub.Release(_deviceId, this);
            }
        }

        private void AssertNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DeviceClient));
            }
        }
    }
}
