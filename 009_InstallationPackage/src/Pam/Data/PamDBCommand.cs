/*
 * Wraps one provider DbCommand created from the connection and holds the text, type and timeout
 * itself; Prepared copies them onto the DbCommand on every execution, converting markers unless
 * the text came through CommandTextNoReplace. A connection must be set, through the constructor or
 * Connection, before parameters are added or the command runs. The order of use is Connection,
 * CommandText, AddParameter for each marker, SetParameter by index, then ExecuteNonQuery or
 * ExecuteScalar.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Pam.Data
{
    /// <summary>
    /// A command on a PamDBConnection. Text set through CommandText is written with SQL Server
    /// parameter markers (@name) and is turned into the connection's markers when it runs (:name
    /// for Oracle, ? for OleDb). CommandTextNoReplace sends the text exactly as given, as script
    /// sections need. Parameters are added by name without a marker and then set by index.
    /// </summary>
    public class PamDBCommand : IDisposable
    {
        private static readonly Regex _parameterMarker = new Regex(@"(?<![@\w])@(\w+)");

        private PamDBConnection _connection;
        private DbCommand _command;
        /// <summary>
        /// Set only by the two-argument constructor; the parameterless one leaves it false, so
        /// Dispose never closes that connection.
        /// </summary>
        private readonly bool _closeConnection;
        private string _commandText;
        /// <summary>
        /// Records which of the two text setters ran last; Prepared uses it to decide whether to
        /// convert markers.
        /// </summary>
        private bool _replace;
        private CommandType _commandType = CommandType.Text;
        private int _commandTimeout = 30;

        /// <summary>
        /// Leaves the command without a DbCommand; Parameters, AddParameter and the Execute methods
        /// throw InvalidOperationException until Connection is set.
        /// </summary>
        public PamDBCommand()
        {
        }

        /// <summary>
        /// closeConnection: disposing the command also closes the connection.
        /// </summary>
        public PamDBCommand(PamDBConnection connection, bool closeConnection)
        {
            Connection = connection;
            _closeConnection = closeConnection;
        }

        public PamDBConnection Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                // The first connection creates the DbCommand; later ones move the same DbCommand,
                // with its parameters, to the new connection.
                if (_command == null)
                {
                    _command = value.DbConnection.CreateCommand();
                }
                else
                {
                    _command.Connection = value.DbConnection;
                }
            }
        }

        public CommandType CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }

        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        public string CommandText
        {
            get { return _commandText; }
            set
            {
                _commandText = value;
                _replace = true;
            }
        }

        public string CommandTextNoReplace
        {
            get { return _commandText; }
            set
            {
                _commandText = value;
                _replace = false;
            }
        }

        public DbParameterCollection Parameters { get { return Command.Parameters; } }

        private DbCommand Command
        {
            get
            {
                if (_command == null)
                {
                    throw new InvalidOperationException("The command has no connection.");
                }
                return _command;
            }
        }

        public void AddParameter(string name, FieldType type, int size)
        {
            DbParameter parameter = Command.CreateParameter();
            // Only SQL Server names get an @ prefix: "id" becomes "@id" and "@id" stays as it is.
            // Oracle and OleDb names are used as given.
            parameter.ParameterName = (_connection.DatabaseType == DatabaseType.MsSql && !name.StartsWith("@")) ? "@" + name : name;
            SetType(parameter, type);
            // A size of 0 or less leaves the provider's default size.
            if (size > 0)
            {
                parameter.Size = size;
            }
            // Parameters are appended, so the index used by SetParameter and SetParameterDirection
            // follows the order of AddParameter calls; for OleDb, whose ? markers are positional,
            // that order must match the markers in the text.
            Command.Parameters.Add(parameter);
        }

        public void SetParameterDirection(int index, ParameterDirection direction)
        {
            Command.Parameters[index].Direction = direction;
        }

        public void SetParameter(int index, object value)
        {
            Command.Parameters[index].Value = value;
        }

        public int ExecuteNonQuery()
        {
            // Text, type and timeout are applied anew on each execution, so changes made between
            // executions take effect while the added parameters are kept.
            return Prepared().ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return Prepared().ExecuteScalar();
        }

        public void Dispose()
        {
            if (_command != null)
            {
                _command.Dispose();
            }
            // Closes but does not dispose the connection, and only when the command was built to
            // own it.
            if (_closeConnection && _connection != null)
            {
                _connection.Close();
            }
        }

        private DbCommand Prepared()
        {
            DbCommand command = Command;
            command.CommandType = _commandType;
            command.CommandTimeout = _commandTimeout;
            command.CommandText = _replace ? ReplaceParameterMarkers(_commandText) : _commandText;
            return command;
        }

        private string ReplaceParameterMarkers(string text)
        {
            // Null or empty text is returned as it is.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            switch (_connection.DatabaseType)
            {
                // Example: "WHERE id = @id" becomes "WHERE id = :id" for Oracle and "WHERE id = ?"
                // for OleDb; SQL Server text is sent unchanged.
                case DatabaseType.Oracle:
                    return _parameterMarker.Replace(text, ":$1");
                case DatabaseType.OleDb:
                    return _parameterMarker.Replace(text, "?");
                default:
                    return text;
            }
        }

        private static void SetType(DbParameter parameter, FieldType type)
        {
            SqlParameter sqlParameter = parameter as SqlParameter;
#pragma warning disable 618
            OracleParameter oracleParameter = parameter as OracleParameter;
#pragma warning restore 618
            // Any other FieldType value leaves the parameter's type as the provider created it.
            // OleDb parameters always take the generic DbType branches.
            switch (type)
            {
                case FieldType.INTEGER: parameter.DbType = DbType.Int32; break;
                case FieldType.LONGINT: parameter.DbType = DbType.Int64; break;
                case FieldType.FLOAT: parameter.DbType = DbType.Double; break;
                case FieldType.VARCHAR: parameter.DbType = DbType.AnsiString; break;
                case FieldType.NVARCHAR: parameter.DbType = DbType.String; break;
                case FieldType.CHAR: parameter.DbType = DbType.AnsiStringFixedLength; break;
                case FieldType.NCHAR: parameter.DbType = DbType.StringFixedLength; break;
                case FieldType.DATE: parameter.DbType = DbType.DateTime; break;
                case FieldType.SMALLINT: parameter.DbType = DbType.Int16; break;
                case FieldType.BOOLEAN:
                    // Oracle has no boolean column type; flags are stored as numbers.
                    if (oracleParameter != null) oracleParameter.OracleType = OracleType.Int16;
                    else parameter.DbType = DbType.Boolean;
                    break;
                // SmallDateTime is set only for SqlClient; other providers get DateTime.
                case FieldType.SMALLDATE:
                    if (sqlParameter != null) sqlParameter.SqlDbType = SqlDbType.SmallDateTime;
                    else parameter.DbType = DbType.DateTime;
                    break;
                // SQL Server gets SqlDbType.Text, Oracle a Clob and other providers AnsiString.
                case FieldType.TEXT:
                    if (sqlParameter != null) sqlParameter.SqlDbType = SqlDbType.Text;
                    else if (oracleParameter != null) oracleParameter.OracleType = OracleType.Clob;
                    else parameter.DbType = DbType.AnsiString;
                    break;
                // Only Oracle gets a cursor type; elsewhere the parameter is typed Object.
                case FieldType.CURSOR:
                    if (oracleParameter != null) oracleParameter.OracleType = OracleType.Cursor;
                    else parameter.DbType = DbType.Object;
                    break;
            }
        }
    }
}
