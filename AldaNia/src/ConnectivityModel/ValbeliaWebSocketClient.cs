/*
 * Exchanges UTF-8 text with a WebSocket endpoint whose address is built from a server name and
 * client id. Send and Receive connect on first use with up to retryCount attempts, and each
 * failure is reported to ValidationMonitor when it is running before being rethrown. Registering a
 * callback starts one background thread that loops on Receive and passes each non-empty message to
 * the callbacks. The one cancellation token given to the constructor governs connecting, sending,
 * receiving, the retry wait and that loop.
 */
using AldaNia.Model;
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace AldaNia.ConnectivityModel
{
    public class ValbeliaWebSocketClient
    {
        ClientWebSocket clientWebSocket;
        bool isConnected;
        CancellationToken cancellationToken;
        readonly int maxMessageSize;
        readonly int retryCount;
        readonly int sleepBetweenRetryInMS;


        public string ServerUri { get; private set; }
        public string ClientName { get; private set; }

        public int GetRetryCount()
        {
            return retryCount;
        }
        /// <summary>
        /// retryCount counts total connection attempts: 0 and 1 both mean a single attempt, and 3
        /// means up to three attempts with sleepBetweenRetryInMS between them.
        /// </summary>
        public ValbeliaWebSocketClient(string serverName, string uniqueId, CancellationToken cancellationToken, int retryCount = 0, int sleepBetweenRetryInMS = 100, int maxMessageSize = 4096)
        {
            ClientName = uniqueId;

            ServerUri = "wss://" + serverName + ".azurewebsites.net/WSChat/WSHandler.ashx?name=" + ClientName;

            ServerUri += "&sn=111229000006";

            this.clientWebSocket = null;
            isConnected = false;
            this.cancellationToken = cancellationToken;
            this.retryCount = retryCount;
            this.sleepBetweenRetryInMS = sleepBetweenRetryInMS;
            this.maxMessageSize = maxMessageSize;
            onWebSocketMessageCallback = null;
            receiveThread = null;
        }

        OnWebSocketMessage onWebSocketMessageCallback;

        Thread receiveThread;

        public void AddReceiveCallback(OnWebSocketMessage onWebSocketMessageCallback)
        {
            this.onWebSocketMessageCallback += onWebSocketMessageCallback;
            if (onWebSocketMessageCallback.GetInvocationList().Length != 0)
            {
                // Only the first registration starts the thread; later callbacks join the same
                // multicast delegate, and after the thread ends this field stays set, so no new
                // thread is started.
                if (null == receiveThread)
                {
                    //start the receive thread
                    receiveThread = new Thread(new ThreadStart(ReceiveThread));
                    receiveThread.Start();
                }
            }
        }

        /// <summary>
        /// Hands each message received to the callbacks until the token is cancelled or a receive
        /// fails; Receive reports the failure.
        /// </summary>
        void ReceiveThread()
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var message = Receive();
                    // Zero-byte receives come back as an empty string and are not delivered.
                    if (message.Length > 0)
                    {
                        // Callbacks run on this background thread; the null check covers the case
                        // where every callback has been removed while the loop keeps running.
                        onWebSocketMessageCallback?.Invoke(message);
                    }
                }
            }
            catch (Exception)
            {
                // The thread ends; the failure has been reported by Receive.
            }
        }

        public void RemoveReceiveCallback(OnWebSocketMessage onWebSocketMessageCallback)
        {
            try
            {
                // Removing a delegate that was never added leaves the list unchanged, and the
                // thread keeps running even when no callbacks remain.
                this.onWebSocketMessageCallback -= onWebSocketMessageCallback;
            }
            catch { }
        }

        public bool IsConnected()
        {
            return isConnected;
        }

        public void Connect(int thisRetryCount)
        {
            try
            {
                // A socket left by a failed attempt is released before it is replaced.
                clientWebSocket?.Dispose();
                clientWebSocket = new ClientWebSocket();

                clientWebSocket.Options.SetBuffer(maxMessageSize, maxMessageSize);

                // Waiting with the token throws OperationCanceledException on cancellation, while
                // a failed connect surfaces as an AggregateException; both reach the catch.
                clientWebSocket.ConnectAsync(new Uri(ServerUri), cancellationToken).Wait(cancellationToken);
                isConnected = true;
            }
            catch (Exception ex)
            {
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(ValbeliaWebSocketClient)}.{nameof(Connect)}", ValidationType.WebSocketConnection, ValidationResult.UnexpectedException, new[] { "ServerUri", "ClientName" }, new object[] { ServerUri, ClientName }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }
                // Each failed attempt is reported before this check, so three failing attempts
                // give three reports, and the last one rethrows its own exception to the caller.
                if (thisRetryCount > 1)
                {
                    // The pause waits on the token's handle, so cancellation ends it early.
                    cancellationToken.WaitHandle.WaitOne(sleepBetweenRetryInMS);
                    Connect(thisRetryCount - 1);
                }
                else
                {
                    throw;
                }
            }
        }

        public byte[] Receive(out int bytesReceived)
        {
            // A fresh buffer per call; only its first bytesReceived bytes hold data.
            var buffer = new byte[maxMessageSize];

            bytesReceived = 0;
            if (!isConnected)
            {
                Connect(retryCount);
            }

            WebSocketReceiveResult result;

            try
            {
                // One call yields at most maxMessageSize bytes; a longer message arrives in parts
                // over successive calls, each returned separately.
                result = clientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(ValbeliaWebSocketClient)}.{nameof(Receive)}", ValidationType.WebSocketReceive, ValidationResult.UnexpectedException, new[] { "ServerUri", "ClientName" }, new object[] { ServerUri, ClientName }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                }
                throw;
            }


            // With the defaults, a 100-byte message gives bytesReceived 100 in a 4096-byte buffer;
            // a zero-count result leaves bytesReceived at 0.
            if (result.Count > 0)
            {
                bytesReceived = result.Count;
            }

            return buffer;
        }

        /// <summary>
        /// Blocks on receiving a string
        /// </summary>
        public string Receive()
        {
            var jsonString = string.Empty;

            byte[] buffer = Receive(out int bytesReceived);
            if (bytesReceived > 0)
            {
                jsonString = System.Text.Encoding.UTF8.GetString(buffer, 0, bytesReceived);
            }

            return jsonString;
        }

        public void Send(string messageToSend)
        {
            // A null or empty message sends nothing and does not connect.
            if (!string.IsNullOrEmpty(messageToSend))
            {
                // The limit compares the character count with maxMessageSize before connecting, so
                // a longer string throws ArgumentException without touching the socket.
                if (messageToSend.Length <= maxMessageSize)
                {
                    // A text frame carries UTF-8, as Receive decodes it.
                    var sendBuf = Encoding.UTF8.GetBytes(messageToSend);

                    if (!isConnected)
                    {
                        Connect(retryCount);
                    }

                    try
                    {
                        // Sent as one complete text frame, since endOfMessage is true.
                        clientWebSocket.SendAsync(new ArraySegment<byte>(sendBuf, 0, sendBuf.Length), WebSocketMessageType.Text, true, cancellationToken).Wait(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        if (ValidationMonitor.IsRunning)
                        {
                            ValidationMonitor.Monitor.Report(new ValidationData($"{nameof(ValbeliaWebSocketClient)}.{nameof(Send)}", ValidationType.WebSocketSend, ValidationResult.UnexpectedException, new[] { "ServerUri", "ClientName", "messageToSend.Length", "messageToSend" }, new object[] { ServerUri, ClientName, messageToSend.Length, messageToSend }, new[] { "Exception" }, new object[] { ex }, ex.Message));
                        }
                        throw;
                    }
                }
                else
                {
                    throw new ArgumentException("messageToSend too large");
                }
            }
        }


    }
}
