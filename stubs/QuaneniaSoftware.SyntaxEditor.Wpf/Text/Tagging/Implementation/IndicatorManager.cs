// Stand-in for the QuaneniaSoftware text framework's indicator manager: a document's indicator taggers, one per tagger type.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Tagging.Implementation
{
    public class IndicatorManager : IIndicatorManager
    {
        private readonly Dictionary<Type, object> taggers = new Dictionary<Type, object>();

        public TagVersionRange<TTag> Add<TTagger, TTag>(TextSnapshotRange snapshotRange, TTag tag)
            where TTagger : IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag
            => this.GetTagger<TTagger, TTag>().Add(snapshotRange, tag);

        public void Clear<TTagger, TTag>()
            where TTagger : IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag
            => this.GetTagger<TTagger, TTag>().Clear();

        public TagVersionRange<TTag> FindNext<TTagger, TTag>(TextSnapshotOffset offset, ITagSearchOptions<TTag> options)
            where TTagger : IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag
            => this.GetTagger<TTagger, TTag>().FindNext(offset, options);

        public IEnumerable<TagSnapshotRange<IIndicatorTag>> GetIndicatorsAt(ITextSnapshot snapshot, int offset)
        {
            foreach (object tagger in this.taggers.Values)
            {
                foreach (TagSnapshotRange<IIndicatorTag> range in ((IIndicatorTagger)tagger).GetRanges(snapshot))
                {
                    if (range.SnapshotRange.StartOffset <= offset && offset <= range.SnapshotRange.EndOffset)
                    {
                        yield return range;
                    }
                }
            }
        }

        private TTagger GetTagger<TTagger, TTag>()
            where TTagger : IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag
        {
            if (!this.taggers.TryGetValue(typeof(TTagger), out object tagger))
            {
                tagger = new TTagger();
                this.taggers[typeof(TTagger)] = tagger;
            }

            return (TTagger)tagger;
        }
    }
}
