// Stand-in for the QuaneniaSoftware text framework's IndicatorTagger: the indicator tags of one kind in a document, ordered
// by their start.
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Text.Tagging.Implementation
{
    /// <summary>An indicator tagger of any tag type.</summary>
    public interface IIndicatorTagger
    {
        IEnumerable<TagSnapshotRange<IIndicatorTag>> GetRanges(ITextSnapshot snapshot);
    }

    public class IndicatorTagger<T> : IIndicatorTagger
        where T : IIndicatorTag
    {
        public IEnumerable<TagSnapshotRange<IIndicatorTag>> GetRanges(ITextSnapshot snapshot) =>
            this.ranges.Select(r => new TagSnapshotRange<IIndicatorTag>(r.VersionRange.Translate(snapshot), r.Tag));

        private readonly List<TagVersionRange<T>> ranges = new List<TagVersionRange<T>>();

        public IReadOnlyList<TagVersionRange<T>> Ranges => this.ranges;

        public TagVersionRange<T> Add(TextSnapshotRange snapshotRange, T tag)
        {
            var range = new TagVersionRange<T>(new QuaneniaSoftware.Text.Implementation.TextVersionRange(snapshotRange), tag);
            int index = this.ranges.FindIndex(r => r.VersionRange.StartOffset > snapshotRange.StartOffset);
            this.ranges.Insert(index < 0 ? this.ranges.Count : index, range);
            return range;
        }

        public void Clear() => this.ranges.Clear();

        /// <summary>
        /// The first tag starting after the offset (before it when searching up), wrapping round when allowed.
        /// </summary>
        public TagVersionRange<T> FindNext(TextSnapshotOffset offset, ITagSearchOptions<T> options)
        {
            IEnumerable<TagVersionRange<T>> candidates = options.SearchUp
                ? this.ranges.Where(r => r.VersionRange.StartOffset < offset.Offset).Reverse()
                : this.ranges.Where(r => r.VersionRange.StartOffset > offset.Offset);
            TagVersionRange<T> found = candidates.FirstOrDefault();
            if (found == null && options.CanWrap && this.ranges.Count != 0)
            {
                found = options.SearchUp ? this.ranges[this.ranges.Count - 1] : this.ranges[0];
            }

            return found;
        }
    }
}
