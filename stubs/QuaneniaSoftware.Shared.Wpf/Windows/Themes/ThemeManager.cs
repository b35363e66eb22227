// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Themes): the registry of the
// controls' colour themes and the theme in use. The stand-in keeps the definitions and the choice; the stand-in
// controls draw with WPF's own styles.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Windows.Themes.Generation;

namespace QuaneniaSoftware.Windows.Themes
{
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ThemeDefinition> Definitions = new Dictionary<string, ThemeDefinition>();
        private static int updateDepth;
        private static string currentTheme;

        public static bool AreNativeThemesEnabled { get; set; }

        public static string CurrentTheme
        {
            get => currentTheme;
            set
            {
                if (value != null && !Definitions.ContainsKey(value))
                {
                    throw new ArgumentException("No theme of that name is registered.", nameof(value));
                }

                currentTheme = value;
            }
        }

        public static bool IsUpdating => updateDepth > 0;

        public static void BeginUpdate() => updateDepth++;

        public static void EndUpdate()
        {
            if (updateDepth > 0)
            {
                updateDepth--;
            }
        }

        public static void RegisterThemeDefinition(ThemeDefinition definition) => Definitions[definition.Name] = definition;
    }
}
