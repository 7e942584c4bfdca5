/*
 * Runs four checks: the hub impersonator's send and receive, the device registrar, the blob test
 * download, and the WebSocket client's text traffic and receive callbacks. xUnit builds a new
 * instance for each test, so each test gets its own hub host name and sees only the events it sent
 * itself. The WebSocket check puts a loopback socket into the client through reflection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AldaNia.ConnectivityModel;
using AldaNia.Model;
using AldaNia.SeriLog;
using DistributorWave.HardwareInterface.BlobStorage;
using Microsoft.Azure.Devices;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// The Cloud Connection Test's IoT hub checks on the in-memory hub of stubs/Azure.Devices, joined
    /// as ConnectivityTestViewViewModel.PowerOn joins them: a connection string from the handshake's
    /// hub URL and registry key, a registrar on it and the device impersonated with that key; and its
    /// blob download from stubs/Cloud's blob storage (started by .ci/test).
    /// </summary>
    public class ConnectivityTests
    {
        /// <summary>
        /// Every test writes its log to one file in the temp folder.
        /// </summary>
        private readonly IDWLogger _logger = new Logger(Path.Combine(Path.GetTempPath(), "AldaNia.Tests", "connectivity.log"));
        /// <summary>
        /// A new host name for each test instance keeps the in-memory hubs of different tests
        /// apart.
        /// </summary>
        private readonly string _hubUrl = $"hub-{Guid.NewGuid():N}.azure-devices.test";

        [Fact]
        public void Impersonator_SendsDebugParamRequest_ReceivesParamGetResponse()
        {
            const string uniqueId = "0000111229000006";
            var impersonator = new IoTClientImpersonator(_logger, _hubUrl, uniqueId, "registry-key");
            // Built as SendDebugMessage builds it.
            var d2CMsg = new d2cMsg();
            d2CMsg.hdr.uniqueID = long.Parse(uniqueId, System.Globalization.NumberStyles.HexNumber);
            d2CMsg.hdr.version = 1;
            d2CMsg.hdr.type = D2CMSGTYPE.D2CMSG_PARAM_GET;
            d2CMsg.payload = new d2cMsg_Param_Get { param = PARAMTYPES.WAVE2_PARAMTYPE_DEBUG_LOGLEVEL, optarg1 = "00", optarg2 = "00", optarg3 = "00" }.ToByteArray();
            d2CMsg.hdr.payloadSize = (uint)d2CMsg.payload.Length;

            // The message id is SendSWVersionPrefix followed by "909090", and the body is the
            // serialized request. The hub's record is checked against both.
            impersonator.Send(Constants.SendSWVersionPrefix + "909090", d2CMsg.ToByteArray());
            var message = impersonator.Receive();

            // Single fails unless exactly one event reached the hub for this device.
            var sent = InMemoryIoTHub.ForHost(_hubUrl).GetEvents(uniqueId).Single();
            Assert.Equal(Constants.SendSWVersionPrefix + "909090", sent.MessageId);
            Assert.Equal(d2CMsg.ToByteArray(), sent.Body);
            // After a send and a receive, the impersonator must report that it is not connected.
            Assert.False(impersonator.IsConnected);
            var response = c2dMsg.FromByteArrayEx(new BinaryReader(message.BodyStream), out C2DMSGTYPE msgType, out object parseResult);
            Assert.Equal(C2DMSGTYPE.C2DMSG_PARAM_GET_RSP, msgType);
            Assert.Equal(C2DMSGTYPE.C2DMSG_PARAM_GET_RSP, response.hdr.type);
            Assert.Equal(uniqueId, string.Format("{0:X16}", response.hdr.uniqueID));
            // Completed on receipt: a second receive finds the queue empty once its timeout passes.
            Assert.Null(impersonator.Receive());
        }

        [Fact]
        public void Registrar_CreatesDevice_FindsItPresent_UnknownAbsent_DuplicateThrows()
        {
            // Built from the hub URL, the registry key name and the key, in the same way as for
            // the impersonator's hub.
            var connectionString = DataConverter.MakeIotConnectonString(_hubUrl, Constants.ReadRegistryKeyName, "registry-key");
            var registrar = new IoTDeviceRegistrar(_logger, connectionString);

            var info = registrar.CreateDevice("device-1");

            Assert.Equal(_hubUrl, info.IoTHubUri);
            Assert.False(string.IsNullOrEmpty(info.PrimaryKey));
            Assert.True(registrar.IsDevicePresent("device-1"));
            // The key returned by CreateDevice must match the key read back later.
            Assert.Equal(info.PrimaryKey, registrar.GetDeviceInfo("device-1").PrimaryKey);
            Assert.False(registrar.IsDevicePresent("device-2"));
            // Registering an id twice must throw. ThrowsAny accepts any exception type derived
            // from Exception.
            Assert.ThrowsAny<Exception>(() => registrar.CreateDevice("device-1"));
        }

        [Fact]
        public void BlobTestDownload_FetchesTheBlobTestFileAndSavesIt_AMissingBlobGivesNull()
        {
            // Sixteen random bytes make the uploaded content unique, so a stale blob cannot pass
            // the check.
            byte[] blob = Guid.NewGuid().ToByteArray();
            using (var http = new HttpClient())
            {
                // The PUT puts the blob at the test URL. EnsureSuccessStatusCode throws on any
                // status outside 2xx.
                http.PutAsync(AppConfig.ReadBlobTestUrl(), new ByteArrayContent(blob)).Result.EnsureSuccessStatusCode();
            }
            // A fresh file name each run, so no earlier file can satisfy the File.ReadAllBytes
            // check.
            string fileName = Path.Combine(Path.GetTempPath(), $"blobtest-{Guid.NewGuid():N}.sec");

            // As TestBlobDownload downloads it.
            byte[] blobBytes = new ImageFileDownloader(AppConfig.ReadBlobTestUrl(), fileName, _logger).DownloadData(1000);

            Assert.Equal(blob, blobBytes);
            // The downloader must both return the bytes and write them to the given file.
            Assert.Equal(blob, File.ReadAllBytes(fileName));
            // The file is deleted first, so the check below shows that a failed download creates
            // no file.
            File.Delete(fileName);
            // Renaming the blob in the URL to one that does not exist must make DownloadData
            // return null.
            Assert.Null(new ImageFileDownloader(AppConfig.ReadBlobTestUrl().Replace("blobtest.sec", "missing.sec"), fileName, _logger).DownloadData(1000));
            Assert.False(File.Exists(fileName));
        }

        [Fact]
        public void WebSocketClient_SendsUtf8Text_ReceivesIt_AndRunsReceiveCallbacks()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped right away
            // so that HttpListener can take that port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            using (var listener = new HttpListener())
            using (var cancel = new CancellationTokenSource())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Accepts the first HTTP request and upgrades it to a WebSocket with no
                // subprotocol. The result is the server-side end of the connection.
                var accepted = Task.Run(async () => (await (await listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket);
                // As HandshakeWithWSS creates it. The relay it names is a public wss host, so the
                // client is handed a socket open on the loopback peer in its place.
                var client = new ValbeliaWebSocketClient("relay", "0000111229000006", cancel.Token, 0, 100, 4096);
                var socket = new ClientWebSocket();
                socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), cancel.Token).Wait();
                // These names must match the client's private fields. GetField returns null for a
                // renamed field, and SetValue would then throw.
                typeof(ValbeliaWebSocketClient).GetField("clientWebSocket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, socket);
                // Without isConnected set, the client would not know it has a live socket.
                typeof(ValbeliaWebSocketClient).GetField("isConnected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, true);
                var peer = accepted.Result;

                // "ü", "ß" and "✓" take more than one byte in UTF-8, so a client that sent ASCII
                // or UTF-16 would fail the byte comparison.
                const string text = "Grüße ✓ 0000111229000006,hub,R,key";
                client.Send(text);
                var buffer = new byte[4096];
                var result = peer.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                Assert.Equal(WebSocketMessageType.Text, result.MessageType);
                // Only the first result.Count bytes of the buffer hold the frame.
                Assert.Equal(Encoding.UTF8.GetBytes(text), buffer.Take(result.Count));
                // The peer echoes the exact bytes back, so Receive must decode them to the same
                // string.
                peer.SendAsync(new ArraySegment<byte>(buffer, 0, result.Count), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                Assert.Equal(text, client.Receive());

                var received = new BlockingCollection<string>();
                client.AddReceiveCallback(received.Add);
                peer.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("C2D")), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                // TryTake waits up to 5000 ms for the callback to add the pushed text.
                Assert.True(received.TryTake(out string message, 5000));
                Assert.Equal("C2D", message);
                // Cancels the token that was given to the client and used for ConnectAsync, before
                // the listener is disposed.
                cancel.Cancel();
            }
        }
    }
}
