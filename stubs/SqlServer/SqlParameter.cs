// Stand-in for System.Data.SqlClient.SqlParameter and SqlParameterCollection (SQL Server cannot be
// had here): a parameter's name, type, direction and value, as SqlCommand hands them on to Npgsql.
using System.Collections;
using System.Collections.Generic;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public object Value { get; set; }

        /// <summary>
        /// The name without its "@" (SqlClient takes it with or without one).
        /// </summary>
        internal string Name => ParameterName.TrimStart('@');
    }

    public sealed class SqlParameterCollection : IEnumerable<SqlParameter>
    {
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        public SqlParameter this[string parameterName]
        {
            get
            {
                string name = parameterName.TrimStart('@');
                return _parameters.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? throw new IndexOutOfRangeException($"No parameter named '{parameterName}'.");
            }
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlParameter { ParameterName = parameterName, Value = value };
            _parameters.Add(parameter);
            return parameter;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            var parameter = new SqlParameter { ParameterName = parameterName, SqlDbType = sqlDbType };
            _parameters.Add(parameter);
            return parameter;
        }

        public IEnumerator<SqlParameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
