/*
 * Represents a session read from a VBO file, built from the file's header values, its comments and
 * extra sections, and the reader used for it. Comment lines that start with a prefix and a colon
 * supply the ADAS vehicle role, the serial number, the firmware string and extra AVI base and
 * extension pairs. It also provides video details and lets a down-sampled log rate replace the
 * base one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SessionManager {
    using Melmevo.Core;
    using File = Melmevo.FileRoutines.MelmevoDataFile.File;

    /// <summary>
    /// VBO file session
    /// </summary>
    public class VboSession : InMemorySessionBase, IVideoSupportingSession, IFileSession {
        /// <summary>
        /// Filled on the first read of VideoSyncTimeOffset and kept after that.
        /// </summary>
        private double? videoSyncTimeOffset;
        /// <summary>
        /// NaN means the session is not down-sampled. Any other value turns on DownSampled and
        /// replaces LogRate.
        /// </summary>
        public double DownSampledLogRate { get; set; } = double.NaN;
        public VboSession(string hostid, string sessionKey, string sessionDisplayName, VBoxType type, byte? unitType, GpsEngineType engineType, byte firmWareVersion, double logRate, List<SessionChannelInfo> availableChannels,
            List<KeyValuePair<string, string>> sessiondata,
            string creationDateTime, File.Section commentsSection,List<File.Section> extraSections,TimeSeconds? startTime, TimeSeconds? endTime, UnitInformation unitInfo, string aviFileBase, string aviFileExtension, int samplecount, IEnumerable<Sample> directFileReadForFirstIteration, VBOReader reader)
                              : base(hostid, sessionKey, sessionDisplayName, type, unitType, engineType, firmWareVersion, logRate, samplecount, availableChannels, sessiondata, creationDateTime, startTime, endTime, unitInfo, directFileReadForFirstIteration) {
            this.VideoFileNames = new Dictionary<string, string>();
            this.CommentsSection = commentsSection;
            this.ExtraSections = extraSections;
            this.Reader = reader;
            // Matches the ADAS prefix without regard to case. With no comments section or no such
            // line, neither role flag is set here.
            var adasModeSection = commentsSection?.Lines?.Find(c => c != null && c.StartsWith(AdasModeSectionVbo, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(adasModeSection)) {
                string[] split = adasModeSection.Split(new[] { ':' });
                // The session is the target when the text after the first colon contains the
                // target marker, ignoring case. Any other ADAS line, including one with no colon,
                // marks the subject vehicle.
                this.IsTargetVehicle = split.Length > 1 && split[1].ToLower().Contains(AdasTargetModeVboCheck.ToLower());
                if(!this.IsTargetVehicle) {
                    this.IsSubjectVehicle=true;
                }
            }
            InitialiseVideoRelatedProperties(aviFileBase, aviFileExtension);
        }

        private void InitialiseVideoRelatedProperties(string avibase, string aviextension) {
            this.AviFileBase = avibase;
            this.AviFileExtension = aviextension;
            // Both lists start empty, so they are not null after construction even when there are
            // no AVI comment lines.
            AdditionalAviFileBases = new List<string>();
            AdditionalAviFileExtensions = new List<string>();
            if (CommentsSection?.Lines != null) {
                // This prefix match is case-sensitive. A line such as AdditionalAvi:cam2|avi adds
                // cam2 and avi at the same index, which keeps the two lists aligned.
                var aviSections = CommentsSection.Lines.Where(c => c.StartsWith("AdditionalAvi:")).ToList();
                if (aviSections.Count > 0) {
                    AdditionalAviFileBases = new List<string>();
                    AdditionalAviFileExtensions = new List<string>();
                    foreach (var avi in aviSections) {
                        string aviString = avi.Substring("AdditionalAvi:".Length);
                        string[] aviData = aviString.Split('|');
                        AdditionalAviFileBases.Add(aviData[0]);
                        AdditionalAviFileExtensions.Add(aviData[1]);
                    }
                }
            }          
        }

        internal VBOReader Reader {
            get; set;
        }

        public string AviFileBase { get; set; }
        public string AviFileExtension { get; set; }
        /// <summary>
        /// Only applicable foe dashboards which store the serial number in the file for each session
        /// </summary>
        public override string SerialNumber
        {
            get
            {
                // The value is the text between the first and second colon. A matching line with
                // no colon, or no matching line, gives an empty string.
                var serialSection = CommentsSection?.Lines?.Find(c => c != null && c.StartsWith(SerialNumberSectionVbo, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(serialSection))
                {
                    string[] split = serialSection.Split(new[] { ':' });
                    return split.Length > 1 ? split[1] : string.Empty;
                }
                return string.Empty;
            }
        }

        public override string FirmwareString
        {
            get
            {
                // Parsed the same way as SerialNumber, so a firmware text that contains a colon is
                // cut short at it.
                var firmwareSection = CommentsSection?.Lines?.Find(c => c != null && c.StartsWith(FirmwareVersionSectionVbo, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(firmwareSection))
                {
                    string[] split = firmwareSection.Split(new[] { ':' });
                    return split.Length > 1 ? split[1] : string.Empty;
                }
                return string.Empty;
            }
        }   

        public List<string> AdditionalAviFileBases { get; set; }

        public List<string> AdditionalAviFileExtensions { get; set; }

        public Dictionary<string, string> VideoFileNames { get; }

        public double VideoSyncTimeOffset {
            get {
                if (!this.videoSyncTimeOffset.HasValue) {
                    // One specific unit caption gives -350 and every other caption gives 0. The
                    // value is fixed after the first read.
                    this.videoSyncTimeOffset = this.UnitCaption == "HD Lite" ? -350 : 0;
                }

                return this.videoSyncTimeOffset.Value;
            }
        }

        public bool DownSampled {
            get {
                return !double.IsNaN(this.DownSampledLogRate);
            }
        }

        /// <summary>
        /// Hides the base LogRate with new, so the down-sampled rate is seen only through a
        /// VboSession reference. Code holding the base type still gets the base rate.
        /// </summary>
        public new double LogRate {
            get {
                return this.DownSampled ? this.DownSampledLogRate : base.LogRate;
            }
        }

        public List<File.Section> ExtraSections { get; set; }

        public File.Section CommentsSection { get; set; }
        public override bool HasVideo
        {
            get
            {
                // Video needs both an AVI base name with the window 1 channel and the window 3
                // channel. Either one alone gives false.
                bool hasPreviewWindowAvi = !string.IsNullOrEmpty(this.AviFileBase) && AllAvailableChannels.Any(c=> c.StandardChannel == VBoxChannel.SessionVideoWindow1);
                bool hasRearWindowAvi = AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.SessionVideoWindow3);
                return hasPreviewWindowAvi && hasRearWindowAvi;
            }
        }
    }
}
