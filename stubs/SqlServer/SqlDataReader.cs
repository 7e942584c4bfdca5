// Stand-in for System.Data.SqlClient.SqlDataReader (SQL Server cannot be had here): reads the rows
// of a PostgreSQL result through Npgsql; a SQL Server tinyint is a PostgreSQL smallint here.
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader _reader;

        internal SqlDataReader(NpgsqlDataReader reader)
        {
            _reader = reader;
        }

        public bool HasRows => _reader.HasRows;

        public bool Read()
        {
            return _reader.Read();
        }

        public bool IsDBNull(int i)
        {
            return _reader.IsDBNull(i);
        }

        public string GetString(int i)
        {
            return _reader.GetString(i);
        }

        public int GetInt32(int i)
        {
            return _reader.GetInt32(i);
        }

        public long GetInt64(int i)
        {
            return _reader.GetInt64(i);
        }

        public byte GetByte(int i)
        {
            return checked((byte)_reader.GetInt16(i));
        }

        public DateTime GetDateTime(int i)
        {
            return _reader.GetDateTime(i);
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
