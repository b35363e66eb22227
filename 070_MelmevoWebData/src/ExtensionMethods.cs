using System;
using System.Data.SqlClient;

namespace Melmevo.WebData
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Maps a database NULL to an empty string, so callers never see null from a nullable
        /// column. A non-null column that is not a string type still throws from GetString.
        /// </summary>
        public static string SafeGetString(this SqlDataReader reader, int colIndex)
        {
            return !reader.IsDBNull(colIndex) ? reader.GetString(colIndex) : string.Empty;
        }


        /// <summary>
        /// This function anonymises an IP address by removing the last byte. 
        /// It also checks if the IP address is a known IP address, and if it is, it returns the IP address unchanged. 
        /// It has been marked as obsolete and should be replaced with Melmevo.Web.dll extension method.
        /// </summary>
        /// <exception cref="InvalidCastException"></exception>
        [Obsolete("Please use Melmevo.Web extension method instead.")]
        public static string AnonymizeIP(this string ipAddress)
        {
            var knownIps = new DataAccess.KnownIPAddressService().GetKnownIPAddresses();
            // Known addresses are returned unchanged, so this check has to run before the length
            // check. A known address that is not dotted-quad still passes through.
            if (knownIps.Exists(s => s == ipAddress))
                return ipAddress;

            var bytes = ipAddress?.Split('.');
            if (bytes == null || bytes.Length != 4)
                throw new InvalidCastException("Incorrect number of bytes in ipaddress");

            // Remove last byte
            bytes[3] = "0";
                    
            return string.Join(".", bytes);
        }
    }
}
