/*
 * A WebClient whose every request gets the shared static Timeout in milliseconds, with a default
 * of ten seconds.
 */
using System;
using System.Net;

namespace Melmevo.Almanacs
{
    public class TimeoutWebClient : WebClient
    {
        public static int Timeout { get; set; } = 10000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = Timeout;
            return result;
        }
    }
}
