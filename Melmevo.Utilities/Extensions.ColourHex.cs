namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>The colour as "#AARRGGBB" (the form WPF writes colours in).</summary>
        public static string ToHex(this System.Drawing.Color colour)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", colour.A, colour.R, colour.G, colour.B);
        }
    }
}
