// Stand-in for the QuaneniaSoftware SyntaxEditor library's XAML namespace (not served).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/syntaxeditor", "QuaneniaSoftware.Windows.Controls.SyntaxEditor")]
