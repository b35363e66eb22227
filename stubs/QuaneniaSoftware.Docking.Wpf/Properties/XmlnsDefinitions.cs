// Stand-in for the QuaneniaSoftware.Docking.Wpf library: its XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/docking", "QuaneniaSoftware.Windows.Controls.Docking")]
