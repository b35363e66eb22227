// Stand-in for the QuaneniaSoftware.Shared.Wpf library: the XAML namespace of its charts and shared controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/charts", "QuaneniaSoftware.Windows.Controls.Charts")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/charts", "QuaneniaSoftware.Windows.Controls.Charts.Primitives")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/shared", "QuaneniaSoftware.Windows.Controls")]
