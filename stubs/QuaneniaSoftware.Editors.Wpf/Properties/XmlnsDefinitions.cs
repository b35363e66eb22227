// Stand-in for the QuaneniaSoftware.Editors.Wpf library: the XAML namespace of its editors.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/editors", "QuaneniaSoftware.Windows.Controls.Editors")]
