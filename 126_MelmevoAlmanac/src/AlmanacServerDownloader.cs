/*
 * Builds almanac URLs for the own server: a path segment per constellation, with the date as a
 * yyyy-MM-dd query value, all under a configurable base address.
 */
using System;
using System.Globalization;

namespace Melmevo.Almanac
{
    public class AlmanacServerDownloader : AlmanacDownloader
    {
        public AlmanacServerDownloader()
        {
        }

        /// <summary>
        /// Read from AlmanacSettings on every access, falling back to the built-in address when the
        /// setting is absent.
        /// </summary>
        private string BaseUrl => AlmanacSettings.Get("AlmanacServerUrl", @"https://almanac-server.example/api/almanacs");

        public override string GPSDownloadUrl(System.DateTime almanacDate)
        {
            // For 2021-02-14 this gives base/gps?date=2021-02-14; invariant culture keeps the
            // Gregorian calendar and digits whatever the thread culture is.
            return String.Format(CultureInfo.InvariantCulture, "{0}/gps?date={1:yyyy-MM-dd}", BaseUrl, almanacDate);
        }

        public override string GlonassDownloadUrl(System.DateTime almanacDate)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}/glo?date={1:yyyy-MM-dd}", BaseUrl, almanacDate);
        }

        public override string GalileoDownloadUrl(System.DateTime almanacDate)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}/gal?date={1:yyyy-MM-dd}", BaseUrl, almanacDate);
        }

        public override string BeiDouDownloadUrl(System.DateTime almanacDate)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}/bds?date={1:yyyy-MM-dd}", BaseUrl, almanacDate);
        }

        public override string NavicDownloadUrl(System.DateTime almanacDate)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}/nav?date={1:yyyy-MM-dd}", BaseUrl, almanacDate);
        }
    }
}
