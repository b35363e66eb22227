// Stand-in for the QuaneniaSoftware text framework's TagVersionRange: a tag with the range it covers, kept across text versions.
namespace QuaneniaSoftware.Text.Tagging
{
    public class TagVersionRange<T>
        where T : ITag
    {
        public TagVersionRange(ITextVersionRange versionRange, T tag)
        {
            this.VersionRange = versionRange;
            this.Tag = tag;
        }

        public ITextVersionRange VersionRange { get; private set; }

        public T Tag { get; private set; }
    }
}
