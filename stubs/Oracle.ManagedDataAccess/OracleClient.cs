// Stand-in for Oracle's client, Oracle.ManagedDataAccess.Client: only the members that MESHelper
// calls, handed on to MySqlConnector and a MariaDB server whose sessions run in its Oracle mode
// (sql_mode=ORACLE). A plant build references Oracle's own client package instead.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Varchar2 }

    public class OracleConnection
    {
        internal readonly MySqlConnection Inner;

        /// <summary>
        /// Reads "Data Source=host[:port]/service;User ID=...;PassWord=..." as server, port,
        /// database, user and password.
        /// </summary>
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string[] source = given["Data Source"].ToString().Split('/');
            string[] host = source[0].Split(':');
            // Without a port in Data Source, this stub picks 3306, unlike Oracle's easy connect
            // syntax, which defaults to 1521. The part after the slash becomes a database name,
            // not a service name.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
            {
                Server = host[0],
                Port = host.Length > 1 ? uint.Parse(host[1]) : 3306,
                Database = source.Length > 1 ? source[1] : "",
                UserID = given["User ID"].ToString(),
                Password = given["PassWord"].ToString()
            };
            Inner = new MySqlConnection(builder.ConnectionString);
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            Inner.Open();
            using (MySqlCommand mode = new MySqlCommand("set sql_mode=ORACLE", Inner))
                mode.ExecuteNonQuery();
        }

        public void Close() { Inner.Close(); }

        public OracleTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OracleTransaction(Inner.BeginTransaction(isolationLevel));
        }
    }

    public class OracleTransaction
    {
        internal readonly MySqlTransaction Inner;

        internal OracleTransaction(MySqlTransaction inner) { Inner = inner; }

        public void Commit() { Inner.Commit(); }

        public void Rollback() { Inner.Rollback(); }
    }

    public class OracleParameter
    {
        internal readonly MySqlParameter Inner;

        public OracleParameter(string parameterName, object obj)
        {
            Inner = new MySqlParameter(parameterName, obj);
        }

        public OracleParameter(string parameterName, OracleDbType type, int size, object obj, ParameterDirection direction)
        {
            // The OracleDbType argument is ignored here, and every parameter built this way
            // becomes a MySQL VarChar.
            Inner = new MySqlParameter(parameterName, MySqlDbType.VarChar, size) { Value = obj, Direction = direction };
        }

        /// <summary>After a procedure call, its output; a NULL output is DBNull.</summary>
        public object Value { get { return Inner.Value; } }
    }

    public class OracleCommand
    {
        public OracleCommand() { }

        public OracleCommand(string commandText) { CommandText = commandText; }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        public int ExecuteNonQuery()
        {
            using (MySqlCommand command = ToMySql())
                return OracleException.Wrap(command.ExecuteNonQuery);
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Oracle's OracleCommand.Dispose releases the
        /// command.
        /// </summary>
        public void Dispose() { }

        /// <summary>The SQL writes a bind as :name, MySqlConnector as @name.</summary>
        internal MySqlCommand ToMySql()
        {
            // This stub matches parameters to binds by name, whereas Oracle's OracleCommand binds
            // by position unless BindByName is set.
            MySqlCommand command = new MySqlCommand(CommandText, Connection.Inner, Transaction == null ? null : Transaction.Inner);
            command.CommandType = CommandType;
            foreach (OracleParameter parameter in Parameters)
            {
                if (command.CommandType == CommandType.Text)
                    command.CommandText = Regex.Replace(command.CommandText, ":" + parameter.Inner.ParameterName + @"\b", "@" + parameter.Inner.ParameterName);
                command.Parameters.Add(parameter.Inner);
            }
            return command;
        }
    }

    public class OracleDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            using (MySqlCommand command = SelectCommand.ToMySql())
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                return OracleException.Wrap(() => adapter.Fill(dataTable));
        }

        public void Dispose() { }
    }

    /// <summary>A database error, as the server reported it.</summary>
    public class OracleException : Exception
    {
        private OracleException(MySqlException inner) : base(inner.Message, inner) { }

        internal static T Wrap<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (MySqlException e)
            {
                throw new OracleException(e);
            }
        }
    }
}
