// Stand-in for the QuaneniaSoftware SyntaxEditor's highlighting style registry: classification types by key with their styles; a light and a dark palette, the light one current.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        private readonly Dictionary<string, QuaneniaSoftware.Text.IClassificationType> types = new Dictionary<string, QuaneniaSoftware.Text.IClassificationType>();
        private readonly Dictionary<string, IHighlightingStyle> styles = new Dictionary<string, IHighlightingStyle>();
        private readonly ColorPalette light = new ColorPalette();
        private readonly ColorPalette dark = new ColorPalette();

        public IColorPalette CurrentColorPalette { get { return this.light; } }
        public IColorPalette LightColorPalette { get { return this.light; } }
        public IColorPalette DarkColorPalette { get { return this.dark; } }

        public QuaneniaSoftware.Text.IClassificationType GetClassificationType(string key)
        {
            QuaneniaSoftware.Text.IClassificationType type;
            return (key != null && this.types.TryGetValue(key, out type)) ? type : null;
        }

        public IHighlightingStyle this[string key]
        {
            get
            {
                IHighlightingStyle style;
                return (key != null && this.styles.TryGetValue(key, out style)) ? style : null;
            }
        }

        public void Register(QuaneniaSoftware.Text.IClassificationType classificationType, IHighlightingStyle style)
        {
            if (classificationType == null)
                throw new ArgumentNullException("classificationType");
            this.types[classificationType.Key] = classificationType;
            this.styles[classificationType.Key] = style;
        }
    }
}
