using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// Writes the file (with its added channels) to <paramref name="saveasfileName"/> through the
        /// VBB writer (VbbBinaryWriterExtensionMethods): header, dictionaries, binary blocks, channel
        /// groups, then the samples in file order. Samples whose time falls in one of the ranges are
        /// left out; with <paramref name="deleteSampleMarkers"/> the GNSS event group (the samples'
        /// markers) is left out, definition and samples.
        /// </summary>
        public Task SaveAsync(string saveasfileName, bool deleteSampleMarkers, List<(double?, double?)> inclusionRangeToDelete, Action<double> progress, CancellationToken? cancellationToken = null)
        {
            return Task.Run(() =>
            {
                List<RecordId> idsToSave = deleteSampleMarkers ? ChannelGroups.Select(g => (RecordId)g.Id).Where(id => id != RecordId.GnssEvent).ToList() : null;
                using (var stream = new FileStream(saveasfileName, FileMode.Create, FileAccess.Write))
                using (var writer = new BinaryWriter(stream))
                {
                    writer
                        .AppendVbbHeader(CreationDate, IsByteSwapped)
                        .AppendVbbDictionaries(IsByteSwapped, Dictionaries)
                        .AppendVbbBinaryDataBlocks(this)
                        .AppendVbbChannelGroups(IsByteSwapped, ChannelGroups, true, idsToSave)
                        .AppendVbbSampleGroups(this, true, idsToSave, inclusionRangeToDelete, progress, cancellationToken);
                }
            });
        }

        /// <summary>
        /// The dictionary values kept in memory go onto <paramref name="vbbFile"/>: an item of the
        /// same group and key is replaced, one it lacks is added.
        /// </summary>
        public static void CopyDictionaryValues(List<DictionaryItemDefinition> dictionaries, VbbFile vbbFile)
        {
            foreach (var item in dictionaries)
            {
                int index = vbbFile.Dictionaries.FindIndex(d => d.GroupId == item.GroupId && d.Key == item.Key);
                if (index < 0)
                {
                    vbbFile.Dictionaries.Add(item);
                }
                else
                {
                    vbbFile.Dictionaries[index] = item;
                }
            }
        }

        /// <summary>
        /// Offsets and scales of the channels of <paramref name="source"/> go onto the channels of
        /// the same group and key in <paramref name="target"/>.
        /// </summary>
        public static void CopyOffsetsAndScale(VbbFile source, VbbFile target)
        {
            foreach (var sourceGroup in source.ChannelGroups)
            {
                var targetGroup = target.ChannelGroups.Find(g => g.Id == sourceGroup.Id);
                if (targetGroup == null)
                {
                    continue;
                }

                foreach (var sourceChannel in sourceGroup.Channels.Select(c => c.Channel))
                {
                    var targetChannel = targetGroup.Channels.Select(c => c.Channel).FirstOrDefault(c => c.Key == sourceChannel.Key);
                    if (targetChannel != null)
                    {
                        targetChannel.Offset = sourceChannel.Offset;
                        targetChannel.Scale = sourceChannel.Scale;
                    }
                }
            }
        }

        /// <summary>
        /// The files beside <paramref name="originalFileName"/> with its name and another extension
        /// (session data, videos...) are copied beside <paramref name="newFileName"/> under its name.
        /// </summary>
        public static void CopyRelatedFiles(string originalFileName, string newFileName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(originalFileName));
            string name = Path.GetFileNameWithoutExtension(originalFileName);
            string newFolder = Path.GetDirectoryName(Path.GetFullPath(newFileName));
            string newName = Path.GetFileNameWithoutExtension(newFileName);
            foreach (var file in Directory.GetFiles(folder, name + ".*"))
            {
                string extension = Path.GetExtension(file);
                if (Path.GetFileNameWithoutExtension(file) != name || string.Equals(extension, Path.GetExtension(originalFileName), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                System.IO.File.Copy(file, Path.Combine(newFolder, newName + extension), true);
            }
        }

        public partial class ChannelGroupDefinition
        {
            public int ChannelsCount => Channels.Length;

            public bool Move(int offset) => Move(offset, null);
        }
    }
}
