// Stand-in for the QuaneniaSoftware text framework's CodeDocument: a document holding a text, a language and the latest parse data.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    public class CodeDocument : ICodeDocument
    {
        public CodeDocument()
        {
            this.CurrentSnapshot = new TextSnapshot(this, string.Empty);
        }

        public ISyntaxLanguage Language { get; set; }
        public ITextSnapshot CurrentSnapshot { get; private set; }
        public Parsing.IParseData ParseData { get; set; }
        public string FileName { get; set; }
        public int TabSize { get; set; } = 4;

        /// <summary>Replaces the text; the new text is read through a new snapshot.</summary>
        public void SetText(string text)
        {
            this.CurrentSnapshot = new TextSnapshot(this, text);
        }
    }
}
