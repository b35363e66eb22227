// Stand-in for the QuaneniaSoftware text framework's ITextVersionRange: a range kept across text versions.
namespace QuaneniaSoftware.Text
{
    public interface ITextVersionRange
    {
        int StartOffset { get; }
        int EndOffset { get; }
        TextSnapshotRange Translate(ITextSnapshot snapshot);
    }
}
