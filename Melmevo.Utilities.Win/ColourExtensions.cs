namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// Conversions between WPF colours and Windows Forms (System.Drawing) colours.
    /// </summary>
    public static class ColourExtensions
    {
        public static System.Drawing.Color ToWinFormsColour(this System.Windows.Media.Color colour)
        {
            return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }

        public static System.Windows.Media.Color ToWpfColour(this System.Drawing.Color colour)
        {
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
    }
}
