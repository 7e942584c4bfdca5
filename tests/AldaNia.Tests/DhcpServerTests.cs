using AldaNia.Model;
using AldaNia.SeriLog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// CreateDHCPServer on 127.0.0.1:67 (needs root), with a DHCP client on loopback.
    /// </summary>
    [Collection("SerialEngine")]     // PortServiceTests start the DHCP server on 127.0.0.1:67 too
    public class DhcpServerTests
    {
        /// <summary>
        /// The server's well-known port on loopback; tests also bind it themselves to show that the
        /// server has let it go.
        /// </summary>
        private static readonly IPEndPoint Server = new IPEndPoint(IPAddress.Loopback, 67);

        [Fact]
        public void StartServer_ClientExchange_GetsPoolAddressWithMaskAndLease()
        {
            var dhcp = new CreateDHCPServer(new ListLogger(), new FixedAddress("127.0.0.1", "127.0.0.2"));
            dhcp.StartServer();
            try
            {
                // Port 0 lets the system pick a free client port, so the client never competes
                // with the server for 67.
                using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                // With a timeout, a missing reply makes Receive throw after two seconds instead of
                // hanging the test.
                client.Client.ReceiveTimeout = 2000;
                // Type 1 is a DHCP discover from unit 0x11; the reply must be an offer (type 2 in
                // option 53) of 576 bytes.
                var offer = Exchange(client, Message(1, 0x11, null));
                Assert.Equal(576, offer.Length);
                Assert.Equal(2, Option(offer, 53)[0]);
                // The server's own address (the pool start) is never handed out.
                var address = new IPAddress(offer.AsSpan(16, 4));
                Assert.Equal(IPAddress.Parse("127.0.0.2"), address);

                // Type 3 requests the offered address from the same unit, which must be
                // acknowledged (type 5) with that address repeated.
                var ack = Exchange(client, Message(3, 0x11, address));
                Assert.Equal(5, Option(ack, 53)[0]);
                Assert.Equal(address, new IPAddress(ack.AsSpan(16, 4)));
                Assert.Equal(new byte[] { 255, 0, 0, 0 }, Option(ack, 1));
                // Option 51 is the lease in seconds: 0x00015180 is 86400, one day.
                Assert.Equal(new byte[] { 0, 1, 0x51, 0x80 }, Option(ack, 51));

                // Another unit asking for the leased address without an offer is refused.
                Assert.Equal(6, Option(Exchange(client, Message(3, 0x22, address)), 53)[0]);
            }
            finally
            {
                // Stopping in finally frees port 67 even when an assert fails, so later tests in
                // the collection can bind it.
                dhcp.StopServer();
            }
        }

        [Fact]
        public void StopServer_EndsAndDisposes_SecondStopDoesNothing()
        {
            var logger = new ListLogger();
            var dhcp = new CreateDHCPServer(logger, new FixedAddress("127.0.0.1", "127.0.0.2"));
            dhcp.StartServer();
            Assert.Contains(logger.Lines, l => l.StartsWith("DHCP Server Active"));

            dhcp.StopServer();
            Assert.Contains("DHCP Server cleans up", logger.Lines);
            // Binding port 67 here would throw if the stopped server still held the socket.
            using (new UdpClient(Server))
            {
                // Port 67 is free again.
            }
            // A second stop must not log again, so the line count before and after it is the same.
            var count = logger.Lines.Count;
            dhcp.StopServer();
            Assert.Equal(count, logger.Lines.Count);
        }

        [Fact]
        public void StartServer_PortTaken_StopsWithReasonAndCleansUp()
        {
            // Holding port 67 first makes the server's bind fail; the reason and the cleanup are
            // both logged by the time StartServer returns.
            using var taken = new UdpClient(Server);
            var logger = new ListLogger();
            new CreateDHCPServer(logger, new FixedAddress("127.0.0.1", "127.0.0.2")).StartServer();
            Assert.Contains(logger.Lines, l => l.StartsWith("Stop Reason:"));
            Assert.Contains("DHCP Server cleans up", logger.Lines);
        }

        [Fact]
        public void StartServer_EmptyAddress_LogsAndStartsNothing()
        {
            var logger = new ListLogger();
            // An empty start address is caught before any socket is opened, so no start line is
            // logged and the port stays free.
            new CreateDHCPServer(logger, new FixedAddress("", null)).StartServer();
            Assert.Contains(logger.Lines, l => l.StartsWith("Empty ip address"));
            Assert.DoesNotContain(logger.Lines, l => l.StartsWith("Start DHCP Server"));
            using (new UdpClient(Server))
            {
                // Nothing holds port 67.
            }
        }

        /// <summary>
        /// Sends one request to the server and waits for one reply. Bytes 4 to 7 are the
        /// transaction id, which the reply must echo, so a reply that belongs to another exchange
        /// fails the test.
        /// </summary>
        private static byte[] Exchange(UdpClient client, byte[] request)
        {
            client.Send(request, request.Length, Server);
            var from = new IPEndPoint(IPAddress.Any, 0);
            var reply = client.Receive(ref from);
            Assert.Equal(request.AsSpan(4, 4).ToArray(), reply.AsSpan(4, 4).ToArray());
            return reply;
        }

        /// <summary>
        /// A client's DHCP message of the given type; requested also names 127.0.0.1 as the server.
        /// </summary>
        private static byte[] Message(byte type, byte unit, IPAddress requested)
        {
            // A 300-byte request: op 1 (request), hardware type 1 with a 6-byte address, and the
            // unit byte written into both the transaction id and the last byte of the hardware
            // address at 28 to 33. Different units therefore look like different clients.
            var message = new byte[300];
            message[0] = 1;
            message[1] = 1;
            message[2] = 6;
            message[4] = unit;
            message[33] = unit;
            // Options start at 236 with the DHCP magic cookie, followed by option 53 (message
            // type) at 240 to 242.
            new byte[] { 99, 130, 83, 99, 53, 1, type }.CopyTo(message, 236);
            var options = requested == null
                ? new byte[] { 255 }
                : new byte[] { 50, 4 }.Concat(requested.GetAddressBytes()).Concat(new byte[] { 54, 4, 127, 0, 0, 1, 255 }).ToArray();
            options.CopyTo(message, 243);
            return message;
        }

        private static byte[] Option(byte[] message, byte code)
        {
            // Walks the options from 240, just past the magic cookie. Each option is a code, a
            // length and that many bytes, and the walk stops at the 255 end marker. For example,
            // 53,1,2 is found at 240 and the walk moves on to 243. Returns null when the code is
            // absent.
            for (var i = 240; message[i] != 255; i += 2 + message[i + 1])
            {
                if (message[i] == code)
                {
                    return message.AsSpan(i + 2, message[i + 1]).ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// The pool addresses given at construction only show in the properties once Execute runs;
        /// until then they are null. The mask is always 255.0.0.0. Internal so that
        /// PortServiceTests can hand it to the port service.
        /// </summary>
        internal class FixedAddress : IDHCPIpAddress
        {
            private readonly string _start;
            private readonly string _end;

            public FixedAddress(string start, string end)
            {
                _start = start;
                _end = end;
            }

            public string IPStart { get; set; }
            public string IPEnd { get; set; }
            public string SubNetMask { get; set; }

            public void Execute()
            {
                IPStart = _start;
                IPEnd = _end;
                SubNetMask = "255.0.0.0";
            }
        }

        private class ListLogger : IDWLogger
        {
            /// <summary>
            /// All four levels go into one queue, so tests match on the message text alone,
            /// whatever level it was logged at.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public void LogDebug(string message) => Lines.Enqueue(message);
            public void LogInfo(string message) => Lines.Enqueue(message);
            public void LogWarning(string message) => Lines.Enqueue(message);
            public void LogError(string message) => Lines.Enqueue(message);
        }
    }
}
