// Stand-in for an Azure IoT hub (not reachable here): the hub behind the stand-ins of
// Microsoft.Azure.Devices (RegistryManager) and Microsoft.Azure.Devices.Client (DeviceClient).
// One hub per host name, process-wide, in memory: a registry of devices with generated keys, the
// device-to-cloud events kept per device, and a cloud-to-device queue per device.
//
// The hub answers a parameter request itself. It cannot reference AldaNia, so it reads the
// message header from the bytes; the layout it relies on (AldaNia.ConnectivityModel.d2cMsgHdr and
// c2dMsgHdr, little-endian, packed) is:
//   offset 0  int64   uniqueID
//   offset 8  byte    version
//   offset 9  byte    type         (D2CMSG_PARAM_GET = 0x14, C2DMSG_PARAM_GET_RSP = 0x78)
//   offset 10 uint32  payloadSize
//   offset 14 payload, payloadSize bytes; a PARAM_GET payload starts with the parameter id (uint32)
// A D2CMSG_PARAM_GET whose payload holds at least the parameter id is answered with a
// C2DMSG_PARAM_GET_RSP queued to the sending device: the same uniqueID and version, and a 4-byte
// payload naming the parameter it answers (the stand-in keeps no parameter values).
// Device keys are not checked on send or receive: the tool connects with the key the web-socket
// handshake hands it, which this hub has no way to know.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices
{
    /// <summary>
    /// A device-to-cloud message as the hub received it.
    /// </summary>
    public class HubEvent
    {
        public string MessageId { get; internal set; }
        public string ContentEncoding { get; internal set; }
        public byte[] Body { get; internal set; }
        public DateTime EnqueuedTimeUtc { get; internal set; }
    }

    public class InMemoryIoTHub
    {
        private const int HeaderSize = 14;
        private const byte D2CMsgParamGet = 0x14;
        private const byte C2DMsgParamGetRsp = 0x78;

        private static readonly Dictionary<string, InMemoryIoTHub> Hubs = new Dictionary<string, InMemoryIoTHub>(StringComparer.OrdinalIgnoreCase);

        private readonly object _lock = new object();
        private readonly Dictionary<string, Device> _registry = new Dictionary<string, Device>();
        private readonly Dictionary<string, List<HubEvent>> _events = new Dictionary<string, List<HubEvent>>();
        private readonly Dictionary<string, List<QueuedMessage>> _toDevice = new Dictionary<string, List<QueuedMessage>>();
        private TaskCompletionSource<bool> _changed = NewSignal();

        private class QueuedMessage
        {
            public byte[] Body;
            public string MessageId;
            public string LockToken;
            public object Holder;
        }

        public string HostName { get; private set; }

        private InMemoryIoTHub(string hostName)
        {
            HostName = hostName;
        }

        /// <summary>
        /// The hub of a host name (case ignored), created on first use.
        /// </summary>
        public static InMemoryIoTHub ForHost(string hostName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                throw new ArgumentException("IoT hub host name is empty");
            }
            lock (Hubs)
            {
                if (!Hubs.TryGetValue(hostName, out var hub))
                {
                    hub = new InMemoryIoTHub(hostName);
                    Hubs[hostName] = hub;
                }
                return hub;
            }
        }

        /// <summary>
        /// The events a device has sent, oldest first (a copy).
        /// </summary>
        public IReadOnlyList<HubEvent> GetEvents(string deviceId)
        {
            lock (_lock)
            {
                return _events.TryGetValue(deviceId, out var events) ? events.ToArray() : Array.Empty<HubEvent>();
            }
        }

        internal Device AddDevice(string deviceId)
        {
            lock (_lock)
            {
                if (_registry.ContainsKey(deviceId))
                {
                    throw new InvalidOperationException($"Device {deviceId} already exists on {HostName}");
                }
                var device = new Device(deviceId);
                device.Authentication = new AuthenticationMechanism
                {
                    SymmetricKey = new SymmetricKey { PrimaryKey = NewKey(), SecondaryKey = NewKey() }
                };
                _registry[deviceId] = device;
                return device;
            }
        }

        internal Device GetDevice(string deviceId)
        {
            lock (_lock)
            {
                return _registry.TryGetValue(deviceId, out var device) ? device : null;
            }
        }

        internal void ReceiveEvent(string deviceId, string messageId, string contentEncoding, byte[] body)
        {
            lock (_lock)
            {
                if (!_events.TryGetValue(deviceId, out var events))
                {
                    events = new List<HubEvent>();
                    _events[deviceId] = events;
                }
                events.Add(new HubEvent { MessageId = messageId, ContentEncoding = contentEncoding, Body = body, EnqueuedTimeUtc = DateTime.UtcNow });

                var reply = AnswerParamGet(body);
                if (reply != null)
                {
                    Queue(deviceId).Add(new QueuedMessage { Body = reply, MessageId = Guid.NewGuid().ToString() });
                    Signal();
                }
            }
        }

        private static byte[] AnswerParamGet(byte[] body)
        {
            if (body.Length < HeaderSize + 4 || body[9] != D2CMsgParamGet)
            {
                return null;
            }
            uint payloadSize = BinaryPrimitives.ReadUInt32LittleEndian(body.AsSpan(10));
            if (payloadSize < 4 || payloadSize > body.Length - HeaderSize)
            {
                return null;
            }
            var reply = new byte[HeaderSize + 4];
            Array.Copy(body, 0, reply, 0, 9);                        // uniqueID and version
            reply[9] = C2DMsgParamGetRsp;
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(10), 4);
            Array.Copy(body, HeaderSize, reply, HeaderSize, 4);      // the parameter id
            return reply;
        }

        /// <summary>
        /// Takes the oldest message of the device that no open client holds, locks it to holder and
        /// returns its id, body and lock token; null when there is none before the timeout.
        /// </summary>
        internal async Task<Tuple<string, byte[], string>> TakeNextAsync(string deviceId, object holder, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                Task changed;
                lock (_lock)
                {
                    foreach (var queued in Queue(deviceId))
                    {
                        if (queued.Holder == null)
                        {
                            queued.Holder = holder;
                            queued.LockToken = Guid.NewGuid().ToString();
                            return Tuple.Create(queued.MessageId, queued.Body, queued.LockToken);
                        }
                    }
                    changed = _changed.Task;
                }
                var remaining = deadline - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero)
                {
                    return null;
                }
                await Task.WhenAny(changed, Task.Delay(remaining)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes the message holder received with lockToken; throws when holder does not hold it.
        /// </summary>
        internal void Complete(string deviceId, object holder, string lockToken)
        {
            lock (_lock)
            {
                int removed = Queue(deviceId).RemoveAll(m => m.Holder == holder && m.LockToken == lockToken);
                if (removed == 0)
                {
                    throw new InvalidOperationException($"Device {deviceId} holds no message with lock token {lockToken}");
                }
            }
        }

        /// <summary>
        /// Gives back the messages holder received but did not complete, for a later receive.
        /// </summary>
        internal void Release(string deviceId, object holder)
        {
            lock (_lock)
            {
                foreach (var queued in Queue(deviceId))
                {
                    if (queued.Holder == holder)
                    {
                        queued.Holder = null;
                        queued.LockToken = null;
                    }
                }
                Signal();
            }
        }

        private List<QueuedMessage> Queue(string deviceId)
        {
            if (!_toDevice.TryGetValue(deviceId, out var queue))
            {
                queue = new List<QueuedMessage>();
                _toDevice[deviceId] = queue;
            }
            return queue;
        }

        private void Signal()
        {
            var changed = _changed;
            _changed = NewSignal();
            changed.TrySetResult(true);
        }

        private static TaskCompletionSource<bool> NewSignal()
        {
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static string NewKey()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }
    }
}
