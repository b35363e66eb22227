// Stand-in for PresentationCore's Visibility (see the project file).
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible,
        Hidden,
        Collapsed
    }
}
