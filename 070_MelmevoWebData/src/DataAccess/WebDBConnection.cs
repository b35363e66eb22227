/*
 * Three DbConnectionBase subclasses that differ only in which named connection string from the
 * application's configuration they pass to GetConnection: RegConnection, DevConnection or
 * AzureConnection.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace Melmevo.WebData.DataAccess
{
    public class WebDBConnection : DbConnectionBase
    {
        public override SqlConnection Connection
        {
            get
            {
                // If the name is missing from configuration, the indexer returns null and reading
                // ConnectionString throws NullReferenceException. Each read of the property looks
                // the string up again and calls GetConnection afresh.
                string connectionString = ConfigurationManager.ConnectionStrings["RegConnection"].ConnectionString;

                return GetConnection(connectionString);
            }
        }
    }
    public class DevDbConnection : DbConnectionBase
    {
        public override SqlConnection Connection
        {
            get
            {
                string connectionString = ConfigurationManager.ConnectionStrings["DevConnection"].ConnectionString;

                return GetConnection(connectionString);
            }
        }
    }
    public class AzureDbConnection : DbConnectionBase
    {
        public override SqlConnection Connection
        {
            get
            {
                string connectionString = ConfigurationManager.ConnectionStrings["AzureConnection"].ConnectionString;

                return GetConnection(connectionString);
            }
        }
    }
}
