namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// The colour conversions under the class name that the setup UIs call them by
    /// (<c>Extensions.ToWinFormsColour(...)</c>); <see cref="ColourExtensions"/> does the work.
    /// </summary>
    public static class Extensions
    {
        public static System.Drawing.Color ToWinFormsColour(System.Windows.Media.Color colour) => ColourExtensions.ToWinFormsColour(colour);

        public static System.Windows.Media.Color ToWpfColour(System.Drawing.Color colour) => ColourExtensions.ToWpfColour(colour);
    }
}
