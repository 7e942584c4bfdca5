// Stand-in for System.Data.SqlClient.SqlCommand (SQL Server cannot be had here): a stored procedure
// call becomes "SELECT * FROM proc(name => $1, ...)" on the PostgreSQL function of the same name;
// output parameters are that function's OUT columns and come back in their Value. Text commands
// go to PostgreSQL as written.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Rebuilds one NpgsqlCommand per execute; with output parameters, ExecuteNonQuery reads the
    /// first row's columns by name, or DBNull without a row.
    /// </summary>
    public sealed class SqlCommand : IDisposable
    {
        private static readonly Regex Identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");
        private readonly NpgsqlCommand _command;

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public int CommandTimeout { get; set; } = 30;
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            _command = new NpgsqlCommand { Connection = connection.Connection };
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(BuildCommand().ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            NpgsqlCommand command = BuildCommand();
            List<SqlParameter> outputs = Parameters.Where(p => p.Direction != ParameterDirection.Input).ToList();
            if (outputs.Count == 0)
            {
                return command.ExecuteNonQuery();
            }

            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                bool hasRow = reader.Read();
                foreach (SqlParameter output in outputs)
                {
                    output.Value = hasRow ? reader.GetValue(reader.GetOrdinal(output.Name)) : DBNull.Value;
                }
                return reader.RecordsAffected;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        private NpgsqlCommand BuildCommand()
        {
            _command.CommandTimeout = CommandTimeout;
            // Neither branch passes SqlDbType on: Npgsql infers each type from the value, where
            // SqlClient uses the declared SqlDbType.
            _command.Parameters.Clear();
            if (CommandType != CommandType.StoredProcedure)
            {
                _command.CommandText = CommandText;
                foreach (SqlParameter parameter in Parameters)
                {
                    _command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
                }
                return _command;
            }

            var arguments = new List<string>();
            foreach (SqlParameter parameter in Parameters.Where(p => p.Direction != ParameterDirection.Output))
            {
                arguments.Add($"{CheckIdentifier(parameter.Name)} => ${arguments.Count + 1}");
                _command.Parameters.Add(new NpgsqlParameter { Value = parameter.Value ?? DBNull.Value });
            }
            _command.CommandText = $"SELECT * FROM {CheckIdentifier(CommandText)}({string.Join(", ", arguments)})";
            return _command;
        }

        private static string CheckIdentifier(string name)
        {
            // A schema-qualified or bracketed name such as dbo.Name throws here, which SqlClient
            // accepts.
            if (!Identifier.IsMatch(name))
            {
                throw new ArgumentException($"Not a procedure or parameter name: '{name}'.");
            }
            return name;
        }
    }
}
