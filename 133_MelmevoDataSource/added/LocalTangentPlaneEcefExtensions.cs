namespace Melmevo.DataSource
{
    /// <summary>
    /// A point worked out from one local frame, placed in another whose reference is held in the
    /// older <see cref="Ecef"/> form (the auto parking plug-in compares the lines of a bay that way).
    /// </summary>
    public static class LocalTangentPlaneEcefExtensions
    {
        /// <summary>The point as north/east/down metres from <paramref name="reference"/>.</summary>
        public static LocalTangentPlane ToNed(this Geodetics.Ecef point, Ecef reference) => (LocalTangentPlane)point.ToNed((Geodetics.Ecef)reference);
    }
}
