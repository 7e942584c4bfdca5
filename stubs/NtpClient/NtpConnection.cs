// Stand-in for the NtpClient library (not served here): NtpConnection(server).GetUtc(), a real SNTP
// (RFC 4330) client query over UDP.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace NtpClient
{
    public class NtpConnection
    {
        private const int Port = 123;
        private const int PacketSize = 48;
        private const int ReceiveTimeoutInMS = 5000;
        private static readonly DateTime Era0 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string _host;

        /// <summary>
        /// server is a host name or address.
        /// </summary>
        public NtpConnection(string server)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new ArgumentException("NTP server is empty");
            }
            _host = server.Trim();
        }

        /// <summary>
        /// Sends one client request and returns the server's transmit time (UTC). Throws
        /// SocketException when no answer comes within 5 seconds, InvalidOperationException when the
        /// answer is not a server reply to this request or the server refuses (stratum 0).
        /// </summary>
        public DateTime GetUtc()
        {
            var request = new byte[PacketSize];
            request[0] = 0x23; // LI 0, version 4, mode 3 (client)
            WriteTimestamp(request, 40, DateTime.UtcNow);

            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = ReceiveTimeoutInMS;
                udp.Connect(_host, Port);
                udp.Send(request, request.Length);
                var remote = new IPEndPoint(IPAddress.Any, 0);
                var reply = udp.Receive(ref remote);

                if (reply.Length < PacketSize || (reply[0] & 0x07) != 4)
                {
                    throw new InvalidOperationException($"NTP server {_host} sent no server reply");
                }
                // The reply's originate timestamp echoes our transmit timestamp.
                if (!reply.AsSpan(24, 8).SequenceEqual(request.AsSpan(40, 8)))
                {
                    throw new InvalidOperationException($"NTP server {_host} answered another request");
                }
                if (reply[1] == 0)
                {
                    throw new InvalidOperationException($"NTP server {_host} refused the request (stratum 0)");
                }
                return ReadTimestamp(reply, 40);
            }
        }

        private static void WriteTimestamp(byte[] packet, int offset, DateTime utc)
        {
            ulong ticks = (ulong)(utc - Era0).Ticks;
            ulong seconds = ticks / TimeSpan.TicksPerSecond;
            ulong fraction = ((ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset), (uint)seconds);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset + 4), (uint)fraction);
        }

        /// <summary>
        /// Seconds with the top bit clear are taken as era 1 (from 2036-02-07), as RFC 4330 says.
        /// </summary>
        private static DateTime ReadTimestamp(byte[] packet, int offset)
        {
            ulong seconds = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(offset));
            ulong fraction = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(offset + 4));
            if ((seconds & 0x80000000) == 0)
            {
                seconds += 0x100000000;
            }
            long ticks = (long)(seconds * TimeSpan.TicksPerSecond + ((fraction * TimeSpan.TicksPerSecond) >> 32));
            return Era0.AddTicks(ticks);
        }
    }
}
