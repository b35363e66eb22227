// Stand-in for PresentationCore's Colors (see the project file).
namespace System.Windows.Media
{
    public sealed class Colors
    {
        public static Color Black => Color.FromRgb(0x00, 0x00, 0x00);

        public static Color Blue => Color.FromRgb(0x00, 0x00, 0xFF);

        public static Color Brown => Color.FromRgb(0xA5, 0x2A, 0x2A);

        public static Color DarkCyan => Color.FromRgb(0x00, 0x8B, 0x8B);

        public static Color DarkGray => Color.FromRgb(0xA9, 0xA9, 0xA9);

        public static Color DarkGreen => Color.FromRgb(0x00, 0x64, 0x00);

        public static Color DarkRed => Color.FromRgb(0x8B, 0x00, 0x00);

        public static Color DeepPink => Color.FromRgb(0xFF, 0x14, 0x93);

        public static Color DeepSkyBlue => Color.FromRgb(0x00, 0xBF, 0xFF);

        public static Color Green => Color.FromRgb(0x00, 0x80, 0x00);

        public static Color Magenta => Color.FromRgb(0xFF, 0x00, 0xFF);

        public static Color Navy => Color.FromRgb(0x00, 0x00, 0x80);

        public static Color Olive => Color.FromRgb(0x80, 0x80, 0x00);

        public static Color Orange => Color.FromRgb(0xFF, 0xA5, 0x00);

        public static Color Purple => Color.FromRgb(0x80, 0x00, 0x80);

        public static Color Red => Color.FromRgb(0xFF, 0x00, 0x00);

        public static Color Teal => Color.FromRgb(0x00, 0x80, 0x80);
    }
}
