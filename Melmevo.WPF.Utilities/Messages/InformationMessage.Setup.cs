namespace Melmevo.WPF.Utilities
{
    public partial class InformationMessage
    {
        /// <summary>
        /// A panel that also shows a link (the address and the text shown for it; both null for none).
        /// </summary>
        public InformationMessage(string text, string title, (string Hyperlink, string CustomText) hyperlink)
            : this(text, title)
        {
            Hyperlink = hyperlink;
        }

        /// <summary>The link the panel shows: its address and the text shown for it.</summary>
        public (string Hyperlink, string CustomText) Hyperlink { get; set; }
    }
}
