/*
 * Masks the last part of an IP address string unless that address is in a list of known addresses.
 * IPv6 written with "::" is first expanded to all eight groups, so the real last group is the one
 * masked.
 */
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

            // "fe80::1" expands to "fe80:0:0:0:0:0:0:1" and ends as "fe80:0:0:0:0:0:0:X";
            // uncompressed IPv6 is split as written.
            string source = significantFragments == 8 && ipAddress.Contains("::") ? ExpandIPv6(ip) : ipAddress;
            string[] bits = source.Split(seperator);
            if (bits == null || bits.Length != significantFragments)
                throw new System.InvalidCastException("Ivalid IP address");

            bits[significantFragments - 1] = "X";
            return string.Join(seperator.ToString(), bits);
        }

        private static string ExpandIPv6(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            string[] groups = new string[8];
            for (int i = 0; i < 8; i++)
                groups[i] = ((b[2 * i] << 8) | b[2 * i + 1]).ToString("x");
            return string.Join(":", groups);
        }
    }
}
