/*
 * Holds the metadata of one VBOX logging session or file: log rate, unit and GPS engine,
 * standard-channel flags, CAN channels, video file names, session-data "key:value" lines and the
 * comments section. The main constructor reads this metadata and derives several values from it:
 * extra video entries from the comment lines, a creation time parsed from free text, the sample
 * interval and its decimal precision, unique CAN channel names, and a fixed GPS latency when no
 * dual-antenna channel exists. Extra videos are kept in two parallel lists that the
 * CommentsSection getter writes back into comment lines. VideoMerge grows those lists and adds
 * channels numbered from 2, and GetAVIIndexChannel and GetFileNameFromAVIIndex map those numbers
 * back to list positions by subtracting 2.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.DataSource;
using System.Globalization;
using Melmevo.Core;
using System.Windows.Input;
using System.IO;
using CanChannel = Melmevo.DataSource.CanChannel;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class SampleInfo
    {
        /// <summary>
        /// Prefix of a comment line that records one extra video as "base|extension"; the
        /// constructor parses these lines and the CommentsSection getter writes them.
        /// </summary>
        private const string AdditionalAviCommentSectionHeader = "AdditionalAvi:";
        List<CanChannel> availableAdditionalChannels;
        /// <summary>
        /// Only the full constructor sets this to an empty list; the two internal constructors
        /// leave it null.
        /// </summary>
        readonly List<CanChannel> additionalChannelsCreatedByPreviousPlugins;
        VBoxChannel availableStandardChannels;
        readonly string sessionName;
        string onlineSessionTitle;
        string renamedFileFullPath;
        /// <summary>
        /// Fixed latency worked out once in the full constructor, and only when there is no
        /// dual-antenna channel; null otherwise, so GetGpsLatency then works it out per sample.
        /// </summary>
        readonly double? gpsLatency;
        bool isFile;
        double logRate;
        /// <summary>
        /// One sample period in seconds (1 / logRate), rounded to three decimals after its
        /// precision is derived.
        /// </summary>
        readonly double minimumTimeInterval;
        readonly int minimumTimeIntervalPrecision;
        readonly VBoxType type;
        string melmevoName;
        bool isLoaded;
        GpsEngineType engineType;
        byte firmWareVersion;
        bool hasDualAntennaChannel;
        List<string> sessionData;
        byte? unitType;
        UnitInformation unitInfo;
        string aviFileBase;
        /// <summary>
        /// Parallel to additionalAviFileExtensions: entry i of both lists describes one extra
        /// video, and both lists are created and added to together.
        /// </summary>
        List<string> additionalAviFileBases;
        string aviFileExtension;
        List<string> additionalAviFileExtensions;
        DateTime creationDateTime;
        readonly TimeSeconds? startTime;
        TimeSeconds? endTime;
        bool downSampled;
        Section commentsSection;
        /// <summary>
        /// Lower-cased CAN channel names that occur more than once; null when there are none.
        /// </summary>
        List<string> duplicateChannelNames;
        bool canData;
        List<double> audioTags;
        bool isModified;
        Guid id;        
        double totalElapsedTimeInSeconds;
        double totalDistanceTravelledInMetres;
        bool currentlySavingSessionDetailsInVbo;
        /// <summary>
        /// Lazily cached result of the VB3iS check; null until IsVB3iS is first read.
        /// </summary>
        bool? isvb3is;
        #region Constructor      
        /// <summary>
        /// Minimal instance for a named session or file; marked loaded, but it has no log rate,
        /// channels or latency.
        /// </summary>
        internal SampleInfo(string sessionName, bool isfile)
        {
            id = Guid.NewGuid();
            this.sessionName = sessionName;
            IsLoaded = true;
            isFile = isfile;
        }

        /// <summary>
        /// Minimal instance with only a unit type and log rate; the interval, precision and channel
        /// fields stay at their defaults.
        /// </summary>
        internal SampleInfo(VBoxType vBoxType, double logRate)
        {
            id = Guid.NewGuid();
            this.logRate = logRate;
            type = vBoxType;
        }

        /// <summary>
        /// Builds from parsed file details, using the file's full path as the session name, an
        /// empty session-data list and isFile true. CAN channels are copied into new objects, so
        /// renaming duplicates does not change the objects held by the details.
        /// </summary>
        public SampleInfo(Details filedetails) : this(filedetails.VBoxType, filedetails.UnitInformation.UnitType, filedetails.UnitInformation.GpsEngine,
            (byte)filedetails.UnitInformation.FirmwareVersion, filedetails.LogRateHz, filedetails.AvailableChannels,
            filedetails.AvailableCanChannels.Select(c => new CanChannel {Name = c.Name, Units = c.Units}).ToList(), 
            filedetails.TheFile.FullName,
            new List<string>(), true,
            filedetails.CreationDateTime, filedetails.Comments, filedetails.StartUtcTime,
            filedetails.EndUtcTime, filedetails.UnitInformation, filedetails.AVIFileBase, filedetails.AVIFileExtension)
        {
        }

        public SampleInfo(VBoxType type, byte? unitType, GpsEngineType engineType, byte firmWareVersion, double logRate,
            VBoxChannel availableStandardChannels, List<CanChannel> availableCanChannels, string sessionName, List<string> sessiondata, bool isFile, string creationDateTime,
            Section commentsSection, TimeSeconds? startTime, TimeSeconds? endTime, UnitInformation unitInfo = null,
            string aviFileBase = null, string aviFileExtension = null, bool downSampled = false)
        {
            id = Guid.NewGuid();
            this.commentsSection = commentsSection;
            // Each "AdditionalAvi:base|ext" line adds one entry to both parallel lists, e.g.
            // "AdditionalAvi:CAM|avi" gives base "CAM" and extension "avi".
            if (this.commentsSection != null && this.commentsSection.Lines != null)
            {
                var additionalAviComments = this.commentsSection.Lines.Where(c => c.StartsWith(AdditionalAviCommentSectionHeader)).ToList();
                if (additionalAviComments.Count != 0)
                {
                    additionalAviFileBases = new List<string>();
                    additionalAviFileExtensions = new List<string>();
                    foreach (var comment in additionalAviComments)
                    {
                        var splitComment = comment.Substring(AdditionalAviCommentSectionHeader.Length).Split('|');
                        additionalAviFileBases.Add(splitComment[0]);
                        additionalAviFileExtensions.Add(splitComment[1]);
                    }
                }
            }
            this.type = type;
            this.logRate = logRate;
            // A NaN log rate marks the session as CAN data; the interval then becomes NaN and the
            // precision loop below never runs, leaving precision 0.
            canData = double.IsNaN(this.logRate);
            
            sessionData = sessiondata;
            this.unitType = unitType;
            minimumTimeInterval = 1 / this.logRate;            
            this.unitInfo = unitInfo;
            this.aviFileBase = aviFileBase;
            this.startTime = startTime;
            this.endTime = endTime;
            this.aviFileExtension = aviFileExtension;

            // The free-text creation line is normalised and then parsed as day-first (en-GB) and,
            // failing that, month-first (en-US); if both fail, creationDateTime keeps its default
            // value and no exception escapes.
            if (!string.IsNullOrEmpty(creationDateTime))
            {
                try
                {
                    // Lower-casing happens first, so the prefix match is case-insensitive and the
                    // later upper-case "A.M"/"P.M" replacements meet only lower-case text.
                    creationDateTime = creationDateTime.ToLower(CultureInfo.InvariantCulture).Replace("file created on ", string.Empty);
                    creationDateTime = creationDateTime.Replace("at", string.Empty);
                    creationDateTime = creationDateTime.Replace("@", string.Empty);

                    creationDateTime = creationDateTime.Replace("a.m", "am");
                    creationDateTime = creationDateTime.Replace("p.m", "pm");
                    creationDateTime = creationDateTime.Replace("A.M", "AM");
                    creationDateTime = creationDateTime.Replace("P.M", "PM");

                    try
                    {
                        this.creationDateTime = DateTime.Parse(creationDateTime, new CultureInfo("en-GB"));
                    }
                    catch
                    {                        
                        try
                        {
                            this.creationDateTime = DateTime.Parse(creationDateTime, new CultureInfo("en-US"));
                        }
                        catch
                        {                            
                        }                        
                    }
                }
                catch
                {
                }
            }

            // melmevoName stays null when there is no unit type or no module lists it.
            if (unitType.HasValue)
            {
                var module = Modules.List.FirstOrDefault(c => c.UnitType == unitType);
                if (module != null)
                {
                    melmevoName = module.MelmevoName;
                }
            }

            // Counts how many times the interval must be multiplied by 10 before it rounds to a
            // non-zero whole number. At 20 Hz, 0.05 → 0.5 (Math.Round rounds half to even, giving
            // 0) → 5, so the precision is 2. At 10 Hz, 0.1 → 1 gives 1.
            var i = 0;
            var d = minimumTimeInterval;
            while (Math.Round(d, 0) == 0)
            {
                d *= 10;
                i++;
            }
            minimumTimeIntervalPrecision = i;
            // Rounding comes after the precision is found, so at 3 Hz the precision is 1 (0.333… →
            // 3.33…) and the stored interval is 0.333.
            minimumTimeInterval = Math.Round(minimumTimeInterval, 3);

            // Clears that single flag bit from the incoming mask, so the stored standard-channel
            // set never contains it.
            availableStandardChannels &= ~(VBoxChannel)0x10000000L;
            this.availableStandardChannels = availableStandardChannels;

            if (availableCanChannels != null)
            {
                // Groups the names case-insensitively. For "Speed", "speed" and "Rpm", the key
                // "speed" is recorded as a duplicate.
                foreach (var c in (from c in availableCanChannels select c.Name.ToLowerInvariant()).GroupBy(n => n).Where(c => c.Count() > 1))
                {
                    if (duplicateChannelNames == null)
                    {
                        duplicateChannelNames = new List<string>();
                    }

                    duplicateChannelNames.Add(c.Key);
                }

                // This renames the caller's channel objects in place.
                ApplyDuplicateChannels(availableCanChannels);
            }

            availableAdditionalChannels = availableCanChannels;
            additionalChannelsCreatedByPreviousPlugins = new List<CanChannel>();
            this.sessionName = sessionName;
            this.isFile = isFile;
            // Tested on the masked value, so the dual-antenna flag decides whether latency is
            // fixed now or read per sample.
            hasDualAntennaChannel = (availableStandardChannels & VBoxChannel.DualAntenna) != 0;

            if (!hasDualAntennaChannel)
            {
                gpsLatency = VBoxData.GetGpsLatency(this.type, engineType, firmWareVersion, false);
            }

            this.engineType = engineType;
            this.firmWareVersion = firmWareVersion;
            this.downSampled = downSampled;
        }

        /// <summary>
        /// Appends "_1", "_2", … in list order to every name matching a duplicate key regardless of
        /// case, e.g. "Speed", "speed" become "Speed_1", "speed_2". This makes the names unique
        /// while keeping their order.
        /// </summary>
        internal void ApplyDuplicateChannels(List<CanChannel> availableCanChannels)
        {
            if (duplicateChannelNames != null)
            {
                foreach (var dc in duplicateChannelNames)
                {
                    int i = 1;
                    foreach (var c in availableCanChannels)
                    {
                        if (string.Compare(c.Name, dc, true) == 0)
                        {
                            c.Name = c.Name + "_" + i;
                            i++;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The constructor re-runs with a null creation string, so no parsing happens, and the
        /// initializer then copies the already-parsed values. Channel and session-data lists are
        /// new lists holding the same items. Names suffixed earlier are no longer duplicates, so
        /// nothing is renamed twice. The extra-video lists, duplicate names and audio tags are the
        /// same list instances as the source, so changes through either object show in both.
        /// </summary>
        internal SampleInfo Clone()
        {
            return new SampleInfo(type, unitType, engineType, firmWareVersion, logRate, availableStandardChannels, availableAdditionalChannels?.ToList(),
                    sessionName, sessionData?.ToList(), isFile, null, commentsSection, startTime, endTime, unitInfo, aviFileBase, aviFileExtension, downSampled)
            {
                creationDateTime = this.creationDateTime,
                onlineSessionTitle = this.onlineSessionTitle,
                renamedFileFullPath = this.renamedFileFullPath,
                melmevoName = this.melmevoName,
                isLoaded = this.isLoaded,
                hasDualAntennaChannel = this.hasDualAntennaChannel,
                additionalAviFileBases = this.additionalAviFileBases,
                additionalAviFileExtensions = this.additionalAviFileExtensions,
                duplicateChannelNames = this.duplicateChannelNames,
                canData = this.canData,
                audioTags = this.audioTags,
                isModified = this.isModified
            };
        }
        /// <summary>
        /// Gets if the current session has a video associated with it
        /// </summary>
        public bool HasVideo
        {
            get
            {
                // Needs a primary video base name and both the video file name and video sync time
                // flags.
                return !string.IsNullOrEmpty(AviFileBase) && (availableStandardChannels & VBoxChannel.VideoFileName) != 0 &&
                    (availableStandardChannels & VBoxChannel.VideoSyncTime) != 0;
            }
        }
       
        /// <summary>
        /// Collects every video of the merged sessions into this one. The first video found becomes
        /// the primary one if none is set. Later videos go into the parallel extra lists unless
        /// they equal the primary, or unless their base and their extension each already appear in
        /// those lists.
        /// </summary>
        internal void VideoMerge(List<SampleInfo> mergeSampleInfos)
        {
            foreach (var s in mergeSampleInfos)
            {
                foreach (var aviFileInfo in s.AllAviFileBasesAndExtension)
                {
                    if (string.IsNullOrEmpty(aviFileBase))
                    {
                        aviFileBase = aviFileInfo.Item1;
                        aviFileExtension = aviFileInfo.Item2;
                    }
                    else if ((aviFileBase != aviFileInfo.Item1 || aviFileExtension != aviFileInfo.Item2) &&
                        (additionalAviFileBases == null || additionalAviFileExtensions == null || !additionalAviFileBases.Contains(aviFileInfo.Item1) || !additionalAviFileExtensions.Contains(aviFileInfo.Item2)))
                    {
                        if (additionalAviFileBases == null)
                        {
                            additionalAviFileBases = new List<string>();
                            additionalAviFileExtensions = new List<string>();
                        }
                        additionalAviFileBases.Add(aviFileInfo.Item1);
                        additionalAviFileExtensions.Add(aviFileInfo.Item2);
                    }
                }
            }

            // Create Channels for Merged Videos
            if ((availableStandardChannels & VBoxChannel.VideoFileName) == 0)
            {
                // With no standard video channel yet, the video uses the standard pair of flags
                // and no numbered channels are made.
                availableStandardChannels = availableStandardChannels | VBoxChannel.VideoFileName | VBoxChannel.VideoSyncTime;
            }
            else
            {
                if (availableAdditionalChannels == null)
                {
                    availableAdditionalChannels = new List<CanChannel>();
                }
                // Numbering starts at 2 because the standard channels act as video 1. Only index
                // channels start with the VideoFileName name, so with none present the new pair is
                // VideoFileName2/VideoSyncTime2.
                int n = availableAdditionalChannels.Count(c => c.Name.StartsWith(VBoxChannel.VideoFileName.ToString()));
                n += 2;
                string videoindex = VBoxChannel.VideoFileName.ToString() + n;
                string videosync = VBoxChannel.VideoSyncTime.ToString() + n;
                availableAdditionalChannels.Add(new CanChannel { Name = videoindex, Units = string.Empty });
                availableAdditionalChannels.Add(new CanChannel { Name = videosync, Units = string.Empty });
            }
            // Every numbered video channel in a merged session gets its own new numbered pair
            // here, counted on from the channels added so far.
            foreach (var mergeSampleInfo in mergeSampleInfos)
            {
                if (mergeSampleInfo.AvailableAdditionalChannels != null)
                {
                    foreach (var additionalChannel in mergeSampleInfo.availableAdditionalChannels.Where(c => c.Name.StartsWith(VBoxChannel.VideoFileName.ToString())))
                    {
                        if (availableAdditionalChannels == null)
                        {
                            availableAdditionalChannels = new List<CanChannel>();
                        }
                        int n = availableAdditionalChannels.Count(c => c.Name.StartsWith(VBoxChannel.VideoFileName.ToString()));
                        n += 2;
                        string videoindex = VBoxChannel.VideoFileName.ToString() + n;
                        string videosync = VBoxChannel.VideoSyncTime.ToString() + n;
                        availableAdditionalChannels.Add(new CanChannel { Name = videoindex, Units = string.Empty });
                        availableAdditionalChannels.Add(new CanChannel { Name = videosync, Units = string.Empty });
                    }
                }
            }

            IsModified = true;
        }

        internal string PortName { get; set; }
        /// <summary>
        /// Stores a UTC time for an audio note; the list is created on the first tag, so AudioTags
        /// stays null until then.
        /// </summary>
        public void AddAudioTag(double utcTime)
        {
            if(audioTags == null)
            {
                audioTags = new List<double>();
            }

            audioTags.Add(utcTime);
        }

        public List<double> AudioTags => audioTags;
       
        internal Guid Id => id;

        /// <summary>
        /// Lazily yields, in tag order, the audio file name resolved for each tag, and only when
        /// that file exists on disk. Nothing is cached, so each enumeration checks the disk again.
        /// </summary>
        public IEnumerable<string> AudioFileNames
        {
            get
            {
                if (audioTags != null)
                {
                    foreach (var utcTime in audioTags)
                    {
                        var audioFileName = CommonFunctions.Instance.GetAudioFileName(utcTime, this);
                        
                        if (!string.IsNullOrEmpty(audioFileName) && System.IO.File.Exists(audioFileName))
                        {
                            yield return audioFileName;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Yields the primary video first when it has a base name, then each extra video in list
        /// order. Index i of the extra bases is paired with index i of the extensions.
        /// </summary>
        internal IEnumerable<Tuple<string, string>> AllAviFileBasesAndExtension
        {
            get
            {
                if (!string.IsNullOrEmpty(AviFileBase))
                {
                    yield return new Tuple<string, string>(AviFileBase, AviFileExtension);
                }
                if (additionalAviFileBases != null)
                {
                    for (int i = 0; i < additionalAviFileBases.Count; i++)
                    {
                        yield return new Tuple<string, string>(additionalAviFileBases[i], additionalAviFileExtensions[i]);
                    }
                }
            }
        }

        internal List<string> AdditionalAviFileBases
        {
            get => additionalAviFileBases;
            set => additionalAviFileBases = value;
        }

        internal List<string> AdditionalAviFileExtensions
        {
            get => additionalAviFileExtensions;
            set => additionalAviFileExtensions = value;
        }

        /// <summary>
        /// The getter also writes each extra video back as an "AdditionalAvi:base|ext" line,
        /// skipping lines already present. If needed it first creates a "comments" section or its
        /// line list. This is the reverse of the constructor's parsing, so saved comments reload
        /// the same extra videos.
        /// </summary>
        public Section CommentsSection
        {
            get
            {
                if (AdditionalAviFileBases != null && AdditionalAviFileBases.Count != 0)
                {
                    for (int i = 0; i < AdditionalAviFileBases.Count; i++)
                    {
                        var composedAviCommentLine = AdditionalAviCommentSectionHeader + AdditionalAviFileBases[i] + "|" + AdditionalAviFileExtensions[i];
                        if (commentsSection == null)
                        {
                            commentsSection = new Section("comments");
                        }
                        if (commentsSection.Lines == null)
                        {
                            commentsSection.Lines = new List<string>();
                        }
                        if (!commentsSection.Lines.Contains(composedAviCommentLine))
                        {
                            commentsSection.Lines.Add(composedAviCommentLine);
                        }
                    }
                }
                return commentsSection;
            }
        }

        public bool IsModified { get => isModified; set => isModified = value; }

        public TimeSeconds? StartTime => startTime;

        public TimeSeconds? EndTime
        {
            get => endTime;
            internal set => endTime = value;
        }

        public double TotalElapsedTimeInSeconds
        {
            get => totalElapsedTimeInSeconds;
            internal set => totalElapsedTimeInSeconds = value;
        }

        public double TotalDistanceTravelledInMetres
        {
            get => totalDistanceTravelledInMetres;
            internal set => totalDistanceTravelledInMetres = value;
        }

        public DateTime CreationDateTime => creationDateTime;

        public bool DownSampled => downSampled;

        /// <summary>
        /// True when the list is null or has no entries.
        /// </summary>
        public bool EmptySessionData => sessionData == null || sessionData.Count == 0;

        public UnitInformation UnitInfo => unitInfo;

        public byte? UnitType => unitType;

        public GpsEngineType EngineType => engineType;

        public byte FirmWareVersion => firmWareVersion;

        public string AviFileBase => aviFileBase;

        public string AviFileExtension => aviFileExtension;

        public List<CanChannel> AvailableAdditionalChannels => availableAdditionalChannels;

        public List<CanChannel> AdditionalChannelsCreatedByPreviousPlugins => additionalChannelsCreatedByPreviousPlugins;

        public VBoxChannel AvailableStandardChannels => availableStandardChannels;

        public bool IsFile => isFile;

        public List<string> SessionDataItems => sessionData;

        public ObservableCollection<VehiclePoint> VehiclePointsInSessionData { get; set; }

        /// <summary>
        /// Uses the online title first, then the file name without its folder for file sessions,
        /// and otherwise the session name.
        /// </summary>
        public string SessionCaption
        {
            get
            {
                if (!string.IsNullOrEmpty(onlineSessionTitle))
                {
                    return onlineSessionTitle;
                }
                if (IsFile)
                {
                    return System.IO.Path.GetFileName(CurrentFileName);
                }
                return SessionName;
            }
        }

        internal List<string> DuplicateChannelNames => duplicateChannelNames;
        public string SessionName => sessionName;
        /// <summary>
        /// Only a real change of value raises InvalidateRequerySuggested, which makes WPF commands
        /// check their CanExecute state again.
        /// </summary>
        public bool CurrentlySavingSessionDetailsInVbo
        {
            get => currentlySavingSessionDetailsInVbo;
            internal set
            {
                if (currentlySavingSessionDetailsInVbo != value)
                {
                    currentlySavingSessionDetailsInVbo = value;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Reading falls back to the session name when no online title is set, so check
        /// HasOnlineSessionTitle to tell whether a title was really given.
        /// </summary>
        public string OnlineSessionTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(onlineSessionTitle))
                {
                    return onlineSessionTitle;
                }
                return sessionName;
            }
            set => onlineSessionTitle = value;
        }

        internal bool HasOnlineSessionTitle => !string.IsNullOrEmpty(onlineSessionTitle);

        /// <summary>
        /// For file sessions, the renamed path wins over the original path kept in sessionName; for
        /// other sessions the result is null.
        /// </summary>
        public string CurrentFileName { get { if (isFile) { return string.IsNullOrEmpty(renamedFileFullPath) ? sessionName : renamedFileFullPath; } return null; } }
        public string MelmevoName => melmevoName;

        public double LogRate => logRate;

        public bool CanData => canData;

        public double MinimumTimeInterval => minimumTimeInterval;

        public int MinimumTimeIntervalPrecision => minimumTimeIntervalPrecision;

        public VBoxType Type => type;

        /// <summary>
        /// The check runs once, on first read, and the result is cached; changing unitInfo later
        /// does not reset it.
        /// </summary>
        public bool IsVB3iS
        {
            get
            {
                if (!isvb3is.HasValue)
                {
                    isvb3is = UnitInformationExtension.IsVb3iS(unitInfo);
                }

                return isvb3is == true;
            }
        }

        public bool IsLoaded { get => isLoaded; set => isLoaded = value; }

        #region Supporting methods
        /// <summary>
        /// Moves the current file to a new name in the same folder and records the new path, so
        /// CurrentFileName and SessionCaption follow it while SessionName keeps the original. This
        /// does nothing for sessions that are not files or not loaded. File.Move throws if the
        /// target already exists.
        /// </summary>
        internal void RenameFile(string newFileName)
        {
            if (IsFile && IsLoaded)
            {
                var oldFileName = CurrentFileName;
                var newFileNameFullPath = Path.Combine(Path.GetDirectoryName(oldFileName), newFileName);
                File.Move(oldFileName, newFileNameFullPath);
                renamedFileFullPath = newFileNameFullPath;
            }
        }        
        #endregion

        /// <summary>
        /// Finds the first entry whose text begins with "key:", ignoring case. It returns the rest
        /// with "&lt;CRLF&gt;" turned into a real line break, e.g. "driver:A&lt;CRLF&gt;B" for key
        /// "Driver" gives "A\r\nB". An entry that is exactly "key:" gives an empty string, and a
        /// missing key or null list gives null.
        /// </summary>
        public string GetSessionData(string key)
        {
            if (sessionData != null)
            {
                foreach (var session in sessionData)
                {
                    if (session.StartsWith(key + ":", true, CultureInfo.InvariantCulture))
                    {
                        if (session.Length > key.Length + 1)
                        {
                            return session.Substring(key.Length + 1).Replace("<CRLF>", "\r\n");
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }                
            }
            return null;
        }

        /// <summary>
        /// Replaces the first matching entry by removing it and appending "key:value" at the end,
        /// so the entry moves to the end of the list. The value is stored as given, without
        /// "&lt;CRLF&gt;" encoding. This does nothing when there is no session-data list.
        /// </summary>
        public void SetSessionDataInMemory(string key, string value)
        {
            if (sessionData != null)
            {
                var d = sessionData.FirstOrDefault(c => c.StartsWith(key + ":", true, CultureInfo.InvariantCulture));
                if (d != null)
                {
                    sessionData.Remove(d);
                }

                sessionData.Add(key + ":" + value);
            }
        }
      
        /// <summary>
        /// The primary video maps to the standard VideoFileName/VideoSyncTime channels. Extra video
        /// i maps to channels named with suffix i + 2, matching the numbering VideoMerge uses; e.g.
        /// the first extra video gives "VideoFileName2". An unknown video leaves both outputs null.
        /// </summary>
        internal void GetAVIIndexChannel(string aviFileBase, string aviFileExtension, out MelmevoChannel aviIndexChannel, out MelmevoChannel aviSyncTimeChannel)
        {
            aviIndexChannel = null;
            aviSyncTimeChannel = null;

            if(AviFileBase == aviFileBase && AviFileExtension == aviFileExtension)
            {
                aviIndexChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoFileName);
                aviSyncTimeChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoSyncTime);
                return;
            }

            if (additionalAviFileBases != null && additionalAviFileBases.Count != 0)
            {
                int aviFileIndex = 0;
                for (; aviFileIndex < additionalAviFileBases.Count; aviFileIndex++)
                {
                    if(additionalAviFileBases[aviFileIndex] == aviFileBase && additionalAviFileExtensions[aviFileIndex] == aviFileExtension)
                    {
                        break;
                    }
                }

                if (aviFileIndex < additionalAviFileBases.Count)
                {
                    string aviPrefix = (aviFileIndex + 2).ToString();
                    aviIndexChannel = new MelmevoChannel(VBoxChannel.VideoFileName.ToString() + aviPrefix, 0, string.Empty);
                    aviSyncTimeChannel = new MelmevoChannel(VBoxChannel.VideoSyncTime.ToString() + aviPrefix, 0, string.Empty);
                }
            }
        }

        /// <summary>
        /// Builds the video file path next to the session file from a base name, a zero-padded
        /// index and an extension, adding a dot if the extension lacks one.
        /// </summary>
        internal string GetFileNameFromAVIIndex(MelmevoChannel aviIndexChannel, double aviIndex)
        {
            // Tries four-digit padding, then three-digit; e.g. base "VID", index 7, extension
            // "avi" tries "VID0007.avi", then "VID007.avi". The result is null unless the last
            // candidate tried exists.
            var zeroPaddingText = "0000";
            string aviFileName = null;
            var directory = Path.GetDirectoryName(SessionName);
            do
            {
                string aviFileWithoutFullPath;
                if (aviIndexChannel.StandardChannel == VBoxChannel.VideoFileName)
                {
                    if (AviFileBase == null)
                        break;

                    aviFileWithoutFullPath = AviFileBase + aviIndex.ToString(zeroPaddingText) + (aviFileExtension.StartsWith(".") ? aviFileExtension : "." + aviFileExtension);
                }
                else
                {
                    // A numbered channel name minus the VideoFileName prefix gives its suffix;
                    // e.g. "VideoFileName3" → 3 → extra-video index 1.
                    var index = Convert.ToInt32(aviIndexChannel.Name.Replace(VBoxChannel.VideoFileName.ToString(), string.Empty)) - 2;

                    if (additionalAviFileBases[index] == null)
                        break;

                    aviFileWithoutFullPath = additionalAviFileBases[index] + aviIndex.ToString(zeroPaddingText) + (additionalAviFileExtensions[index].StartsWith(".") ? additionalAviFileExtensions[index] : "." + additionalAviFileExtensions[index]);
                }

                aviFileName = Path.Combine(directory, aviFileWithoutFullPath);
                if (zeroPaddingText.Length > 3)
                {
                    zeroPaddingText = zeroPaddingText.Substring(0, zeroPaddingText.Length - 1);
                }
                else
                {
                    zeroPaddingText = null;
                }
            } while (zeroPaddingText != null && !File.Exists(aviFileName));

            if (!File.Exists(aviFileName))
                aviFileName = null;

            return aviFileName;
        }

        /// <summary>
        /// Returns the fixed latency when one was set. With a dual-antenna channel it instead asks
        /// for the latency per sample, based on whether that sample's dual-antenna value equals 1.
        /// Instances from the two internal constructors have neither, so they get 0.
        /// </summary>
        public double GetGpsLatency(Melmevo.FileRoutines.Sample sample)
        {
            if (gpsLatency.HasValue)
            {
                return gpsLatency.Value;
            }            

            if(hasDualAntennaChannel)
            {                
                return VBoxData.GetGpsLatency(type, engineType, firmWareVersion, sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.DualAntenna).Value == 1);
            }

            return 0;
        }
    }
}
