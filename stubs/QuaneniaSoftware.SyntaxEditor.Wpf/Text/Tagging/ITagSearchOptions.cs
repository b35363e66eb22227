// Stand-in for the QuaneniaSoftware text framework's tag search options: which way a search for the next tag goes and whether
// it wraps past the document's edge.
namespace QuaneniaSoftware.Text.Tagging
{
    public interface ITagSearchOptions<T>
        where T : ITag
    {
        bool CanWrap { get; }
        bool SearchUp { get; }
    }

    public class TagSearchOptions<T> : ITagSearchOptions<T>
        where T : ITag
    {
        public bool CanWrap { get; set; }
        public bool SearchUp { get; set; }
    }
}
