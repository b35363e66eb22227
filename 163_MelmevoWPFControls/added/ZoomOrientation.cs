using System;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The directions a zoom (or rubber-band box) acts in.
    /// </summary>
    [Flags]
    public enum ZoomOrientation
    {
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical,
        X = Horizontal,
        XAxis = Horizontal,
        Y = Vertical,
        All = Both,
    }
}
