using System;
using System.Data;
using System.Reflection;
using System.Threading;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// One test at a time, as some count the server's sessions.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALLEREL.MES.Tests
{
    /// <summary>
    /// Tests on the sample plant of stubs/mesdb.sql, which stubs/mesdb.sh loads afresh. Each test
    /// works on serials of its own.
    /// </summary>
    public abstract class PlantTest
    {
        static PlantTest()
        {
            if (Environment.GetEnvironmentVariable("MES_CONNECTIONSTRING") == null)
                Environment.SetEnvironmentVariable("MES_CONNECTIONSTRING", "Data Source=127.0.0.1:3307/mes;User ID=MES_TEST;PassWord=mes_test;");
        }

        /// <summary>Reads rows for one value, a serial or a user, bound as :sn.</summary>
        protected static DataTable Query(string sql, string sn)
        {
            OracleConnection connection = new OracleConnection(Environment.GetEnvironmentVariable("MES_CONNECTIONSTRING"));
            connection.Open();
            OracleCommand command = new OracleCommand(sql, connection);
            command.Parameters.Add(new OracleParameter("sn", sn));
            DataTable table = new DataTable();
            new OracleDataAdapter(command).Fill(table);
            connection.Close();
            return table;
        }

        /// <summary>The server's sessions of the plant's user, this count's own included.</summary>
        protected static int Sessions()
        {
            return Convert.ToInt32(Query("select count(*) from information_schema.processlist where user = :sn", "MES_TEST").Rows[0][0]);
        }

        /// <summary>The connection that the helper's calls share.</summary>
        protected static OracleConnection SharedConnection(MESHelper mes)
        {
            return (OracleConnection)typeof(MESHelper).GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mes);
        }

        /// <summary>Lets the server drop the helper's shared connection, as its idle timeout does.</summary>
        protected static void DropSharedConnection(MESHelper mes)
        {
            new OracleCommand("set wait_timeout = 1", SharedConnection(mes)).ExecuteNonQuery();
            Thread.Sleep(2500);
        }
    }
}
