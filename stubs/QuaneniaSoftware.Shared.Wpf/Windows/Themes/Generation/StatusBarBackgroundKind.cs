// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Themes.Generation): how a
// theme fills the status bar.
namespace QuaneniaSoftware.Windows.Themes.Generation
{
    public enum StatusBarBackgroundKind
    {
        Default,
        Accent,
        Black
    }
}
