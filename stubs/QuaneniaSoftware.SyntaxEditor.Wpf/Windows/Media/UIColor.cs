// Stand-in for the QuaneniaSoftware SyntaxEditor's UIColor: a colour that reads and writes web colour text (#RRGGBB).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Media
{
    public struct UIColor
    {
        private readonly byte a, r, g, b;

        public UIColor(byte a, byte r, byte g, byte b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public byte A { get { return this.a; } }
        public byte R { get { return this.r; } }
        public byte G { get { return this.g; } }
        public byte B { get { return this.b; } }

        /// <summary>Reads <c>#RRGGBB</c> or <c>#AARRGGBB</c>.</summary>
        public static UIColor FromWebColor(string webColor)
        {
            if (string.IsNullOrEmpty(webColor))
                throw new ArgumentNullException("webColor");
            string hex = webColor.TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
                throw new FormatException("A web colour is #RRGGBB or #AARRGGBB: " + webColor);
            uint value = Convert.ToUInt32(hex, 16);
            byte alpha = (hex.Length == 8) ? (byte)(value >> 24) : (byte)255;
            return new UIColor(alpha, (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>Writes <c>#RRGGBB</c>, or <c>#AARRGGBB</c> when the colour is not opaque.</summary>
        public string ToWebColor()
        {
            return (this.a == 255) ? string.Format("#{0:X2}{1:X2}{2:X2}", this.r, this.g, this.b) : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", this.a, this.r, this.g, this.b);
        }

        public static implicit operator System.Windows.Media.Color(UIColor color)
        {
            return System.Windows.Media.Color.FromArgb(color.a, color.r, color.g, color.b);
        }

        public static implicit operator System.Windows.Media.Color?(UIColor color)
        {
            return (System.Windows.Media.Color)color;
        }

        public static implicit operator UIColor(System.Windows.Media.Color color)
        {
            return new UIColor(color.A, color.R, color.G, color.B);
        }
    }
}
