using System;
using System.Windows;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Loads a compiled XAML view into an existing control, like InitializeComponent but from a
    /// pack URI given by the caller (e.g. "/Assembly;component/folder/view.xaml").
    /// </summary>
    public static class ResourceLoaderExtensions
    {
        public static void LoadViewFromUri(this FrameworkElement element, string baseUri)
        {
            Application.LoadComponent(element, new Uri(baseUri, UriKind.Relative));
        }
    }
}
