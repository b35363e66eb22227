/*
 * Summarises a set of input files. It holds one FileInfo per file, plus the union and the
 * intersection of their standard channel flags and of their additional CAN channel lists. Callers
 * build it with all values precomputed. The internal methods later change only the union values;
 * the intersections stay as given. The collection properties wrap the stored lists in read-only
 * views instead of copying them.
 */
namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

    [CLSCompliant(false)]
    public class MultipleFileInfo
    {
        /// <summary>
        /// Kept as passed in, without a copy, so changes to the caller's list show through
        /// FileInfos.
        /// </summary>
        private readonly List<FileInfo> fileInfos;
        private List<CanChannel> additionalChannelsUnion;
        private VBoxChannel standardChannelsUnion;

        private VBoxChannel standardChannelsIntersection;
        private List<CanChannel> additionalChannelsIntersection;

        public MultipleFileInfo(
            List<FileInfo> fileinfos,
            VBoxChannel standardchannelsUnion,
            List<CanChannel> additionalchannelsUnion,
            VBoxChannel standardchannelsIntersection,
            List<CanChannel> additionalChannelsIntersection)
        {
            this.fileInfos = fileinfos;
            this.standardChannelsUnion = standardchannelsUnion;
            this.additionalChannelsUnion = additionalchannelsUnion;
            this.standardChannelsIntersection = standardchannelsIntersection;
            this.additionalChannelsIntersection = additionalChannelsIntersection;
        }

        public ReadOnlyCollection<CanChannel> AdditionalChannelsUnion
        {
            // A new wrapper on each read, over whichever list the field holds at that moment.
            get { return new ReadOnlyCollection<CanChannel>(this.additionalChannelsUnion); }
        }

        public ReadOnlyCollection<CanChannel> AdditionalChannelsIntersection
        {
            get { return new ReadOnlyCollection<CanChannel>(this.additionalChannelsIntersection); }
        }

        public VBoxChannel StandardChannelsUnion
        {
            get { return this.standardChannelsUnion; }
        }

        public VBoxChannel StandardChannelsIntersection
        {
            get { return this.standardChannelsIntersection; }
        }

        public ReadOnlyCollection<FileInfo> FileInfos
        {
            get { return new ReadOnlyCollection<FileInfo>(this.fileInfos); }
        }

        internal void UnionAdditionalChannels(IEnumerable<CanChannel> channels)
        {
            // Replaces the list with a new one whose duplicates are removed by CanChannel's
            // equality. Wrappers returned earlier keep showing the old list.
            this.additionalChannelsUnion = this.additionalChannelsUnion.Union(channels).ToList();
        }

        internal void UpdateUnionAdditionalChannels(IEnumerable<CanChannel> channels)
        {
            // Removes union entries whose name matches no given channel, ignoring case. With a
            // union of {A, B, C} and channels {a, c}, only B is removed. The list is changed in
            // place.
            var toRemove = this.additionalChannelsUnion.Where(c => channels.All(x => !string.Equals(x.Name, c.Name, StringComparison.InvariantCultureIgnoreCase))).ToList();
            this.additionalChannelsUnion.RemoveAll(r => toRemove.Contains(r));
        }

        internal void UnionStandardChannels(VBoxChannel channels)
        {
            // Adds the given flags to the union; the intersection is left unchanged.
            this.standardChannelsUnion |= channels;
        }

        /// <summary>
        /// Per-file details: name, time span, log rate, line count and the parts of an associated
        /// AVI file name. Only the AVI parts can be changed after construction.
        /// </summary>
        public class FileInfo
        {
            private readonly TimeSeconds? endTime;
            private readonly TimeSeconds? startTime;
            private double logRate;

            private int lineCount;
            private string aviFileBase;
            private string aviFileExt;
            private string name;

            public FileInfo(string name, TimeSeconds? starttime, TimeSeconds? endtime, double lograte, int linecount, string aviFileBase, string aviFileExt)
            {
                this.name = name;
                this.startTime = starttime;
                this.endTime = endtime;
                this.logRate = lograte;
                this.lineCount = linecount;
                this.aviFileBase = aviFileBase;
                this.aviFileExt = aviFileExt;
            }

            public string Name
            {
                get { return this.name; }
            }

            public string AviFileBase
            {
                get
                {
                    return this.aviFileBase;
                }

                set
                {
                    this.aviFileBase = value;
                }
            }

            public string AviFileExt
            {
                get
                {
                    return this.aviFileExt;
                }

                set
                {
                    this.aviFileExt = value;
                }
            }

            public TimeSeconds? EndTime
            {
                get { return this.endTime; }
            }

            public TimeSeconds? StartTime
            {
                get { return this.startTime; }
            }

            public double LogRate
            {
                get { return this.logRate; }
            }

            public int LineCount
            {
                get { return this.lineCount; }
            }
        }
    }
}
