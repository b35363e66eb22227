/*
 * Builds URLs for public almanac sources. Each base comes from an AlmanacSettings key with a
 * default, and the tail is built from the date, either as day of year or as a calendar date. The
 * GLONASS file name depends on the date's era. That name is public and static because
 * AlmanacLibrary reuses it for legacy local file names. BeiDou offers two candidate files per
 * date, which the search tries in order. NavIC returns null, so with this downloader NavIC
 * almanacs can only come from files already on disk.
 */
using System;
using System.Collections.Generic;
using Melmevo.Gnss;
using Melmevo.Web;

namespace Melmevo.Almanacs
{
    /// <summary>
    /// Derived class for downloading almanacs from 3rd-party servers e.g.  navcen etc
    /// </summary>

    public class AlmanacThirdPartyDownloader : AlmanacDownloader
    {

        #region Constructor       
        public AlmanacThirdPartyDownloader() : base()
        {
        }
        #endregion
        public override string GPSDownloadUrl(DateTime almanacDate)
        {
            // For 2024-02-05 the path tail is /2024/Yuma/036.alm, using the three-digit day of
            // year.
            return $"{AlmanacSettings.Get("GpsAlmanacUrl", "https://www.navcen.uscg.gov/sites/default/files/gps/almanac")}/{almanacDate.Year:0000}/Yuma/{almanacDate.DayOfYear:000}.alm";
        }
        public override string GlonassDownloadUrl(DateTime almanacDate)
        {
            return $"{AlmanacSettings.Get("GlonassAlmanacUrl", "ftp://ftp.glonass-iac.ru/MCC/ALMANAC")}/{almanacDate.Year:0000}/{GetGlonassFileName(almanacDate)}";
        }
        public override string GalileoDownloadUrl(DateTime almanacDate)
        {
            return $"{AlmanacSettings.Get("GalileoAlmanacUrl", "https://www.gsc-europa.eu/sites/default/files/sites/all/files")}/{GalileoFileName(almanacDate)}";
        }
        public override List<string> BeiDouDownloadUrls(DateTime almanacDate)
        {
            // Both candidates use the same base setting and differ only in file prefix. For
            // 2024-02-05 they end in tarc0360.24alc and conv0360.24alc, built from the day of year
            // and the two-digit year.
            List<string> urls = new List<string>()
            {
               FormattableString.Invariant($"{AlmanacSettings.Get("BeiDouAlmanacUrl", "ftp://ftp2.csno-tarc.cn/almanac")}/{almanacDate.Year:0000}/tarc{almanacDate.DayOfYear:000}0.{almanacDate:yy}alc"),
               FormattableString.Invariant($"{AlmanacSettings.Get("BeiDouAlmanacUrl", "ftp://ftp2.csno-tarc.cn/almanac")}/{almanacDate.Year:0000}/conv{almanacDate.DayOfYear:000}0.{almanacDate:yy}alc")
            };
            return urls;
        }
        public override string NavicDownloadUrl(DateTime almanacDate)
        {
            return null;//Need to sign into IRSDC NavIC portal to access almanacs there
        }

        /// <summary>
        /// The prefix is chosen by era: before 2009, 2009 to 2013, from 2014 until 2021-08-13, and
        /// from 2021-08-14 on. The name then adds a two-digit year, month and day, so 2021-08-13
        /// gives MCCJ_210813.agl and 2021-08-14 gives MCCT_210814.agl.
        /// </summary>
        public static  string GetGlonassFileName(DateTime almanacDate)
        {
            string protoform;
            if (almanacDate.Year < 2009)
                protoform = "gg-24_{0:00}{1:00}{2:00}.agl";
            else if (almanacDate.Year < 2014)
                protoform = "Legacy_{0:00}{1:00}{2:00}.agl";
            else if (almanacDate.CompareTo(new DateTime(2021, 8, 14)) < 0)
                protoform = "MCCJ_{0:00}{1:00}{2:00}.agl";
            else
                protoform = "MCCT_{0:00}{1:00}{2:00}.agl";

            // Takes the last two digits of the four-digit padded year, e.g. "24" from "2024".
            var yr = $"{almanacDate.Year:0000}".Substring(2, 2);
            return string.Format(protoform, yr, $"{almanacDate.Month:00}", $"{almanacDate.Day:00}");
        }

        private string GalileoFileName(DateTime almanacDate)
        {
            return $"{almanacDate.Year:0000}-{almanacDate.Month:00}-{almanacDate.Day:00}.xml";
        }
    }
}
