using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldaNia.Model;
using AldaNia.SeriLog;
using DistributorWave.Model;
using Xunit;
using P = AldaNia.Model.DordefenDevicePredefined;

namespace AldaNia.Tests
{
    /// <summary>
    /// Runs SerialEnginePort and the Thor ports on the serial engine stand-in (stubs/SerialEngine). The
    /// units are set by the control file the stand-in reads beside itself, so tests that use the engine
    /// share this collection and run one after another.
    /// </summary>
    [Collection("SerialEngine")]
    public class SerialEngineTests
    {
        private static readonly string ControlFile = Path.Combine(AppContext.BaseDirectory, "SerialEngineUnits.txt");
        private readonly IDWLogger _logger = new Logger();

        /// <summary>
        /// The three slave logical names of a Network Unit, in the order that port configurations 2
        /// to 4 follow.
        /// </summary>
        private static readonly string[] Slaves = { "NuSlave1", "NuSlave2", "NuSlave3" };

        /// <summary>
        /// A unit whose id is its name's hash, with the register map the ports use, its five secured
        /// and five unsecured part-number words, and the unsecured feature bit.
        /// </summary>
        internal static string Unit(string phys, string logical, string securedPN, string unsecuredPN, bool unsecuredSupported = true)
        {
            // The unit line comes first, then plain registers: the id's low and high words split
            // from Id, RegSupport with the unsecured feature bit or 0, and the mode register
            // starting as normal.
            var lines = new List<string>
            {
                $"unit {phys} {logical}",
                $"reg {phys} {logical} {P.SysInfo_UniqueIdLow} {(uint)Id(phys, logical)}",
                $"reg {phys} {logical} {P.SysInfo_UniqueIdHigh} {(uint)(Id(phys, logical) >> 32)}",
                $"reg {phys} {logical} {P.SysInfo_RegSupport} {(unsecuredSupported ? P.RegSupport_UnsecuredSetup : 0)}",
                $"reg {phys} {logical} {P.PcCtrl_Mode} {P.PcCtrl_Mode_Normal}",
            };
            // ireg lines are indexed registers: the value is read from PcCtrl_WaveData after the
            // index is written to PcCtrl_WaveId, the pair that the window line in SetUnits names.
            // Indexes 0 to 4 past each part-number base hold the five words of the secured and
            // unsecured part numbers.
            for (uint i = 0; i < 5; i++)
            {
                lines.Add($"ireg {phys} {logical} {P.PcCtrl_WaveData} {P.PcCtrl_WaveId_Secured_Setup_PN_0 + i} {Word(securedPN, i)}");
                lines.Add($"ireg {phys} {logical} {P.PcCtrl_WaveData} {P.PcCtrl_WaveId_UnSecured_Setup_PN_0 + i} {Word(unsecuredPN, i)}");
            }

            // Lines are joined without a trailing newline; SetUnits and Reg add the separators.
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Each call replaces all units, and with no arguments no unit is present, which tests use
        /// to unplug. Every file begins with the window line and a reboot line for the PcCtrl_Reset
        /// register.
        /// </summary>
        internal static void SetUnits(params string[] units)
        {
            // Written whole and then renamed, so that the stand-in never reads half a file.
            File.WriteAllText(ControlFile + ".new", $"window {P.PcCtrl_WaveId} {P.PcCtrl_WaveData}\nreboot {P.PcCtrl_Reset} 100\n" + string.Join("\n", units) + "\n");
            File.Move(ControlFile + ".new", ControlFile, true);
        }

        internal static ulong Id(string phys, string logical)
        {
            return 0x1000000000000000UL | (ulong)(uint)(phys + logical).GetHashCode() << 8;
        }

        /// <summary>
        /// Word i of a part number as the unit holds it: four ASCII characters, the first in the top byte.
        /// </summary>
        internal static uint Word(string text, uint i)
        {
            // Padding with 20 NULs lets all five words be cut even from a short or empty text, so
            // an empty part number yields five zero words. For "700N12-34", word 0 is 0x3730304E,
            // and word 2 is "4" alone, 0x34000000.
            var c = (text + new string('\0', 20)).Substring((int)i * 4, 4);
            return (uint)(c[0] << 24 | c[1] << 16 | c[2] << 8 | c[3]);
        }

        internal static void Open(SerialEnginePort port)
        {
            var ret = SerialEngineReturn.ParseXML(SerialEngine.OpenSerialEnginePort(port.PhysicalPortName, port.LogicalPortName, port.PortName));
            Assert.True(ret.Status, ret.Message);
        }

        private static string ConfigVersion(DordefenDeviceParam param, string displayName)
        {
            // A PortConfig file type whose display name, such as PortConfig2, selects the port; an
            // empty file list is enough for SoftwareVersion.
            var type = new SoftwareUpdateFileType { ImageType = IMAGETYPES.PortConfig, DisplayName = displayName, Files = new List<ImageFile>() };
            return param.SoftwareVersion(type);
        }

        [Fact]
        public void ReadUniqueID_ReadsTheUnitsId_AndThrowsWithoutAnswer()
        {
            SetUnits(Unit("UID0", "Cu1Master", "", ""));
            var port = new SerialEnginePort(_logger, "UID0", "Cu1Master", "Coverage Unit");
            Open(port);

            // The id read back is the one Unit wrote from Id.
            Assert.Equal(Id("UID0", "Cu1Master"), port.ReadUniqueID(3, false));

            SetUnits();     // unplugged
            // With the unit gone, both the plain read and the safe-mode read throw rather than
            // returning 0.
            Assert.Throws<Exception>(() => port.ReadUniqueID(3, false));
            Assert.Throws<Exception>(() => port.ReadUniqueIDInSafeMode(3));
        }

        [Fact]
        public void ReadExtraConfig_ReadsMasterAndThreeSlaves_ThenReopensMaster()
        {
            // Secured part numbers are 700N, then the name's length and last character, then
            // SEC-A. Every name here has 8 characters, so NuSlave2 gets 700N8-2SEC-A. Only
            // NuSlave1 is built without the unsecured feature bit.
            SetUnits(new[] { "NuMaster" }.Concat(Slaves)
                .Select(l => Unit("NU1", l, $"700N{l.Length}-{l[^1]}SEC-A", $"UNS-{l[^1]}", l != "NuSlave1")).ToArray());
            var port = new SerialEngineThorNUPort(_logger, "NU1", "NuMaster", "Network Unit");
            Open(port);
            var result = new DordefenDeviceParam();

            Assert.True(port.ReadExtraConfig(result, out int portsRead));

            Assert.Equal(4, portsRead);
            // After reading the slaves, the port is back on NuMaster.
            Assert.Equal("NuMaster", port.LogicalPortName);
            Assert.Equal(new[] { Id("NU1", "NuSlave1"), Id("NU1", "NuSlave2"), Id("NU1", "NuSlave3") },
                new[] { result._UniqueID2, result._UniqueID3, result._UniqueID4 });
            // NuSlave1 lacks the unsecured feature, so NuSlave2 is the port that probes and sets it.
            Assert.True(result.UnSecuredFeatureSupported);
            string unsecured = null;
            // Port configuration 3 is NuSlave2, and its unsecured part number comes back with it.
            Assert.Equal("700N8-2SEC-A", result.ConfigVersion(3, ref unsecured));
            Assert.Equal("UNS-2", unsecured);
            Assert.Equal("700N8-1SEC-A", ConfigVersion(result, "PortConfig2"));
            Assert.Equal("700N8-3SEC-A", ConfigVersion(result, "PortConfig4"));
            result.SoftwareVersion(IMAGETYPES.PortConfig, "PortConfig4", ref unsecured, true);
            Assert.Equal("UNS-3", unsecured);
            // Port 2's unsecured words stay zero even though NuSlave1's control lines hold UNS-1,
            // matching its missing feature bit.
            Assert.Equal(new uint[5], result._UnSecVerSet2);
        }

        [Fact]
        public void ReadExtraConfig_CountsThePortsReadBeforeAFailingSlave_AndUsesSafeModeOnANoisyLink()
        {
            // Every second exchange with NuSlave1 is lost: each plain id read fails, the safe-mode read
            // (one retry per word) gets through. NuSlave2 is not there, so its reopen fails.
            SetUnits(Unit("NU2", "NuMaster", "M", ""), Unit("NU2", "NuSlave1", "S1", "") + "\ndrop NU2 NuSlave1 2", Unit("NU2", "NuSlave3", "S3", ""));
            var port = new SerialEngineThorNUPort(_logger, "NU2", "NuMaster", "Network Unit");
            Open(port);
            var result = new DordefenDeviceParam();

            Assert.False(port.ReadExtraConfig(result, out int portsRead));

            // Master and NuSlave1 are counted, and the read stops at the absent NuSlave2, so
            // NuSlave3's id stays 0 although that unit exists.
            Assert.Equal(2, portsRead);
            Assert.Equal(Id("NU2", "NuSlave1"), result._UniqueID2);
            Assert.Equal(0UL, result._UniqueID4);
            Assert.Equal("NuMaster", port.LogicalPortName);
            // The master is reopened even after the failure, so its own id still reads.
            Assert.Equal(Id("NU2", "NuMaster"), port.ReadUniqueID(3, false));
        }

        [Fact]
        public void ReadExtraConfig_ThroughPortObjects_AndSapporoReadsNoExtraPort()
        {
            // There is no NuMaster unit: the master object is never opened, and all reads go
            // through the three slave port objects passed in.
            SetUnits(Slaves.Select(l => Unit("NU3", l, "PN-" + l, "U-" + l)).ToArray());
            var master = new SerialEngineThorNUPort(_logger, "NU3", "NuMaster", "Network Unit");
            var ports = Slaves.Select(l => new SerialEngineThorNUPort(_logger, "NU3", l, "Network Unit")).ToArray();
            foreach (var p in ports)
            {
                Open(p);
            }

            var result = new DordefenDeviceParam();
            Assert.True(master.ReadExtraConfig(result, ports[0], ports[1], ports[2]));
            Assert.Equal(Id("NU3", "NuSlave3"), result._UniqueID4);
            Assert.Equal("PN-NuSlave2", ConfigVersion(result, "PortConfig3"));
            string unsecured = null;
            Assert.Equal("PN-NuSlave3", result.ConfigVersion(4, ref unsecured));
            Assert.Equal("U-NuSlave3", unsecured);

            // A Sapporo board (testhost.dll.config lists 0x5A02) has a single port: nothing is read.
            var sapporo = new DordefenDeviceParam { _BoardConfig = 0x5A02 };
            // With null slave ports and the Sapporo board config, the call still succeeds, marks
            // the param solo and counts one port.
            Assert.True(master.ReadExtraConfig(sapporo, null, null, null));
            Assert.True(sapporo.isSolo);
            Assert.Equal(1, sapporo.PortsRead);
            Assert.False(AppConfig.IsSapporo(0x5A03));

            // Port 3 unplugged: false, with port 2 read and port 4 not.
            SetUnits(Unit("NU3", "NuSlave1", "PN-1", ""), Unit("NU3", "NuSlave3", "PN-3", ""));
            // The two present slaves are opened again on the new control file; NuSlave2 is absent
            // and is not.
            Open(ports[0]);
            Open(ports[2]);
            result = new DordefenDeviceParam();
            // Port 2 is read, port 3 fails and port 4 is never reached.
            Assert.False(master.ReadExtraConfig(result, ports[0], ports[1], ports[2]));
            Assert.Equal(Id("NU3", "NuSlave1"), result._UniqueID2);
            Assert.Equal(0UL, result._UniqueID4);
        }

        [Fact]
        public void ResetAndWaitForConnection_RebootsTheUnitAndWaits_AndFailsWhenTheResetFails()
        {
            SetUnits(Unit("RST", "NuMaster", "", ""), Unit("RST", "Cu1Master", "", ""));
            SerialEnginePort[] ports =
            {
                new SerialEngineThorNUPort(_logger, "RST", "NuMaster", "Network Unit"),
                new SerialEngineThorCuPort(_logger, "RST", "Cu1Master", "Coverage Unit"),
            };
            foreach (var port in ports)
            {
                Open(port);
                // Switching the mode register to update gives the reset something to undo.
                Assert.True(port.WriteAddress(P.PcCtrl_Mode, P.PcCtrl_Mode_Update));

                Assert.True(port.ResetAndWaitForConnection(true));

                // The reboot cleared what was written since the unit started.
                Assert.True(port.ReadAddress(P.PcCtrl_Mode, out uint mode));
                Assert.Equal(P.PcCtrl_Mode_Normal, mode);
            }

            SetUnits();
            foreach (var port in ports)
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // With no units, the reset fails fast, well under a second, rather than waiting
                // for a unit to come back.
                Assert.False(port.ResetAndWaitForConnection(true));
                Assert.True(watch.ElapsedMilliseconds < 1000);
            }
        }

        [Fact]
        public void UploadConfigurationFromMemory_SlavesGoToUpdateModeFirst()
        {
            SetUnits(Unit("UPL", "NuMaster", "", ""), Unit("UPL", "NuSlave1", "", ""));
            var master = new SerialEngineThorNUPort(_logger, "UPL", "NuMaster", "Network Unit");
            var slave = new SerialEngineThorNUPort(_logger, "UPL", "NuSlave1", "Network Unit");
            Open(master);
            Open(slave);
            const uint secured = 0x20000000, unsecured = 0x20010000;
            // Each call gets a fresh 16-byte image counting 1 to 16, so a change made to one
            // upload's buffer cannot carry into the next.
            byte[] Image() => Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            uint Stored(SerialEnginePort port, uint address)
            {
                Assert.True(port.ReadAddress(address, out uint value));
                return value;
            }

            // Secured, one unit of several: the image's byte 6 is cleared so that the unit does not restart.
            Assert.True(master.UploadSecuredConfigurationFromMemory(secured, Image(), 16));
            Assert.True(slave.UploadSecuredConfigurationFromMemory(secured, Image(), 16));
            foreach (var port in new[] { master, slave })
            {
                // Words read little-endian: bytes 1 to 4 give 0x04030201, and bytes 5 to 8 with
                // byte 6 (the value 7) cleared give 0x08000605.
                Assert.Equal(0x04030201u, Stored(port, secured));
                Assert.Equal(0x08000605u, Stored(port, secured + 4));
            }

            // Only the slave was switched to update mode before its upload; the master's mode
            // stays normal.
            Assert.Equal(P.PcCtrl_Mode_Normal, Stored(master, P.PcCtrl_Mode));
            Assert.Equal(P.PcCtrl_Mode_Update, Stored(slave, P.PcCtrl_Mode));

            // Unsecured: after the upload the unit is told the address and the length, then the command.
            Assert.True(slave.UploadUnsecuredConfigurationFromMemory(unsecured, Image(), 12, 0x300, 0x304, 0x308, 0xA5));
            // The address, length 12 and command 0xA5 land in the three given registers. Word 2 of
            // the image is bytes 9 to 12, 0x0C0B0A09.
            Assert.Equal(new uint[] { unsecured, 12, 0xA5 }, new[] { Stored(slave, 0x300), Stored(slave, 0x304), Stored(slave, 0x308) });
            Assert.Equal(0x0C0B0A09u, Stored(slave, unsecured + 8));

            // Solo: the image goes as it is and the unit is waited for.
            Assert.True(master.UploadSoloSecuredConfigurationFromMemory(secured, Image(), 16));
            // A solo upload leaves byte 6 alone, so bytes 5 to 8 read as 0x08070605.
            Assert.Equal(0x08070605u, Stored(master, secured + 4));
            Assert.True(master.UploadSoloUnsecuredConfigurationFromMemory(unsecured, Image(), 16));

            SetUnits(Unit("UPL", "NuMaster", "", ""));
            // With the slave unit gone, the upload reports failure instead of throwing.
            Assert.False(slave.UploadSecuredConfigurationFromMemory(secured, Image(), 16));
        }

        [Fact]
        public void SoftwareVersion_ForEachImageType_FromValuesReadOffTheUnit()
        {
            // Version words are placed at free addresses and copied into the param fields by plain
            // reads, while the secured part-number words come through the indexed window.
            SetUnits(Unit("VER", "NuMaster", "700N12-34", "") + "\n" + string.Join("\n",
                "reg VER NuMaster 0x1000 0x02012034", "reg VER NuMaster 0x1004 0x0205", "reg VER NuMaster 0x1008 0x0102",
                "reg VER NuMaster 0x100C 0x00012034", "reg VER NuMaster 0x1010 0x01501002", "reg VER NuMaster 0x1014 0x5000"));
            var port = new SerialEngineThorNUPort(_logger, "VER", "NuMaster", "Network Unit");
            Open(port);
            var param = new DordefenDeviceParam();
            Assert.True(port.ReadAddress(0x1000, out param._SwVersion));
            Assert.True(port.ReadAddress(0x1004, out param._BtVer));
            Assert.True(port.ReadAddress(0x1008, out param._PicVer));
            Assert.True(port.ReadAddress(0x100C, out param._FpgaHw));
            Assert.True(port.ReadAddress(0x1010, out param._FpgaSw));
            Assert.True(port.ReadAddress(0x1014, out param._XferBufAdr));
            for (uint i = 0; i < 5; i++)
            {
                Assert.True(port.WriteThenReadAddress(P.PcCtrl_WaveId, P.PcCtrl_WaveId_Secured_Setup_PN_0 + i, P.PcCtrl_WaveData, out param._SecVerSet[i]));
            }

            string Version(IMAGETYPES type) =>
                param.SoftwareVersion(new SoftwareUpdateFileType { ImageType = type, DisplayName = "", Files = new List<ImageFile>() });

            Assert.Equal("012-034-02", Version(IMAGETYPES.MainSoftwareImage));
            // PIC and Bluetooth words are shown as two three-digit numbers, high byte then low
            // byte, as the expected strings show: 0x0205 gives 002-005 and 0x0102 gives 001-002.
            Assert.Equal("002-005", Version(IMAGETYPES.PicSoftwareImage));
            Assert.Equal("001-002", Version(IMAGETYPES.BluetoothSoftwareImage));
            Assert.Equal("118-052", Version(IMAGETYPES.FPGAHardwareImage));
            Assert.Equal("700N001-501-002", Version(IMAGETYPES.FPGASoftwareImage));
            // The job type config is the secured part number, 700N12-34, rebuilt from its five
            // words.
            Assert.Equal("700N12-34", Version(IMAGETYPES.JobTypeConfig));
            // An EVM file has no version on the unit and gives an empty string.
            Assert.Equal(string.Empty, Version(IMAGETYPES.EVMFile));
        }
    }
}
