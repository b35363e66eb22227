namespace Melmevo.Core
{
    /// <summary>
    /// A number of decimal places to round to (<see cref="Maths.Round(double, Dp)"/>).
    /// </summary>
    public enum Dp
    {
        ZeroDp = 0,
        OneDp = 1,
        TwoDp = 2,
        ThreeDp = 3,
        FourDp = 4
    }
}
