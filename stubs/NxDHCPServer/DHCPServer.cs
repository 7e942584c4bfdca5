// Stand-in for NxDHCPServer's DHCPServer (the NxDHCPServer library is not served here): only the
// members the project calls. A DHCP server over UDP on EndPoint that hands out the addresses from
// PoolStart to PoolEnd (RFC 2131: DISCOVER/OFFER, REQUEST/ACK or NAK).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace NxDHCPServer
{
    /// <summary>
    /// Replies go back to the address and port the request came from; a request from a client that
    /// has no address yet (0.0.0.0) is answered by broadcast to port 68. The server's own address is
    /// never handed out. Leases and offers are kept in memory only.
    /// </summary>
    public class DHCPServer : IDisposable
    {
        private const byte Discover = 1;
        private const byte Offer = 2;
        private const byte Request = 3;
        private const byte Ack = 5;
        private const byte Nak = 6;
        private static readonly byte[] MagicCookie = { 99, 130, 83, 99 };

        private readonly object _sync = new object();
        // Keyed by the client's hardware address; only the receive loop touches them.
        private readonly Dictionary<string, Binding> _offers = new Dictionary<string, Binding>();
        private readonly Dictionary<string, Binding> _leases = new Dictionary<string, Binding>();
        private Socket _socket;
        private CancellationTokenSource _cancel;
        private bool _disposed;

        /// <summary>
        /// xml holds saved settings: a root element whose children are named after the settings
        /// below (e.g. &lt;PoolStart&gt;192.168.1.10&lt;/PoolStart&gt;). Null, empty or a root
        /// without children keeps the defaults.
        /// </summary>
        public DHCPServer(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }
            foreach (var element in XDocument.Parse(xml).Root.Elements())
            {
                var value = element.Value.Trim();
                switch (element.Name.LocalName)
                {
                    case nameof(EndPoint): EndPoint = IPEndPoint.Parse(value); break;
                    case nameof(SubnetMask): SubnetMask = IPAddress.Parse(value); break;
                    case nameof(PoolStart): PoolStart = IPAddress.Parse(value); break;
                    case nameof(PoolEnd): PoolEnd = IPAddress.Parse(value); break;
                    case nameof(LeaseTime): LeaseTime = TimeSpan.Parse(value); break;
                    case nameof(OfferExpirationTime): OfferExpirationTime = TimeSpan.Parse(value); break;
                    case nameof(MinimumPacketSize): MinimumPacketSize = int.Parse(value); break;
                }
            }
        }

        public event EventHandler<DHCPStopEventArgs> OnStatusChange;
        public event EventHandler<DHCPTraceEventArgs> OnTrace;

        public IPEndPoint EndPoint { get; set; } = new IPEndPoint(IPAddress.Any, 67);
        public IPAddress SubnetMask { get; set; } = IPAddress.Parse("255.255.255.0");
        public IPAddress PoolStart { get; set; }
        public IPAddress PoolEnd { get; set; }
        public TimeSpan LeaseTime { get; set; } = TimeSpan.FromDays(1);
        public TimeSpan OfferExpirationTime { get; set; } = TimeSpan.FromSeconds(30);
        public int MinimumPacketSize { get; set; } = 576;

        /// <summary>
        /// True from a successful Start until Stop, Dispose or a receive error.
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Binds EndPoint and serves until stopped. Raises OnStatusChange with Active set, or, when
        /// the bind fails, with Active clear and the exception as Reason.
        /// </summary>
        public void Start()
        {
            Socket socket;
            CancellationToken token = default;
            Exception failure = null;
            lock (_sync)
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                if (Active)
                {
                    return;
                }
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };
                try
                {
                    socket.Bind(EndPoint);
                    _socket = socket;
                    _cancel = new CancellationTokenSource();
                    token = _cancel.Token;
                    Active = true;
                }
                catch (Exception ex)
                {
                    socket.Dispose();
                    failure = ex;
                }
            }
            RaiseStatus(failure);
            if (failure == null)
            {
                Task.Run(() => ReceiveLoop(socket, token));
            }
        }

        public void Stop()
        {
            if (Shutdown())
            {
                RaiseStatus(null);
            }
        }

        public void Dispose()
        {
            Stop();
            _disposed = true;
        }

        private bool Shutdown()
        {
            lock (_sync)
            {
                if (!Active)
                {
                    return false;
                }
                Active = false;
                _cancel.Cancel();
                _socket.Dispose();
                _socket = null;
                return true;
            }
        }

        private async Task ReceiveLoop(Socket socket, CancellationToken token)
        {
            var buffer = new byte[1500];
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), token);
                    var from = (IPEndPoint)result.RemoteEndPoint;
                    try
                    {
                        Handle(socket, buffer.AsSpan(0, result.ReceivedBytes).ToArray(), from);
                    }
                    catch (Exception ex)
                    {
                        Trace($"Message from {from} not handled: {ex.Message}");
                    }
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                // Stop closed the socket.
            }
            catch (Exception ex)
            {
                if (Shutdown())
                {
                    RaiseStatus(ex);
                }
            }
        }

        private void Handle(Socket socket, byte[] message, IPEndPoint from)
        {
            if (message.Length < 240 || message[0] != 1 || !message.AsSpan(236, 4).SequenceEqual(MagicCookie))
            {
                Trace($"Ignored {message.Length} bytes from {from}: not a DHCP request");
                return;
            }
            var client = Convert.ToHexString(message, 28, Math.Min((int)message[2], 16));
            var options = ReadOptions(message);
            var type = options.TryGetValue(53, out var typeOption) ? typeOption[0] : (byte)0;
            var requested = options.TryGetValue(50, out var requestedOption) ? new IPAddress(requestedOption) : null;
            Trace($"{TypeName(type)} from {client} at {from}, xid {Convert.ToHexString(message, 4, 4)}");

            DropExpired(DateTime.UtcNow);
            if (type == Discover)
            {
                var address = FindAddress(client, requested);
                if (address == null)
                {
                    Trace($"No free address in the pool for {client}");
                    return;
                }
                _offers[client] = new Binding(address, DateTime.UtcNow + OfferExpirationTime);
                Reply(socket, message, Offer, address, from, client);
            }
            else if (type == Request)
            {
                if (options.TryGetValue(54, out var serverId) && !new IPAddress(serverId).Equals(EndPoint.Address))
                {
                    // The client took another server's offer.
                    _offers.Remove(client);
                    return;
                }
                // A client renewing its lease names its address in ciaddr instead.
                requested ??= new IPAddress(message.AsSpan(12, 4));
                if (Holds(_offers, client, requested) || Holds(_leases, client, requested))
                {
                    _offers.Remove(client);
                    _leases[client] = new Binding(requested, DateTime.UtcNow + LeaseTime);
                    Reply(socket, message, Ack, requested, from, client);
                }
                else
                {
                    Trace($"{requested} was not offered to {client}");
                    Reply(socket, message, Nak, IPAddress.Any, from, client);
                }
            }
        }

        private static Dictionary<byte, byte[]> ReadOptions(byte[] message)
        {
            var options = new Dictionary<byte, byte[]>();
            var i = 240;
            while (i < message.Length && message[i] != 255)
            {
                if (message[i] == 0)
                {
                    i++;
                    continue;
                }
                options[message[i]] = message.AsSpan(i + 2, message[i + 1]).ToArray();
                i += 2 + message[i + 1];
            }
            return options;
        }

        private void DropExpired(DateTime now)
        {
            foreach (var table in new[] { _offers, _leases })
            {
                foreach (var entry in new List<KeyValuePair<string, Binding>>(table))
                {
                    if (entry.Value.Expires <= now)
                    {
                        table.Remove(entry.Key);
                        Trace($"{(table == _offers ? "Offer" : "Lease")} of {entry.Value.Address} to {entry.Key} expired");
                    }
                }
            }
        }

        /// <summary>
        /// The client's current lease or offer first, then the address it asks for, then the first
        /// free address of the pool; null when the pool is used up.
        /// </summary>
        private IPAddress FindAddress(string client, IPAddress requested)
        {
            if (_leases.TryGetValue(client, out var lease))
            {
                return lease.Address;
            }
            if (_offers.TryGetValue(client, out var offer))
            {
                return offer.Address;
            }
            if (requested != null && IsFree(requested))
            {
                return requested;
            }
            for (var a = ToNumber(PoolStart); a <= ToNumber(PoolEnd); a++)
            {
                var candidate = new IPAddress(new[] { (byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a });
                if (IsFree(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        private bool IsFree(IPAddress address)
        {
            var number = ToNumber(address);
            if (number < ToNumber(PoolStart) || number > ToNumber(PoolEnd) || address.Equals(EndPoint.Address))
            {
                return false;
            }
            foreach (var binding in _offers.Values)
            {
                if (binding.Address.Equals(address))
                {
                    return false;
                }
            }
            foreach (var binding in _leases.Values)
            {
                if (binding.Address.Equals(address))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Holds(Dictionary<string, Binding> table, string client, IPAddress address)
        {
            return table.TryGetValue(client, out var binding) && binding.Address.Equals(address);
        }

        private static long ToNumber(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return ((long)bytes[0] << 24) | ((long)bytes[1] << 16) | ((long)bytes[2] << 8) | bytes[3];
        }

        private void Reply(Socket socket, byte[] request, byte type, IPAddress address, IPEndPoint from, string client)
        {
            var options = new List<byte> { 53, 1, type, 54, 4 };
            options.AddRange(EndPoint.Address.GetAddressBytes());
            if (type != Nak)
            {
                var seconds = (uint)LeaseTime.TotalSeconds;
                options.AddRange(new byte[] { 51, 4, (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds, 1, 4 });
                options.AddRange(SubnetMask.GetAddressBytes());
            }
            options.Add(255);

            // Zero bytes after the end option pad the reply to MinimumPacketSize.
            var reply = new byte[Math.Max(240 + options.Count, MinimumPacketSize)];
            reply[0] = 2;
            Array.Copy(request, 1, reply, 1, 2);    // htype, hlen
            Array.Copy(request, 4, reply, 4, 4);    // xid
            Array.Copy(request, 10, reply, 10, 2);  // flags
            Array.Copy(address.GetAddressBytes(), 0, reply, 16, 4);  // yiaddr
            Array.Copy(request, 24, reply, 24, 20); // giaddr, chaddr
            MagicCookie.CopyTo(reply, 236);
            options.CopyTo(reply, 240);

            var destination = from.Address.Equals(IPAddress.Any) ? new IPEndPoint(IPAddress.Broadcast, 68) : from;
            socket.SendTo(reply, destination);
            Trace($"{TypeName(type)} {address} to {client} at {destination}");
        }

        private static string TypeName(byte type)
        {
            switch (type)
            {
                case Discover: return "DISCOVER";
                case Offer: return "OFFER";
                case Request: return "REQUEST";
                case Ack: return "ACK";
                case Nak: return "NAK";
                default: return $"Message type {type}";
            }
        }

        private void RaiseStatus(Exception reason)
        {
            OnStatusChange?.Invoke(this, new DHCPStopEventArgs(reason));
        }

        private void Trace(string message)
        {
            OnTrace?.Invoke(this, new DHCPTraceEventArgs(message));
        }

        private record Binding(IPAddress Address, DateTime Expires);
    }
}
