/*
 * Downloads one almanac file from a URL and keeps it only if it passes
 * AlmanacLibrary.VerifyAlmanac. Subclasses supply the per-constellation URL builders that
 * AlmanacLibrary calls for each date it tries. DownloadAlmanac chooses a proxy (none for FTP) and
 * starts the download. It waits a bounded time, sorts any exception into a network failure or a
 * local write failure, and then checks the file. A file that fails the check is deleted, unless
 * the failure was a local write failure. The proxy lookup is cached in the instance, so repeated
 * downloads through one downloader share it.
 */
using Melmevo.Utilities;
using Melmevo.Gnss;
using Melmevo.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Melmevo.Almanacs
{
    /// <summary>
    /// Base class for downloaders - either 3rd-party or own server-based.  
    /// </summary>
    public abstract class AlmanacDownloader
    {
        /// <summary>
        /// Cached across calls on this instance; it is looked up again only while still null or
        /// while a proxy is enabled but not connected.
        /// </summary>
        private ProxyHelper.ProxyInfo proxyInfo;
        /// <summary>
        /// Each builder maps an almanac date to a source URL. A null or empty URL makes
        /// DownloadAlmanac return false without touching the network, so a builder can return null
        /// for a source it cannot reach.
        /// </summary>
        public abstract string GPSDownloadUrl(DateTime almanacdate);
        public abstract string GlonassDownloadUrl(DateTime almanacdate);
        public abstract string GalileoDownloadUrl(DateTime almanacdate);
        /// <summary>
        /// The list is tried in order by the BeiDou search, and the first URL that yields a
        /// verified file wins.
        /// </summary>
        public abstract List<string> BeiDouDownloadUrls(DateTime almanacdate);
        public abstract string NavicDownloadUrl(DateTime almanacdate);

 

        /// <summary>
        /// Common function for downloading specific almanac from a url
        /// </summary>
        /// <param name="url">Url mandatory.</param>
        /// <param name="filePath">File path to the almanac mandatory.</param>
        /// <param name="almanacTime">Time of the almanac mandatory</param>
        /// <param name="constellationType">ConstellationType  mandatory</param>
        /// <param name="networkTimeout">True when network timeout has occured.  If it has occured, don't try again.</param>
        /// <param name="credentials">Proxy credentials (optional)</param>
        /// <returns>true if has downloaded successfully otherwise false.  Networktiemout flag indicates WHY further downloads should be suppressed.</returns>
        protected internal bool DownloadAlmanac(string url, string filePath, DateTime almanacTime, ConstellationType constellationType, out bool networkTimeout, ICredentials credentials = null)
        {
            // Result is true only when no exception marked a network or write failure and the file
            // at filePath then passes VerifyAlmanac; every other outcome returns false.
            networkTimeout = false;
            if (string.IsNullOrEmpty(url))
                return false;

            bool localWriteIssue = false;            

            // This sets a process-wide ServicePointManager value, so it also changes the protocol
            // used by any other WebRequest-based traffic in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (var webClient = new TimeoutWebClient())
            {
                webClient.UseDefaultCredentials = true;
                webClient.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.33 Safari/537.36");
                webClient.Credentials = credentials;

                if (url.ToLower().StartsWith("ftp"))//FTP downloads are not proxy enabled.
                    webClient.Proxy = null;
                else
                {
                    // Re-queries ProxyHelper only when nothing is cached or the cached proxy was
                    // enabled but not connected, which avoids a lookup on every download.
                    if (proxyInfo == null || (proxyInfo.IsProxyEnabled && !proxyInfo.IsConnected))
                        proxyInfo = ProxyHelper.GetProxy();

                    if (proxyInfo != null && proxyInfo.IsProxyEnabled && proxyInfo.IsConnected)
                    {
                        webClient.Proxy = proxyInfo.Proxy;
                        // When a connected proxy is used, its credentials replace any credentials
                        // passed by the caller for this request.
                        webClient.Credentials = proxyInfo.Proxy.Credentials;
                    }
                }
                
                try
                {                    
                    const int timeout = 5000;
                    string msg = $"Network timeout after {timeout} ms for url: {url} ";
                    // The wait gives up after 5 s; the download is then cancelled and awaited so
                    // it no longer writes the file. A timeout here is only logged and leaves
                    // networkTimeout false, so verification below decides the result.
                    Task download = webClient.DownloadFileTaskAsync(url, filePath);
                    if (!download.Wait(timeout))
                    {
                        Console.WriteLine(msg);
                        webClient.CancelAsync();
                        try
                        {
                            download.Wait();
                        }
                        catch (AggregateException)
                        {
                        }
                    }
                }
                catch (ArgumentNullException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                catch (IOException)
                {
                    // The target file may be held open elsewhere, so this flag skips both
                    // verification and the deletion below, leaving the existing file untouched.
                    localWriteIssue = true;
                    RLLogger.GetLogger().LogMessage("ERROR: Downloaded almanac file " + filePath + " cannot be written to disk.  File in use?");
                    Console.WriteLine("ERROR: Downloaded almanac file " + filePath + " cannot be written to disk.  File in use?");
                }
                catch (WebException ex)
                {
                    // WebException, NotSupportedException and any other exception all set
                    // networkTimeout, which makes the result false without reading the file. The
                    // AlmanacLibrary callers shown discard this flag with out _.
                    networkTimeout = true;
                    Console.WriteLine("Network timeout - " + ex.ToString());

                }
                catch (NotSupportedException ex)
                {
                    networkTimeout = true;
                    Console.WriteLine("Network timeout 2 - " + ex.ToString());
                }                
                catch (Exception ex)
                {
                    networkTimeout = true;
                    Console.WriteLine("Unhandled exception - " + ex.ToString());
                }                

                // Short-circuit order matters: VerifyAlmanac reads the file only when neither
                // failure flag is set.
                bool isvalid = !networkTimeout && !localWriteIssue && AlmanacLibrary.VerifyAlmanac(filePath, constellationType, almanacTime);
                Console.WriteLine($"Verify almanac result: {isvalid}");

                // Any failed or rejected download removes the file at filePath. This includes a
                // previously valid file at that path being refreshed with forceDownload, so after
                // a failure the path normally holds no almanac.
                if (isvalid == false && localWriteIssue == false) //Unable to download updated almanac.                                    
                {   try
                    {
                        Console.WriteLine("Deleting " + filePath);
                        File.Delete(filePath);
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine($"{ex}");
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        Console.WriteLine($"{ex}");
                    }
                    catch (IOException)
                    {
                        Console.WriteLine("ERROR: Can't delete almanac file " + filePath + ".  File in use?");
                    }
                    catch (NotSupportedException ex)
                    {
                        RLLogger.GetLogger().LogException(ex);
                        Console.WriteLine($"{ex}");
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        RLLogger.GetLogger().LogMessage("ERROR: Can't delete almanac file " + filePath + ".  Unauthorized access.");
                        Console.WriteLine($"ERROR: Can't delete almanac file {filePath}.  Unauthorized access: {ex}");
                    }
                }
                // A true result guarantees that the file at filePath passed VerifyAlmanac at this
                // moment.
                return isvalid;
            }

        }
    }
}
