using System;
using System.Diagnostics;
using System.Threading;
using DistributorWave.Model;
using AldaNia.SeriLog;

namespace AldaNia.Model
{
    /// <summary>
    /// One port of the native serial engine, named by its physical, logical and display port names.
    /// Every call goes through SerialEngine and its XML reply is read with SerialEngineReturn.ParseXML;
    /// a failed reply is logged and comes back as false, except ReadUniqueID, which throws.
    /// </summary>
    public class SerialEnginePort
    {
        protected IDWLogger _logger;

        public SerialEnginePort(IDWLogger logger, string physicalPortName, string logicalPortName, string portName)
        {
            _logger = logger;
            PhysicalPortName = physicalPortName;
            LogicalPortName = logicalPortName;
            PortName = portName;
        }

        public string PhysicalPortName { get; }

        /// <summary>
        /// Settable so that one instance can reach several units on its physical port; the new name
        /// takes effect with ReopenSerialEnginePort.
        /// </summary>
        public string LogicalPortName { get; set; }

        public string PortName { get; }

        /// <summary>
        /// Writes the reset command; the unit reboots after it has answered.
        /// </summary>
        public bool Reset()
        {
            _logger.LogInfo($"SerialEnginePort.Reset: {PhysicalPortName}/{LogicalPortName}");
            return WriteAddress(DordefenDevicePredefined.PcCtrl_Reset, DordefenDevicePredefined.PcCtrl_Reset_Command);
        }

        /// <summary>
        /// Makes up to tryCount checks, without pause. A check passes when the engine reports the port
        /// connected and the unit answers a read of its unique id.
        /// </summary>
        public bool CheckToMakeSureSerialEngineIsReallyConnected(int tryCount)
        {
            for (int i = 0; i < tryCount; i++)
            {
                var connected = Parse(nameof(CheckToMakeSureSerialEngineIsReallyConnected),
                    SerialEngine.IsPortConnected(PhysicalPortName, LogicalPortName, PortName));
                if (connected.Status && ReadAddress(DordefenDevicePredefined.SysInfo_UniqueIdLow, out _))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the port again under the current LogicalPortName.
        /// </summary>
        public bool ReopenSerialEnginePort()
        {
            var ret = Parse(nameof(ReopenSerialEnginePort),
                SerialEngine.ReOpenLogicalPort(PhysicalPortName, LogicalPortName, PortName));
            return ret.Status;
        }

        /// <summary>
        /// Puts the unit in update mode and polls the mode register until the unit shows it, for at
        /// most timeoutInMilliSeconds.
        /// </summary>
        public bool SetUpdateMode(int timeoutInMilliSeconds)
        {
            if (!WriteAddress(DordefenDevicePredefined.PcCtrl_Mode, DordefenDevicePredefined.PcCtrl_Mode_Update))
            {
                return false;
            }

            var watch = Stopwatch.StartNew();
            do
            {
                if (ReadAddress(DordefenDevicePredefined.PcCtrl_Mode, out uint mode) && mode == DordefenDevicePredefined.PcCtrl_Mode_Update)
                {
                    return true;
                }

                Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < timeoutInMilliSeconds);

            _logger.LogError($"SerialEnginePort.SetUpdateMode: {LogicalPortName} not in update mode after {timeoutInMilliSeconds} ms");
            return false;
        }

        /// <summary>
        /// True when the unit's feature register shows the unsecured setup slots. Reads only that
        /// register, so a slot selected in PcCtrl_WaveId before stays selected.
        /// </summary>
        public bool CheckFeatureSupported()
        {
            if (!ReadAddress(DordefenDevicePredefined.SysInfo_RegSupport, out uint support))
            {
                return false;
            }

            bool supported = (support & DordefenDevicePredefined.RegSupport_UnsecuredSetup) != 0;
            _logger.LogInfo($"SerialEnginePort.CheckFeatureSupported: {LogicalPortName} RegSupport=0x{support:X8}, supported={supported}");
            return supported;
        }

        /// <summary>
        /// Reads the 64-bit unique id as its low and high word, making up to tryCount tries. Safe mode
        /// reads each word with the engine's one retry and pauses between tries. Throws when every try
        /// fails.
        /// </summary>
        public ulong ReadUniqueID(int tryCount, bool safeMode)
        {
            for (int i = 0; i < tryCount; i++)
            {
                if (ReadWord(DordefenDevicePredefined.SysInfo_UniqueIdLow, safeMode, out uint low)
                    && ReadWord(DordefenDevicePredefined.SysInfo_UniqueIdHigh, safeMode, out uint high))
                {
                    return ((ulong)high << 32) | low;
                }

                if (safeMode)
                {
                    Thread.Sleep(DordefenDevicePredefined.SafeModeRetryPauseInMilliSeconds);
                }
            }

            string message = $"SerialEnginePort.ReadUniqueID: {PhysicalPortName}/{LogicalPortName} failed after {tryCount} tries (safeMode={safeMode})";
            _logger.LogError(message);
            throw new Exception(message);
        }

        public ulong ReadUniqueIDInSafeMode(int tryCount)
        {
            return ReadUniqueID(tryCount, true);
        }

        public bool ReadAddress(uint address, out uint value)
        {
            var ret = Parse(nameof(ReadAddress), SerialEngine.ReadPort(PhysicalPortName, LogicalPortName, PortName, address));
            value = ret.Value;
            return ret.Status;
        }

        public bool WriteAddress(uint address, uint value)
        {
            var ret = Parse(nameof(WriteAddress), SerialEngine.WritePort(PhysicalPortName, LogicalPortName, PortName, address, value));
            return ret.Status;
        }

        /// <summary>
        /// Writes valueToWrite to addressToWrite and reads addressToRead in one engine call.
        /// </summary>
        public bool WriteThenReadAddress(uint addressToWrite, uint valueToWrite, uint addressToRead, out uint value)
        {
            var ret = Parse(nameof(WriteThenReadAddress),
                SerialEngine.WriteReadPort(PhysicalPortName, LogicalPortName, PortName, addressToWrite, valueToWrite, addressToRead));
            value = ret.Value;
            return ret.Status;
        }

        /// <summary>
        /// Uploads the secured configuration of a unit on its own. The unit restarts with it, so after
        /// the upload this waits extraTimeToWaitInMilliSeconds, then the reboot time, then for the link.
        /// logicalPortName, when given, names the unit instead of LogicalPortName.
        /// </summary>
        public virtual bool UploadSoloSecuredConfigurationFromMemory(uint address, byte[] images, uint length, string logicalPortName = null, int extraTimeToWaitInMilliSeconds = 0)
        {
            if (!UploadFromMemory(nameof(UploadSoloSecuredConfigurationFromMemory), address, images, length, logicalPortName))
            {
                return false;
            }

            return WaitForRebootAfterUpload(extraTimeToWaitInMilliSeconds);
        }

        /// <summary>
        /// Same as the solo secured upload, with no extra time before the reboot wait.
        /// </summary>
        public virtual bool UploadSoloUnsecuredConfigurationFromMemory(uint address, byte[] images, uint length, string logicalPortName = null)
        {
            if (!UploadFromMemory(nameof(UploadSoloUnsecuredConfigurationFromMemory), address, images, length, logicalPortName))
            {
                return false;
            }

            return WaitForRebootAfterUpload(0);
        }

        /// <summary>
        /// Uploads the secured configuration of one unit of several. SetUnRebootMode first keeps the
        /// unit from restarting on it, so nothing is waited for.
        /// </summary>
        public virtual bool UploadSecuredConfigurationFromMemory(uint address, byte[] images, uint length, string logicalPortName = null)
        {
            SetUnRebootMode(images, length);
            return UploadFromMemory(nameof(UploadSecuredConfigurationFromMemory), address, images, length, logicalPortName);
        }

        /// <summary>
        /// Uploads the unsecured configuration of one unit of several, without a restart, then tells
        /// the unit about it: address goes to firstWriteAddress, length to secondWriteAddress, and
        /// thirdValue to thirdAddress. Stops at the first step that fails.
        /// </summary>
        public virtual bool UploadUnsecuredConfigurationFromMemory(uint address, byte[] images, uint length, uint firstWriteAddress, uint secondWriteAddress,
            uint thirdAddress, uint thirdValue, string logicalPortName = null)
        {
            SetUnRebootMode(images, length);
            if (!UploadFromMemory(nameof(UploadUnsecuredConfigurationFromMemory), address, images, length, logicalPortName))
            {
                return false;
            }

            return WriteAddress(firstWriteAddress, address)
                && WriteAddress(secondWriteAddress, length)
                && WriteAddress(thirdAddress, thirdValue);
        }

        /// <summary>
        /// A port of its own has no extra ports: only this one counts as read.
        /// </summary>
        public virtual bool ReadExtraConfig(DordefenDeviceParam result, out int portsRead)
        {
            _logger.LogInfo($"SerialEnginePort.ReadExtraConfig: {LogicalPortName} has no extra ports");
            portsRead = 1;
            return true;
        }

        /// <summary>
        /// A port of its own has no extra ports: port2 to port4 are not read and PortsRead is 1.
        /// </summary>
        public virtual bool ReadExtraConfig(DordefenDeviceParam result, SerialEngineThorNUPort port2, SerialEngineThorNUPort port3, SerialEngineThorNUPort port4)
        {
            _logger.LogInfo($"SerialEnginePort.ReadExtraConfig: {LogicalPortName} has no extra ports");
            result.PortsRead = 1;
            return true;
        }

        /// <summary>
        /// Resets the unit when needReset is set and gives it the reboot time, then checks the link
        /// once and up to 500 more times, 10 ms apart.
        /// </summary>
        public virtual bool ResetAndWaitForConnection(bool needReset)
        {
            if (needReset)
            {
                if (!Reset())
                {
                    _logger.LogError("SerialEnginePort.ResetAndWaitForConnection: Reset() returned false.");
                    return false;
                }

                WaitExtraTimeForDeviceToReboot();
            }

            bool connection = CheckToMakeSureSerialEngineIsReallyConnected(3);
            int tryCount = 0;
            while (!connection && tryCount < 500)
            {
                tryCount++;
                Thread.Sleep(10);
                connection = CheckToMakeSureSerialEngineIsReallyConnected(3);
            }

            _logger.LogInfo($"SerialEnginePort.ResetAndWaitForConnection: connection={connection}, tryCount={tryCount}");
            return connection;
        }

        /// <summary>
        /// Clears the image's restart request for boards that have one; this board's images have
        /// none, so the image is sent as it is.
        /// </summary>
        protected virtual void SetUnRebootMode(byte[] images, uint length)
        {
            _logger.LogInfo($"SerialEnginePort.SetUnRebootMode: {LogicalPortName} image of {length} bytes sent as it is");
        }

        /// <summary>
        /// The time a unit takes to restart before it can answer again.
        /// </summary>
        protected virtual void WaitExtraTimeForDeviceToReboot()
        {
            Thread.Sleep(HardwareImagePredefined.GIVENRESTARTTIME);
        }

        private bool WaitForRebootAfterUpload(int extraTimeToWaitInMilliSeconds)
        {
            if (extraTimeToWaitInMilliSeconds > 0)
            {
                Thread.Sleep(extraTimeToWaitInMilliSeconds);
            }

            WaitExtraTimeForDeviceToReboot();
            return ResetAndWaitForConnection(false);
        }

        private bool UploadFromMemory(string caller, uint address, byte[] images, uint length, string logicalPortName)
        {
            string logicalName = logicalPortName ?? LogicalPortName;
            _logger.LogInfo($"SerialEnginePort.{caller}: {length} bytes to 0x{address:X8} on {PhysicalPortName}/{logicalName}");
            var ret = Parse(caller, SerialEngine.UploadMemory(PhysicalPortName, logicalName, PortName, images, length, address,
                DordefenDevicePredefined.UploadAttempts));
            return ret.Status;
        }

        private bool ReadWord(uint address, bool withOneRetry, out uint value)
        {
            if (!withOneRetry)
            {
                return ReadAddress(address, out value);
            }

            var ret = Parse(nameof(ReadUniqueIDInSafeMode),
                SerialEngine.ReadPortWithOneRetry(PhysicalPortName, LogicalPortName, PortName, address));
            value = ret.Value;
            return ret.Status;
        }

        private SerialEngineReturn Parse(string caller, string reply)
        {
            var ret = SerialEngineReturn.ParseXML(reply);
            if (!ret.Status)
            {
                _logger.LogError($"SerialEnginePort.{caller}: {PhysicalPortName}/{LogicalPortName}/{PortName}: {ret.Message}");
            }

            return ret;
        }
    }
}
