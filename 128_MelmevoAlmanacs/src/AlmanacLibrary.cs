/*
 * Resolves a local file path for an almanac of a given constellation and date. It returns a
 * verified local copy when one exists and otherwise downloads one through the injected
 * AlmanacDownloader. GetAlmanac clamps future dates to now and dispatches to a per-constellation
 * search. Each search walks back from the requested date: day by day for GPS, GLONASS and Galileo,
 * month by month for NavIC before its cutoff, and from fixed dates for early BeiDou. At each date
 * it checks the local file, then tries a download, and stops on success, on an attempt limit or at
 * the earliest date. Folder layout and file names depend on the storage option: LegacyDefault uses
 * one flat root with legacy names, while the other options use constellation and year subfolders
 * with yyyy-MM-dd names. A search returns null when its final candidate fails VerifyAlmanac.
 */
using Melmevo.Utilities;
using Melmevo.Web;
using System;
using System.IO;

using System.Linq;
using Melmevo.Gnss;


namespace Melmevo.Almanacs
{
    public enum AlmanacProvider
    {
        RLAlmanacServer,
        ThirdParty
    }

    /// <summary>
    /// Only the root folder, the flat layout and the SBAS location are affected by this choice.
    /// Default and LegacyDefault resolve to the same Documents root, but only LegacyDefault uses
    /// flat folders and legacy file names.
    /// </summary>
    public enum AlmanacLocalStorageOptions
    {
        /// <summary>
        /// Uses old legacy location
        /// </summary>
        Default,
        /// <summary>
        /// Uses the Almanacs folder in the user's temporary folder
        /// </summary>
        UserTemp,
        /// <summary>
        /// Uses <c> C:\Users\&lt;user&gt;\Documents\SatGen\Almanacs</c> path
        /// </summary>
        LegacyDefault,
        /// <summary>
        /// Downloads go under the user's application data folder (SatGen\Almanacs); the SBAS file, which is never
        /// downloaded, is read from the program's own folder
        /// </summary>
        AppDataAndProgramFiles
    }

    /// <summary>
    /// A class to automatically download many different almanac types and provide at a reliable local path for GPS simulator
    /// </summary>
    public class AlmanacLibrary
    {
        private readonly AlmanacProvider _almanacProvider;
        private readonly AlmanacDownloader _downloader;
        private readonly AlmanacLocalStorageOptions _localstorageoptions;

        [Obsolete]
        public AlmanacProvider AlmanacProvider => _almanacProvider;
        #region Constructor
        /// <summary>
        /// Only the root folder is created here; constellation and year subfolders are created
        /// lazily by each search. The downloader is stored without a check, so a null downloader
        /// fails only when a search reaches its first download step.
        /// </summary>
        public AlmanacLibrary(AlmanacDownloader almanacDownloader, AlmanacLocalStorageOptions localStorageOptions = AlmanacLocalStorageOptions.LegacyDefault)
        {
            _downloader = almanacDownloader;
            _localstorageoptions = localStorageOptions;
            if (!Directory.Exists(LocalRootFolder))
                Directory.CreateDirectory(LocalRootFolder);
        }
        #endregion

        /// <summary>
        /// Recomputed on every read from the current user's special folders. Every option other
        /// than UserTemp and AppDataAndProgramFiles, including Default, lands in the Documents
        /// branch.
        /// </summary>
        public string LocalRootFolder
        {
            get
            {
                if (_localstorageoptions == AlmanacLocalStorageOptions.UserTemp)
                    return Path.Combine(Path.GetTempPath(), "Almanacs");
                else if (_localstorageoptions == AlmanacLocalStorageOptions.AppDataAndProgramFiles)
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SatGen", "Almanacs");
                else
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SatGen", "Almanacs");
                      
            }
        }
        /// <summary>
        /// Four-digit year used as the innermost folder, e.g. 2024 for any date in 2024, so one
        /// folder holds a whole year of daily files.
        /// </summary>
        private string GetYearSubFolderName(DateTime almanacDate)
        {
            return $"{almanacDate.Year:0000}";
        }

        /// <summary>
        /// This pattern is shared by every Get*Folder method: LegacyDefault keeps all
        /// constellations together in the root and tells them apart only by file name. Every other
        /// option nests a short constellation name and the date's year below the root.
        /// </summary>
        public string GetGpsFolder(DateTime almanacdate)
        {
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
            {
                return LocalRootFolder;
            }
            else
            {
                //alamancs/gps/2024
                return Path.Combine(LocalRootFolder, ConstellationType.GPS.ToShortName(), GetYearSubFolderName(almanacdate));
            }
        }
        public string GetGlonassFolder(DateTime almanacdate)
        {
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
            {
                return LocalRootFolder;
            }
            else
            {
                //alamancs/glo/2024
                return Path.Combine(LocalRootFolder, ConstellationType.GLONASS.ToShortName(), GetYearSubFolderName(almanacdate));
            }
        }
        public string GetBeiDouFolder(DateTime almanacdate)
        {
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
            {
                return LocalRootFolder;
            }
            else
            {
                //alamancs/bds/2024
                return Path.Combine(LocalRootFolder, ConstellationType.BeiDou.ToShortName(), GetYearSubFolderName(almanacdate));
            }
        }
        
        public string GetGalileoFolder(DateTime almanacdate)
        {
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
            {
                return LocalRootFolder;
            }
            else
            {
                //alamancs/gal/2024
                return Path.Combine(LocalRootFolder, ConstellationType.Galileo.ToShortName(), GetYearSubFolderName(almanacdate));
            }
        }
        public string GetNavicFolder(DateTime almanacdate)
        {
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
            {
                return LocalRootFolder;
            }
            else
            {
                //alamancs/nav/2024
                return Path.Combine(LocalRootFolder, ConstellationType.NavIC.ToShortName(), GetYearSubFolderName(almanacdate));
            }
        }
        /// <summary>
        /// SBAS has no year level because it is a single fixed file. Under AppDataAndProgramFiles
        /// it lives in the application's base directory rather than under LocalRootFolder, so it is
        /// shipped with the program and not downloaded.
        /// </summary>
        public string GetSbasFolder()
        {
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
            {
                return LocalRootFolder;
            }
            else if (_localstorageoptions == AlmanacLocalStorageOptions.AppDataAndProgramFiles)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                //alamancs/sbas
                return Path.Combine(LocalRootFolder, ConstellationType.SBAS.ToShortName());
            }
        }
        /// <summary>
        /// Legacy names use year and day of year; other options use the calendar date. For example,
        /// 2024-02-05 gives 2024-036.alm in legacy mode and 2024-02-05.alm otherwise.
        /// </summary>
        private string GetGPSLocalFileName(DateTime almanacDate)
        {
            string filename;
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
                filename = string.Format("{0:0000}-{1:000}", almanacDate.Year, almanacDate.DayOfYear);
            else
                filename = GetFileDateFormat(almanacDate);

            return $"{filename}.alm";
        }
        /// <summary>
        /// In legacy mode the local GLONASS name is the remote file name from
        /// AlmanacThirdPartyDownloader, e.g. MCCT_240205.agl for 2024-02-05; otherwise it is
        /// 2024-02-05.agl.
        /// </summary>
        private string GetGlonassLocalFileName(DateTime almanacDate)
        {
            if(_localstorageoptions==AlmanacLocalStorageOptions.LegacyDefault)
            return AlmanacThirdPartyDownloader.GetGlonassFileName(almanacDate);
            else
            return GetFileDateFormat(almanacDate)+".agl";
        }
        /// <summary>
        /// For 2024-02-05 this gives BDS_20240205.alm in legacy mode and 2024-02-05.alm otherwise.
        /// </summary>
        private string GetBeidouLocalFileName(DateTime almanacDate)
        {
            string filename;
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
                filename = string.Format("BDS_{0:0000}{1:00}{2:00}", almanacDate.Year, almanacDate.Month, almanacDate.Day);
            else
                filename = GetFileDateFormat(almanacDate);

            return $"{filename}.alm";
        }
        /// <summary>
        /// Galileo has no legacy-specific name, so 2024-02-05 always maps to 2024-02-05.xml and
        /// only the folder depends on the storage option.
        /// </summary>
        private string GetGalileoLocalFileName(DateTime almanacDate)
        {
            return GetFileDateFormat(almanacDate) + ".xml";
        }
        /// <summary>
        /// For 2024-02-05 this gives NAV_2024-036.alm in legacy mode and 2024-02-05.alm otherwise.
        /// </summary>
        private string GetNavicLocalFileName(DateTime almanacDate)
        {
            string filename;
            if (_localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault)
                filename = $"NAV_{almanacDate.Year:0000}-{almanacDate.DayOfYear:000}";
            else
                filename = GetFileDateFormat(almanacDate);

            return $"{filename}.alm";
        }
        private string GetSbasLocalFileName()
        {
            return "Almanac.sbas";
        }
        /// <summary>
        /// Returns a full path to a file that passed VerifyAlmanac, or null when none could be
        /// found or fetched. A future almanacTime is pulled back to the current UTC time unless
        /// omitFutureDateCheck is set. forceDownload skips the local-file check at each date so
        /// every tried date goes to the network; SBAS ignores it.
        /// </summary>
        public string GetAlmanac(ConstellationType constellationType, DateTime almanacTime, bool forceDownload = false, bool omitFutureDateCheck = false)
        {
            if (!omitFutureDateCheck && almanacTime > DateTime.UtcNow)
                almanacTime = DateTime.UtcNow;

            string fileName;
            switch (constellationType)
            {
                case ConstellationType.GPS:
                    fileName = GetGpsAlmanac(almanacTime, forceDownload);
                    break;
                case ConstellationType.GLONASS:
                    fileName = GetGlonassAlmanac(almanacTime, forceDownload);
                    break;
                case ConstellationType.BeiDou:
                    fileName = GetBeiDouAlmanac(almanacTime, forceDownload);
                    break;
                case ConstellationType.Galileo:
                    fileName = GetGalileoAlmanac(almanacTime, forceDownload);
                    break;
                case ConstellationType.NavIC:
                    fileName = GetNavicAlmanac(almanacTime, forceDownload);
                    break;
                case ConstellationType.SBAS:
                    fileName = GetSbasAlmanac(almanacTime);
                    break;
                default:
                    // Any enum value without a case here, for example one added to
                    // ConstellationType later, throws instead of returning null.
                    throw new ArgumentException("Unsupported constellation type " + constellationType.ToLongName(), "constellationType");
            }
            return fileName;
        }

        /// <summary>
        /// Requests on or after this date use their own date for BeiDou; earlier requests are
        /// mapped to fixed almanac dates by GetBeidouAlmanacDate.
        /// </summary>
        private readonly DateTime beidoufrequentafter = new(2017, 4, 1);//frequently updated after
        /// <summary>
        /// Before this date a NavIC request is snapped to the first day of its month, so only
        /// monthly files are tried.
        /// </summary>
        private readonly DateTime navicfrequentafter = new(2029, 9, 1);//frequently updated after

        /// <summary>
        /// These dates serve as a floor for a clamped request and as the lower bound of each
        /// backward search loop.
        /// </summary>
        private static readonly DateTime firstGpsDate = new DateTime(1998, 1, 15);
        private static readonly DateTime firstGlonassDate = new DateTime(2005, 1, 1);
        private static readonly DateTime firstGalileoDate = new DateTime(2016, 1, 5);
        private static readonly DateTime firstNavicDate = new DateTime(2020, 2, 1);

        /// <summary>
        /// Trace: a request for 2024-02-05 checks the local 2024-02-05 file first. If that is
        /// missing and the download fails, the search moves to 2024-02-04, and so on. A request
        /// before 1998-01-15 starts at that date. The loop stops at the first verified or
        /// downloaded file, or after the fourth failed download, because the counter then reaches
        /// 4, which exceeds 3.
        /// </summary>
        private string GetGpsAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            if (almanacTime < firstGpsDate)
                almanacTime = firstGpsDate;

            string localAlmanacFullPath = null;
            int downloadAttempts = 0;
            for (DateTime testalmdate = almanacTime; testalmdate >= firstGpsDate; testalmdate -= TimeSpan.FromDays(1)) 
            {
                //Always test for presence of almanac locally following most recent date
                string folder = this.GetGpsFolder(testalmdate);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string localAlmanacName = GetGPSLocalFileName(testalmdate);
                localAlmanacFullPath = Path.Combine(folder, localAlmanacName);
                // The local check here uses the tried date, while the GLONASS, Galileo and NavIC
                // loops pass the requested time; VerifyAlmanac is called with both forms.
                if (!forceDownload && VerifyAlmanac(localAlmanacFullPath, ConstellationType.GPS, testalmdate))
                    break;

                string downloadUrl = _downloader.GPSDownloadUrl(testalmdate);
                if (_downloader.DownloadAlmanac(downloadUrl, localAlmanacFullPath, almanacTime, ConstellationType.GPS, out _))
                    break;

                //Don't exit early if download fails.  Instead, downgrade date until any extant almanac found.            
                if (++downloadAttempts > 3)
                    break;
            }
            
            // After a success, the path is the file that was found or downloaded. When the
            // attempts run out, it is the last date tried, whose file DownloadAlmanac has deleted
            // unless the write itself failed, so null is returned.
            if (!VerifyAlmanac(localAlmanacFullPath, ConstellationType.GPS, almanacTime))
                return null;

            return localAlmanacFullPath;
        }

        /// <summary>
        /// Same backward day-by-day search as GPS, but it allows up to 11 failed downloads before
        /// giving up, since the counter must exceed 10.
        /// </summary>
        private string GetGlonassAlmanac(DateTime almanacTime, bool forceDownload = false)
        {

            if (almanacTime < firstGlonassDate)
                almanacTime = firstGlonassDate;

            string localAlmanacFullPath = null;
            int downloadAttempts = 0;
            for (DateTime testalmdate = almanacTime; testalmdate >= firstGlonassDate; testalmdate -= TimeSpan.FromDays(1))
            {
                //Always test for presence of almanac locally following most recent date
                string folder = this.GetGlonassFolder(testalmdate);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string localAlmanacName = GetGlonassLocalFileName(testalmdate);
                localAlmanacFullPath = Path.Combine(folder, localAlmanacName);
                if (!forceDownload && VerifyAlmanac(localAlmanacFullPath, ConstellationType.GLONASS, almanacTime))
                    break;

                string downloadUrl = _downloader.GlonassDownloadUrl(testalmdate);
                if (_downloader.DownloadAlmanac(downloadUrl, localAlmanacFullPath, almanacTime, ConstellationType.GLONASS, out _))
                    break;

                //Don't exit early if download fails.  Instead, downgrade date until any extant almanac found.
                if (++downloadAttempts > 10)
                    break;
            }

            if (!VerifyAlmanac(localAlmanacFullPath, ConstellationType.GLONASS, almanacTime))
                return null;

            return localAlmanacFullPath;
        }

        /// <summary>
        /// Starts at the mapped date and tries at most 14 consecutive days going back, with every
        /// BeiDou URL at each date. A local hit returns at once, and a download success leaves the
        /// loop and goes through the final verification.
        /// </summary>
        private string GetBeiDouAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            string localAlmanacFullPath = null;
            DateTime testalmdate = GetBeidouAlmanacDate(almanacTime);

            // Only dates less than 14 days before the mapped almanac date are tried, with no attempt
            // counter. For a fixed early date, e.g. 2014-09-12 for a 2015 request, the search starts
            // at that fixed date.
            while (testalmdate.AddDays(14).CompareTo(GetBeidouAlmanacDate(almanacTime)) > 0)
            {
                //Always test for presence of almanac locally following most recent date
                string folder = this.GetBeiDouFolder(testalmdate);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string localAlmanacName = GetBeidouLocalFileName(testalmdate);
                localAlmanacFullPath = Path.Combine(folder, localAlmanacName);
                if (!forceDownload && VerifyAlmanac(localAlmanacFullPath, ConstellationType.BeiDou, almanacTime))
                    return localAlmanacFullPath;

                //Beidou requires 2 files - have to try both. 

                bool success = false;
                // All URLs for one date write to the same local path, so a later URL is tried only
                // after the earlier one's failed file has been deleted.
                foreach (string downloadUrl in _downloader.BeiDouDownloadUrls(testalmdate))
                {
                    var credentials = default(NetworkCredential);

                    // URLs containing this marker get a fixed credential pair; all others pass
                    // null, leaving DownloadAlmanac's proxy logic to decide the credentials.
                    if (downloadUrl.Contains("tarc"))
                        credentials = new NetworkCredential("pub", "tarc");

                    success = _downloader.DownloadAlmanac(downloadUrl, localAlmanacFullPath, testalmdate, ConstellationType.BeiDou, out _, credentials);
                    if (success)
                        break;
                }
                if (success)
                    break;

                testalmdate -= TimeSpan.FromDays(1);
            }

            if (!VerifyAlmanac(localAlmanacFullPath, ConstellationType.BeiDou, almanacTime))
                return null;

            return localAlmanacFullPath;
        }

        /// <summary>
        /// Requests on or after 2017-04-01 keep their date. Earlier requests map to fixed dates,
        /// for example 2015-03-01 becomes 2014-09-12 and 2016-08-01 becomes 2017-04-01, which is
        /// later than the request.
        /// </summary>
        private DateTime GetBeidouAlmanacDate(DateTime almanacTime)
        {
            if (almanacTime.CompareTo(beidoufrequentafter) >= 0)
                return almanacTime;

            if (almanacTime < new DateTime(2015, 06, 01))
                return new DateTime(2014, 9, 12);
            else if (almanacTime < new DateTime(2016, 06, 01))
                return new DateTime(2015, 6, 10);
            else if (almanacTime < beidoufrequentafter)
                return beidoufrequentafter;

            return new DateTime(2019, 3, 26);

        }
        /// <summary>
        /// For example, 2024-03-15 becomes 2024-03-01, and any date before 2020-02-01 becomes
        /// 2020-02-01. Dates on or after the cutoff pass through unchanged.
        /// </summary>
        private DateTime GetNavicAlmanacDate(DateTime almanacTime)
        {
            if (almanacTime.CompareTo(navicfrequentafter) >= 0)
                return almanacTime;

            if (almanacTime < firstNavicDate)
                almanacTime = firstNavicDate;
            return new DateTime(almanacTime.Year, almanacTime.Month, 1);
        }

        private string GetGalileoAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            // start at the first Galileo date if given date is before this
            if (almanacTime < firstGalileoDate)
                almanacTime = firstGalileoDate;

            string localAlmanacFullPath = null;
            int downloadAttempts = 0;
            for (DateTime testalmdate = almanacTime; testalmdate >= firstGalileoDate; testalmdate -= TimeSpan.FromDays(1))
            {
                //Always test for presence of almanac locally following most recent date
                string folder = this.GetGalileoFolder(testalmdate);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string localAlmanacName = GetGalileoLocalFileName(testalmdate);
                localAlmanacFullPath = Path.Combine(folder, localAlmanacName);
                if (!forceDownload && VerifyAlmanac(localAlmanacFullPath, ConstellationType.Galileo, almanacTime))
                    break;

                string downloadUrl = _downloader.GalileoDownloadUrl(testalmdate);
                if (_downloader.DownloadAlmanac(downloadUrl, localAlmanacFullPath, almanacTime, ConstellationType.Galileo, out _))
                    break;                   

                //Don't exit early if download fails.  Instead, downgrade date until any extant almanac found.
                if (++downloadAttempts > 10)
                    break;
            }

            if (!VerifyAlmanac(localAlmanacFullPath, ConstellationType.Galileo, almanacTime))
                return null;

            return localAlmanacFullPath;
        }
        /// <summary>
        /// Before the cutoff, the one-day decrement combined with the snap to a month start steps
        /// back a whole month per iteration. It gives up after 6 failed downloads, so at most six
        /// months are tried.
        /// </summary>
        private string GetNavicAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            string localAlmanacFullPath = null;
            almanacTime = GetNavicAlmanacDate(almanacTime);

            int downloadAttempts = 0;
            for (DateTime testalmdate = almanacTime; testalmdate >= firstNavicDate; testalmdate -= TimeSpan.FromDays(1))
            {
                // Trace: starting from 2024-03-01, the loop decrement gives 2024-02-29, which this
                // line snaps to 2024-02-01, the next month to try.
                testalmdate = GetNavicAlmanacDate(testalmdate);

                //Always test for presence of almanac locally following most recent date
                string folder = this.GetNavicFolder(testalmdate);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string localAlmanacName = GetNavicLocalFileName(testalmdate);
                localAlmanacFullPath = Path.Combine(folder, localAlmanacName);
                if (!forceDownload && VerifyAlmanac(localAlmanacFullPath, ConstellationType.NavIC, almanacTime))
                    break;

                // A downloader may return null here, in which case DownloadAlmanac fails
                // immediately and only files already on disk can satisfy the search.
                string url = _downloader.NavicDownloadUrl(testalmdate);

                if (_downloader.DownloadAlmanac(url, localAlmanacFullPath, almanacTime, ConstellationType.NavIC, out _))
                    break;

                //Don't exit early if download fails.  Instead, downgrade date until any extant almanac found.
                if (++downloadAttempts > 5)
                    break;
            }

            if (!VerifyAlmanac(localAlmanacFullPath, ConstellationType.NavIC, almanacTime))
                return null;

            return localAlmanacFullPath;
        }

        /// <summary>
        /// SBAS is never downloaded: the result depends only on whether the fixed file in the SBAS
        /// folder passes verification.
        /// </summary>
        private string GetSbasAlmanac(DateTime almanacTime)
        {
            string folder = this.GetSbasFolder();
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            string localAlmanacName = GetSbasLocalFileName();
            string localAlmanacFullPath = Path.Combine(folder, localAlmanacName);

            if (!VerifyAlmanac(localAlmanacFullPath, ConstellationType.SBAS, almanacTime))
                return null;

            return localAlmanacFullPath;
        }
        /// <summary>
        /// Check the content and size of an almanac to ensure it is likely to be a valid almanac for SatGen
        /// </summary>
        /// <param name="almanacPath">File path to the almanac</param>
        /// <returns>True if the file is valid, false if the file is null, an empty almanac or 'Not Found'</returns>
        public static bool VerifyAlmanac(string almanacPath, ConstellationType constellationType, DateTime almanacTime)
        {
            try
            {
                if (!File.Exists(almanacPath) || (new FileInfo(almanacPath).Length < 100) ||
                    File.ReadAllText(almanacPath).Contains("error", StringComparison.OrdinalIgnoreCase)) return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Zero-padded calendar date used for non-legacy file names, e.g. 2024-02-05; the result is
        /// locale-independent for these numeric fields.
        /// </summary>
        public string GetFileDateFormat(DateTime alamanacDate)
        {
            return $"{alamanacDate.Year:0000}-{alamanacDate.Month:00}-{alamanacDate.Day:00}";
        }
    }
}
