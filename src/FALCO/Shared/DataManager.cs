/*
 * Each public method gets a SqlCommand from CreateCommand, which looks up the connection string by
 * the enum member's name, then runs it once and disposes command and connection together.
 * ExecuteScalar and the first ExecuteNonQuery take the database and no parameters; the second
 * ExecuteNonQuery and ExecuteDataset always use BOXLABELS, and only ExecuteDataset passes
 * parameters.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace FALCO.Shared
{
    /// <summary>
    /// Runs one command on a new connection, named after a DataBaseName member in the program's
    /// App.config, and closes it. Errors reach the caller.
    /// </summary>
    public class DataManager
    {
        public enum DataBaseName
        {
            SQL_DATABASE_EMPTY,
            BOXLABELS
        }

        private static SqlCommand CreateCommand(DataBaseName enmDataBase, CommandType cmdType, string strSQL, SqlParameter[] arrParams)
        {
            // The connection string is found by the member's name, so a member with no entry in
            // ConnectionStrings gives null from the indexer, and reading ConnectionString then
            // throws NullReferenceException.
            SqlCommand cmdCommand = new SqlCommand(strSQL, new SqlConnection(ConfigurationManager.ConnectionStrings[enmDataBase.ToString()].ConnectionString));
            cmdCommand.CommandType = cmdType;

            // A parameter whose Value stays null is sent as DEFAULT
            if (arrParams != null) cmdCommand.Parameters.AddRange(arrParams);

            return cmdCommand;
        }

        public static object ExecuteScalar(DataBaseName enmDataBase, CommandType cmdType, string strSQL)
        {
            using (SqlCommand cmdCommand = CreateCommand(enmDataBase, cmdType, strSQL, null))
            using (cmdCommand.Connection)
            {
                cmdCommand.Connection.Open();
                return cmdCommand.ExecuteScalar();
            }
        }

        public static int ExecuteNonQuery(DataBaseName enmDataBase, CommandType cmdType, string strSQL)
        {
            using (SqlCommand cmdCommand = CreateCommand(enmDataBase, cmdType, strSQL, null))
            using (cmdCommand.Connection)
            {
                cmdCommand.Connection.Open();
                return cmdCommand.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(CommandType cmdType, string strSQL)
        {
            return ExecuteNonQuery(DataBaseName.BOXLABELS, cmdType, strSQL);
        }

        public static DataSet ExecuteDataset(CommandType cmdType, string strSQL, params SqlParameter[] arrParams)
        {
            DataSet dtsData = new DataSet();

            using (SqlCommand cmdCommand = CreateCommand(DataBaseName.BOXLABELS, cmdType, strSQL, arrParams))
            using (cmdCommand.Connection)
            using (SqlDataAdapter adpData = new SqlDataAdapter(cmdCommand))
            {
                // Fill opens the closed connection itself and closes it again, so no Open call is
                // needed, and each result set becomes one table of the DataSet.
                adpData.Fill(dtsData);
            }

            return dtsData;
        }
    }
}
