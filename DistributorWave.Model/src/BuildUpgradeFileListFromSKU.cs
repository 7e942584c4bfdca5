/*
 * Builds the set of software update file groups a device should receive for one SKU, and downloads
 * configuration binaries over HTTPS with retries. Execute opens a SQL connection and asks a stored
 * procedure for the approved job ID and the part number with revision. It passes the job ID to
 * GetSQLSwImagesFromJobID, which returns one version string per image type. Each image type
 * becomes a SoftwareUpdateFileType whose ImageFile entries come from the static ImageFileNames
 * table, with each flash address looked up by file name. The result is left in
 * SoftWareUpdateFileTypeList, so callers read that property after Execute returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;

namespace DistributorWave.Model
{
    /// <summary>
    /// An instance carries one request's inputs, and each call to Execute replaces
    /// SoftWareUpdateFileTypeList, so a reused instance holds only the latest result.
    /// </summary>
    public class BuildUpgradeFilelistFromSKU
    {
        public const int DEFAULT_EXPIRATION = 2;
        /// <summary>
        /// Copied into every built ImageFile as both UniqueID and MasterUniqueID.
        /// </summary>
        public ulong UniqueID { get; set; }
        public string Sku { get; set; }
        public bool IsMultiCU { get; set; }
        /// <summary>
        /// Null until Execute runs; after that it holds one entry per image type the job returned,
        /// or nothing when no approved job is found.
        /// </summary>
        public List<SoftwareUpdateFileType> SoftWareUpdateFileTypeList { get; set; }
        public string SQLConnectionString { get; set; }
        public string StorageConnectionString { get; set; }

        /// <summary>
        /// Maps each image type to the file names that make it up, and Execute adds one ImageFile
        /// per name: MainSoftwareImage yields two files, BluetoothSoftwareImage one. An image type
        /// returned by the job but missing here makes the indexer in Execute throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<IMAGETYPES, string[]> ImageFileNames = new Dictionary<IMAGETYPES, string[]>()
        {
            {IMAGETYPES.MainSoftwareImage, new string[] {DordefenImageFiles.WUEXECUTABLE, DordefenImageFiles.CUEXECUTABLE}},
            {IMAGETYPES.PicSoftwareImage, new string[] {DordefenImageFiles.PICFLASHIMG, DordefenImageFiles.PIC32FLASHIMG}},
            {IMAGETYPES.BluetoothSoftwareImage, new string[] {DordefenImageFiles.BTFLASHIMG}},
            {IMAGETYPES.EVMFile, new string[] {DordefenImageFiles.EVMDEF}},
            {IMAGETYPES.DisplayFile, new string[] {DordefenImageFiles.BMPFLASH}},
            {IMAGETYPES.JobTypeConfig, new string[] {DordefenImageFiles.NUSCFG, DordefenImageFiles.NUUCFG}},
            {IMAGETYPES.FPGAHardwareImage, new string[] {DordefenImageFiles.NU_FPGAIMG, DordefenImageFiles.CU_FPGAIMG}},
            {IMAGETYPES.FPGASoftwareImage, new string[] {DordefenImageFiles.NU_FPGASWIMG, DordefenImageFiles.CU_FPGASWIMG}},
            {IMAGETYPES.MultiCUQREImage, new string[] {DordefenImageFiles.QREFLASHIMG }}
        };  

        /// <summary>
        /// Only stores the inputs; no database work happens until Execute.
        /// </summary>
        public BuildUpgradeFilelistFromSKU(ulong uniqueID, string sku, bool isMultiCu, string sqlConnectionString)
        {
            UniqueID = uniqueID;
            Sku = sku;
            IsMultiCU = isMultiCu;
            SQLConnectionString = sqlConnectionString;            
        }

        /// <summary>
        /// Returns the approved job ID, or 0 when the SKU has no approved job, in which case the
        /// list stays empty and no image query runs.
        /// </summary>
        public int Execute()
        {
            SoftWareUpdateFileTypeList = new List<SoftwareUpdateFileType>();
            // Filled by reference from the job lookup; stays empty when the lookup finds no row.
            string partNumWithRev = string.Empty;

            int jobID;
            // This connection serves only the job lookup and is disposed before the image query,
            // which opens its own connection from the same connection string.
            using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
            {
                jobID = GetSQLApprovedJobIDFromSKU(cn, Sku, ref partNumWithRev);
                cn.Close();
            }


            try
            {
                // Zero is the value GetSQLApprovedJobIDFromSKU returns when no row matched.
                if (jobID != 0)
                {
                    GetSQLSwImagesFromJobID job = new GetSQLSwImagesFromJobID(UniqueID, SQLConnectionString, jobID, IsMultiCU);

                    Dictionary<IMAGETYPES, string> imageVersions = job.Execute();
                    foreach (KeyValuePair<IMAGETYPES, string> imageVersion in imageVersions)
                    {
                        string fileVersion = imageVersion.Value;
                        // Backslashes become forward slashes, so a version stored as "a\b" is sent
                        // as "a/b".
                        fileVersion = fileVersion.Replace('\\', '/');

                        // SAS starts empty and Files starts as an empty list; the display name
                        // indexer throws if the image type has no predefined name.
                        SoftwareUpdateFileType softwareUpdateFile = new SoftwareUpdateFileType
                        {
                            ImageType = imageVersion.Key,
                            SAS = string.Empty,
                            FileVersion = fileVersion,
                            DisplayName = HardwareImagePredefined.PredefinedDisplayNames[imageVersion.Key],
                            Files = new List<ImageFile>()
                        };

                        string[] fileNames = ImageFileNames[imageVersion.Key];

                        foreach(string fileName in fileNames)
                        {
                            // Each file starts with no content, size 0, not uploaded and an
                            // attempt count of zero, and records the part number with revision
                            // from the job lookup.
                            ImageFile file = new ImageFile
                            {
                                FileName = fileName,
                                BinaryImage = null,
                                FileSize = 0,
                                PartNumberWithRevision = partNumWithRev,
                                UniqueID = UniqueID,
                                MasterUniqueID = UniqueID,
                                UploadedToDevice = false,
                                TriedUploadedCount = 0
                            };

                            // The flash address depends only on the file name, so the same name
                            // always maps to the same address.
                            file.FlashAddress = HardwareImagePredefined.GetFlashAddress(fileName);
                            softwareUpdateFile.Files.Add(file);
                        }

                        SoftWareUpdateFileTypeList.Add(softwareUpdateFile);
                    }

                    // The returned dictionary is cleared once its entries have been copied into
                    // the list.
                    imageVersions.Clear();
                }

                return jobID;
            }
            catch (Exception)
            {
                throw;

            }
        }

        /// <summary>
        /// Records, through a stored procedure, which images were served to a system; it opens and
        /// disposes its own connection and lets any SQL error propagate.
        /// </summary>
        private void AddSQLSwUpdateHistory(long systemID, string imagesServed)
        {
            try
            {
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmdHistory = new SqlCommand("usp_AddSwUpdateHistory", cn))
                    {
                        cmdHistory.CommandType = System.Data.CommandType.StoredProcedure;
                        cmdHistory.Parameters.AddWithValue("@SystemID", systemID);
                        cmdHistory.Parameters.AddWithValue("@ImagesServed", imagesServed);
                        cmdHistory.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                throw;

            }
        }

        /// <summary>
        /// Builds a per-device URL in which the ID is written as 16 upper-case hex digits, so 255
        /// becomes "00000000000000FF", followed by the part number with revision, and downloads it
        /// through GetConfig.
        /// </summary>
        private byte[] GetSecureConfig(long uniqueID, string partNumWithRev)
        {
            string url = "https://config-server.example/SpecificBinaryReq/" + 
                uniqueID.ToString("X16") + "/" + partNumWithRev;
            try
            {
                return GetConfig(url);
            }
            catch (Exception exception)
            {
                string message = ($"GetConfig({url} throw Exception: {exception.ToString()}");
                throw;
            }
        }

        /// <summary>
        /// Runs on the caller's already open connection and leaves it open. Only the first row is
        /// read: column 0 is the job ID and column 1 the part number with revision. With no rows it
        /// returns 0 and leaves partNumWithRev unchanged; a NULL in either column makes GetInt32 or
        /// GetString throw.
        /// </summary>
        public int GetSQLApprovedJobIDFromSKU(SqlConnection cn, string sku, ref string partNumWithRev)
        {
            int jobID = 0;

            try
            {              

                using (SqlCommand cmd = new SqlCommand("usp_GetApprovedJobIDFromSKU", cn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;                    
                    cmd.Parameters.AddWithValue("@PartNumber", sku);                   
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            jobID = reader.GetInt32(0);
                            partNumWithRev = reader.GetString(1);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return jobID;
        }

        /// <summary>
        /// Downloads the generic config for the part number into ucfg and returns 0; any failure
        /// from GetConfig propagates as an exception, so this body never returns a nonzero code.
        /// </summary>
        private int CheckUnsecureConfig(string DirectoryName, string FileName, string partNumWithRev, out byte[] ucfg)
        {
            int errorCode = 0;
            try
            {
                ucfg = GetConfig("https://config-server.example/GenericBinaryReq/OpenConfig/" + partNumWithRev);
            }
            catch (Exception)
            {
                throw;
            }
            return errorCode;
        }

        /// <summary>
        /// Makes up to 5 GET attempts, each with a 10-second timeout and a 200 ms pause after a
        /// failure, and returns the whole response body. If all attempts fail it throws a generic
        /// Exception, and the underlying errors are discarded.
        /// </summary>
        public static byte[] GetConfig(string url)
        {
            byte[] configData = new byte[0];

            int retry = 5;
            if (retry == 0)
            {
                retry = 3;
            }

            int cnt = 0;
            bool success = false;

            while (cnt < retry && !success)
            {
                try
                {
                    // SecurityProtocol is a process-wide static setting, so forcing TLS 1.2 here
                    // also affects every other request made in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    WebRequest request = WebRequest.Create(url);
                    request.Method = "get";
                    request.Timeout = 10000;
                    // GetResponse throws WebException for error status codes as well as network
                    // failures, and either one counts as a failed attempt.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream stream = response.GetResponseStream();
                    using (var ms = new MemoryStream())
                    {
                        // Reads the body to its end, so a response without Content-Length works too.
                        stream.CopyTo(ms);
                        configData = ms.ToArray();
                    }
                    stream.Close();
                    response.Close();
                    success = true;
                }
                catch (Exception)
                {
                    cnt++;
                    System.Threading.Thread.Sleep(200);
                }
            }

            // Reached only when every attempt failed; five failures leave cnt at 5, which equals
            // retry.
            if (cnt == retry && !success)
            {
                throw new Exception("The Dordefen Configure Server is probably down. " +
                    "Please wait for a while and try again. If the problem still persists, please contact Dordefen.");
            }
            return configData;
        }
    }
}
