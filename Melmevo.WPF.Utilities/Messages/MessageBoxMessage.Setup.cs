namespace Melmevo.WPF.Utilities
{
    public partial class MessageBoxMessage
    {
        /// <summary>The link the box shows: its address and the text shown for it (both null for none).</summary>
        public (string Hyperlink, string CustomText) Hyperlink { get; set; }
    }
}
