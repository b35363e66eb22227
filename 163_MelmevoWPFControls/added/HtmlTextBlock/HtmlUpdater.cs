using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.WPF.Controls.HtmlTextBlock
{
    /// <summary>
    /// Fills a TextBlock's inlines from an HtmlTagTree: b/strong, i/em, u, font (color, size),
    /// span, a (href, opened in the browser), br and p; other elements show their text only.
    /// </summary>
    public class HtmlUpdater
    {
        private readonly TextBlock textBlock;

        public HtmlUpdater(TextBlock textBlock)
        {
            this.textBlock = textBlock;
        }

        public void Update(HtmlTagTree tree)
        {
            textBlock.Inlines.Clear();
            foreach (HtmlTag child in tree.Children)
            {
                Inline inline = ToInline(child);
                if (inline != null)
                {
                    textBlock.Inlines.Add(inline);
                }
            }
        }

        private static Inline ToInline(HtmlTag tag)
        {
            if (tag.IsText)
            {
                return new Run(tag.Text);
            }
            Span span;
            switch (tag.Name)
            {
                case "br":
                    return new LineBreak();
                case "b":
                case "strong":
                    span = new Bold();
                    break;
                case "i":
                case "em":
                    span = new Italic();
                    break;
                case "u":
                    span = new Underline();
                    break;
                case "a":
                    span = Link(tag);
                    break;
                default:
                    span = new Span();
                    break;
            }
            if (tag.Attributes.TryGetValue("color", out string color))
            {
                try
                {
                    span.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                }
                catch (FormatException)
                {
                }
            }
            if (tag.Attributes.TryGetValue("size", out string size) && double.TryParse(size, out double fontSize) && fontSize > 0)
            {
                span.FontSize = fontSize;
            }
            foreach (HtmlTag child in tag.Children)
            {
                Inline inline = ToInline(child);
                if (inline != null)
                {
                    span.Inlines.Add(inline);
                }
            }
            if (tag.Name == "p")
            {
                span.Inlines.Add(new LineBreak());
            }
            return span;
        }

        private static Span Link(HtmlTag tag)
        {
            var link = new Hyperlink();
            if (tag.Attributes.TryGetValue("href", out string href) && Uri.TryCreate(href, UriKind.Absolute, out Uri uri))
            {
                link.NavigateUri = uri;
                link.RequestNavigate += (s, e) => Process.Start(e.Uri.ToString());
            }
            return link;
        }
    }
}
