/*
 * Records software usage counts in an encrypted, line-based data file in the common
 * application-data folder and uploads them as JSON to an update-check web service. Log merges each
 * call into a matching record or adds a new one. Push sends either one given record or everything
 * in the file. After a successful file-based upload it subtracts the pushed counts from what is
 * now on disk and deletes the file when nothing remains. A single lock serialises file reads and
 * writes between Log and Push, while the HTTP upload runs outside the lock, so Log can keep
 * recording meanwhile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Text;
using Infralution.Localization.Wpf;
using Melmevo.WebData.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melmevo.Licensing
{
    /// <summary>
    /// Class used to log software usage details.
    /// </summary>
    public class SoftwareUsageLogger
    {
        /// <summary>
        /// The Melmevo data file which holds all non uploaded session records.
        /// </summary>
        private const string MELMEVODATAFILE = "Melmevo.dat";

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static SoftwareUsageLogger instance;

        /// <summary>
        /// The object used for locking.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Constructor set to private.
        /// </summary>
        private SoftwareUsageLogger()
        {
        }

        /// <summary>
        /// Gets the single instance of the Software usage logger.
        /// </summary>
        public static SoftwareUsageLogger Instance
        {
            get
            {
                // Created on first access without locking and reused afterwards, so every caller
                // shares one lock object.
                if (instance == null)
                {
                    instance = new SoftwareUsageLogger();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the OS name.
        /// </summary>
        /// <returns>Caption for the OS.</returns>
        private string OSName()
        {
            // Takes the Caption of the first Win32_OperatingSystem result through WMI. It returns
            // "Unknown" when there is no result or when the query fails for any reason.
            try
            {
                ManagementObjectSearcher objOSDetails = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");

                ManagementObjectCollection objOSDetailsCollection = objOSDetails.Get();

                object osVersion = objOSDetailsCollection.Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();

                return osVersion != null ? osVersion.ToString() : "Unknown";
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Pushes software usage details to the Melmevo Web Site.
        /// </summary>
        /// <param name="usageDetails">The software usage details to push.  If null then the contents of the Melmevo.dat file is pushed..</param>
        /// <param name="ipAddress">The users machine Ip Address passed down from the api.</param>
        public async void Push(SoftwarUsageDetails usageDetails = null, string ipAddress = null)
        {
            // Push is async void, so callers cannot await it or observe its failures. Errors
            // inside the try block are reported through LicensingLog.
            List<SoftwarUsageDetails> detailsToPush;

            // Update check web service sends a list of usage details, so wrap the usage details into a list.
            if (usageDetails == null)
            {
                // The file is read under the lock so a concurrent Log cannot rewrite it halfway
                // through the read.
                lock (this.locker)
                {
                    // Get all usage details stored in the Melmevo.dat
                    detailsToPush = this.GetUsageDetails();
                }
            }
            else
            {
                detailsToPush = new List<SoftwarUsageDetails>() { usageDetails };
            }

            // Nothing to send to so just return.
            if (detailsToPush.Count == 0)
            {
                return;
            }

            // Must be the same path that GetUsageDetails and WriteUsageDetails use, because the
            // clean-up below checks this file.
            string melmevoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo");

            string targetFile = Path.Combine(melmevoFolder, MELMEVODATAFILE);

            string os = this.OSName();

            try
            {
                // Send to Update Check Web service
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri("https://updates.example/");
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // Create a list of software usage records to send
                    List<SoftwareUsage> detailsListToPush = new List<SoftwareUsage>();

                    foreach (SoftwarUsageDetails details in detailsToPush)
                    {
                        // Count is sent as at least 1. SessionCount is the length of SessionIDs,
                        // or 0 when there are none. Language is the UI culture at push time, not
                        // at log time.
                        SoftwareUsage usage = new SoftwareUsage()
                        {
                            SoftwareCode = details.SoftwareCode,
                            ComponentCode = details.ComponentCode,
                            VersionNumber = details.Version,
                            Mode = details.Mode,
                            UnitType = details.HardwareUnitType,
                            Count = details.Count > 0 ? details.Count : 1,
                            SessionCount = details.SessionIDs != null ? details.SessionIDs.Count : 0,
                            Language = CultureManager.UICulture.Name,
                            OS = os
                        };

                        // The location lookup is synchronous and repeats once per record for the
                        // same address.
                        if (!string.IsNullOrEmpty(ipAddress))
                        {
                            this.AddLocationInfo(ipAddress, usage);
                        }

                        detailsListToPush.Add(usage);
                    }

                    // Push details as json
                    TextWriter textWriter = new StringWriter();
                    JsonSerializer.Create().Serialize(textWriter, detailsListToPush);
                    HttpContent content = new StringContent(textWriter.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage httpResponse = await httpClient.PostAsync("/api/UpdateCheck", content);
                    // A non-success status throws and is caught below, so the file is left
                    // untouched and its records are sent again on the next file-based Push.
                    httpResponse.EnsureSuccessStatusCode();
                    string response = httpResponse.Content.ReadAsStringAsync().Result;
                }

                // Once content has been pushed to the web site delete the old data file lock around it so no
                // more usage is requested
                lock (this.locker)
                {
                    // Once content has been pushed successfully then remove the pushed records from the old Melmevo.data file
                    if (usageDetails == null && File.Exists(targetFile))
                    {
                        // The file is re-read because Log may have changed it during the upload.
                        // Records are matched on codes, mode, unit type and session count, and the
                        // pushed count is subtracted. Example: 3 were pushed and two more calls
                        // were logged meanwhile, so the record holds 5 and keeps 2; had it held 3,
                        // it would be removed.
                        List<SoftwarUsageDetails> remaining = this.GetUsageDetails();
                        foreach (SoftwarUsageDetails pushed in detailsToPush)
                        {
                            SoftwarUsageDetails current = remaining.FirstOrDefault(c =>
                                c.SoftwareCode == pushed.SoftwareCode && c.ComponentCode == pushed.ComponentCode && c.Version == pushed.Version &&
                                c.Mode == pushed.Mode && c.HardwareUnitType == pushed.HardwareUnitType &&
                                (c.SessionIDs != null ? c.SessionIDs.Count : 0) == (pushed.SessionIDs != null ? pushed.SessionIDs.Count : 0));
                            if (current != null)
                            {
                                current.Count -= pushed.Count > 0 ? pushed.Count : 1;
                                if (current.Count <= 0)
                                {
                                    remaining.Remove(current);
                                }
                            }
                        }

                        // An emptied record list deletes the file instead of writing an empty one.
                        if (remaining.Count == 0)
                        {
                            File.Delete(targetFile);
                        }
                        else
                        {
                            this.WriteUsageDetails(remaining);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Errors are only reported here, so a failed Push never reaches the caller.
                LicensingLog.Report(err, "Push");
            }
        }

        /// <summary>
        /// Copies city, country, region, latitude and longitude from the geolocation service's
        /// JSON. Any failure leaves those fields unset and the record is still sent.
        /// </summary>
        private void AddLocationInfo(string ipAddress, SoftwareUsage usage)
        {
            try
            {
                // Get location from freegeoip.net
                WebRequest request = WebRequest.Create("http://freegeoip.net/json/" + ipAddress);

                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            JObject locationInfo = JObject.Parse(reader.ReadToEnd());

                            usage.City = (string)locationInfo["city"];
                            usage.Country = (string)locationInfo["country_name"];
                            usage.Region = (string)locationInfo["region_name"];
                            usage.Latitude = (string)locationInfo["latitude"];
                            usage.Longitude = (string)locationInfo["longitude"];
                        }
                    }
                }
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Finds the first td cell after element and skips nested tags. Example:
        /// "City&lt;/th&gt;&lt;td&gt;&lt;font&gt;Leeds&lt;/font&gt;&lt;/td&gt;" with element "City"
        /// moves c1 past "&lt;font&gt;" and c2 to "&lt;/font&gt;", returning "Leeds".
        /// </summary>
        private static string GetElement(string txt, string element)
        {
            // find first td after the element
            int a = txt.IndexOf(element);
            int b = txt.IndexOf("<td", a);
            int c1 = txt.IndexOf(">", b) + 1;
            int c2 = txt.IndexOf("<", c1);

            // Special case where <br> tag is sometimes embedded e.g. <td>Cheltenham<br></br></td>
            if (c1 == c2)
            {
                c2 = txt.IndexOf("<", c2 + 1);
            }

            // Skip font tag
            int c3 = txt.IndexOf(">", c1, c2 - c1);
            while (c3 != -1)
            {
                c1 = c3 + 1;
                c3 = txt.IndexOf(">", c1, c2 - c1);
                c2 = txt.IndexOf("<", c1);

                // Special case where <br> tag is sometimes embedded e.g. <td>Cheltenham<br></br></td>
                if (c1 == c2)
                {
                    c2 = txt.IndexOf("<", c2 + 1);
                }
            }

            return txt.Substring(c1, c2 - c1);
        }

        /// <summary>
        /// Takes the text between "Latitude" and the next comma's colon, and between "Longitude"
        /// and ")". Example: "Latitude: 51.5, Longitude: -0.1)" gives " 51.5" and " -0.1", with the
        /// leading spaces kept.
        /// </summary>
        private static Tuple<string, string> GetLatLongElement(string txt)
        {
            // find value after "Latitude:"
            int a = txt.IndexOf("Latitude");
            int b = txt.IndexOf(":", a) + 1;
            int c = txt.IndexOf(",", b);

            string lat = txt.Substring(b, c - b);

            // find value after "Longitude:"
            a = txt.IndexOf("Longitude", c);
            b = txt.IndexOf(":", a) + 1;
            c = txt.IndexOf(")", b);

            string lng = txt.Substring(b, c - b);

            return new Tuple<string, string>(lat.ToString(), lng.ToString());
        }

        /// <summary>
        /// Logs software usage details to a local file within the Melmevo ProgramData folder.
        /// </summary>
        /// <param name="SoftwareCode">3 character software code.</param>
        /// <param name="ComponentCode">7 character component code.</param>
        /// <param name="Version">Version number.</param>
        public void Log(string SoftwareCode, string ComponentCode, string Version)
        {
            // Save to Melmevo.dat file
            this.Log(SoftwareCode, ComponentCode, Version, null, null, null);
        }

        /// <summary>
        /// Used when software has detected that the users is using the software valuably. 
        /// </summary>
        /// <param name="SoftwareCode">3 character software code.</param>
        /// <param name="ComponentCode">7 character component code.</param>
        /// <param name="Version">Version number.</param>
        /// <param name="mode">The application mode. E.g gps, cq5 etc.</param>
        /// <param name="hardwareunittype">The hardware unit type used in the session.</param>
        /// <param name="sessionids">A list of session ids used.</param>
        public void Log(string SoftwareCode, string ComponentCode, string Version, string mode, string hardwareunittype, List<string> sessionids)
        {
            // Any failure reading, merging or writing is discarded, and the call returns normally
            // without logging anything.
            try
            {
                lock (this.locker)
                {
                    // read from Melmevo.dat file
                    List<SoftwarUsageDetails> details = this.GetUsageDetails();

                    // Find software already released
                    SoftwarUsageDetails usage = details.FirstOrDefault(c =>
                    {
                        // A null mode or unit type is stored and compared as an empty string. A
                        // null sessionids matches any record with the same codes; otherwise the
                        // record's session list must have the same length.
                        if (c.SoftwareCode == SoftwareCode && c.ComponentCode == ComponentCode && c.Version == Version)
                        {
                            if (c.Mode == (mode ?? string.Empty))
                            {
                                if (c.HardwareUnitType == (hardwareunittype ?? string.Empty))
                                {
                                    // Same codes so see if they are the same number of session ids got added
                                    return sessionids == null || (c.SessionIDs != null && c.SessionIDs.Count == sessionids.Count);
                                }
                            }
                        }

                        return false;
                    });

                    // If not count it, then add it to the list
                    if (usage == null)
                    {
                        // A new record starts at the number of sessions, or 1. Example: logging
                        // three session ids creates Count 3, and repeating the same call raises it
                        // to 6.
                        usage = new SoftwarUsageDetails()
                        {
                            SoftwareCode = SoftwareCode,
                            ComponentCode = ComponentCode,
                            Version = Version,
                            Mode = mode ?? string.Empty,
                            HardwareUnitType = hardwareunittype ?? string.Empty,
                            SessionIDs = sessionids,
                            Count = sessionids != null ? sessionids.Count : 1
                        };

                        details.Add(usage);
                    }
                    else
                    {
                        // Else just add to the count
                        usage.Count += sessionids != null ? sessionids.Count : 1;
                    }

                    // shouldn't be any where near 200, but stops the files getting too large!
                    if (details.Count > 200)
                    {
                        // Drops the oldest record in file order. Each call adds at most one
                        // record, so removing one keeps the list at 200.
                        details.RemoveAt(0);
                    }

                    // Once complete write the usage details back out to the Melmevo.dat file
                    this.WriteUsageDetails(details);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Write the software usage details to the file. 
        /// </summary>
        /// <param name="details">A list of software usage details.</param>
        private void WriteUsageDetails(List<SoftwarUsageDetails> details)
        {
            string melmevoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo");

            string targetFile = Path.Combine(melmevoFolder, MELMEVODATAFILE);

            // Records flagged Errored, such as lines that failed Populate, are not written back.
            // Lines are joined with CRLF, with no trailing newline, and WriteAllText replaces the
            // whole file.
            List<SoftwarUsageDetails> nonErroredDetails = details.Where(c => !c.Errored).ToList();

            string buffer = string.Empty;
            for (int i = 0; i < nonErroredDetails.Count; i++)
            {
                buffer += nonErroredDetails[i].EncryptedString;
                if (i != nonErroredDetails.Count - 1)
                {
                    buffer += "\r\n";
                }
            }

            File.WriteAllText(targetFile, buffer);
        }

        /// <summary>
        /// Get the software usage details from the Melmevo.dat file.
        /// </summary>
        /// <returns>A list of software usage details.</returns>
        private List<SoftwarUsageDetails> GetUsageDetails()
        {
            string melmevoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo");

            string targetFile = Path.Combine(melmevoFolder, MELMEVODATAFILE);
            // A missing file gives an empty list. Every non-empty CRLF line becomes a record,
            // including errored ones, which are filtered out only when the file is written.
            if (File.Exists(targetFile))
            {
                string buffer = File.ReadAllText(targetFile);
                List<SoftwarUsageDetails> details = new List<SoftwarUsageDetails>();
                foreach (string str in buffer.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SoftwarUsageDetails usageDetails = new SoftwarUsageDetails();
                    usageDetails.Populate(str);
                    details.Add(usageDetails);
                }

                return details;
            }

            return new List<SoftwarUsageDetails>();
        }
    }
}
