/*
 * Reads the first column of every row of the KnownIPAddresses table once and caches the result in
 * a static list shared by all instances, so later calls return that same list object without
 * querying again. ApplyFakeIPAddresses overwrites the cache directly, and while the cache holds a
 * non-null list the database is not read.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Melmevo.WebData.DataAccess
{
    public class KnownIPAddressService
    {
        /// <summary>
        /// Null means not loaded yet; passing null to ApplyFakeIPAddresses puts the cache back into
        /// that state, so the next call reads the table again.
        /// </summary>
        private static List<string> _knownIpAddresses = null;

        public List<string> GetKnownIPAddresses()
        {
            if (_knownIpAddresses == null)
            {
                _knownIpAddresses = GetFromDB();
            }

            return _knownIpAddresses;
        }

        public static void ApplyFakeIPAddresses(List<string> fakeList)
        {
            _knownIpAddresses = fakeList;
        }

        private List<string> GetFromDB()
        {
            var knownIps = new List<string>();
            var objConn = new WebDBConnection().Connection;
            objConn.Open();
            try
            {
                SqlCommand objCmd = new SqlCommand
                {
                    Connection = objConn,
                    CommandType = System.Data.CommandType.Text,
                    CommandText = "SELECT * FROM KnownIPAddresses"

                };

                SqlDataReader reader = objCmd.ExecuteReader();
                while (reader.Read())
                {
                    knownIps.Add(reader[0].ToString());
                }
                reader.Close();
            }
            finally
            {
                objConn.Close();
                objConn.Dispose();
            }


            return knownIps;
        }
    }
}
