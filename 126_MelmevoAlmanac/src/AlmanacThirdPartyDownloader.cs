using System;

namespace Melmevo.Almanac
{
    /// <summary>
    /// Builds URLs for public agency servers; each constellation has its own host and naming.
    /// </summary>
    public class AlmanacThirdPartyDownloader : AlmanacDownloader
    {
        public AlmanacThirdPartyDownloader()
        {
        }

        public override string GPSDownloadUrl(DateTime almanacDate)
        {
            // US Coast Guard YUMA almanac, chosen by day of year, e.g. day 36 of 2017 gives
            // almanac=036&year=2017.
            return String.Format(AlmanacSettings.Get("GpsAlmanacUrl", @"http://www.navcen.uscg.gov/?Do=getAlmanac&almanac={0:000}&year={1:0000}&format=yuma"),
                almanacDate.DayOfYear, almanacDate.Year);
        }

        /// <summary>
        /// Generate a url for downloading a GLONASS almanac.
        /// </summary>
        /// <param name="almanacDate"></param>
        /// <returns></returns>
        public override string GlonassDownloadUrl(DateTime almanacDate)
        {
            // E.g. ftp://ftp.glonass-iac.ru/MCC/ALMANAC/2017/gg-24_170101.agl - up to 2008
            // E.g. ftp://ftp.glonass-iac.ru/MCC/ALMANAC/2015/Legacy_150106.agl - 2008 up to and including 2013
            // E.g. ftp://ftp.glonass-iac.ru/MCC/ALMANAC/2015/MCCJ_150106.agl - Sep 2013 onwards
            return string.Format(AlmanacSettings.Get("GlonassAlmanacUrl", @"ftp://ftp.glonass-iac.ru/MCC/ALMANAC/{0:0000}/{1}"), almanacDate.Year, 
                GetGlonassFileName(almanacDate));
        }

        public override string GalileoDownloadUrl(DateTime almanacDate)
        {
            // E.g. http://www.gsc-europa.eu/sites/default/files/sites/all/files/2016-01-31.xml
            return AlmanacSettings.Get("GalileoAlmanacUrl", @"https://www.gsc-europa.eu/sites/default/files/sites/all/files/") + GalileoFileName(almanacDate);
        }

        public override string BeiDouDownloadUrl(System.DateTime almanacDate)
        {
            // E.g. ftp://59.252.100.32/almanac/2017/tarc0370.17alc
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, AlmanacSettings.Get("BeiDouAlmanacUrl", @"ftp://59.252.100.32/almanac/{0:0000}/tarc{1:000}0.{2:yy}alc"),
                                almanacDate.Year, almanacDate.DayOfYear, almanacDate);
        }

        /// <summary>
        /// Generate a url for downloading a NavIC almanac.
        /// </summary>
        /// <param name="almanacDate"></param>
        /// <returns></returns>
        public override string NavicDownloadUrl(DateTime almanacDate)
        {
            // 2020 onwards -> https://isro.gov.in/IRNSS_PCAC/SVFLAG
            // 2015 to 2020 -> https://www.isro.gov.in/Spacecraft/irnss-definition-document
            // Unknown url -> https://www.isro.gov.in/irnss-programme/pnt-msgs-latest-yuma-alamanac.txt
            return null;
        }

        public static string GetGlonassFileName(DateTime almanacDate)
        {
            // sharetechnote.com says file converter chokes on legacy files.
            string fileFormatString;
            // File prefix depends on the year: gg-24 before 2009, Legacy up to 2013, MCCJ from
            // 2014.
            if (almanacDate.Year < 2009)    // GLONASS-M not operational before 2008
                fileFormatString = "gg-24_{0:00}{1:00}{2:00}.agl";
            else if (almanacDate.Year < 2014)  // Sept 2013 onwards 
                fileFormatString =  "Legacy_{0:00}{1:00}{2:00}.agl";
            else
                fileFormatString = "MCCJ_{0:00}{1:00}{2:00}.agl";
            // Two-digit year, e.g. 2015 gives "15", so 6 Jan 2015 gives MCCJ_150106.agl.
            var yr = string.Format(@"{0:0000}", almanacDate.Year).Substring(2, 2);

            return string.Format(fileFormatString, yr, string.Format(@"{0:00}", almanacDate.Month), string.Format(@"{0:00}", almanacDate.Day));
        }

        /// <summary>
        /// Generate a file name for downloading a galileo almanac.
        /// </summary>
        /// <param name="almanacDate"></param>
        /// <returns></returns>
        private string GalileoFileName(DateTime almanacDate)
        {
            return string.Format("{0:0000}-{1:00}-{2:00}.xml", almanacDate.Year, almanacDate.Month, almanacDate.Day);
        }
    }
}
