// Stand-in for the QuaneniaSoftware SyntaxEditor's colour palette: foreground colours by classification key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class ColorPalette : IColorPalette
    {
        private readonly Dictionary<string, System.Windows.Media.Color?> foregrounds = new Dictionary<string, System.Windows.Media.Color?>();

        public System.Windows.Media.Color? GetForeground(string key)
        {
            System.Windows.Media.Color? color;
            return (key != null && this.foregrounds.TryGetValue(key, out color)) ? color : null;
        }

        public void SetForeground(string key, System.Windows.Media.Color? color)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            this.foregrounds[key] = color;
        }
    }
}
