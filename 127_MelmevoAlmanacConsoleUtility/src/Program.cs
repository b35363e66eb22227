/*
 * Downloads almanac files for one date from two providers in turn and reports the size of each
 * file. Main reads the date from the first argument, or uses yesterday when there is none. It then
 * calls DownloadAlmanacs once for the own server and once for third party providers, storing both
 * in the local app data folder. DownloadAlmanacs walks every constellation value, and a failure
 * for one constellation is printed without stopping the rest.
 */
using System;
using System.Linq;

namespace Melmevo.Almanac.ConsoleUtility
{
    using System.Diagnostics;
    using System.IO;
    public class Program
    {
        static void Main(string[] args)
        {
            if(args.Length == 0)
            {
                // Yesterday is written in the current culture's short date format, so TryParse
                // below reads it back in that same culture.
                args = new string[] { DateTime.Today.AddDays(-1).ToShortDateString() };
            }

            if(!DateTime.TryParse(args[0], out DateTime almanacDate))
            {
                Console.WriteLine("Date parameter " + args[0] + " not in expected format");
                // EndProgram waits for a key and then exits the process, so the downloads never
                // run with an unparsed date.
                EndProgram();
            }

            Console.WriteLine("Downloading almanacs for " + almanacDate.ToShortDateString());
            Console.WriteLine("Downloading from own almanac server");
            DownloadAlmanacs(AlmanacProvider.MelmevoServer, AlmanacLocalStorageOptions.LocalAppDataFolder, almanacDate);
            Console.WriteLine("Downloading from third party providers");
            DownloadAlmanacs(AlmanacProvider.ThirdParty, AlmanacLocalStorageOptions.LocalAppDataFolder, almanacDate);
        }

        private static void DownloadAlmanacs(AlmanacProvider provider, AlmanacLocalStorageOptions storageOption, DateTime almanacDate)
        {
            var sw = new Stopwatch();
            sw.Start();

            foreach (Gnss.ConstellationType ct in Enum.GetValues(typeof(Gnss.ConstellationType)))
            {
                try
                {
                    // The library is created inside the try, so a constructor failure is reported
                    // for that constellation and the loop goes on to the next.
                    AlmanacLibrary almanacLibrary = new AlmanacLibrary(provider, storageOption);
                    string location = almanacLibrary.GetAlmanac(ct, almanacDate, true, false);
                    // A null location means no file was produced, and skipping here keeps FileInfo
                    // from being built from null.
                    if (location == null)
                    {
                        Console.WriteLine(string.Format("Alamanc library did not return a file for {0} on {1}", ct, almanacDate.ToShortDateString()));
                        continue;
                    }
                    var fi = new FileInfo(location);
                    if (!fi.Exists) Console.WriteLine(string.Format("File {0} not found after download for {1}", location, ct));
                    else Console.WriteLine(string.Format("File downloaded: {0} for {1} - {2} bytes", location, ct, fi.Length));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("Error downloading {0} almanac{1}{2})", ct, Environment.NewLine, ex.ToString()));
                }
            }

            sw.Stop();
            // The time covers all constellations for this provider, including those that failed.
            Console.WriteLine(string.Format("Completed after {0}ms", sw.ElapsedMilliseconds));
        }


        private static void EndProgram()
        {
            Console.WriteLine("Press any key to exit");
            Console.ReadKey();
            Environment.Exit(0);
        }
    }
}
