// Stand-in for the QuaneniaSoftware text framework's indicator manager: a document's indicator taggers, one per tagger type.
namespace QuaneniaSoftware.Text.Tagging
{
    public interface IIndicatorManager
    {
        /// <summary>The indicators of every tagger whose range holds the offset in the snapshot.</summary>
        System.Collections.Generic.IEnumerable<TagSnapshotRange<IIndicatorTag>> GetIndicatorsAt(ITextSnapshot snapshot, int offset);

        TagVersionRange<TTag> Add<TTagger, TTag>(TextSnapshotRange snapshotRange, TTag tag)
            where TTagger : Implementation.IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag;

        void Clear<TTagger, TTag>()
            where TTagger : Implementation.IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag;

        TagVersionRange<TTag> FindNext<TTagger, TTag>(TextSnapshotOffset offset, ITagSearchOptions<TTag> options)
            where TTagger : Implementation.IndicatorTagger<TTag>, new()
            where TTag : IIndicatorTag;
    }
}
