/*
 * Builds the database connection string by trying a named connection string in configuration, then
 * an appSettings entry with the same key, then a built-in default, and finally inserting USERNAME
 * and PASSWORD into the credential keys.
 */
using System;
using System.Configuration;

namespace DistributorWave.Model
{
    public class ConnectionStringManager
    {
        public static string ConnectionStringKey = "DestiDBConnectionString";
        public static string USERNAME = "<db-user>";
        public static string PASSWORD = "<db-password>";

        public static string GetConnectionString()
        {
            //get from config first
            //use default if config is not specified
            string cn = string.Empty;

            try
            {
                // A missing entry makes the indexer return null, so reading ConnectionString
                // throws; the catch absorbs this and the appSettings lookup runs next.
                cn = ConfigurationManager.ConnectionStrings[ConnectionStringKey].ConnectionString;
            }
            catch(Exception ex)
            {
                //using the default
                string error = ex.Message;
            }

            if (string.IsNullOrEmpty(cn))
            {
                try
                {
                    cn = ConfigurationManager.AppSettings[ConnectionStringKey];
                }
                catch(Exception ex)
                {
                    //using the default
                    string error = ex.Message;
                }
            }

            if (string.IsNullOrEmpty(cn))
            {
                cn = "Data Source=db-server.example;Initial Catalog=PartnerDB-qa;User Id=;Password=;";
            }

            // Inserts text right after "User Id=" (8 characters) and "Password=" (9 characters):
            // "User Id=;" becomes "User Id=" + USERNAME + ";". The search is case-sensitive, a key
            // at index 0 is skipped, and any value already present follows the inserted text.
            int idx = cn.IndexOf("User Id=");
            int cnt = 8;
            
            
            if (idx > 0)
            {
                cn = cn.Insert(idx + cnt, USERNAME);
            }

            idx = cn.IndexOf("Password=");
            cnt = 9;

            if (idx > 0)
            {
                cn = cn.Insert(idx + cnt, PASSWORD);
            }

            return cn;
        }
    }
}
