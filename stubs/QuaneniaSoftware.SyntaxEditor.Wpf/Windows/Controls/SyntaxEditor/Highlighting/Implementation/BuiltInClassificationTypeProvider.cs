// Stand-in for the QuaneniaSoftware SyntaxEditor's the built-in classification types (comment, identifier, keyword, number, operator, punctuation, string), registered once in a registry.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class BuiltInClassificationTypeProvider
    {
        private readonly IHighlightingStyleRegistry registry;

        public BuiltInClassificationTypeProvider(IHighlightingStyleRegistry registry)
        {
            this.registry = registry ?? AmbientHighlightingStyleRegistry.Instance;
        }

        public QuaneniaSoftware.Text.IClassificationType Comment { get { return this.Get("Comment", "Comment"); } }
        public QuaneniaSoftware.Text.IClassificationType Identifier { get { return this.Get("Identifier", "Identifier"); } }
        public QuaneniaSoftware.Text.IClassificationType Keyword { get { return this.Get("Keyword", "Keyword"); } }
        public QuaneniaSoftware.Text.IClassificationType Number { get { return this.Get("Number", "Number"); } }
        public QuaneniaSoftware.Text.IClassificationType Operator { get { return this.Get("Operator", "Operator"); } }
        public QuaneniaSoftware.Text.IClassificationType Punctuation { get { return this.Get("Punctuation", "Punctuation"); } }
        public QuaneniaSoftware.Text.IClassificationType String { get { return this.Get("String", "String"); } }

        private QuaneniaSoftware.Text.IClassificationType Get(string key, string description)
        {
            QuaneniaSoftware.Text.IClassificationType type = this.registry.GetClassificationType(key);
            if (type == null)
            {
                type = new QuaneniaSoftware.Text.Implementation.ClassificationType(key, description);
                this.registry.Register(type, new HighlightingStyle());
            }
            return type;
        }
    }
}
