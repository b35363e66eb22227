using System.Data.SqlClient;

namespace Melmevo.WebData.DataAccess
{
    /// <summary>
    /// Base of the named connections: each gives a new, unopened connection that the caller owns.
    /// </summary>
    public abstract class DbConnectionBase
    {
        public abstract SqlConnection Connection { get; }

        public static SqlConnection GetConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }
    }
}
