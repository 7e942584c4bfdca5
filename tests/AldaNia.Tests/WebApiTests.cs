/*
 * These tests call the image cache, image download, config fetch and user lookup services against
 * the web API whose base URL the settings name. Each test first puts its own data there through
 * Put, SQL rows or the stub/users post. Fresh unit ids, SKUs and guids keep that data apart from
 * other tests. The GetConfig test instead serves its reply from its own loopback HttpListener.
 * Membership in the SerialEngine collection keeps these tests from running in parallel with the
 * other tests in that collection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Threading.Tasks;
using AldaNia.Model;
using AldaNia.SeriLog;
using AldaNia.Service;
using DistributorWave.Model;
using Xunit;
using static AldaNia.Model.AppConfig;
using static AldaNia.Tests.DatabaseTests;
using static AldaNia.Tests.SerialEngineTests;

namespace AldaNia.Tests
{
    /// <summary>
    /// The back end's web API, config server and blob storage as the services call them, on stubs/Cloud
    /// (started by .ci/test) and the SQL Server stand-in; each test puts its own data there. In the
    /// SerialEngine collection: the image list reads port unique ids from the serial engine stand-in.
    /// </summary>
    [Collection("SerialEngine")]
    public class WebApiTests
    {
        /// <summary>
        /// Relative paths such as "stub/users" resolve against this base, while Put passes absolute
        /// URLs built from the settings.
        /// </summary>
        static readonly HttpClient _http = new HttpClient { BaseAddress = new Uri(ReadWebApiBaseUrl()) };
        /// <summary>
        /// Only errors are kept; other levels are discarded.
        /// </summary>
        readonly ListLogger _logger = new ListLogger();
        // The download service appends "\" to the folder, so on Linux its files are named "<folder>\<file>".
        readonly string _folder = Path.Combine(Path.GetTempPath(), "WebApiTests-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public async Task GetSoftwareImagesFromDatabase_ApprovedImagesConfigLast_ThenAPortImagePerPortWithAnId()
        {
            ulong unit = NewUnitId();
            string sku = NewSku('1');
            int jobId = NewJob(sku, sku + "-A");
            // The config image is added before the FPGA image, yet the result below lists it after
            // the FPGA image.
            AddImages(jobId, null, (IMAGETYPES.MainSoftwareImage, "Main\\1"), (IMAGETYPES.JobTypeConfig, "Cfg\\7"), (IMAGETYPES.FPGAHardwareImage, "Fpga\\3"));
            Sql("INSERT INTO job_port_configs (job_id, port_id, job_type) VALUES (@p0, 2, 'JobA'), (@p0, 3, 'JobB'), (@p0, 4, 'JobC')", jobId);
            // Port 3 (NuSlave2) has no unit and is skipped; port 4 after it is still listed.
            SetUnits(Unit("PS1", "NuMaster", "", ""), Unit("PS1", "NuSlave1", "", ""), Unit("PS1", "NuSlave3", "", ""));
            // The port service supplies the unique ids of the slave units set up above.
            var cache = new SoftwareImageCacheService(_logger, new SerialEnginePortService(_logger), unit);

            SoftwareImagesWithAprrovedJobID result = await cache.GetSoftwareImagesFromDatabase(sku);

            ulong slave1 = Id("PS1", "NuSlave1");
            ulong slave3 = Id("PS1", "NuSlave3");
            Assert.Equal(jobId, result.ApprovedJobID);
            // One string per image: backslashes in versions come back as slashes, and each image
            // holds two files. Job-level files carry the unit as both ids. Port files carry the
            // slave's id, the unit as master, the logical name and the job type.
            Assert.Equal(new[]
            {
                $"MainSoftwareImage 0 Main/1: WuExecutable.sec 0 {unit:X} {unit:X}, CuExecutable.sec 0 {unit:X} {unit:X}",
                $"FPGAHardwareImage 0 Fpga/3: NU_FpgaImg.bin 0 {unit:X} {unit:X}, CU_FpgaImg.bin 0 {unit:X} {unit:X}",
                $"JobTypeConfig 1 Cfg/7: NuSCfg.bin 1 {unit:X} {unit:X}, NuUCfg.bin 1 {unit:X} {unit:X}",
                $"PortConfig 2 JobA PortConfig2: NuSCfg.bin 2 {slave1:X} {unit:X} NuSlave1 JobA, NuUCfg.bin 2 {slave1:X} {unit:X} NuSlave1 JobA",
                $"PortConfig 4 JobC PortConfig4: NuSCfg.bin 4 {slave3:X} {unit:X} NuSlave3 JobC, NuUCfg.bin 4 {slave3:X} {unit:X} NuSlave3 JobC"
            }, result.SoftwareImages.Select(t => $"{t.ImageType} {t.PortID} {t.FileVersion}{(t.ImageType == IMAGETYPES.PortConfig ? " " + t.DisplayName : "")}: "
                + string.Join(", ", t.Files.Select(f => $"{f.FileName} {f.PortID} {f.UniqueID:X} {f.MasterUniqueID:X}{(f.PortLogicalName == null ? "" : $" {f.PortLogicalName} {f.FileVersion}")}"))));
            // Every file, port config files included, carries the job's part number with its
            // revision.
            Assert.All(result.SoftwareImages.SelectMany(t => t.Files), f => Assert.Equal(sku + "-A", f.PartNumberWithRevision));
        }

        [Fact]
        public void DownloadBlobImage_ToMemoryAndToFile_AMissingBlobThrowsAndLeavesNoFile()
        {
            string version = "Main/" + Guid.NewGuid().ToString("N");
            // 3000 bytes that repeat with a period of 256, so a truncated or shifted download
            // shows up.
            byte[] blob = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            // The blob is put at the cloud base URL plus version and file name, with the download
            // SAS appended.
            Put(ReadAppConfig(CLOUDBASEURL) + version + "/" + DordefenImageFiles.WUEXECUTABLE + ReadDownloadSAS(), blob);
            var service = new SoftwareImagesDownloadService(_logger);
            DordefenEmbeddedImage Image(string imageVersion) => new DordefenEmbeddedImage
            {
                ImageType = IMAGETYPES.MainSoftwareImage, FileName = DordefenImageFiles.WUEXECUTABLE, FileVersion = imageVersion
            };
            var inMemory = Image(version);
            var toFile = Image(version);
            var missing = Image(version + "-missing");

            service.DownloadImageToMemory(inMemory);
            service.DownloadImageToFile(toFile, _folder);

            // Hex strings make a mismatch readable in the failure message.
            Assert.Equal((Convert.ToHexString(blob), 3000u), (Convert.ToHexString(inMemory.BinaryImage), inMemory.FileSize));
            Assert.Equal(blob, File.ReadAllBytes(_folder + "\\" + DordefenImageFiles.WUEXECUTABLE));
            // Deleting the file first lets the final assert show that the failed download left no
            // file behind.
            File.Delete(_folder + "\\" + DordefenImageFiles.WUEXECUTABLE);
            // Assert.Throws matches the exact type, so the service must throw a plain Exception.
            Assert.Throws<Exception>(() => service.DownloadImageToMemory(Image(version + "-missing")));
            Assert.Throws<Exception>(() => service.DownloadImageToFile(missing, _folder));
            // The failed download leaves BinaryImage null and FileSize zero.
            Assert.Equal((null, 0u), (missing.BinaryImage, missing.FileSize));
            Assert.False(File.Exists(_folder + "\\" + DordefenImageFiles.WUEXECUTABLE));
        }

        [Fact]
        public void DownloadConfigImages_MainSecureAndUnsecure_AndPortConfigs_ToMemoryAndToFile()
        {
            ulong master = NewUnitId();
            ulong slave = NewUnitId();
            string partNumber = "PN-" + Guid.NewGuid().ToString("N");
            DordefenEmbeddedImage Image(IMAGETYPES type, string file, string version, ulong uniqueId) => new DordefenEmbeddedImage
            {
                ImageType = type, FileName = file, FileVersion = version, PartNumberWithRevision = partNumber, UniqueID = uniqueId, MasterUniqueID = master
            };
            // Each address the service is expected to fetch from: secure images by master id as 16
            // hex digits and part number, port images adding the job and, for secure ones, the
            // slave id.
            var configs = new (IMAGETYPES Type, string File, string Version, ulong Id, string Url)[]
            {
                (IMAGETYPES.JobTypeConfig, DordefenImageFiles.NUSCFG, "Cfg/7", master, ReadAppConfig(BASESECURECONFIGIMAGEURL) + $"{master:X16}/{partNumber}"),
                (IMAGETYPES.JobTypeConfig, DordefenImageFiles.NUUCFG, "Cfg/7", master, ReadAppConfig(BASEUNSECURECONFIGIMAGEURL) + partNumber),
                (IMAGETYPES.PortConfig, DordefenImageFiles.NUSCFG, "JobA", slave,
                    ReadAppConfig(BASESECURECONFIGIMAGEURL) + $"{master:X16}/{partNumber}/JobA/{slave:X16}"),
                (IMAGETYPES.PortConfig, DordefenImageFiles.NUUCFG, "JobA", slave, ReadAppConfig(BASEUNSECUREPORTCONFIGIMAGEURL) + $"{partNumber}/JobA"),
            };
            var service = new SoftwareImagesDownloadService(_logger);

            for (int i = 0; i < configs.Length; i++)
            {
                var c = configs[i];
                // Lengths 40 to 43 and a starting value of 16 times i make each config's bytes
                // different, so a download from the wrong address fails.
                byte[] bytes = Enumerable.Range(0, 40 + i).Select(b => (byte)(b + 16 * i)).ToArray();
                Put(c.Url, bytes);
                var inMemory = Image(c.Type, c.File, c.Version, c.Id);
                var toFile = Image(c.Type, c.File, c.Version, c.Id);

                service.DownloadImageToMemory(inMemory);
                // A separate folder per config, so the files cannot overwrite one another.
                service.DownloadImageToFile(toFile, _folder + i);

                Assert.Equal((Convert.ToHexString(bytes), (uint)bytes.Length, true), (Convert.ToHexString(inMemory.BinaryImage), inMemory.FileSize, inMemory.Downloaded));
                Assert.Equal(bytes, File.ReadAllBytes(_folder + i + "\\" + c.File));
                File.Delete(_folder + i + "\\" + c.File);
            }
        }

        [Fact]
        public void GetConfig_ReplyWithoutLengthHeader_ReadsTheWholeBody()
        {
            byte[] config = Enumerable.Range(0, 5000).Select(i => (byte)(i * 3)).ToArray();
            // Port 0 lets the system pick a free port, which is read and released for the
            // HttpListener to use.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // A chunked reply to every request: the body comes without a Content-Length header.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives, and the loop answers every
                        // request with the same 5000 bytes.
                        var response = listener.GetContext().Response;
                        response.SendChunked = true;
                        response.OutputStream.Write(config);
                        response.Close();
                    }
                }
                catch (Exception) when (!listener.IsListening)
                {
                    // The listener was closed at the end of the test.
                }
            });

            // All 5000 bytes must come back, which shows GetConfig reads until the body ends
            // instead of relying on a length header.
            Assert.Equal(config, SoftwareImagesDownloadService.GetConfig(url + "config", _logger));
            Assert.Empty(_logger.Errors);
        }

        [Fact]
        public void GetUserFromCloudDB_KnownAndUnknownEmail_HttpErrorLoggedAndRethrown()
        {
            string email = $"user-{Guid.NewGuid():N}@test.local";
            _http.PostAsJsonAsync("stub/users", new { Emailid = email, FirstName = "Ada", LastName = "Lee", Company = "Acme" }).Result.EnsureSuccessStatusCode();
            var service = new UserService(_logger);

            // The upper-cased address still finds the user, so the lookup ignores case.
            User known = service.GetUserFromCloudDB(email.ToUpperInvariant());
            User unknown = service.GetUserFromCloudDB("nobody-" + email);

            Assert.Equal((true, email, "Ada", "Lee", "Acme"), (known.isUserExists, known.Emailid, known.FirstName, known.LastName, known.Company));
            Assert.False(unknown.isUserExists);
            // A null address makes the request fail with 400; the service logs it and rethrows.
            Assert.Throws<HttpRequestException>(() => service.GetUserFromCloudDB(null));
            Assert.Contains(_logger.Errors, e => e.Contains("400"));
        }

        /// <summary>
        /// Puts the bytes on stubs/Cloud at the address they are downloaded from.
        /// </summary>
        private static void Put(string url, byte[] bytes)
        {
            // Blocks on .Result; EnsureSuccessStatusCode throws on a non-success status, so a
            // failed setup stops the test at this point.
            _http.PutAsync(url, new ByteArrayContent(bytes)).Result.EnsureSuccessStatusCode();
        }

        private class ListLogger : IDWLogger
        {
            /// <summary>
            /// A ConcurrentQueue, so errors logged from other threads are kept safely.
            /// </summary>
            public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();

            public void LogDebug(string message) { }
            public void LogInfo(string message) { }
            public void LogWarning(string message) { }
            public void LogError(string message) => Errors.Enqueue(message);
        }
    }
}
