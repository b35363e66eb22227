using System.Windows;
using System.Windows.Markup;

// The keys are named in XAML without a prefix (161's PathOrOutlineDialog), so their namespace is mapped
// into the presentation namespace; the values are in this assembly's generic theme.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "Melmevo.WPF.Utilities.Themes")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Melmevo.WPF.Utilities.Themes
{
    /// <summary>
    /// Keys of the shared theme resources that views look up.
    /// </summary>
    public static class RLThemeResourceKeys
    {
        /// <summary>The margin around a control in a dialog.</summary>
        public static ComponentResourceKey BasicMarginKey { get; } = new ComponentResourceKey(typeof(RLThemeResourceKeys), "BasicMargin");
    }
}
