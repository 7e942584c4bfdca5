/*
 * Declares the contract for a service that drives device ports: uploading firmware, FPGA,
 * calibration and configuration images, starting and stopping port polling, reading identity and
 * settings, and a DHCP and TCP path. It holds no code, so call order and shared state are decided
 * by the implementing class; callers see state only through the settable InSession,
 * ConnectedParam, DHCPServerStarted and ProductCodes properties and through the events. Most
 * upload operations exist twice, one form taking a ThorProductType and one a SerialEnginePort,
 * plus FromMemory forms that take image bytes and a flash address instead of a file name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DistributorWave.Model;
using AldaNia.Model;

namespace AldaNia.Service
{
    public interface ISerialEnginePortService
    {
        List<ProductImageDef> GetProductDefsByBoardConfig(uint boardConfig);
        List<ProductImageDef> GetProductDefsByBoardConfigAndSku3(uint boardConfig, string sku3);
        List<ProductImageDef> GetProductDefsBy3Sku(string sku3);

        void StartProgressPollingTimer();
        void StopProgressPollingTimer();

        #region Ares CU 
        /// <summary>
        /// These overloads choose the port from a ThorProductType value, while the SerialEnginePort
        /// overloads further down take the port directly; the compiler picks the form by the type
        /// of the second argument.
        /// </summary>
        bool UploadFPGAImage(string fpgaImageFileName, ThorProductType thorType);
        bool UploadFPGASwImage(string fpgaSwImageFileName, ThorProductType thorType);
        bool UploadCalImage(string calImageFileName, ThorProductType thorType);

        /// <summary>
        /// Only the two unique-ID reads accept a CancellationToken, letting a caller abandon them;
        /// ReadBuildIDWithAresPort has none.
        /// </summary>
        string ReadUniqueIDWithAresPort(ThorProductType thorType, CancellationToken token);
        string ReadUniqueIDWithThorPort(ThorProductType thorType, CancellationToken token);
        uint ReadBuildIDWithAresPort(ThorProductType thorType);

        void StartThorPortsPolling();
        void StopThorPortsPolling();
        bool UploadBluetoothImage(string bluetoothFileName, ThorProductType thorType);

        bool UploadMainImage(string imageFileName, SerialEnginePort port);
        /// <summary>
        /// UploadMainImageFromMemory takes the port first and the bytes second, while the other
        /// FromMemory methods take the bytes first, so arguments must be placed by position with
        /// care.
        /// </summary>
        bool UploadMainImageFromMemory(SerialEnginePort port, byte[] image, uint flashAddress);
        bool UploadFPGAImage(string fpgaImageFileName, SerialEnginePort port);
        bool UploadFPGAImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress);
        bool UploadFPGASwImage(string fpgaSwImageFileName, SerialEnginePort port);
        bool UploadFPGASwImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress);
        bool UploadBluetoothImage(string bluetoothFileName, SerialEnginePort port);
        bool UploadBluetoothImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress);
        bool UploadPICImage(string picFileName, ThorProductType thorType);
        bool UploadPICImage(string picFileName, SerialEnginePort port);
        bool UploadPICImageFromMemory(byte[] image, SerialEnginePort port, uint flashAddress);
        
        /// <summary>
        /// The config uploads take an explicit imageSize alongside the array, plus an int portIndex
        /// separate from the SerialEnginePort.
        /// </summary>
        bool UploadSecuredConfig(SerialEnginePort port, byte[] image, uint imageSize, int portIndex);
        bool UploadUnsecuredConfig(SerialEnginePort port, byte[] image, uint imageSize, int portIndex);
        bool ResetAndWaitForReconnect(SerialEnginePort port);
        DordefenDeviceParam ReadHardwareImagesVersion(SerialEnginePort port);
        bool WriteSystemSerialNumber(ulong systemSN, SerialEnginePort port, int portIndex);

        #endregion

        void StartAllPortsPolling();

        void StartDeviceSettingsPortsPolling();
        void ResetDeviceSettingsPortsPolling();
        void StopDeviceSettingsPortsPolling();

        void StartAresCuPortPolling();

        void ResetAllPorts();

        /// <param name="firePollingStatusChangeEvent">
        /// Quick fix to prevent DFG & IMG Polling from starting unexectedly while checking ConnectionChanged
        /// We couldn't find and solve the root cause
        /// </param>
        void StopAllPortsPolling(bool firePollingStatusChangeEvent = true);
        /// <summary>
        /// Default values on interface members are applied at compile time from the type the call
        /// is made through, so a call through this interface passes true whatever default an
        /// implementation declares.
        /// </summary>
        void StopAllPortsPollingAndWaitTillStop();
        void StopTheOtherPortPolling(SerialEnginePort port);

        void SetWirelessNetworkStatus(bool wireless);

        bool IsPortHubPort(SerialEnginePort port);

        bool IsPortNuPort(SerialEnginePort port);

        bool IsPortCuPort(SerialEnginePort port);

        /// <summary>
        /// for Nu, its uniqueid is displayed, for cu, its hub port's port config 2 uniqueid
        /// </summary>
        string DisplayLabel(SerialEnginePort port);

        void InitializeProductDefs();

        /// <summary>
        /// for Thor_NU, pc3 unique id is displayed ,other's pc2
        /// </summary>
        ulong ReadPortConfigUniqueId(int portId);

        /// <summary>
        /// The traffic between PC and thor modules are quite heavy
        /// For operations that need a lot of value exchanges
        /// We better stop all unrelated ports polling first
        /// 
        /// for now, Thor's unrelated port means, all other thor ports for cu, pc1-pc4 for nu
        /// </summary>
        void StopUnRelatedPortsPolling(SerialEnginePort port, bool needTwoPortsSameTime);

        /// <summary>
        /// this is more efficient when we are sure that all operation only target one port. It stops heavy traffic going between
        /// port with ini and the rest of the other ports
        /// </summary>
        void StopAllOtherPortsPolling(SerialEnginePort port);

        bool UploadCalImageForTCPFromDiskFile(SerialEnginePort port, string calFileName);

        Task<bool> UploadCalImageForTCPFromDiskFileAsync(SerialEnginePort port, string calFileName);

        /// <summary>
        /// Calls through this interface get forceUpload as false unless given; the methods return
        /// Task, so a caller must await them to see completion and any exception.
        /// </summary>
        Task UploadImages(ImagesForPort images, bool forceUpload = false);
        /// <summary>
        /// The reverse-order form also requires uploadFPGA, with no default.
        /// </summary>
        Task UploadImagesInReverseOrder(ImagesForPort images, bool uploadFPGA, bool forceUpload = false);

        Task UploadImages(List<DordefenEmbeddedImage> images, SerialEnginePort theConnectedPort,
            DordefenDeviceParam connectedDevice, bool forceUpload = false);

        void UpdateSku(ImagesForPort images, string sku);

        /// <summary>
        /// Settable by any caller of the interface, so the flag is shared by everything holding the
        /// same service instance.
        /// </summary>
        bool InSession { get; set; }

        /// <summary>
        /// The service keeps a reference to each subscribed handler, so subscribers must
        /// unsubscribe to be released.
        /// </summary>
        event EventHandler<ProgressArgs> OnUploadProgress;
        event EventHandler<ProgressArgs> OnTotalUploadProgress;
        event EventHandler<MessageArgs> OnMessage;
        event EventHandler<ImageFileUploadStatusArgs> OnImageUploadStatus;

        event EventHandler<PortConnectedEventArgs> PortConnected;
        event EventHandler<PortsPollingArgs> PollingStatusChanged;

        event EventHandler<WirelessUpArgs> WirelessNetworkUsed;    

        event EventHandler<DHCPServerStartEvent> DHCPServerStartedChanged;       

        DordefenDeviceParam ConnectedParam { get; set; }

        void ResetPort(SerialEnginePort port);

        bool HaveSlavePort(SerialEnginePort port);
        SerialEnginePort GetSlave1Port();
        SerialEnginePort GetSlave2Port();
        SerialEnginePort GetSlave3Port();
        SerialEnginePort GetPeripheralsPort();

        /// <summary>
        /// Being an out parameter, uniqueId is assigned by any implementation before it returns
        /// normally, even when the result is false.
        /// </summary>
        bool ThorNuPortConnectionStatus(out ulong uniqueId);

        #region ModemLogin
        /// <summary>
        /// Each modem read takes a uint length, and the matching Read...Length methods below return
        /// a uint, so a caller can pass that result straight into the read.
        /// </summary>
        string ReadModemAPN(uint length);
        string ReadModemUser(uint length);
        string ReadModemPassword(uint length);

        uint ReadModemAPNLength();
        uint ReadModemUserLength();
        uint ReadModemPasswordLength();

        /// <summary>
        /// Each write takes the value together with an explicit length rather than deriving it from
        /// the string.
        /// </summary>
        void WriteModemAPN(string value, uint length);
        void WriteModemUser(string value, uint length);
        void WriteModemPassword(string value, uint length);
        #endregion

        /// <summary>
        /// OpenTcpPort is overloaded: this form takes the address information and returns bool,
        /// while the form below takes nothing and returns nothing.
        /// </summary>
        bool OpenTcpPort(IDHCPIpAddress ipInfo);
        void StartEthernetPolling();

        void StartDHCPServer();
        void StopDHCPServer();
        bool DHCPServerStarted { get; set; }
        void OpenTcpPort();

        void StartThorNuPortPolling();
        void StopThorNuPortPolling();

        #region oh lord
        void ReadPortConfig2Version(DordefenDeviceParam param);
        void ReadPortConfig3Version(DordefenDeviceParam param);
        void ReadPortConfig4Version(DordefenDeviceParam param);
        #endregion

        bool IsThorNu(SerialEnginePort port);

        AntennaSetting ReadPortAntennaSetting(int portIndex);
        void UpdateAntennaSetting(int portIndex, AntennaSetting setting);

        ulong ReadSlave1UniqueId();
        ulong ReadSlave2UniqueId();
        ulong ReadSlave3UniqueId();

        #region band list is handled differently for Nu and Thor
        /// <summary>
        /// The band lookups take characters as strings: GetBand needs both a second and a fourth
        /// character, the LTE and 5G forms only the fourth.
        /// </summary>
        List<DordefenBand> GetLTEBand(string fourthChar);

        List<DordefenBand> Get5GBand(string fourthChar);

        List<DordefenBand> GetBand(string secondChar, string fourthChar);
        #endregion


        #region port operations
        /// <summary>
        /// These take an int port index instead of the three name strings used by SerialEngine, and
        /// return bool where the matching native calls return int.
        /// </summary>
        bool PortEnableStatus(int portIndex);
        bool PortChannelListEnabled(int portIndex);
        bool EnablePort(int portIndex);
        bool DisablePort(int portIndex);
        #endregion

        #region Mode and status
        DordefenDeviceParam ReadDeviceConfig(int portIndex);
        #endregion

        #region generic functions
        /// <summary>
        /// Read-only through the interface, so callers cannot replace these ports.
        /// </summary>
        SerialEnginePort AresCuLegacyPort { get; }
        SerialEnginePort AresNuLegacyPort { get; }
        void ResetAresCuPort();
        #endregion

        #region tech data
        bool SupportBravoTia();
        /// <summary>
        /// Same buffer rule as SerialEngine.ReadBravoTia: byteArray must hold maxDataLength bytes.
        /// </summary>
        uint ReadBravoTia(byte[] byteArray, uint maxDataLength, uint intervalInSeconds);
        void CreateThorNuPort();
        void ReadTechMappingFile();
        /// <summary>
        /// The int overload returns a single mapping, while the string overload returns a list, so
        /// one description may match several mappings.
        /// </summary>
        BravoTiaMapping FindMapping(int measId);
        List<BravoTiaMapping> FindMapping(string description);
        #endregion

        List<DeviceSettingModel> GetBandList();

        /// <summary>
        /// The setter lets any caller replace the whole list, not just its contents.
        /// </summary>
        List<string> ProductCodes { get; set; }
    }

}
