/*
 * Extends WebClient so every request it creates uses one static, process-wide timeout in
 * milliseconds, ten seconds by default.
 */
using System;
using System.Net;

namespace Melmevo.Almanac
{
    public class TimeoutWebClient : WebClient
    {
        public static int Timeout { get; set; } = 10000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var w = base.GetWebRequest(address);
            w.Timeout = Timeout;
            return w;
        }
    }
}
