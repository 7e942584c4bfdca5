/*
 * Reads per-port identity and version words from a device reached through one serial engine under
 * several logical port names, and decides before each configuration upload whether to switch modes
 * based on that name. One ReadExtraConfig overload reopens this same instance as NuSlave1,
 * NuSlave2 and NuSlave3 in turn, filling the 2, 3 and 4 fields of a DordefenDeviceParam, then
 * switches back to NuMaster. The other overload reads through three separate port objects.
 * LogicalPortName is the state these methods share, and the upload overrides test it before
 * delegating. The result's UnSecuredFeatureSupported flag is shared too: the first port that
 * passes the feature check moves every later port to a single write-then-read call.
 */
using DistributorWave.Model;
using AldaNia.SeriLog;
using System;
using System.IO.Ports;

namespace AldaNia.Model
{
    /// <summary>
    /// Adds no fields of its own. Everything it changes lives in the inherited LogicalPortName and
    /// open connection, or in the DordefenDeviceParam passed in. Several methods rewrite
    /// LogicalPortName and reopen the connection, so one instance talks to one logical port at a
    /// time. After a read cycle the instance is left named NuMaster even when the final reopen
    /// fails, because the name is assigned before each reopen attempt.
    /// </summary>
    public class SerialEngineThorNUPort : SerialEnginePort
    {
        public SerialEngineThorNUPort(IDWLogger logger, string physicalPortName, string logicalPortName, string portName)
            : base(logger, physicalPortName, logicalPortName, portName) { }
        /// <summary>
        /// Solo secured upload. Non-master names get a SetUpdateMode(1000) call first, then the
        /// base upload runs. The base upload is given HardwareImagePredefined.EXTRATIMEFORBUD as
        /// its extra wait time, whatever the caller supplied.
        /// </summary>
        public override bool UploadSoloSecuredConfigurationFromMemory(uint address, byte[] images, uint length, string logicalPortName = null, int extraTimeToWaitInMilliSeconds = 0)
        {
            // string.Contains is ordinal and case-sensitive. NuMaster skips the mode switch, while
            // NuSlave1, NuSlave2, NuSlave3, or a name spelled with a lowercase "master", calls
            // SetUpdateMode(1000) before the upload.
            if (!this.LogicalPortName.Contains("Master"))
            {
                SetUpdateMode(1000);
            }
            // Runs only after any mode switch above has returned, and passes the base upload's
            // boolean back unchanged. The outcome of SetUpdateMode is not examined here; only an
            // exception from it keeps the upload from starting.
            return base.UploadSoloSecuredConfigurationFromMemory(address, images, length, logicalPortName, HardwareImagePredefined.EXTRATIMEFORBUD);
        }
        /// <summary>
        /// Unsecured solo upload with the same name gate as the secured variant. All arguments then
        /// go to the base unchanged, including logicalPortName. That parameter is separate from
        /// this object's LogicalPortName, which is the value tested in the gate.
        /// </summary>
        public override bool UploadSoloUnsecuredConfigurationFromMemory(uint address, byte[] images, uint length, string logicalPortName = null)
        {
            if (!this.LogicalPortName.Contains("Master"))
            {
                SetUpdateMode(1000);
            }
            return base.UploadSoloUnsecuredConfigurationFromMemory(address, images, length, logicalPortName);
        }
        /// <summary>
        /// Non-solo secured upload with the same ordering: an optional SetUpdateMode(1000) for
        /// non-master names, then the base upload with every argument as received.
        /// </summary>
        public override bool UploadSecuredConfigurationFromMemory(uint address, byte[] images, uint length, string logicalPortName = null)
        {
            if (!this.LogicalPortName.Contains("Master"))
            {
                SetUpdateMode(1000);
            }
            return base.UploadSecuredConfigurationFromMemory(address, images, length, logicalPortName);
        }
        /// <summary>
        /// Unsecured upload that also carries three addresses and a value. None of these is
        /// inspected here. The override only inserts the SetUpdateMode(1000) step for non-master
        /// names and forwards all eight arguments in their original order.
        /// </summary>
        public override bool UploadUnsecuredConfigurationFromMemory(uint address, byte[] images, uint length, uint firstWriteAddress, uint secondWriteAddress,
            uint thirdAddress, uint thirdValue, string logicalPortName = null)
        {
            if (!this.LogicalPortName.Contains("Master"))
            {
                SetUpdateMode(1000);
            }
            return base.UploadUnsecuredConfigurationFromMemory(address, images, length, firstWriteAddress, secondWriteAddress, thirdAddress, thirdValue, logicalPortName);
        }
        /// <summary>
        /// Not Thread-Safe, should work 1 port at a time. need a outer level lock all ports
        /// </summary>
        public override bool ReadExtraConfig(DordefenDeviceParam result, out int portsRead)
        {
            // portsRead counts the ports handled before a failure, with this master counted as the
            // first. A throw in the NuSlave1 read leaves 1, in NuSlave2 leaves 2, and in NuSlave3
            // leaves 3; a clean pass sets 4. The initial 0 is replaced on every path through the
            // try block below.
            portsRead = 0;
            bool isSuccess = false;
            try
            {
                // Each slave read has its own try so the catch can record how far the sequence got
                // before rethrowing. The rethrow then skips the remaining slaves and lands in the
                // outer catch.
                try
                {
                    // Switches this object to NuSlave1 and reads it. A reopen that still fails
                    // after its retries also throws from here, so an unreachable slave is counted
                    // the same way as a failed read.
                    ReadPortConfig2(result);
                }
                catch (Exception)
                {
                    // Recorded before the rethrow. A bare throw keeps the original stack trace,
                    // which the outer catch writes out in full through ex.ToString().
                    portsRead = 1;
                    throw;
                }
                try
                {
                    ReadPortConfig3(result);
                }
                catch (Exception)
                {
                    portsRead = 2;
                    throw;
                }
                try
                {
                    ReadPortConfig4(result);
                }
                catch (Exception)
                {
                    portsRead = 3;
                    throw;
                }
                // Reached only when all three slave reads return without throwing. A slave whose
                // selector write or feature check fails returns early rather than throwing, so it
                // still counts toward the 4 recorded here.
                portsRead = 4;
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // Every exception from the slave reads ends up here. It is logged and turned into
                // a false return, so callers see only the boolean and portsRead, never the
                // exception itself.
                isSuccess = false;
                _logger.LogError("ThorNuPort ReadExtraConfig failed: " + ex.ToString());
            }
            finally
            {
                // Runs on every path, so the object is renamed NuMaster and reopened as the
                // master. If that reopen fails after its retries, it throws from inside finally.
                // That exception leaves this method in place of the boolean return, whatever the
                // slave reads did.
                ReOpenNuMaster();
            }
            return isSuccess;
        }
        /// <summary>
        /// Reads the three slaves through separate port objects instead of reopening this one. So
        /// no LogicalPortName change and no return to NuMaster happens here. Unlike the other
        /// overload, it reports no count of ports read, except on the board check below.
        /// </summary>
        public override bool ReadExtraConfig(DordefenDeviceParam result, SerialEngineThorNUPort port2, SerialEngineThorNUPort port3, SerialEngineThorNUPort port4)
        {
            // When the board config matches, the result is marked solo with one port read, and the
            // method returns true without touching port2, port3 or port4. Null port arguments are
            // therefore accepted on this path only.
            if (AppConfig.IsSapporo(result._BoardConfig))
            {
                result.isSolo = true;
                result.PortsRead = 1;
                return true; // Sapporo never reads Extra Port
            }
            bool isSuccess = true;
            try
            {
                #region Check Ports
                // Ports are read in the fixed order 2, 3, 4, and a throw from one stops the rest.
                // For example, a failure on port3 leaves the port4 fields of result as they were.
                // Booleans returned by the individual reads are only logged inside these methods,
                // so only an exception makes this overload return false.
                ReadPortConfig2(result, port2);
                ReadPortConfig3(result, port3);
                ReadPortConfig4(result, port4);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // The exception is logged with its full text and swallowed; this includes a
                // NullReferenceException from a null port argument. The partly filled result is
                // left as it stands.
                isSuccess = false;
                _logger.LogError($"ThorNuPort ReadExtraConfig failed: {ex}");
            }
            #endregion
            return isSuccess;
        }
        /// <summary>
        /// Fills the port-2 fields of result by talking to the given port object, not to this
        /// instance. It reads the unique ID first, then five secured words, then five unsecured
        /// words. Only the logger comes from this instance. Nothing here catches, so an exception
        /// from any call on port propagates to the caller.
        /// </summary>
        private void ReadPortConfig2(DordefenDeviceParam result, SerialEngineThorNUPort port)
        {
            _logger.LogInfo("ReadPortConfig2");
            // Passes 50 and false to ReadUniqueID with no fallback. The self-reading variant
            // further down uses 20 and retries through ReadUniqueIDInSafeMode. Here, any exception
            // goes straight to the ReadExtraConfig catch and skips every later read.
            result._UniqueID2 = port.ReadUniqueID(50, false);
            _logger.LogInfo($"ReadPortConfig2: result._UniqueID2={result._UniqueID2}");
            // Each secured read passes the same pair of addresses, PcCtrl_WaveId and
            // PcCtrl_WaveData, and changes only the setup selector, PN_0 to PN_4. The value read
            // is stored in the matching slot of _SecVerSet2, so that array must hold at least five
            // elements.
            bool callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[0]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[0]: {result._SecVerSet2[0]}");
            // Each read's boolean overwrites callingResult and is only written to the log. A false
            // here does not stop the sequence; the next selector is tried regardless.
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[1]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[1]: {result._SecVerSet2[1]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[2]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[2]: {result._SecVerSet2[2]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[3]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[3]: {result._SecVerSet2[3]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[4]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[4]: {result._SecVerSet2[4]}");
            #region ReadUnsecured
            // The feature flag lives on result and is shared by all three ports. While it is still
            // false, this port is probed: PN_0 is written alone, the feature check runs with that
            // selector in place, and the data address is read only if the check succeeds. Once any
            // port has set the flag, later ports take the else branch.
            if (!result.UnSecuredFeatureSupported)
            {
                // A failed selector write ends the method here, leaving every _UnSecVerSet2 slot
                // and the flag unchanged. This is a plain return, not an exception, so
                // ReadExtraConfig still treats the port as read.
                callingResult = port.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig2 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig2 Write to WaveId succedded.");
                }
                // If the feature check fails, the method returns without reading any unsecured
                // word and the flag stays false. The next port then repeats this probe on its own.
                if (!port.CheckFeatureSupported())
                {
                    return;
                }
                // Set before the data read, so later ports skip the probe and use the combined
                // call even if this ReadAddress reports false.
                result.UnSecuredFeatureSupported = true;
                callingResult = port.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet2[0]);
            }
            else
            {
                // With the flag already set, the selector write and the data read for slot 0 go
                // through one WriteThenReadAddress call, the same form as the other four unsecured
                // reads.
                callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet2[0]);
            }
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[0]: {result._UnSecVerSet2[0]}");
            // Selectors PN_1 to PN_4 always use the combined call, whichever branch filled slot 0.
            // So any run that gets this far attempts all five unsecured reads.
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[1]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[1]: {result._UnSecVerSet2[1]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[2]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[2]: {result._UnSecVerSet2[2]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[3]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[3]: {result._UnSecVerSet2[3]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[4]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[4]: {result._UnSecVerSet2[4]}");
            #endregion
        }
        /// <summary>
        /// Same sequence as the port-2 variant above, but against port3 and into the _UniqueID3,
        /// _SecVerSet3 and _UnSecVerSet3 fields. It runs only after the port-2 read has returned,
        /// so the shared feature flag may already be true when it starts.
        /// </summary>
        private void ReadPortConfig3(DordefenDeviceParam result, SerialEngineThorNUPort port)
        {
            _logger.LogInfo("ReadPortConfig3");
            // No fallback here either. An exception from ReadUniqueID skips every secured and
            // unsecured read for this port, and also the whole port4 read.
            result._UniqueID3 = port.ReadUniqueID(50, false);
            _logger.LogInfo($"ReadPortConfig3: result._UniqueID3={result._UniqueID3}");
            // Five secured reads, selectors PN_0 through PN_4, each stored in the slot of the same
            // index. The order matches the other per-port methods, so the three _SecVerSet arrays
            // line up index for index.
            bool callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[0]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[0]: {result._SecVerSet3[0]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[1]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[1]: {result._SecVerSet3[1]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[2]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[2]: {result._SecVerSet3[2]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[3]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[3]: {result._SecVerSet3[3]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[4]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[4]: {result._SecVerSet3[4]}");
            #region ReadUnsecured
            // For example, if port2 returned early because its feature check failed, the flag is
            // still false and this port runs the probe itself. If port2 passed, this branch is
            // skipped and slot 0 is read with the combined call below.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = port.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig3 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig3 Write to WaveId succedded.");
                }
                // Feature check failed on this port, so it returns now with _UnSecVerSet3
                // untouched. port4 will then probe again on its own.
                if (!port.CheckFeatureSupported())
                {
                    return;
                }
                result.UnSecuredFeatureSupported = true;
                callingResult = port.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet3[0]);
            }
            else
            {
                // Taken when an earlier port, or an earlier call that reused the same result
                // object, has already set the flag.
                callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet3[0]);
            }
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[0]: {result._UnSecVerSet3[0]}");
            // The remaining four unsecured selectors, PN_1 to PN_4, each write the selector again
            // before reading. They do not depend on which branch ran above.
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[1]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[1]: {result._UnSecVerSet3[1]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[2]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[2]: {result._UnSecVerSet3[2]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[3]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[3]: {result._UnSecVerSet3[3]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[4]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[4]: {result._UnSecVerSet3[4]}");
            #endregion
        }
        /// <summary>
        /// Last of the three slave reads in the port-object overload; it fills _UniqueID4,
        /// _SecVerSet4 and _UnSecVerSet4 from port4. An exception from here is the last point at
        /// which that overload can return false.
        /// </summary>
        private void ReadPortConfig4(DordefenDeviceParam result, SerialEngineThorNUPort port)
        {
            _logger.LogInfo("ReadPortConfig4");
            // Uses the same ReadUniqueID arguments as ports 2 and 3, 50 and false, and again has
            // no safe-mode retry.
            result._UniqueID4 = port.ReadUniqueID(50, false);
            _logger.LogInfo($"ReadPortConfig4: result._UniqueID4={result._UniqueID4}");
            bool callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[0]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[0]: {result._SecVerSet4[0]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[1]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[1]: {result._SecVerSet4[1]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[2]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[2]: {result._SecVerSet4[2]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[3]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[3]: {result._SecVerSet4[3]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[4]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[4]: {result._SecVerSet4[4]}");
            #region ReadUnsecured
            // Both earlier ports have already run by now. So the probe happens here only if
            // neither of them got past the feature check.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = port.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig4 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig4 Write to WaveId succedded.");
                }
                if (!port.CheckFeatureSupported())
                {
                    return;
                }
                // No further port is read in this pass. Setting the flag here affects only later
                // callers that reuse this result object.
                result.UnSecuredFeatureSupported = true;
                callingResult = port.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet4[0]);
            }
            else
            {
                callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet4[0]);
            }
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[0]: {result._UnSecVerSet4[0]}");
            // Selectors PN_1 to PN_4 go into slots 1 to 4. Each outcome is logged and then
            // dropped, so the method ends normally even if every read reported false.
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[1]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[1]: {result._UnSecVerSet4[1]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[2]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[2]: {result._UnSecVerSet4[2]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[3]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[3]: {result._UnSecVerSet4[3]}");
            callingResult = port.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[4]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[4]: {result._UnSecVerSet4[4]}");
            #endregion
        }
        /// <summary>
        /// Renames this instance to the master logical name and reopens it. It retries up to five
        /// more times after the first attempt, so ReopenSerialEnginePort is called at most six
        /// times. It throws a plain Exception if none of the attempts succeeds.
        /// </summary>
        private void ReOpenNuMaster()
        {
            _logger.LogInfo("ReOpenNuMaster");
            // The name is assigned before any attempt, so after a total failure the object is
            // still named NuMaster. The upload overrides will then treat it as the master and skip
            // SetUpdateMode.
            this.LogicalPortName = "NuMaster";
            bool reOpen = ReopenSerialEnginePort();
            int tryCount = 0;
            _logger.LogInfo($"ReOpenNuMaster: reOpen:{reOpen}=SerialEngineService.ReopenSerialEnginePort: " +
                $"this.LogicalPortName={this.LogicalPortName}, tryCount={tryCount}");
            // Retries run back to back with no delay between them. For example, if attempts one
            // and two fail and the third succeeds, tryCount ends at 2 and the loop exits.
            while (!reOpen && tryCount < 5)
            {
                tryCount++;
                reOpen = ReopenSerialEnginePort();
                _logger.LogInfo($"ReOpenNuMaster: reOpen:{reOpen}=SerialEngineService.ReopenSerialEnginePort: " +
                    $"this.LogicalPortName={this.LogicalPortName}, tryCount={tryCount}");
            }
            if (!reOpen)
            {
                _logger.LogError($"ReOpenNuMaster: reOpen:{reOpen}=SerialEngineService.ReopenSerialEnginePort: " +
                    $"this.LogicalPortName={this.LogicalPortName}, tryCount={tryCount}");
                string message = "ReOpenNuMaster failed to Reopen: " + this.LogicalPortName;
                _logger.LogError(message);
                // This is raised inside ReadExtraConfig's finally block, so it escapes that method
                // in place of its boolean return.
                throw new Exception(message);
            }
        }
        /// <summary>
        /// Changes images in place rather than building a new array. When the length argument
        /// exceeds 10, the byte at index 6 is set to 0. With a length of 10 or less, the array is
        /// left exactly as passed in.
        /// </summary>
        protected override void SetUnRebootMode(byte[] images, uint length)
        {
            // The test uses the length argument, not images.Length. For example, length 11 clears
            // index 6, while length 10 changes nothing.
            if (length > 10)
            {
                images[6] = 0;
            }
        }
        /// <summary>
        /// Empty override: on this port type the step does nothing, so a caller that invokes it
        /// continues at once.
        /// </summary>
        protected override void WaitExtraTimeForDeviceToReboot()
        {
        }
        /// <summary>
        /// Optionally resets, then polls the connection check until it passes or 500 retries have
        /// gone by, sleeping 10 ms before each retry. The worst case is 501 checks plus 5 seconds
        /// of sleep on top of the checks' own time. A failed reset returns false before any
        /// polling.
        /// </summary>
        public override bool ResetAndWaitForConnection(bool needReset)
        {
            bool connecitonStatus;
            int tryCount;
            // With needReset false, the reset is skipped entirely and only the polling below runs.
            if (needReset)
            {
                bool resetStatus = Reset();
                _logger.LogInfo($"ResetAndWaitForConnection: resetStatus={resetStatus}");
                if (!resetStatus)
                {
                    _logger.LogError($"ResetAndWaitForConnection: this.Reset() return false.");
                    return false;
                }
            }
            // The same argument, 3, is passed to the first check and to every retry.
            connecitonStatus = CheckToMakeSureSerialEngineIsReallyConnected(3);
            tryCount = 0;
            // For example, if the first check fails and the twelfth retry passes, tryCount ends at
            // 12 after about 120 ms of sleep. If no retry passes, the loop stops with tryCount at
            // 500 and the method returns false.
            while (!connecitonStatus && tryCount < 500)
            {
                _logger.LogInfo($"ResetAndWaitForConnection: connecitonStatus={connecitonStatus}, tryCount={tryCount}");
                tryCount++;
                System.Threading.Thread.Sleep(10);
                connecitonStatus = CheckToMakeSureSerialEngineIsReallyConnected(3);
            }
            _logger.LogInfo($"ResetAndWaitForConnection: returns connecitonStatus={connecitonStatus}, tryCount={tryCount}");
            // Only the last check's outcome is returned. Earlier failures leave no trace beyond
            // the info log lines.
            return connecitonStatus;
        }
        /// <summary>
        /// Reads port 2 by reopening this same instance under the name NuSlave1. The connection
        /// this object had open before is replaced until ReOpenNuMaster switches it back. It fills
        /// the same fields as the port-object variant, and the unsecured part follows the same
        /// probe rules.
        /// </summary>
        private void ReadPortConfig2(DordefenDeviceParam result)
        {
            _logger.LogInfo("ReadPortConfig2");
            // Throws if the reopen still fails after its retries. ReadExtraConfig's inner catch
            // then records 1 as portsRead.
            ReOpenPortWithLogicalName("NuSlave1");
            // If the faster ID read throws, the message is logged and the ID is read again through
            // ReadUniqueIDInSafeMode with the same 20. An exception from that second attempt is
            // not caught and ends the port-2 read.
            try
            {
                result._UniqueID2 = this.ReadUniqueID(20, false); //We know for sure ThorNU's speed can be so high.
            }
            catch (Exception ex)
            {
                _logger.LogError("ReadPortConfig2: " + ex.Message);
                result._UniqueID2 = this.ReadUniqueIDInSafeMode(20);
            }
            _logger.LogInfo($"ReadPortConfig2: result._UniqueID2={result._UniqueID2}");
            // Secured selectors PN_0 to PN_4 are read over this object's own connection, which is
            // now NuSlave1, into _SecVerSet2 slots 0 to 4.
            bool callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[0]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[0]: {result._SecVerSet2[0]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[1]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[1]: {result._SecVerSet2[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[2]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[2]: {result._SecVerSet2[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[3]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[3]: {result._SecVerSet2[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[4]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[4]: {result._SecVerSet2[4]}");
            #region ReadUnsecured
            // Probes the reopened slave when no earlier read has set the flag. ReadExtraConfig
            // reads NuSlave1 first, so in that path the flag is normally decided here, unless the
            // result object already carries it from an earlier call.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = this.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig2 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig2 Write to WaveId succedded.");
                }
                // CheckFeatureSupported is called on this instance, so it queries the connection
                // currently opened as NuSlave1.
                if (!CheckFeatureSupported())
                {
                    return;
                }
                result.UnSecuredFeatureSupported = true;
                callingResult = this.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet2[0]);
            }
            else
            {
                // Flag already true, so one combined call replaces the separate write, check and
                // read of the probe branch.
                callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet2[0]);
            }
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[0]: {result._UnSecVerSet2[0]}");
            // Slots 1 to 4 follow. A false from any of them is only logged, and the method returns
            // normally, which ReadExtraConfig counts as a successfully read port.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[1]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[1]: {result._UnSecVerSet2[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[2]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[2]: {result._UnSecVerSet2[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[3]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[3]: {result._UnSecVerSet2[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[4]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[4]: {result._UnSecVerSet2[4]}");
            #endregion
        }
        /// <summary>
        /// Reads the port-2 secured and unsecured words over whatever connection this object
        /// currently has open. It does no reopen and reads no unique ID. The caller must already
        /// have this instance connected to the intended port, because nothing here checks
        /// LogicalPortName.
        /// </summary>
        public void DirectReadPortConfig2(DordefenDeviceParam result)
        {
            _logger.LogInfo("DirectReadPortConfig2");
            // Uses the same five secured selectors and the same _SecVerSet2 slots as the other
            // port-2 readers. Calling this after ReadPortConfig2 therefore overwrites those
            // values.
            bool callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[0]);
            _logger.LogInfo($"DirectReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[0]: {result._SecVerSet2[0]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[1]);
            _logger.LogInfo($"DirectReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[1]: {result._SecVerSet2[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[2]);
            _logger.LogInfo($"DirectReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[2]: {result._SecVerSet2[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[3]);
            _logger.LogInfo($"DirectReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[3]: {result._SecVerSet2[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet2[4]);
            _logger.LogInfo($"DirectReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[4]: {result._SecVerSet2[4]}");
            #region ReadUnsecured
            // The probe follows the same rules as the private readers. A failed selector write or
            // a failed feature check returns early with _UnSecVerSet2 untouched; success sets the
            // shared flag on result.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = this.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig2 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig2 Write to WaveId succedded.");
                }
                if (!CheckFeatureSupported())
                {
                    return;
                }
                // Nothing in this class ever clears the flag once it is set. Later Direct or
                // ReadPortConfig calls with the same result object therefore skip the probe.
                result.UnSecuredFeatureSupported = true;
                callingResult = this.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet2[0]);
            }
            else
            {
                callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet2[0]);
            }
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[0]: {result._UnSecVerSet2[0]}");
            // The remaining unsecured selectors, PN_1 to PN_4, use the combined call. Public
            // callers get no boolean back, so failures show up only in the log or as exceptions.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[1]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[1]: {result._UnSecVerSet2[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[2]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[2]: {result._UnSecVerSet2[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[3]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[3]: {result._UnSecVerSet2[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet2[4]);
            _logger.LogInfo($"ReadPortConfig2: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet2[4]: {result._UnSecVerSet2[4]}");
            #endregion
        }
        /// <summary>
        /// Port-3 counterpart of DirectReadPortConfig2. It does no reopen and reads no unique ID,
        /// and the values read over the current connection land in _SecVerSet3 and _UnSecVerSet3.
        /// </summary>
        public void DirectReadPortConfig3(DordefenDeviceParam result)
        {
            _logger.LogInfo("DirectReadPortConfig3");
            // Five secured reads in selector order PN_0 to PN_4, with no reconnection between
            // them. An exception from any call ends the method, with the earlier slots already
            // holding the new values.
            bool callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[0]);
            _logger.LogInfo($"DirectReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[0]: {result._SecVerSet3[0]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[1]);
            _logger.LogInfo($"DirectReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[1]: {result._SecVerSet3[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[2]);
            _logger.LogInfo($"DirectReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[2]: {result._SecVerSet3[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[3]);
            _logger.LogInfo($"DirectReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[3]: {result._SecVerSet3[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[4]);
            _logger.LogInfo($"DirectReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[4]: {result._SecVerSet3[4]}");
            #region ReadUnsecured
            // Probes only while the shared flag is false. An early return here leaves
            // _UnSecVerSet3 as it was and exits without error.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = this.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig3 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig3 Write to WaveId succedded.");
                }
                if (!CheckFeatureSupported())
                {
                    return;
                }
                result.UnSecuredFeatureSupported = true;
                callingResult = this.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet3[0]);
            }
            else
            {
                // When the flag was already set, a single combined call writes the selector and
                // reads the data for slot 0.
                callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet3[0]);
            }
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[0]: {result._UnSecVerSet3[0]}");
            // Slots 1 to 4 of _UnSecVerSet3 come from selectors PN_1 to PN_4, whichever branch
            // filled slot 0.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[1]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[1]: {result._UnSecVerSet3[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[2]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[2]: {result._UnSecVerSet3[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[3]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[3]: {result._UnSecVerSet3[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[4]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[4]: {result._UnSecVerSet3[4]}");
            #endregion
        }
        /// <summary>
        /// Port-4 counterpart of the Direct readers. It reads into _SecVerSet4 and _UnSecVerSet4
        /// over the current connection and leaves _UniqueID4 and LogicalPortName unchanged.
        /// </summary>
        public void DirectReadPortConfig4(DordefenDeviceParam result)
        {
            _logger.LogInfo("DirectReadPortConfig4");
            // Calls run strictly in selector order, and each value goes straight into the result
            // array. If a run stops part-way, the earlier slots hold new values and the later
            // slots keep what they held before.
            bool callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[0]);
            _logger.LogInfo($"DirectReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[0]: {result._SecVerSet4[0]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[1]);
            _logger.LogInfo($"DirectReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[1]: {result._SecVerSet4[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[2]);
            _logger.LogInfo($"DirectReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[2]: {result._SecVerSet4[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[3]);
            _logger.LogInfo($"DirectReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[3]: {result._SecVerSet4[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[4]);
            _logger.LogInfo($"DirectReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet2[4]: {result._SecVerSet4[4]}");
            #region ReadUnsecured
            // Same early-return probe as the other readers. If PN_0 cannot be written or the
            // feature check fails, slots 0 to 4 of _UnSecVerSet4 are not touched.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = this.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig4 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig4 Write to WaveId succedded.");
                }
                if (!CheckFeatureSupported())
                {
                    return;
                }
                // The flag is set before the slot-0 read, so a later reader takes the combined
                // path even if this read reports false.
                result.UnSecuredFeatureSupported = true;
                callingResult = this.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet4[0]);
            }
            else
            {
                callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet4[0]);
            }
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[0]: {result._UnSecVerSet4[0]}");
            // Final four unsecured reads. The method returns nothing, so each outcome reaches only
            // the log.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[1]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[1]: {result._UnSecVerSet4[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[2]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[2]: {result._UnSecVerSet4[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[3]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[3]: {result._UnSecVerSet4[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[4]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[4]: {result._UnSecVerSet4[4]}");
            #endregion
        }
        /// <summary>
        /// Renames this instance to logicalName and reopens it, with the same retry pattern as
        /// ReOpenNuMaster: one attempt plus up to five back-to-back retries, then a thrown
        /// Exception. The self-reading ReadPortConfig methods each call it with their own slave
        /// name.
        /// </summary>
        private void ReOpenPortWithLogicalName(string logicalName)
        {
            // Assigned before reopening, so on failure the object keeps the slave name. It stays
            // that way until the finally block in ReadExtraConfig renames it to NuMaster.
            this.LogicalPortName = logicalName;
            bool reOpen = ReopenSerialEnginePort();
            int tryCount = 0;
            _logger.LogInfo($"ReadPortConfig2: reOpen:{reOpen}=SerialEngineService.ReopenSerialEnginePort: " +
                $"this.LogicalPortName={this.LogicalPortName}, tryCount={tryCount}");
            // For example, if the port never becomes available, attempts run at tryCount 0 through
            // 5, six calls in all, and the loop exits with tryCount 5.
            while (!reOpen && tryCount < 5)
            {
                tryCount++;
                reOpen = ReopenSerialEnginePort();
                _logger.LogInfo($"ReadPortConfig2: reOpen:{reOpen}=SerialEngineService.ReopenSerialEnginePort: " +
                    $"this.LogicalPortName={this.LogicalPortName}, tryCount={tryCount}");
            }
            if (!reOpen)
            {
                _logger.LogError($"ReadPortConfig2: reOpen:{reOpen}=SerialEngineService.ReopenSerialEnginePort: " +
                    $"this.LogicalPortName={this.LogicalPortName}, tryCount={tryCount}");
                string message = "ReadPortConfig2 failed to Reopen: " + this.LogicalPortName;
                _logger.LogError(message);
                // The exception propagates through the calling ReadPortConfig method to
                // ReadExtraConfig's inner catch. That catch records how many ports were reached
                // and then rethrows.
                throw new Exception(message);
            }
        }
        /// <summary>
        /// Reads port 3 by reopening this instance as NuSlave2. It runs only after the NuSlave1
        /// read has returned, and it leaves the connection on NuSlave2 until ReadPortConfig4
        /// replaces it.
        /// </summary>
        private void ReadPortConfig3(DordefenDeviceParam result)
        {
            _logger.LogInfo("ReadPortConfig3");
            // A failure here gives portsRead 2 in ReadExtraConfig, because port 2 completed before
            // it.
            ReOpenPortWithLogicalName("NuSlave2");
            // The fast ID read runs first; if it throws, the safe-mode read runs with 20. Only an
            // exception from the safe-mode read aborts this port.
            try
            {
                result._UniqueID3 = this.ReadUniqueID(20, false); //We know for sure ThorNU's speed can be so high.
            }
            catch (Exception ex)
            {
                _logger.LogError("ReadPortConfig3: " + ex.Message);
                result._UniqueID3 = this.ReadUniqueIDInSafeMode(20);
            }
            _logger.LogInfo($"ReadPortConfig3: result._UniqueID3={result._UniqueID3}");
            // Five secured reads over the NuSlave2 connection into _SecVerSet3, selectors PN_0 to
            // PN_4.
            bool callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[0]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[0]: {result._SecVerSet3[0]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[1]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[1]: {result._SecVerSet3[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[2]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[2]: {result._SecVerSet3[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[3]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[3]: {result._SecVerSet3[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet3[4]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet3[4]: {result._SecVerSet3[4]}");
            #region ReadUnsecured
            // The probe is needed only if the NuSlave1 read did not set the flag. When it runs,
            // the feature check queries the NuSlave2 connection with PN_0 written.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = this.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig3 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig3 Write to WaveId succedded.");
                }
                if (!CheckFeatureSupported())
                {
                    return;
                }
                result.UnSecuredFeatureSupported = true;
                callingResult = this.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet3[0]);
            }
            else
            {
                // Flag already true, from NuSlave1 or an earlier call, so a single combined call
                // fills slot 0.
                callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet3[0]);
            }
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[0]: {result._UnSecVerSet3[0]}");
            // The remaining selectors, PN_1 to PN_4, fill slots 1 to 4. The method returns
            // normally even if every read was false, which lets ReadExtraConfig go on to NuSlave3.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[1]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[1]: {result._UnSecVerSet3[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[2]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[2]: {result._UnSecVerSet3[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[3]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[3]: {result._UnSecVerSet3[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet3[4]);
            _logger.LogInfo($"ReadPortConfig3: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet3[4]: {result._UnSecVerSet3[4]}");
            #endregion
        }
        /// <summary>
        /// Reads port 4 by reopening this instance as NuSlave3. This is the last slave step; after
        /// it, ReadExtraConfig records 4 and its finally block returns the connection to NuMaster.
        /// </summary>
        private void ReadPortConfig4(DordefenDeviceParam result)
        {
            _logger.LogInfo("ReadPortConfig4");
            // A reopen failure here is recorded as portsRead 3.
            ReOpenPortWithLogicalName("NuSlave3");
            try
            {
                result._UniqueID4 = this.ReadUniqueID(20, false); //We know for sure ThorNU's speed can be so high.
            }
            catch (Exception ex)
            {
                _logger.LogError("ReadPortConfig4: " + ex.Message);
                // Fallback ID read after the fast read threw. An exception from this call is not
                // caught and ends the port-4 read.
                result._UniqueID4 = this.ReadUniqueIDInSafeMode(20);
            }
            _logger.LogInfo($"ReadPortConfig4: result._UniqueID4={result._UniqueID4}");
            // Secured selectors PN_0 to PN_4 are read over NuSlave3 into _SecVerSet4, in the same
            // index order as ports 2 and 3.
            bool callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[0]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[0]: {result._SecVerSet4[0]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[1]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[1]: {result._SecVerSet4[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[2]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[2]: {result._SecVerSet4[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[3]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[3]: {result._SecVerSet4[3]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._SecVerSet4[4]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._SecVerSet4[4]: {result._SecVerSet4[4]}");
            #region ReadUnsecured
            // The probe runs here only when neither NuSlave1 nor NuSlave2 set the flag. An early
            // return leaves _UnSecVerSet4 unchanged and still counts as a success in
            // ReadExtraConfig.
            if (!result.UnSecuredFeatureSupported)
            {
                callingResult = this.WriteAddress(DordefenDevicePredefined.PcCtrl_WaveId, DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0);
                if (!callingResult)
                {
                    _logger.LogInfo("ReadPortConfig4 Write to WaveId failed.");
                    return;
                }
                else
                {
                    _logger.LogInfo("ReadPortConfig4 Write to WaveId succedded.");
                }
                if (!CheckFeatureSupported())
                {
                    return;
                }
                // Once set here, the flag stays on result for any later call that reuses it, since
                // nothing in this class resets it.
                result.UnSecuredFeatureSupported = true;
                callingResult = this.ReadAddress(DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet4[0]);
            }
            else
            {
                callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                    DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0,
                    DordefenDevicePredefined.PcCtrl_WaveData,
                    out result._UnSecVerSet4[0]);
            }
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_0: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[0]: {result._UnSecVerSet4[0]}");
            // Four combined reads, selectors PN_1 to PN_4, into slots 1 to 4.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_1,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[1]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_1: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[1]: {result._UnSecVerSet4[1]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_2,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[2]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_2: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[2]: {result._UnSecVerSet4[2]}");
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_3,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[3]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_3: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[3]: {result._UnSecVerSet4[3]}");
            // Last read of the cycle. After this method returns, ReadExtraConfig sets portsRead to
            // 4 and then reopens NuMaster.
            callingResult = this.WriteThenReadAddress(DordefenDevicePredefined.PcCtrl_WaveId,
                DordefenDevicePredefined.PcCtrl_WaveId_UnSecured_Setup_PN_4,
                DordefenDevicePredefined.PcCtrl_WaveData,
                out result._UnSecVerSet4[4]);
            _logger.LogInfo($"ReadPortConfig4: callingResult: {callingResult}" +
                $"=WriteThenReadAddress(" +
                $"DordefenDevicePredefined.PcCtrl_WaveId: {DordefenDevicePredefined.PcCtrl_WaveId}" +
                $", DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_4: {DordefenDevicePredefined.PcCtrl_WaveId_Secured_Setup_PN_0}" +
                $", DordefenDevicePredefined.PcCtrl_WaveData: {DordefenDevicePredefined.PcCtrl_WaveData}" +
                $", out result._UnSecVerSet4[4]: {result._UnSecVerSet4[4]}");
            #endregion
        }
    }
}
