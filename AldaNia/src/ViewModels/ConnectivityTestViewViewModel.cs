/*
 * Runs a fixed sequence of network checks for a device and shows each result as a row in a
 * bindable list. Start resets the statuses and disables itself. It then runs DNS, NTP, time API,
 * WebSocket, IoT Hub round-trip and blob download checks, in that order, on a worker thread. Each
 * check writes lines to an injected text output and sets its status to 1 on success or 2 on
 * failure, and every status setter except the time API one rebuilds the row list. The WebSocket
 * handshake creates the socket and IoT clients that the IoT Hub check uses next, so that order
 * must hold. When the run ends, a failure dialog appears unless all six non-DNS statuses are 1.
 */
using AldaNia.ConnectivityModel;
using AldaNia.Model;
using AldaNia.SeriLog;
using AldaNia.Service;
using AldaNia.ViewModels;
using AldaNia.Views;
using DistributorWave.HardwareInterface.BlobStorage;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DataConverter = AldaNia.ConnectivityModel.DataConverter;
using MessageBox = System.Windows.MessageBox;
namespace AldaNia.ViewModels
{
    public class ConnectivityTestViewViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The test methods give every status 0 when not run or reset, 1 when passed and 2 when
        /// failed.
        /// </summary>
        private int _timeAPIStatus;
        private int _dnsStatus;
        private int _ntpServerStatus;
        private int _webSocketStatus;
        private int _sendToIOTHubStatus;
        private int _receiveFromIOTHubStatus;
        private int _blobTestStatus;
        /// <summary>
        /// Replaced as a whole by SetTestItems, never edited in place, so a new collection instance
        /// is raised to the view after each status change.
        /// </summary>
        private ObservableCollection<ConnectivityModel.TestItem> _testItemList;
        private bool _testingStarted;
        private bool _thisViewActive;
        private ConnectivityModel.TestItem _selectedItem;
        private bool _wirelessNetworkUsed;

        public int TimeAPIStatus
        {
            get { return _timeAPIStatus; }
            // Unlike the other status setters, this one does not call SetTestItems. The Time API
            // row therefore shows a new value only after another status setter rebuilds the list.
            set { SetProperty(ref _timeAPIStatus, value); }
        }
        
        public int DnsStatus
        {
            get { return _dnsStatus; }
            set { SetProperty(ref _dnsStatus, value);
                // Rebuilding the list after each status change is what refreshes the row's status
                // in the view, since the rows copy the status value when they are created.
                SetTestItems();
            }
        }

        public int NtpServerStatus
        {
            get { return _ntpServerStatus; }
            set { SetProperty(ref _ntpServerStatus, value);
                SetTestItems();
            }
        }
        public int WebSocketStatus
        {
            get { return _webSocketStatus; }
            set
            {
                SetProperty(ref _webSocketStatus, value);
                SetTestItems();
            }
        }

        public int SendToIOTHubStatus
        {
            get { return _sendToIOTHubStatus; }
            set
            {
                SetProperty(ref _sendToIOTHubStatus, value);
                SetTestItems();
            }
        }

        public int ReceiveFromIOTHubStatus
        {
            get { return _receiveFromIOTHubStatus; }
            set { SetProperty(ref _receiveFromIOTHubStatus, value);
                SetTestItems();
            }
        }

        public int BlobTestStatus
        {
            get { return _blobTestStatus; }
            set { SetProperty(ref _blobTestStatus, value);
                SetTestItems();
            }
        }
      

        /// <summary>
        /// Test reads rows by position (0 to 6), so the order built in SetTestItems must match the
        /// order of the checks.
        /// </summary>
        public ObservableCollection<ConnectivityModel.TestItem> TestItemList
        {
            get => _testItemList;
            set => SetProperty(ref _testItemList, value);
        }

        public bool TestingStarted
        {
            get => _testingStarted;
            set
            {
                // The constructor sets this before StartCommand exists, hence the null check.
                // Raising CanExecuteChanged makes the Start button re-query CanRunStart, which
                // disables it while a run is in progress.
                SetProperty(ref _testingStarted, value);
                if (StartCommand != null)
                {
                    StartCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool ThisViewActive
        {
            get => _thisViewActive;
            set => SetProperty(ref _thisViewActive, value);
        }

        /// <summary>
        /// Set to the row of the check that is running, so the view can highlight it. RunStart
        /// clears it first.
        /// </summary>
        public ConnectivityModel.TestItem SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public bool WirelessNetworkUsed
        {
            get => _wirelessNetworkUsed;
            set => SetProperty(ref _wirelessNetworkUsed, value);
        }

        public DelegateCommand<object> StartCommand { get; set; }
        public DelegateCommand<object> RowCommand { get; set; }
        public DelegateCommand HelpCommand { get; set; }

        private IDWLogger _logger;
        /// <summary>
        /// Read once when the object is created. The message builders parse it as a hexadecimal
        /// number, so it must hold only hex digits and fit in 64 bits, or long.Parse throws.
        /// </summary>
        private readonly string _uniqueID = AppConfig.ReadDeviceID();
        private ISerialEnginePortService _portService;
        /// <summary>
        /// Created once and shared: its token goes to the WebSocket client and is checked by the
        /// poke wait loops and the post-association wait.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private IAppendMessage _textMessageOutput;
        /// <summary>
        /// This field and the two IoT fields below are created by PowerOn during the WebSocket
        /// check and reused by the IoT Hub check that follows.
        /// </summary>
        private ValbeliaWebSocketClient _webSocketClient;
        private IoTDeviceRegistrar _iotDeviceRegistrar;
        private IoTClientImpersonator _ioTClientImpersonator;
        private List<ImageFileInfo> _imageFileCollection;
        private ProductRegistrationInfo _productRegistrationInfo;
        /// <summary>
        /// Besides storing the services, this subscribes to the port service's wireless event and
        /// to tab activation events, and builds the commands.
        /// </summary>
        public ConnectivityTestViewViewModel(IEventAggregator eventAggregator, IDWLogger logger,ISerialEnginePortService portService)
        {
            _eventAggregator = eventAggregator;
            // Assigned before StartCommand is created; the TestingStarted setter tolerates the
            // null command.
            TestingStarted = false;
            _webSocketClient = null;
            _logger = logger;
         _portService = portService;
            _portService.WirelessNetworkUsed += PortService_WirelessNetworkUsed;
            _cancellationTokenSource = new CancellationTokenSource();
            StartCommand = new DelegateCommand<object>(RunStart, CanRunStart);
            RowCommand = new DelegateCommand<object>(RowClicked);
            HelpCommand = new DelegateCommand(Help, CanHelp);

            // Each status setter except TimeAPIStatus calls SetTestItems, so these assignments
            // also build TestItemList. Test needs that list to exist before it indexes rows 0 to
            // 6.
            DnsStatus = 0;
            NtpServerStatus = 0;
            TimeAPIStatus = 0;
            WebSocketStatus = 0;
            SendToIOTHubStatus = 0;
            ReceiveFromIOTHubStatus = 0;
            BlobTestStatus = 0;

            _eventAggregator.GetEvent<ViewActivateEvent>().Subscribe(ViewActivateMessageReceived);
        }

        /// <summary>
        /// Leaves every field at its default: no commands, no services and no TestItemList.
        /// Starting a run on an instance built this way would fail on the missing list and output.
        /// </summary>
        public ConnectivityTestViewViewModel()
        {
        }

        /// <summary>
        /// Marks this view active or inactive. On activation it stops polling on all ports and
        /// passes the current wireless-network state to the port service.
        /// </summary>
        private void ViewActivateMessageReceived(int tabIndex)
        {
            if (tabIndex == 0)  //0 is Connectivity Test tab
            {
                ThisViewActive = true;
                _portService.StopAllPortsPolling(true);
                if (MainWindowViewModel.IfWirelessNetworkUp())
                {
                    _portService.SetWirelessNetworkStatus(true);
                }
                else
                {
                    _portService.SetWirelessNetworkStatus(false);
                }
            }
            else
            {
                ThisViewActive = false;
            }
        }
        void PortService_WirelessNetworkUsed(object sender, WirelessUpArgs e)
        {
            // Copies the flag from the port service event into the bindable property so the view
            // can react to it.
            WirelessNetworkUsed = e.WirelessUsed;
        }

        private void SetTestItems()
        {
            // Seven rows in the order the checks run. NTP and time API addresses are read from
            // configuration at each rebuild, and each row takes the status value current at that
            // moment.
            TestItemList = new ObservableCollection<ConnectivityModel.TestItem>
            {
                new ConnectivityModel.TestItem() {ItemName="DHCP/DNS",Url=string.Empty,Status=DnsStatus},
                new ConnectivityModel.TestItem() {ItemName="NTP Server (Standard UDP port 123)",Url=AppConfig.ReadNTPServerURL(),Status=NtpServerStatus},
                new ConnectivityModel.TestItem() {ItemName="Time API (TCP port 80 (http))",Url=AppConfig.ReadTimeAPIBaseURL(),Status=TimeAPIStatus},
                new ConnectivityModel.TestItem() {ItemName="Web Socket (TCP port 443 (https))",Url="iot.service.example",Status=WebSocketStatus},
                new ConnectivityModel.TestItem() {ItemName="IoT Hub Send (TCP port 443 (https))",Url="",Status=SendToIOTHubStatus},
                new ConnectivityModel.TestItem() {ItemName="IoT Hub Receive (TCP port 443 (https))",Url="",Status=ReceiveFromIOTHubStatus},
                new ConnectivityModel.TestItem() {ItemName="Storage BLOB (TCP port 443 (https))",Url="",Status=BlobTestStatus}
            };
        }
        private void RowClicked(object obj)
        {
        }


        /// <summary>
        /// async void is needed to serve as a command handler. Test catches its own exceptions, but
        /// ClearContent runs before it, outside any try.
        /// </summary>
        private async void RunStart(object obj)
        {
            
                SelectedItem = null;
            // DnsStatus is not reset here; TestDns overwrites it during the run anyway. Each reset
            // also rebuilds the rows, so the view shows blank results before the checks start.
            NtpServerStatus = 0;
            TimeAPIStatus = 0;
            WebSocketStatus = 0;
            SendToIOTHubStatus = 0;
            ReceiveFromIOTHubStatus = 0;
            BlobTestStatus = 0;

                TestingStarted = true;

                // Clears the output only after the reset, so the text shown belongs to the new run
                // alone.
                ClearContent();
                await TestAsync();

            // Runs after the await, once every check has finished or Test has caught an exception.
            // That re-enables Start through the setter.
            TestingStarted = false;
            
            // A run counts as failed unless all six non-DNS checks reached 1. A check left at 0,
            // for example IoT Hub receive after a poke timeout, also counts as a failure.
            if (AnyFailure())
            {
                ShowFailureMessage();
            }
            
        }

        /// <summary>
        /// The DNS result is not part of this decision. For example, statuses 1,1,1,1,2,1 return
        /// true because receive failed.
        /// </summary>
        private bool AnyFailure()
        {
            if(NtpServerStatus == 1 
                && TimeAPIStatus == 1 
                && WebSocketStatus == 1 
                && SendToIOTHubStatus == 1 
                && ReceiveFromIOTHubStatus == 1 
                && BlobTestStatus == 1)
            {
                return false;
            }
            else
            {
                return true;
            }    
        }

        private static void ShowFailureMessage()
        {
            // ShowDialog blocks until the user closes the dialog.
            FailureResult failureResult = new FailureResult();
             failureResult.ShowDialog();
        }

        private bool CanRunStart(object obj)
        {
            return !TestingStarted;
        }

        /// <summary>
        /// StartNew moves the blocking work onto a thread-pool thread: sleeps, .Result, WaitOne and
        /// synchronous socket reads. The status setters and AddNewMessage therefore run from that
        /// thread.
        /// </summary>
        private async Task TestAsync()
        {
            await Task.Factory.StartNew(() =>
            {
                Test();
            });
        }

        /// <summary>
        /// Each check catches its own failures, so one failing check does not stop the ones after
        /// it. This outer catch logs anything that escapes them and writes it to the output.
        /// </summary>
        private void Test()
        {
            try
            {
                AddNewMessage("Cloud Connection Test started...");

                SelectedItem = TestItemList[0];
                TestDns();
                SelectedItem = TestItemList[1];
                TestingNTPServer();
                SelectedItem = TestItemList[2];
                TestTimeAPI();
                SelectedItem = TestItemList[3];
                TestWebSocket();

                // Depends on the WebSocket check just above, which creates _webSocketClient and
                // _ioTClientImpersonator.
                TestInteractingWithIoTHub();

                TestBlobDownload();
                AddNewMessage("Test Complete");
            }
            catch (Exception ex)
            {
                _logger.LogError("Test Exception: "+ ex.ToString());
                AddNewMessage("Testing Error: " + ex.ToString());
            }
        }

        private void TestInteractingWithIoTHub()
        {
            // Row 4 is highlighted for the send step; SendDebugMessageWithValidation moves the
            // highlight to row 5 when it reaches the receive step.
            SelectedItem = TestItemList[4];
            AddNewMessage("Start IoT Hub test");
            SendDebugMessageWithValidation();
            AddNewMessage("End IoT Hub test");
        }

        /// <summary>
        /// Success means only that the downloader returned a non-null byte array; the contents are
        /// not inspected. An exception sets the status to 2 and is logged but not written to the
        /// output.
        /// </summary>
        private void TestBlobDownload()
        {
            AddNewMessage("Start BLOB test");

            SelectedItem = TestItemList[6];

            try
            {
             
                    string uri = AppConfig.ReadBlobTestUrl();

                    // Built from the process's current working directory, so the downloaded file
                    // lands wherever the process was started from.
                    string fileName = System.IO.Directory.GetCurrentDirectory() + "\\blobtest.sec";

                    ImageFileDownloader fileDownloader = new ImageFileDownloader(uri,fileName,_logger);

                    // The argument 1000 is passed through to ImageFileDownloader unchanged.
                    Byte[] blobBytes = fileDownloader.DownloadData(1000);

                    if(blobBytes != null)
                    {
                         BlobTestStatus = 1;
                        AddNewMessage("Storage BLOB test successful"); 
                        _logger.LogInfo($"TestBlobDownload: {blobBytes.Length}");
                    }
                    else
                    {
                        BlobTestStatus = 2;
                        _logger.LogError("Storage BLOB test failed");
                        AddNewMessage($"Unable to upload data to BLOB Storage server. Please make sure incoming and outgoing TCP traffic is permitted on port 443 to storage-qa.service.example. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                }
             }
                catch (Exception ex)
                {
                    BlobTestStatus = 2;
              
                   
                _logger.LogError(ex.ToString());
                }
        }

        /// <summary>
        /// Passes when name resolution of a fixed public host returns at least one address. A
        /// resolution error raises an exception, which is caught and reported the same way as an
        /// empty result, plus the exception text.
        /// </summary>
        private void TestDns()
        {
            try
            {
                AddNewMessage("Start DNS test");
                if (System.Net.Dns.GetHostAddresses("www.google.com").Length != 0)
                {
                    DnsStatus = 1;
                }
                else
                {
                    DnsStatus = 2;
                    AddNewMessage("DNS resolution issue. Please check your local DHCP and DNS configuration. Check the firewall configuration to confirm that port 67 is open for UDP traffic to the DHCP server, and that port 53 is open for TCP and UDP traffic to the specified DNS server. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                }
                AddNewMessage("End DNS test");
            }
            catch (Exception ex)
            {
                DnsStatus = 2;
                AddNewMessage("DNS resolution issue. Please check your local DHCP and DNS configuration. Check the firewall configuration to confirm that port 67 is open for UDP traffic to the DHCP server, and that port 53 is open for TCP and UDP traffic to the specified DNS server. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                AddNewMessage(ex.Message);
                _logger.LogError(ex.ToString());
            }
        }

        private void TestingNTPServer()
        {
            try
            {
                AddNewMessage("Start NTP Server test");
                string ntpServerName = AppConfig.ReadNTPServerURL();
                // Five separate queries, each on a new connection and 10 ms apart; all five must
                // succeed. The first exception jumps to the catch, and NtpServerStatus only
                // becomes 1 after the fifth query.
                for (int index = 0; index < 5; index++)
                {
                    var connection = new NtpClient.NtpConnection(ntpServerName);
                    var time = connection.GetUtc();
                    _logger.LogInfo(time.ToString());
                    Thread.Sleep(10);
                }

                NtpServerStatus = 1;
                AddNewMessage("End NTP Server test");
            }
            catch (Exception ex)
            {
                NtpServerStatus = 2;
                AddNewMessage("Unable to communicate with the CEL-FI NTP server. Please make sure outgoing UDP traffic is permitted on port 123 to ntp.service.example and that inbound UDP traffic from this address is permitted on ports 1023 and greater. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                AddNewMessage(ex.Message);
                _logger.LogError(ex.ToString());
            }
        }

        private void TestWebSocket()
        {
            AddNewMessage("Start Web Socket test");
            try
            {
                // PowerOn performs the WebSocket handshake. The status becomes 1 whenever PowerOn
                // returns without throwing, including when its handshake reply did not match and
                // only a validation report was made.
                PowerOn();
                WebSocketStatus = 1;
            }
            catch (Exception ex)
            {
                WebSocketStatus = 2;
                AddNewMessage("Unable to open a connection with iot.service.example. Please review the firewall configuration to ensure that TCP traffic is permitted to this address on port 443. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                AddNewMessage(ex.Message);
            }
            AddNewMessage("End Web Socket test");
        }
        /// <summary>
        /// Must be called before a run starts: AddNewMessage and ClearContent call straight through
        /// this field, so a null output throws NullReferenceException.
        /// </summary>
        public void SetTextMessageOutputInterface(IAppendMessage output)
        {
            _textMessageOutput = output;
        }
        private void AddNewMessage(string text)
        {
            _textMessageOutput.AppendTextLine(text);
        }

        private void ClearContent()
        {
            _textMessageOutput.ClearContent();
        }

        /// <summary>
        /// Each call creates a new client, replacing the previous one, with the configured server,
        /// device ID, shared token, retry count, retry sleep and a 4096 buffer. It then reads two
        /// messages.
        /// </summary>
        private void HandshakeWithWSS(out string firstMessage, out string secondMessage)
        {
            firstMessage = string.Empty;
            secondMessage = string.Empty;
            _webSocketClient = new ValbeliaWebSocketClient(AppConfig.ReadWebSocketServerName(), _uniqueID, _cancellationTokenSource.Token,AppConfig.ReadWebSocketRetryCount(),AppConfig.ReadWebSocketRetrySleepInMS(), 4096);
            firstMessage = _webSocketClient.Receive();
            // Both sides are lowered so the match ignores case. If the first read is the HTTP 101
            // upgrade reply, it is discarded and the next read becomes the first message.
            if (firstMessage != null && firstMessage.ToLower().Contains("HTTP/1.1 101 Switching Protocols Upgrade: Websocket".ToLower()))
            {
                firstMessage = _webSocketClient.Receive();
            }
            _logger.LogInfo(firstMessage);
            secondMessage = _webSocketClient.Receive();
            _logger.LogInfo(secondMessage);
        }

        /// <summary>
        /// The reply is read as comma-separated fields: field 1 is the IoT Hub URL, field 2 is R or
        /// U, and field 3 is the registry key. For example "x,hub.example,R,k1" gives URL
        /// "hub.example", registered, key "k1". The second message must be C2D, ignoring case.
        /// </summary>
        private void PowerOn(bool autoAssocSystem = true)
        {
            string firstMessage = String.Empty, secondMessage = String.Empty;
            _logger.LogInfo("Powering on device " +_uniqueID);
            HandshakeWithWSS(out firstMessage, out secondMessage);
            if ((firstMessage.Contains(",U,") || firstMessage.Contains(",R,")) && secondMessage.ToUpper().Equals("C2D"))
            {
                var elements = firstMessage.Split(',');
                // Any field value other than "R" is treated as not registered, even though the
                // outer test also let ",R," or ",U," match elsewhere in the text.
                if (elements[2].Equals("R"))
                {
                    _logger.LogInfo("Device is associated with server side, no need to send AssocSystem for "+_uniqueID);
                    _productRegistrationInfo = new ProductRegistrationInfo {IsRegistered = true};
                }
                else
                {
                    _logger.LogInfo("Device is NOT associated with server side, need to send AssocSystem for " + _uniqueID);
                    _productRegistrationInfo = new ProductRegistrationInfo {IsRegistered = false};
                }
                var readRegistryKey = elements[3];
                var iotHubUrl = elements[1];
                
                _logger.LogInfo("IoT Hub URL: " + iotHubUrl);
                // Only the key's length is logged, not the key itself.
                _logger.LogInfo($"readRegistryKey length={readRegistryKey.Length}");
                // Both clients are built from the same hub URL and key, and the impersonator acts
                // as this device ID. SendDebugMessage and ReceiveIoTMessage use it later.
                _iotDeviceRegistrar = new IoTDeviceRegistrar(_logger,DataConverter.MakeIotConnectonString(iotHubUrl,Constants.ReadRegistryKeyName,readRegistryKey));
                _ioTClientImpersonator = new IoTClientImpersonator(_logger,iotHubUrl,_uniqueID, readRegistryKey);
                AddNewMessage("WebSocket Test Successful");
                // autoAssocSystem defaults to true, and TestWebSocket calls PowerOn without an
                // argument. In this class the association branch below therefore runs only for an
                // explicit false.
                if (!autoAssocSystem)
                {
                    _logger.LogInfo("Sending AssocSystem to device " + _uniqueID);
                    SendAssocMessage();
                    var postAssocSystemValidationWaitInMs = AppConfig.ReadPostAssocSystemValidationWaitInMS();
                    // Waits the configured time, or less if the shared token is cancelled first,
                    // before handshaking again to see whether the server now reports R.
                    _cancellationTokenSource.Token.WaitHandle.WaitOne(postAssocSystemValidationWaitInMs);
                    HandshakeWithWSS(out firstMessage, out secondMessage);
                    // This re-check compares "C2D" exactly, while the first check upper-cased the
                    // message.
                    if (firstMessage.Contains(",R,") && secondMessage.Equals("C2D"))
                    {
                        _logger.LogInfo("After sending AssocSystem, received message from WSS that device is assciated with server side.");
                    }
                    else if (ValidationMonitor.IsRunning)
                    {
                        ValidationMonitor.Monitor.Report(new ValidationData(
                            "CelfiDeviceBase.PowerOn",
                            ValidationType.AssocSystem,
                            ValidationResult.Fail,
                            new[] { "UniqueId" },
                            new object[] { _uniqueID },
                            new[] { "firstMessage", "secondMessage" },
                            new object[] { firstMessage, secondMessage },
                            "First handshake with WSS returned U, sent AssocSystem but did NOT receive R on second handshake with WSS")
                        );
                    }
                }
            }
            else
            {
                // A handshake that does not match is only reported to ValidationMonitor when it is
                // running; nothing is thrown, so the caller still treats PowerOn as having
                // succeeded.
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData(
                        "CelfiDeviceBase.PowerOn",
                        ValidationType.WebSocketHandshake,
                        ValidationResult.UnexpectedResponse,
                        new[] { "WebSocketServerName", "UniqueIdStr" },
                        new object[] { AppConfig.ReadWebSocketServerName(), _uniqueID },
                        new[] { "firstMessage", "secondMessage" },
                        new object[] { firstMessage, secondMessage },
                        "firstMessage should contain ,U, or ,R, and secondMessage should contain C2D but did not")
                    );
                }
            }
        }
        /// <summary>
        /// Cancelling the shared source ends the post-association wait and makes the poke wait
        /// loops throw OperationCanceledException. The source is never recreated, so the
        /// cancellation stays in effect for later runs.
        /// </summary>
        private void PowerOff()
        {
            _cancellationTokenSource.Cancel();
        }

        private void SendAssocSystem()
        {
            var d2CMsg = new d2cMsg();
            // The device ID is parsed as hexadecimal, e.g. "00000000000000FF" becomes 255. A hex
            // value with the top bit set gives a negative long, and the ulong cast below keeps the
            // same bits.
            d2CMsg.hdr.uniqueID = long.Parse(_uniqueID, System.Globalization.NumberStyles.HexNumber);
            d2CMsg.hdr.version = 2;
            d2CMsg.hdr.type = D2CMSGTYPE.D2CMSG_REGISTER_ASSOC_SYSTEM;

            var d2CMsgAssocSystem = new d2cMsg_Register_Assoc_System();
            d2CMsgAssocSystem.siteID = 0;
            d2CMsgAssocSystem.systemID = (ulong)d2CMsg.hdr.uniqueID;
            d2CMsgAssocSystem.systemIPAddress = System.Net.IPAddress.Parse("8.8.8.8").GetAddressBytes();
            // numSystemAttrib must agree with the array length; here both are 1.
            d2CMsgAssocSystem.numSystemAttrib = 1;
            d2CMsgAssocSystem.systemAttrib = new systemAttribType[1];
            d2CMsgAssocSystem.systemAttrib[0] = new systemAttribType();
            d2CMsgAssocSystem.systemAttrib[0].nameStr = "Name-" + _uniqueID;
            d2CMsgAssocSystem.systemAttrib[0].valStr = "Value-" + _uniqueID;
            d2CMsg.payload = d2CMsgAssocSystem.ToByteArray();
            // Set after serializing the payload so the header carries the actual byte count.
            d2CMsg.hdr.payloadSize = (uint)d2CMsg.payload.Length;

            _ioTClientImpersonator.Send(Constants.AssocSystemPrefix + _uniqueID, d2CMsg.ToByteArray());
        }

        private void SendAssocMessage()
        {
            var d2CMsg = new d2cMsg();
            d2CMsg.hdr.uniqueID = long.Parse(_uniqueID, System.Globalization.NumberStyles.HexNumber);
            d2CMsg.hdr.version = 2;
            d2CMsg.hdr.type = D2CMSGTYPE.D2CMSG_REGISTER_ASSOC_SYSTEM;

            var d2CMsgAssocSystem = new d2cMsg_Register_Assoc_System();
            d2CMsgAssocSystem.siteID = 0;
            d2CMsgAssocSystem.systemID = (ulong)d2CMsg.hdr.uniqueID;
            d2CMsgAssocSystem.systemIPAddress = System.Net.IPAddress.Parse("8.8.8.8").GetAddressBytes();
            // Same message as SendAssocSystem but with no attributes; the count and the empty
            // array are kept in step.
            d2CMsgAssocSystem.numSystemAttrib = 0;   
            d2CMsgAssocSystem.systemAttrib = new systemAttribType[0];

            d2CMsg.payload = d2CMsgAssocSystem.ToByteArray();
            d2CMsg.hdr.payloadSize = (uint)d2CMsg.payload.Length;

            var payloadBytes = d2CMsg.ToByteArray();
            try
            {
                _ioTClientImpersonator.Send(Constants.AssocSystemPrefix + "909090", payloadBytes);
            }
            catch (Exception e)
            {
                if (ValidationMonitor.IsRunning)
                {
                    var parameterNames = new[] { "MessageId", "d2cMsg_Register_Assoc_System", "payloadSize", "D2CMSGTYPE.D2CMSG_REGISTER_ASSOC_SYSTEM" };
                    var parameterValues = new object[] { Constants.AssocSystemPrefix + "Quatra", d2CMsgAssocSystem, d2CMsg.hdr.payloadSize, D2CMSGTYPE.D2CMSG_REGISTER_ASSOC_SYSTEM};
                    var resultNames = new[] { "Exception" };
                    var resultValues = new object[] { e };
                    ValidationMonitor.Monitor.Report(new ValidationData("CelfiDeviceBase.SendAssocMessage", ValidationType.SendD2CMessage, ValidationResult.UnexpectedException,
                        parameterNames, parameterValues, resultNames, resultValues, e.Message));
                }
                // throw; rethrows the original exception with its stack trace, so PowerOn sees the
                // send failure after the optional report.
                throw;
            }
        }

        private void PrepareImageFileInfo()
        {
            // A fixed set of five image types with version strings. SendSWVersion sends it and
            // returns it for comparison with the reply.
            _imageFileCollection = new List<ImageFileInfo>
            {
                new ImageFileInfo {ImageType = IMAGETYPES.WAVE2_IMAGETYPE_NU, VersionString = "700N036-029-040"},
                new ImageFileInfo {ImageType = IMAGETYPES.WAVE2_IMAGETYPE_NU_PIC32, VersionString = "700N046-003-039"},
                new ImageFileInfo {ImageType = IMAGETYPES.WAVE2_IMAGETYPE_NU_BT, VersionString = "700N041-003-004"},
                new ImageFileInfo { ImageType = IMAGETYPES.WAVE2_IMAGETYPE_NU_SCFG, VersionString = "700N037-FTGB-AV" },
                new ImageFileInfo { ImageType = IMAGETYPES.WAVE2_IMAGETYPE_NU_UCFG, VersionString = "700N037-FTGB-AV" }
            };
        }

        /// <summary>
        /// Rebuilds _imageFileCollection on every call, sends it, and returns the same list so the
        /// caller can check the cloud's reply against what was reported.
        /// </summary>
        private List<ImageFileInfo> SendSWVersion()
        {
            PrepareImageFileInfo();
            SendSWVersion(_imageFileCollection);
            return _imageFileCollection;
        }

        private void SendSWVersion(List<ImageFileInfo> imageFileInfoCollection)
        {
            var swVer = new d2cMsg_SwVer();
            // A null list still sends one placeholder image with version "1". An empty list leaves
            // numImages at 0, and the check below then sends nothing.
            if (imageFileInfoCollection == null)
            {
                swVer.numImages = 1;
                swVer.images = new swImageCurrentType[1];
                swVer.images[0].imagetype = IMAGETYPES.WAVE2_IMAGETYPE_NU;
                swVer.images[0].version = "1";
            }
            else
            {
                swVer.numImages = 0;
                if (imageFileInfoCollection.Count > 0)
                {
                    swVer.numImages = (uint)imageFileInfoCollection.Count;
                    swVer.images = new swImageCurrentType[imageFileInfoCollection.Count];


                    // Each iteration writes only its own index, so no two iterations touch the
                    // same array element.
                    Parallel.ForEach(Enumerable.Range(0, imageFileInfoCollection.Count), (int index) =>
                    {
                        swVer.images[index].imagetype = imageFileInfoCollection[index].ImageType;
                        swVer.images[index].version = imageFileInfoCollection[index].VersionString;
                    });
                }
            }
            // Guards the empty-list case: with zero images no message is built or sent.
            if (swVer.numImages > 0)
            {
                var d2CMsg = new d2cMsg();
                d2CMsg.hdr.uniqueID = long.Parse(_uniqueID, System.Globalization.NumberStyles.HexNumber);
                d2CMsg.hdr.version = 1;
                d2CMsg.hdr.type = D2CMSGTYPE.D2CMSG_SWVER;

                d2CMsg.payload = swVer.ToByteArray();
                d2CMsg.hdr.payloadSize = (uint)d2CMsg.payload.Length;
                try
                {
                    AddNewMessage("Sending: " + d2CMsg.ToString());
                    _ioTClientImpersonator.Send(Constants.SendSWVersionPrefix + "909090", d2CMsg.ToByteArray());
                }
                catch (Exception e)
                {
                    if (ValidationMonitor.IsRunning)
                    {
                        var parameterNames = new[] { "MessageId", "d2cMsg_SwVer", "PayloadSize", "D2CMSGTYPE.D2CMSG_SWVER" };
                        var parameterValues = new object[] { Constants.SendSWVersionPrefix + "909090", swVer, d2CMsg.hdr.payloadSize, D2CMSGTYPE.D2CMSG_SWVER };
                        var resultNames = new[] { "Exception" };
                        var resultValues = new object[] { e };
                        ValidationMonitor.Monitor.Report(new ValidationData("CelfiDeviceBase.SendSWVersion", ValidationType.SendD2CMessage, ValidationResult.UnexpectedException,
                            parameterNames, parameterValues, resultNames, resultValues, e.Message));
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Keeps everything up to and including the last ".net". For "abc.net/x", index is 3 and
        /// the length 9 exceeds 7, so "abc.net" is returned. Text without ".net", with ".net" at
        /// position 0, or ending in ".net" comes back unchanged.
        /// </summary>
        private string ProcessPokeMessage(string pokeMessage)
        {
            int index = pokeMessage.LastIndexOf(".net");
            string msg = pokeMessage;
            if (index > 0)
            {
                if (pokeMessage.Length > (index + 4))
                {
                    msg = pokeMessage.Substring(0, (index + 4));
                }
                else
                {
                    msg = pokeMessage;
                }
            }
            return msg;
        }

        /// <summary>
        /// A background read waits for a poke while a debug parameter request is sent. The poke is
        /// then awaited with a polling timeout. If it arrives, the IoT reply is fetched and
        /// checked. Send failures or a timeout set send status 2; a bad or missing reply sets
        /// receive status 2.
        /// </summary>
        private void SendDebugMessageWithValidation()
        {
            try
            {
                ManualResetEvent pokeReceived = new ManualResetEvent(false);
                string pokeMessage = string.Empty;
                // Reconnects the client created during the WebSocket check. If that check threw
                // before the client was created, this throws and the outer catch marks the send as
                // failed.
                _webSocketClient.Connect(_webSocketClient.GetRetryCount());
                // The continuation signals pokeReceived only for a non-empty message. A failed or
                // empty read leaves the event unset, and the wait loop below times out.
                Task.Run(() =>
                {
                    pokeMessage = _webSocketClient.Receive();
                }).ContinueWith((t) =>
               {
                   if (!String.IsNullOrEmpty(pokeMessage))
                   {
                       var msg = ProcessPokeMessage(pokeMessage);
                       _logger.LogInfo("Received Cloud to Device message: " + msg);
                       AddNewMessage("Poke Message: " + msg);
                       _logger.LogInfo("Poke Message: " + msg);
                       pokeReceived.Set();
                   }

               });
                this.SendDebugMessage();
                // Set as soon as SendDebugMessage returns, since a send failure throws to the
                // outer catch. A poke timeout below changes it back to 2.
                SendToIOTHubStatus = 1;
                bool timeout = false;
                int loopCounter = 0;
                int pokeWaitLoopIntervalInMs = AppConfig.ReadPokeWaitLoopIntervalInMS();
                int pokeTotalWaitInMs = AppConfig.ReadPokeTotalWaitInMS();
                while (!timeout)
                {
                    if (pokeReceived.WaitOne(pokeWaitLoopIntervalInMs))
                    {
                        break;
                    }
                    loopCounter++;
                    // A timeout occurs once the elapsed intervals exceed the total. With 500 and
                    // 2000, the check is made after waits of 500 to 2500 ms, and only the fifth
                    // wait (2500 ms) times out. An interval of 0 never passes the total, so the
                    // loop then ends only on a poke or cancellation.
                    if ((loopCounter * pokeWaitLoopIntervalInMs) > (pokeTotalWaitInMs))
                    {
                        timeout = true;
                        break;
                    }
                    else
                    {
                        _logger.LogInfo(string.Format("Waited {0} of {1} milliseconds for Cloud to Device Message.", loopCounter * pokeWaitLoopIntervalInMs, pokeTotalWaitInMs));
                        if (this._cancellationTokenSource.IsCancellationRequested)
                        {
                            throw new OperationCanceledException("While waiting for Cloud to Device message");
                        }
                    }
                }

                if (!timeout)
                {

                    try
                    {
                        // 500 attempts 100 ms apart, so up to about 50 seconds before null is
                        // returned, which ValidateDebugMessage turns into a failure.
                        var message = ReceiveIoTMessage(500);
                        SelectedItem = TestItemList[5];
                        if (ValidateDebugMessage(message))
                        {
                            ReceiveFromIOTHubStatus = 1;
                            AddNewMessage("CEL-FI IoT Hub returns successfully");
                        }
                        else
                        {
                            ReceiveFromIOTHubStatus = 2;
                            AddNewMessage($"Unable to send data to the IoT Hub. Please make sure incoming and outgoing TCP traffic is permitted on port 443 to iothub-qa.service.example. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                        }
                    }
                    catch (Exception ex)
                    {
                        ReceiveFromIOTHubStatus = 2;
                        _logger.LogError(ex.ToString());
                        AddNewMessage($"Unable to send data to the IoT Hub. Please make sure incoming and outgoing TCP traffic is permitted on port 443 to iothub-qa.service.example. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                        AddNewMessage(ex.ToString());
                    }

                }
                else
                {
                    // On timeout ReceiveFromIOTHubStatus stays at its reset value of 0, which
                    // AnyFailure also treats as a failure.
                    SendToIOTHubStatus = 2;
                    AddNewMessage($"Unable to send data to the IoT Hub. Please make sure incoming and outgoing TCP traffic is permitted on port 443 to iothub-qa.service.example. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                SendToIOTHubStatus = 2;

                AddNewMessage($"Unable to send data to the IoT Hub. Please make sure incoming and outgoing TCP traffic is permitted on port 443 to iothub-qa.service.example. More information is avilable on the “Cloud Connection overview” help page (in the right column).");
                AddNewMessage(ex.Message);
            }
        }

        /// <summary>
        /// Sends a parameter-get request for the debug log level through the impersonator. The
        /// reply to it is what ValidateDebugMessage later expects. Send errors are reported when
        /// monitoring runs, then rethrown.
        /// </summary>
        private void SendDebugMessage()
        {
            var d2CMsg = new d2cMsg();
            d2CMsg.hdr.uniqueID = long.Parse(_uniqueID, System.Globalization.NumberStyles.HexNumber);
            d2CMsg.hdr.version = 1;
            d2CMsg.hdr.type = D2CMSGTYPE.D2CMSG_PARAM_GET;

            var getDebugInfo = new d2cMsg_Param_Get();
            getDebugInfo.param = PARAMTYPES.WAVE2_PARAMTYPE_DEBUG_LOGLEVEL;
            getDebugInfo.optarg1 = "00";
            getDebugInfo.optarg2 = "00";
            getDebugInfo.optarg3 = "00";
            d2CMsg.payload = getDebugInfo.ToByteArray();
            // The payload is serialized first so payloadSize matches the bytes actually sent.
            d2CMsg.hdr.payloadSize = (uint)d2CMsg.payload.Length;

            try
            {
                _logger.LogInfo("Sending: " + d2CMsg.ToString());
                _ioTClientImpersonator.Send(Constants.SendSWVersionPrefix + "909090", d2CMsg.ToByteArray());
            }
            catch (Exception e)
            {
                if (ValidationMonitor.IsRunning)
                {
                    var parameterNames = new[] { "MessageId", "d2cMsg_SwVer", "PayloadSize", "D2CMSGTYPE.D2CMSG_SWVER" };
                    var parameterValues = new object[]
                        {Constants.AssocBoardMultiPrefix + "909090", getDebugInfo, d2CMsg.hdr.payloadSize, D2CMSGTYPE.D2CMSG_PARAM_GET};
                    var resultNames = new[] { "Exception" };
                    var resultValues = new object[] { e };
                    ValidationMonitor.Monitor.Report(new ValidationData("SendDebugMessage", ValidationType.SendD2CMessage, ValidationResult.UnexpectedException,
                        parameterNames, parameterValues, resultNames, resultValues, e.Message));
                }

                throw;
            }

        }

        /// <summary>
        /// Same poke-and-wait pattern as SendDebugMessageWithValidation, but it sends the software
        /// version list and validates a software update reply. It does not call Connect first, and
        /// a timeout is only reported to ValidationMonitor.
        /// </summary>
        private void SendSWVersionWithValidation()
        {
            ManualResetEvent pokeReceived = new ManualResetEvent(false);
            string pokeMessage = string.Empty;
            Task.Run(() =>
            {
                pokeMessage = _webSocketClient.Receive();
                _logger.LogInfo("Poke Message: " + pokeMessage);
            }).ContinueWith((t) =>
            {
                if (!String.IsNullOrEmpty(pokeMessage))
                {
                    _logger.LogInfo("Received Cloud to Device message: " + pokeMessage);
                    _logger.LogInfo("Poke Message: " + pokeMessage);
                    _logger.LogInfo("Poke Message: " + pokeMessage);
                    pokeReceived.Set();
                }

            });
            var imageFiles = this.SendSWVersion();
            bool timeout = false;
            int loopCounter = 0;
            int pokeWaitLoopIntervalInMs = AppConfig.ReadPokeWaitLoopIntervalInMS();
            int pokeTotalWaitInMs = AppConfig.ReadPokeTotalWaitInMS();
            while (!timeout)
            {
                if (pokeReceived.WaitOne(pokeWaitLoopIntervalInMs))
                {
                    break;
                }
                loopCounter++;
                if ((loopCounter * pokeWaitLoopIntervalInMs) > (pokeTotalWaitInMs))
                {
                    timeout = true;
                    break;
                }
                else
                {
                    _logger.LogInfo(string.Format("Waited {0} of {1} milliseconds for Cloud to Device message", loopCounter * pokeWaitLoopIntervalInMs, pokeTotalWaitInMs));
                    if (this._cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("While waiting for Cloud to Device message");
                    }
                }
            }

            // Unlike the debug path, the poke text is processed only after the wait. Receive
            // errors are logged and reported, not shown.
            if (!timeout)
            {
                string msg = ProcessPokeMessage(pokeMessage);
                AddNewMessage("Poke Message: " + msg);
                try
                {
                    var message = ReceiveIoTMessage(500);
                    SelectedItem = TestItemList[5];
                    ValidateSWUpdateMessage(imageFiles, message);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                    if (ValidationMonitor.IsRunning)
                    {
                        ValidationMonitor.Monitor.Report(new ValidationData("SimulatorBase.ValidateBravoTia", ValidationType.SWUpdatePokeCheck, ValidationResult.UnexpectedException,
                        new string[] { }, new object[] { }, new string[] { }, new object[] { },
                        "Exception when receiving SW Update from Cloud"));
                    }
                }
            }
            else
            {
                if (ValidationMonitor.IsRunning)
                {
                    ValidationMonitor.Monitor.Report(new ValidationData("SimulatorBase.ValidateBravoTia", ValidationType.SWUpdatePokeCheck, ValidationResult.Fail,
                        new[] { "PokeWaitLoopIntervalInMS", "PokeTotalWaitInMS" }, new object[] { pokeWaitLoopIntervalInMs, pokeTotalWaitInMs },
                        new string[] { }, new object[] { },
                        "C2D Poke message never received. Timing out"));
                }
            }
        }

        /// <summary>
        /// A do-while always makes at least one attempt, even for 0 or negative retries. Each
        /// attempt sleeps 100 ms first, so retries = 500 means at most about 50 seconds.
        /// </summary>
        private Microsoft.Azure.Devices.Client.Message ReceiveIoTMessage(int retries)
        {
            int count = retries;
            Microsoft.Azure.Devices.Client.Message message = null;
            do
            {
                Thread.Sleep(100);
                message = _ioTClientImpersonator.Receive();
                count--;
            } while (message == null && count > 0);
            return message;
        }

        /// <summary>
        /// Parses the message body and writes its header fields to the output. Only a SWUPDATE
        /// reply lists its files and goes through Validate_c2dMsg_Swupdate; the multi-unit type and
        /// any other type return false.
        /// </summary>
        private bool ValidateSWUpdateMessage(List<ImageFileInfo> imageFiles, Microsoft.Azure.Devices.Client.Message message)
        {
            bool returnBool = false;
            _logger.LogInfo(string.Format("Validating SWUpdate Message for {0} against {1} image files", _uniqueID, imageFiles == null ? 0 : imageFiles.Count));
            C2DMSGTYPE msgType;
            object parseresult = null;
            var responsemsgobj = c2dMsg.FromByteArrayEx(new System.IO.BinaryReader(message.BodyStream), out msgType, out parseresult);
            // Formats the ID as 16 upper-case hex digits, so 255 becomes "00000000000000FF",
            // matching the form of the parsed device ID.
            var responseuniqueID = String.Format("{0:X16}", responsemsgobj.hdr.uniqueID);
            AddNewMessage(string.Format("Returned Unique ID: {0}, Version: {1}, Payload Size: {2}", responseuniqueID, responsemsgobj.hdr.version, responsemsgobj.hdr.payloadSize));
            switch (msgType)
            {
                case C2DMSGTYPE.C2DMSG_SWUPDATE:
                    c2dMsg_Swupdate swupdate = (c2dMsg_Swupdate)parseresult;
                    AddNewMessage(Environment.NewLine + string.Format("Receving Message: Number of files = {0}", swupdate.numFiles));
                    foreach (swUpdateFileType file in swupdate.files)
                    {
                        AddNewMessage(file.imagetype.ToString() + ", " + file.filename + ", " + file.dirname);
                    }
                    returnBool = Validate_c2dMsg_Swupdate(imageFiles, swupdate);
                    break;
                case C2DMSGTYPE.C2DMSG_SWUPDATE_MULTICU:
                 
                    break;
                default:
              
                    break;
            }

            return returnBool;
        }

        /// <summary>
        /// A null message is the timeout result of ReceiveIoTMessage and counts as failure.
        /// Otherwise the body is parsed and passes only if the header type is the parameter-get
        /// response.
        /// </summary>
        private bool ValidateDebugMessage(Microsoft.Azure.Devices.Client.Message message)
        {
            if (message == null)
            {
                return false;
            }
            else
            {
                _logger.LogInfo("Validating Debug Message for "+_uniqueID);
                C2DMSGTYPE msgType;
                object parseresult = null;
                var responsemsgobj = c2dMsg.FromByteArrayEx(new System.IO.BinaryReader(message.BodyStream), out msgType, out parseresult);
                var responseuniqueID = String.Format("{0:X16}", responsemsgobj.hdr.uniqueID);
                var payLoadType = responsemsgobj.hdr.type.ToString();
                _logger.LogInfo(string.Format("Returned Unique ID: {0}, Version: {1}, Payload Size: {2}, Reponse Type: {3}", responseuniqueID, responsemsgobj.hdr.version, responsemsgobj.hdr.payloadSize, payLoadType));
                return responsemsgobj.hdr.type == C2DMSGTYPE.C2DMSG_PARAM_GET_RSP;
            }
        }

        /// <summary>
        /// Logs the file count from the update and the number of local image entries, then returns
        /// true for any input.
        /// </summary>
        private bool Validate_c2dMsg_Swupdate(List<ImageFileInfo> imageFiles, c2dMsg_Swupdate swupdate)
        {
            bool returnBool = true;
           _logger.LogInfo(string.Format("Validating c2dMsg_Swupdate for {0}. swupdate object has {1} files. ImageFileCollection has {2} entries", _uniqueID, swupdate.numFiles, imageFiles == null ? 0 : imageFiles.Count));
            
            return returnBool;
        }
        
        /// <summary>
        /// The request is sent to the configured base URL plus the configured method path. A
        /// non-success HTTP status marks the check failed and also shows a message box. A thrown
        /// exception, such as an unreachable host, marks the check failed as well, and the run
        /// goes on with the next check.
        /// </summary>
        private void TestTimeAPI()
        {
            AddNewMessage("Start Time API (TCP port 80 (http)) test");
            var message = $"Unable to open a connection to the Dordefen Time server. Please make sure outgoing TCP traffic is permitted on port 80 to time.service.example. More information is avilable on the “Cloud Connection overview” help page (in the right column).";
            try
            {
                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(AppConfig.ReadTimeAPIBaseURL());
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                _logger.LogInfo(string.Format("Base URL: {0}", client.BaseAddress));
                using HttpResponseMessage response = client.GetAsync(AppConfig.ReadTimeAPIMethod()).Result;
                if (response.IsSuccessStatusCode)
                {
                    TimeAPIStatus = 1;
                }
                else
                {
                    TimeAPIStatus = 2;
                    AddNewMessage(message);

                    // Shown from the worker thread that runs Test, and waits until the user
                    // dismisses the box before the run continues.
                    MessageBox.Show("Error Code" +response.StatusCode.ToString() + " : Message - " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                TimeAPIStatus = 2;
                AddNewMessage(message);
                AddNewMessage(ex.Message);
                _logger.LogError(ex.ToString());
            }
            AddNewMessage("Finish Time API (TCP port 80 (http)) test");
        }

        private void Help()
        {
            // Show opens the window non-modally, so the run and the view stay usable while it is
            // open.
            new ConnectivityHelpWindow().Show();
        }

        private bool CanHelp()
        {
            // Help is always available, including during a run.
            return true;
        }
    }
}
