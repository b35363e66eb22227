/*
 * Records one failure message and its body through the spSoftwareExceptionFailure_Insert
 * procedure. The instance keeps a single connection, set from the constructor's connection string
 * or lazily from AzureDbConnection. It closes and disposes that connection after the insert,
 * whether or not the insert succeeds.
 */
using System;
using System.Data.SqlClient;
using Melmevo.WebData.Models;

namespace Melmevo.WebData.DataAccess
{
    public class SoftwareExceptionFailureDA
    {
        private SqlConnection sqlConnection;

        public SoftwareExceptionFailureDA()
        {
        }

        public SoftwareExceptionFailureDA(string connectionString)
        {
            sqlConnection = DbConnectionBase.GetConnection(connectionString);
        }

        private void SetConnection()
        {
            if (sqlConnection == null)
            {
                sqlConnection = new AzureDbConnection().Connection;
            } 
        }

        public int AddSoftwareExceptionFailure(string failureMessage, string messageBody)
        {
            SetConnection();
            sqlConnection.Open();
            var numRows = 0;

            try
            {


                var command = new SqlCommand
                {
                    Connection = sqlConnection,
                    CommandType = System.Data.CommandType.StoredProcedure,
                    CommandText = "spSoftwareExceptionFailure_Insert"
                };

                // The message body goes to the procedure's @Exception parameter.
                command.Parameters.AddWithValue("@FailureMessage", failureMessage);
                command.Parameters.AddWithValue("@Exception", messageBody);

                // Returns the row count that ExecuteNonQuery reports; if the call throws, the
                // finally block still closes the connection and the exception propagates.
                numRows = command.ExecuteNonQuery();
            }
            finally
            {
                sqlConnection.Close();
                sqlConnection.Dispose();
            }

            return numRows;
        }

    }
}
