/*
 * Shared definitions: the IMAGETYPES enum, four integer status codes, and a helper that returns an
 * opened SqlConnection.
 */
using System.Data.SqlClient;

namespace DistributorWave.Model
{
    /// <summary>
    /// Values run from 0 to 14 in declaration order, so inserting a member renumbers every later
    /// one and changes any stored or cast integer.
    /// </summary>
    public enum IMAGETYPES : int
    {
        MainSoftwareImage = 0,
        PicSoftwareImage,
        BluetoothSoftwareImage,
        EVMFile,
        DisplayFile,
        JobTypeConfig,
        FPGAHardwareImage,
        FPGASoftwareImage,
        MultiCUQREImage,
        PortConfig,
        Siren,
        NCU,
        NCUS,
        DevConfigThaiLand,
        ProvisionSettingDownload
    }

    static public class SoftwareImageBaseCommon
    {
        public const int WAVE2_STATUS_SUCCESS      =     0;
        public const int WAVE2_STATUS_ERROR        =     1;
        public const int WAVE2_STATUS_NOCHANGE     =     2;
        public const int WAVE2_STATUS_FORCECHANGE  =     3;
    }

    public class SqlHelper
    {
        /// <summary>
        /// Returns the connection already open. The caller owns it and must dispose it, as the
        /// using blocks in GetSQLSwImagesFromJobID do, and open failures propagate.
        /// </summary>
        public static SqlConnection OpenSqlConnection(string sqlConnectionString)
        {
            SqlConnection connection = new SqlConnection(sqlConnectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
