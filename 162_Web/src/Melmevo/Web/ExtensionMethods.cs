using System.Collections.Generic;
using System.Net;

namespace Melmevo.Web
{
    public static class ExtensionMethods
    {
        public static string AnonymizeIP(this string ipAddress, List<string> knownIPAddresses) 
        {
            if (knownIPAddresses != null)
            {
                if (knownIPAddresses.Exists(x => x == ipAddress))
                    return ipAddress;

            }

            if (!IPAddress.TryParse(ipAddress, out IPAddress ip))
                throw new System.InvalidCastException("Ivalid IP address");

            char seperator = ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? '.' : ':';
            int significantFragments = ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? 4 : 8;

            string[] bits = ipAddress.Split(seperator);
            if (bits == null || bits.Length != significantFragments)
                throw new System.InvalidCastException("Ivalid IP address");

            bits[significantFragments - 1] = "X";
            return string.Join(seperator.ToString(), bits);
        }
    }
}
