/*
 * Looks up the software image file names for one job in SQL Server and returns them keyed by image
 * type. Execute runs usp_GetSwImagesFromJobID on a connection from SqlHelper.OpenSqlConnection and
 * maps columns of the first result row onto IMAGETYPES entries. When IsMultiCUNU is set, it then
 * opens a second connection for usp_GetQREVersion and adds that file too. Each Execute call
 * replaces SoftwareImages with a fresh dictionary, so results from earlier calls are never merged
 * in, and SQL errors reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DistributorWave.Model
{
    public class GetSQLSwImagesFromJobID
    {
        #region Public Properties
        public ulong UniqueID { get; set; }
        public int JobID { get; set; }
        public Boolean IsMultiCUNU { get; set; }
        public Dictionary<IMAGETYPES, string> SoftwareImages { get; set; }
        public string SQLConnectionString { get; set;  }
        #endregion
        #region Constructors
        public GetSQLSwImagesFromJobID(ulong uniqueId, string sqlConnectionString, int jobID, Boolean isMultiCuNU)
        {
            UniqueID = uniqueId;
            SQLConnectionString = sqlConnectionString;
            JobID = jobID;
            IsMultiCUNU = isMultiCuNU;
        }
        #endregion
        #region Public Functions
        public Dictionary<IMAGETYPES, string> Execute()
        {
            // A new dictionary on each call means the Add calls below never meet a duplicate key,
            // because each type is added at most once per call.
            SoftwareImages = new Dictionary<IMAGETYPES, string>();
            try
            {
                using (SqlConnection connection = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand command = new SqlCommand("usp_GetSwImagesFromJobID", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@JobID", JobID);
						// A zero UniqueID leaves @UniqueID off the call entirely. Any other value
						// is sent as 16 upper-case hex digits padded with zeros, e.g. 255 becomes
						// 00000000000000FF.
						if (UniqueID != 0)
                        {
                            command.Parameters.AddWithValue("@UniqueID", string.Format("{0:X16}", UniqueID));
                        }
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Only the first row is read and any further rows are ignored. An
                            // empty result leaves the dictionary empty, apart from the QRE entry
                            // when that applies.
                            if (reader.HasRows)
                            {
                                reader.Read();
                                string fileName = string.Empty;
                                // Each column index read equals the enum value of the type it
                                // fills (0, 1, 2, 5, 6, 7), and columns 3 and 4 are not read. A
                                // NULL or empty column adds no entry, so a missing key means no
                                // file for that type.
                                if (!reader.IsDBNull(0))
                                {
                                    fileName = reader.GetString(0);
                                    if (!string.IsNullOrEmpty(fileName)) SoftwareImages.Add(IMAGETYPES.MainSoftwareImage, fileName);
                                }
                                if (!reader.IsDBNull(1))
                                {
                                    fileName = reader.GetString(1);
                                    if (!string.IsNullOrEmpty(fileName)) SoftwareImages.Add(IMAGETYPES.PicSoftwareImage, fileName);
                                }
                                if (!reader.IsDBNull(2))
                                {
                                    fileName = reader.GetString(2);
                                    if (!string.IsNullOrEmpty(fileName)) SoftwareImages.Add(IMAGETYPES.BluetoothSoftwareImage, fileName);
                                }
                                if (!reader.IsDBNull(5))
                                {
                                    fileName = reader.GetString(5);
                                    if (!string.IsNullOrEmpty(fileName)) SoftwareImages.Add(IMAGETYPES.JobTypeConfig, fileName);
                                }
                                if (!reader.IsDBNull(6))
                                {
                                    fileName = reader.GetString(6);
                                    if (!string.IsNullOrEmpty(fileName)) SoftwareImages.Add(IMAGETYPES.FPGAHardwareImage, fileName);
                                }
                                if (!reader.IsDBNull(7))
                                {
                                    fileName = reader.GetString(7);
                                    if (!string.IsNullOrEmpty(fileName)) SoftwareImages.Add(IMAGETYPES.FPGASoftwareImage, fileName);
                                }
                            }
                        }
                    }
                    connection.Close();
                }

                // The QRE file comes from a separate procedure on its own connection, opened after
                // the first one is closed. An empty result adds nothing.
                if (IsMultiCUNU)
                {
                    string qreFilename = GetSQLQREVersion(JobID);
                    if (!qreFilename.Equals(string.Empty)) SoftwareImages.Add(IMAGETYPES.MultiCUQREImage, qreFilename);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return SoftwareImages;
        }

        /// <summary>
        /// Returns the first column of the first row that usp_GetQREVersion returns for the job. It
        /// returns an empty string when there is no row or the value is NULL.
        /// </summary>
        private string GetSQLQREVersion(int jobID)
        {
            string qreFilename = string.Empty;
            try
            {
                using (SqlConnection sqlConnection = SqlHelper.OpenSqlConnection(SQLConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("usp_GetQREVersion", sqlConnection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@JobID", jobID);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                if (!reader.IsDBNull(0))
                                {
                                    qreFilename = reader.GetString(0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return qreFilename;
        }
        #endregion
    }
}
