using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile.File
{
    /// <summary>
    /// Header information of a data file: the file itself, its creation time, comments and extra
    /// sections, the channels it offers, its line count, log rate and time span.
    /// </summary>
    public class Details : ICloneable
    {
        public Details()
        {
            AvailableCanChannels = new List<CanChannel>();
            AvailableCalculatedChannels = new List<CanChannel>();
        }

        public FileInfo TheFile { get; set; }

        /// <summary>The line under "File created on", e.g. "13/12/2026 @ 10:15:00".</summary>
        public string CreationDateTime { get; set; }

        /// <summary>The [comments] section, or null when the file has none.</summary>
        public Section Comments { get; set; }

        /// <summary>Sections other than the standard ones, kept so a save writes them back.</summary>
        public List<Section> ExtraSections { get; set; }

        public VBoxChannel AvailableChannels { get; set; }

        public List<CanChannel> AvailableCanChannels { get; set; }

        public List<CanChannel> AvailableCalculatedChannels { get; set; }

        public int LineCount { get; set; }

        public double LogRateHz { get; set; }

        public TimeSeconds? StartUtcTime { get; set; }

        public TimeSeconds? EndUtcTime { get; set; }

        /// <summary>The heading of the first sample, when the file has a heading channel.</summary>
        public Melmevo.Core.Heading? FirstHeading { get; set; }

        /// <summary>The position of the first sample, when the file has latitude, longitude and height.</summary>
        public LatitudeMinutes? FirstLatitude { get; set; }

        public LongitudeMinutes? FirstLongitude { get; set; }

        public DistanceMetres? FirstHeight { get; set; }

        public VBoxType VBoxType { get; set; }

        public int UnitModelNumber { get; set; }

        /// <summary>The unit that logged the file, when the file says.</summary>
        public UnitInformation UnitInformation { get; set; }

        /// <summary>Base name and extension of the video files of the [avi] section.</summary>
        public string AVIFileBase { get; set; }

        public string AVIFileExtension { get; set; }

        /// <summary>Free slot for a caller's own object carried with the details.</summary>
        public object CustomObject { get; set; }

        /// <summary>
        /// A copy whose lists and sections can be changed without touching this one.
        /// </summary>
        public object Clone()
        {
            var copy = (Details)MemberwiseClone();
            copy.AvailableCanChannels = AvailableCanChannels == null ? null : new List<CanChannel>(AvailableCanChannels);
            copy.AvailableCalculatedChannels = AvailableCalculatedChannels == null ? null : new List<CanChannel>(AvailableCalculatedChannels);
            copy.ExtraSections = ExtraSections?.Select(s => s.Clone()).ToList();
            copy.Comments = Comments?.Clone();
            return copy;
        }
    }
}
