// Stand-in for System.Data.SqlClient.SqlConnection (SQL Server cannot be had here): takes a SQL
// Server-style connection string as it is and opens a PostgreSQL connection through Npgsql.
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal NpgsqlConnection Connection { get; }

        public SqlConnection(string connectionString)
        {
            Connection = new NpgsqlConnection(ToNpgsqlConnectionString(connectionString));
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        /// <summary>
        /// Maps the SQL Server keywords the project's strings use to Npgsql's: Data Source
        /// ("host" or "host,port"), Initial Catalog, User Id and Password. Any other keyword throws.
        /// </summary>
        private static string ToNpgsqlConnectionString(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var target = new NpgsqlConnectionStringBuilder();
            foreach (string key in source.Keys)
            {
                string value = Convert.ToString(source[key]);
                switch (key.ToLowerInvariant())
                {
                    case "data source":
                        string[] hostAndPort = value.Split(',');
                        target.Host = hostAndPort[0].Trim();
                        if (hostAndPort.Length > 1)
                        {
                            target.Port = int.Parse(hostAndPort[1]);
                        }
                        break;
                    case "initial catalog":
                        target.Database = value;
                        break;
                    case "user id":
                        target.Username = value;
                        break;
                    case "password":
                        target.Password = value;
                        break;
                    default:
                        throw new ArgumentException($"Keyword not supported: '{key}'.");
                }
            }
            return target.ConnectionString;
        }
    }
}
