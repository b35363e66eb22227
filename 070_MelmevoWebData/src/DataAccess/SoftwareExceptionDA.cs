/*
 * Writes, counts and deletes logged software exceptions through stored procedures, using one
 * SqlConnection held per instance. The connection comes from a connection string given to the
 * constructor or, if there is none, lazily from AzureDbConnection in SetConnection, which each
 * public method calls before opening. CountSoftwareExceptions and AddSoftwareException close and
 * dispose the field when done but leave it non-null, so SetConnection will not replace it
 * afterwards.
 */
using Melmevo.WebData.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Melmevo.WebData.DataAccess
{
    public class SoftwareExceptionDA
    {
        private SqlConnection sqlConnection;

        public SoftwareExceptionDA()
        {
        }

        public SoftwareExceptionDA(string connectionString)
        {
            sqlConnection = DbConnectionBase.GetConnection(connectionString);
        }

        /// <summary>
        /// Fills the field only when it is null, so a connection set by the string constructor or
        /// by an earlier call is kept.
        /// </summary>
        private void SetConnection()
        {
            if (sqlConnection == null)
            {
                sqlConnection = new AzureDbConnection().Connection;
            }
        }

        public int CountSoftwareExceptions()
        {
            SetConnection();
            var cmd = sqlConnection.CreateCommand();
            cmd.CommandText = "reg.spSoftwareException_Count";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlParameter p = cmd.Parameters.Add("@HowMany", System.Data.SqlDbType.Int);
            // The procedure returns the count through this output parameter, whose Value is filled
            // in only after ExecuteNonQuery has run.
            p.Direction = System.Data.ParameterDirection.Output;
            sqlConnection.Open();
            cmd.ExecuteNonQuery();

            var result = Convert.ToInt32(p.Value); 
            sqlConnection.Close();
            sqlConnection.Dispose();

            return result;
        }

        /// <summary>
        /// Runs one insert per item on a single open connection with no transaction. If one insert
        /// throws, the earlier rows stay, and the exception reaches the caller after the finally
        /// block closes the connection. An empty list opens and closes the connection and returns
        /// 0.
        /// </summary>
        public int AddSoftwareException(List<SoftwareException> exceptions)
        {
            var numRows = 0;
            SetConnection();
            sqlConnection.Open();

            try
            {
                foreach (var e in exceptions)
                {
                    var command = new SqlCommand
                    {
                        Connection = sqlConnection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "spSoftwareException_Insert"
                    };

                    command.Parameters.AddWithValue("@DateTime", e.DateTime);
                    command.Parameters.AddWithValue("@SoftwareCode", e.SoftwareCode);
                    command.Parameters.AddWithValue("@VersionNumber", e.VersionNumber);
                    command.Parameters.AddWithValue("@OSName", e.OsName);
                    command.Parameters.AddWithValue("@OSVersion", e.OsVersion);
                    command.Parameters.AddWithValue("@Architecture", e.Architecture);
                    command.Parameters.AddWithValue("@Language", e.Language);
                    command.Parameters.AddWithValue("@Additional", e.Additional);
                    command.Parameters.AddWithValue("@Exception", e.Exception);
                    command.Parameters.AddWithValue("@ExceptionType", e.ExceptionType);
                    // ClassName and LineNumber are the only fields given a substitute for null:
                    // the text "null" and the text "0".
                    command.Parameters.AddWithValue("@ClassName", e.ClassName ?? "null");
                    command.Parameters.AddWithValue("@LineNumber", e.LineNumber ?? "0");
                    command.Parameters.AddWithValue("@ExceptionMessage", e.ExceptionMessage);
                    command.Parameters.AddWithValue("@IPAddress", e.IPAddress);

                    // Adds up what each insert reports; for example, three items whose inserts
                    // each affect one row return 3.
                    numRows += command.ExecuteNonQuery();
                }
            }
            finally
            {
                sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return numRows;
        }
        
        public void DeleteSoftwareExceptions()
        {
            SetConnection();
            sqlConnection.Open();

            try
            {
                var command = new SqlCommand
                {
                    Connection = sqlConnection,
                    CommandType = System.Data.CommandType.StoredProcedure,
                    CommandText = "reg.spSoftwareException_Delete"
                };
                command.ExecuteNonQuery();
            }
            finally
            {
                // This method closes the connection but does not dispose it.
                sqlConnection.Close();
            }
        }
    }
}
