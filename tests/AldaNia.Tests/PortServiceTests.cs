using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AldaNia.Model;
using AldaNia.SeriLog;
using AldaNia.Service;
using DistributorWave.Model;
using Xunit;
using static AldaNia.Tests.SerialEngineTests;
using P = AldaNia.Model.DordefenDevicePredefined;

namespace AldaNia.Tests
{
    /// <summary>
    /// SerialEnginePortService on the serial engine stand-in. testhost.dll.config gives it the physical
    /// ports PS1 and PS2 and a 20 ms polling interval; the units come from SerialEngineTests.SetUnits.
    /// </summary>
    [Collection("SerialEngine")]
    public class PortServiceTests
    {
        /// <summary>
        /// A real logger, since these tests assert on behaviour and not on log text.
        /// </summary>
        private readonly IDWLogger _logger = new Logger();

        private static SerialEngineThorNUPort OpenNu(IDWLogger logger, string phys)
        {
            var port = new SerialEngineThorNUPort(logger, phys, "NuMaster", "Network Unit");
            Open(port);
            return port;
        }

        /// <summary>
        /// The leading newline lets the result be appended straight to a Unit string, which ends
        /// without one.
        /// </summary>
        private static string Reg(string phys, string logical, uint address, uint value)
        {
            return $"\nreg {phys} {logical} {address} {value}";
        }

        [Fact]
        public void ThorNuPolling_ReportsUnitPluggedAndUnplugged_AndItsUniqueId()
        {
            SetUnits();
            var service = new SerialEnginePortService(_logger);
            // A blocking collection lets Next wait up to five seconds for each event the polling
            // raises, instead of sleeping.
            var events = new BlockingCollection<(object Sender, bool Connected)>();
            var polling = new ConcurrentQueue<bool>();
            service.PortConnected += (s, e) => events.Add((s, e.Connected));
            service.PollingStatusChanged += (s, e) => polling.Enqueue(e.Polling);
            (object Sender, bool Connected) Next()
            {
                Assert.True(events.TryTake(out var next, 5000), "no PortConnected");
                return next;
            }

            // Nothing has been polled yet, so no unit is known and no id is reported.
            Assert.False(service.ThorNuPortConnectionStatus(out ulong uniqueId));
            service.StartThorNuPortPolling();
            try
            {
                // The unit appears only on PS2, so the port raised as connected must be the PS2
                // one, and the id must be the one Id derives for that unit.
                SetUnits(Unit("PS2", "NuMaster", "", ""));
                var plugged = Next();
                Assert.True(plugged.Connected);
                var port = Assert.IsType<SerialEngineThorNUPort>(plugged.Sender);
                Assert.Equal("PS2", port.PhysicalPortName);
                Assert.True(service.ThorNuPortConnectionStatus(out uniqueId));
                Assert.Equal(Id("PS2", "NuMaster"), uniqueId);

                // A reset forgets the unit and finds it again.
                service.ResetAllPorts();
                // The reset raises two events in order: the same port object reported gone, then
                // found again.
                var forgotten = Next();
                Assert.Same(port, forgotten.Sender);
                Assert.False(forgotten.Connected);
                Assert.True(Next().Connected);

                // An empty control file unplugs the unit, so polling reports it gone and the
                // status turns false; plugging it back is seen again.
                SetUnits();
                var unplugged = Next();
                Assert.False(unplugged.Connected);
                Assert.False(service.ThorNuPortConnectionStatus(out uniqueId));
                SetUnits(Unit("PS2", "NuMaster", "", ""));
                Assert.True(Next().Connected);
            }
            finally
            {
                // Stopping in finally waits for the polling to end even when an assert fails, so
                // no poll runs into the next test's control file.
                service.StopAllPortsPollingAndWaitTillStop();
            }

            // Stopping reports the unit it had found as gone.
            Assert.False(Next().Connected);
            // PollingStatusChanged fired exactly twice: on at start and off at stop.
            Assert.Equal(new[] { true, false }, polling);
        }

        [Fact]
        public void ModemLogin_WrittenThenReadBack_AndNeedsAThorNuUnit()
        {
            SetUnits();
            var service = new SerialEnginePortService(_logger);
            // With no Network Unit present, the modem calls have nothing to talk to and throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => service.ReadModemAPNLength());

            SetUnits(Unit("PS1", "NuMaster", "", ""));
            // Each value is written with its length; the lengths are read back on their own and
            // then used to read the text.
            service.WriteModemAPN("internet.example", 16);
            service.WriteModemUser("user", 4);
            service.WriteModemPassword("", 0);

            Assert.Equal(16u, service.ReadModemAPNLength());
            Assert.Equal("internet.example", service.ReadModemAPN(16));
            Assert.Equal(4u, service.ReadModemUserLength());
            Assert.Equal("user", service.ReadModemUser(4));
            // An empty password is stored as length 0.
            Assert.Equal(0u, service.ReadModemPasswordLength());
        }

        [Fact]
        public void ReadHardwareImagesVersion_AndPortConfigUniqueId_FromTheUnit_AndAFailedReplyThrows()
        {
            // The master carries a software version word, board config 0x77 and a low system
            // serial word of 1234. The three slaves carry secured part numbers, and NuSlave2 also
            // an unsecured one.
            SetUnits(Unit("PS1", "NuMaster", "700N12-34", "") + Reg("PS1", "NuMaster", P.SysInfo_SwVersion, 0x02012034)
                    + Reg("PS1", "NuMaster", P.SysInfo_BoardConfig, 0x77) + Reg("PS1", "NuMaster", P.PcCtrl_SystemSnLow, 1234),
                Unit("PS1", "NuSlave1", "PN-2", ""), Unit("PS1", "NuSlave2", "PN-3", "U-3"), Unit("PS1", "NuSlave3", "PN-4", ""));
            var service = new SerialEnginePortService(_logger);
            var port = OpenNu(_logger, "PS1");

            var param = service.ReadHardwareImagesVersion(port);

            // The service keeps the param it builds as ConnectedParam, the same object it returns.
            Assert.Same(param, service.ConnectedParam);
            Assert.Equal(Id("PS1", "NuMaster"), param._UniqueID);
            Assert.Equal(1234UL, param._SystemSN);
            Assert.Equal(0x77u, param._BoardConfig);
            // The master and three slaves make four ports read, and with board config 0x77 the
            // unit is not counted as solo.
            Assert.Equal(4, param.PortsRead);
            Assert.False(param.isSolo);
            string unsecured = null;
            // The main version comes from the SwVersion word 0x02012034, and the job type config
            // from the master's secured part number.
            Assert.Equal("012-034-02", param.SoftwareVersion(IMAGETYPES.MainSoftwareImage, "", ref unsecured));
            Assert.Equal("700N12-34", param.SoftwareVersion(IMAGETYPES.JobTypeConfig, "", ref unsecured));
            // Port configuration 3 is NuSlave2 (1 is the master, 2 to 4 the slaves in order). Its
            // secured part number is returned and its unsecured one lands in the ref argument.
            Assert.Equal("PN-3", param.ConfigVersion(3, ref unsecured));
            Assert.Equal("U-3", unsecured);
            Assert.Equal(Id("PS1", "NuSlave2"), service.ReadPortConfigUniqueId(3));
            Assert.Equal(Id("PS1", "NuSlave3"), service.ReadSlave3UniqueId());

            // The third exchange (after the two words of the id) gets no answer.
            SetUnits(Unit("PS1", "NuMaster", "", "") + "\ndrop PS1 NuMaster 3");
            // The port is opened again on the rewritten control file before the read that must
            // fail.
            Open(port);
            Assert.Throws<Exception>(() => service.ReadHardwareImagesVersion(port));
        }

        [Fact]
        public async Task UploadImages_EachAtItsAddressInUploadOrder_SkipsTheCurrentOne_AndFailsWithoutUnit()
        {
            SetUnits(Unit("PS1", "NuMaster", "", "") + Reg("PS1", "NuMaster", P.SysInfo_SwVersion, 0x02012034));
            var service = new SerialEnginePortService(_logger);
            var port = OpenNu(_logger, "PS1");
            // Each test image is 8 bytes counting up from its fill byte, placed at the flash
            // address known for its file.
            DordefenEmbeddedImage Image(IMAGETYPES type, string file, string version, byte fill) => new DordefenEmbeddedImage
            {
                ImageType = type, FileName = file, FileVersion = version, DisplayName = HardwareImagePredefined.PredefinedDisplayNames[type],
                BinaryImage = Enumerable.Range(0, 8).Select(i => (byte)(fill + i)).ToArray(), FileSize = 8,
                FlashAddress = HardwareImagePredefined.GetFlashAddress(file), Downloaded = true
            };
            // The main image's version matches the unit's SwVersion word 0x02012034 set above,
            // which is why it is reported as unchanged and not written.
            var images = new ImagesForPort
            {
                ThePort = port,
                Images = new List<DordefenEmbeddedImage>
                {
                    Image(IMAGETYPES.BluetoothSoftwareImage, DordefenImageFiles.BTFLASHIMG, "009-009", 0xB0),
                    Image(IMAGETYPES.MainSoftwareImage, DordefenImageFiles.WUEXECUTABLE, "Main/012-034-02", 0xA0),
                    Image(IMAGETYPES.FPGAHardwareImage, DordefenImageFiles.NU_FPGAIMG, "009-009", 0xF0),
                    Image(IMAGETYPES.PicSoftwareImage, DordefenImageFiles.PICFLASHIMG, "009-009", 0xC0),
                }
            };
            var statuses = new ConcurrentQueue<(string, int)>();
            var progress = new ConcurrentQueue<int>();
            var total = new ConcurrentQueue<int>();
            service.OnImageUploadStatus += (s, e) => statuses.Enqueue((e.Image.FileName, e.Status));
            service.OnUploadProgress += (s, e) => progress.Enqueue(e.Progress);
            service.OnTotalUploadProgress += (s, e) => total.Enqueue(e.Progress);

            await service.UploadImages(images);

            // Statuses come in upload order (PIC, FPGA, Bluetooth, then main), not in list order.
            Assert.Equal(new[]
            {
                (DordefenImageFiles.PICFLASHIMG, SoftwareImageBaseCommon.WAVE2_STATUS_SUCCESS),
                (DordefenImageFiles.NU_FPGAIMG, SoftwareImageBaseCommon.WAVE2_STATUS_SUCCESS),
                (DordefenImageFiles.BTFLASHIMG, SoftwareImageBaseCommon.WAVE2_STATUS_SUCCESS),
                (DordefenImageFiles.WUEXECUTABLE, SoftwareImageBaseCommon.WAVE2_STATUS_NOCHANGE),
            }, statuses);
            foreach (var image in images.Images)
            {
                // Word 4 of each written image is its bytes 4 to 7 read little-endian: with fill
                // 0xB0 these are B4 B5 B6 B7, so 0xB7B6B5B4. The main image was skipped, so its
                // address still reads 0.
                Assert.True(port.ReadAddress(image.FlashAddress + 4, out uint word));
                Assert.Equal(image.ImageType == IMAGETYPES.MainSoftwareImage ? 0u : BitConverter.ToUInt32(image.BinaryImage, 4), word);
            }

            Assert.Contains(100, progress);
            // Total progress steps by 25 for each of the four images, the skipped main image
            // included.
            Assert.Equal(new[] { 25, 50, 75, 100 }, total);
            // The reset after the uploads restarted the unit; it answers again.
            Assert.True(port.CheckToMakeSureSerialEngineIsReallyConnected(1));

            // With no unit left, a forced upload of the main image alone throws, and its last
            // status is the error status.
            SetUnits();
            var forced = new List<DordefenEmbeddedImage> { images.Images[3] };
            await Assert.ThrowsAsync<Exception>(() => service.UploadImages(forced, port, images.HardwareParam, true));
            Assert.Equal((DordefenImageFiles.WUEXECUTABLE, SoftwareImageBaseCommon.WAVE2_STATUS_ERROR), statuses.Last());
        }

        [Fact]
        public void DeviceSettings_AntennaAndPortEnable_RoundTripPerPort()
        {
            SetUnits(Unit("PS1", "NuMaster", "", ""), Unit("PS1", "NuSlave1", "", ""));
            var service = new SerialEnginePortService(_logger);

            // Port 2 gets the first predefined antenna setting, External, while port 1 keeps Small
            // Cell, so the setting is held per port.
            service.UpdateAntennaSetting(2, AntennaSetting.PredefinedAntennaSettings[0]);
            Assert.Equal("External", service.ReadPortAntennaSetting(2).AnttenaDisplayName);
            Assert.Equal("Small Cell", service.ReadPortAntennaSetting(1).AnttenaDisplayName);

            // Disabling port 2 leaves port 1 enabled, and enabling port 2 again is read back.
            Assert.True(service.DisablePort(2));
            Assert.False(service.PortEnableStatus(2));
            Assert.True(service.PortEnableStatus(1));
            Assert.True(service.EnablePort(2));
            Assert.True(service.PortEnableStatus(2));

            // Port configuration 3 has no unit.
            Assert.False(service.PortEnableStatus(3));
            // Reading the antenna setting of that missing port throws, while PortEnableStatus just
            // answers false.
            Assert.Throws<Exception>(() => service.ReadPortAntennaSetting(3));
        }

        [Fact]
        public void DHCPServer_StartAndStop_RaiseDHCPServerStartedChanged()
        {
            // The service builds its DHCP server from the same FixedAddress pool used in
            // DhcpServerTests.
            var service = new SerialEnginePortService(_logger, new DhcpServerTests.FixedAddress("127.0.0.1", "127.0.0.2"));
            var changes = new List<bool>();
            service.DHCPServerStartedChanged += (s, e) => changes.Add(e.Started);
            var endPoint = new IPEndPoint(IPAddress.Loopback, 67);

            service.StartDHCPServer();
            try
            {
                Assert.True(service.DHCPServerStarted);
                // While started, the server holds port 67, so binding it here must fail.
                Assert.Throws<SocketException>(() => new UdpClient(endPoint));
            }
            finally
            {
                service.StopDHCPServer();
            }

            using (new UdpClient(endPoint))
            {
                // Port 67 is free again.
            }
            Assert.False(service.DHCPServerStarted);
            // DHCPServerStartedChanged fired once on start and once on stop.
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void TechData_ReadFromTheUnitAndMapped()
        {
            // One measurement as the unit sends it: measId 101, port 1, subport 0, value 123.
            SetUnits(Unit("PS1", "NuMaster", "", "") + Reg("PS1", "NuMaster", P.SysInfo_RegSupport, P.RegSupport_BravoTia)
                + "\nblob PS1 NuMaster BravoTia 65000000 01 00 7B000000");
            // The mapping file at the configured path maps 101 to DL_PWR and 102 to UL_PWR.
            File.WriteAllText(AppConfig.ReadBravoTiaMappingFile(),
                "MEAS_ID,MEAS_NAME,SCALE,UNIT,DESCRIPTION\r\n101,DL_PWR,0.1,dBm,Downlink power\r\n102,UL_PWR,0.5,dBm,Uplink power\r\n");
            var service = new SerialEnginePortService(_logger);

            Assert.True(service.SupportBravoTia());
            var data = new byte[64];
            // The record fills 4 + 1 + 1 + 4 = 10 bytes of the 64-byte buffer, and its first 4
            // bytes are the measurement id.
            Assert.Equal(10u, service.ReadBravoTia(data, (uint)data.Length, 60));
            service.ReadTechMappingFile();
            Assert.Equal("DL_PWR", service.FindMapping(BitConverter.ToInt32(data, 0)).MeasName);
            // The text lookup matches "Uplink power" despite the different case, giving the single
            // entry 102.
            Assert.Equal(102, Assert.Single(service.FindMapping("UPLINK power")).MeasId);

            // Without the extra RegSupport line, the unit no longer reports tech data support.
            SetUnits(Unit("PS1", "NuMaster", "", ""));
            Assert.False(service.SupportBravoTia());
        }
    }
}
