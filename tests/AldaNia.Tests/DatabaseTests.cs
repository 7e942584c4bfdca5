/*
 * Inserts rows through the Sql helper, calls DatabaseService or one of the job classes, and
 * compares the result with the rows it inserted or with follow-up queries. The helpers NewUnitId,
 * NewSku, NewJob and AddImages make ids, SKUs, approved jobs and job images for a single test.
 * Queries that read a value back cast it to text, because Sql returns only a string.
 * DatabaseTests' helpers are internal static, so other test classes can use them too.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using DistributorWave.Model;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// The database jobs of DistributorWave.Model on the SQL Server stand-in (stubs/SqlServer/start.sh
    /// must have run). Every test inserts its own rows under ids made for the run.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Read once and shared by every test and by the Sql helper.
        /// </summary>
        private static readonly string ConnectionString = ConnectionStringManager.GetConnectionString();
        /// <summary>
        /// A new service for each test instance, all on the same connection string.
        /// </summary>
        private readonly DatabaseService _db = new DatabaseService(ConnectionString);

        [Fact]
        public async Task GetBoardInfoByUniqueID_FoundAndNotFound()
        {
            string uniqueId = $"{NewUnitId():X16}";
            // The generated board id comes back as text through RETURNING and is parsed, so the
            // lookup below can be checked against it.
            int boardId = int.Parse(Sql("INSERT INTO boards (unique_id, serial_number, mac_address) VALUES (@p0, @p1, @p2) RETURNING board_id::text",
                uniqueId, "SN" + uniqueId, 0x00A0B1C2D3E4L));

            BoardInfo found = await _db.GetBoardInfoByUniqueIDAsync(uniqueId);
            BoardInfo missing = await _db.GetBoardInfoByUniqueIDAsync($"{NewUnitId():X16}");

            Assert.Equal((boardId, "SN" + uniqueId, 0x00A0B1C2D3E4L, uniqueId), (found.BoardID, found.BoardSN, found.MacAddress, found.UniqueID));
            // An unknown id gives a BoardInfo with zero and empty fields, not null.
            Assert.Equal((0, string.Empty, 0L), (missing.BoardID, missing.BoardSN, missing.MacAddress));
        }

        [Fact]
        public async Task SetSku_ThenGetSkus_GiveBaseAndNewCurrentSku()
        {
            ulong unit = NewUnitId();
            string baseSku = NewSku('0');
            string newSku = NewSku('1');
            // NewUnitId never exceeds long.MaxValue, so the cast to long keeps the value.
            Sql("INSERT INTO systems (system_id, base_sku) VALUES (@p0, @p1)", (long)unit, baseSku);
            int jobId = NewJob(newSku);

            Skus before = await _db.GetSkusAsync(unit);
            await _db.SetSkuAsync(unit, jobId);
            Skus after = await _db.GetSkusAsync(unit);

            // Before SetSkuAsync the current SKU reads as empty. Afterwards it is the job's part
            // number, while the base SKU stays the same.
            Assert.Equal((baseSku, string.Empty), (before.BaseSku, before.CurrentSku));
            Assert.Equal((baseSku, newSku), (after.BaseSku, after.CurrentSku));
        }

        [Fact]
        public async Task InsertAcitivity_ThenUpdateActivity_RecordsStatusAndUploadedImagesOnSuccessOnly()
        {
            string uniqueId = $"{NewUnitId():X16}";
            int done = await _db.InsertAcitivityAsync("B", "C", "N", "OC", "O", "NC", "NO", uniqueId, "SN1");
            int failed = await _db.InsertAcitivityAsync("B", "C", "N", "OC", "O", "NC", "NO", uniqueId, "SN2");
            var images = new List<ImageFile>
            {
                new ImageFile { DisplayName = "Main Image", FileVersion = "Main/1.2", ReallyUploaded = true },
                new ImageFile { DisplayName = "PIC Image", FileVersion = "Pic/3.4", ReallyUploaded = false }
            };

            // Success returns the id of the image row written. Only the image marked
            // ReallyUploaded is stored, as the check below shows.
            int imageRowId = await _db.UpdateActivityAsync(done, true, images);
            // A failed activity returns 0, stores status 0 and adds no image rows.
            int noRow = await _db.UpdateActivityAsync(failed, false, images);

            // concat_ws joins the nine inserted values and the status with '|'. Status 1 marks the
            // successful activity.
            Assert.Equal($"B|C|N|OC|O|NC|NO|{uniqueId}|SN1|1", Sql("SELECT concat_ws('|', base_sku, current_sku, new_sku, original_operator_code, " +
                "original_operator, new_operator_code, new_operator, unique_id, serial_number, status) FROM disti_activities WHERE activity_id = @p0", done));
            Assert.Equal($"{imageRowId}:Main Image=Main/1.2", Sql("SELECT string_agg(id || ':' || image_type || '=' || image_version, ',') " +
                "FROM disti_activity_software_images WHERE activity_id = @p0", done));
            Assert.Equal(0, noRow);
            Assert.Equal("0|0", Sql("SELECT status || '|' || (SELECT count(*) FROM disti_activity_software_images i WHERE i.activity_id = a.activity_id) " +
                "FROM disti_activities a WHERE activity_id = @p0", failed));
        }

        [Fact]
        public async Task GetPortConfigs_GivesTheJobsPortsInOrder()
        {
            int jobId = NewJob(NewSku('1'));
            int otherJobId = NewJob(NewSku('1'));
            // Port 4 is inserted before port 2, and a row for another job is added, so the checks
            // cover both the ordering and the filter on job id.
            Sql("INSERT INTO job_port_configs (job_id, port_id, job_type) VALUES (@p0, 4, 'NuSlave3'), (@p0, 2, 'NuSlave1'), (@p1, 3, 'Other')",
                jobId, otherJobId);

            List<PortConfig> ports = await _db.GetPortConfigsAsync(jobId);

            Assert.Equal(new[] { "2:NuSlave1", "4:NuSlave3" }, ports.Select(p => $"{p.PortID}:{p.JobType}"));
        }

        [Fact]
        public async Task GetImagesVersionBySku_ThenBuildReponse_ListEveryFileOfTheReadTypes()
        {
            string sku = NewSku('1');
            int jobId = NewJob(sku);
            // A null unique id makes these images apply to the whole job rather than to one unit.
            AddImages(jobId, null, (IMAGETYPES.MainSoftwareImage, "Main\\1.0"), (IMAGETYPES.PicSoftwareImage, "Pic\\2.0"),
                (IMAGETYPES.EVMFile, "Evm\\1.0"), (IMAGETYPES.JobTypeConfig, "Cfg\\7"));

            Dictionary<IMAGETYPES, string> versions = await _db.GetImagesVersionBySkuAsync(sku);
            List<ImagesAndVersionModel> response = new GetImageVersionResponseModel().BuildReponse(versions);

            // EVMFile is left out of the version map. The other three types come back with their
            // versions unchanged.
            Assert.Equal(new Dictionary<IMAGETYPES, string>
            {
                { IMAGETYPES.MainSoftwareImage, "Main\\1.0" }, { IMAGETYPES.PicSoftwareImage, "Pic\\2.0" }, { IMAGETYPES.JobTypeConfig, "Cfg\\7" }
            }, versions);
            // Each type expands to fixed file names. The main image gives WuExecutable.sec and
            // CuExecutable.sec, both carrying version Main\1.0.
            Assert.Equal(new[]
            {
                "WuExecutable.sec=Main\\1.0", "CuExecutable.sec=Main\\1.0", "PICFlashImg.bin=Pic\\2.0", "PIC32FlashImg.bin=Pic\\2.0",
                "NuSCfg.bin=Cfg\\7", "NuUCfg.bin=Cfg\\7"
            }, response.Select(r => $"{r.ImageFileName}={r.ImageVersion}"));
            // A SKU with no job gives an empty map, not null.
            Assert.Empty(await _db.GetImagesVersionBySkuAsync(NewSku('1')));
        }

        [Fact]
        public async Task BuildUpgradeFilelistFromSKU_ApprovedSkuGivesJobAndFiles_UnknownSkuGivesNone()
        {
            ulong unit = NewUnitId();
            string sku = NewSku('1');
            // A distinct part number with revision shows that the file list uses that column
            // rather than the SKU.
            int jobId = NewJob(sku, sku + "-REV-B");
            AddImages(jobId, null, (IMAGETYPES.MainSoftwareImage, "Main\\v1"), (IMAGETYPES.BluetoothSoftwareImage, "Bt\\v3"),
                (IMAGETYPES.MultiCUQREImage, "Qre\\v9"));

            // With false as the third argument, the QRE image is left out of the list.
            // GetSoftwareImagesAsync with true includes it, which makes 3 images.
            var build = new BuildUpgradeFilelistFromSKU(unit, sku, false, ConnectionString);
            var unknown = new BuildUpgradeFilelistFromSKU(unit, NewSku('1'), false, ConnectionString);
            SoftwareImagesWithAprrovedJobID viaService = await _db.GetSoftwareImagesAsync(unit, sku, true);

            Assert.Equal(jobId, build.Execute());
            // Backslashes in versions become forward slashes ("Main\v1" gives "Main/v1"). Each
            // file carries its flash address, the revised part number and the unit id.
            Assert.Equal(new[]
            {
                $"MainSoftwareImage Main Image Main/v1: WuExecutable.sec@F8100000 {sku}-REV-B {unit}, CuExecutable.sec@F8100000 {sku}-REV-B {unit}",
                $"BluetoothSoftwareImage Bluetooth Bt/v3: BTFlashImg.bin@F8FC0000 {sku}-REV-B {unit}"
            }, build.SoftWareUpdateFileTypeList.Select(t => $"{t.ImageType} {t.DisplayName} {t.FileVersion}: " +
                string.Join(", ", t.Files.Select(f => $"{f.FileName}@{f.FlashAddress:X8} {f.PartNumberWithRevision} {f.UniqueID}"))));
            // An unknown SKU gives job id 0 and an empty list.
            Assert.Equal(0, unknown.Execute());
            Assert.Empty(unknown.SoftWareUpdateFileTypeList);
            Assert.Equal((jobId, 3, "Qre/v9"), (viaService.ApprovedJobID, viaService.SoftwareImages.Count,
                viaService.SoftwareImages.Single(t => t.ImageType == IMAGETYPES.MultiCUQREImage).FileVersion));
        }

        [Fact]
        public void GetSQLSwImagesFromJobID_UnitsOwnImageOnlyWithItsUniqueID_QreOnlyForMultiCu()
        {
            ulong unit = NewUnitId();
            int jobId = NewJob(NewSku('1'));
            AddImages(jobId, null, (IMAGETYPES.MainSoftwareImage, "Main\\1"), (IMAGETYPES.JobTypeConfig, "Cfg\\job"),
                (IMAGETYPES.MultiCUQREImage, "Qre\\1"));
            // A JobTypeConfig tied to this unit's hex id, which should override the job-wide one.
            AddImages(jobId, $"{unit:X16}", (IMAGETYPES.JobTypeConfig, "Cfg\\unit"));

            // Unit 0 with true gives the three job-wide images, QRE included.
            Dictionary<IMAGETYPES, string> withoutUnit = new GetSQLSwImagesFromJobID(0, ConnectionString, jobId, true).Execute();
            // With the unit's id, its own config replaces "Cfg\job". With false, the QRE image is
            // dropped. Backslashes are kept here.
            Dictionary<IMAGETYPES, string> withUnit = new GetSQLSwImagesFromJobID(unit, ConnectionString, jobId, false).Execute();

            Assert.Equal(new Dictionary<IMAGETYPES, string>
            {
                { IMAGETYPES.MainSoftwareImage, "Main\\1" }, { IMAGETYPES.JobTypeConfig, "Cfg\\job" }, { IMAGETYPES.MultiCUQREImage, "Qre\\1" }
            }, withoutUnit);
            Assert.Equal(new Dictionary<IMAGETYPES, string>
            {
                { IMAGETYPES.MainSoftwareImage, "Main\\1" }, { IMAGETYPES.JobTypeConfig, "Cfg\\unit" }
            }, withUnit);
        }

        [Fact]
        public async Task GetSkuOperators_GivesOperatorAndConfigSkuWithItsState()
        {
            ulong unit = NewUnitId();
            string baseSku = NewSku('0');
            string unlocked = NewSku('1');
            string locked = NewSku('0');
            string notForThisSku = NewSku('1');
            Sql("INSERT INTO systems (system_id, base_sku) VALUES (@p0, @p1)", (long)unit, baseSku);
            // Three operators, each with its own config SKU. The Mexico config is linked below to
            // a different base SKU.
            Sql("INSERT INTO country_operator_bands (country_code, country_name, operator_code, operator_name, config, band) VALUES " +
                "('US', 'United States', 'OPA', 'Operator A', @p0, '2/4'), ('CA', 'Canada', 'OPB', 'Operator B', @p1, '5'), " +
                "('MX', 'Mexico', 'OPC', 'Operator C', @p2, '12')", unlocked, locked, notForThisSku);
            // The unit's base SKU is linked to the unlocked and locked configs only.
            Sql("INSERT INTO sku_operator_configs (base_sku, config) VALUES (@p0, @p1), (@p0, @p2), (@p3, @p4)",
                baseSku, unlocked, locked, NewSku('0'), notForThisSku);

            List<SkuOperator> operators = await _db.GetSkuOperatorsAsync($"{unit:X16}");

            // The Mexico operator is missing because its config is not linked to this base SKU.
            // State follows the lock digit: '0' gives Locked and '1' gives Unlocked. MobileFlag is
            // empty.
            Assert.Equal(new[] { $"OPB|Operator B|{locked}|Locked|", $"OPA|Operator A|{unlocked}|Unlocked|" },
                operators.Select(o => $"{o.OperatorCode}|{o.Operator}|{o.Sku}|{o.State}|{o.MobileFlag}"));
        }

        [Fact]
        public void GetAllSKUs_ListsApprovedJobs()
        {
            string sku = NewSku('1');
            int jobId = NewJob(sku);

            // Other jobs may be listed as well. Exactly one entry must carry this job's id.
            DordefenSKU listed = Assert.Single(_db.GetAllSKUs(), s => s.JobID == jobId);

            Assert.Equal(("Job " + sku, sku), (listed.JobName, listed.PartNumber));
        }

        [Fact]
        public void GetSupportedOperatorConfigs_ReadsEveryColumn_NullLastCreatedDoesNotThrow()
        {
            // A prefix unique to this run lets the query below pick out only this test's rows.
            string country = "Z" + Guid.NewGuid().ToString("N");
            var created = new DateTime(2024, 5, 6, 7, 8, 9);
            // The second row has a NULL last_created, and reading it must not throw.
            Sql("INSERT INTO country_operator_bands (country_code, country_name, operator_code, operator_name, config, band, visibility, last_created) VALUES " +
                "(@p0 || 'A', 'Land A', 'OA', 'Op A', 'CfgA', '2', 0, @p1), (@p0 || 'B', 'Land B', 'OB', 'Op B', 'CfgB', '4', 1, NULL)", country, created);

            List<DeviceSettingModel> mine = _db.GetSupportedOperatorConfigs().Where(m => m.CountryCode.StartsWith(country)).ToList();

            Assert.Equal(new[] { $"{country}A|Land A|OA|Op A|CfgA|2|0", $"{country}B|Land B|OB|Op B|CfgB|4|1" },
                mine.Select(m => $"{m.CountryCode}|{m.CountryName}|{m.OperatorCode}|{m.OperatorName}|{m.Config}|{m.Band}|{m.Visibility}"));
            Assert.Equal(created, mine[0].LastCreated);
        }

        [Fact]
        public async Task AzureRemove_RemovesOnlyThatUnitAndKeepsItsSite()
        {
            string serial = "SN" + Guid.NewGuid().ToString("N");
            int siteId = int.Parse(Sql("INSERT INTO sites (site_name) VALUES ('Site') RETURNING site_id::text"));
            // Two devices share one site, so removing one shows that the other and the site are
            // kept.
            Sql("INSERT INTO azure_devices (serial_number, site_id) VALUES (@p0 || '-1', @p1), (@p0 || '-2', @p1)", serial, siteId);

            await _db.AzureRemoveAsync(serial + "-1");

            Assert.Equal(serial + "-2", Sql("SELECT string_agg(serial_number, ',') FROM azure_devices WHERE site_id = @p0", siteId));
            Assert.Equal("1", Sql("SELECT count(*)::text FROM sites WHERE site_id = @p0", siteId));
        }

        internal static ulong NewUnitId()
        {
            // NextInt64 excludes its upper bound, so the id is between 1 and long.MaxValue - 1:
            // never zero, and it always fits in a long.
            return (ulong)Random.Shared.NextInt64(1, long.MaxValue);
        }

        /// <summary>
        /// A SKU of this run, "592" then 8 hex digits, the given lock digit (character 11) and 6 more.
        /// </summary>
        internal static string NewSku(char lockDigit)
        {
            string token = Guid.NewGuid().ToString("N").ToUpperInvariant();
            // The "N" format gives 32 hex digits. Eight and six of them, plus "592" and the lock
            // digit, make an 18-character SKU.
            return $"592{token.Substring(0, 8)}{lockDigit}{token.Substring(8, 6)}";
        }

        internal static int NewJob(string sku, string partNumberWithRevision = null)
        {
            // Jobs are inserted as approved. The part number with revision falls back to the SKU
            // when none is given.
            return int.Parse(Sql("INSERT INTO jobs (job_name, part_number, part_number_with_revision, approved) VALUES (@p0, @p1, @p2, true) " +
                "RETURNING job_id::text", "Job " + sku, sku, partNumberWithRevision ?? sku));
        }

        internal static void AddImages(int jobId, string uniqueId, params (IMAGETYPES Type, string Version)[] images)
        {
            foreach ((IMAGETYPES type, string version) in images)
            {
                // AddWithValue with a null value sends no parameter at all, so a null id is passed
                // as DBNull.Value to store SQL NULL. The cast to object lets the ?? operator join
                // string and DBNull.
                Sql("INSERT INTO job_images (job_id, image_type, image_version, unique_id) VALUES (@p0, @p1, @p2, @p3)",
                    jobId, (int)type, version, (object)uniqueId ?? DBNull.Value);
            }
        }

        /// <summary>
        /// Runs one statement with @p0, @p1... on the stand-in and gives the first column of its first
        /// row as text, or null.
        /// </summary>
        internal static string Sql(string sql, params object[] values)
        {
            using (SqlConnection cn = SqlHelper.OpenSqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // The names @p0, @p1 and so on follow the order of values and must match the
                    // placeholders in the statement.
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // A statement with no rows, such as an INSERT without RETURNING, gives null.
                    // GetString needs a text column, which is why callers cast with ::text.
                    return reader.Read() && !reader.IsDBNull(0) ? reader.GetString(0) : null;
                }
            }
        }
    }
}
