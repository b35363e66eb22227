// Stand-in for the QuaneniaSoftware SyntaxEditor's outlining tagger: the key under which a language's outlining tagger and
// the providers that follow it are registered.
namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    public static class OutliningTagTagger
    {
        public const string Key = "OutliningTag";
    }
}
