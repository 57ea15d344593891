using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace RALLEREL.MES.Tests
{
    /// <summary>
    /// Tests on the sample plant of stubs/mesdb.sql, which stubs/mesdb.sh loads afresh. Each test
    /// works on serials of its own, so that the test classes may run side by side.
    /// </summary>
    public abstract class PlantTest
    {
        static PlantTest()
        {
            if (Environment.GetEnvironmentVariable("MES_CONNECTIONSTRING") == null)
                Environment.SetEnvironmentVariable("MES_CONNECTIONSTRING", "Data Source=127.0.0.1:3307/mes;User ID=MES_TEST;PassWord=mes_test;");
        }

        /// <summary>Reads the plant's rows for one serial, bound as :sn.</summary>
        protected static DataTable Query(string sql, string sn)
        {
            OracleConnection connection = new OracleConnection(Environment.GetEnvironmentVariable("MES_CONNECTIONSTRING"));
            connection.Open();
            OracleCommand command = new OracleCommand(sql, connection);
            command.Parameters.Add(new OracleParameter("sn", sn));
            DataTable table = new DataTable();
            new OracleDataAdapter(command).Fill(table);
            return table;
        }
    }
}
