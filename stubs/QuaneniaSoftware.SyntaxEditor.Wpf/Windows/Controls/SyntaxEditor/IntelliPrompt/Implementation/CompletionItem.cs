// Stand-in for the QuaneniaSoftware SyntaxEditor's CompletionItem.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CompletionItem : ICompletionItem
    {
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText, object tag)
        {
            this.Text = text;
            this.ImageSourceProvider = imageSourceProvider;
            this.DescriptionProvider = descriptionProvider;
            this.AutoCompletePreText = autoCompletePreText;
            this.AutoCompletePostText = autoCompletePostText;
            this.Tag = tag;
        }

        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider)
            : this(text, imageSourceProvider, descriptionProvider, null, null, null) { }
        public string Text { get; private set; }
        public IImageSourceProvider ImageSourceProvider { get; private set; }
        public IContentProvider DescriptionProvider { get; private set; }
        public string AutoCompletePreText { get; private set; }
        public string AutoCompletePostText { get; private set; }
        public object Tag { get; private set; }
    }
}
