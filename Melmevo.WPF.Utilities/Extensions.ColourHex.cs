namespace Melmevo.WPF.Utilities
{
    public static partial class Extensions
    {
        /// <summary>The colour as "#AARRGGBB", as the session colours (System.Drawing) are written.</summary>
        public static string ToHex(this System.Windows.Media.Color colour)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", colour.A, colour.R, colour.G, colour.B);
        }
    }
}
