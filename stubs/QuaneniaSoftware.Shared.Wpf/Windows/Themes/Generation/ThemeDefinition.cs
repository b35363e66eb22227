// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Themes.Generation): a named
// theme built from a base colour and a few shape settings.
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Themes.Generation
{
    public class ThemeDefinition
    {
        public ThemeDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Color BaseColorBlue { get; set; }

        public StatusBarBackgroundKind StatusBarBackgroundKind { get; set; }

        public double ButtonCornerRadius { get; set; }

        public double CheckBoxCornerRadius { get; set; }

        public double ToolBarButtonCornerRadius { get; set; }
    }
}
