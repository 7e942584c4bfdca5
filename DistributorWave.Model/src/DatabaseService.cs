/*
 * Wraps the stored procedures the tool calls: board lookup, base and current SKU, setting the SKU,
 * activity records and their uploaded images, port configs, image versions per SKU, operator
 * lists, all SKUs, supported operator configs and a removal call. Each synchronous method opens
 * its own connection from SQLConnectionString, runs one or more commands and maps rows to model
 * objects, turning NULL columns into empty strings, zero or null. Each Async variant runs its
 * synchronous counterpart through Task.Factory.StartNew, so the blocking SQL work runs off the
 * calling thread. Exceptions are rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace DistributorWave.Model
{
    /// <summary>
    /// Holds no state beyond the connection string; every call opens and disposes its own
    /// connection.
    /// </summary>
    public class DatabaseService
    {
        public string SQLConnectionString { get; set; } 
        public DatabaseService(string connectString)
        {
            SQLConnectionString = connectString;      
        }

        /// <summary>
        /// The lookup runs as a task on the default scheduler, and any SQL exception surfaces when
        /// the result is awaited.
        /// </summary>
        public async Task<BoardInfo> GetBoardInfoByUniqueIDAsync(string uniqueID)
        {
            return await Task.Factory.StartNew(() => {
                return GetBoardInfoByUniqueID(uniqueID);
            });
        }

        /// <summary>
        /// Reads only the first row: column 0 is the board ID, column 1 the serial number and
        /// column 2 the MAC address as a 64-bit integer. NULL columns keep 0 or empty. With no rows
        /// it still returns a BoardInfo, holding defaults and the passed uniqueID, never null.
        /// </summary>
        public BoardInfo GetBoardInfoByUniqueID(string uniqueID)
        {
            try
            {
                int boardID = 0;
                string boardSN = string.Empty;
                long macAddress = 0;


                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_GetSerialNumberByUniqueID", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UnquieID", uniqueID);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        boardID = reader.GetInt32(0);
                                    }

                                    if (!reader.IsDBNull(1))
                                    {
                                        boardSN = reader.GetString(1);
                                    }

                                    // Both paths leave the loop after the first row, so later rows
                                    // are ignored; a NULL MAC address leaves it at 0.
                                    if (reader.IsDBNull(2))
                                    {
                                        break;
                                    }

                                    macAddress = reader.GetInt64(2);
                                    break;
                                }
                            }
                        }
                    }
                }

                return new BoardInfo
                {
                    BoardID = boardID,
                    BoardSN = boardSN,
                    MacAddress = macAddress,
                    UniqueID = uniqueID
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<Skus> GetSkusAsync(ulong uniqueID)
        {
            return await Task.Factory.StartNew(() => {
                return GetSkus(uniqueID);
            });
        }

        /// <summary>
        /// Runs two procedures in sequence on one connection, first for the base SKU and then for
        /// the current SKU. Each takes the first row whose column 0 is not NULL, skipping NULL
        /// rows, and yields an empty string when there is none. In the default unchecked context
        /// the cast to long wraps large IDs, so 0xFFFFFFFFFFFFFFFF is sent as -1.
        /// </summary>
        public Skus GetSkus(ulong uniqueID)
        {
            try
            {
                string baseSku = string.Empty;
                string newSku = string.Empty;
                long sysID = (long)uniqueID;

                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_GetBaseSKU", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SystemID", sysID);

                        // This reader is disposed before the second command executes, which
                        // matters because a connection without multiple active result sets allows
                        // only one open reader.
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        baseSku = reader.GetString(0);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    using (SqlCommand cmd = new SqlCommand("usp_GetDistiKU", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SystemID", sysID);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        newSku = reader.GetString(0);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                return new Skus
                {
                    BaseSku = baseSku,
                    CurrentSku = newSku
                };
            }
            catch (Exception)
            {
                throw;
            }
        }


        public async Task SetSkuAsync(ulong uniqueID, int approveJobID)
        {
            await Task.Factory.StartNew(() => {
                SetSku(uniqueID, approveJobID);
             });
        }

        /// <summary>
        /// Sends the system ID, cast from ulong to long as in GetSkus, together with the approved
        /// job ID; the affected row count is ignored.
        /// </summary>
        public void SetSku(ulong uniqueID, int approveJobID)
        {
            long sysID = (long)uniqueID;

            try
            {
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_SetDistiSku", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SystemID", sysID);
                        cmd.Parameters.AddWithValue("@ApproveJobID", approveJobID);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> InsertAcitivityAsync(string baseSku, string currentSku, string newSku, string originalOperatorCode, string originalOperator, string newOperatorCode, string newOperator, string uiqueID, string serialNumber)
        {
            return await Task.Factory.StartNew(() => {
                return InsertAcitivity(baseSku, currentSku, newSku, originalOperatorCode, originalOperator, newOperatorCode, newOperator, uiqueID, serialNumber);
            });
        }

        public int InsertAcitivity(string baseSku, string currentSku, string newSku, string originalOperatorCode, string originalOperator, string newOperatorCode, string newOperator, string uiqueID, string serialNumber)
        {
            try
            {
                int ret = 0;
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_InsertDestiActivity", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@BaseSku", baseSku);
                        cmd.Parameters.AddWithValue("@CurrentSku", currentSku);
                        cmd.Parameters.AddWithValue("@NewSku", newSku);
                        cmd.Parameters.AddWithValue("@OriginalOperatorCode", originalOperatorCode);
                        cmd.Parameters.AddWithValue("@OriginalOperator", originalOperator);
                        cmd.Parameters.AddWithValue("@NewOperatorCode", newOperatorCode);
                        cmd.Parameters.AddWithValue("NewOperator", newOperator);
                        cmd.Parameters.AddWithValue("@UniqueID", uiqueID);
                        cmd.Parameters.AddWithValue("@SerialNumber", serialNumber);
                        // The output parameter must be added before execution, and its Value is
                        // meaningful only after ExecuteNonQuery returns.
                        cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;

                        cmd.ExecuteNonQuery();
                        ret = (int)cmd.Parameters["@Id"].Value;
                    }
                }

                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> UpdateActivityAsync(int activityId, bool success, List<ImageFile> images)
        {
            return await Task.Factory.StartNew(() =>
            {
                return UpdateActivity(activityId, success, images);
            });
        }
        
        public int UpdateActivity(int activityId, bool success, List<ImageFile> images)
        {
            try
            {
                int ret = 0;
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_UpdateDestiActivityStatus", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ActivityId", activityId);

                        if (success)
                        {
                            cmd.Parameters.AddWithValue("@Status", 1); //success
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@Status", 0); //failed
                        }

                        cmd.ExecuteNonQuery();
                    }

                    if (success)
                    {
                        //update image file success uploaded to the device
                        foreach (ImageFile image in images)
                        {
                            // Each image gets a fresh command, so output parameters are not shared
                            // between inserts; ret is overwritten each time, so three uploaded
                            // images return the ID of the third.
                            if (image.ReallyUploaded)
                            {
                                using (SqlCommand cmd = new SqlCommand("usp_Tools_InsertDistiActivitySoftwareImage", cn))
                                {
                                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                                    cmd.Parameters.AddWithValue("@ActivityId", activityId);
                                    cmd.Parameters.AddWithValue("@ImageType", image.DisplayName);
                                    cmd.Parameters.AddWithValue("@ImageVersion", image.FileVersion);
                                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;

                                    cmd.ExecuteNonQuery();
                                    ret = (int)cmd.Parameters["@Id"].Value;
                                }
                            }
                        }
                    }

                    return ret;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<PortConfig>> GetPortConfigsAsync(int jobID)
        {
            return await Task.Factory.StartNew(() => {
                return GetPortConfigs(jobID);
            });
        }

        /// <summary>
        /// Builds one PortConfig per row whose column 0 is not NULL, in the order the procedure
        /// returns them; the job type is empty when column 1 is NULL. With no rows the list is
        /// empty.
        /// </summary>
        public List<PortConfig> GetPortConfigs(int jobID)
        {
            try
            {
                List<PortConfig> ports = new List<PortConfig>();
               
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_GetPortConfig", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@JobID", jobID);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        // Port IDs are read as a tinyint column.
                                        int portID = reader.GetByte(0);
                                        string jobType = string.Empty;
                                        if (!reader.IsDBNull(1))
                                        {
                                            jobType = reader.GetString(1);
                                        }
                                        ports.Add(new PortConfig
                                        {
                                            PortID = portID,
                                            JobType = jobType
                                        });
                                    }                                    
                                }
                            }
                        }
                    }
                }

                return ports;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<Dictionary<IMAGETYPES, string>> GetImagesVersionBySkuAsync(string sku)
        {
            return await Task.Factory.StartNew(() => {
                return GetImagesVersionBySku(sku);
            });
        }
            

        /// <summary>
        /// Reads only the first row and maps columns 0, 1, 2, 5, 6 and 7 to main, PIC, Bluetooth,
        /// job type config, FPGA hardware and FPGA software images; columns 3 and 4 are not read. A
        /// NULL or empty column leaves that type out, so the dictionary can have zero to six
        /// entries.
        /// </summary>
        public Dictionary<IMAGETYPES, string> GetImagesVersionBySku(string sku)
        {
            try
            {
                Dictionary<IMAGETYPES, string> versions = new Dictionary<IMAGETYPES, string>();
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_GetSoftwareImagesFromSku", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Sku", sku);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                if (reader.HasRows)
                                {
                                    reader.Read();

                                    // version is reused for every column, but each Add sits inside
                                    // its own column's non-NULL check, so a value from an earlier
                                    // column is never added under a later type.
                                    string version = string.Empty;
                                    if (!reader.IsDBNull(0))
                                    {
                                        version = reader.GetString(0);

                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            versions.Add(IMAGETYPES.MainSoftwareImage, version);
                                        }
                                    }

                                    if (!reader.IsDBNull(1))
                                    {
                                        version = reader.GetString(1);
                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            versions.Add(IMAGETYPES.PicSoftwareImage, version);
                                        }
                                    }

                                    if (!reader.IsDBNull(2))
                                    {
                                        version = reader.GetString(2);
                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            versions.Add(IMAGETYPES.BluetoothSoftwareImage, version);
                                        }
                                    }

                                    if (!reader.IsDBNull(5))
                                    {
                                        version = reader.GetString(5);
                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            versions.Add(IMAGETYPES.JobTypeConfig, version);
                                        }
                                    }

                                    if (!reader.IsDBNull(6))
                                    {
                                        version = reader.GetString(6);
                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            versions.Add(IMAGETYPES.FPGAHardwareImage, version);
                                        }
                                    }
                                    
                                    if (!reader.IsDBNull(7))
                                    {
                                        version = reader.GetString(7);
                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            versions.Add(IMAGETYPES.FPGASoftwareImage, version);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return versions;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// approveID is captured by the lambda and set through the out parameter inside it;
        /// arguments are evaluated left to right, so the await completes before approveID is read
        /// and the job ID from Execute is passed on.
        /// </summary>
        public async Task<SoftwareImagesWithAprrovedJobID> GetSoftwareImagesAsync(ulong uniqueID, string sku, bool isMutiCu)
        {
            int approveID = 0;

            return new SoftwareImagesWithAprrovedJobID(await Task.Factory.StartNew(() => {
                return GetSoftwareImages(uniqueID, sku, isMutiCu, out approveID);
            }), approveID);
        }

        /// <summary>
        /// Delegates to BuildUpgradeFilelistFromSKU with this service's connection string;
        /// approveJobID is 0 and the list is empty when the SKU has no approved job.
        /// </summary>
        public List<SoftwareUpdateFileType> GetSoftwareImages(ulong uniqueID, string sku, bool isMutiCu, out int approveJobID)
        {
            try
            {
                BuildUpgradeFilelistFromSKU build = new BuildUpgradeFilelistFromSKU(uniqueID, sku, isMutiCu, SQLConnectionString);
                approveJobID = build.Execute();
                return build.SoftWareUpdateFileTypeList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<SkuOperator>> GetSkuOperatorsAsync(string uniqueID)
        {
            return await Task.Factory.StartNew(() => {
                return GetSkuOperators(uniqueID);
            });
        }

        /// <summary>
        /// Builds one SkuOperator per row, passing column 4, column 1, an empty string and column 0
        /// in that argument order; NULL columns become empty strings, and with no rows the list is
        /// empty.
        /// </summary>
        public List<SkuOperator> GetSkuOperators(string uniqueID)
        {
            try
            {
                List<SkuOperator> list = new List<SkuOperator>();

                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_GetOperatorListNewDisti", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UniqueID", uniqueID);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            //OperatorCode, OperatorName, CountryCode, CountryName, Config, Band
                            if (reader.HasRows)
                            {                                
                                while (reader.Read())
                                {
                                    string operatorCode = string.Empty;
                                    string operatorName = string.Empty;
                                    string countryCode = string.Empty;
                                    string countryName = string.Empty;
                                    string operatorType = string.Empty;
                                    string band = string.Empty;

                                    if (!reader.IsDBNull(0))
                                    {
                                        operatorCode = reader.GetString(0);
                                    }

                                    if (!reader.IsDBNull(1))
                                    {
                                        operatorName = reader.GetString(1);
                                    }

                                    if (!reader.IsDBNull(2))
                                    {
                                        countryCode = reader.GetString(2);
                                    }

                                    if (!reader.IsDBNull(3))
                                    {
                                        countryName = reader.GetString(3);
                                    }

                                    if (!reader.IsDBNull(4))
                                    {
                                        operatorType = reader.GetString(4);
                                    }

                                    if (!reader.IsDBNull(5))
                                    {
                                        band = reader.GetString(5);
                                    }

                                    list.Add(new SkuOperator(operatorType, operatorName, string.Empty, operatorCode));
                                }
                            }
                        }
                        
                    }
                    cn.Close();
                }
                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no parameters and returns one DordefenSKU per row, holding job ID, job name and
        /// part number, with 0 or empty used for NULL columns.
        /// </summary>
        public List<DordefenSKU> GetAllSKUs()
        {
            try
            {
                List<DordefenSKU> list = new List<DordefenSKU>();

                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Rest_GetSKUs", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;      
                        
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    int jobID = 0;
                                    string jobName = string.Empty;
                                    string partNumber = string.Empty;

                                    if (!reader.IsDBNull(0))
                                    {
                                        jobID = reader.GetInt32(0);
                                    }

                                    if (!reader.IsDBNull(1))
                                    {
                                        jobName = reader.GetString(1);
                                    }

                                    if (!reader.IsDBNull(2))
                                    {
                                        partNumber = reader.GetString(2);
                                    }

                                    list.Add(new DordefenSKU
                                    {
                                        JobID = jobID,
                                        JobName = jobName,
                                        PartNumber = partNumber
                                    });
                                }
                            }
                        }
                    }
                    cn.Close();
                }
                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the eight columns of each row to a DeviceSettingModel. Visibility is 0 and
        /// LastCreated is null when their columns are NULL; every string column falls back to
        /// empty.
        /// </summary>
        public List<DeviceSettingModel> GetSupportedOperatorConfigs()
        {
            try
            {
                List<DeviceSettingModel> list = new List<DeviceSettingModel>();

                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_Tools_Get_CountryOperatorBands", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    string countryCode = string.Empty;
                                    string countryName = string.Empty;
                                    string operatorCode = string.Empty;
                                    string operatorName = string.Empty;
                                    string deviceConfig = string.Empty;
                                    string band = string.Empty;
                                    int visibility = 0;
                                    DateTime? lastCreated = null;

                                    if (!reader.IsDBNull(0))
                                    {
                                        countryCode = reader.GetString(0);
                                    }

                                    if (!reader.IsDBNull(1))
                                    {
                                        countryName = reader.GetString(1);
                                    }

                                    if (!reader.IsDBNull(2))
                                    {
                                        operatorCode = reader.GetString(2);
                                    }

                                    if (!reader.IsDBNull(3))
                                    {
                                        operatorName = reader.GetString(3);
                                    }

                                    if (!reader.IsDBNull(4))
                                    {
                                        deviceConfig = reader.GetString(4);
                                    }

                                    if (!reader.IsDBNull(5))
                                    {
                                        band = reader.GetString(5);
                                    }

                                    if (!reader.IsDBNull(6))
                                    {
                                        visibility = reader.GetInt32(6);
                                    }

                                    if (!reader.IsDBNull(7))
                                    {
                                        lastCreated = reader.GetDateTime(7);
                                    }
                                    
                                    list.Add(new DeviceSettingModel
                                    {
                                        CountryCode = countryCode,
                                        CountryName = countryName,
                                        OperatorCode = operatorCode,
                                        OperatorName = operatorName,
                                        Config = deviceConfig,
                                        Band = band,
                                        Visibility = visibility,
                                        LastCreated = lastCreated
                                    });
                                }
                            }
                        }

                    }
                    cn.Close();
                }
                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task AzureRemoveAsync(string serialNumber)
        {
            await Task.Factory.StartNew(() => {
                AzureRemove(serialNumber);
            });
        }

        public void AzureRemove(string serialNumber)
        {
            try
            {
                using (SqlConnection cn = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_AzureRemove", cn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SerialNo", serialNumber);
                        cmd.Parameters.AddWithValue("@DeleteSite", 0);
                        cmd.CommandTimeout = 180; //set to 3 minutes                        
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
