// Stand-in for the QuaneniaSoftware text framework's TagSnapshotRange: a tag with the range it covers in one snapshot.
namespace QuaneniaSoftware.Text.Tagging
{
    public class TagSnapshotRange<T>
        where T : ITag
    {
        public TagSnapshotRange(TextSnapshotRange snapshotRange, T tag)
        {
            this.SnapshotRange = snapshotRange;
            this.Tag = tag;
        }

        public TextSnapshotRange SnapshotRange { get; private set; }

        public T Tag { get; private set; }
    }
}
