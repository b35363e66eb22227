// Stand-in for the QuaneniaSoftware SyntaxEditor's colour palette of a highlighting style registry (light or dark theme): foreground colours by classification key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IColorPalette
    {
        System.Windows.Media.Color? GetForeground(string key);
        void SetForeground(string key, System.Windows.Media.Color? color);
    }
}
