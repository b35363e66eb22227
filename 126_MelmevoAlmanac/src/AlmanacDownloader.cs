/*
 * Defines the per-constellation URL builders that concrete downloaders supply, and a shared step
 * that fetches one almanac to a local path, verifies it and deletes the file when verification
 * fails. The library asks a URL method for a date, then passes that URL here. The boolean result
 * says whether a usable file now sits at the path. Failures are reported through console output,
 * the logger and the out flag instead of exceptions.
 */
using Melmevo.Gnss;
using Melmevo.Utilities;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Melmevo.Almanac
{
    public abstract class AlmanacDownloader
    {
        /// <summary>
        /// Each URL method maps one searched date to the address to fetch, and the library calls it
        /// once per date it tries.
        /// </summary>
        public abstract string GPSDownloadUrl(DateTime almanacdate);

        public abstract string GlonassDownloadUrl(DateTime almanacdate);

        public abstract string GalileoDownloadUrl(DateTime almanacdate);

        public abstract string BeiDouDownloadUrl(DateTime almanacdate);
        
        public abstract string NavicDownloadUrl(DateTime almanacdate);

        /// <summary>
        /// Returns true only when the download raised no handled error and the file at filePath
        /// passes AlmanacLibrary.VerifyAlmanac; constellationType and almanacTime are passed
        /// straight through to that check.
        /// </summary>
        protected internal bool DownloadAlmanac(string url, string filePath, DateTime almanacTime, ConstellationType constellationType, out bool networkTimeout, NetworkCredential credentials = null)
        {
            networkTimeout = false;
            bool iocError = false;
            // ServicePointManager is process-wide, so this forces TLS 1.2 for every later request
            // in the process, not just this download.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // TimeoutWebClient applies its static timeout to each request, so a stalled server
            // ends in a WebException instead of blocking.
            using (WebClient client = new TimeoutWebClient())
            {
                client.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.33 Safari/537.36");

                client.Credentials = credentials;
                // Requests go through the system-configured proxy, and the credentials stay null
                // unless the caller supplies them.
                client.Proxy = WebRequest.GetSystemWebProxy();
                client.Credentials = credentials;

                try
                {
                    client.DownloadFile(url, filePath);
                }
                catch (ArgumentNullException filePathNull)
                {
                    // A null url or path ends here with neither flag set, so the result depends
                    // only on whether a valid file is already at the path.
                    Console.WriteLine(filePathNull.ToString());
                }
                catch (System.IO.IOException)
                {
                    // Marks a write failure, so verification is skipped and the file at the path
                    // is not deleted.
                    iocError = true;
                    Utilities.RLLogger.GetLogger().LogMessage($"ERROR: Downloaded almanac file {filePath} cannot be written to disk.  File in use?");
                    Console.WriteLine($"ERROR: Downloaded almanac file {filePath} cannot be written to disk.  File in use?");
                }
                catch (WebException wex)
                {
                    // Any WebException sets networkTimeout, whether it is a timeout, a refused
                    // connection or an error status.
                    networkTimeout = true;
                    Console.WriteLine("Network timeout - " + wex.ToString());
                }
                catch (NotSupportedException nex)
                {
                    networkTimeout = true;
                    Console.WriteLine("Network timeout 2 - " + nex.ToString());
                }

                // Short-circuit order means the disk is only read when the download finished
                // without a handled error.
                var result = !networkTimeout && !iocError && AlmanacLibrary.VerifyAlmanac(filePath, constellationType, almanacTime);

                Console.WriteLine($"Verify almanac result: {result}");

                // Deleting after any failed check, including a failed download, keeps a partial or
                // error-page file from being picked up as a local hit on a later search.
                if (!result && !iocError)
                {
                    try
                    {
                        Console.WriteLine("Deleting " + filePath);
                        System.IO.File.Delete(filePath);
                    }
                    catch (ArgumentException argumentExcpetion)
                    {
                        Console.WriteLine(argumentExcpetion.ToString() ?? "");
                    }
                    catch (DirectoryNotFoundException directoryNotFoundException)
                    {
                        Console.WriteLine(directoryNotFoundException.ToString() ?? "");
                    }
                    catch (IOException)
                    {
                        // Failures while deleting are only logged, and the method still returns
                        // false.
                        Utilities.RLLogger.GetLogger().LogMessage($"ERROR: Can't delete almanac file {filePath}.  File in use?");
                        Console.WriteLine($"ERROR: Can't delete almanac file {filePath}.  File in use?");
                    }
                    catch (NotSupportedException notSupportedException)
                    {
                        Utilities.RLLogger.GetLogger().LogException(notSupportedException, false);
                        Console.WriteLine(notSupportedException.ToString() ?? "");
                    }
                    catch (UnauthorizedAccessException unauthorizedAccessException)
                    {
                    Utilities.RLLogger.GetLogger().LogMessage($"ERROR: Can't delete almanac file {filePath}.  Unauthorized access.");
                        Console.WriteLine($"ERROR: Can't delete almanac file {filePath}.  Unauthorized access: {unauthorizedAccessException.ToString()}");
                    }
            }

                return result;
            }
        }
    }
}
