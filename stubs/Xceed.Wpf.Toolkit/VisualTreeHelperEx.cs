// Stand-in for the Xceed WPF Toolkit (not served): the namespace of its visual tree helpers,
// which the suite imports; no member of it is called.
namespace Xceed.Wpf.Toolkit.Core.Utilities
{
    public static class VisualTreeHelperEx
    {
    }
}
