/*
 * Finds a local almanac file for a constellation and date, downloading it when needed, and returns
 * its path or null. GetAlmanac routes the request to one search routine per constellation. Each
 * routine walks back from the requested date and builds a folder and file name from the storage
 * option. It accepts a file already on disk that passes VerifyAlmanac, and otherwise has the
 * downloader chosen in the constructor fetch that date's URL. The provider, downloader and storage
 * option are fixed at construction and are the only instance state.
 */
using Melmevo.Gnss;
using Melmevo.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Melmevo.Almanac
{
    public class AlmanacLibrary
    {
        private readonly AlmanacProvider _almanacProvider;
        private readonly AlmanacDownloader _downloader;
        private readonly AlmanacLocalStorageOptions _localstorageoptions;

        /// <summary>
        /// Earliest dates searched for each constellation; a search loop ends once its date steps
        /// below these.
        /// </summary>
        private static readonly System.DateTime firstGpsDate = new System.DateTime(1998, 1, 15);
        private static readonly System.DateTime firstGlonassDate = new System.DateTime(2005, 1, 1);
        private static readonly System.DateTime firstGalileoDate = new System.DateTime(2016, 1, 5);
        /// <summary>
        /// From this date on, BeiDou requests keep their own date; earlier requests map to fixed
        /// dates in GetBeidouAlmanacDate.
        /// </summary>
        private readonly System.DateTime beidoufrequentafter = new System.DateTime(2017, 4, 1);
        /// <summary>
        /// Before this date, NavIC dates snap to the first of their month in GetNavicAlmanacDate.
        /// </summary>
        private readonly System.DateTime navicfrequentafter = new System.DateTime(2029, 9, 1);
        private static readonly System.DateTime firstNavicDate = new System.DateTime(2020, 2, 1);

        /// <summary>
        /// MelmevoServer has the same value as RLAlmanacServer, so both select the server
        /// downloader, and any other provider gets the third-party one. The root folder is created
        /// up front, so later searches only create subfolders.
        /// </summary>
        public AlmanacLibrary(AlmanacProvider almanacProvider, AlmanacLocalStorageOptions localStorageOptions = AlmanacLocalStorageOptions.LegacyDefault)
        {
            _almanacProvider = almanacProvider;
            if (almanacProvider == AlmanacProvider.RLAlmanacServer)
                _downloader = new AlmanacServerDownloader();
            else
                _downloader = new AlmanacThirdPartyDownloader();
            _localstorageoptions = localStorageOptions;
            if (!Directory.Exists(LocalRootFolder))
                Directory.CreateDirectory(LocalRootFolder);
        }

        public AlmanacProvider AlmanacProvider => _almanacProvider;

        public string LocalRootFolder
        {
            // UserTemp uses the temp path, and LocalAppDataFolder uses local application data.
            // Default and LegacyDefault both fall through to the documents folder. The latter two
            // roots add the same two-level subfolder.
            get => _localstorageoptions == AlmanacLocalStorageOptions.UserTemp ? Path.Combine(Path.GetTempPath(), "Almanacs") : Path.Combine(Environment.GetFolderPath(_localstorageoptions == AlmanacLocalStorageOptions.LocalAppDataFolder ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.MyDocuments), @"SatGen", "Almanacs");
        }

        private string GetYearSubFolderName(DateTime almanacDate)
        {
            return String.Format(@"{0:0000}", almanacDate.Year);
        }

        public string GetGpsFolder(System.DateTime almanacdate)
        {
            // LegacyDefault keeps every constellation flat in the root; the other options add the
            // constellation short name and the four-digit year, so a 2021 date gives root/<short
            // name>/2021.
            return _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? LocalRootFolder : Path.Combine(LocalRootFolder, ConstellationType.GPS.ToShortName(), GetYearSubFolderName(almanacdate));
        }

        public string GetGlonassFolder(System.DateTime almanacdate)
        {
            return _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? LocalRootFolder : Path.Combine(LocalRootFolder, ConstellationType.Glonass.ToShortName(), GetYearSubFolderName(almanacdate));
        }

        public string GetBeiDouFolder(System.DateTime almanacdate)
        {
            return _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? LocalRootFolder : Path.Combine(LocalRootFolder, ConstellationType.BeiDou.ToShortName(), GetYearSubFolderName(almanacdate));
        }

        public string GetGalileoFolder(System.DateTime almanacdate)
        {
            return _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? LocalRootFolder : Path.Combine(LocalRootFolder, ConstellationType.Galileo.ToShortName(), GetYearSubFolderName(almanacdate));
        }

        public string GetNavicFolder(System.DateTime almanacdate)
        {
            return _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? LocalRootFolder : Path.Combine(LocalRootFolder, ConstellationType.NavIC.ToShortName(), GetYearSubFolderName(almanacdate));
        }

        /// <summary>
        /// For 2021-02-14, GPS gives 2021-045.alm under LegacyDefault (day of year) and
        /// 2021-02-14.alm otherwise. The legacy prefixes and extensions keep each constellation's
        /// names distinct in the shared flat folder.
        /// </summary>
        private string GetGPSLocalFileName(System.DateTime almanacDate)
        {
            return String.Format("{0}.alm", _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? String.Format(@"{0}-{1:000}", almanacDate.Year, almanacDate.DayOfYear) : GetFileDateFormat(almanacDate));
        }

        private String GetGlonassLocalFileName(System.DateTime almanacDate)
        {
            // Legacy GLONASS files reuse the third-party download name; otherwise the name is the
            // ISO date with .agl.
            return _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? AlmanacThirdPartyDownloader.GetGlonassFileName(almanacDate) : String.Format("{0}.agl", GetFileDateFormat(almanacDate));
        }

        private String GetBeidouLocalFileName(System.DateTime almanacDate)
        {
            // Legacy example: 2021-02-14 gives BDS_20210214.alm.
            return String.Format("{0}.alm", _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? String.Format(@"BDS_{0}{1:00}{2:00}", almanacDate.Year, almanacDate.Month, almanacDate.Day) : GetFileDateFormat(almanacDate));
        }

        private String GetGalileoLocalFileName(System.DateTime almanacDate)
        {
            // Galileo uses the same ISO-date .xml name under every storage option.
            return String.Format("{0}.xml", GetFileDateFormat(almanacDate));
        }

        private String GetNavicLocalFileName(System.DateTime almanacDate)
        {
            // Legacy example: 2021-02-14 gives NAV_2021-045.alm.
            return String.Format("{0}.alm", _localstorageoptions == AlmanacLocalStorageOptions.LegacyDefault ? String.Format(@"NAV_{0}-{1:000}", almanacDate.Year, almanacDate.DayOfYear) : GetFileDateFormat(almanacDate));
        }

        /// <summary>
        /// A future time is clamped to the current UTC time unless omitFutureDateCheck is set.
        /// forceDownload skips the local check, so each date tried is fetched again.
        /// </summary>
        public string GetAlmanac(ConstellationType constellationType, DateTime almanacTime, bool forceDownload = false, bool omitFutureDateCheck = false)
        {
            if (!omitFutureDateCheck && almanacTime > DateTime.UtcNow)
                almanacTime = DateTime.UtcNow;

            switch (constellationType)
            {
				case ConstellationType.GPS:
					return GetGpsAlmanac(almanacTime, forceDownload);
				case ConstellationType.Glonass:
					return GetGlonassAlmanac(almanacTime, forceDownload);
				case ConstellationType.BeiDou:
					return GetBeiDouAlmanac(almanacTime, forceDownload);
				case ConstellationType.Galileo:
					return GetGalileoAlmanac(almanacTime, forceDownload);
				case ConstellationType.NavIC:
					return GetNavicAlmanac(almanacTime, forceDownload);
				default:
					// Any other enum value, including a cast integer, throws.
					throw new ArgumentException("Unsupported constellation type " + constellationType.ToLongName(), "constellationType");
            }
        }

        /// <summary>
        /// Clamping before the loop guarantees at least one pass. The time of day is kept, so the
        /// search steps by whole days at that clock time.
        /// </summary>
        private string GetGpsAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            if (almanacTime < firstGpsDate)
				almanacTime = firstGpsDate;

            string almanacPath = null;
            int downloadAttempts = 0;

			for (DateTime searchdate = almanacTime; searchdate >= firstGpsDate; searchdate -= TimeSpan.FromDays(1))
			{
				Console.WriteLine($"Searching for GPS almanac for date {searchdate}");
				var almanacFolder = GetGpsFolder(searchdate);

				Directory.CreateDirectory(almanacFolder);
				Console.WriteLine("Local folder = " + almanacFolder);

				almanacPath = Path.Combine(almanacFolder, GetGPSLocalFileName(searchdate));

				// A verified local file ends the search with almanacPath left pointing at it.
				if (!forceDownload && VerifyAlmanac(almanacPath, ConstellationType.GPS, searchdate))
				{					
					// Use what we found locally
					break; 
				}

				string almanacUrl = _downloader.GPSDownloadUrl(searchdate);

				Console.WriteLine($"Download url: " + almanacUrl);

				bool downloaded = _downloader.DownloadAlmanac(almanacUrl, almanacPath, almanacTime, ConstellationType.GPS, out var networkTimeout);

				Console.WriteLine("Downloaded = " + downloaded);

				// The pre-increment makes the limit two downloads: the first failure takes the
				// count to 1, and the second takes it to 2 and stops, so GPS tries the requested
				// day and the day before.
				if (downloaded || ++downloadAttempts > 1)
				{
					break;
				}
			}

			// Re-verifies the last path the loop built; a failed final download has normally been
			// deleted by DownloadAlmanac, so this yields null.
			return VerifyAlmanac(almanacPath, ConstellationType.GPS, almanacTime) ? almanacPath : null;
        }

        private string GetGlonassAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            if (almanacTime < firstGlonassDate)
				almanacTime = firstGlonassDate;

			string almanacPath = null;
            int downloadAttempts = 0;

            for (DateTime searchdate = almanacTime; searchdate >= firstGlonassDate; searchdate -= TimeSpan.FromDays(1))
            {
                var almanacFolder = GetGlonassFolder(searchdate);

                Directory.CreateDirectory(almanacFolder);

                almanacPath = Path.Combine(almanacFolder, GetGlonassLocalFileName(searchdate));

                if (!forceDownload && VerifyAlmanac(almanacPath, ConstellationType.Glonass, almanacTime))
                {
                    // Use what we found locally
                    break;
                }

                string almanacUrl = _downloader.GlonassDownloadUrl(searchdate);

                bool downloaded = _downloader.DownloadAlmanac(almanacUrl, almanacPath, almanacTime, ConstellationType.Glonass, out var networkTimeout);

                // Counts the same way as GPS, but allows 11 downloads, which is eleven days back.
                if (downloaded || ++downloadAttempts > 10)
                {
                    break;
                }
            }

            return VerifyAlmanac(almanacPath, ConstellationType.Glonass, almanacTime) ? almanacPath : null;
        }

        private string GetBeiDouAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            string result = null;
            // Pre-2017 dates map to a few fixed dates, so the search starts there instead of at
            // the requested day.
            DateTime almanacTimeUsed = GetBeidouAlmanacDate(almanacTime);

            // Searches back no further than 14 days before the mapped almanac date, which for
            // pre-2017 requests is the fixed date.
            for (; almanacTimeUsed.AddDays(14).CompareTo(GetBeidouAlmanacDate(almanacTime)) > 0; almanacTimeUsed -= TimeSpan.FromDays(1))
            {
                var almanacFolder = GetBeiDouFolder(almanacTimeUsed);

                Directory.CreateDirectory(almanacFolder);

                result = Path.Combine(almanacFolder, GetBeidouLocalFileName(almanacTimeUsed));

                // Unlike the other searches, a local hit returns at once.
                if (!forceDownload && VerifyAlmanac(result, ConstellationType.BeiDou, almanacTime)) 
                    return result;

                string almanacUrl = _downloader.BeiDouDownloadUrl(almanacTimeUsed);
                NetworkCredential credentials = null;

                // Credentials are attached only when the URL contains this marker text, as the
                // third-party default BeiDou pattern does.
                if (almanacUrl.Contains("tarc"))
                    credentials = new NetworkCredential("tarc", "PASSWORD_PLACEHOLDER");

                var downloaded = _downloader.DownloadAlmanac(almanacUrl, result, almanacTimeUsed, ConstellationType.BeiDou, out var networkTimeout, credentials);

                if (downloaded)
                {
                    break;
                }
            }

            return VerifyAlmanac(result, ConstellationType.BeiDou, almanacTime) ? result : null;
        }

        private DateTime GetBeidouAlmanacDate(DateTime almanacTime)
        {
            // Example mappings: 2015-01-10 gives 2014-09-12, 2016-01-10 gives 2015-06-10,
            // 2016-12-01 gives 2017-04-01, and 2018-05-02 is returned unchanged.
            if (almanacTime.CompareTo(beidoufrequentafter) >= 0)
                return almanacTime;
            else if (almanacTime < new DateTime(2015, 6, 1))
                return new DateTime(2014, 9, 12);
            else if (almanacTime < new DateTime(2016, 6, 1))
                return new DateTime(2015, 6, 10);
            else if (almanacTime < beidoufrequentafter)
                return beidoufrequentafter;
            else
                return new DateTime(2019, 3, 26);
        }

        private DateTime GetNavicAlmanacDate(DateTime almanacTime)
        {
            // From 2029-09-01 the date is used as is. Before it, the date is clamped to 2020-02-01
            // and snapped to the first of its month at midnight, so 2021-03-17 10:00 becomes
            // 2021-03-01.
            if (almanacTime.CompareTo(navicfrequentafter) >= 0)
                return almanacTime;
            else
            {
                if (almanacTime < firstNavicDate)
                    almanacTime = firstNavicDate;

                return new DateTime(almanacTime.Year, almanacTime.Month, 1);
            }
        }

        private string GetGalileoAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            if (almanacTime < firstGalileoDate)
                almanacTime = firstGalileoDate;

            string almanacPath = null;
            int downloadAttempts = 0;

            for (DateTime searchdate = almanacTime; searchdate >= firstGalileoDate; searchdate -= TimeSpan.FromDays(1))
            {
                var almanacFolder = GetGalileoFolder(searchdate);

                Directory.CreateDirectory(almanacFolder);

                almanacPath = Path.Combine(almanacFolder, GetGalileoLocalFileName(searchdate));

                if (!forceDownload && VerifyAlmanac(almanacPath, ConstellationType.Galileo, almanacTime))
                {
                    // Use what we found locally
                    break;
                }

                string almanacUrl = _downloader.GalileoDownloadUrl(searchdate);

                bool downloaded = _downloader.DownloadAlmanac(almanacUrl, almanacPath, almanacTime, ConstellationType.Galileo, out var networkTimeout);

                // Allows six Galileo downloads, one per day stepped back.
                if (downloaded || ++downloadAttempts > 5)
                {
                    break;
                }
            }

            return VerifyAlmanac(almanacPath, ConstellationType.Galileo, almanacTime) ? almanacPath : null;
        }

        private string GetNavicAlmanac(DateTime almanacTime, bool forceDownload = false)
        {
            string result = null;
            // almanacTime becomes the month start, and that is what verification and download
            // receive.
            almanacTime = GetNavicAlmanacDate(almanacTime);
            int downloadAttempts = 0;


            for (DateTime searchdate = almanacTime; searchdate >= firstNavicDate; searchdate -= TimeSpan.FromDays(1))
			{
                // Re-snapping inside the loop makes it step by month. After 2021-03-01 the
                // decrement gives 2021-02-28, which snaps to 2021-02-01. Stepping below 2020-02-01
                // ends the loop.
                searchdate = GetNavicAlmanacDate(searchdate);
				var almanacFolder = GetNavicFolder(searchdate);

				Directory.CreateDirectory(almanacFolder);

				result = Path.Combine(almanacFolder, GetNavicLocalFileName(searchdate));

				if (!forceDownload && VerifyAlmanac(result, ConstellationType.NavIC, almanacTime))
					break;

				string almanacUrl = _downloader.NavicDownloadUrl(searchdate);
				var downloaded = _downloader.DownloadAlmanac(almanacUrl, result, almanacTime, ConstellationType.NavIC, out var networkTimeout);

				// Six dates are tried at most, which before 2029-09-01 means six months.
				if (downloaded || ++downloadAttempts > 5)
					break;
			}

			return VerifyAlmanac(result, ConstellationType.NavIC, almanacTime) ? result : null;
        }

        /// <summary>
        /// Any exception that the file checks raise for a bad path, access or I/O is turned into
        /// false, so callers never see it.
        /// </summary>
        public static bool VerifyAlmanac(string almanacPath, ConstellationType constellationType, DateTime almanacTime)
        {
            // Some content in the file.  Never seen blank ones but the file sizes are around 5 to 10kbyte so a couple of 100 bytes seems sensible.
            // Website should return proper error codes but it doesn't.  It returns 200 OK with an error message in the file,
            // so check if the word "Error" is in the file.

            try
            {
                if (!ALmanacExists(almanacPath))
                    return false;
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

        public string GetFileDateFormat(DateTime alamanacDate)
        {
            // Gives a zero-padded ISO date such as 2021-02-14, used in local file names.
            return string.Format("{0:0000}-{1:00}-{2:00}", alamanacDate.Year, alamanacDate.Month, alamanacDate.Day);
        }

		private static bool ALmanacExists(string almanacPath)
		{
			// Short-circuit order reads the size only for an existing file, and reads the whole
			// text only once the file reaches 100 bytes. The match is case-insensitive, so a file
			// that mentions "error" anywhere fails.
			return File.Exists(almanacPath) && new FileInfo(almanacPath).Length >= 100 && !File.ReadAllText(almanacPath).Contains("error", StringComparison.OrdinalIgnoreCase);
		}
	}
}
