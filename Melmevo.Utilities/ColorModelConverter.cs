using System;
using System.Drawing;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Colour arithmetic on System.Drawing colours (the setup UIs' usage gradients mix two stops with it).
    /// </summary>
    public static class ColorModelConverter
    {
        /// <summary>
        /// The colour a ratio of the way from the first colour to the second: 0 gives the first, 1 the
        /// second, 0.25 a quarter of the way, each of alpha, red, green and blue mixed on its own.
        /// </summary>
        public static Color MixColors(this Color from, Color to, double ratio)
        {
            ratio = Math.Max(0.0, Math.Min(1.0, ratio));
            int Mix(int a, int b) => (int)Math.Round(a + ((b - a) * ratio));
            return Color.FromArgb(Mix(from.A, to.A), Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B));
        }
    }
}
