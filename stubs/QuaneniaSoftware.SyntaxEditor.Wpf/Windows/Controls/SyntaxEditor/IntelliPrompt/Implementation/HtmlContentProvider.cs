// Stand-in for the QuaneniaSoftware SyntaxEditor's HtmlContentProvider: popup content written as a small HTML subset; here the content is the HTML text itself (the editor's renderer is not rebuilt).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class HtmlContentProvider : IContentProvider
    {
        private readonly string htmlSnippet;

        public HtmlContentProvider(string htmlSnippet)
        {
            this.htmlSnippet = htmlSnippet;
        }

        public HtmlContentProvider(string htmlSnippet, System.Windows.Media.Color backgroundColorHint) : this(htmlSnippet)
        {
            this.BackgroundColorHint = backgroundColorHint;
        }
        public System.Windows.Media.Color? BackgroundColorHint { get; set; }

        public object GetContent() { return this.htmlSnippet; }

        /// <summary>Escapes the characters that HTML gives meaning to.</summary>
        public static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public static QuaneniaSoftware.Windows.Media.UIColor GetCommentForegroundColor(Highlighting.IHighlightingStyleRegistry registry) { return GetForeground(registry, "Comment", "#008000"); }
        public static QuaneniaSoftware.Windows.Media.UIColor GetKeywordForegroundColor(Highlighting.IHighlightingStyleRegistry registry) { return GetForeground(registry, "Keyword", "#0000FF"); }
        public static QuaneniaSoftware.Windows.Media.UIColor GetNeutralForegroundColor(Highlighting.IHighlightingStyleRegistry registry) { return GetForeground(registry, "PlainText", "#808080"); }
        public static QuaneniaSoftware.Windows.Media.UIColor GetTypeNameForegroundColor(Highlighting.IHighlightingStyleRegistry registry) { return GetForeground(registry, "TypeName", "#2B91AF"); }

        /// <summary>The registry's colour for the key (its current palette, then its style), else the given default.</summary>
        private static QuaneniaSoftware.Windows.Media.UIColor GetForeground(Highlighting.IHighlightingStyleRegistry registry, string key, string defaultWebColor)
        {
            System.Windows.Media.Color? color = null;
            if (registry != null)
            {
                if (registry.CurrentColorPalette != null)
                    color = registry.CurrentColorPalette.GetForeground(key);
                if (color == null && registry[key] != null)
                    color = registry[key].Foreground;
            }
            return (color != null) ? (QuaneniaSoftware.Windows.Media.UIColor)color.Value : QuaneniaSoftware.Windows.Media.UIColor.FromWebColor(defaultWebColor);
        }
    }
}
