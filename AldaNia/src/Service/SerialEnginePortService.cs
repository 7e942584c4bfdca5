/*
 * Finds, identifies and programs units through the native serial engine (the static SerialEngine
 * calls), over serial ports and over Ethernet. The engine is set up once with every port that the
 * predefined Thor and Ares logical names give on each physical port. Named polling threads then
 * open and check their ports each interval and keep a shared list of connected ports, guarded by
 * _lock. Most other members look units up in that list, and every change is reported through
 * PortConnected. Register reads and writes go through private helpers that throw on failure.
 * Uploads set InSession so that polling pauses, run a timer that raises OnUploadProgress, and
 * restart the unit when any image was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DistributorWave.Model;
using AldaNia.Model;
using AldaNia.SeriLog;
using P = AldaNia.Model.DordefenDevicePredefined;

namespace AldaNia.Service
{
    /// <summary>
    /// The units behind the native serial engine, for every screen: the engine is set up with each
    /// physical port and the predefined logical names of the units it may carry; polling threads find
    /// units coming and going; the other members read, write and upload through the port of the unit
    /// they concern (the Thor NU unit for the modem, device settings and tech data).
    /// </summary>
    public class SerialEnginePortService : ISerialEnginePortService
    {
        /// <summary>
        /// The names of the pollings. StartPolling runs at most one polling under each name, and
        /// the Stop methods choose pollings by these names.
        /// </summary>
        private const string AllPolling = "All";
        private const string ThorPolling = "Thor";
        private const string ThorNuPolling = "ThorNu";
        private const string AresCuPolling = "AresCu";
        private const string DeviceSettingsPolling = "DeviceSettings";
        private const string EthernetPolling = "Ethernet";

        private readonly IDWLogger _logger;
        private readonly IDHCPIpAddress _ipInfo;
        /// <summary>
        /// Guards _pollings, _connectedPorts, each polling's Connected set and the progress timer,
        /// because polling threads and callers touch them at the same time.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The pollings that are running, with at most one under each name. StopPolling removes a
        /// polling from this list as soon as it flags the polling to stop.
        /// </summary>
        private readonly List<PortsPolling> _pollings = new List<PortsPolling>();
        /// <summary>
        /// Ports that some polling has found connected, kept for lookups. A port enters and leaves
        /// this list together with its polling's Connected set. Two pollings that cover the same
        /// names can each add an entry here, which is why InitializeProductDefs groups the list by
        /// name.
        /// </summary>
        private readonly List<SerialEnginePort> _connectedPorts = new List<SerialEnginePort>();

        /// <summary>
        /// Predefined logical names for each kind of unit. PortsOf turns them into port objects,
        /// and Named matches a port against them.
        /// </summary>
        private readonly PredefinedThorNUPortValue _thorNuNames = new PredefinedThorNUPortValue();
        private readonly PredefinedThorCUPortValue _thorCuNames = new PredefinedThorCUPortValue();
        private readonly PredefinedThorHubPortValue _thorHubNames = new PredefinedThorHubPortValue();
        private readonly SerialEnginePredefinedPortsValue _aresNames = new SerialEnginePredefinedPortsValue();

        /// <summary>
        /// Set only after InitializeSerialEngine reports success. A failed start leaves it false,
        /// so the next StartPolling or FirstAnswering tries again.
        /// </summary>
        private bool _engineInitialized;
        /// <summary>
        /// When set, Poll checks only the ports this filter accepts, and every StartPolling clears
        /// it. It is read without the lock, and Poll copies it into a local once for each port.
        /// </summary>
        private Func<SerialEnginePort, bool> _pollingFilter;
        /// <summary>
        /// The Thor NU port found outside polling, by CreateThorNuPort or OpenTcpPort. It is used
        /// when polling has no Thor NU connected, and ThorNuPortConnectionStatus clears it when the
        /// unit stops answering.
        /// </summary>
        private SerialEngineThorNUPort _thorNuPort;
        /// <summary>
        /// Created by the first StartDHCPServer and then kept. Once it exists, OpenTcpPort takes
        /// its addresses from the server instead of from _ipInfo.
        /// </summary>
        private ICreateDHCPServer _dhcpServer;
        private bool _dhcpServerStarted;
        /// <summary>
        /// Loaded on first use by MappingProcessor, or on demand by ReadTechMappingFile.
        /// </summary>
        private BravoTiaMappingProcessor _mappingProcessor;
        /// <summary>
        /// Replaced as a whole by InitializeProductDefs; the GetProductDefsBy methods only filter
        /// it.
        /// </summary>
        private List<ProductImageDef> _productDefs = new List<ProductImageDef>();
        /// <summary>
        /// The progress timer and the port it reports on. Uploading sets the port before it starts
        /// the timer and clears the port afterwards, and RaiseUploadProgress does nothing while the
        /// port is null.
        /// </summary>
        private Timer _progressTimer;
        private SerialEnginePort _progressPort;

        /// <param name="ipInfo">
        /// The Ethernet addresses for the DHCP server and the unit on Ethernet; DHCPIpAddress (this
        /// computer's Ethernet adapter) when not given.
        /// </param>
        public SerialEnginePortService(IDWLogger logger, IDHCPIpAddress ipInfo = null)
        {
            _logger = logger;
            // With no ipInfo given, the Ethernet addresses come from DHCPIpAddress.
            // StartEthernetPolling, and OpenTcpPort when it has no DHCP server, refresh those
            // addresses with Execute before reading them.
            _ipInfo = ipInfo ?? new DHCPIpAddress(logger);
            ProductCodes = new List<string>();
        }

        /// <summary>
        /// Carries the engine's own progress figure for the port being uploaded, polled by the
        /// progress timer.
        /// </summary>
        public event EventHandler<ProgressArgs> OnUploadProgress;
        /// <summary>
        /// Carries the share of the image list that is finished; Upload works it out after each
        /// image.
        /// </summary>
        public event EventHandler<ProgressArgs> OnTotalUploadProgress;
        /// <summary>
        /// Text for the user, such as the image being uploaded or the restart of the unit.
        /// </summary>
        public event EventHandler<MessageArgs> OnMessage;
        /// <summary>
        /// Raised once for each image, with NOCHANGE, SUCCESS, FORCECHANGE or ERROR.
        /// </summary>
        public event EventHandler<ImageFileUploadStatusArgs> OnImageUploadStatus;
        /// <summary>
        /// The sender is the port whose state changed, not this service.
        /// </summary>
        public event EventHandler<PortConnectedEventArgs> PortConnected;
        /// <summary>
        /// Polling true when a polling starts; false when pollings stop, unless the caller asks for
        /// no event.
        /// </summary>
        public event EventHandler<PortsPollingArgs> PollingStatusChanged;
        /// <summary>
        /// Raised only by SetWirelessNetworkStatus.
        /// </summary>
        public event EventHandler<WirelessUpArgs> WirelessNetworkUsed;
        /// <summary>
        /// Raised by the DHCPServerStarted setter, and only when the value changes.
        /// </summary>
        public event EventHandler<DHCPServerStartEvent> DHCPServerStartedChanged;

        /// <summary>
        /// While set (an upload or another long exchange is under way), polling leaves the ports alone.
        /// </summary>
        public bool InSession { get; set; }

        /// <summary>
        /// The unit last read by ReadHardwareImagesVersion.
        /// </summary>
        public DordefenDeviceParam ConnectedParam { get; set; }

        /// <summary>
        /// The model numbers of the products InitializeProductDefs found.
        /// </summary>
        public List<string> ProductCodes { get; set; }

        /// <summary>
        /// Setting it raises DHCPServerStartedChanged when the value changes.
        /// </summary>
        public bool DHCPServerStarted
        {
            get => _dhcpServerStarted;
            set
            {
                // An unchanged value raises nothing, so repeated StartDHCPServer calls with the
                // same outcome stay silent.
                if (_dhcpServerStarted == value)
                {
                    return;
                }

                _dhcpServerStarted = value;
                DHCPServerStartedChanged?.Invoke(this, new DHCPServerStartEvent { Started = value });
            }
        }

        #region ports and polling

        /// <summary>
        /// The Ares coverage unit Ares CU polling found, else the first that answers under an Ares CU
        /// name; null when none does.
        /// </summary>
        public SerialEnginePort AresCuLegacyPort => ConnectedPorts().FirstOrDefault(p => IsPortCuPort(p) && !(p is SerialEngineThorCuPort))
            ?? FirstAnswering(AresPorts("AresCU"));

        /// <summary>
        /// The Ares network unit polling found, else the first that answers under an Ares NU name; null
        /// when none does.
        /// </summary>
        public SerialEnginePort AresNuLegacyPort => ConnectedPorts().FirstOrDefault(p => IsPortNuPort(p) && !(p is SerialEngineThorNUPort))
            ?? FirstAnswering(AresPorts("AresNU"));

        public void StartAllPortsPolling()
        {
            // The Thor and Ares names can give the same pair of physical and logical names.
            // Grouping keeps the first of each pair, and because the Thor ports come first, a Thor
            // NU, CU or hub object wins over a plain Ares port.
            StartPolling(AllPolling, () => ThorPorts().Concat(AresPorts(null))
                .GroupBy(p => (p.PhysicalPortName, p.LogicalPortName)).Select(g => g.First()).ToList());
        }

        public void StartThorPortsPolling()
        {
            // ThorPorts covers the NU, CU and hub names on every physical port.
            StartPolling(ThorPolling, () => ThorPorts().ToList());
        }

        public void StartThorNuPortPolling()
        {
            // Only the Thor NU names, on the configured physical ports or, when none are
            // configured, on every serial port the system lists.
            StartPolling(ThorNuPolling, () => ThorNuPorts(PhysicalPortNames()).ToList());
        }

        public void StartAresCuPortPolling()
        {
            // Only the Ares names keyed "AresCU", as plain SerialEnginePort objects.
            StartPolling(AresCuPolling, () => AresPorts("AresCU").ToList());
        }

        /// <summary>
        /// Device settings are read and written on the Thor NU unit, so this polls the Thor NU ports.
        /// </summary>
        public void StartDeviceSettingsPortsPolling()
        {
            // Polls the same ports as StartThorNuPortPolling, but under its own name, so each of
            // the two can be stopped or reset alone.
            StartPolling(DeviceSettingsPolling, () => ThorNuPorts(PhysicalPortNames()).ToList());
        }

        /// <summary>
        /// Polls for a Thor NU unit on Ethernet: at the DHCP pool's addresses other than this
        /// computer's own, each opened as a TCP port.
        /// </summary>
        public void StartEthernetPolling()
        {
            // Execute refreshes the pool before EthernetAddresses reads it. Each port's physical
            // name is then an IP address, and the last argument (overTcp) makes Poll open it with
            // OpenTcpPort.
            _ipInfo.Execute();
            StartPolling(EthernetPolling, () => ThorNuPorts(EthernetAddresses(_ipInfo)).ToList(), true);
        }

        public void StopAllPortsPolling(bool firePollingStatusChangeEvent = true)
        {
            // The connected ports of every stopped polling get PortConnected false. Each thread
            // ends by itself after its current step, and this call does not wait for it.
            StopPolling(p => true, firePollingStatusChangeEvent);
        }

        public void StopAllPortsPollingAndWaitTillStop()
        {
            foreach (var polling in StopPolling(p => true, true))
            {
                // A polling stopped from its own thread, for example by a PortConnected handler,
                // is not joined, because joining the current thread would never return.
                if (polling.Thread != Thread.CurrentThread)
                {
                    polling.Thread.Join();
                }
            }
        }

        public void StopThorPortsPolling()
        {
            // Only this polling's connected ports leave the shared list; other pollings keep
            // theirs.
            StopPolling(p => p.Name == ThorPolling, true);
        }

        public void StopThorNuPortPolling()
        {
            // Stops only the polling started by StartThorNuPortPolling, not the device settings
            // polling over the same ports.
            StopPolling(p => p.Name == ThorNuPolling, true);
        }

        public void StopDeviceSettingsPortsPolling()
        {
            // Stops only the polling started by StartDeviceSettingsPortsPolling.
            StopPolling(p => p.Name == DeviceSettingsPolling, true);
        }

        /// <summary>
        /// The device settings polling forgets the units it has found, so that each is reported
        /// (PortConnected) again.
        /// </summary>
        public void ResetDeviceSettingsPortsPolling()
        {
            // ForgetConnections closes the ports and reports them disconnected. The polling keeps
            // running, and its next round opens them again as new ports.
            ForgetConnections(p => p.Name == DeviceSettingsPolling);
        }

        /// <summary>
        /// Every polling closes its connected ports and forgets them (PortConnected false); the next
        /// rounds open them again and report the units that are still there.
        /// </summary>
        public void ResetAllPorts()
        {
            // Covers every running polling. A polling that is not running is not affected.
            ForgetConnections(p => true);
        }

        /// <summary>
        /// Polling goes on for the ports on this port's physical port only.
        /// </summary>
        public void StopTheOtherPortPolling(SerialEnginePort port)
        {
            // The filter stays until the next StartPolling under any name, even one that is
            // already running.
            SetPollingFilter(port, true);
        }

        /// <summary>
        /// Polling goes on for this port only.
        /// </summary>
        public void StopAllOtherPortsPolling(SerialEnginePort port)
        {
            // Narrower than StopTheOtherPortPolling: other logical names on the same physical port
            // are left unpolled as well.
            SetPollingFilter(port, false);
        }

        /// <summary>
        /// For a NU, its port configurations (pc1-pc4) share its physical port, and they stay polled;
        /// for a CU only the CU does. needTwoPortsSameTime keeps the whole physical port polled.
        /// </summary>
        public void StopUnRelatedPortsPolling(SerialEnginePort port, bool needTwoPortsSameTime)
        {
            // For example, with a NU on COM3 and needTwoPortsSameTime false, every port whose
            // physical name is COM3 is still polled. With a CU on COM3, only the CU's own logical
            // name is polled.
            SetPollingFilter(port, needTwoPortsSameTime || IsPortNuPort(port));
        }

        public bool IsPortHubPort(SerialEnginePort port)
        {
            // Named compares the logical name and the port name; the physical name plays no part.
            return Named(port, _thorHubNames.PredefinedThorHubPortLogicalNames);
        }

        public bool IsPortNuPort(SerialEnginePort port)
        {
            // A port counts as NU under either the Thor NU names or the Ares names keyed "AresNU".
            // This decides the image files of an upload, the display label and the upload order.
            return Named(port, _thorNuNames.PredefinedThorNUPortLogicalNames)
                || Named(port, _aresNames.PredefinedPortsLogicalNames.Where(n => n.Key == "AresNU"));
        }

        public bool IsPortCuPort(SerialEnginePort port)
        {
            // The Thor CU names or the Ares names keyed "AresCU". DisplayLabel uses this test to
            // label a CU by its hub.
            return Named(port, _thorCuNames.PredefinedThorCUPortLogicalNames)
                || Named(port, _aresNames.PredefinedPortsLogicalNames.Where(n => n.Key == "AresCU"));
        }

        public bool IsThorNu(SerialEnginePort port)
        {
            // Goes by object type, not by name: true only for ports that ThorNuPorts, PortOfIndex
            // or the other Thor NU builders created as SerialEngineThorNUPort.
            return port is SerialEngineThorNUPort;
        }

        /// <summary>
        /// A NU shows its unique id, a CU the unique id of its hub's port configuration 2; any other
        /// port, or a unit that does not answer, its port name.
        /// </summary>
        public string DisplayLabel(SerialEnginePort port)
        {
            try
            {
                if (IsPortNuPort(port))
                {
                    // X16 formats the id as 16 upper-case hex digits, padded with zeros.
                    return $"{port.ReadUniqueID(3, false):X16}";
                }

                // A CU is labelled by its hub: the first connected hub port, whose port
                // configuration 2 PortOfIndex opens. A CU with no connected hub falls through to
                // its port name.
                var hub = IsPortCuPort(port) ? ConnectedPorts().FirstOrDefault(IsPortHubPort) : null;
                if (hub != null)
                {
                    return $"{PortOfIndex(hub, 2).ReadUniqueID(3, false):X16}";
                }
            }
            catch (Exception ex)
            {
                // A unit that does not answer ends up here, and the label falls back to the port
                // name.
                _logger.LogError($"SerialEnginePortService.DisplayLabel: {port.PhysicalPortName}/{port.LogicalPortName}: {ex.Message}");
            }

            return port.PortName;
        }

        /// <summary>
        /// True with the unique id when a Thor NU unit answers: the one polling found, else the first
        /// found on the physical ports.
        /// </summary>
        public bool ThorNuPortConnectionStatus(out ulong uniqueId)
        {
            uniqueId = 0;
            // The same order as ThorNuPort, but it reports false instead of throwing: polling's
            // Thor NU, else the cached one, else a fresh search.
            var port = ConnectedPorts().OfType<SerialEngineThorNUPort>().FirstOrDefault() ?? _thorNuPort;
            if (port == null)
            {
                CreateThorNuPort();
                port = _thorNuPort;
            }

            // A failed check drops the cached port, so the next call searches the physical ports
            // again.
            if (port == null || !port.CheckToMakeSureSerialEngineIsReallyConnected(3))
            {
                _thorNuPort = null;
                return false;
            }

            try
            {
                uniqueId = port.ReadUniqueID(3, false);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"SerialEnginePortService.ThorNuPortConnectionStatus: {ex.Message}");
                return false;
            }
        }

        public void ResetPort(SerialEnginePort port)
        {
            // A refused reset is only logged. Callers get no error and go on.
            if (!port.Reset())
            {
                _logger.LogError($"SerialEnginePortService.ResetPort: {port.PhysicalPortName}/{port.LogicalPortName} did not take the reset");
            }
        }

        public void ResetAresCuPort()
        {
            // When polling has no Ares CU, AresCuLegacyPort may open and check ports before it
            // answers.
            var port = AresCuLegacyPort;
            if (port == null)
            {
                _logger.LogError("SerialEnginePortService.ResetAresCuPort: no Ares CU connected");
                return;
            }

            ResetPort(port);
        }

        /// <summary>
        /// True when a unit answers on the port's first port configuration (NuSlave1).
        /// </summary>
        public bool HaveSlavePort(SerialEnginePort port)
        {
            // PortConfigLogicalNames[2] is the first port configuration's logical name. It is
            // opened over serial, on the same physical port and under the same port name.
            return Open(port.PhysicalPortName, HardwareImagePredefined.PortConfigLogicalNames[2], port.PortName, false);
        }

        public SerialEnginePort GetSlave1Port()
        {
            // Indexes 2, 3 and 4 of PortConfigLogicalNames are the first to third port
            // configurations. SlavePort returns null when no Thor NU is known or when the
            // configuration does not open.
            return SlavePort(2);
        }

        public SerialEnginePort GetSlave2Port()
        {
            // The second port configuration, at index 3.
            return SlavePort(3);
        }

        public SerialEnginePort GetSlave3Port()
        {
            // The third port configuration, at index 4.
            return SlavePort(4);
        }

        /// <summary>
        /// The connected Thor hub, the unit beside the NU and its CUs; null when none is connected.
        /// </summary>
        public SerialEnginePort GetPeripheralsPort()
        {
            return ConnectedPorts().FirstOrDefault(IsPortHubPort);
        }

        #endregion

        #region wireless

        public void SetWirelessNetworkStatus(bool wireless)
        {
            // Only logs the state and raises WirelessNetworkUsed; the service keeps no wireless
            // state.
            _logger.LogInfo($"SerialEnginePortService.SetWirelessNetworkStatus: {wireless}");
            WirelessNetworkUsed?.Invoke(this, new WirelessUpArgs { WirelessUsed = wireless });
        }

        #endregion

        #region identity and versions

        public string ReadUniqueIDWithAresPort(ThorProductType thorType, CancellationToken token)
        {
            // Retries each polling interval until a unit answers or the token is cancelled. A
            // cancelled token gives an empty string (see ReadUniqueIDWhenConnected).
            return ReadUniqueIDWhenConnected(() => AresPort(thorType), token);
        }

        public string ReadUniqueIDWithThorPort(ThorProductType thorType, CancellationToken token)
        {
            // ThorPort looks only at the ports polling has connected, so this waits until a
            // polling finds the unit.
            return ReadUniqueIDWhenConnected(() => ThorPort(thorType), token);
        }

        public uint ReadBuildIDWithAresPort(ThorProductType thorType)
        {
            // Only NU and CU map to Ares ports, so any other type throws here, just as a unit that
            // is absent does.
            var port = AresPort(thorType) ?? throw new InvalidOperationException($"No Ares {thorType} unit is connected.");
            // Read throws when the register cannot be read.
            return Read(port, P.SysInfo_BuildId);
        }

        /// <summary>
        /// Port 0 or 1 is the Thor NU unit itself, 2 to 4 its port configurations.
        /// </summary>
        public ulong ReadPortConfigUniqueId(int portId)
        {
            // ThorNuPort throws when there is no Thor NU. For portId 2 to 4, PortOfIndex opens the
            // port configuration before the read.
            return PortOfIndex(ThorNuPort(), portId).ReadUniqueID(3, false);
        }

        public ulong ReadSlave1UniqueId()
        {
            return ReadPortConfigUniqueId(2);
        }

        public ulong ReadSlave2UniqueId()
        {
            // Port configuration 2's unique id; it goes to the same port as GetSlave2Port.
            return ReadPortConfigUniqueId(3);
        }

        public ulong ReadSlave3UniqueId()
        {
            return ReadPortConfigUniqueId(4);
        }

        /// <summary>
        /// Reads the unit's identity, image versions and configuration part numbers, then those of its
        /// port configurations (none on a Sapporo board); a unit with none left is solo. The result
        /// also becomes ConnectedParam. Throws when the unit does not answer.
        /// </summary>
        public DordefenDeviceParam ReadHardwareImagesVersion(SerialEnginePort port)
        {
            var param = ReadParam(port);
            // A Sapporo board is read as a single port, and its port configurations are not read.
            if (AppConfig.IsSapporo(param._BoardConfig))
            {
                param.PortsRead = 1;
            }
            else
            {
                // ReadExtraConfig switches the port it runs on to each port configuration's name, so it runs on a port of its own: the one polling checks keeps its name.
                var own = port is SerialEngineThorNUPort ? new SerialEngineThorNUPort(_logger, port.PhysicalPortName, port.LogicalPortName, port.PortName) : port;
                // ReadExtraConfig reports how many ports it read; a count of 1 makes the unit solo
                // below.
                own.ReadExtraConfig(param, out int portsRead);
                param.PortsRead = portsRead;
            }

            param.isSolo = param.PortsRead == 1;
            param.Log(_logger);
            // Overwritten on every call, whichever port the read was for.
            ConnectedParam = param;
            return param;
        }

        public void ReadPortConfig2Version(DordefenDeviceParam param)
        {
            // The cast holds because PortOfIndex builds a SerialEngineThorNUPort from the Thor NU
            // port for any index from 2.
            var port = (SerialEngineThorNUPort)PortOfIndex(ThorNuPort(), 2);
            param._UniqueID2 = port.ReadUniqueID(3, false);
            port.DirectReadPortConfig2(param);
        }

        public void ReadPortConfig3Version(DordefenDeviceParam param)
        {
            var port = (SerialEngineThorNUPort)PortOfIndex(ThorNuPort(), 3);
            // Port configuration 3: its unique id goes to _UniqueID3, and DirectReadPortConfig3
            // fills the rest.
            param._UniqueID3 = port.ReadUniqueID(3, false);
            port.DirectReadPortConfig3(param);
        }

        public void ReadPortConfig4Version(DordefenDeviceParam param)
        {
            var port = (SerialEngineThorNUPort)PortOfIndex(ThorNuPort(), 4);
            // Port configuration 4, in the same way as 2 and 3.
            param._UniqueID4 = port.ReadUniqueID(3, false);
            port.DirectReadPortConfig4(param);
        }

        /// <summary>
        /// The identity and versions of one port of the Thor NU unit (1 the unit, 2 to 4 its port
        /// configurations), without its other ports.
        /// </summary>
        public DordefenDeviceParam ReadDeviceConfig(int portIndex)
        {
            // Index 0 or 1 reads the unit itself. ReadParam marks the result solo with one port
            // read, whatever port configurations the unit has.
            return ReadParam(PortOfIndex(ThorNuPort(), portIndex));
        }

        public bool WriteSystemSerialNumber(ulong systemSN, SerialEnginePort port, int portIndex)
        {
            var target = PortOfIndex(port, portIndex);
            _logger.LogInfo($"SerialEnginePortService.WriteSystemSerialNumber: {systemSN} to {target.PhysicalPortName}/{target.LogicalPortName}");
            // The 64-bit number is split into two registers. For example, 0x0000000100000002
            // writes 2 to SystemSnLow and 1 to SystemSnHigh. Because && stops early, the high half
            // is not written when the low write fails.
            return target.WriteAddress(P.PcCtrl_SystemSnLow, (uint)systemSN)
                && target.WriteAddress(P.PcCtrl_SystemSnHigh, (uint)(systemSN >> 32));
        }

        #endregion

        #region ModemLogin

        public uint ReadModemAPNLength()
        {
            // Each modem value is read from the Thor NU port, and ThorNuPort throws when there is
            // none.
            return Read(ThorNuPort(), P.Modem_ApnLength);
        }

        public uint ReadModemUserLength()
        {
            // The user name's length, to pass to ReadModemUser.
            return Read(ThorNuPort(), P.Modem_UserLength);
        }

        public uint ReadModemPasswordLength()
        {
            return Read(ThorNuPort(), P.Modem_PasswordLength);
        }

        public string ReadModemAPN(uint length)
        {
            // length should be the one ReadModemAPNLength returned. ReadModemValue passes it, with
            // the value's address, to the engine.
            return ReadModemValue(P.Modem_Apn, length);
        }

        public string ReadModemUser(uint length)
        {
            // Passes the length to ReadModemValue, like ReadModemAPN.
            return ReadModemValue(P.Modem_User, length);
        }

        public string ReadModemPassword(uint length)
        {
            return ReadModemValue(P.Modem_Password, length);
        }

        public void WriteModemAPN(string value, uint length)
        {
            // The value is written first and its length second; see WriteModemValue for the limit
            // and for a failure.
            WriteModemValue(P.Modem_ApnLength, P.Modem_Apn, value, length);
        }

        public void WriteModemUser(string value, uint length)
        {
            // The user name goes to Modem_User, and its length to Modem_UserLength.
            WriteModemValue(P.Modem_UserLength, P.Modem_User, value, length);
        }

        public void WriteModemPassword(string value, uint length)
        {
            // The password goes to Modem_Password, and its length to Modem_PasswordLength.
            WriteModemValue(P.Modem_PasswordLength, P.Modem_Password, value, length);
        }

        #endregion

        #region images

        /// <summary>
        /// Reads each connected unit's board configuration, SKU and model number.
        /// </summary>
        public void InitializeProductDefs()
        {
            var defs = new List<ProductImageDef>();
            // One entry for each pair of physical and logical names, because two pollings can hold
            // a port under the same names.
            foreach (var port in ConnectedPorts().GroupBy(p => (p.PhysicalPortName, p.LogicalPortName)).Select(g => g.First()))
            {
                var sku = Parse(nameof(InitializeProductDefs), SerialEngine.ReadSku(port.PhysicalPortName, port.LogicalPortName, port.PortName));
                var model = Parse(nameof(InitializeProductDefs), SerialEngine.ReadModelNumber(port.PhysicalPortName, port.LogicalPortName, port.PortName));
                // A port whose SKU reply is not a success, or whose board configuration cannot be
                // read, is left out. A model number that fails only leaves the entry's model
                // number empty.
                if (sku.Status && port.ReadAddress(P.SysInfo_BoardConfig, out uint boardConfig))
                {
                    defs.Add(new ProductImageDef { BoardConfig = boardConfig, Sku = sku.Message, ModelNumber = model.Status ? model.Message : string.Empty });
                }
            }

            _productDefs = defs;
            // Empty model numbers are dropped and duplicates merged. ProductCodes is replaced, not
            // added to.
            ProductCodes = defs.Select(d => d.ModelNumber).Where(m => m.Length > 0).Distinct().ToList();
            _logger.LogInfo($"SerialEnginePortService.InitializeProductDefs: {defs.Count} products, codes {string.Join(",", ProductCodes)}");
        }

        public List<ProductImageDef> GetProductDefsByBoardConfig(uint boardConfig)
        {
            // Filters the list from the last InitializeProductDefs call, and is empty until that
            // has run.
            return _productDefs.Where(d => d.BoardConfig == boardConfig).ToList();
        }

        public List<ProductImageDef> GetProductDefsByBoardConfigAndSku3(uint boardConfig, string sku3)
        {
            // Both the board configuration and Sku3 must match.
            return _productDefs.Where(d => d.BoardConfig == boardConfig && d.Sku3 == sku3).ToList();
        }

        public List<ProductImageDef> GetProductDefsBy3Sku(string sku3)
        {
            return _productDefs.Where(d => d.Sku3 == sku3).ToList();
        }

        /// <summary>
        /// Raises OnUploadProgress with the engine's progress of the port being uploaded, every
        /// polling interval, until StopProgressPollingTimer.
        /// </summary>
        public void StartProgressPollingTimer()
        {
            // The interval is read on each start, so a changed setting applies to the next upload.
            int interval = AppConfig.ReadPortsPollingIntervalInMS();
            lock (_lock)
            {
                // The old timer is disposed before the new one is made, so only one timer raises
                // progress. Its first tick comes after one interval, and it repeats at that
                // interval.
                _progressTimer?.Dispose();
                _progressTimer = new Timer(_ => RaiseUploadProgress(), null, interval, interval);
            }
        }

        public void StopProgressPollingTimer()
        {
            lock (_lock)
            {
                // The field is cleared under the same lock StartProgressPollingTimer uses, so
                // calling this twice is harmless.
                _progressTimer?.Dispose();
                _progressTimer = null;
            }
        }

        public bool UploadMainImage(string imageFileName, SerialEnginePort port)
        {
            // Whether the port is a NU decides only the default file. When HardwareImagePredefined
            // knows the file's own name, the address of that name is used instead.
            return UploadFile(port, imageFileName, IsPortNuPort(port) ? DordefenImageFiles.WUEXECUTABLE : DordefenImageFiles.CUEXECUTABLE);
        }

        public bool UploadFPGAImage(string fpgaImageFileName, SerialEnginePort port)
        {
            // NU_FPGAIMG or CU_FPGAIMG as the fallback name for the flash address.
            return UploadFile(port, fpgaImageFileName, IsPortNuPort(port) ? DordefenImageFiles.NU_FPGAIMG : DordefenImageFiles.CU_FPGAIMG);
        }

        public bool UploadFPGASwImage(string fpgaSwImageFileName, SerialEnginePort port)
        {
            return UploadFile(port, fpgaSwImageFileName, IsPortNuPort(port) ? DordefenImageFiles.NU_FPGASWIMG : DordefenImageFiles.CU_FPGASWIMG);
        }

        public bool UploadBluetoothImage(string bluetoothFileName, SerialEnginePort port)
        {
            // Bluetooth has one default file for every kind of unit.
            return UploadFile(port, bluetoothFileName, DordefenImageFiles.BTFLASHIMG);
        }

        public bool UploadPICImage(string picFileName, SerialEnginePort port)
        {
            // PIC has one default file for every kind of unit, like Bluetooth.
            return UploadFile(port, picFileName, DordefenImageFiles.PICFLASHIMG);
        }

        public bool UploadFPGAImage(string fpgaImageFileName, ThorProductType thorType)
        {
            // PortFor looks for the connected Thor unit of the type, then the Ares unit. It throws
            // when there is neither.
            return UploadFPGAImage(fpgaImageFileName, PortFor(thorType));
        }

        public bool UploadFPGASwImage(string fpgaSwImageFileName, ThorProductType thorType)
        {
            return UploadFPGASwImage(fpgaSwImageFileName, PortFor(thorType));
        }

        public bool UploadBluetoothImage(string bluetoothFileName, ThorProductType thorType)
        {
            return UploadBluetoothImage(bluetoothFileName, PortFor(thorType));
        }

        public bool UploadPICImage(string picFileName, ThorProductType thorType)
        {
            return UploadPICImage(picFileName, PortFor(thorType));
        }

        /// <summary>
        /// A calibration file has no flash address of its own: the unit takes it as a programmed image.
        /// </summary>
        public bool UploadCalImage(string calImageFileName, ThorProductType thorType)
        {
            // Goes through ProgramImageFromDiskFile with the file's path. No flash address is
            // looked up, unlike UploadFile.
            return UploadCalImageForTCPFromDiskFile(PortFor(thorType), calImageFileName);
        }

        public bool UploadCalImageForTCPFromDiskFile(SerialEnginePort port, string calFileName)
        {
            _logger.LogInfo($"SerialEnginePortService.UploadCalImage: {calFileName} to {port.PhysicalPortName}/{port.LogicalPortName}");
            // Runs inside Uploading, so the progress timer reports on this port while the engine
            // works.
            return Uploading(port, () => SerialEngine.ProgramImageFromDiskFile(port.PhysicalPortName, port.LogicalPortName, port.PortName,
                calFileName, false, P.UploadAttempts));
        }

        public Task<bool> UploadCalImageForTCPFromDiskFileAsync(SerialEnginePort port, string calFileName)
        {
            // Runs on the thread pool, so the progress events come from that thread and from the
            // timer's thread.
            return Task.Run(() => UploadCalImageForTCPFromDiskFile(port, calFileName));
        }

        public bool UploadMainImageFromMemory(SerialEnginePort port, byte[] image, uint flashAddress)
        {
            // The image kinds share this path; the flash address is the caller's, and the array is
            // sent as a whole.
            return UploadMemory(port, image, flashAddress);
        }

        public bool UploadFPGAImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress)
        {
            return UploadMemory(port, image, flashAddress);
        }

        public bool UploadFPGASwImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress)
        {
            return UploadMemory(port, image, flashAddress);
        }

        public bool UploadBluetoothImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress)
        {
            return UploadMemory(port, image, flashAddress);
        }

        public bool UploadPICImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress)
        {
            return UploadMemory(port, image, flashAddress);
        }

        /// <summary>
        /// To the address the unit (or its port configuration portIndex) gives for it. A unit without
        /// port configurations takes it on its own and restarts; otherwise it is one of several and
        /// does not restart.
        /// </summary>
        public bool UploadSecuredConfig(SerialEnginePort port, byte[] image, uint imageSize, int portIndex)
        {
            var target = PortOfIndex(port, portIndex);
            // The unit gives the secured configuration's address in SysInfo_XferBufAdr, and a
            // failed read throws before anything is sent.
            uint address = Read(target, P.SysInfo_XferBufAdr);
            // The solo path is taken only when the target is the unit itself (portIndex 0 or 1)
            // and its first port configuration does not answer. For example, portIndex 3 always
            // takes the path for one of several units.
            if (portIndex <= 1 && !HaveSlavePort(port))
            {
                return target.UploadSoloSecuredConfigurationFromMemory(address, image, imageSize);
            }

            return target.UploadSecuredConfigurationFromMemory(address, image, imageSize);
        }

        /// <summary>
        /// Same choice as UploadSecuredConfig; one of several units is told the address and length and
        /// then to apply it.
        /// </summary>
        public bool UploadUnsecuredConfig(SerialEnginePort port, byte[] image, uint imageSize, int portIndex)
        {
            var target = PortOfIndex(port, portIndex);
            // The unsecured configuration's address comes from SysInfo_ChanListAdr instead.
            uint address = Read(target, P.SysInfo_ChanListAdr);
            if (portIndex <= 1 && !HaveSlavePort(port))
            {
                return target.UploadSoloUnsecuredConfigurationFromMemory(address, image, imageSize);
            }

            // On this path the engine is given the registers for the address, the length and the
            // command, and the command value that applies the configuration.
            return target.UploadUnsecuredConfigurationFromMemory(address, image, imageSize, P.PcCtrl_UnsecuredCfgAddress,
                P.PcCtrl_UnsecuredCfgLength, P.PcCtrl_Command, P.PcCtrl_Command_ApplyUnsecuredCfg);
        }

        public bool ResetAndWaitForReconnect(SerialEnginePort port)
        {
            // Returns what the port reports after the reset and the wait. Upload turns false into
            // an exception.
            return port.ResetAndWaitForConnection(true);
        }

        /// <summary>
        /// In the upload order of the port's kind (HardwareImagePredefined: NU first for a NU, else CU
        /// first; files it does not name last).
        /// </summary>
        public Task UploadImages(ImagesForPort images, bool forceUpload = false)
        {
            return Task.Run(() =>
            {
                // PrepareUpload sorts the list and reads the unit when HardwareParam is missing,
                // before Upload compares versions.
                PrepareUpload(images);
                Upload(images.Images, images.ThePort, images.HardwareParam, forceUpload);
            });
        }

        public Task UploadImagesInReverseOrder(ImagesForPort images, bool uploadFPGA, bool forceUpload = false)
        {
            return Task.Run(() =>
            {
                PrepareUpload(images);
                // Enumerable.Reverse leaves images.Images in its sorted order. When uploadFPGA is
                // false, only the FPGA hardware image is dropped, and the FPGA software image
                // stays.
                var reversed = Enumerable.Reverse(images.Images).Where(i => uploadFPGA || i.ImageType != IMAGETYPES.FPGAHardwareImage).ToList();
                Upload(reversed, images.ThePort, images.HardwareParam, forceUpload);
            });
        }

        /// <summary>
        /// In the order given. An image the unit already holds (Compare against connectedDevice) is
        /// left alone unless forceUpload; after the uploads the unit is reset and waited for. Throws
        /// when an image fails.
        /// </summary>
        public Task UploadImages(List<DordefenEmbeddedImage> images, SerialEnginePort theConnectedPort,
            DordefenDeviceParam connectedDevice, bool forceUpload = false)
        {
            // Unlike the ImagesForPort overloads, nothing is sorted and the unit is not read here.
            return Task.Run(() => Upload(images, theConnectedPort, connectedDevice, forceUpload));
        }

        public void UpdateSku(ImagesForPort images, string sku)
        {
            var port = images.ThePort;
            _logger.LogInfo($"SerialEnginePortService.UpdateSku: {sku} to {port.PhysicalPortName}/{port.LogicalPortName}");
            // The engine returns 1 for success here. Any other value is logged and thrown.
            if (SerialEngine.WriteSku(port.PhysicalPortName, port.LogicalPortName, port.PortName, sku) != 1)
            {
                string message = $"SerialEnginePortService.UpdateSku: {port.PhysicalPortName}/{port.LogicalPortName} did not take SKU {sku}";
                _logger.LogError(message);
                throw new Exception(message);
            }
        }

        #endregion

        #region device settings

        public AntennaSetting ReadPortAntennaSetting(int portIndex)
        {
            uint value = Read(PortOfIndex(ThorNuPort(), portIndex), P.PcCtrl_Antenna);
            // A value that is not among the predefined settings still gives a setting, named by
            // its number; for example, 7 shows as "7".
            return AntennaSetting.PredefinedAntennaSettings.FirstOrDefault(a => a.AntennaValue == value)
                ?? new AntennaSetting { AntennaValue = (int)value, AnttenaDisplayName = value.ToString() };
        }

        public void UpdateAntennaSetting(int portIndex, AntennaSetting setting)
        {
            var port = PortOfIndex(ThorNuPort(), portIndex);
            // A refused write throws, and no setting is kept here.
            if (!port.WriteAddress(P.PcCtrl_Antenna, (uint)setting.AntennaValue))
            {
                throw new Exception($"SerialEnginePortService.UpdateAntennaSetting: {port.LogicalPortName} did not take {setting.AnttenaDisplayName}");
            }
        }

        public bool PortEnableStatus(int portIndex)
        {
            var port = PortOfIndex(ThorNuPort(), portIndex);
            // 1 from the engine means enabled, and any other value reads as false.
            return SerialEngine.PortEnableStatus(port.PhysicalPortName, port.LogicalPortName, port.PortName) == 1;
        }

        public bool EnablePort(int portIndex)
        {
            var port = PortOfIndex(ThorNuPort(), portIndex);
            // 1 from the engine means the port took the command.
            return SerialEngine.EnablePort(port.PhysicalPortName, port.LogicalPortName, port.PortName) == 1;
        }

        public bool DisablePort(int portIndex)
        {
            var port = PortOfIndex(ThorNuPort(), portIndex);
            // 1 from the engine means the port took the command, as in EnablePort.
            return SerialEngine.DisablePort(port.PhysicalPortName, port.LogicalPortName, port.PortName) == 1;
        }

        /// <summary>
        /// True when the port's channel list holds at least one entry.
        /// </summary>
        public bool PortChannelListEnabled(int portIndex)
        {
            // ChannelList drops lines with fewer than six fields, so those lines do not count.
            return ChannelList(PortOfIndex(ThorNuPort(), portIndex)).Count > 0;
        }

        /// <summary>
        /// The Thor NU unit's channel list: one entry a line, in the columns of DeviceSettingModel
        /// (CountryCode, CountryName, OperatorCode, OperatorName, Config, Band), comma-separated.
        /// </summary>
        public List<DeviceSettingModel> GetBandList()
        {
            // Fields 0 to 5 fill the model in order, and any further fields are ignored.
            return ChannelList(ThorNuPort()).Select(f => new DeviceSettingModel
            {
                CountryCode = f[0], CountryName = f[1], OperatorCode = f[2], OperatorName = f[3], Config = f[4], Band = f[5]
            }).ToList();
        }

        /// <summary>
        /// The LTE bands of the SKU variant fourthChar, as the NU unit names them ("LTE{fourthChar}").
        /// </summary>
        public List<DordefenBand> GetLTEBand(string fourthChar)
        {
            // For example, fourthChar "A" reads "LTEA_0", "LTEA_1" and so on, and a reply of 3 is
            // named B3.
            return ReadBands("LTE" + fourthChar, "B");
        }

        public List<DordefenBand> Get5GBand(string fourthChar)
        {
            // Reads "5G{fourthChar}_0" and onward, and names each band with "n"; for example, 78
            // becomes n78.
            return ReadBands("5G" + fourthChar, "n");
        }

        /// <summary>
        /// The bands of the SKU variant named by its second and fourth characters.
        /// </summary>
        public List<DordefenBand> GetBand(string secondChar, string fourthChar)
        {
            // No kind prefix in the list name: for example, "L" and "A" read "LA_0" and onward.
            // The bands are named with "B".
            return ReadBands(secondChar + fourthChar, "B");
        }

        #endregion

        #region Ethernet

        /// <summary>
        /// Opens a TCP port to the Thor NU unit at the first address of ipInfo's pool that is not this
        /// computer's own, which then serves as the Thor NU port.
        /// </summary>
        public bool OpenTcpPort(IDHCPIpAddress ipInfo)
        {
            // Each address is tried with each Thor NU logical name. The first that opens wins,
            // with no connection check, and becomes _thorNuPort.
            foreach (var address in EthernetAddresses(ipInfo))
            {
                foreach (var port in ThorNuPorts(new[] { address }))
                {
                    if (Open(port.PhysicalPortName, port.LogicalPortName, port.PortName, true))
                    {
                        _logger.LogInfo($"SerialEnginePortService.OpenTcpPort: {address}/{port.LogicalPortName} open");
                        // The cast holds because ThorNuPorts creates SerialEngineThorNUPort
                        // objects.
                        _thorNuPort = (SerialEngineThorNUPort)port;
                        return true;
                    }
                }
            }

            _logger.LogError("SerialEnginePortService.OpenTcpPort: no unit answers on Ethernet");
            return false;
        }

        public void OpenTcpPort()
        {
            // Without a DHCP server the addresses come from _ipInfo, refreshed first. With a
            // server, they come from the server's TCP/IP information.
            if (_dhcpServer == null)
            {
                _ipInfo.Execute();
            }

            OpenTcpPort(_dhcpServer?.GetTcpIpInfo() ?? _ipInfo);
        }

        /// <summary>
        /// Serves addresses to a unit on Ethernet; DHCPServerStarted tells whether it found an address
        /// to serve from.
        /// </summary>
        public void StartDHCPServer()
        {
            // Once created, the server is reused by later starts and by OpenTcpPort.
            if (_dhcpServer == null)
            {
                _dhcpServer = new CreateDHCPServer(_logger, _ipInfo);
            }

            _dhcpServer.StartServer();
            // Counts as started only when the server's information has a start address. The setter
            // raises DHCPServerStartedChanged when this changes the value.
            DHCPServerStarted = !string.IsNullOrEmpty(_dhcpServer.GetTcpIpInfo().IPStart);
        }

        public void StopDHCPServer()
        {
            // Reports stopped even when no server was ever created.
            _dhcpServer?.StopServer();
            DHCPServerStarted = false;
        }

        #endregion

        #region tech data

        public bool SupportBravoTia()
        {
            // A bit test: the unit supports Bravo TIA when RegSupport_BravoTia is set in its
            // RegSupport register.
            return (Read(ThorNuPort(), P.SysInfo_RegSupport) & P.RegSupport_BravoTia) != 0;
        }

        public uint ReadBravoTia(byte[] byteArray, uint maxDataLength, uint intervalInSeconds)
        {
            var port = ThorNuPort();
            // byteArray, maxDataLength and the interval go to the engine, and its return value is
            // passed back unchanged.
            return SerialEngine.ReadBravoTia(port.PhysicalPortName, port.LogicalPortName, port.PortName, byteArray, maxDataLength, intervalInSeconds);
        }

        /// <summary>
        /// Finds the first physical port where a Thor NU unit answers and keeps it as the Thor NU port
        /// (none found: no port).
        /// </summary>
        public void CreateThorNuPort()
        {
            // FirstAnswering opens and checks each Thor NU name on each physical port, in order,
            // and stops at the first that answers. When none answers, null replaces any earlier
            // port.
            _thorNuPort = (SerialEngineThorNUPort)FirstAnswering(ThorNuPorts(PhysicalPortNames()));
            _logger.LogInfo($"SerialEnginePortService.CreateThorNuPort: {_thorNuPort?.PhysicalPortName ?? "no Thor NU unit"}");
        }

        public void ReadTechMappingFile()
        {
            var processor = new BravoTiaMappingProcessor();
            processor.ReadExcelFile();
            // The field is set only after ReadExcelFile returns, so a read that throws leaves the
            // earlier processor, or none.
            _mappingProcessor = processor;
        }

        public BravoTiaMapping FindMapping(int measId)
        {
            // The mapping file is loaded on first use and then kept.
            return MappingProcessor().FindMapping(measId);
        }

        public List<BravoTiaMapping> FindMapping(string description)
        {
            return MappingProcessor().FindMapping(description);
        }

        #endregion

        #region polling

        /// <summary>
        /// One named polling: its port list, fixed at start; the ports it counts as connected,
        /// guarded by _lock; and its thread. Stopping is volatile so that the thread sees it
        /// without the lock.
        /// </summary>
        private sealed class PortsPolling
        {
            public PortsPolling(string name, List<SerialEnginePort> ports, bool overTcp)
            {
                Name = name;
                Ports = ports;
                OverTcp = overTcp;
            }

            public string Name { get; }
            public List<SerialEnginePort> Ports { get; }
            public bool OverTcp { get; }
            public HashSet<SerialEnginePort> Connected { get; } = new HashSet<SerialEnginePort>();
            public Thread Thread { get; set; }
            public volatile bool Stopping;
        }

        private void StartPolling(string name, Func<List<SerialEnginePort>> ports, bool overTcp = false)
        {
            // The engine is set up before any polling starts. A failure there is only logged, the
            // polling still starts, and the next start tries the setup again.
            EnsureEngineInitialized();
            PortsPolling polling;
            lock (_lock)
            {
                // Every start clears the filter, so a narrowed polling widens again even when the
                // name is already running.
                _pollingFilter = null;
                // One polling for each name: a second start under a running name does nothing
                // more.
                if (_pollings.Any(p => p.Name == name))
                {
                    return;
                }

                // ports() runs once, under the lock, so the polled list stays fixed for the
                // polling's life. Physical ports that appear later are polled only after a stop
                // and a new start.
                polling = new PortsPolling(name, ports(), overTcp);
                // A background thread, so it does not keep the process alive.
                polling.Thread = new Thread(() => Poll(polling)) { IsBackground = true, Name = name + " polling" };
                _pollings.Add(polling);
            }

            _logger.LogInfo($"SerialEnginePortService.StartPolling: {name}, {polling.Ports.Count} ports");
            // Started outside the lock; Poll takes the lock itself in PollPort.
            polling.Thread.Start();
            PollingStatusChanged?.Invoke(this, new PortsPollingArgs { Polling = true });
        }

        private List<PortsPolling> StopPolling(Func<PortsPolling, bool> which, bool fireEvent)
        {
            List<PortsPolling> stopped;
            lock (_lock)
            {
                // Under the lock, each chosen polling is flagged, removed and its connected ports
                // taken out of the shared list. The events follow after the lock is released, so
                // handlers can call back into the service.
                stopped = _pollings.Where(which).ToList();
                foreach (var polling in stopped)
                {
                    polling.Stopping = true;
                    _pollings.Remove(polling);
                    foreach (var port in polling.Connected)
                    {
                        _connectedPorts.Remove(port);
                    }
                }
            }

            _logger.LogInfo($"SerialEnginePortService.StopPolling: {string.Join(",", stopped.Select(p => p.Name))}");
            // Connected is read after the lock is released. PollPort no longer changes the set of
            // a polling that is Stopping.
            foreach (var port in stopped.SelectMany(p => p.Connected))
            {
                PortConnected?.Invoke(port, new PortConnectedEventArgs { Connected = false });
            }

            if (fireEvent)
            {
                // StopAllPortsPolling(false) skips only this event; the per-port PortConnected
                // events are still raised.
                PollingStatusChanged?.Invoke(this, new PortsPollingArgs { Polling = false });
            }

            return stopped;
        }

        private void ForgetConnections(Func<PortsPolling, bool> which)
        {
            var forgotten = new List<SerialEnginePort>();
            lock (_lock)
            {
                // Ports are taken out under the lock, then closed and reported outside it. The
                // pollings keep running, find the ports missing from Connected, and open them
                // again as new ports.
                foreach (var polling in _pollings.Where(which))
                {
                    forgotten.AddRange(polling.Connected);
                    polling.Connected.Clear();
                }

                // Takes the forgotten ports out of the shared list, using the list's own equality
                // test.
                _connectedPorts.RemoveAll(forgotten.Contains);
            }

            foreach (var port in forgotten)
            {
                SerialEngine.CloseSerialEnginePort(port.PhysicalPortName, port.LogicalPortName, port.PortName);
                PortConnected?.Invoke(port, new PortConnectedEventArgs { Connected = false });
            }
        }

        private void SetPollingFilter(SerialEnginePort port, bool wholePhysicalPort)
        {
            _logger.LogInfo($"SerialEnginePortService: polling only {port.PhysicalPortName}{(wholePhysicalPort ? "" : "/" + port.LogicalPortName)}");
            // The filter captures the port's names. For example, a port on COM4 with
            // wholePhysicalPort false lets through only ports named COM4 that also have that
            // port's logical name.
            _pollingFilter = p => p.PhysicalPortName == port.PhysicalPortName && (wholePhysicalPort || p.LogicalPortName == port.LogicalPortName);
        }

        private void Poll(PortsPolling polling)
        {
            // The interval is read once for each polling thread, so a changed setting needs a new
            // polling.
            int interval = AppConfig.ReadPortsPollingIntervalInMS();
            while (!polling.Stopping)
            {
                // While InSession is set, no port is touched, but the loop keeps waiting, so
                // polling resumes when the session ends.
                if (!InSession)
                {
                    foreach (var port in polling.Ports)
                    {
                        // Read once for each port, because another thread can replace the filter
                        // between ports.
                        var filter = _pollingFilter;
                        if (polling.Stopping)
                        {
                            break;
                        }

                        if (filter == null || filter(port))
                        {
                            PollPort(polling, port);
                        }
                    }
                }

                // Sleeps in steps of 10 ms, so a stop is noticed within about 10 ms; for example,
                // a 500 ms interval is 50 sleeps. An interval of 0 or less skips the wait.
                for (int waited = 0; waited < interval && !polling.Stopping; waited += 10)
                {
                    Thread.Sleep(Math.Min(10, interval));
                }
            }
        }

        /// <summary>
        /// A port known connected is checked; any other is opened and checked. A change is reported
        /// through PortConnected with the port as sender.
        /// </summary>
        private void PollPort(PortsPolling polling, SerialEnginePort port)
        {
            bool was;
            lock (_lock)
            {
                // Only membership is read under the lock; the slow open and check run without it.
                was = polling.Connected.Contains(port);
            }

            // A known port is only checked. An unknown port is first opened, over TCP or serial as
            // the polling says, and then checked, so a port that opens but fails the check stays
            // unknown.
            bool now = (was || Open(port.PhysicalPortName, port.LogicalPortName, port.PortName, polling.OverTcp))
                && port.CheckToMakeSureSerialEngineIsReallyConnected(1);
            // No change, no event, so each connect and each disconnect is reported once.
            if (now == was)
            {
                return;
            }

            lock (_lock)
            {
                // A polling stopped while the check ran leaves its sets as StopPolling left them,
                // and reports nothing.
                if (polling.Stopping)
                {
                    return;
                }

                if (now)
                {
                    polling.Connected.Add(port);
                    _connectedPorts.Add(port);
                }
                else
                {
                    polling.Connected.Remove(port);
                    _connectedPorts.Remove(port);
                }
            }

            // Logged and raised only after the lock is released, on the polling thread.
            _logger.LogInfo($"SerialEnginePortService.PollPort: {port.PhysicalPortName}/{port.LogicalPortName} ({port.PortName}) connected={now}");
            PortConnected?.Invoke(port, new PortConnectedEventArgs { Connected = now });
        }

        private void EnsureEngineInitialized()
        {
            lock (_lock)
            {
                if (_engineInitialized)
                {
                    return;
                }

                // The engine is given every Thor name and every Ares name on each physical port,
                // with no grouping; ports.Count counts them all.
                var ports = ThorPorts().Concat(AresPorts(null)).ToList();
                string logFile = Path.Combine(AppContext.BaseDirectory, "Logs", "SerialEngine.log");
                string errorLogFile = Path.Combine(AppContext.BaseDirectory, "Logs", "SerialEngineError.log");
                // The three arrays hold each port's physical name, logical name and port name at
                // the same index, so their order must match.
                var ret = SerialEngineReturn.ParseXML(SerialEngine.InitializeSerialEngine(ports.Count, logFile, errorLogFile,
                    AppConfig.ReadSerialEngineRegXml(), AppConfig.ReadSerialEngineDebugXml(),
                    ports.Select(p => p.PhysicalPortName).ToArray(), ports.Select(p => p.LogicalPortName).ToArray(), ports.Select(p => p.PortName).ToArray()));
                if (!ret.Status)
                {
                    _logger.LogError($"SerialEnginePortService: InitializeSerialEngine failed: {ret.Message}");
                    // _engineInitialized stays false, so the next caller tries again.
                    return;
                }

                _logger.LogInfo($"SerialEnginePortService: InitializeSerialEngine with {ports.Count} ports: {ret.Message}");
                _engineInitialized = true;
            }
        }

        private static string[] PhysicalPortNames()
        {
            var configured = AppConfig.ReadSerialEnginePhysicalPorts();
            // Configured names win. With none configured, every serial port the system lists is
            // used.
            return configured.Length > 0 ? configured : SerialPort.GetPortNames();
        }

        private IEnumerable<SerialEnginePort> ThorNuPorts(IEnumerable<string> physicalPorts)
        {
            // Creates SerialEngineThorNUPort objects, on which IsThorNu, ThorNuPort and the casts
            // elsewhere rely.
            return PortsOf(physicalPorts, _thorNuNames.PredefinedThorNUPortLogicalNames,
                (phys, logical, name) => new SerialEngineThorNUPort(_logger, phys, logical, name));
        }

        private IEnumerable<SerialEnginePort> ThorPorts()
        {
            // For each physical port, NU names come first, then CU, then hub. Hub ports are plain
            // SerialEnginePort objects, told apart by name only.
            var physical = PhysicalPortNames();
            return ThorNuPorts(physical)
                .Concat(PortsOf(physical, _thorCuNames.PredefinedThorCUPortLogicalNames, (phys, logical, name) => new SerialEngineThorCuPort(_logger, phys, logical, name)))
                .Concat(PortsOf(physical, _thorHubNames.PredefinedThorHubPortLogicalNames, (phys, logical, name) => new SerialEnginePort(_logger, phys, logical, name)));
        }

        /// <param name="unit">"AresCU" or "AresNU"; null for both.</param>
        private IEnumerable<SerialEnginePort> AresPorts(string unit)
        {
            // A null unit takes every Ares key; all Ares ports are plain SerialEnginePort objects.
            return PortsOf(PhysicalPortNames(), _aresNames.PredefinedPortsLogicalNames.Where(n => unit == null || n.Key == unit),
                (phys, logical, name) => new SerialEnginePort(_logger, phys, logical, name));
        }

        private static IEnumerable<SerialEnginePort> PortsOf(IEnumerable<string> physicalPorts, IEnumerable<KeyValuePair<string, SupportedLogicalNames>> names,
            Func<string, string, string, SerialEnginePort> create)
        {
            // Lazy nested loops: for each physical port, each unit kind, each logical name. For
            // example, two physical ports and three names give six ports, the first port's three
            // first. Each enumeration creates new port objects.
            foreach (var phys in physicalPorts)
            {
                foreach (var supported in names)
                {
                    foreach (var name in supported.Value.PredfinedLogicalNames)
                    {
                        yield return create(phys, name.LogicalPortName, name.PortName);
                    }
                }
            }
        }

        private static bool Named(SerialEnginePort port, IEnumerable<KeyValuePair<string, SupportedLogicalNames>> names)
        {
            // The logical name and the port name must both match, so the same logical name under
            // another port name does not count.
            return names.Any(n => n.Value.PredfinedLogicalNames.Any(l => l.LogicalPortName == port.LogicalPortName && l.PortName == port.PortName));
        }

        private static List<string> EthernetAddresses(IDHCPIpAddress ipInfo)
        {
            // The candidates are the pool's start and end addresses, with empty ones dropped. The
            // computer's own Ethernet IPv4 addresses are then removed, so a pool that starts at
            // this computer's address leaves only its end.
            var pool = new List<string> { ipInfo.IPStart, ipInfo.IPEnd }.Where(a => !string.IsNullOrEmpty(a)).ToList();
            return PredefinedEthernetPortsValue.RemoveComputerOwnIPAddress(pool, PredefinedEthernetPortsValue.GetAllLocalIPv4(NetworkInterfaceType.Ethernet));
        }

        private SerialEnginePort FirstAnswering(IEnumerable<SerialEnginePort> ports)
        {
            EnsureEngineInitialized();
            // Opens each candidate over serial in turn; FirstOrDefault stops at the first that
            // opens and passes the check.
            return ports.FirstOrDefault(p => Open(p.PhysicalPortName, p.LogicalPortName, p.PortName, false) && p.CheckToMakeSureSerialEngineIsReallyConnected(1));
        }

        private bool Open(string physicalName, string logicalName, string portName, bool overTcp)
        {
            // The engine answers in XML, and Status tells whether the open worked. Both calls take
            // the names in the same order.
            var reply = overTcp ? SerialEngine.OpenTcpPort(physicalName, logicalName, portName)
                : SerialEngine.OpenSerialEnginePort(physicalName, logicalName, portName);
            return SerialEngineReturn.ParseXML(reply).Status;
        }

        #endregion

        #region helpers

        private List<SerialEnginePort> ConnectedPorts()
        {
            lock (_lock)
            {
                // A copy taken under the lock, so callers can go through it while polling changes
                // the list.
                return _connectedPorts.ToList();
            }
        }

        /// <summary>
        /// The Thor NU unit: the one polling found, else the one CreateThorNuPort or OpenTcpPort found,
        /// else the first found now. Throws when there is none.
        /// </summary>
        private SerialEngineThorNUPort ThorNuPort()
        {
            var port = ConnectedPorts().OfType<SerialEngineThorNUPort>().FirstOrDefault() ?? _thorNuPort;
            if (port == null)
            {
                // A fresh search; when it finds nothing, the exception below follows.
                CreateThorNuPort();
                port = _thorNuPort;
            }

            return port ?? throw new InvalidOperationException("No Thor NU unit is connected.");
        }

        private SerialEnginePort ThorPort(ThorProductType thorType)
        {
            var ports = ConnectedPorts();
            switch (thorType)
            {
                // NU and CU are found by object type. Any other type gets the first connected port
                // under a hub name.
                case ThorProductType.NU: return ports.OfType<SerialEngineThorNUPort>().FirstOrDefault();
                case ThorProductType.CU: return ports.OfType<SerialEngineThorCuPort>().FirstOrDefault();
                default: return ports.FirstOrDefault(IsPortHubPort);
            }
        }

        private SerialEnginePort AresPort(ThorProductType thorType)
        {
            // Only NU and CU have Ares ports, and any other type gives null.
            return thorType == ThorProductType.NU ? AresNuLegacyPort : thorType == ThorProductType.CU ? AresCuLegacyPort : null;
        }

        /// <summary>
        /// The connected Thor unit of the type, else the Ares unit of the type.
        /// </summary>
        private SerialEnginePort PortFor(ThorProductType thorType)
        {
            // Prefers the Thor unit of the type, then the Ares unit. With neither connected, it
            // throws.
            return ThorPort(thorType) ?? AresPort(thorType) ?? throw new InvalidOperationException($"No {thorType} unit is connected.");
        }

        /// <summary>
        /// Port 0 or 1 is the port itself; 2 to 4 its port configurations on the same physical port,
        /// under HardwareImagePredefined.PortConfigLogicalNames, opened.
        /// </summary>
        private SerialEnginePort PortOfIndex(SerialEnginePort port, int portIndex)
        {
            // Index 0 or 1 needs no new port.
            if (portIndex <= 1)
            {
                return port;
            }

            // Indexes 2 to 4 choose the port configuration's logical name. An index past the
            // array's end throws.
            string logicalName = HardwareImagePredefined.PortConfigLogicalNames[portIndex];
            // A Thor NU parent gives a Thor NU child, so the casts in the ReadPortConfig methods
            // hold.
            var slave = port is SerialEngineThorNUPort
                ? new SerialEngineThorNUPort(_logger, port.PhysicalPortName, logicalName, port.PortName)
                : new SerialEnginePort(_logger, port.PhysicalPortName, logicalName, port.PortName);
            // A failed open is logged, and the port is still returned.
            if (!Open(slave.PhysicalPortName, logicalName, slave.PortName, false))
            {
                _logger.LogError($"SerialEnginePortService: no unit answers on {slave.PhysicalPortName}/{logicalName}");
            }

            return slave;
        }

        private SerialEnginePort SlavePort(int portIndex)
        {
            var master = ConnectedPorts().OfType<SerialEngineThorNUPort>().FirstOrDefault() ?? _thorNuPort;
            // The open here decides between null and a port; PortOfIndex then opens the same name
            // again.
            if (master == null || !Open(master.PhysicalPortName, HardwareImagePredefined.PortConfigLogicalNames[portIndex], master.PortName, false))
            {
                return null;
            }

            return PortOfIndex(master, portIndex);
        }

        private uint Read(SerialEnginePort port, uint address)
        {
            // A failed read becomes an exception, so every caller of Read gets a value or throws.
            if (!port.ReadAddress(address, out uint value))
            {
                throw new Exception($"SerialEnginePortService: reading 0x{address:X8} from {port.PhysicalPortName}/{port.LogicalPortName} failed");
            }

            return value;
        }

        /// <summary>
        /// The port's own identity, versions and configuration part numbers, as one port.
        /// </summary>
        private DordefenDeviceParam ReadParam(SerialEnginePort port)
        {
            // Each register read throws on failure, so a unit that answers only part of them gives
            // no result. SystemSN is the high word shifted left 32 bits, ORed with the low word;
            // high 1 and low 2 give 0x0000000100000002.
            var param = new DordefenDeviceParam
            {
                _UniqueID = port.ReadUniqueID(3, false),
                _SystemSN = (ulong)Read(port, P.PcCtrl_SystemSnHigh) << 32 | Read(port, P.PcCtrl_SystemSnLow),
                _SwVersion = Read(port, P.SysInfo_SwVersion),
                _BuildId = Read(port, P.SysInfo_BuildId),
                _PicVer = Read(port, P.SysInfo_PicVer),
                _BtVer = Read(port, P.SysInfo_BtVer),
                _BoardConfig = Read(port, P.SysInfo_BoardConfig),
                _FpgaSw = Read(port, P.SysInfo_FpgaSw),
                _FpgaHw = Read(port, P.SysInfo_FpgaHw),
                _XferBufAdr = Read(port, P.SysInfo_XferBufAdr),
                _ChanListAdr = Read(port, P.SysInfo_ChanListAdr),
                _RegSupport = Read(port, P.SysInfo_RegSupport),
                _AntStat = Read(port, P.PcCtrl_Antenna),
                _bIsNu = IsPortNuPort(port),
                PortsRead = 1,
                isSolo = true
            };
            // Unsecured setups are read only when RegSupport_UnsecuredSetup is set.
            param.UnSecuredFeatureSupported = (param._RegSupport & P.RegSupport_UnsecuredSetup) != 0;
            // Five slots each, with slot ids from the base id plus 0 to 4. The secured part
            // numbers are always read, and the unsecured ones only when supported.
            for (uint i = 0; i < 5; i++)
            {
                param._SecVerSet[i] = ReadSlot(port, P.PcCtrl_WaveId_Secured_Setup_PN_0 + i);
                if (param.UnSecuredFeatureSupported)
                {
                    param._UnSecVerSet[i] = ReadSlot(port, P.PcCtrl_WaveId_UnSecured_Setup_PN_0 + i);
                }
            }

            return param;
        }

        private uint ReadSlot(SerialEnginePort port, uint slot)
        {
            // A slot is read by writing its id to PcCtrl_WaveId and then reading PcCtrl_WaveData,
            // in one call on the port.
            if (!port.WriteThenReadAddress(P.PcCtrl_WaveId, slot, P.PcCtrl_WaveData, out uint value))
            {
                throw new Exception($"SerialEnginePortService: reading slot 0x{slot:X2} from {port.PhysicalPortName}/{port.LogicalPortName} failed");
            }

            return value;
        }

        private string ReadUniqueIDWhenConnected(Func<SerialEnginePort> findPort, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // The port is looked up again in every round, so a unit connected later is picked
                // up.
                var port = findPort();
                if (port != null)
                {
                    try
                    {
                        return $"{port.ReadUniqueID(3, false):X16}";
                    }
                    catch (Exception ex)
                    {
                        // A failed read is logged and retried in the next round.
                        _logger.LogError($"SerialEnginePortService.ReadUniqueID: {ex.Message}");
                    }
                }

                // WaitOne returns early when the token is cancelled, so cancelling does not wait
                // out the interval.
                token.WaitHandle.WaitOne(AppConfig.ReadPortsPollingIntervalInMS());
            }

            return string.Empty;
        }

        private string ReadModemValue(uint address, uint length)
        {
            var port = ThorNuPort();
            // The length and the address go to DownloadToString, which is given UploadAttempts
            // tries.
            var ret = Parse(nameof(ReadModemValue), SerialEngine.DownloadToString(port.PhysicalPortName, port.LogicalPortName, port.PortName,
                length, address, P.UploadAttempts));
            if (!ret.Status)
            {
                throw new Exception($"SerialEnginePortService: reading the modem value at 0x{address:X8} failed: {ret.Message}");
            }

            // A null message on success reads as an empty string.
            return ret.Message ?? string.Empty;
        }

        /// <summary>
        /// The value, then its length, go to the unit's flash, so that they outlast a restart.
        /// </summary>
        private void WriteModemValue(uint lengthAddress, uint valueAddress, string value, uint length)
        {
            // A length above the limit throws before anything is written.
            if (length > P.ModemValueMaxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length), $"A modem value holds at most {P.ModemValueMaxLength} characters.");
            }

            var port = ThorNuPort();
            var ret = Parse(nameof(WriteModemValue), SerialEngine.UploadModemValue(port.PhysicalPortName, port.LogicalPortName, port.PortName,
                value, length, valueAddress, P.UploadAttempts));
            // The length is written only after the value succeeds, so a failed value write leaves
            // the length unwritten.
            if (ret.Status)
            {
                // The length goes as the four bytes from BitConverter.GetBytes, in the machine's
                // byte order; on a little-endian machine 12 is 0C 00 00 00.
                ret = Parse(nameof(WriteModemValue), SerialEngine.UploadMemory(port.PhysicalPortName, port.LogicalPortName, port.PortName,
                    BitConverter.GetBytes(length), 4, lengthAddress, P.UploadAttempts));
            }

            if (!ret.Status)
            {
                throw new Exception($"SerialEnginePortService: writing the modem value at 0x{valueAddress:X8} failed: {ret.Message}");
            }
        }

        private List<string[]> ChannelList(SerialEnginePort port)
        {
            // The buffer is sized to the largest channel list the unit can send.
            var buffer = new byte[P.ChannelListMaxSize];
            uint count = SerialEngine.ReadChannelLst(port.PhysicalPortName, port.LogicalPortName, port.PortName, buffer);
            // The engine's count says how many bytes to decode. The text is split at line feeds,
            // with blank lines dropped and lines trimmed, then at commas. A line with fewer than
            // six fields, such as "1,A,2,B,C", is left out.
            return Encoding.ASCII.GetString(buffer, 0, (int)count).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line => line.Split(',')).Where(fields => fields.Length >= 6).ToList();
        }

        /// <summary>
        /// The NU unit names its band lists by parameter: "{list}_0", "{list}_1", ... each a band number,
        /// up to the first it does not know or that is 0.
        /// </summary>
        private List<DordefenBand> ReadBands(string list, string prefix)
        {
            // Polling's Thor NU comes first, then the Ares NU, which may open ports to find one.
            // With neither, it throws.
            var port = ConnectedPorts().OfType<SerialEngineThorNUPort>().FirstOrDefault() ?? AresNuLegacyPort
                ?? throw new InvalidOperationException("No NU unit is connected.");
            var bands = new List<DordefenBand>();
            for (int i = 0; ; i++)
            {
                // The engine reads one named parameter per call, and the XML reply carries the
                // band number in Value.
                var ret = SerialEngineReturn.ParseXML(SerialEngine.ReadPortViaXfer(port.PhysicalPortName, port.LogicalPortName, port.PortName, $"{list}_{i}"));
                // The first failed or zero reply ends the list. For example, replies of 3, 7 and 0
                // give B3 and B7.
                if (!ret.Status || ret.Value == 0)
                {
                    return bands;
                }

                bands.Add(new DordefenBand(ret.Value.ToString(), $"{prefix}{ret.Value}", $"{prefix}{ret.Value}"));
            }
        }

        private BravoTiaMappingProcessor MappingProcessor()
        {
            if (_mappingProcessor == null)
            {
                ReadTechMappingFile();
            }

            return _mappingProcessor;
        }

        private void PrepareUpload(ImagesForPort images)
        {
            // The sequence depends on the port's kind: NU first for a NU, CU first otherwise.
            var sequence = IsPortNuPort(images.ThePort) ? HardwareImagePredefined.NuFirstUploadingSequence : HardwareImagePredefined.CuFirstUploadingSequence;
            foreach (var image in images.Images)
            {
                int index = Array.IndexOf(sequence, image.FileName);
                // An image's place is its file name's index in the sequence. An unlisted name gets
                // sequence.Length and sorts after every listed one; in a sequence of four names it
                // gets 4.
                image.UploadSequence = index < 0 ? sequence.Length : index;
            }

            images.SortUploadSequence();
            // The unit is read only when the caller gave no HardwareParam, and that read also sets
            // ConnectedParam.
            if (images.HardwareParam == null)
            {
                images.HardwareParam = ReadHardwareImagesVersion(images.ThePort);
            }
        }

        private void Upload(List<DordefenEmbeddedImage> images, SerialEnginePort port, DordefenDeviceParam connectedDevice, bool forceUpload)
        {
            bool wasInSession = InSession;
            // Polling pauses for the whole list and the restart. The old value comes back in the
            // finally block, so a nested call leaves it set for its caller.
            InSession = true;
            try
            {
                bool anyUploaded = false;
                for (int i = 0; i < images.Count; i++)
                {
                    var image = images[i];
                    // The unit's version of this kind goes onto the image, for Compare to judge.
                    image.HardwareVersion = VersionOnUnit(connectedDevice, image, port);
                    bool current = image.Compare();
                    // NOCHANGE unless the image is uploaded. An upload gives SUCCESS when the
                    // image was not current, and FORCECHANGE when it was forced over a current
                    // one.
                    int status = SoftwareImageBaseCommon.WAVE2_STATUS_NOCHANGE;
                    if (current && !forceUpload)
                    {
                        _logger.LogInfo($"SerialEnginePortService.UploadImages: {image.FileName} is current ({image.HardwareVersion})");
                    }
                    else
                    {
                        OnMessage?.Invoke(this, new MessageArgs { Message = $"Uploading {image.DisplayName} ({image.FileName}, {image.FileVersion})" });
                        // A failed image raises ERROR and throws, which ends the whole list: later
                        // images are not tried, and there is no restart.
                        if (!UploadImage(port, image))
                        {
                            OnImageUploadStatus?.Invoke(this, new ImageFileUploadStatusArgs { Image = image, Status = SoftwareImageBaseCommon.WAVE2_STATUS_ERROR });
                            string message = $"SerialEnginePortService.UploadImages: {image.FileName} to {port.PhysicalPortName}/{port.LogicalPortName} failed";
                            _logger.LogError(message);
                            throw new Exception(message);
                        }

                        anyUploaded = true;
                        status = current ? SoftwareImageBaseCommon.WAVE2_STATUS_FORCECHANGE : SoftwareImageBaseCommon.WAVE2_STATUS_SUCCESS;
                    }

                    OnImageUploadStatus?.Invoke(this, new ImageFileUploadStatusArgs { Image = image, Status = status });
                    // The share of images done so far, in whole percent; with 3 images it is 33,
                    // 66 and 100.
                    OnTotalUploadProgress?.Invoke(this, new ProgressArgs { Progress = (i + 1) * 100 / images.Count });
                }

                // The unit restarts only when at least one image was written. A list that is all
                // current leaves the unit running.
                if (anyUploaded)
                {
                    OnMessage?.Invoke(this, new MessageArgs { Message = "Restarting the unit" });
                    if (!ResetAndWaitForReconnect(port))
                    {
                        throw new Exception($"SerialEnginePortService.UploadImages: {port.PhysicalPortName}/{port.LogicalPortName} did not come back after the reset");
                    }
                }
            }
            finally
            {
                InSession = wasInSession;
            }
        }

        /// <summary>
        /// The version of the image's kind on the unit; for the unsecured configuration file its
        /// unsecured version. Null when the unit was not read.
        /// </summary>
        private string VersionOnUnit(DordefenDeviceParam param, DordefenEmbeddedImage image, SerialEnginePort port)
        {
            if (param == null)
            {
                // With no unit read, the version is null, and Compare decides on that.
                return null;
            }

            // A Thor port by object type or hub name; SoftwareVersion is told which.
            bool thorPort = port is SerialEngineThorNUPort || port is SerialEngineThorCuPort || IsPortHubPort(port);
            string unsecured = null;
            string version = param.SoftwareVersion(image.ImageType, image.DisplayName, ref unsecured, thorPort);
            // NUUCFG is compared with the unsecured version that SoftwareVersion returns through
            // the ref argument. Every other file is compared with the returned version.
            return image.FileName == DordefenImageFiles.NUUCFG ? unsecured : version;
        }

        private bool UploadImage(SerialEnginePort port, DordefenEmbeddedImage image)
        {
            // An image with no bytes fails without touching the unit.
            if (image.BinaryImage == null)
            {
                _logger.LogError($"SerialEnginePortService.UploadImages: {image.FileName} has not been downloaded");
                return false;
            }

            // FileSize when it is set, else the whole array; for example, FileSize 0 with a
            // 4096-byte image gives 4096.
            uint size = image.FileSize != 0 ? image.FileSize : (uint)image.BinaryImage.Length;
            // The two configuration files go to addresses the unit reports, with the image's
            // PortID choosing the port configuration, so they skip the flash address lookup.
            if (image.FileName == DordefenImageFiles.NUSCFG)
            {
                return UploadSecuredConfig(port, image.BinaryImage, size, image.PortID);
            }

            if (image.FileName == DordefenImageFiles.NUUCFG)
            {
                return UploadUnsecuredConfig(port, image.BinaryImage, size, image.PortID);
            }

            // The image's own address first, else the address of its file name. When both give 0,
            // nothing is uploaded.
            uint address = image.FlashAddress != 0 ? image.FlashAddress : HardwareImagePredefined.GetFlashAddress(image.FileName);
            if (address == 0)
            {
                _logger.LogError($"SerialEnginePortService.UploadImages: {image.FileName} has no flash address");
                return false;
            }

            // Every case ends in UploadMemory; the cases only name the kind.
            switch (image.ImageType)
            {
                case IMAGETYPES.MainSoftwareImage: return UploadMainImageFromMemory(port, image.BinaryImage, address);
                case IMAGETYPES.PicSoftwareImage: return UploadPICImageFromMemory(image.BinaryImage, port, address);
                case IMAGETYPES.BluetoothSoftwareImage: return UploadBluetoothImageFromMemory(image.BinaryImage, port, address);
                case IMAGETYPES.FPGAHardwareImage: return UploadFPGAImageFromMemory(image.BinaryImage, port, address);
                case IMAGETYPES.FPGASoftwareImage: return UploadFPGASwImageFromMemory(image.BinaryImage, port, address);
                default: return UploadMemory(port, image.BinaryImage, address);
            }
        }

        private bool UploadMemory(SerialEnginePort port, byte[] image, uint flashAddress)
        {
            _logger.LogInfo($"SerialEnginePortService.UploadMemory: {image.Length} bytes to 0x{flashAddress:X8} on {port.PhysicalPortName}/{port.LogicalPortName}");
            // The length passed to the engine is the array's length.
            return Uploading(port, () => SerialEngine.UploadMemory(port.PhysicalPortName, port.LogicalPortName, port.PortName,
                image, (uint)image.Length, flashAddress, P.UploadAttempts));
        }

        /// <summary>
        /// A file goes to the flash address of its name, or else of defaultImageFile.
        /// </summary>
        private bool UploadFile(SerialEnginePort port, string fileName, string defaultImageFile)
        {
            // The address comes from the file's name, without its folder. An unknown name falls
            // back to defaultImageFile's address.
            uint address = HardwareImagePredefined.GetFlashAddress(Path.GetFileName(fileName));
            if (address == 0)
            {
                address = HardwareImagePredefined.GetFlashAddress(defaultImageFile);
            }

            // The size is the file's length on disk, and FileInfo.Length throws
            // FileNotFoundException when the file does not exist.
            uint size = (uint)new FileInfo(fileName).Length;
            _logger.LogInfo($"SerialEnginePortService.UploadFile: {fileName} ({size} bytes) to 0x{address:X8} on {port.PhysicalPortName}/{port.LogicalPortName}");
            return Uploading(port, () => SerialEngine.Upload(port.PhysicalPortName, port.LogicalPortName, port.PortName,
                fileName, size, address, P.UploadAttempts));
        }

        /// <summary>
        /// Runs one engine upload with the progress timer on the port, then reports its final progress.
        /// </summary>
        private bool Uploading(SerialEnginePort port, Func<string> upload)
        {
            // The port is set before the timer starts, so the first tick has a port to report on.
            _progressPort = port;
            StartProgressPollingTimer();
            SerialEngineReturn ret;
            try
            {
                ret = Parse("Upload", upload());
            }
            finally
            {
                // Stopped in the finally block, so the timer ends even when the engine call
                // throws.
                StopProgressPollingTimer();
            }

            // One last reading after the timer stops reports the final figure, before the port is
            // cleared.
            RaiseUploadProgress();
            _progressPort = null;
            return ret.Status;
        }

        private void RaiseUploadProgress()
        {
            // Copied to a local, because Uploading can clear the field between the check and its
            // use.
            var port = _progressPort;
            if (port != null)
            {
                int progress = SerialEngine.GetProgress(port.PhysicalPortName, port.LogicalPortName, port.PortName);
                OnUploadProgress?.Invoke(this, new ProgressArgs { Progress = progress });
            }
        }

        private SerialEngineReturn Parse(string caller, string reply)
        {
            // A failure is logged under the caller's name and still returned; each caller decides
            // whether to throw.
            var ret = SerialEngineReturn.ParseXML(reply);
            if (!ret.Status)
            {
                _logger.LogError($"SerialEnginePortService.{caller}: {ret.Message}");
            }

            return ret;
        }

        #endregion
    }
}
