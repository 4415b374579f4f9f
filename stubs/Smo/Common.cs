// Stand-in for SQL Server Management Objects, Microsoft.SqlServer.Management.Common (the
// ConnectionInfo assembly): ServerConnection, the connection settings of a server, and
// SqlServerManagementException. Statements go through System.Data.SqlClient.
namespace Microsoft.SqlServer.Management.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public class SqlServerManagementException : Exception
    {
        public SqlServerManagementException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class ServerConnection
    {
        public ServerConnection(string serverInstance)
        {
            ServerInstance = serverInstance;
            LoginSecure = true;
        }

        public string ServerInstance { get; private set; }

        public bool LoginSecure { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        internal SqlConnection Open(string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = ServerInstance;
            if (!string.IsNullOrEmpty(database))
                builder.InitialCatalog = database;
            if (LoginSecure)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = Login ?? string.Empty;
                builder.Password = Password ?? string.Empty;
            }
            SqlConnection connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs a statement in the database (null: the login's default database).</summary>
        internal void ExecuteNonQuery(string database, string sql, params object[] nameValues)
        {
            Run(database, sql, nameValues, command => command.ExecuteNonQuery());
        }

        /// <summary>The rows of a query, each as an array of its column values.</summary>
        internal List<object[]> ExecuteRows(string database, string sql, params object[] nameValues)
        {
            List<object[]> rows = new List<object[]>();
            Run(database, sql, nameValues, command =>
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            });
            return rows;
        }

        internal string ServerVersion
        {
            get
            {
                using (SqlConnection connection = Open(null))
                {
                    return connection.ServerVersion;
                }
            }
        }

        private void Run(string database, string sql, object[] nameValues, Action<SqlCommand> action)
        {
            using (SqlConnection connection = Open(database))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.CommandType = CommandType.Text;
                for (int i = 0; i + 1 < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                action(command);
            }
        }

        /// <summary>An identifier in brackets, as QUOTENAME gives it.</summary>
        internal static string Quote(string name)
        {
            // Unlike T-SQL's QUOTENAME, which gives NULL for a NULL name and for one over 128
            // characters, a null name gives [] here and no length limit applies.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
