using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Melmevo.WPF.Controls.HtmlTextBlock
{
    /// <summary>
    /// Reads simple HTML into an HtmlTagTree. Unclosed elements end with their parent; a closing
    /// tag with no open element of its name is ignored; br and img need no closing tag.
    /// </summary>
    public class HtmlParser
    {
        private static readonly Regex AttributeRegex = new Regex("([\\w-]+)\\s*=\\s*(\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.Compiled);
        private readonly HtmlTagTree tree;

        public HtmlParser(HtmlTagTree tree)
        {
            this.tree = tree;
        }

        public void Parse(TextReader reader)
        {
            string html = reader.ReadToEnd();
            HtmlTag current = tree;
            var text = new StringBuilder();
            int i = 0;
            while (i < html.Length)
            {
                int open = html.IndexOf('<', i);
                int close = open < 0 ? -1 : html.IndexOf('>', open);
                if (open < 0 || close < 0)
                {
                    text.Append(html, i, html.Length - i);
                    break;
                }
                text.Append(html, i, open - i);
                AddText(current, text);
                current = ReadTag(current, html.Substring(open + 1, close - open - 1).Trim());
                i = close + 1;
            }
            AddText(current, text);
        }

        private static void AddText(HtmlTag parent, StringBuilder text)
        {
            if (text.Length > 0)
            {
                parent.Children.Add(new HtmlTag(null, parent) { Text = WebUtility.HtmlDecode(text.ToString()) });
                text.Clear();
            }
        }

        private static HtmlTag ReadTag(HtmlTag current, string tag)
        {
            if (tag.StartsWith("!") || tag.Length == 0)
            {
                return current;
            }
            if (tag.StartsWith("/"))
            {
                string closing = tag.Substring(1).Trim().ToLowerInvariant();
                for (HtmlTag open = current; open != null && open.Parent != null; open = open.Parent)
                {
                    if (open.Name == closing)
                    {
                        return open.Parent;
                    }
                }
                return current;
            }
            bool selfClosing = tag.EndsWith("/");
            string body = selfClosing ? tag.Substring(0, tag.Length - 1) : tag;
            int nameEnd = 0;
            while (nameEnd < body.Length && !char.IsWhiteSpace(body[nameEnd]))
            {
                nameEnd++;
            }
            var element = new HtmlTag(body.Substring(0, nameEnd).ToLowerInvariant(), current);
            foreach (Match match in AttributeRegex.Matches(body.Substring(nameEnd)))
            {
                string value = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Success ? match.Groups[4].Value : match.Groups[5].Value;
                element.Attributes[match.Groups[1].Value.ToLowerInvariant()] = WebUtility.HtmlDecode(value);
            }
            current.Children.Add(element);
            return selfClosing || element.Name == "br" || element.Name == "img" ? current : element;
        }
    }
}
