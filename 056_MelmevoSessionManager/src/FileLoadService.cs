/*
 * Loads a recorded session from disk and wraps it in a session object chosen by file extension.
 * .vbo and .dbn files go through a VBOReader whose LoadComplete handler builds a VboSession, .asc
 * files go through AscFile into an AscSession, and every other extension is opened as VBB into a
 * VbbSession. OpenFileSessionAsync runs the chosen opener on a thread-pool task. The VBO and VBB
 * openers start the reader and then block until the completion handler has signalled through
 * shared local state (a flag or an event), so that handler must run before the results are read.
 * Two helpers find companion files by naming conventions, in both directions between ASC logs and
 * VBB files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Utilities;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Service to load ASC, VBB and VBO file sessions
    /// </summary>
    public class FileLoadService
    {
        /// <summary>
        /// Open a session from specified VBO, VBB or ASC file
        /// </summary>
        /// <param name="hostid">Host ID for the session.</param>
        /// <param name="filepath">Path to the file to open.</param>
        /// <param name="preLoadProgressReporter">An Action that takes a double value between 0 and 100 to show file opening progress.</param>
        /// <param name="cancellationToken">Optional cancellation token to stop the loading.</param>
        /// <param name="filtersDisabled">A value indicating whether or not filters are disabled.</param>
        /// <param name="targetLograte">Optional downsample target log rate if target log rate is lower that log rate of the file, will occur on file load.</param>
        /// <param name="prms">For ASC file pass the required CAN topology signals, for VBB file pass the ASC mapping to attach.</param>
        /// <returns>Returns the opened session</returns>
        public async Task<SessionBase> OpenFileSessionAsync(string hostid, string filepath, Action<double> preLoadProgressReporter, CancellationToken? cancellationToken, bool filtersDisabled, int? targetLograte = null, params object[] prms)
        {
            // Assigned inside the Task.Run lambda and read only after the await, so the caller
            // sees whatever the opener produced, including null; exceptions from the opener
            // surface at the await.
            SessionBase session = null;
            await Task.Run(() =>
                {
                    // Extension matching ignores case, and .dbn files are parsed exactly like .vbo
                    // files.
                    if (filepath.EndsWith(".vbo", StringComparison.InvariantCultureIgnoreCase) || filepath.EndsWith(".dbn", StringComparison.InvariantCultureIgnoreCase))
                    {
                        session = this.OpenVboFile(hostid, filepath, targetLograte, cancellationToken, filtersDisabled);
                    }
                    else if (filepath.EndsWith(".asc", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // ASC opening requires prms[0] to be the CAN signal list; an empty prms or
                        // an argument of another type makes this line throw.
                        session = this.OpenAscFile(hostid, filepath, (List<CanFullSignal>)prms[0]);
                    }
                    else
                    {
                        // Any extension not matched above is treated as VBB; the ASC mapping is
                        // optional and passed as null when no extra argument is given.
                        session = this.OpenVbbFile(hostid, filepath, preLoadProgressReporter, cancellationToken, filtersDisabled, prms.Length > 0 ? (AscFileMapping)prms[0] : null);
                    }
                });

            return session;
        }

        /// <summary>
        /// Get name of VBB file to attach for the specified ASC file.
        /// </summary>
        /// <param name="ascFile"></param>
        /// <returns></returns>
        public string GetAttachedVbbFile(string ascFile)
        {
            string dir = Path.GetDirectoryName(ascFile);
            string ascfilewithoutExtension = Path.GetFileNameWithoutExtension(ascFile);
            {
                // Vbox specific naming convention
                // VBOX_CANLog_1234 would map to VBOX1234.vbb
                string[] paths = ascfilewithoutExtension.Split(new string[] { "_CANLog_" }, StringSplitOptions.RemoveEmptyEntries);
                // "VBOX_CANLog_1234" splits into ["VBOX", "1234"], giving VBOX1234.vbb; the "VBOX"
                // comparison is case-sensitive, and a missing file falls through to the generic
                // checks below.
                if (paths.Length == 2 && paths[0] == "VBOX")
                {
                    string vbbfilewithoutExtension = paths[0] + paths[1];
                    string vbbfile = Path.Combine(dir, vbbfilewithoutExtension + ".vbb");
                    if (File.Exists(vbbfile)) return vbbfile;
                }
                // Same prefix of the last folder number
                // Example: DataRun6_Trk3117_CANLog_0000 would map to DataRun6_Trk3117.vbb
                else if (paths.Length == 2)
                {
                    // If this candidate is missing, the method continues to the generic "_CANLog"
                    // match and then the full-name match.
                    string vbbfilewithoutExtension = paths[0];
                    string vbbfile = Path.Combine(dir, vbbfilewithoutExtension + ".vbb");
                    if (File.Exists(vbbfile)) return vbbfile;
                }
            }
            {
                // Next level generic match, if filename contains _CANLog means file belongs to same recording
                string[] paths = ascfilewithoutExtension.Split(new string[] { "_CANLog" }, StringSplitOptions.RemoveEmptyEntries);
                // RemoveEmptyEntries makes a single part appear when the name ends in "_CANLog"
                // (Run1_CANLog gives Run1) or does not contain it at all; a numbered name such as
                // Run1_CANLog_0001 yields two parts and is skipped here.
                if (paths.Length == 1)
                {
                    string vbbfilewithoutExtension = paths[0];
                    string vbbfile = Path.Combine(dir, vbbfilewithoutExtension + ".vbb");
                    if (File.Exists(vbbfile)) return vbbfile;
                }
            } 
            {
                // All fails try to match full name of the file
                string vbbfile = Path.Combine(dir, ascfilewithoutExtension + ".vbb");
                // Returns null when none of the naming conventions points to an existing file.
                if (File.Exists(vbbfile)) 
                    return vbbfile;
                else
                    return null;
            }
        }

        /// <summary>
        /// Get list of ASC files to attach for the specified VBB file.
        /// </summary>
        /// <param name="vbbfile"></param>
        /// <returns></returns>
        public List<string> GetAttachedAscFiles(string vbbfile)
        {
            List<string> ascFiles = new List<string>();
            string dir = Path.GetDirectoryName(vbbfile);
            string vbbfilewithoutExtension = Path.GetFileNameWithoutExtension(vbbfile);
            {
                // Try to find ASC file with the same name as the VBB file with a _CANLog addition
                string rawasc = vbbfilewithoutExtension + "_CANLog";
                // For Run1.vbb the first candidate is Run1_CANLog.asc in the same directory.
                string ascfile = Path.Combine(dir, rawasc + ".asc");
                if (File.Exists(ascfile))
                {
                    ascFiles.Add(ascfile);
                }
              
                // If raw ASC file found, find files with _0001, _0002 etc addition
                // Start at index 1
                if (ascFiles.Count > 0)
                {
                    // Numbered parts are searched only when the unnumbered file exists, and the
                    // search stops at the first gap: _0001, _0002 and so on are added until one is
                    // missing; the "0000" format pads the index to four digits.
                    int i = 1;
                    ascfile = Path.Combine(dir, rawasc + "_" + i.ToString("0000") + ".asc");
                    while (File.Exists(ascfile))
                    {
                        ascFiles.Add(ascfile);
                        i++;
                        ascfile = Path.Combine(dir, rawasc + "_" + i.ToString("0000") + ".asc");
                    }
                }
            }

            // The prefix test ignores case, but Substring keeps the original casing when building
            // the name, so VBOX1234 maps to VBOX_CANLog_1234.asc.
            if (vbbfilewithoutExtension.StartsWith("VBOX", StringComparison.InvariantCultureIgnoreCase))
            {
                // Try to find ASC file with Vbox specific naming convention
                // VBOX1234.vbb would map to VBOX_CANLog_1234.asc
                string ascfile = Path.Combine(dir, vbbfilewithoutExtension.Substring(0, 4) + "_CANLog_" + vbbfilewithoutExtension.Substring(4) + ".asc");
                if (File.Exists(ascfile))
                    ascFiles.Add(ascfile);
            }

            {
                // Finally try to match full name of the file
                string ascfile = Path.Combine(dir, vbbfilewithoutExtension + ".asc");
                // Same-name match, for example Run1.vbb to Run1.asc.
                if (File.Exists(ascfile))
                    ascFiles.Add(ascfile);
            }

            // Ignoring zero sized ASC file
            for (int i = ascFiles.Count - 1; i >= 0; i--)
            {
                // The list is walked backwards so RemoveAt does not shift entries that have not
                // been checked yet; empty files are dropped wherever they were found.
                FileInfo info = new FileInfo(ascFiles[i]);
                if (info.Length == 0)
                    ascFiles.RemoveAt(i);
            }
            // The order is the base _CANLog file, its numbered parts, the VBOX-style file, then
            // the same-name file.
            return ascFiles;
        }

        /// <summary>
        /// Loads a VBO file synchronously: starts the reader, waits for LoadComplete to build the
        /// session, then returns it. Throws FileNotFoundException when Load reports failure,
        /// NoDataInFileException when the resulting line count is zero, and
        /// OperationCanceledException when the token is cancelled while waiting.
        /// </summary>
        internal VboSession OpenVboFile(string hostid, string vbofilefullpath, int? targetLograte = null, CancellationToken? cancellationToken = null, bool disableFilters = false)
        {
            VboSession output = null;
            // Set by the completion handler and polled below; it is the only signal that the
            // handler has finished.
            bool parsedDataIsReady = false;
            var reader = new VBOReader(vbofilefullpath, enableCanLog: true);
            bool nodatainfile = false;
            reader.LoadComplete += (object o, LoadCompleteEventArgs e) =>
            {
                // A session is built only when parsed details exist and no cancellation was
                // requested; otherwise output stays null but the ready flag is still set.
                if (e.ParsedData?.Details != null && (!cancellationToken.HasValue || !cancellationToken.Value.IsCancellationRequested))
                {
                    if (e.ParsedData.Details.Comments?.Lines != null)
                    {
                        // Takes the first non-empty comment line containing "analogue sampling",
                        // compared case-insensitively.
                        var lr = e.ParsedData.Details.Comments.Lines.FirstOrDefault(c => !string.IsNullOrEmpty(c) && c.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("analogue sampling"));
                        if (!string.IsNullOrEmpty(lr))
                        {
                            e.ParsedData.Details.LogRateHz = e.ParsedData.Details.LogRateHz * Convert.ToDouble(lr.Split(new char[] { '*' })[0]);
                        }
                    }

                    // Lines of the extra section named exactly "[SessionData]", or null when that
                    // section or the section list is absent.
                    var sessionlines = e.ParsedData.Details.ExtraSections?.FirstOrDefault(c => c.Name == "[SessionData]")?.Lines;

                    // Downsampling happens only when a target is given and is below the file rate.
                    // The line count is scaled to match: 1000 lines at 100 Hz with target 20 gives
                    // 1000 * 20 / 100 = 200, and Convert.ToInt32 rounds any fraction.
                    var sample = (targetLograte.HasValue && e.ParsedData.Details.LogRateHz > targetLograte.Value)
                        ? (Samples: Sample.DownSample(e.ParsedData.Samples, targetLograte.Value).ToList(), DownSampledLogRate: (double)targetLograte.Value, LineCount: Convert.ToInt32(e.ParsedData.Details.LineCount * targetLograte.Value / e.ParsedData.Details.LogRateHz), IsDownsampled: true)
                        : (Samples: e.ParsedData.Samples, DownSampledLogRate: e.ParsedData.Details.LogRateHz, LineCount: e.ParsedData.Details.LineCount, IsDownsampled: false);

                    // Checked after the wait, so an empty file becomes NoDataInFileException on
                    // the calling thread rather than inside the handler.
                    nodatainfile = sample.LineCount == 0;

                    // The channel mask always adds Cadrpm, and adds ErgnatelGear for every type
                    // except VBox3i; the module section is matched by name ignoring case.
                    output = new VboSession(
                                 hostid,
                                 e.ParsedData.Details.TheFile.FullName,
                                 Path.GetFileNameWithoutExtension(e.ParsedData.Details.TheFile.Name),
                                 e.ParsedData.Details.VBoxType,
                                 e.ParsedData.Details.UnitInformation?.UnitType,
                                 e.ParsedData.Details.UnitInformation?.GpsEngine ?? Core.GpsEngineType.None,
                                 (byte)(e.ParsedData.Details.UnitInformation?.FirmwareVersion ?? 0),
                                 sample.DownSampledLogRate,
                                 this.GetSessionChannelInfo((VBoxChannel)e.ParsedData.Details.AvailableChannels | VBoxChannel.Cadrpm | (e.ParsedData.Details.VBoxType != VBoxType.VBox3i ? VBoxChannel.ErgnatelGear : 0), e.ParsedData.Details.AvailableCanChannels, e.ParsedData.Details.ExtraSections?.Find(c => string.Compare(c.Name, "[module information]", true) == 0)),
                                 this.GetSessionData(sessionlines),
                                 e.ParsedData.Details.CreationDateTime,
                                 e.ParsedData.Details.Comments,
                                 e.ParsedData.Details.ExtraSections,
                                 e.ParsedData.Details.StartUtcTime,
                                 e.ParsedData.Details.EndUtcTime,
                                 e.ParsedData.Details.UnitInformation,
                                 e.ParsedData.Details.AVIFileBase,
                                 e.ParsedData.Details.AVIFileExtension,
                                 sample.LineCount,
                                 sample.Samples,
                                 //Pass VBO reader in order to load data on demand 
                                 reader);

                    if (sample.IsDownsampled) //set only if downsampling took place
                        output.DownSampledLogRate = sample.DownSampledLogRate;
                }
                // Set outside the if so the wait loop ends even when no session was built.
                parsedDataIsReady = true;
            };

            // A false result means the file or path could not be opened, reported as
            // FileNotFoundException with just the file name.
            var loaded = reader.Load();
            if (!loaded)
            {
                throw new FileNotFoundException("couldn't find file or part of path " + vbofilefullpath, Path.GetFileName(vbofilefullpath));
            }

            // Polls every 100 ms and checks the token on each pass; if the handler never runs,
            // only cancellation ends this loop.
            while (!parsedDataIsReady)
            {
                cancellationToken?.ThrowIfCancellationRequested();
                Thread.Sleep(100);
            }

            if (nodatainfile)
            {
                throw new NoDataInFileException(vbofilefullpath);
            }

            var service = new CalculatedChannelService();
            service.AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate(output); // Add necessary calculated channel definitions based on loaded channels

            return output;
        }

        /// <summary>
        /// Turns "key:value" lines into pairs, splitting at the first colon, so "Track:North:Loop"
        /// gives key "Track" and value "North:Loop". Lines with no key or an empty value are
        /// skipped, "&lt;CRLF&gt;" becomes a line break, and keys are deduplicated ignoring case
        /// with the first kept. A null input gives an empty list.
        /// </summary>
        private List<KeyValuePair<string, string>> GetSessionData(List<string> sessionLines)
        {
            var output = new List<KeyValuePair<string, string>>();
            if (sessionLines != null)
            {
                foreach (var line in sessionLines)
                {
                    int sep = line.IndexOf(':');
                    if (sep > 0 && line.Length > sep + 1)
                    {
                        var key = line.Substring(0, sep);
                        var value = line.Substring(sep + 1).Replace("<CRLF>", "\r\n");

                        // Find returns a default pair with a null Key when nothing matches, so an
                        // empty Key means the key has not been added yet.
                        if (!string.IsNullOrEmpty(key) && string.IsNullOrEmpty(output.Find(c => string.Compare(c.Key, key, true) == 0).Key))
                        {
                            output.Add(new KeyValuePair<string, string>(key, value));
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Builds the session from the first sample, which supplies the channel list and start
        /// time; returns null without registering calculated channels when the file yields no
        /// samples.
        /// </summary>
        internal AscSession OpenAscFile(string hostid, string ascfile, List<CanFullSignal> signals)
        {
            var asc = new AscFile(ascfile, signals);

            AscSession output = null;
            IEnumerable<Sample> sampleLines = asc.Samples;
            var first = sampleLines.FirstOrDefault();
            if (first != null)
            {
                output = new AscSession(hostid, ascfile, Path.GetFileNameWithoutExtension(ascfile), this.GetSessionChannelInfo(first.StandardChannels.Channels, first.CalculatedChannels.Channels, first.CanChannels.Channels), asc.CreationDateTime, first.GetUtcTimeIncludingDay(), sampleLines, asc);
                // Sessions without a standard Time channel are flagged, so other code can tell
                // that UTC time is missing.
                if (!first.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Time))
                {
                    output.UtcTimeChannelMissing = true;
                }

                // Add necessary calculated channel definitions based on loaded channels
                var service = new CalculatedChannelService();
                service.AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate(output);
            }

            return output; 
        }

        internal VbbSession OpenVbbFile(string hostid, string vbbfile, Action<double> preLoadProgressReporter, CancellationToken? token, bool disableFilters, AscFileMapping ascMapping)
        {
            // Serialises the completion handler body so that the output and channel list are
            // written by one handler run at a time.
            SemaphoreSlim locker = new SemaphoreSlim(1);
            // Signalled by the completion handler; the calling thread blocks on it below.
            var channelsLoaded = new ManualResetEvent(false);
            ParsedData output = null;
            var listOfChannels = new List<ChannelDefinition>();

            var reader = new VBOReader(vbbfile, enableCanLog: true);

            // Progress callbacks double as the cancellation point: once the token is cancelled the
            // reader is told to cancel and progress is no longer reported.
            reader.VbbLoadProgress += (double p) =>
            {
                if (token != null && token.Value.IsCancellationRequested)
                {
                    reader.Cancel();
                }
                else
                {
                    preLoadProgressReporter?.Invoke(p);
                }
            };
            reader.LoadComplete += (object o, LoadCompleteEventArgs e) =>
            {
                locker.Wait();
                output = e.ParsedData;

                if (e.ParsedData != null)
                {
                    foreach (var group in e.ParsedData.VbbFile.ChannelGroups)
                    {
                        group.Channels.ForEach(c =>
                        {
                            // Channels with an empty key are ignored, and a channel is added only
                            // once per Id and GroupId pair; the first occurrence across groups
                            // wins.
                            if (!string.IsNullOrEmpty(c.Channel.Key) && !listOfChannels.Any(d => d.Id == c.Channel.Id && d.GroupId == c.Channel.GroupId))
                            {
                                listOfChannels.Add(c.Channel);
                            }
                        });
                    }
                }

                // Signalled even when ParsedData is null, so the WaitOne below always returns once
                // the handler has run.
                channelsLoaded.Set();
                locker.Release();
            };

            reader.Load();
            // WaitOne has no timeout; after it returns, a cancelled token throws
            // OperationCanceledException before any result is used.
            channelsLoaded.WaitOne();
            if (token != null)
                token.Value.ThrowIfCancellationRequested();

            // A null result from the reader yields a null session instead of an exception.
            if (output == null)
                return null;

            var timeRange = output.VbbFile.GetStartAndEndTimeIncludingDayCount();
            var prekfLatitude = listOfChannels.Find(c => c.Name == "PreKF Latitude");
            var prekfLongitude = listOfChannels.Find(c => c.Name == "PreKF Longitude");

            // Only PreKF channels still at identity scaling (scale 1, offset 0) get the new scale,
            // so a scaling already set in the file is kept.
            if (prekfLatitude != null && prekfLatitude.Scale == 1 && prekfLatitude.Offset == 0)
            {
                prekfLatitude.Scale = 60 / AngleConstants.DegreeToRadians;
            }
            if (prekfLongitude != null && prekfLongitude.Scale == 1 && prekfLongitude.Offset == 0)
            {
                prekfLongitude.Scale = 60 / AngleConstants.DegreeToRadians;
            }
           
            var unit = output.Details.UnitInformation;
            var serialNumber = output.VbbFile.Dictionaries.Find(c => c.Key == "SerialNumber");
            // The serial number is applied only when both key and value are non-empty;
            // Convert.ToInt32 throws if the value is not an integer.
            if (!string.IsNullOrEmpty(serialNumber.Key) && !string.IsNullOrEmpty(serialNumber.ValueAsString))
            {
                unit.SerialNumber = Convert.ToInt32(serialNumber.ValueAsString);
            }
            var session = new VbbSession(
                             hostid,
                              vbbfile,
                              Path.GetFileNameWithoutExtension(vbbfile),
                              output.Details.VBoxType != VBoxType.NotAvailable ? output.Details.VBoxType : VBoxType.VBox,
                              output.Details.UnitInformation?.UnitType,
                              output.Details.UnitInformation?.GpsEngine ?? Core.GpsEngineType.None,
                              (byte)(output.Details.UnitInformation?.FirmwareVersion ?? 0),
                              output.Details.LogRateHz,
                              output.VbbFile.RecordsInOrder.Count,
                              output.Details.CreationDateTime,
                              (TimeSeconds)timeRange.Item1,
                              (TimeSeconds)timeRange.Item2,
                              unit,
                              listOfChannels,
                              output.VbbFile,
                              ascMapping);

            // The text before the first colon is treated as a drive letter. Drives other than "C"
            // are linked only when exactly one removable or network drive name starts with it;
            // zero or several matches leave RemovableDrive unset.
            if (session.SessionKey.Contains(':'))
            {
                string drive = session.SessionKey.Split(':')[0];
                if (drive != "C")
                {
                    var drives = DriveInfo.GetDrives().Where(d => (d.DriveType == DriveType.Removable || d.DriveType == DriveType.Network) && d.Name.StartsWith(drive)).ToList();
                    if (drives.Count == 1)
                        session.RemovableDrive = drives[0];
                }
            }

            // Disabling filters turns off start-record validation for this session.
            if (disableFilters)
                session.IsStartRecordValidationEnabledByUser = false;

            // A sidecar file with the same name and a .vbbses extension holds "key=value" items
            // separated by ';'.
            var sessionextension = Path.ChangeExtension(vbbfile, ".vbbses");
            if (File.Exists(sessionextension))
            {
                var content = File.ReadAllText(sessionextension);
                var contents = content.Split(';');
                foreach (var item in contents)
                {
                    // Items without '=' are skipped, and only the first two parts are used, so
                    // "a=b=c" stores key "a" with value "b".
                    var item2 = item.Split('=');
                    if (item2.Length > 1)
                    {
                        session.SetSessionData(item2[0], item2[1]);
                    }
                }
            }

            // Add necessary calculated channel definitions based on loaded channels
            var service = new CalculatedChannelService();
            service.AddNecessaryCalculatedChannelDefinitionsOnSessionInitiate(session);

            return session;
        }

        private List<SessionChannelInfo> GetSessionChannelInfo(VBoxChannel standardChannels, List<CanChannel> canchannels, Section modulesSection)
        {
            var output = new List<SessionChannelInfo>();

            Enum.GetValues(typeof(VBoxChannel)).Cast<VBoxChannel>().Where(d => (d & standardChannels) != 0).ToList().ForEach(c => output.Add(new SessionChannelInfo(c)));

            int canChannelIndex = 0;
            // With more module lines than channels the difference is negative, so channel 0 reads
            // line -difference and the leading lines are skipped.
            int canchannelModuleCountDiff = canchannels.Count - (modulesSection?.Lines.Count ?? 0);
            canchannels?.ForEach(c =>
            {
                string moduleName = null, canModuleParameter = null;

                if (modulesSection != null)
                {
                    if (canChannelIndex >= canchannelModuleCountDiff)
                    {
                        string moduleData = modulesSection.Lines[canChannelIndex - canchannelModuleCountDiff];
                        // For "ModA-X1-rest" the module name is the trimmed "ModA" and the
                        // parameter is "X1", taken untrimmed; the parameter stays null unless a
                        // second '-' follows with text in between.
                        int index = moduleData.IndexOf("-");
                        if (index != -1)
                        {
                            if (index > 0) moduleName = moduleData.Substring(0, index).Trim();

                            int secondindex = moduleData.IndexOf("-", index + 1);
                            if( secondindex != -1 && secondindex - index > 1)
                            {
                                canModuleParameter = moduleData.Substring(index + 1, secondindex - index - 1);
                            }
                        }
                    }
                }
                output.Add(new SessionChannelInfo(c, moduleName, canModuleParameter));

                canChannelIndex++;
            });
            return output;
        }

        /// <summary>
        /// Standard, calculated and CAN channels are added in that order, keyed by GetKey; only
        /// calculated channels are marked with true, and null lists are skipped.
        /// </summary>
        private List<SessionChannelInfo> GetSessionChannelInfo(List<MelmevoChannel> standardChannels, List<MelmevoChannel> calculatedchannels, List<MelmevoChannel> canchannels)
        {
            var output = new List<SessionChannelInfo>();

            standardChannels?.ForEach(c => output.Add(new SessionChannelInfo(c.GetKey(), c, false, false)));
            calculatedchannels?.ForEach(c => output.Add(new SessionChannelInfo(c.GetKey(), c, true, false)));
            canchannels?.ForEach(c => output.Add(new SessionChannelInfo(c.GetKey(), c, false, false)));
            return output;
        }
    }
}
