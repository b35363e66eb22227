using System.Collections.Generic;

namespace Melmevo.WPF.Controls.HtmlTextBlock
{
    /// <summary>
    /// The parsed form of an HTML fragment: a tree of elements and text runs under a root.
    /// </summary>
    public class HtmlTagTree : HtmlTag
    {
        public HtmlTagTree()
            : base(string.Empty, null)
        {
        }
    }

    /// <summary>
    /// An element (Name, lower case, with its attributes) or, when Name is null, a run of Text.
    /// </summary>
    public class HtmlTag
    {
        public HtmlTag(string name, HtmlTag parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; }

        public HtmlTag Parent { get; }

        public string Text { get; set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public List<HtmlTag> Children { get; } = new List<HtmlTag>();

        public bool IsText => Name == null;
    }
}
