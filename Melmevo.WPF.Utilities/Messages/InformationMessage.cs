namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Asks a view (through the messenger) to show a passing information panel. Null Text or
    /// Title leave the view's defaults.
    /// </summary>
    public partial class InformationMessage
    {
        public InformationMessage()
        {
        }

        public InformationMessage(string text)
        {
            Text = text;
        }

        public InformationMessage(string text, string title)
        {
            Text = text;
            Title = title;
        }

        public string Text { get; set; }

        public string Title { get; set; }

        /// <summary>Seconds the panel stays shown; 0 leaves the view's default.</summary>
        public double Timeout { get; set; }
    }
}
