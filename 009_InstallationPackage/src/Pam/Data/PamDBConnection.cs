/*
 * Creates one provider connection for the database type and passes the connection string, state,
 * Open and Close straight through to it. PamDBCommand reads DatabaseType to choose parameter names
 * and markers, and DbConnection to create and attach its commands.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace Pam.Data
{
    /// <summary>
    /// A connection to the database type given at construction: SqlClient for MsSql, OracleClient
    /// for Oracle and OleDb for OleDb.
    /// </summary>
    public class PamDBConnection : IDisposable
    {
        private readonly DatabaseType _databaseType;
        private readonly DbConnection _connection;

        public PamDBConnection(DatabaseType databaseType)
        {
            _databaseType = databaseType;
            switch (databaseType)
            {
                case DatabaseType.Oracle:
#pragma warning disable 618
                    _connection = new OracleConnection();
#pragma warning restore 618
                    break;
                case DatabaseType.OleDb:
                    _connection = new OleDbConnection();
                    break;
                // Any type other than Oracle and OleDb, MsSql included, gets a SqlConnection.
                default:
                    _connection = new SqlConnection();
                    break;
            }
        }

        internal DatabaseType DatabaseType { get { return _databaseType; } }

        internal DbConnection DbConnection { get { return _connection; } }

        public string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }

        public ConnectionState State { get { return _connection.State; } }

        public void Open()
        {
            _connection.Open();
        }

        /// <summary>
        /// Close leaves the object reusable with Open, while Dispose releases it;
        /// PamDBCommand.Dispose calls only Close.
        /// </summary>
        public void Close()
        {
            _connection.Close();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
